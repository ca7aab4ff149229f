// Part of the stand-in for the Unity engine: the video player as a data holder of its play state.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public string url { get; set; } = "";
        /// <summary>The clip set by the host; playing from a url leaves it as it is, as in Unity.</summary>
        public VideoClip clip { get; set; }
        public RenderTexture targetTexture { get; set; }
        public void Stop() => isPlaying = false;
    }

    /// <summary>The host sets the length, as the imported clip would give it.</summary>
    public class VideoClip : Object
    {
        public double length { get; set; }
    }
}
