using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// Drives an Animator by pose instead of playback. Show jumps the current state to a time and
    /// freezes it, and Reset lets it run again.
    /// </summary>
    public class DispFloatToAnimator : DisplayBase
    {
        [Header("要通过Float值直接控制的Animator")]
        public Animator targetAnimator;
        [Header("传入的值是否要缩放，这个是缩放比例")]
        public float valueRatio = 1.0f;
        private float value;

        /// <summary>
        /// While a layer-0 transition is under way, this keeps the animator running at normal speed
        /// so the transition can finish.
        /// </summary>
        protected void Update()
        {
            if (targetAnimator != null && targetAnimator.IsInTransition(0)) //If it's in transition...
            {
                //Restart the animator it'll update the transition changes...
                if (targetAnimator != null)
                {
                    targetAnimator.speed = 1;
                    targetAnimator.Update(0);
                }
            }
        }

        public void Show(float _value)
        {
            OnStartShow();

            value = Mathf.Clamp(value, 0f, 1f);
            if (targetAnimator != null)
            {
                var stateInfo = targetAnimator.GetCurrentAnimatorStateInfo(0);
                // The scaled input is clamped to the current state's length in seconds. For
                // example, an input of 0.5 with a ratio of 4 gives 2 s, and a 1.5 s clip would
                // clamp that to 1.5.
                value = Mathf.Clamp(_value * valueRatio, 0f, stateInfo.length);

                var stateHash = stateInfo.fullPathHash;
                // This replays the same state (by its full path hash on layer 0) at the computed
                // time, given as a fraction of the state's length (normalised time).
                targetAnimator.Play(stateHash, 0, value / stateInfo.length); //fullPathHash to target a specific state on a specific layer   
                // Speed 0 followed by Update(0) applies the pose right away and holds it there.
                targetAnimator.speed = 0f;
                targetAnimator.Update(0);
            };

            OnEndShow();
        }

        /// <summary>
        /// Unfreezes the animator. It does not restore any earlier pose.
        /// </summary>
        public override void Reset()
        {
            if (targetAnimator != null)
            {
                targetAnimator.speed = 1f;
                targetAnimator.Update(0f);
            }
        }
    }
}
