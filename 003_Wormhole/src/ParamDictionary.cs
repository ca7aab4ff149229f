/*
 * Scene singleton that keeps string parameters by name. RecordParam splits "name|value" and
 * overwrites any earlier value. The getters read a value back as text, float or int, and a missing
 * or unparsable value becomes "" or 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 参数字典：场景中的单例，按参数名称保存WOut…ToParamDictionary输出的参数，供WmhParamDicItemTo…Event和显示组件读取
    /// </summary>
    public class ParamDictionary : MonoBehaviour
    {
        public static ParamDictionary Instance { get; private set; }

        private readonly Dictionary<string, string> paramDic = new Dictionary<string, string>();

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// 记录参数，格式为"参数名称|参数值"，同名参数的值被替换
        /// </summary>
        /// <param name="keyValue"></param>
        public void RecordParam(string keyValue)
        {
            // Only the first bar splits, so "pos|1|2" stores key "pos" with value "1|2", and "|x"
            // stores an empty key.
            int split = keyValue.IndexOf('|');
            if (split < 0)
            {
                Debug.LogWarning("参数格式应为 参数名称|参数值: " + keyValue);
                return;
            }
            paramDic[keyValue.Substring(0, split)] = keyValue.Substring(split + 1);
        }

        /// <summary>
        /// 参数值的字符串，没有该参数时为空字符串
        /// </summary>
        public string GetStringParam(string key)
        {
            return paramDic.TryGetValue(key, out string value) ? value : "";
        }

        /// <summary>
        /// 参数值的小数，没有该参数或不是数字时为0
        /// </summary>
        public float GetFloatParam(string key)
        {
            // TryParse leaves 0 on failure, so "abc" and a missing key both read 0; parsing
            // follows the current culture.
            float.TryParse(GetStringParam(key), out float value);
            return value;
        }

        /// <summary>
        /// 参数值的整数，没有该参数或不是整数时为0
        /// </summary>
        public int GetIntParam(string key)
        {
            // Decimal text such as "2.5" is not an int and gives 0.
            int.TryParse(GetStringParam(key), out int value);
            return value;
        }
    }
}
