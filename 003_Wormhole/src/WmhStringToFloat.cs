/*
 * Parses a string as a float and passes it to drivingEventByOut. Empty input stops before
 * OnStartTransData, a failed parse is only logged, and the event fires only while haveResultData
 * is true.
 */
using UnityEngine;
using UnityEngine.Events;
namespace Wormhole
{
    public class WmhStringToFloat : WormHoleBase
    {
        /// <summary>
        /// 要进行类型转换的字符串值
        /// </summary>
        private string value;
        private float resultFloat;
        [Header("【参数必须是float类型】转换成小数后以该小数（Float）为参数的事件")]
        public UnityEvent drivingEventByOut;


        public void StartTransData(string _value)
        {
            if (string.IsNullOrEmpty(_value))
            {
                Debug.LogWarning($"{gameObject.GetInstanceID()}物体{gameObject.name}的WmhStringToFloat脚本启动传入空字符串，虫洞中断");
                return;
            }
            OnStartTransData();
            value = _value;
            // Parsing follows the current culture, so the decimal separator must match it; "1.5"
            // fails under a culture that uses a comma.
            if (float.TryParse(value, out resultFloat))
            {
                haveResultData = true;
            }
            else
            {
                Debug.LogError("字符串转换成小数失败");
            }
            if (drivingEventByOut != null && haveResultData)
            {
                DriveEventWithFloat(drivingEventByOut, resultFloat, out drivenByFirstDatum);
            }
        }
    }
}
