/*
 * Spawns one instance of a prefab chosen by index from a list on each Show call and keeps the
 * instances in spawn order. Show first applies the maxCount limit, either removing earlier
 * instances or refusing to spawn. It then instantiates under spawnParent, optionally copying a
 * reference transform's pose. Hide turns off one instance's renderers without removing it, and
 * Reset destroys them all.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 根据传进来的命令生成给定的物体，可以选择生成后的位姿以什么为参考
    /// </summary>
    public class DispIntToPrefabNumSpawn : DisplayBase
    {
        /// <summary>
        /// Decides what Show does once the list holds maxCount or more instances: true removes
        /// earlier instances before spawning, false returns without spawning and without calling
        /// the start and end hooks.
        /// </summary>
        [Header("超过最大值时删除，勾选则删除，不勾选则停止继续生成")]
        public bool deleteWhenOverMax;

        //控制最大个数
        [Header("生成的最大个数，超过则会销毁最先生成的")]
        public int maxCount = 1;

        /// <summary>
        /// Show's argument is an index into this array, not a count.
        /// </summary>
        [Header("要产生的Transform的原型列表，Prefab可以引用资源也可以引用场景中的物体（场景中的Prefab可以设为不可见，生成会自动可见）")]
        public Transform[] targetPrefabs;

        //产生的结果在这里
        private System.Collections.Generic.List<Transform> resultTransforms = new System.Collections.Generic.List<Transform>();

        [Header("产生的Transform的父物体,置空则就是本脚本所在物体")]
        public Transform spawnParent;

        [Header("生成后位姿参考Transform,不设置的话就自动生成在spawnParent自身的默认位置")]
        public Transform refTransform;

        /// <summary>
        /// 设置最大数量
        /// </summary>
        public int MaxCount { get => maxCount; set => maxCount = value; }

        private void Awake()
        {
            if (spawnParent == null)
            {
                spawnParent = transform;

            }
        }

        /// <summary>
        /// 根据给出的一组Prefab使用，生成数目匹配的物体，有按数量增减控制，也有全部清除重新按命令生成模式
        /// </summary>
        /// <param name="_targetNum"></param>
        public void Show(int _targetNum)
        {
            //check非空
            if (targetPrefabs == null || targetPrefabs.Length == 0)
            {
                Debug.LogError(transform.name + "的脚本DispIntToPrefabNumSpawn未指定targetPrefabs");
                return;
            }

            //如果超过最大数量了，根据指定的方式删除或停止生成
            if (resultTransforms != null && resultTransforms.Count >= maxCount && _targetNum < targetPrefabs.Length)
            {
                //如果要删除
                if (deleteWhenOverMax)
                {
                    //删除之前的所有导致超过的，比如最大是3，现在5个那么前2个全部要删除
                    for (int i = resultTransforms.Count - maxCount; i >= 0; i--)
                    {
                        Destroy(resultTransforms[i].gameObject);
                        resultTransforms.RemoveAt(i);
                    }
                }
                else
                {
                    return;
                }
            }

            OnStartShow();

            // The input is used as an index into targetPrefabs; a value too large is logged and
            // nothing is spawned or destroyed, but the start and end hooks still run.
            if (_targetNum < targetPrefabs.Length)
            {
                SpawnTransform(targetPrefabs[_targetNum]);
            }
            else
            {
                Debug.LogError(transform.name + "的脚本DispIntToPrefabNumSpawn指定的targetPrefabs只有" + targetPrefabs.Length + "个成员，但Show方法调用生成第" + _targetNum + "个Prefab的实例，超出数组容量");
            }

            OnEndShow();
        }

        private void SpawnTransform(Transform _targetPrefab)
        {
            // Instantiate with a parent keeps the prefab's local pose relative to spawnParent, and
            // activating the copy lets a hidden scene object act as the prefab.
            Transform tempTransform = Instantiate(_targetPrefab, spawnParent);
            tempTransform.gameObject.SetActive(true);
            //先复制一遍位姿，让用户可以选择生成后再手动定位姿
            if(refTransform!=null)
            {
                tempTransform.position = refTransform.position;
                tempTransform.eulerAngles = refTransform.eulerAngles;
                tempTransform.localScale = refTransform.localScale;
            }
            resultTransforms.Add(tempTransform);

            
                
        }

        /// <summary>
        /// 为了体改外部模型的能力，目前实现只隐藏唯一标识外部模型的类型
        /// </summary>
        /// <param name="_targetNum"></param>
        public void Hide(int _targetNum)
        {
            // The index counts instances in spawn order, not prefabs. The instance stays in the
            // list and still counts toward maxCount, and GetComponentsInChildren without arguments
            // skips inactive children, so their renderers stay as they are.
            if (resultTransforms != null&& _targetNum < resultTransforms.Count)
            {
                Renderer[] childRenderers = resultTransforms[_targetNum].GetComponentsInChildren<Renderer>();

                for (int i = 0, count = childRenderers.Length; i < count; i++)
                {
                    childRenderers[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Destroys every spawned instance and clears the list after the base reset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            if (resultTransforms != null)
            {
                for (int i = 0, length = resultTransforms.Count; i < length; i++)
                {
                    Destroy(resultTransforms[i].gameObject);
                }
                resultTransforms.Clear();
            }
        }
    }
}
