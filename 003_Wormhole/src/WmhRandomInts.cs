/*
 * Produces resultFloatsCount random integers, each from minValueInclusive up to but not including
 * maxValueExclusive, and sends them as one comma-separated string. StartTransData builds a batch
 * and drives drivingEventByFirst only while drivenByFirstDatum is false, then sets preTime. The
 * per-frame override builds a fresh batch for drivingEventAlways on each call when interval is
 * approximately zero, or otherwise after more than interval seconds since preTime. Each batch
 * replaces the value array.
 */
using UnityEngine;
using UnityEngine.Events;
namespace Wormhole
{
    public class WmhRandomInts : WormHoleBase
    {
        [Header("随机取值的范围最大值，不包含该值")]
        public int maxValueExclusive = 10;
        [Header("随机取值的范围最小值，包含该值")]
        public int minValueInclusive = 0;

        public int MinValueInclusive
        {
            get => minValueInclusive;
            set => minValueInclusive = value;
        }

        public int MaxValueInclusive
        {
            get => maxValueExclusive;
            set => maxValueExclusive = value;
        }

        [Header("随机产生的整数数组的个数")]
        public int resultFloatsCount = 10;
        /// <summary>
        /// 结果产生的整数
        /// </summary>
        private int[] value;
        [Header("【方法参数必须是float数组值】第一个数值驱动的事件")]
        public UnityEvent drivingEventByFirst;


        /*      时间依赖驱动器       */

        [Header("drivingEventAlways事件的间隔时间（秒），为0则每帧产生并执行，大于0则以秒")]
        public float interval = 0f;
        /// <summary>
        /// 上一次执行事件流的时间
        /// </summary>
        private float preTime;
        [Header("【方法参数必须是float数组值】每帧取一个随机值驱动的事件")]
        public UnityEvent drivingEventAlways;

        public int ResultFloatsCount
        {
            get => resultFloatsCount;
            set => resultFloatsCount = value;
        }
        public void StartTransData()
        {
            OnStartTransData();
            // With a count of zero the loop is skipped and the event receives an empty string.
            if (resultFloatsCount <= 0)
            {
                Debug.Log($"{transform.name}的脚本WmhRandomInts的resultFloatsCount必须大于等于1才有效");
            }
            string result = "";   //最终产生的整数的传输字符串形式
            value = new int[resultFloatsCount];
            for (int i = 0; i < resultFloatsCount; i++)
            {
                // Integer Random.Range excludes the maximum, so bounds 0 and 10 give values 0 to
                // 9.
                value[i] = UnityEngine.Random.Range(minValueInclusive, maxValueExclusive);
                result += value[i].ToString() + ",";
            }
            //如果最后一位是逗号那么去掉
            if (result.EndsWith(','))
            {
                // Example: draws 4, 0 and 7 build "4,0,7," and the trim leaves "4,0,7".
                result = result.Remove(result.Length - 1);
            }
            haveResultData = true;
            if (!drivenByFirstDatum)
            {
                if (drivingEventByFirst != null)
                {
                    // Stores the driven flag in drivenByFirstDatum, which gates this branch on
                    // later calls.
                    DriveEventWithString(drivingEventByFirst, result, out drivenByFirstDatum);
                }
            }
            // The timed branch in OnUpdateDrivingEvent measures its first interval from here.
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
                // An interval within float tolerance of zero sends a new batch on every call; a
                // negative one reaches the else branch and never passes its > 0 test.
                if (Mathf.Approximately(interval, 0f))
                {
                    string result = ""; //整数的字符串
                    value = new int[resultFloatsCount];
                    for (int i = 0; i < resultFloatsCount; i++)
                    {
                        value[i] = UnityEngine.Random.Range(minValueInclusive, maxValueExclusive);
                        result += value[i].ToString() + ",";
                    }
                    //如果最后一位是逗号那么去掉
                    if (result.EndsWith(','))
                    {
                        result = result.Remove(result.Length - 1);
                    }
                    if (drivingEventAlways != null)
                    {

                        DriveEventWithString(drivingEventAlways, result, out _);
                    }
                }
                else
                {
                    // The strict comparison means that, with interval 1 and preTime 5.0, the next
                    // batch goes out on the first call after Time.time passes 6.0; preTime then
                    // restarts from that call.
                    if (interval > 0f && Time.time - preTime > interval)
                    {
                        string result = ""; //整数的字符串
                        value = new int[resultFloatsCount];
                        for (int i = 0; i < resultFloatsCount; i++)
                        {
                            value[i] = UnityEngine.Random.Range(minValueInclusive, maxValueExclusive);
                            result += value[i].ToString() + ",";
                        }
                        //如果最后一位是逗号那么去掉
                        if (result.EndsWith(','))
                        {
                            result = result.Remove(result.Length - 1);
                        }
                        if (drivingEventAlways != null)
                        {

                            DriveEventWithString(drivingEventAlways, result, out _);
                        }
                        preTime = Time.time;
                    }
                }
            }
        }

    }

}
