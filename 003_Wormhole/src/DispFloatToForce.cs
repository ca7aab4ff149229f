/*
 * Turns a float into a single-axis force on a Rigidbody. Show multiplies the input by
 * floatToForceScale and places it on the chosen axis of an otherwise zero vector. It then applies
 * that vector in world space or the body's local space with the configured ForceMode. There is no
 * reset, since the force acts through the physics engine.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 接收float值后，对目标物体施加力（Rigidbody.AddForce()）
    /// </summary>
    public class DispFloatToForce : DisplayBase
    {
        [Header("要加力的目标刚体")]
        public Rigidbody targetRigidboy;
        [Header("在局部坐标中添加力")]
        public bool relative;
        [Header("添加力的轴")]
        public AxisXYZ forceAxis;
        [Header("力模式")]
        public ForceMode forceMode;
        /// <summary>
        /// 输入的小数到力的缩放值，如果数值0.5，缩放值10，那力值为5
        /// </summary>
        [Header("输入的小数到力的缩放值，如果数值0.5，缩放值10，那力值为5")]
        public float floatToForceScale = 1f;

        public void Show(float _floatValue)
        {
            // Without a body the method logs and returns before OnStartShow, so neither the start
            // nor the end hook runs for that call.
            if (targetRigidboy == null)
            {
                Debug.LogError("没有指定targetRigidboy");
                return;
            }
            OnStartShow();

            switch (forceAxis)
            {
                case AxisXYZ.X:
                    if (relative)
                    {
                        // In relative mode the axis is the body's own, so an input of -2 with
                        // scale 3 pushes -6 along its local X whichever way it is turned.
                        targetRigidboy.AddRelativeForce(new Vector3(_floatValue * floatToForceScale, 0, 0), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddForce(new Vector3(_floatValue * floatToForceScale, 0, 0), forceMode);
                    }
                    break;
                case AxisXYZ.Y:
                    if (relative)
                    {
                        targetRigidboy.AddRelativeForce(new Vector3(0, _floatValue * floatToForceScale, 0), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddForce(new Vector3(0, _floatValue * floatToForceScale, 0), forceMode);
                    }
                    break;
                // The default branch handles Z and any other AxisXYZ value.
                default://Z
                    if (relative)
                    {
                        targetRigidboy.AddRelativeForce(new Vector3(0, 0, _floatValue * floatToForceScale), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddForce(new Vector3(0, 0, _floatValue * floatToForceScale), forceMode);
                    }
                    break;
            }

            OnEndShow();
        }
    }
}
