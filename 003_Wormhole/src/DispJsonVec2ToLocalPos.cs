/*
 * Moves a target transform to a local position read from a JSON Vector2, writing the two values
 * into two local axes chosen by targetPlane and leaving the third axis unchanged. Start resolves
 * the target: the assigned transform, else the first object found by name, else this object. It
 * also records that target's local position, which Reset puts back. Show repeats the same
 * resolution in case it runs before Start.
 */
using System;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 根据Vector2类型位置数据进行Transform本地坐标移动
    /// </summary>
    public class DispJsonVec2ToLocalPos : DisplayBase
    {
        /// <summary>
        /// Only XY and YZ are handled explicitly; every other value drives the X and Z axes.
        /// </summary>
        [Header("驱动平面")]
        public Plane targetPlane;

        /// <summary>
        /// Per-axis multiplier: the first component scales input x and the second scales input y,
        /// whichever axes they land on.
        /// </summary>
        [Header("将一个Vector2驱动到目标物体的本地坐标平面两个坐标上时的缩放系数")]
        public Vector2 scaleRatio = Vector2.one;

        [Header("要驱动的目标物体")]
        public Transform targetTransform;

        [Header("如果targetTransform初始设置为空，脚本会自动按照该名字进行检索，设置找到的第一个同名Transform作为目标物体")]
        public string targetTransformName;

        /// <summary>
        /// Local position captured in Start, read only by Reset.
        /// </summary>
        private Vector3 oriValue;

        public string TargetTransformName { get => targetTransformName; set => targetTransformName = value; }

        private void Start()
        {
            if (targetTransform == null)
            {
                //如果手动指定了transform，就用transform，没指定就用名字去找物体
                if (!string.IsNullOrEmpty(targetTransformName))
                {
                    // GameObject.Find returns only active objects, so an inactive object with this
                    // name is not found and the target falls back to this object's transform.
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
                //记录初始值
                oriValue = targetTransform.localPosition;

            }
        }
        public void Show(string JsonValue)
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
                    //如果名字指向未找到物体，则指向脚本所在物体
                    targetTransform = transform;
                }
            }
            if (targetTransform == null)
            {
                return;
            }

            OnStartShow();

            try
            {
                // JsonUtility expects an object such as {"x":1.5,"y":-2}; text that fails to parse
                // throws, the catch logs it, and the hooks still run.
                Vector2 vec2Value = JsonUtility.FromJson<Vector2>(JsonValue);
                //xz用于直接控制3D物体
                if (targetTransform != null)
                {
                    //根据驱动平面将Vector2的两个值赋给不同轴的坐标
                    switch (targetPlane)
                    {
                        case Plane.XY:
                            targetTransform.localPosition = new Vector3(vec2Value.x * scaleRatio.x, vec2Value.y * scaleRatio.y, targetTransform.localPosition.z);
                            break;
                        // Input {"x":2,"y":3} with scaleRatio (1, 0.5) on plane YZ gives a local
                        // position of (unchanged x, 2, 1.5).
                        case Plane.YZ:
                            targetTransform.localPosition = new Vector3(targetTransform.localPosition.x, vec2Value.x * scaleRatio.x, vec2Value.y * scaleRatio.y);
                            break;
                        default:
                            targetTransform.localPosition = new Vector3(vec2Value.x * scaleRatio.x, targetTransform.localPosition.y, vec2Value.y * scaleRatio.y);
                            break;
                    }



                }
            }
            catch (Exception e)
            {
                Debug.LogError("驱动显示失败." + e.Message);
            }

            OnEndShow();
        }

        public override void Reset()
        {
            if (targetTransform != null)
            {
                //还原初始值
                targetTransform.localPosition = oriValue;
            }
        }
    }
}
