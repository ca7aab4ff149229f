/*
 * Turns a stream of bools into UnityEvents. Each call fires the event for the current value, and
 * before it the transition event when the value differs from the previous call's.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    public class DispBoolToEvent : DisplayBase
    {
        /// <summary>
        /// This starts false, so a first call with true fires toTrueEvent, but a first call with
        /// false fires no toFalseEvent.
        /// </summary>
        private bool preValue;

        [Header("传入的值是true的时候触发的事件")]
        public UnityEvent beTrueEvent;

        [Header("传入的值是false的时候触发的事件")]
        public UnityEvent beFalseEvent;


        [Header("传入的值从false变为true的时候触发的事件")]
        public UnityEvent toTrueEvent;


        [Header("传入的值从true变为false的时候触发的事件")]
        public UnityEvent toFalseEvent;

        public void Show(bool value)
        {
            OnStartShow();

            if (value)
            {
                if (!preValue)
                {
                    toTrueEvent?.Invoke();
                }

                beTrueEvent?.Invoke();
            }
            else
            {
                if (preValue)
                {
                    toFalseEvent?.Invoke();
                }

                beFalseEvent?.Invoke();
            }

            preValue = value;

            OnEndShow();
        }

    }
}
