/*
 * Each frame moves a source transform toward a point offset from a followed target and turns it to
 * face a second offset point near that target. Both offsets are measured along the target's right
 * and forward, flattened onto the plane whose normal is basePlaneTransform's up, plus along that
 * up. Start resolves the source (by name, else this object) and the target (by name), creates a
 * base plane object if none is set, and records the source's local position for Reset. Show and
 * Stop only toggle the following flag. Update does the work while that flag is set and a target
 * exists.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 跟随目标运动
    /// </summary>
    public class DispTransformToFollow : DisplayBase
    {
        [Header("被动跟随目标的源物体")]
        public Transform sourceTransform;

        [Header("如果sourceTransform初始设置为空，脚本会自动按照该名字进行检索，设置找到的第一个同名Transform作为目标物体")]
        public string sourceTransformName;

        [Header("要跟随的目标物体")]
        public Transform targetFollowedTransform;

        [Header("如果targetTransform初始设置为空，脚本会自动按照该名字进行检索，设置找到的第一个同名Transform作为目标物体")]
        public string targetFollowedTransformName;

        /// <summary>
        /// Only stores the name. Start reads it once, so setting it later does not find a new
        /// target.
        /// </summary>
        public string TargetTransformName { 
            get
            {
                return targetFollowedTransformName;
            }
            set
            {
                targetFollowedTransformName = value;
            } 
        }

        /// <summary>
        /// Set by Show, or by Start when followAtBeginning is on; cleared by Stop and Reset.
        /// </summary>
        bool following = false;

        [Header("是否从一开始就开始跟踪")]
        public bool followAtBeginning = true;

        [Header("指定物体跟踪的速度，速度越大跟踪反应越快，如果要瞬间跟踪，则设为0，视为忽略")]
        public float speed = 5;

        [Header("基础参考平面Transform，以该平面的up（本地Y轴）方向为跟踪运动平面的Y方向")]
        public Transform basePlaneTransform;

        [Header("在目标物体的本地空间中的跟随位置偏离坐标")]
        public Vector3 posOffset = Vector3.zero;


        /// <summary>
        /// Last aim point in world space, which Update moves the source toward.
        /// </summary>
        Vector3 targetPos = Vector3.zero;
        float targetDistance = 0;
        Vector3 startPos = Vector3.zero;
        float startTime = 0;

        [Header("跟随过程中源物体forward朝向目标物体看的时候对准的那个点在目标物体本地空间中的位置坐标")]
        public Vector3 lookingAtPointOffset = Vector3.zero;

        Vector3 oriValue = Vector3.zero;
        private void Start()
        {
            if (sourceTransform == null)
            {
                if (!string.IsNullOrEmpty(sourceTransformName))
                {
                    var soGo = GameObject.Find(sourceTransformName);
                    if (soGo != null)
                    {
                        sourceTransform = soGo.transform;
                    }
                }
                if (sourceTransform == null)
                {
                    // Falls back to this object, so the source is never null once Start has run.
                    sourceTransform = transform;
                }
            }
            if (basePlaneTransform == null)
            {
                // A new GameObject sits at the origin with no rotation, so its up is world up and
                // the follow plane is horizontal.
                basePlaneTransform = new GameObject("BasePlaneTransform").transform;
            }
            if (targetFollowedTransform == null && !string.IsNullOrEmpty(targetFollowedTransformName))
            {
                var trGo = GameObject.Find(targetFollowedTransformName);
                if (trGo != null)
                {
                    // If no object has that name, the target stays null and Update does nothing
                    // until Show(Transform) supplies one.
                    targetFollowedTransform = trGo.transform;
                }
            }

            if (sourceTransform != null)
            {
                // Saved so Reset can put the source back.
                oriValue = sourceTransform.localPosition;
            }

            if (followAtBeginning)
            {
                following = true;
            }
        }

        #region show hide alpha
        public void Show()
        {
            // Show() needs a target already set; unlike Show(Transform), it cannot set one.
            if (sourceTransform == null)
            {
                return;
            }
            if (targetFollowedTransform == null)
            {
                return;//跟随目标为空时不展示
            }
            OnStartShow();
            following = true;
            OnEndShow();
        }

        public void Show(Transform _targetPoseTransform)
        {
            if (sourceTransform == null)
            {
                return;
            }

            OnStartShow();
            // Replaces the target; passing null makes Update idle.
            targetFollowedTransform = _targetPoseTransform;
            following = true;
            OnEndShow();
        }

        public void Stop()
        {
            // Stops the movement but leaves the source where it is.
            following = false;
        }

        #endregion
        private void Update()
        {
            if (following && targetFollowedTransform != null)
            {
                // Example: posOffset (0, 2, -3), target at (0, 0, 10) facing world forward, base
                // up equal to world up gives aim = (0, 2, 7), which is 3 behind and 2 above. If
                // the target's forward or right points along the base up, its projection is zero
                // and normalizes to zero, so that offset component has no effect.
                Vector3 aimPos = targetFollowedTransform.position;
                //加入偏转，最后要跟从新的目标物体的位置移动（targetTransform的前方和右方视为跟随的水平面）
                aimPos +=  posOffset.x * Vector3.ProjectOnPlane(targetFollowedTransform.right, basePlaneTransform.up).normalized + posOffset.y * basePlaneTransform.up + posOffset.z * Vector3.ProjectOnPlane(targetFollowedTransform.forward, basePlaneTransform.up).normalized;

                //判断如果目标点发生过移动，就更新目标位置
                if (Vector3.Distance(targetPos, aimPos) > 0)
                {
                    targetPos = aimPos;
                }

                #region 采用插值方式进行跟随
                if (speed > 0)
                {
                    // Lerp by deltaTime * speed covers a fixed share of the remaining gap each
                    // frame, about 8 percent at speed 5 and 60 fps, so the source eases in. A
                    // factor above 1 is clamped and the source snaps to the target.
                    sourceTransform.position = Vector3.Lerp(sourceTransform.position, targetPos, Time.deltaTime * speed);
                    // LookAt's default world up is world Y, the same as the Vector3.up passed in
                    // the instant branch.
                    sourceTransform.LookAt(targetFollowedTransform.position + lookingAtPointOffset.x * Vector3.ProjectOnPlane(targetFollowedTransform.right, basePlaneTransform.up).normalized + lookingAtPointOffset.y * basePlaneTransform.up + lookingAtPointOffset.z * Vector3.ProjectOnPlane(targetFollowedTransform.forward, basePlaneTransform.up).normalized);
                }
                else
                {
                    sourceTransform.position = targetPos;
                    // The look point is offset along the same plane-projected axes as when
                    // interpolating, so its meaning does not depend on speed.
                    sourceTransform.LookAt(targetFollowedTransform.position + lookingAtPointOffset.x * Vector3.ProjectOnPlane(targetFollowedTransform.right, basePlaneTransform.up).normalized + lookingAtPointOffset.y * basePlaneTransform.up + lookingAtPointOffset.z * Vector3.ProjectOnPlane(targetFollowedTransform.forward, basePlaneTransform.up).normalized, Vector3.up);
                }
                #endregion
            }
        }

        /// <summary>
        /// Elastic ease-out with period 0.3 and amplitude 1. It returns 0 at t = 0 and 1 at t = 1;
        /// in between, the factor 2^(-10t) shrinks a sine wave around 1, so the curve overshoots
        /// and settles. s works out to p/4 = 0.075 because asin(1) is pi/2.
        /// </summary>
        private float EaseOutElastic(float t)
        {
            float s = 1.70158f;
            float p = 0.3f;
            float a = 1;
            if (t == 0) return 0;
            if (t == 1) return 1;
            if (p == 0) p = 0.3f;
            s = p / (2 * Mathf.PI) * Mathf.Asin(1 / a);
            return (a * Mathf.Pow(2, -10 * t) * Mathf.Sin((t - s) * (2 * Mathf.PI) / p) + 1);
        }

        public override void Reset()
        {
            if (sourceTransform != null)
            {
                // Only the local position is restored; the rotation set by LookAt stays.
                sourceTransform.localPosition = oriValue;
            }
            following = false;
        }
    }
}
