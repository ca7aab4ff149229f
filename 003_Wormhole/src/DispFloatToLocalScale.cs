/*
 * Writes a float into one or more components of a transform's local scale, as an absolute factor
 * or an increment. Start resolves the target from the inspector field, a scene search by name,
 * then this object, and stores the starting scale. Show changes the axes selected by targetAxis,
 * and Reset restores the stored scale. Delta mode adds rather than multiplies, so steps are linear
 * in scale units.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 接收float值后，修改物体的LocalScale值，某种程度上可用于模拟物体的位移
    /// </summary>
    public class DispFloatToLocalScale : DisplayBase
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

        private Vector3 oriValue;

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
                    // With no assigned target and no match by name, the component scales its own
                    // object.
                    targetTransform = transform;
                }
            }

            if (targetTransform != null)
            {
                // Stored only here, so Reset always returns to the scale seen when Start ran.
                oriValue = targetTransform.localScale;
            }
        }

        public void Show(float value)
        {
            //如果没有在sceneTransformTask中查找到，则在运行时查找
            if (targetTransform == null)
            {
                // Reached only when the target is still null, such as Show ahead of Start or after
                // the target was destroyed.
                GameObject targetGameObject = GameObject.Find(targetTransformName);
                if (targetGameObject != null)
                {
                    targetTransform = targetGameObject.transform;
                }
            }
            if (targetTransform == null)
            {
                return;
            }

            OnStartShow();

            // Every case creates a new Vector3 because a single component of the localScale
            // property cannot be assigned in C#.
            switch (targetAxis)
            {
                // On X from (1, 1, 1) with value 0.5, delta gives (1.5, 1, 1) and assignment gives
                // (0.5, 1, 1); assigning 0 flattens the object on that axis.
                case Axis.X:
                    targetTransform.localScale = new Vector3(floatIsDelta ? targetTransform.localScale.x + value : value, targetTransform.localScale.y, targetTransform.localScale.z);
                    break;
                case Axis.Y:
                    targetTransform.localScale = new Vector3(targetTransform.localScale.x, floatIsDelta ? targetTransform.localScale.y + value : value, targetTransform.localScale.z);
                    break;
                case Axis.Z:
                    targetTransform.localScale = new Vector3(targetTransform.localScale.x, targetTransform.localScale.y, floatIsDelta ? targetTransform.localScale.z + value : value);
                    break;
                case Axis.XZ:
                    targetTransform.localScale = new Vector3(floatIsDelta ? targetTransform.localScale.x + value : value, targetTransform.localScale.y, floatIsDelta ? targetTransform.localScale.z + value : value);
                    break;
                case Axis.XY:
                    targetTransform.localScale = new Vector3(floatIsDelta ? targetTransform.localScale.x + value : value, floatIsDelta ? targetTransform.localScale.y + value : value, targetTransform.localScale.z);
                    break;
                case Axis.YZ:
                    targetTransform.localScale = new Vector3(targetTransform.localScale.x, floatIsDelta ? targetTransform.localScale.y + value : value, floatIsDelta ? targetTransform.localScale.z + value : value);
                    break;
                // The default branch serves XYZ and any other Axis value and scales uniformly:
                // delta 1 on (1, 1, 1) gives (2, 2, 2).
                default://XYZ
                    targetTransform.localScale = new Vector3(floatIsDelta ? targetTransform.localScale.x + value : value, floatIsDelta ? targetTransform.localScale.y + value : value, floatIsDelta ? targetTransform.localScale.z + value : value);
                    break;
            }

            OnEndShow();
        }

        /// <summary>
        /// 恢复运行前的状态
        /// </summary>
        public override void Reset()
        {
            if (targetTransform != null)
            {
                targetTransform.localScale = oriValue;
            }
        }
    }
}
