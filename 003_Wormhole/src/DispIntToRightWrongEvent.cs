/*
 * Compares an integer against a freshly chosen target on each Show call and fires one of two
 * UnityEvents. The target comes from rightIntsPool when it has entries, otherwise from the
 * inclusive range rightIntsAreaStart to rightIntsAreaEnd. With several candidates, the right
 * answer can change from one call to the next.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 根据int数值驱动不同的UI显示方式
    /// </summary>
    public class DispIntToRightWrongEvent : DisplayBase
    {
        [Header("传进Show方法的Int数值是目标值的话，所要触发的事件")]
        public UnityEvent eventOfEqualTarget;

        [Header("传进Show方法的Int数值不是目标值的话，所要触发的事件")]
        public UnityEvent eventOfNotEqualTarget;

        [Header("正确的目标整数值的池子,这个参数有值的话，下面的范围参数将无效，一个值则表示固定的正确取值，多个值则自动随机")]
        public int[] rightIntsPool;

        [Header("正确的整数范围，intsPool为空的时候正确设置则有效，一个值则表示固定的正确取值，多个值则自动随机")]
        public int rightIntsAreaStart;
        public int rightIntsAreaEnd;

        //根据上面的得出的值，当前刺激正确的取值
        private int curTargetInt;


        public void Show(int value)
        {
            OnStartShow();


            //优先使用池子里正确的整数值
            if (rightIntsPool.Length != 0)
            {
                //如果范围中只有一个值，默认就是固定值
                if (rightIntsPool.Length == 1)
                {
                    curTargetInt = rightIntsPool[0];
                }
                //如果值多余1个，任意取一个作为正解
                else
                {
                    // The int overload of Random.Range excludes its upper bound, so passing the
                    // pool length lets every entry be drawn.
                    int index = UnityEngine.Random.Range(0, rightIntsPool.Length);
                    curTargetInt = rightIntsPool[index];
                }
            }
            //如果没有，根据整数范围设置
            else
            {
                //确保范围至少为1个整数（>=)
                if (rightIntsAreaEnd == rightIntsAreaStart)
                {
                    // Equal bounds give a fixed target. When end is larger, the draw below adds 1
                    // to end because the int overload excludes its maximum, so start 2 and end 5
                    // can give 2, 3, 4 or 5.
                    curTargetInt = rightIntsAreaEnd;
                }
                else if (rightIntsAreaEnd > rightIntsAreaStart)
                    curTargetInt = UnityEngine.Random.Range(rightIntsAreaStart, rightIntsAreaEnd + 1);
                else
                {
                    curTargetInt = -9999;
                    Debug.LogError("rightIntsAreaEnd只能大于或等于 rightIntsAreaStart");
                }
            }


            // An exception thrown by a listener is caught and logged as a plain message, and
            // OnEndShow still runs.
            try
            {
                if (value == curTargetInt)
                {
                    eventOfEqualTarget?.Invoke();
                }
                else
                {
                    eventOfNotEqualTarget?.Invoke();
                }

            }
            catch (Exception e)
            {
                Debug.Log("DispIntToRightWrongEvent运行出错." + e.Message);
            }
            OnEndShow();
        }
    }
}
