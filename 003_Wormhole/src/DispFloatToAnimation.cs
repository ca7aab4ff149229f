/*
 * Scrubs a legacy Animation clip to a time given by a float instead of letting it play. Show
 * freezes the clip at that time, and Reset returns it to normal speed at the start and stops it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    public class DispFloatToAnimation : DisplayBase
    {
        [Header("要通过Float值直接控制的Animation")]
        public Animation targetAnimation;

        [Header("目标剪辑的名称")]
        public string targetClipName;


        /// <summary>
        /// 传入的值是否要缩放，这个是缩放比例
        /// </summary>
        [Header("传入的值是否要缩放，这个是缩放比例")]
        public float valueRatio = 1;

        public string TargetClipName { get => targetClipName; set => targetClipName = value; }

        private float value;

        public void Show(float _value)
        {
            OnStartShow();

            if (targetAnimation != null && targetAnimation[targetClipName] != null)
            {
                // The scaled input is clamped to the clip length. For example, with valueRatio 2
                // and a 3 second clip, 1 gives time 2 and 5 gives 3.
                value = Mathf.Clamp(_value * valueRatio, 0, targetAnimation[targetClipName].length);

                // Speed 0 keeps the clip from advancing after Play, so it holds the time set here.
                targetAnimation[targetClipName].speed = 0;
                targetAnimation[targetClipName].time = value;

                targetAnimation.Play(targetClipName);

            }
            else
            {
                Debug.Log("条件（targetAnimation != null && targetAnimation[targetClipName ] != null）不满足");
            }

            OnEndShow();
        }

        public override void Reset()
        {
            if (targetAnimation != null && targetAnimation[targetClipName] != null)
            {
                targetAnimation[targetClipName].speed = 1;
                targetAnimation[targetClipName].time = 0;

                targetAnimation.Stop();
            }
            else
            {
                Debug.Log("条件（targetAnimation != null && targetAnimation[targetClipName ] != null）不满足");
            }
        }
    }
}
