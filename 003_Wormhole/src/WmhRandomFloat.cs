/*
 * Produces random floats in a set range and sends them to float events. StartTransData draws one
 * value for the first-value event and starts the interval clock. OnUpdateDrivingEvent then draws a
 * fresh value for the periodic event on each call or once per interval.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 在设定范围内取随机浮点数
    /// </summary>
    public class WmhRandomFloat : WormHoleBase
    {
        [Header("随机取值的范围最小值，包含该值")]
        public float minValueInclusive = 0;
        public float MinValueInclusive
        {
            get
            {
                return minValueInclusive;
            }
            set
            {
                minValueInclusive = value;
            }
        }
        [Header("随机取值的范围最大值，包含该值")]
        public float maxValueInclusive = 1;
        public float MaxValueInclusive
        {
            get
            {
                return maxValueInclusive;
            }
            set
            {
                maxValueInclusive = value;
            }
        }
        /// <summary>
        /// The last value drawn; every drive draws a new one.
        /// </summary>
        private float value = 0f;



        [Header("【方法参数必须是float值】第一个数值驱动的事件")]
        public UnityEvent drivingEventByFirst;


        /// <summary>
        /// 事件合并驱动计算的间隔时间（秒）
        /// </summary>
        [Header("drivingEventAlways事件的间隔时间（秒），为0则每帧产生并执行，大于0则以秒")]
        public float interval;
        private float preTime;
        [Header("【方法参数必须是float值】每帧取一个随机值驱动的事件")]
        public UnityEvent drivingEventAlways;



        public void StartTransData()
        {
            OnStartTransData();
            // The float overload of Random.Range includes both ends.
            value = Random.Range(minValueInclusive, maxValueInclusive);
            haveResultData = true;
            // Fires only while drivenByFirstDatum is false; the flag written back decides whether
            // a later start fires it again.
            if (!drivenByFirstDatum && drivingEventByFirst != null)
            {
                DriveEventWithFloat(drivingEventByFirst, value, out drivenByFirstDatum);
            }
            preTime = Time.time;
        }

        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();
            if (drivingEventAlways != null)
            {
                // Approximately treats a tiny interval as zero, giving a new value on every call.
                // A negative interval never drives.
                if (Mathf.Approximately(interval, 0))
                {
                    value = Random.Range(minValueInclusive, maxValueInclusive);
                    DriveEventWithFloat(drivingEventAlways, value, out _);
                }
                else if (interval > 0 && Time.time - preTime > interval)
                {
                    // Example: interval 0.5 and a start at t=10 give the first periodic value on
                    // the first call after t=10.5, and then the clock restarts.
                    value = Random.Range(minValueInclusive, maxValueInclusive);
                    DriveEventWithFloat(drivingEventAlways, value, out _);
                    preTime = Time.time;
                }
            }
        }
    }
}
