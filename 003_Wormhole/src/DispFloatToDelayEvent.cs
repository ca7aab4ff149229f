/*
 * Fires a UnityEvent after a fixed delay each time Show is called, ignoring any float passed in.
 * Each call stops the pending coroutine before starting a new one, so rapid calls keep pushing the
 * event back and only the last one fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// Float触发事件要延迟运行
    /// </summary>
    public class DispFloatToDelayEvent : DisplayBase
    {

        [Header("Show方法调用后，延时的时长")]
        public float delayTime = 1f;

        private Coroutine delayCoroutine;

        [Header("延时驱动的事件，无所谓参数")]
        public UnityEvent drivingEvent;

        /// <summary>
        /// 接到float值后，立即开启延时
        /// </summary>
        /// <param name="_floatValue"></param>
        public void Show(float _floatValue)
        {
            OnStartShow();

            // With delayTime 1, calls at 0s and 0.6s cancel the first wait, and the event fires
            // once at 1.6s.
            if (delayCoroutine != null)
            {
                StopCoroutine(delayCoroutine);
            }
            delayCoroutine = StartCoroutine(DelayCall());

            OnEndShow();
        }

        /// <summary>
        /// 直接调用查看延时效应
        /// </summary>
        public void Show()
        {
            OnStartShow();

            if (delayCoroutine != null)
            {
                StopCoroutine(delayCoroutine);
            }
            delayCoroutine = StartCoroutine(DelayCall());

            OnEndShow();
        }

        /// <summary>
        /// 延时的协程
        /// </summary>
        /// <returns></returns>
        IEnumerator DelayCall()
        {
            yield return new WaitForSeconds(delayTime);
            drivingEvent?.Invoke();
        }
    }

}
