/*
 * Maps a float onto a list of half-open ranges and fires the UnityEvent of the first range that
 * contains it. Ranges are checked in array order, so where they overlap the earlier entry wins,
 * and a value outside every range fires nothing.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// Float值区段到事件的对应项
    /// </summary>
    [System.Serializable]
    public class FloatSegEvent
    {
        [Header("区段起始值，包含")]
        public float dicKeyIncludeStart;
        [Header("区段终止值,不包含")]
        public float dicKeyExcludeEnd;
        [Header("要触发的事件")]
        public UnityEvent targetEvent;
    }

    /// <summary>
    /// 将Float值区段转换成事件触发，Float值区段用Dictionary的Key表示
    /// </summary>
    public class DispFloatToSegEvent : DisplayBase
    {
        /// <summary>
        /// Float值区段Key，事件Event键值对数组
        /// </summary>
        [Header("Float区段触发事件,每个分段起始数值包含在本区段，终止数值不包含在本区段")]
        public FloatSegEvent[] segToEventsDictionary;


        private float value;

        public void Show(float _value)
        {
            OnStartShow();

            value = _value;
            // Any exception from the loop, including one from a null array, is logged and
            // swallowed, so OnEndShow still runs.
            try
            {
                foreach (var item in segToEventsDictionary)
                {
                    // Start is inclusive and end exclusive: with entries [0,1) and [1,2), a value
                    // of 1 fires only the second.
                    if (value >= item.dicKeyIncludeStart && value < item.dicKeyExcludeEnd)
                    {
                        if (item.targetEvent != null)
                        {
                            item.targetEvent.Invoke();
                        }else
                        {
                            Debug.Log("segToEventsDictionary的dicKey项(" + item.dicKeyIncludeStart + "-" + item.dicKeyExcludeEnd + ")对应的targetEvent为空");
                        }
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.Log("DispFloatToDicSegEvent运行出错." + ex.Message);
            }

            OnEndShow();
        }

    }
}
