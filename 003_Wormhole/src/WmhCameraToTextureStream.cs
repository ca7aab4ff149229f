/*
 * Streams web camera frames out as Texture2D events for as long as the transfer runs. Initialize
 * finds or adds the camera port. StartTransData opens it, locks the component and starts a
 * coroutine that fires drivingEventByFirstDatum once the first frame arrives. While running,
 * OnUpdateDrivingEvent forwards the port's current resultTex2D to drivingEventAllways on each
 * call. EndTransData fires drivingEventByLastDatum with the latest frame, then closes the port and
 * resets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


namespace Wormhole
{
    /// <summary>
    /// WormHoleController–Wmh–具体的数据驱动数据流转端口的属性方法族
    /// 
    /// Camera数据流入数据虫洞出口(Out):获取到Camera数据或事件流出时驱动的T事件族,获取到的数据类型为T
    /// 
    /// T：Texture2D
    /// S：Texture2D
    /// </summary>  
    public class WmhCameraToTextureStream : WormHoleBase
    {
        protected WebCameraDataPort dataPort;

        #region 相机截图在该数据虫洞转出口输出(Out)后驱动的UnityEvent事件组
        /// <summary>
        /// 相机开始截图在该数据虫洞转出口输出(Out)后驱动的UnityEvent事件,参数为一张Texture2D类型的图片
        /// 虫洞出口输出的第一个数据驱动的事件
        /// </summary>
        [Header("【参数为Texture2D】虫洞转换输出的第一个数据驱动的事件")]
        public UnityEvent drivingEventByFirstDatum;

        /// <summary>
        /// 数据虫洞转换后任意一个数据驱动的事件
        /// </summary>
        [Header("【参数为Texture2D】虫洞转换传输的数据自始至终都驱动的事件")]
        public UnityEvent drivingEventAllways;

        /// <summary>
        /// 数据虫洞转换后的最后一个数据驱动的事件
        /// </summary>
        [Header("【参数为Texture2D】虫洞转换输出的最后一个数据驱动的事件")]
        public UnityEvent drivingEventByLastDatum;
        #endregion

        public override void Initialize()
        {
            base.Initialize();
            if (dataPort == null)
            {
                dataPort = WebCameraDataPort.Instance;
            }
            if (dataPort == null)
            {
                dataPort = this.gameObject.AddComponent<WebCameraDataPort>();
            }
            dataPort.InitializePort(0, true, false);
        }

        public void StartTransData()
        {
            if (lockIn)
            {
                Debug.Log("数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }
            OnStartTransData();
            // Opens the port through the shared Instance, not the dataPort field; the two are
            // certainly the same object only when Initialize found an existing instance.
            WebCameraDataPort.Instance.OpenPort(true);
            StartCoroutine(CaptureTextureFromCam());
            LockIn();
        }

        /// <summary>
        /// Waits for the camera's first frame, which the port's Update copies, then marks data as
        /// available and fires the first-datum event with that frame's texture.
        /// </summary>
        IEnumerator CaptureTextureFromCam()
        {
            while (!dataPort.webCamTexture.didUpdateThisFrame)
            {
                yield return 0;
            }
            haveResultData = true;

            if (!drivenByFirstDatum && haveResultData && drivingEventByFirstDatum != null)
            {
                DriveEventWithTexture2D(drivingEventByFirstDatum, dataPort.resultTex2D, out drivenByFirstDatum);
            }
            yield return 0;
        }

        protected override void OnUpdateDrivingEvent()
        {
            // Skips with a log until the port holds a texture; after that, each call passes
            // whatever texture the port currently holds, and transferring is set through the out
            // parameter.
            if (dataPort.resultTex2D == null)
            {
                Debug.Log("Result Is Null:");
                return;
            }
            DriveEventWithTexture2D(drivingEventAllways, dataPort.resultTex2D, out transferring);
        }

        public override void EndTransData()
        {
            base.EndTransData();
            // The last-datum event fires at most once per run, only after the first frame arrived
            // (haveResultData) and while a texture exists, and it has to come before ClosePort and
            // Reset.
            if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null && dataPort.resultTex2D != null)
            {
                DriveEventWithTexture2D(drivingEventByLastDatum, dataPort.resultTex2D, out drivenByLastDatum);
            }
            dataPort.ClosePort();
            Reset();
        }
    }
}
