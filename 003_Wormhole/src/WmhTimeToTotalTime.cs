/*
 * Sends the seconds elapsed since StartTransData to a float event and a truncated int event on
 * each driving update. A restart resumes the count from the last total until Reset zeroes it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    public class WmhTimeToTotalTime:WormHoleBase
    {
        [Header("标记是否在开始的时候就直接启动，不勾选的话就配置StartTransData进行交互启动")]
        public bool startAtBeginning;
        
        private float startTime;
        private float value;
        
        [Header("【方法参数必须是float值】秒数字驱动的事件")]
        public UnityEvent drivingEventByTotalFloatSeconds;

        [Header("【方法参数必须是int值】秒数字驱动的事件")]
        public UnityEvent drivingEventByTotalIntSeconds;
        
        public override void Initialize()
        {
            base.Initialize();

            if (startAtBeginning)
            {
                StartTransData();
            }
        }

        public void StartTransData()
        {
            OnStartTransData();
            haveResultData = true;
            
            // Backdates the start by the total so far, so a restart resumes. Example: with value
            // 12.5 and a restart at Time.time 40, startTime is 27.5 and counting goes on from
            // 12.5.
            startTime = Time.time - value;
        }
        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();
            
            value = Time.time - startTime;
            if (drivingEventByTotalFloatSeconds!=null)
            {
                DriveEventWithFloat(drivingEventByTotalFloatSeconds,value,out _);
            }
            if (drivingEventByTotalIntSeconds!=null)
            {
                // The cast truncates, so 12.9 seconds sends 12.
                DriveEventWithInt(drivingEventByTotalIntSeconds,(int)value,out _);
            }
        }

        public override void Reset()
        {
            base.Reset();
            // Clearing the total makes the next StartTransData count from zero.
            value = 0f;
        }
    }
}
