/*
 * Sets a target transform's local position from a JSON Vector3, scaled per axis by valueRatio.
 * Start resolves the target (assigned, else found by name, else this object) and records its local
 * position for Reset. Show only tries the name lookup when the target is unset. Before Start, a
 * name that finds nothing makes Show return without calling either hook.
 */
using System;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 根据Vector3类型位置数据进行Transform本地坐标移动
    /// </summary>
    public class DispJsonVec3ToLocalPos : DisplayBase
    {

        /// <summary>
        /// Component-wise multiplier: input (1, 2, 3) with ratio (2, 2, 0) gives a local position
        /// of (2, 4, 0).
        /// </summary>
        [Header("将一个Vector3驱动到目标物体的本地坐标XYZ上时的比例系数")]
        public Vector3 valueRatio = Vector3.one;

        [Header("要驱动的目标物体")]
        public Transform targetTransform;

        [Header("如果targetTransform初始设置为空，脚本会自动按照该名字检索出该名字的物体，找不到则指向脚本所在物体")]
        public string targetTransformName;

        private Vector3 oriValue;

        public string TargetTransformName { get => targetTransformName; set => targetTransformName = value; }

        public void Show(string JsonValue)
        {
            if (targetTransform == null)
            {
                //如果手动指定了transform，就用transform，没指定就用名字去找物体
                GameObject targetGameObject = GameObject.Find(targetTransformName);
                if (targetGameObject != null)
                {
                    targetTransform = targetGameObject.transform;
                }
            }



            // This is the only early exit from Show, and it skips both hooks.
            if (targetTransform == null)
            {
                return;
            }

            OnStartShow();

            try
            {
                // Fields missing from the JSON stay 0, so {"x":5} puts the target at (5 *
                // valueRatio.x, 0, 0).
                Vector3 vec3Value = JsonUtility.FromJson<Vector3>(JsonValue);

                targetTransform.localPosition = new Vector3(vec3Value.x * valueRatio.x, vec3Value.y * valueRatio.y, vec3Value.z * valueRatio.z);

            }
            catch (Exception e)
            {
                Debug.LogError("驱动显示失败." + e.Message);
            }

            OnEndShow();
        }

        private void Start()
        {
            if (targetTransform == null)
            {
                //优先使用手动塞的物体
                if (!string.IsNullOrEmpty(targetTransformName))
                {
                    GameObject targetGameObject = GameObject.Find(targetTransformName);
                    if (targetGameObject != null)
                    {
                        targetTransform = targetGameObject.transform;
                    }
                }

                //名字找不到物体的话，就用自身物体，因为Transform基本上是任何物体都必备的组件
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

        /// <summary>
        /// Writes back the position recorded in Start; if Start never resolved a target, nothing
        /// changes.
        /// </summary>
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
