/*
 * Plays a legacy Animation component: the named clip when clipName is set, otherwise the
 * component's default clip, and nothing when no component is assigned. Play is internal, so only
 * code in this assembly drives it.
 */
using System;
using UnityEngine;

namespace SpacePlayer
{
    /// <summary>
    /// 动画行为单元
    /// </summary>
    [System.Serializable]
    public class BehaviourAnimationUnit
    {
        /// <summary>
        /// 动画组件
        /// </summary>
        public Animation animation;
        /// <summary>
        /// 动画名字，当为空字符串时播放默认的动画
        /// </summary>
        public string clipName = "";
        internal void Play()
        {
            if (animation != null)
            {
                if (clipName.Equals(""))
                {
                    animation.Play();
                }
                else
                {
                    animation.Play(clipName);
                }
            }
        }
    }
}
