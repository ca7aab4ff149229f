/*
 * Turns a float into a bool by comparing it with a threshold, using the comparison chosen in the
 * inspector, and fires drivingEventByBoolOut with the result on every call.
 */
using UnityEngine;
using UnityEngine.Events;


namespace Wormhole
{
    /// <summary>
    /// WmhFloatToBool是WormHoleBase的派生类，插座数据转换端口–浮点数转布尔值
    /// WmhFloatToBool主要有以下属性和方法：
    /// 
    /// 属性：
    /// 
    /// compareThresholdType：布尔值比较的类型方式，如大于阈值、小于阈值……
    /// threshold：和传入值进行比较的阈值
    /// 
    /// 方法：
    /// 
    /// StartTransData(float _value)浮点数转成布尔值后数据驱动的方法：
    /// 
    /// drivingEventByBoolOut：布尔值作为参数的后续UnityEvent事件组
    /// </summary>   
    public class WmhFloatToBool : WormHoleBase
    {
        private bool value;

        /// <summary>
        /// 浮点数转布尔值，比较采用的类型
        /// </summary>
        [Header("转换时和阈值比较的类型，等于、不等于、大于、小于、大于等于、小于等于")]
        public NumberCompareType compareThresholdType;
        /// <summary>
        /// 和传入值进行比较的阈值
        /// </summary>
        [Header("用于数值转布尔做比较的阈值")]
        public float threshold;
        /// <summary>
        /// 浮点数转布尔成功以布尔值作为参数的后续UnityEvent事件组
        /// </summary>
        [Header("【参数必须是bool类型】转换成Bool值后，以该布尔值（bool）为参数的事件")]
        public UnityEvent drivingEventByBoolOut;

        /// <summary>
        /// 浮点数转布尔值之前数据驱动的方法
        /// </summary>

        public void StartTransData(float _value)
        {
            OnStartTransData();
            // Example with threshold 5: input 5 gives false for Greater but true for GreaterEqual,
            // and input 4.9 gives true for Lesser.
            switch (compareThresholdType)
            {
                case NumberCompareType.Equal:
                    // Equal and NotEqual use Mathf.Approximately, so values that differ only by
                    // float rounding, such as 0.1f + 0.2f against 0.3f, count as equal.
                    value = Mathf.Approximately(_value, threshold);
                    break;
                case NumberCompareType.NotEqual:
                    value = !Mathf.Approximately(_value, threshold);
                    break;
                case NumberCompareType.Greater:
                    value = (_value > threshold);
                    break;
                case NumberCompareType.Lesser:
                    value = (_value < threshold);
                    break;
                case NumberCompareType.GreaterEqual:
                    value = (_value >= threshold);
                    break;
                case NumberCompareType.LesserEqual:
                    value = (_value <= threshold);
                    break;
                default:
                    // Other enum values fall back to an exact == comparison.
                    value = (_value == threshold);
                    break;
            }

            if (drivingEventByBoolOut != null)
            {
                // The event's outcome is written to drivenByFirstDatum through the out parameter;
                // it does not stop later calls from firing again.
                DriveEventWithBool(drivingEventByBoolOut, value, out drivenByFirstDatum);
            }
        }
    }
}
