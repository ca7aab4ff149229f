// Part of the stand-in for the Unity engine: the audio source as a data holder of its play state.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
        public AudioClip clip { get; set; }
    }
}
