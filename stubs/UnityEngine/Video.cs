// Part of the stand-in for the Unity engine: the video player as a data holder of its play state.
// It decodes no video: a url's length is what the host registers for that url.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        static readonly Dictionary<string, double> urlLengths = new Dictionary<string, double>();

        /// <summary>For the host: the length in seconds of the video at that url.</summary>
        public static void RegisterUrl(string url, double length) => urlLengths[url] = length;

        public bool isPlaying { get; private set; }
        /// <summary>Prepared once played.</summary>
        public bool isPrepared { get; private set; }

        public void Play() => isPlaying = isPrepared = true;
        public void Pause() => isPlaying = false;
        public string url { get; set; } = "";
        /// <summary>The clip set by the host; playing from a url leaves it as it is, as in Unity.</summary>
        public VideoClip clip { get; set; }
        /// <summary>The url's length as the host registered it, else the clip's.</summary>
        public double length => urlLengths.TryGetValue(url, out double l) ? l : clip?.length ?? 0;
        public RenderTexture targetTexture { get; set; }
        public void Stop() => isPlaying = false;
    }

    /// <summary>The host sets the length, as the imported clip would give it.</summary>
    public class VideoClip : Object
    {
        public double length { get; set; }
    }
}
