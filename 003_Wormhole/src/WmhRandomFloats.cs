/*
 * Generates an array of random floats in an inclusive range, joins them into one comma-separated
 * string and passes that string to UnityEvents. StartTransData makes one batch and drives
 * drivingEventByFirst only while the base flag drivenByFirstDatum is false. It also stamps
 * preTime. The per-frame override then makes a fresh batch for drivingEventAlways, either on every
 * call when interval is about zero or once more than interval seconds have passed since preTime.
 * Each batch replaces the value array, so it holds only the latest draw.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
namespace Wormhole
{
    public class WmhRandomFloats : WormHoleBase
    {
        [Header("随机取值的范围最小值，包含该值")]
        public float minValueInclusive = 0;
        [Header("随机取值的范围最大值，包含该值")]
        public float maxValueInclusive = 1;

        public float MinValueInclusive
        {
            get => minValueInclusive;
            set => minValueInclusive = value;
        }

        public float MaxValueInclusive
        {
            get => maxValueInclusive;
            set => maxValueInclusive = value;
        }

        [Header("随机产生的小数数组的个数")]
        public int resultFloatsCount = 10;
        /// <summary>
        /// 结果数据个数，也就是随机产生的小数的个数
        /// </summary>
        public int ResultFloatsCount
        {
            get => resultFloatsCount;
            set => resultFloatsCount = value;
        }
        /// <summary>
        /// 结果产生的小数随机数组
        /// </summary>
        private float[] value;
        [Header("【方法参数必须是String连接的float[]值】第一个数值驱动的事件")]
        public UnityEvent drivingEventByFirst;


        /*      时间依赖驱动器       */

        [Header("drivingEventAlways事件的间隔时间（秒），为0则每帧产生并执行，大于0则以秒")]
        public float interval = 0f;
        /// <summary>
        /// 上一次执行事件流的时间
        /// </summary>
        private float preTime;
        [Header("【方法参数必须是String连接的float[]值】每帧取一个随机值驱动的事件")]
        public UnityEvent drivingEventAlways;

        public void StartTransData(string floats)
        {
            OnStartTransData();
            // With a count of zero the loop below runs no times, and the event receives an empty
            // string.
            if (resultFloatsCount <= 0)
            {
                Debug.Log($"{transform.name}的脚本WmhRandomFloats的resultFloatsCount必须大于等于1才有效");
            }
            string result = "";   //最终产生的小数的传输字符串形式
            value = new float[resultFloatsCount];
            for (int i = 0; i < resultFloatsCount; i++)
            {
                // The float overload of Random.Range can return either bound, which matches the
                // inclusive headers; with min 0 and max 1 every entry lies in [0, 1].
                value[i] = UnityEngine.Random.Range(minValueInclusive, maxValueInclusive);
                // Written with the invariant culture, so no value contains a comma of its own and
                // the list splits back on any locale.
                result += value[i].ToString(CultureInfo.InvariantCulture) + ",";
            }
            //如果最后一位是逗号那么去掉
            if (result.EndsWith(','))
            {
                // Example with three draws: the loop builds "0.25,0.5,0.75," and the trim leaves
                // "0.25,0.5,0.75".
                result = result.Remove(result.Length - 1);
            }
            haveResultData = true;
            if (!drivenByFirstDatum)
            {
                if (drivingEventByFirst != null)
                {
                    // The out flag is stored in drivenByFirstDatum, so while it stays true later
                    // calls skip this event.
                    DriveEventWithString(drivingEventByFirst, result, out drivenByFirstDatum);
                }
            }
            // Starts the interval timer from this call, so the first timed drive comes more than
            // interval seconds after StartTransData.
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
                // Mathf.Approximately treats an interval within float tolerance of zero as zero,
                // so a new batch is built and sent on every call. A negative interval falls to the
                // else branch and fails its > 0 test there, so nothing is sent.
                if (Mathf.Approximately(interval, 0f))
                {
                    string result = ""; //小数的字符串
                    value = new float[resultFloatsCount];
                    for (int i = 0; i < resultFloatsCount; i++)
                    {
                        value[i] = UnityEngine.Random.Range(minValueInclusive, maxValueInclusive);
                        result += value[i].ToString(CultureInfo.InvariantCulture) + ",";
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
                    // Example: with interval 0.5 and preTime 10.0 the first drive happens on the
                    // first call where Time.time exceeds 10.5. preTime then becomes that call's
                    // time, so each gap is at least interval and usually a little longer.
                    if (interval > 0f && Time.time - preTime > interval)
                    {
                        string result = ""; //小数的字符串
                        value = new float[resultFloatsCount];
                        for (int i = 0; i < resultFloatsCount; i++)
                        {
                            value[i] = UnityEngine.Random.Range(minValueInclusive, maxValueInclusive);
                            result += value[i].ToString(CultureInfo.InvariantCulture) + ",";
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
