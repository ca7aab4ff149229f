/*
 * Draws one random integer from minValueInclusive up to but not including maxValueExclusive and
 * passes it to UnityEvents as an int. StartTransData draws once, drives drivingEventByFirst while
 * drivenByFirstDatum is false and starts the timer in preTime. The per-frame override then draws a
 * new value for drivingEventAlways on every call when interval is about zero, or otherwise once
 * more than interval seconds have passed since preTime.
 */
using UnityEngine;
using UnityEngine.Events;
namespace Wormhole
{
    public class WmhRandomInt : WormHoleBase
    {
        [Header("随机取值的范围最大值，不包含该值")]
        public int maxValueExclusive = 10;
        [Header("随机取值的范围最小值，包含该值")]
        public int minValueInclusive = 0;

        /// <summary>
        /// 结果产生的整数
        /// </summary>
        private int value;
        [Header("【方法参数必须是int值】第一个数值驱动的事件")]
        public UnityEvent drivingEventByFirst;


        /*      时间依赖驱动器       */

        [Header("drivingEventAlways事件的间隔时间（秒），为0则每帧产生并执行，大于0则以秒")]
        public float interval = 0f;
        /// <summary>
        /// 上一次执行事件流的时间
        /// </summary>
        private float preTime;
        [Header("【方法参数必须是int值】每帧取一个随机值驱动的事件")]
        public UnityEvent drivingEventAlways;

        public void StartTransData()
        {
            OnStartTransData();
            // The int overload of Random.Range excludes the maximum, so the defaults 0 and 10 give
            // 0 to 9; equal bounds return the minimum.
            value = UnityEngine.Random.Range(minValueInclusive, maxValueExclusive);
            haveResultData = true;
            if (!drivenByFirstDatum)
            {
                if (drivingEventByFirst != null)
                {
                    // The out flag lands in drivenByFirstDatum, so this event is skipped while
                    // that flag stays true.
                    DriveEventWithInt(drivingEventByFirst, value, out drivenByFirstDatum);
                }
            }
            preTime = Time.time;
        }

        /// <summary>
        /// 每帧产生一个随机值来执行事件流
        /// </summary>
        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();

            if (drivingEventAlways != null)
            {
                if (Mathf.Approximately(interval, 0f))
                {
                    value = UnityEngine.Random.Range(minValueInclusive, maxValueExclusive);
                    if (drivingEventAlways != null)
                    {

                        DriveEventWithInt(drivingEventAlways, value, out _);
                    }
                }
                else
                {
                    // A negative interval fails the > 0 test, so drivingEventAlways is not driven;
                    // preTime moves only after a drive.
                    if (interval > 0f && Time.time - preTime > interval)
                    {
                        value = UnityEngine.Random.Range(minValueInclusive, maxValueExclusive);
                        if (drivingEventAlways != null)
                        {

                            DriveEventWithInt(drivingEventAlways, value, out _);
                        }
                        preTime = Time.time;
                    }
                }
            }
        }

    }
}
