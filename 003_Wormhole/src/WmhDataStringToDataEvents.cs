/*
 * Parses a pipe-separated data string into lists of bools, ints, floats and strings and fires the
 * matching inspector events in order. StartTransData stores the string, and ParseResult splits it
 * into KEY:values segments and fills the list for each recognised key. DriveEvent then walks each
 * list and invokes the event at the same index. Values and events pair by position: value i goes
 * to event i, and extra values or extra events are skipped. There is no lock, so every call parses
 * and drives at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// WmhDataStringToDataEvents是WormHoleBase的派生类，用于数据虫洞在数据转出方法格式为StartTransData(string _dataString)的情况
    /// </summary>
    public class WmhDataStringToDataEvents : WormHoleBase
    {
        string dataString = "";

        /// <summary>
        /// DispBoolToEvent:数据虫洞中串口字符串中所包含的布尔值的集合({bool:bool}value值排序)
        /// key：通过：分割关键字前部分的字符串
        /// Value：通过：分割关键字后部分的字符串按照,再次分割后获得到字符串数组
        /// </summary>
        protected List<bool> resultBools = new List<bool>();
        /// <summary>
        /// Results from the latest segment of each key. This class clears a list only when its key
        /// appears in a new string, so a string without I: drives the int events again with the
        /// older values.
        /// </summary>
        protected List<int> resultInts = new List<int>();
        protected List<float> resultFloats = new List<float>();
        protected List<string> resultStrings = new List<string>();


        #region 属性
        /// <summary>
        /// 串口字符串中包含的布尔值驱动的UnityEvent集合
        /// 方法参数类型：bool
        /// </summary>
        [Header("【方法参数必须是bool值】字符串中B：字符到竖线|之间的1和0标记的数组，按顺序驱动事件数组中对应的事件")]
        public DispBoolToEvent[] drivingEventByBools;
        /// <summary>
        /// 串口字符串中包含的整数值驱动的UnityEvent集合
        /// 方法参数类型：int
        /// 
        /// </summary>
        [Header("【方法参数必须是int值】字符串中I：字符到竖线|之间的逗号分隔的整数数组，按顺序驱动事件数组中对应的事件")]
        public UnityEvent[] drivingEventByInts;
        /// <summary>
        /// 串口字符串中包含的浮点数值驱动的UnityEvent集合
        /// 方法参数类型：float
        /// </summary>
        [Header("【方法参数必须是float值】字符串中F：字符到竖线|之间的逗号分隔的小数数组，按顺序驱动事件数组中对应的事件")]
        public UnityEvent[] drivingEventByFloats;
        /// <summary>
        /// 串口字符串中包含的字符串值驱动的UnityEvent集合
        /// 方法参数类型：string
        /// </summary>
        [Header("【方法参数必须是string值】字符串中S：字符到竖线|之间的逗号分隔的字符串数组，按顺序驱动事件数组中对应的事件")]
        public UnityEvent[] drivingEventByStrings;
        #endregion

        /// <summary>
        /// Each call reparses the given string and fires all events immediately.
        /// </summary>
        public void StartTransData(string _dataString)
        {
            OnStartTransData();
            this.dataString = _dataString;
            ParseResult(dataString);
            haveResultData = true;
            DriveEvent();
        }

        /// <summary>
        /// Worked example: "B:101|I:5,x|F:1.5|S:a,b" gives bools [true,false,true], ints [5,0] with
        /// a log for x, floats [1.5] and strings ["a","b"].
        /// </summary>
        private void ParseResult(string _dataString)
        {
            //第一步：分割结果数据字符串
            
            string[] datas = _dataString.Split('|');
            if (datas == null)
            {
                return;
            }
            //第二步：解析各种结果数据
            for (int i = 0, lenth = datas.Length; i < lenth; i++)
            {
                string[] dataItem = datas[i].Split(':');
                // Each segment must split into exactly two parts on ':', so "S:12:30" or a segment
                // with no colon is logged and skipped while the other segments still parse.
                if (dataItem.Length != 2)
                {
                    Debug.Log("第" + i + "个串口字符段的格式不正确，正确格式为：" +
                        @"B:110000|I:23,34,45|F:1.2,3.4,5.6|S:Hello,World……");
                    continue;
                }
                else
                {
                    string key = dataItem[0];
                    // Keys are case- and space-insensitive: " b" and "B" both match.
                    key = key.ToUpper().Trim();
                    if (key == "B")
                    {
                        string boolString = dataItem[1];
                        // A later segment with the same key clears and replaces an earlier one,
                        // e.g. "I:1|I:2" leaves ints [2].
                        resultBools.Clear();
                        if (!string.IsNullOrEmpty(boolString))
                        {
                            for (int j = 0, boolLength = boolString.Length; j < boolLength; j++)
                            {
                                // One bool per character: only '1' is true, and any other
                                // character, such as '0', 'x' or a space, gives false.
                                resultBools.Add(boolString[j] == '1' ? true : false);
                            }
                        }
                        else
                        {
                            Debug.Log("第" + i + "个串口字符串显示为B:的字符串的内容部分没数据，正确格式为：" +
                        "B:110000……");
                        }
                        continue;
                    }
                    else if (key == "I")
                    {
                        // Ints, floats and strings are comma-separated, and numeric items are
                        // trimmed before parsing.
                        string[] intString = dataItem[1].Split(',');
                        resultInts.Clear();
                        if (intString != null)
                        {
                            for (int j = 0, intLength = intString.Length; j < intLength; j++)
                            {
                                int value = 0;
                                // A value that fails to parse still adds 0 so later values keep
                                // their index, e.g. "I:4,,6" gives [4,0,6], and an empty "I:"
                                // gives [0].
                                if (!Int32.TryParse(intString[j].Trim(), out value))
                                {
                                    Debug.Log("第" + i + "个串口字符段的第" + j + "个数据解析为整数失败");
                                }
                                resultInts.Add(value);
                            }
                        }
                        else
                        {
                            Debug.Log("第" + i + "个串口字符串显示为I:的字符串的内容部分没数据，正确格式为：" +
                        "I:23,34,45……");
                        }
                        continue;
                    }
                    else if (key == "F")
                    {
                        string[] floatString = dataItem[1].Split(',');
                        resultFloats.Clear();
                        if (floatString != null)
                        {
                            for (int j = 0, floatLength = floatString.Length; j < floatLength; j++)
                            {
                                float value = 0;
                                // Parsed with the invariant culture, so "1.5" reads the same on
                                // every machine's locale; failures add 0 to keep positions.
                                if (!float.TryParse(floatString[j].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                {
                                    Debug.Log("第" + i + "个串口字符段的第" + j + "个数据解析为小数失败");
                                }
                                resultFloats.Add(value);
                            }
                        }
                        else
                        {
                            Debug.Log("第" + i + "个串口字符串显示为F:的字符串的内容部分没数据，正确格式为：" +
                        "F:1.2,3.4,5.6……");
                        }
                        continue;
                    }
                    else if (key == "S")
                    {
                        string[] strings = dataItem[1].Split(',');
                        resultStrings.Clear();
                        if (strings != null)
                        {
                            for (int j = 0, stringLength = strings.Length; j < stringLength; j++)
                            {
                                // String values are not trimmed, so "S:a, b" yields "a" and " b".
                                resultStrings.Add(strings[j]);
                            }
                        }
                        else
                        {
                            Debug.Log("第" + i + "个串口字符串显示为S:的字符串的内容部分没数据，正确格式为：" +
                        "S:Hello,World……");
                        }
                        continue;
                    }
                    else
                    {
                        // Unknown keys are logged and ignored.
                        Debug.Log("第" + i + "个串口字符段" + datas[i] + "的格式不正确，以" + key + "开头无法识别，正确格式为：" +
                        @"B:110000|I:23,34,45|F:1.2,3.4,5.6|S:Hello,World……");
                    }
                }
            }

            // Set even when no segment parsed, so haveResultData only means a string was
            // processed.
            haveResultData = true;
        }

        /// <summary>
        /// Drives events after parsing in a fixed order: bools, ints, floats, strings. Each loop
        /// runs over the parsed values, so a missing event entry or a shorter event array just
        /// skips those values.
        /// </summary>
        void DriveEvent()
        {
            #region 布尔值驱动
            if (resultBools != null)
            {
                for (int i = 0, lenth = resultBools.Count; i < lenth; i++)
                {
                    // Bool targets are components with Show(bool), and they are driven only while
                    // their GameObject is active in the hierarchy; inactive ones are skipped.
                    if (i < drivingEventByBools.Length && i >= 0 && drivingEventByBools[i] != null && drivingEventByBools[i].gameObject.activeInHierarchy)
                    {
                        drivingEventByBools[i].Show(resultBools[i]);
                        transferring = true;
                    }
                }
            }
            #endregion

            #region 整数智驱动
            if (resultInts != null)
            {
                for (int i = 0, lenth = resultInts.Count; i < lenth; i++)
                {
                    if (i < drivingEventByInts.Length && i >= 0 && drivingEventByInts[i] != null)
                    {
                        // Each call overwrites transferring through the out parameter, so its
                        // final value comes from the last int, float or string event driven.
                        DriveEventWithInt(drivingEventByInts[i], resultInts[i], out transferring);
                    }
                }
            }
            #endregion

            #region 小数智驱动
            if (resultFloats != null)
            {
                for (int i = 0, lenth = resultFloats.Count; i < lenth; i++)
                {
                    if (i < drivingEventByFloats.Length && i >= 0 && drivingEventByFloats[i] != null)
                    {
                        DriveEventWithFloat(drivingEventByFloats[i], resultFloats[i], out transferring);
                    }
                }
            }
            #endregion

            #region 字符串中字符串值驱动
            if (resultStrings != null)
            {
                for (int i = 0, lenth = resultStrings.Count; i < lenth; i++)
                {
                    if (i < drivingEventByStrings.Length && i >= 0 && drivingEventByStrings[i] != null)
                    {
                        DriveEventWithString(drivingEventByStrings[i], resultStrings[i], out transferring);
                    }
                }
            }
            #endregion
        }
        public override void EndTransData()
        {
            base.EndTransData();
            Reset();
        }
    }
}
