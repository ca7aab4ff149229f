/*
 * Reads one float from the ParamDictionary singleton by targetParamKey and passes it to a
 * UnityEvent. This happens once from StartTransData, which Initialize calls when startAtBegin is
 * set, and again on every driving update while autoUpdate is on, reading the value fresh each
 * time.
 */
using UnityEngine;
using UnityEngine.Events;
using Wormhole;

namespace Wormhole
{
    public class WmhParamDicItemToFloatEvent : Wormhole.WormHoleBase
    {
        [Header("要显示的目标参数的键值名称")]
        public string targetParamKey = "";

        [Header("是否在开始时启动")]
        public bool startAtBegin;

        [Header("启动后是否持续主动刷新")]
        public bool autoUpdate;

        [Header("【方法参数必须是float值】targetParamKey值为Float小数时的事件驱动")]
        public UnityEvent drivingEventByFloatOut;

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
            // haveResultData is set just above, so the event fires only when haveDataIn is set as
            // well.
            if (haveDataIn && haveResultData)
            {
                DriveEventWithFloat(drivingEventByFloatOut,ParamDictionary.Instance.GetFloatParam(targetParamKey),out haveDriven);
            }
        }

        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();
            if (autoUpdate)
            {
                DriveEventWithFloat(drivingEventByFloatOut,ParamDictionary.Instance.GetFloatParam(targetParamKey),out _);
            }
        }
    }
}
