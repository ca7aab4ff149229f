/*
 * Sends the local clock's hour, minute and second to int and float events on each driving update.
 * It runs once started by StartTransData, or at startup when startAtBeginning is set.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    public class WmhTimeNowToNumbers : WormHoleBase
    {
        [Header("标记是否在开始的时候就直接启动，不勾选的话就配置StartTransData进行交互启动")]
        public bool startAtBeginning;
        
        [Header("【方法参数必须是int值】小时数字驱动的事件")]
        public UnityEvent drivingEventByHour;

        [Header("【方法参数必须是int值】分钟数字驱动的事件")]
        public UnityEvent drivingEventByMinute;

        [Header("【方法参数必须是int值】秒数字驱动的事件")]
        public UnityEvent drivingEventBySecond;

        [Header("【方法参数必须是float值】小时数字驱动的float类事件")]
        public UnityEvent drivingEventByHourFloat;

        [Header("【方法参数必须是float值】分钟数字驱动的float类事件")]
        public UnityEvent drivingEventByMinuteFloat;

        [Header("【方法参数必须是float值】秒数字驱动的float类事件")]
        public UnityEvent drivingEventBySecondFloat;
        
        /// <summary>
        /// With startAtBeginning set, the events start without any outside call.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (startAtBeginning)
            {
                StartTransData();
            }
        }

        /// <summary>
        /// Marks a result as available at once, since the clock always has a value to send.
        /// </summary>
        public void StartTransData()
        {
            OnStartTransData();
            haveResultData = true;
        }
        
        /// <summary>
        /// Each set event gets its number, and unset ones are skipped. Example: at 14:05:09, hour
        /// events get 14, minute events 5 and second events 9, as int or float.
        /// </summary>
        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();

            // One reading of the clock for all values, so those sent in one update belong to the
            // same time.
            DateTime now = DateTime.Now;
            if (drivingEventByHour!=null)
            {
                DriveEventWithInt(drivingEventByHour,now.Hour,out _);
            }
            if (drivingEventByMinute!=null)
            {
                DriveEventWithInt(drivingEventByMinute,now.Minute,out _);
            }
            if (drivingEventBySecond!=null)
            {
                DriveEventWithInt(drivingEventBySecond,now.Second,out _);
            }
            if (drivingEventByHourFloat!=null)
            {
                DriveEventWithFloat(drivingEventByHourFloat,now.Hour,out _);
            }
            if (drivingEventByMinuteFloat!=null)
            {
                DriveEventWithFloat(drivingEventByMinuteFloat,now.Minute,out _);
            }
            if (drivingEventBySecondFloat!=null)
            {
                DriveEventWithFloat(drivingEventBySecondFloat,now.Second,out _);
            }
        }
    }
}
