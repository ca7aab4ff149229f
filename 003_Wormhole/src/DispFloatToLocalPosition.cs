/*
 * Writes a float into one or more components of a transform's local position, as an absolute
 * coordinate or an offset. Start resolves the target from the inspector, a scene search by name or
 * this object, and saves the starting position. Show moves the axes picked by targetAxis, and
 * Reset restores the saved position. All selected axes take the same value, so different per-axis
 * amounts cannot be produced.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 接收float值后，修改物体的localPosition值，通常用于制作角色不完全物理运动的动画
    /// </summary>
    public class DispFloatToLocalPosition : DisplayBase
    {

        [Header("要驱动的目标物体")]
        public Transform targetTransform;

        [Header("如果targetTransform初始设置为空，脚本会自动按照该名字进行检索，设置找到的第一个同名Transform作为目标物体")]
        public string targetTransformName;

        public string TargetTransformName { get => targetTransformName; set => targetTransformName = value; }

        [Header("要驱动的轴")]
        public Axis targetAxis;

        [Header("要呈现的数字是增量还是直接赋值，勾选表示是增量")]
        public bool floatIsDelta;

        /// <summary>
        /// 脚本初始运行时记录的物体状态
        /// </summary>
        private Vector3 oriValue;

        public void Show(float value)
        {
            //如果没有在sceneTransformTask中查找到，则在运行时查找
            if (targetTransform == null)
            {
                // Only runs when no target exists yet, for example Show called ahead of Start or
                // after the target was destroyed.
                GameObject targetGameObject = GameObject.Find(targetTransformName);
                if (targetGameObject != null)
                {
                    targetTransform = targetGameObject.transform;
                }
            }
            // An unresolved target ends the call before OnStartShow, so neither hook fires.
            if (targetTransform == null)
            {
                return;
            }

            OnStartShow();

            // Each case builds a fresh Vector3 because assigning to a single component of the
            // localPosition property is not allowed in C#.
            switch (targetAxis)
            {
                case Axis.X:
                    targetTransform.localPosition = new Vector3(floatIsDelta ? targetTransform.localPosition.x + value : value, targetTransform.localPosition.y, targetTransform.localPosition.z);
                    break;
                // On Y from (1, 2, 3) with value 0.5, delta mode yields (1, 2.5, 3) and assignment
                // yields (1, 0.5, 3).
                case Axis.Y:
                    targetTransform.localPosition = new Vector3(targetTransform.localPosition.x, floatIsDelta ? targetTransform.localPosition.y + value : value, targetTransform.localPosition.z);
                    break;
                case Axis.Z:
                    targetTransform.localPosition = new Vector3(targetTransform.localPosition.x, targetTransform.localPosition.y, floatIsDelta ? targetTransform.localPosition.z + value : value);
                    break;
                case Axis.XZ:
                    targetTransform.localPosition = new Vector3(floatIsDelta ? targetTransform.localPosition.x + value : value, targetTransform.localPosition.y, floatIsDelta ? targetTransform.localPosition.z + value : value);
                    break;
                case Axis.XY:
                    targetTransform.localPosition = new Vector3(floatIsDelta ? targetTransform.localPosition.x + value : value, floatIsDelta ? targetTransform.localPosition.y + value : value, targetTransform.localPosition.z);
                    break;
                // YZ offsets or sets both Y and Z by the same amount: delta 2 on (0, 1, 1) gives
                // (0, 3, 3).
                case Axis.YZ:
                    targetTransform.localPosition = new Vector3(targetTransform.localPosition.x, floatIsDelta ? targetTransform.localPosition.y + value : value, floatIsDelta ? targetTransform.localPosition.z + value : value);
                    break;
                // The default branch covers XYZ and any unlisted Axis value.
                default://XYZ
                    targetTransform.localPosition = new Vector3(floatIsDelta ? targetTransform.localPosition.x + value : value, floatIsDelta ? targetTransform.localPosition.y + value : value, floatIsDelta ? targetTransform.localPosition.z + value : value);
                    break;
            }

            OnEndShow();
        }
        void Start()
        {
            if (targetTransform == null)
            {
                if (!string.IsNullOrEmpty(targetTransformName))
                {
                    GameObject targetGameObject = GameObject.Find(targetTransformName);
                    if (targetGameObject != null)
                    {
                        targetTransform = targetGameObject.transform;
                    }
                }
                if (targetTransform == null)
                {
                    targetTransform = transform;
                }
            }

            if (targetTransform != null)
            {
                // Captured once at startup, so Reset ignores any position the object reached
                // through later Show calls.
                oriValue = targetTransform.localPosition;
            }
        }

        /// <summary>
        /// 恢复运行前的状态
        /// </summary>
        public override void Reset()
        {
            if (targetTransform != null)
            {
                targetTransform.localPosition = oriValue;
            }
        }
    }
}
