/*
 * Wraps a PlayableDirector with a start offset. Play jumps to startTime and plays, but stopTime is
 * not applied here. SpaceSrcBehaviour uses stopTime minus startTime as the run length and calls
 * Pause once that time has passed.
 */
using UnityEngine.Playables;

namespace SpacePlayer
{
    /// <summary>
    /// PlayableDirector动画行为单元
    /// </summary>
    [System.Serializable]
    public class BehaviourTimeLineUnit
    {
        /// <summary>
        /// PlayableDirector组件
        /// </summary>
        public PlayableDirector playableDirector;
        /// <summary>
        /// 动画播放的开始时间
        /// </summary>
        public float startTime;
        /// <summary>
        /// 动画播放的结束时间
        /// </summary>
        public float stopTime;

        internal void Play()
        {
            if (playableDirector != null)
            {
                // Both values are set so playback begins at startTime whether or not the director
                // has run before.
                playableDirector.initialTime = startTime;
                playableDirector.time = startTime;
                playableDirector.Play();
            }
        }
        internal void Pause()
        {
            if (playableDirector != null)
                playableDirector.Pause();
        }
        internal void Stop()
        {
            if (playableDirector != null)
                playableDirector.Stop();
        }
    }
}
