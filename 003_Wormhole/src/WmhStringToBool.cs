/*
 * Parses a string as a bool and passes the result to drivingEventByOut. Null or empty input is
 * rejected before OnStartTransData runs. A parse failure is logged, and the event fires only when
 * haveResultData is true, with its driven flag stored in drivenByFirstDatum.
 */
using UnityEngine;
using UnityEngine.Events;
namespace Wormhole
{
    public class WmhStringToBool : WormHoleBase
    {
        /// <summary>
        /// 要转换成布尔值的字符串值
        /// </summary>
        private string value;
        private bool resultBool;
        [Header("【参数必须是bool类型】转换成布尔值后以该布尔值（Bool）为参数的事件")]
        public UnityEvent drivingEventByOut;


        public void StartTransData(string _value)
        {
            if (string.IsNullOrEmpty(_value))
            {
                Debug.LogWarning($"{gameObject.GetInstanceID()}物体{gameObject.name}的WmhStringToBool脚本启动传入空字符串，虫洞中断");
                return;
            }
            OnStartTransData();
            value = _value;
            // bool.TryParse accepts "true" or "false" in any letter case with surrounding
            // whitespace, but rejects "1" and "0".
            if (bool.TryParse(value, out resultBool))
            {
                haveResultData = true;
            }
            else
            {
                Debug.LogError("字符串转换成布尔值失败");
            }
            if (drivingEventByOut != null && haveResultData)
            {
                DriveEventWithBool(drivingEventByOut, resultBool, out drivenByFirstDatum);
            }
        }
    }
}
