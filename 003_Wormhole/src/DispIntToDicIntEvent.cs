/*
 * Fires the UnityEvent bound to an int key. Show scans the array in order and invokes the first
 * entry whose key equals the input, so later duplicates of that key never fire and an unknown key
 * does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 建立int到Event的键值对字典
    /// </summary>
    [Serializable]
    public class DicIntEvent
    {
        public int dicKey;
        public UnityEvent targetEvent;
    }


    /// <summary>
    /// 接收Int值，并根据内部字典设置查找到其绑定的Event事件运行
    /// </summary>
    public class DispIntToDicIntEvent : DisplayBase
    {
        [Header("int整形对应的触发事件")]
        public DicIntEvent[] intToEventsDictionary;

        public void Show(int value)
        {
            OnStartShow();

            // Exceptions from the scan, including one from a null array, are logged and swallowed,
            // so OnEndShow is still reached.
            try
            {
                foreach (var item in intToEventsDictionary)
                {
                    if (value == item.dicKey)
                    {
                        if (item.targetEvent != null)
                        {
                            item.targetEvent.Invoke();
                        }else
                        {
                            Debug.Log("intToEventsDictionary的dicKey项" + item.dicKey + "对应的targetEvent为空");
                        }

                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {

                Debug.Log("DispIntToDicEvent运行出错."+ex.Message) ;
            }

            OnEndShow();
        }

    }
}
