/*
 * Writes a float into one or more components of a transform's local Euler angles, either replacing
 * them or adding to them. Start resolves the target from the inspector field, then a scene search
 * by name, then this object, and records its starting angles. Show applies the value to the axes
 * chosen by targetAxis, and Reset writes the recorded angles back. Every selected axis receives
 * the same value.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 接收float值后，修改物体的localEulerAngles值，通常用于制作角色不完全物理运动的动画
    /// </summary>
    public class DispFloatToLocalEulerAngles : DisplayBase
    {

        [Header("要驱动的目标物体")]
        public Transform targetTransform;

        [Header("如果targetTransform初始设置为空，脚本会自动按照该名字进行检索，设置找到的第一个同名Transform作为目标物体")]
        public string targetTransformName;

        /// <summary>
        /// 使用名字来指定要驱动的物体，在场景中第一个找到的有该名字的物体
        /// </summary>
        public string TargetTransformName { get => targetTransformName; set => targetTransformName = value; }

        [Header("要驱动的轴")]
        public Axis targetAxis;

        [Header("要呈现的数字是增量还是直接赋值，勾选表示是增量")]
        public bool floatIsDelta;

        /// <summary>
        /// 脚本初始运行时记录的物体初始状态，供Reset使用
        /// </summary>
        private Vector3 oriValue;

        public void Show(float value)
        {
            //如果没有在sceneTransformTask中查找到，则在运行时查找
            if (targetTransform == null)
            {
                // This lookup only matters when the target is null at call time, such as Show
                // running before Start or the found object having been destroyed, because Start
                // otherwise falls back to this object.
                GameObject targetGameObject = GameObject.Find(targetTransformName);
                if (targetGameObject != null)
                {
                    targetTransform = targetGameObject.transform;
                }
            }
            // If the target is still unresolved, the call returns before OnStartShow and neither
            // hook runs.
            if (targetTransform == null)
            {
                return;
            }

            OnStartShow();

            // Each case rebuilds the whole vector because localEulerAngles is a struct property,
            // and its components cannot be assigned one at a time.
            switch (targetAxis)
            {
                // On X with current angles (10, 20, 30) and value 5, delta mode gives (15, 20, 30)
                // and assignment mode gives (5, 20, 30).
                case Axis.X:
                    targetTransform.localEulerAngles = new Vector3(floatIsDelta ? targetTransform.localEulerAngles.x + value : value, targetTransform.localEulerAngles.y, targetTransform.localEulerAngles.z);
                    break;
                case Axis.Y:
                    targetTransform.localEulerAngles = new Vector3(targetTransform.localEulerAngles.x, floatIsDelta ? targetTransform.localEulerAngles.y + value : value, targetTransform.localEulerAngles.z);
                    break;
                case Axis.Z:
                    targetTransform.localEulerAngles = new Vector3(targetTransform.localEulerAngles.x, targetTransform.localEulerAngles.y, floatIsDelta ? targetTransform.localEulerAngles.z + value : value);
                    break;
                // Two-axis cases add or assign the same value on both axes: XZ with delta 10 on
                // (5, 0, 20) gives (15, 0, 30).
                case Axis.XZ:
                    targetTransform.localEulerAngles = new Vector3(floatIsDelta ? targetTransform.localEulerAngles.x + value : value, targetTransform.localEulerAngles.y, floatIsDelta ? targetTransform.localEulerAngles.z + value : value);
                    break;
                case Axis.XY:
                    targetTransform.localEulerAngles = new Vector3(floatIsDelta ? targetTransform.localEulerAngles.x + value : value, floatIsDelta ? targetTransform.localEulerAngles.y + value : value, targetTransform.localEulerAngles.z);
                    break;
                case Axis.YZ:
                    targetTransform.localEulerAngles = new Vector3(targetTransform.localEulerAngles.x, floatIsDelta ? targetTransform.localEulerAngles.y + value : value, floatIsDelta ? targetTransform.localEulerAngles.z + value : value);
                    break;
                // The default branch covers XYZ and any other Axis value.
                default://XYZ
                    targetTransform.localEulerAngles = new Vector3(floatIsDelta ? targetTransform.localEulerAngles.x + value : value, floatIsDelta ? targetTransform.localEulerAngles.y + value : value, floatIsDelta ? targetTransform.localEulerAngles.z + value : value);
                    break;
            }

            OnEndShow();
        }

        void Start()
        {
            if (targetTransform == null)
            {
                // An empty name skips the search, so the component falls back to driving its own
                // transform.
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
                // Recorded only once; later Show calls never update it, so Reset returns to the
                // angles seen when Start ran.
                oriValue = targetTransform.localEulerAngles;
            }

        }

        /// <summary>
        /// 恢复运行前的状态
        /// </summary>
        public override void Reset()
        {
            if (targetTransform != null)
            {
                targetTransform.localEulerAngles = oriValue;
            }
        }

    }
}
