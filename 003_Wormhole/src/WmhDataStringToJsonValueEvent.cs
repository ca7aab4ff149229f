/*
 * Drives string events from values picked out of a JSON text by slash-separated paths.
 * StartTransData parses the text once with SimpleJSON, then for each configured JsonElementEvent
 * splits its path on '/' and hands it to ParseJsonPath. ParseJsonPath consumes one segment per
 * recursive call. A plain segment selects an object member, "[n]" an array element by index, and
 * "[key=value]" the first array element whose key member has that string value. The last segment
 * decides the string sent to the event, and a path that fails to resolve logs and fires nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using SimpleJSON;
using System;

namespace Wormhole
{
    /// <summary>
    /// WmhDataStringToJsonValueEvent是WormHoleBase的派生类
    /// 作用是数据虫洞的数据转出时状态为开始的事件方法参数为Json格式字符串，通过驱动多个打开当前元素的值来驱动事件
    /// </summary>
    public class WmhDataStringToJsonValueEvent : WormHoleBase
    {
        string dataString = "";

        /// <summary>
        /// Json元素值驱动的UnityEvent集合
        /// 方法参数类型：JSONNode
        /// </summary>
        [Header("Json元素（路径索引）的值对应驱动的UnityEvent事件组")]
        public JsonElementEvent[] jsonElementEvents;
        
        /// <summary>
        /// 开始传输数据，通过调用该方法后将自动输出事件
        /// </summary>
        /// <param name="_dataString">数据的Json格式数据字符串</param>

        public void StartTransData(string _dataString)
        {
            OnStartTransData();
            this.dataString = _dataString;
            JSONNode json = JSON.Parse(dataString);
            haveResultData = true;
            // Each path is resolved independently against the same parsed tree, so one failing
            // path does not stop the others.
            foreach(JsonElementEvent item in jsonElementEvents)
            {
                Debug.Log("targetJsonPath:" + item.targetJsonPath.Split('/').Length);
                ParseJsonPath(json, item.targetJsonPath.Split('/'), item.drivingEventByTargetJsonValue);
            }
        }
        /// <summary>
        /// Worked example: "children/[name=Tom]/friends/[3]/age" takes member children, which must
        /// be an array, then its first element whose name is "Tom". It then takes that element's
        /// friends array, element 3 of it, and sends that element's age Value.
        /// </summary>
        void ParseJsonPath(JSONNode _jsonNode, string[] _jsonPaths, UnityEvent _targetEvent)
        {
            if (_jsonNode == null)
            {
                Debug.Log("_jsonNode == null");
                return;
            }
            // A null or empty segment stops the walk, so a leading slash, a doubled slash like
            // "a//b" or an empty path fires nothing.
            if (_jsonPaths == null || _jsonPaths.Length == 0 || string.IsNullOrEmpty(_jsonPaths[0]))
            {
                Debug.Log("ParseJsonPath条件不符，_jsonPaths== null || _jsonPaths.Length == 0 || string.IsNullOrEmpty(_jsonPaths[0])");
                return;
            }
            string subPath = _jsonPaths[0];
            //递归结束条件
            if (_jsonPaths.Length == 1)
            {
                // Last segment: this branch produces the value sent to the event and ends the
                // recursion.
                if (subPath.StartsWith("[") && subPath.EndsWith("]"))
                {
                    if (_jsonNode is JSONArray)
                    {
                        JSONArray json = _jsonNode.AsArray;
                        if (subPath.Contains("="))
                        {
                            // For "[name=Tom]", '=' is at 5, so key = Substring(1, 4) = "name";
                            // ']' is at 9, so value = Substring(6, 3) = "Tom". Matching compares
                            // the member's Value as a string.
                            string key = subPath.Substring(1, subPath.IndexOf("=") - 1);
                            string value = subPath.Substring(subPath.IndexOf("=") + 1, subPath.IndexOf("]") - subPath.IndexOf("=") - 1);
                            for (int i = 0; i < json.Count; i++)
                            {
                                // Only the first matching element is sent, as its full JSON text.
                                if (json[i][key].Value == value)
                                {
                                    DriveEventWithString(_targetEvent, json[i].ToString(), out transferring);
                                    return;
                                }
                            }
                            Debug.LogWarning("没有找到对应属性" + key + "值为" + value + "的Json节点");
                            return;
                        }
                        else
                        {
                            int numer = 0;
                            // The characters between the brackets must parse as an int; "[abc]"
                            // logs and stops.
                            if (Int32.TryParse(subPath.Substring(1, subPath.IndexOf("]") - 1), out numer))
                            {
                                // An object element is sent as JSON text; any other element is
                                // sent as its Value string.
                                if (json[numer] is JSONObject)
                                {
                                    DriveEventWithString(_targetEvent, json[numer].ToString(), out transferring);
                                }
                                else
                                {
                                    DriveEventWithString(_targetEvent, json[numer].Value.ToString(), out transferring);
                                }
                                return;
                            }
                            else
                            {
                                Debug.LogWarning("数组索引格式不正确");
                                return;
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarning("当前节点不是Json数组，索引路径却用数组表达式，索引中断");
                        return;
                    }
                }
                else
                {

                    // A plain last segment sends the member's Value string, e.g. path "a/b" on
                    // {"a":{"b":5}} sends "5".
                    DriveEventWithString(_targetEvent, _jsonNode[subPath].Value.ToString(), out transferring);
                    return;
                }
            }
            //分割路径数组
            string[] subArray = new string[_jsonPaths.Length - 1];
            // Copy the remaining segments for the recursive call; each level removes the first
            // one.
            for (int i = 1, lenth = _jsonPaths.Length; i < lenth; i++)
            {
                subArray[i - 1] = _jsonPaths[i];
            }

            //数组表达式解析
            if (subPath.StartsWith("[") && subPath.EndsWith("]"))
            {
                if (_jsonNode is JSONArray)
                {
                    JSONArray json = _jsonNode.AsArray;
                    if (subPath.Contains("="))
                    {
                        // Same key=value parsing as above, but here an array without a match ends
                        // the walk silently, unlike the last-segment case, which warns.
                        string key = subPath.Substring(1, subPath.IndexOf("=") - 1);
                        string value = subPath.Substring(subPath.IndexOf("=") + 1, subPath.IndexOf("]") - subPath.IndexOf("=") - 1);

                        for (int i = 0; i < json.Count; i++)
                        {
                            if (json[i][key].Value == value)
                            {
                                ParseJsonPath(json[i], subArray, _targetEvent);
                                return;
                            }
                        }
                        return;
                    }
                    else
                    {
                        int index = 0;
                        if (Int32.TryParse(subPath.Substring(1, subPath.IndexOf("]") - 1), out index))
                        {
                            ParseJsonPath(json[index], subArray, _targetEvent);
                            return;
                        }
                        else
                        {
                            Debug.LogWarning("数组索引格式不正确");
                            return;
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("当前节点不是Json数组，索引路径却用数组表达式，索引中断");
                    return;
                }
            }
            else
            {
                // A plain segment selects an object member; a missing member logs a warning and
                // stops.
                JSONNode json = _jsonNode[subPath];
                if (json == null)
                {
                    Debug.LogWarning("当前JsonNode不包含路径所指示的节点：" + subPath);
                    return;
                }
                ParseJsonPath(json, subArray, _targetEvent);
                return;
            }

        }

        /// <summary>
        /// Logs the node and sends the string Value of its attrName member to _targetEvent; both
        /// branches send the same value and differ only in what they log.
        /// </summary>
        void DriveEvent(UnityEvent _targetEvent, JSONNode _jsonNode, string attrName = "")
        {
            if (string.IsNullOrEmpty(attrName)) {
                Debug.Log("DriveEvent：_jsonNode:" + _jsonNode.ToString() + "；；；_jsonNode.Value：" + _jsonNode.Value);
                DriveEventWithString(_targetEvent, _jsonNode[attrName].Value.ToString(), out transferring);
            }
            else
            {
                Debug.Log("DriveEvent：_jsonNode:" + _jsonNode.ToString() + "；；attrName:" + attrName + "；；_jsonNode.Value：" + _jsonNode[attrName].Value);
                DriveEventWithString(_targetEvent, _jsonNode[attrName].Value.ToString(), out transferring);
            }
        }

        public override void EndTransData()
        {
            base.EndTransData();
            Reset();
        }
    }

    /// <summary>
    /// Json元素路径与其值驱动的UnityEvent事件
    /// </summary>
    [Serializable]
    public class JsonElementEvent
    {
        /// <summary>
        /// 目标节点的路径
        /// </summary>
        [Header("目标节点的路径,父子节点用斜杠/分隔，数组用[属性值=关键字]或者[序号]形式表达,如:children/[name=Tom]/friends/[3]/age")]
        public string targetJsonPath;

        /// <summary>
        /// 目标节点的值驱动的事件，方法参数类型：string
        /// </summary>
        [Header("【方法参数必须是string值】targetJsonPath值为String字符串时的事件驱动")]
        public UnityEvent drivingEventByTargetJsonValue;
    }
}
