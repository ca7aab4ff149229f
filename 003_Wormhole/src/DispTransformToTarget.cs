/*
 * Drives a transform to match another transform's world position, rotation and local scale. Each
 * is copied only if its flag is set, either at once or through DOTween tweens lasting duration
 * seconds. Start resolves the driven transform by name or falls back to this object, and records
 * its local position. Show raises OnStartShow, then OnEndShow either at once or when the last
 * tween it started completes. Reset kills tweens and restores the position.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 驱动一个Transform到达目标的位置
    /// </summary>
    public class DispTransformToTarget : DisplayBase
    {
        [Header("指定物体到目标位置的时间，默认0代表即刻达到")]
        public float duration;

        [Header("指定是否与目标对齐位置")]
        public bool alignPos = true;

        [Header("指定是否与目标对齐旋转")]
        public bool alignRot;

        [Header("指定是否与目标对齐缩放")]
        public bool alighScale;

        [Header("要驱动的目标物体")]
        public Transform targetTransform;

        [Header("如果targetTransform初始设置为空，脚本会自动按照该名字进行检索，设置找到的第一个同名Transform作为目标物体")]
        public string targetTransformName;

        /// <summary>
        /// Only read by Start, so a later change does not re-resolve the target.
        /// </summary>
        public string TargetTransformName
        {
            get
            {
                return targetTransformName;
            }
            set
            {
                targetTransformName = value;
            }
        }

        public void Show(Transform _targetPoseTransform)
        {
            if (targetTransform == null)
            {
                return;
            }
            
            OnStartShow();
            
            // Holds the last tween started; with all three flags off it stays null.
            Tween lastTween = null;
            try
            {
                // A positive duration starts tweens and returns at once; OnEndShow then fires when
                // the last of them (all take the same duration) completes. Repeated calls start
                // overlapping tweens on the same transform.
                if (duration > 0)
                {
                    if (alignPos)
                    {
                        lastTween = targetTransform.DOMove(_targetPoseTransform.position, duration);
                    }
                    if (alignRot)
                    {
                        lastTween = targetTransform.DORotate(_targetPoseTransform.eulerAngles, duration);
                    }
                    if (alighScale)
                    {
                        lastTween = targetTransform.DOScale(_targetPoseTransform.localScale, duration);
                    }
                }
                else
                {
                    if (alignPos)
                    {
                        targetTransform.position = _targetPoseTransform.position;
                    }
                    if (alignRot)
                    {
                        targetTransform.eulerAngles = _targetPoseTransform.eulerAngles;
                    }
                    if (alighScale)
                    {
                        targetTransform.localScale = _targetPoseTransform.localScale;
                    }
                }
            }
            catch(Exception e)
            {
                // A null pose transform throws on first access when any flag is set. The exception
                // is logged, no tween exists, and OnEndShow still fires below.
                Debug.LogError("驱动显示失败." + e.Message);
            }
            if (lastTween != null)
            {
                // onComplete is assigned, replacing any callback the tween already had.
                lastTween.onComplete = OnEndShow;
            }
            else
            {
                OnEndShow();
            }
        }

        Vector3 oriValue = Vector3.zero;
        private void Start()
        {
            if (targetTransform == null)
            {
                if (!string.IsNullOrEmpty(targetTransformName))
                {
                    var targetGameObject = GameObject.Find(targetTransformName);
                    if (targetGameObject != null)
                    {
                        targetTransform = targetGameObject.transform;
                    }
                }
                if (targetTransform == null)
                {
                    // The fallback makes the driven transform non-null after Start.
                    targetTransform = transform;
                }
            }
            if (targetTransform != null)
            {
                // Records local position only, which is all that Reset restores.
                oriValue = targetTransform.localPosition;
            }
        }

        public override void Reset()
        {
            if (targetTransform != null)
            {
                // Stops running Show tweens (their end-of-show is not raised), then restores
                // position only; rotation and scale stay as set.
                targetTransform.DOKill();
                targetTransform.localPosition = oriValue;
            }
        }
    }
}
