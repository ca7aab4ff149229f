// Part of the stand-in for the Unity engine: the video player as a data holder of its play state.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public string url { get; set; }
    }
}
