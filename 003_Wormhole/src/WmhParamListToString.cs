/*
 * Fills a text template with values collected one at a time into ParamItem entries, then sends the
 * filled text to UnityEvents. A caller picks the active item with a SetActiveParamItem overload,
 * then passes a bool, int, float or string that is stored as text in that item, and each store
 * reruns JudgeAndDriveEvent. The first filled item drives the once event with a partial string.
 * When every item is filled, EndTransData drives the last-datum event and calls Reset; callers can
 * also invoke EndTransData early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Wormhole;

namespace Wormhole
{
    /// <summary>
    /// 经字符串模板把参数数据填入并转换输出为一个字符串
    /// </summary>
    public class WmhParamListToString : Wormhole.WormHoleBase
    {
        [TextArea(5,15)]
        [Header("输出字符串的模板，所有参数的地方都用{{paramItemID}}替换")]
        public string outStringForm;
        
        [Header("参数条目列表")]
        public List<ParamItem> paramItemList;

        [Header("【参数必须为String】虫洞参数列表任意一个数据传入后都会驱动一次的事件")]
        public UnityEvent drivingEventOnceByAnyDatum;

        [Header("【参数必须为String】虫洞参数列表全部传入数据后自动驱动或者手动调用EndTransData进行驱动的事件")]
        public UnityEvent drivingEventByLastDatum;

        private string curActiveParamItemID;
        private ParamItem curActiveParamItem;

        /// <summary>
        /// Picks the first item not yet filled; when all are filled, the active item stays as it
        /// was.
        /// </summary>
        public void SetActiveParamItem()
        {
            for (int i = 0,count = paramItemList.Count; i < count; i++)
            {
                if (!paramItemList[i].filledValue)
                {
                    curActiveParamItem = paramItemList[i];
                    curActiveParamItemID = curActiveParamItem.paramID;
                    return;
                }
            }
        }

        /// <summary>
        /// An out-of-range index is ignored and the previous item stays active.
        /// </summary>
        public void SetActiveParamItem(int activeNum)
        {
            if (activeNum < paramItemList.Count && activeNum >= 0)
            {
                curActiveParamItem = paramItemList[activeNum];
                curActiveParamItemID = curActiveParamItem.paramID;
            }
        }
        
        /// <summary>
        /// With duplicate IDs the first match wins; with no match the ID is still recorded, but the
        /// previous item stays active.
        /// </summary>
        public void SetActiveParamItem(string _id)
        {
            curActiveParamItemID = _id;
            for (int i = 0,count = paramItemList.Count; i < count; i++)
            {
                if (paramItemList[i].paramID == curActiveParamItemID)
                {
                    curActiveParamItem = paramItemList[i];
                    return;
                }
            }
        }

        
        /// <summary>
        /// With no active item the value is dropped, yet the events are still evaluated.
        /// </summary>
        public void StartTransBoolData(bool v)
        {
            OnStartTransData();
            haveResultData = true;
            if (curActiveParamItem != null)
            {
                curActiveParamItem.ParamValue = v.ToString();
            }
            JudgeAndDriveEvent();
        }

        public void StartTransIntData(int v)
        {
            OnStartTransData();
            haveResultData = true;
            if (curActiveParamItem != null)
            {
                curActiveParamItem.ParamValue = v.ToString();
            }
            JudgeAndDriveEvent();
        }

        public void StartTransFloatData(float v)
        {
            OnStartTransData();
            haveResultData = true;
            if (curActiveParamItem != null)
            {
                // float.ToString follows the current culture, so 1.5 may be stored as "1,5".
                curActiveParamItem.ParamValue = v.ToString();
            }
            JudgeAndDriveEvent();
        }

        public void StartTransStringData(string v)
        {
            OnStartTransData();
            haveResultData = true;
            if (curActiveParamItem != null)
            {
                curActiveParamItem.ParamValue = v.ToString();
            }
            JudgeAndDriveEvent();
        }

        /// <summary>
        /// Example: with three items and one filled, the once event fires if it has not fired yet,
        /// with the other two placeholders blanked; when the third is filled the count reaches 3
        /// and EndTransData runs. An empty list never drives anything.
        /// </summary>
        private void JudgeAndDriveEvent()
        {
            int filledOutCount = 0;
            for (int i = 0,count = paramItemList.Count; i < count; i++)
            {
                if (paramItemList[i].filledValue)
                {
                    filledOutCount++;
                }
            }

            if (filledOutCount > 0)
            {
                if (!drivenByFirstDatum)
                {
                    DriveEventWithString(drivingEventOnceByAnyDatum,GenerateResult(),out drivenByFirstDatum);
                }
                if (filledOutCount == paramItemList.Count && !drivenByLastDatum)
                {
                    EndTransData();
                }
            }
        }

        /// <summary>
        /// Replace swaps every occurrence. For example, the template "Hi {{name}}!" with item name
        /// filled as "world" gives "Hi world!", and placeholders of unfilled items become empty.
        /// </summary>
        private string GenerateResult()
        {
            string resultString = outStringForm;
            foreach (var paramItem in paramItemList)
            {
                string paramKeyString = "{{" + paramItem.paramID + "}}";
                string paramValueString;
                if (paramItem.filledValue)
                {
                    paramValueString = paramItem.ParamValue;
                }
                else
                {
                    paramValueString = "";
                }
                resultString = resultString.Replace(paramKeyString, paramValueString);
            }

            return resultString;
        }

        /// <summary>
        /// Drives the last-datum event even if some items are still unfilled, then calls Reset.
        /// </summary>
        public override void EndTransData()
        {
            base.EndTransData();
            if (!drivenByLastDatum && drivingEventByLastDatum != null)
            {
                DriveEventWithString(drivingEventByLastDatum,GenerateResult(),out drivenByLastDatum);
            }
            Reset();
        }
    }

    [Serializable]
    public class ParamItem
    {
        [Header("参数ID")]
        public string paramID;
        /// <summary>
        /// Neither public nor [SerializeField], so Unity does not serialise it and it starts false
        /// on load; the ParamValue setter sets it when a value is stored.
        /// </summary>
        internal bool filledValue;

        private string paramValue;

        public string ParamValue
        {
            get => paramValue;
            internal set
            {
                paramValue = value;
                filledValue = true;
            }
        }
    }
}
