/*
 * Parses a string as an int and passes it to drivingEventByOut. Empty input stops before
 * OnStartTransData, a failed parse is only logged, and the event fires only while haveResultData
 * is true.
 */
using UnityEngine;
using UnityEngine.Events;
namespace Wormhole
{
    public class WmhStringToInt : WormHoleBase
    {
        /// <summary>
        /// 要进行类型转换的字符串值
        /// </summary>
        private string value;
        private int resultInt;
        [Header("【参数必须是int类型】转换成整数后以该整数（Int）为参数的事件")]
        public UnityEvent drivingEventByOut;


        public void StartTransData(string _value)
        {
            if (string.IsNullOrEmpty(_value))
            {
                Debug.LogWarning($"{gameObject.GetInstanceID()}物体{gameObject.name}的WmhStringToInt脚本启动传入空字符串，虫洞中断");
                return;
            }
            OnStartTransData();
            value = _value;
            // Accepts an optional sign and surrounding whitespace but no decimal point: "12" gives
            // 12, while "12.0" and values beyond the int range fail.
            if (int.TryParse(value, out resultInt))
            {
                haveResultData = true;
            }
            else
            {
                Debug.LogError("字符串转换成整数失败");
            }
            if (drivingEventByOut != null && haveResultData)
            {
                DriveEventWithInt(drivingEventByOut, resultInt, out drivenByFirstDatum);
            }
        }
    }
}
