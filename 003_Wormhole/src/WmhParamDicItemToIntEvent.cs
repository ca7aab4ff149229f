/*
 * Looks up an int in the ParamDictionary singleton under targetParamKey and hands it to a
 * UnityEvent. StartTransData does this once, and Initialize calls it when startAtBegin is set;
 * while autoUpdate is on, every driving update reads the current value again.
 */
using UnityEngine;
using UnityEngine.Events;
using Wormhole;

namespace Wormhole
{
    public class WmhParamDicItemToIntEvent : Wormhole.WormHoleBase
    {
        [Header("要显示的目标参数的键值名称")]
        public string targetParamKey = "";
        
        [Header("是否在开始时启动")]
        public bool startAtBegin;
        
        [Header("启动后是否持续主动刷新")]
        public bool autoUpdate;
        
        [Header("【方法参数必须是int值】targetParamKey值为Int整数时的事件驱动")]
        public UnityEvent drivingEventByIntOut;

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
            // haveResultData was just set, so only haveDataIn decides whether the event fires.
            if (haveDataIn && haveResultData)
            {
                DriveEventWithInt(drivingEventByIntOut,ParamDictionary.Instance.GetIntParam(targetParamKey),out haveDriven);
            }
        }

        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();
            if (autoUpdate)
            {
                DriveEventWithInt(drivingEventByIntOut,ParamDictionary.Instance.GetIntParam(targetParamKey),out _);
            }
        }
    }
}
