/*
 * Converts a float to an int and fires drivingEventByIntOut with it on each call, with no range
 * check or lock.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// WmhFloatToInt是WormHoleBase的派生类，插座数据转换端口–浮点数转整数
    /// WmhFloatToInt主要有以下属性和方法：
    /// 
    /// 属性：无
    /// 
    /// 方法：
    /// 
    /// StartTransData(float _value)浮点数转成整数成功后数据驱动的方法：  
    /// 
    /// drivingEventByIntOut：整数作为参数的后续UnityEvent事件组
    /// </summary>

    public class WmhFloatToInt : WormHoleBase
    {
        private int value;

        /// <summary>
        /// 浮点数转换出参数类型为整数的后续UnityEvent事件
        /// </summary>
        [Header("【参数必须是int类型】转换成整数后，以该整数（int）为参数的事件")]
        public UnityEvent drivingEventByIntOut;
        /// <summary>
        /// 浮点数转整数之前数据驱动的方法
        /// </summary>
        public void StartTransData(float _value)
        {
            OnStartTransData();
            // The cast truncates toward zero rather than rounding, so 2.9 becomes 2 and -2.9
            // becomes -2.
            value = (int)_value;
            if (drivingEventByIntOut != null)
            {
                DriveEventWithInt(drivingEventByIntOut, value, out drivenByFirstDatum);
            }
        }
    }
}
