/*
 * Fetches a string from the ParamDictionary singleton under targetParamKey and sends it to a
 * UnityEvent. This happens once in StartTransData, which Initialize calls when startAtBegin is
 * set, and on each driving update while autoUpdate is on, so later changes to the value are passed
 * on.
 */
using UnityEngine;
using UnityEngine.Events;
using Wormhole;

namespace Wormhole
{
    public class WmhParamDicItemToStringEvent : Wormhole.WormHoleBase
    {
        [Header("要显示的目标参数的键值名称")]
        public string targetParamKey = "";

        [Header("是否在开始时启动")]
        public bool startAtBegin;

        [Header("启动后是否持续主动刷新")]
        public bool autoUpdate;

        [Header("【方法参数必须是string值】targetParamKey值为String字符串时的事件驱动")]
        public UnityEvent drivingEventByStringOut;

        private bool haveDriven;

        public override void Initialize()
        {
            if (startAtBegin)
            {
                StartTransData();
            }
        }

        public void StartTransData()
        {
            if (ParamDictionary.Instance == null)
            {
                Debug.LogError("ParamDictionary不存在");
                return;
            }
            OnStartTransData();
            haveResultData = true;
            // With haveResultData set just above, this test depends on haveDataIn alone.
            if (haveDataIn && haveResultData)
            {
                DriveEventWithString(drivingEventByStringOut,ParamDictionary.Instance.GetStringParam(targetParamKey),out haveDriven);
            }
        }

        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();
            if (autoUpdate)
            {
                DriveEventWithString(drivingEventByStringOut,ParamDictionary.Instance.GetStringParam(targetParamKey),out _);
            }
        }
    }
}
