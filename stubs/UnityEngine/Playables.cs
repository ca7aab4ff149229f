// Part of the stand-in for the Unity engine: the PlayableDirector (UnityEngine.Playables) as a data
// holder of its time, play state and its graph's root playable speed; no track is evaluated. It
// derives from MonoBehaviour here (Behaviour in Unity) only so that EngineLoop sends it Update, where
// a playing director advances by Time.deltaTime times the root speed.
namespace UnityEngine.Playables
{
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }

    public enum PlayState { Paused = 0, Playing = 1 }

    public struct Playable
    {
        internal PlayableDirector director;
        public void SetSpeed(double value) => director.rootSpeed = value;
        public double GetSpeed() => director.rootSpeed;
    }

    public struct PlayableGraph
    {
        internal PlayableDirector director;
        public Playable GetRootPlayable(int index) => new Playable { director = director };
    }

    public class PlayableDirector : MonoBehaviour
    {
        internal double rootSpeed = 1;
        bool graphBuilt;

        /// <summary>Set by the host, as the timeline asset would give it.</summary>
        public double duration { get; set; }
        public double time { get; set; }
        public double initialTime { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; }
        public PlayState state { get; private set; }
        public PlayableGraph playableGraph => new PlayableGraph { director = this };

        /// <summary>Builds the graph (root speed 1) if there is none; the current time is kept.</summary>
        public void Evaluate()
        {
            if (graphBuilt) return;
            graphBuilt = true;
            rootSpeed = 1;
        }

        /// <summary>Resumes a paused graph; with no graph, builds one and starts at initialTime.</summary>
        public void Play()
        {
            if (!graphBuilt) time = initialTime;
            Evaluate();
            state = PlayState.Playing;
        }

        public void Pause() => state = PlayState.Paused;

        /// <summary>Destroys the graph and rewinds to initialTime.</summary>
        public void Stop()
        {
            state = PlayState.Paused;
            graphBuilt = false;
            time = initialTime;
        }

        void Update()
        {
            if (state != PlayState.Playing) return;
            time += Time.deltaTime * rootSpeed;
            if (time < duration) return;
            if (extrapolationMode == DirectorWrapMode.Hold) time = duration;
            else if (extrapolationMode == DirectorWrapMode.Loop) time = duration > 0 ? time % duration : 0;
            else Stop();
        }
    }
}
