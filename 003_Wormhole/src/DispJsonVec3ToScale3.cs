/*
 * Sets a target transform's local scale from a JSON Vector3, multiplied per axis by valueRatio.
 * Start chooses the target (assigned, found by name, or this object) and stores its starting scale
 * so Reset can restore it. Show resolves the target the same way if it is still unset.
 */
using System;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 根据Vector3类型缩放3D来驱动
    /// </summary>
    public class DispJsonVec3ToScale3 : DisplayBase
    {
        /// <summary>
        /// Applied component by component: input (2, 2, 2) with ratio (1, 0.5, 1) gives a local
        /// scale of (2, 1, 2), and a zero in any component flattens that axis.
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
                if (!string.IsNullOrEmpty(targetTransformName))
                {
                    GameObject targetGameObject = GameObject.Find(targetTransformName);
                    if (targetGameObject != null)
                    {
                        targetTransform = targetGameObject.transform;
                    }
                }
                //指向脚本的物体
                if (targetTransform == null)
                {
                    //指向脚本的物体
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
                Vector3 vec3Value = JsonUtility.FromJson<Vector3>(JsonValue);

                // The new scale replaces the old one rather than multiplying it, so repeated calls
                // with the same input give the same result.
                targetTransform.localScale = new Vector3(vec3Value.x * valueRatio.x, vec3Value.y * valueRatio.y, vec3Value.z * valueRatio.z);

            }
            catch (Exception e)
            {
                // Input that does not parse is logged here and leaves the scale as it was;
                // OnEndShow still runs.
                Debug.LogError("驱动显示失败." + e.Message);
            }
           
            OnEndShow();
        }

        private void Start()
        {
            if (targetTransform == null)
            {
                GameObject targetGameObject = GameObject.Find(targetTransformName);
                if (targetGameObject != null)
                {
                    targetTransform = targetGameObject.transform;
                }
                //名字找不到物体的话，就用自身物体，与Show一致
                if (targetTransform == null)
                {
                    targetTransform = transform;
                }
            }            
            

            if (targetTransform != null)
            {
                //记录初始值
                oriValue = targetTransform.localScale;

            }
        }

        /// <summary>
        /// Restores the scale captured in Start.
        /// </summary>
        public override void Reset()
        {
            if (targetTransform != null)
            {
                //还原初始值
                targetTransform.localScale = oriValue;
            }
        }
    }
}
