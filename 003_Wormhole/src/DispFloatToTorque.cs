/*
 * Turns a float into a single-axis torque on a Rigidbody. Show scales the input by
 * floatToTorqueScale and puts it on the chosen axis of an otherwise zero vector. It applies that
 * vector about the body's local axes by default, or the world axes, using the configured
 * ForceMode. There is no Reset override here.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 接收float值后，对目标物体施加转矩（Rigidbody.AddTorque()）
    /// </summary>
    public class DispFloatToTorque : DisplayBase
    {
        [Header("要加力矩的目标刚体")]
        public Rigidbody targetRigidboy;
        [Header("在局部坐标中添加力矩")]
        public bool relative = true;
        [Header("添加力的轴")]
        public AxisXYZ torqueAxis;
        [Header("力模式")]
        public ForceMode forceMode;
        /// <summary>
        /// 输入的小数到力的缩放值，如果数值0.5，缩放值10，那力值为5
        /// </summary>
        [Header("输入的小数到力矩的缩放值，如果数值0.5，缩放值10，那力值为5")]
        public float floatToTorqueScale = 1f;

        public void Show(float _floatValue)
        {
            // A missing body is logged as an error and the call returns before OnStartShow, so
            // neither hook runs.
            if (targetRigidboy == null)
            {
                Debug.LogError("没有指定targetRigidboy");
                return;
            }
            OnStartShow();

            switch (torqueAxis)
            {
                case AxisXYZ.X:
                    if (relative)
                    {
                        // In relative mode an input of 0.2 with scale 50 applies a torque of 10
                        // about the body's own X axis, whichever way it faces.
                        targetRigidboy.AddRelativeTorque(new Vector3(_floatValue * floatToTorqueScale, 0, 0), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddTorque(new Vector3(_floatValue * floatToTorqueScale, 0, 0), forceMode);
                    }
                    break;
                case AxisXYZ.Y:
                    if (relative)
                    {
                        targetRigidboy.AddRelativeTorque(new Vector3(0, _floatValue * floatToTorqueScale, 0), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddTorque(new Vector3(0, _floatValue * floatToTorqueScale, 0), forceMode);
                    }
                    break;
                // Z and any other AxisXYZ value fall into this branch.
                default://Z
                    if (relative)
                    {
                        targetRigidboy.AddRelativeTorque(new Vector3(0, 0, _floatValue * floatToTorqueScale), forceMode);
                    }
                    else
                    {
                        targetRigidboy.AddTorque(new Vector3(0, 0, _floatValue * floatToTorqueScale), forceMode);
                    }
                    break;
            }

            OnEndShow();
        }
    }
}
