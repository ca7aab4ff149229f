/*
 * Takes one still picture from the web camera and hands it out as a Texture2D. Initialize finds or
 * adds the camera port. StartTransData opens the port, locks the component and starts a coroutine.
 * The coroutine waits for playback, copies the frame into the port's resultTex2D, fires
 * drivingEventByFirstDatum with it, then calls EndTransData to close the port and reset.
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
    public class WmhCameraToTexture : WormHoleBase
    {
        protected WebCameraDataPort dataPort;
        #region 相机截图在该数据虫洞转出口输出(Out)后驱动的UnityEvent事件组
        /// <summary>
        /// 相机开始截图在该数据虫洞转出口输出(Out)后驱动的UnityEvent事件,参数为一张Texture2D类型的图片
        /// 虫洞出口输出的第一个数据驱动的事件
        /// </summary>
        [Header("【参数为Texture2D】虫洞转换输出的第一个数据驱动的事件")]
        public UnityEvent drivingEventByFirstDatum;
        #endregion

        public override void Initialize()
        {
            base.Initialize();
            // Prefer the shared port instance; a port is added to this GameObject only when no
            // instance exists.
            if (dataPort == null)
            {
                dataPort = WebCameraDataPort.Instance;
            }
            if (dataPort == null)
            {
                dataPort = this.gameObject.AddComponent<WebCameraDataPort>();
            }
            // Initialize must run before StartTransData, since the coroutine and EndTransData use
            // dataPort without a null check.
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
            dataPort.OpenPort(true);
            StartCoroutine(CaptureTextureFromCam());
            LockIn();
        }
        IEnumerator CaptureTextureFromCam()
        {
            while (!dataPort.webCamTexture.isPlaying)
            {
                yield return 0;
            }
            // After playback starts, a further half second passes before the copy, so the snapshot
            // is not taken at the very first playing frame.
            yield return new WaitForSeconds(0.5f);
            dataPort.UpdateWebCamTextureToTexture2D();
            haveResultData = true;

            if (!drivenByFirstDatum && haveResultData && drivingEventByFirstDatum != null)
            {
                DriveEventWithTexture2D(drivingEventByFirstDatum, dataPort.resultTex2D, out drivenByFirstDatum);
            }

            yield return 0;
            EndTransData();
        }


        public override void EndTransData()
        {
            base.EndTransData();
            dataPort.ClosePort();
            Reset();
        }
    }
}
