/*
 * Wraps a Unity WebCamTexture as a data port, published through the static Instance.
 * InitializePort checks for cameras and permission, records the device names and selects one
 * through the DeviceName setter, which builds a WebCamTexture that is not yet playing. OpenPort
 * then plays it, shows it on targetRenderer and, when asked, turns on per-frame copying. With
 * copying on, Update copies each frame into oriTex2D and into resultTex2D, mirrored left to right
 * when forceFrontalCamera is set. ClosePort stops playback and drops the texture and the device
 * selection.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Color = UnityEngine.Color;

namespace Wormhole
{
    /// <summary>
    /// 摄像头数据站
    /// </summary>
    public class WebCameraDataPort : DataPortBase
    {
        /// <summary>
        /// Null until DeviceName selects a device. ClosePort sets it back to null.
        /// </summary>
        internal WebCamDevice? webCamDevice;

        /// <summary>
        /// Points at the most recently awakened instance. Awake closes the previous one before
        /// taking over.
        /// </summary>
        public static WebCameraDataPort Instance;

        /// <summary>
        /// 摄像头端口是否启用
        /// </summary>
        internal bool portEnable { get; private set; } = true;


        /// <summary>
        /// 摄像头是否水平反转
        /// </summary>
        internal bool forceFrontalCamera = true;

        /// <summary>
        /// WebCameraDataPort是否把数据转为可渲染的贴图
        /// </summary>
        internal bool toTex2D;

        /// <summary>
        /// 用于显示摄像头画面的包含渲染器组件的对象
        /// </summary>
        public MeshRenderer targetRenderer;

        /// <summary>
        /// 校准的对比的贴图
        /// </summary>
        public Texture2D[] calibrationTex2Ds;

        /// <summary>
        /// 查询摄像头设备名称构建的字符串数组
        /// </summary>
        internal string[] cameraDeviceNames { get; private set; }

        /// <summary>
        /// WebCamTexture类型的摄像机的图像
        /// </summary>
        internal WebCamTexture webCamTexture { get; private set; }

        /// <summary>
        /// 摄像头是否等待输出一个摄像头画面
        /// </summary>
        internal bool isWaitingToCaptureImage;

        /// <summary>
        /// Texture2D类型的摄像机的图像
        /// </summary>
        public Texture2D resultTex2D { get; private set; }

        /// <summary>
        /// 原始的Texture2D类型的摄像机的图像
        /// </summary>
        public Texture2D oriTex2D { get; private set; }


        private Texture2D curCapturedTex2D;


        /// <summary>
        /// 获取当前WebCameraDataPort是启用状态
        /// </summary>
        public override bool IsOpen
        {
            get
            {
                Debug.Log("IsOpen？");
                Debug.Log("portEnable？" + portEnable);
                Debug.Log(" webCamTexture != null？" + webCamTexture?.ToString()!=null);
                // True only when a camera was found at initialization and a texture exists and is
                // playing.
                return portEnable && webCamTexture != null && webCamTexture.isPlaying;
            }
        }


        /// <summary>
        /// 设备名称属性
        /// </summary>
        public string DeviceName
        {
            get
            {
                Debug.Log("DeviceName？");
                if (!webCamDevice.HasValue)
                    return null;
                return webCamDevice.Value.name;
            }
            set
            {
                Debug.Log("DeviceName Set 1");
                // Assigning the current name is a no-op, so the running texture is not restarted.
                // A null value when no device is selected also returns here.
                if (value == DeviceName)
                    return;
                Debug.Log("DeviceName Set 2");

                // The old texture is stopped before the lookup, so an unknown name still leaves
                // playback stopped before the exception.
                if (null != webCamTexture && webCamTexture.isPlaying)
                    webCamTexture.Stop();

                Debug.Log("DeviceName Set 3");
                Debug.Log("WebCamTexture.devices.Length:"+WebCamTexture.devices.Length.ToString());
               
                int devIndex = -1;
                // Takes the first device whose name matches exactly. The loop ends as soon as
                // devIndex is set.
                for (int i = 0; i < WebCamTexture.devices.Length && devIndex == -1; ++i)
                {
                    if (WebCamTexture.devices[i].name == value) //检查和所赋值相等的相机是否存在
                        devIndex = i;
                }
                Debug.Log("DeviceName Set 4");
                if (-1 != devIndex)
                {
                    Debug.Log("DeviceName Set 5");
                    webCamDevice = WebCamTexture.devices[devIndex];
                    Debug.Log("DeviceName Set 6");
                    // The new texture is not played here. OpenPort, or Update when copying is on,
                    // starts it.
                    webCamTexture = new WebCamTexture(webCamDevice.Value.name);
                    Debug.Log("DeviceName Set 7");
                    return;
                }

                // Reached only when no device has the given name. The previous webCamDevice is
                // kept, while the texture was already stopped above.
                throw new ArgumentException(String.Format("{0}: provided DeviceName is not correct device identifier", this.GetType().Name));
            }
        }

        void Awake()
        {
            Debug.Log("1.1");
            // Only the last instance to awaken stays in Instance. An earlier one that is still
            // playing has its camera stopped.
            if (Instance != null)
            {
                Debug.Log("1.2");
                if (Instance.IsOpen)
                    Instance.ClosePort();
                Debug.Log("1.3");
                Instance = null;
            }
            Debug.Log("1.4");
            Instance = this;
        }

        /// <summary>
        /// 初始化摄像机数据端口
        /// </summary>
        /// <param name="deviceNum"></param>
        /// <param name="_forceFrontalCamera"></param>
        /// <param name="needCalibrate"></param>
        public void InitializePort(int deviceNum = 0, bool _forceFrontalCamera = true, bool needCalibrate = false)
        {
            Debug.Log("2.1");
            if (WebCamTexture.devices.Length == 0)//用于计数可用摄像头
            {
                // With no cameras, portEnable stays false, so IsOpen reports false whatever the
                // texture state.
                portEnable = false;
                Debug.Log("不存在可用的摄像头设备");
                return;
            }
            else
            {
                portEnable = true;
            }
            Debug.Log("2.2");

            // RequestUserAuthorization does not grant the permission on the spot. This call
            // returns without selecting a device, so InitializePort must run again once access is
            // granted.
            if (!Application.HasUserAuthorization(UserAuthorization.WebCam))
            {
                Debug.Log("需要摄像头权限");
                Application.RequestUserAuthorization(UserAuthorization.WebCam);
                return;
            }

            Debug.Log("2.3");

            // Device names are copied in the same order as WebCamTexture.devices, so an index into
            // cameraDeviceNames equals the deviceNum to pass in.
            cameraDeviceNames = new string[WebCamTexture.devices.Length];
            for (int i = 0, count = WebCamTexture.devices.Length; i < count; ++i)
            {
                cameraDeviceNames[i] = WebCamTexture.devices[i].name;
            }


            Debug.Log("2.4");
            // A deviceNum at or past the device count leaves the current selection unchanged.
            // OpenPort then uses the default camera if nothing was selected.
            if (WebCamTexture.devices.Length != 0 && deviceNum < WebCamTexture.devices.Length)
            {
                DeviceName = WebCamTexture.devices[deviceNum].name;
            }

            Debug.Log("2.5");
            forceFrontalCamera = _forceFrontalCamera;
        }

        /// <summary>
        /// 启用摄像机数据端口
        /// </summary>
        internal void OpenPort(bool _needTex2D = false)
        {
            Debug.Log("OpenPort1");
            // Plays the texture DeviceName built for the selected device; without one, the
            // default device's.
            if (webCamTexture == null)
                webCamTexture = new WebCamTexture();
            Debug.Log("OpenPort3");
            // The renderer gets the live texture right away. If _needTex2D is set, Update later
            // swaps in resultTex2D.
            webCamTexture.Play();
            Debug.Log("OpenPort4");

            if (targetRenderer != null)
                targetRenderer.material.mainTexture = webCamTexture;

            Debug.Log("OpenPort5");

            // Turns on the per-frame copy in Update. When false, the Texture2D fields are created
            // below but never filled.
            toTex2D = _needTex2D;
            Debug.Log("OpenPort6");

            // Sized from the texture right after Play, which may still be a placeholder size;
            // UpdateWebCamTextureToTexture2D rebuilds them once the camera's frames differ.
            resultTex2D = new Texture2D(webCamTexture.width, webCamTexture.height, TextureFormat.ARGB32, false);
            Debug.Log("OpenPort7");
            oriTex2D = new Texture2D(webCamTexture.width, webCamTexture.height);
        }

        // Update is called once per frame
        void Update()
        {
            // Runs only when OpenPort asked for Texture2D output. A texture that has stopped
            // playing is restarted here, not copied that frame.
            if (toTex2D && webCamTexture != null)
            {
                if (webCamTexture.isPlaying)
                {
                    UpdateWebCamTextureToTexture2D(webCamTexture);
                }
                else
                {
                    webCamTexture.Play();
                }

                if (targetRenderer != null)
                {
                    // Falls back to the raw camera texture when resultTex2D is null, as after
                    // ClosePort.
                    targetRenderer.material.mainTexture = (resultTex2D == null ? webCamTexture : resultTex2D);
                }
            }

        }

        /// <summary>
        /// 等待截取画面，直到松开鼠标中键时停止等待
        /// </summary>
        /// <returns></returns>
        internal IEnumerator WaitToCaptureImageSaveByMouse1_2()
        {
            // Coroutine. It waits a frame at a time until the port is open, then one more frame
            // before it starts waiting for the capture.
            while (!IsOpen)
            {
                Debug.Log("数据站尚未打开，请等待");
                yield return 0;
            }
            yield return 0;

            isWaitingToCaptureImage = true;
            if (isWaitingToCaptureImage && webCamTexture == null)
            {
                webCamTexture = new WebCamTexture();
                webCamTexture.Play();
            }

            while (isWaitingToCaptureImage)
            {
                // Button 2 is the middle mouse button. Its release, or a call to
                // StopWaitingToCapture, ends the loop.
                if (Input.GetMouseButtonUp(2))
                {
                    StopWaitingToCapture();
                }
                yield return 0;
            }
            yield break;
        }


        public void StopWaitingToCapture()
        {
            isWaitingToCaptureImage = false;

        }

        internal void UpdateWebCamTextureToTexture2D()
        {
            UpdateWebCamTextureToTexture2D(webCamTexture);
        }

        protected void UpdateWebCamTextureToTexture2D(WebCamTexture webCamTexture)
        {
            // Nothing is copied before OpenPort creates resultTex2D, or after ClosePort clears it.
            if (resultTex2D == null)
                return;

            // Before its first frame the camera reports a placeholder size, so the textures are
            // rebuilt to the frame's size whenever the two differ.
            if (oriTex2D.width != webCamTexture.width || oriTex2D.height != webCamTexture.height)
            {
                resultTex2D = new Texture2D(webCamTexture.width, webCamTexture.height, TextureFormat.ARGB32, false);
                oriTex2D = new Texture2D(webCamTexture.width, webCamTexture.height);
            }
            // oriTex2D always gets the unmirrored frame, whatever forceFrontalCamera says.
            oriTex2D.SetPixels(webCamTexture.GetPixels());
            oriTex2D.Apply(false);

            if (forceFrontalCamera)
            {
                Color[] pixels = webCamTexture.GetPixels(); //摄像机数据
                Color[] dstPixels = new Color[pixels.Length];

                int width = webCamTexture.width;//宽
                int height = webCamTexture.height;
                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        // Mirrors each row left to right. With width 4, row 0 pixel 0 goes to
                        // index 3 and pixel 3 to index 0; row 1 pixel 0, source index 4, goes to
                        // index 7.
                        dstPixels[(j * width) + (width - 1 - i)] = pixels[j * width + i];//将图片X轴反转
                    }
                }
                resultTex2D.SetPixels(dstPixels);
            }
            else//否则数据=赋值
            {
                // resultTex2D and oriTex2D then refer to the same texture object, so the Apply
                // below uploads oriTex2D once more.
                resultTex2D = oriTex2D;
            }
            resultTex2D.Apply(false);
        }

        /// <summary>
        /// 关闭数据端口
        /// </summary>
        public override void ClosePort()
        {
            Debug.Log("1.2.1");
            // Playback is stopped and the textures are dropped only if the port reports open.
            if (IsOpen)
            {
                Debug.Log("1.2.2");
                webCamTexture.Stop();
                Debug.Log("1.2.3");
                webCamTexture = null;
                Debug.Log("1.2.4");
                resultTex2D = null;
                Debug.Log("摄像头关闭.");
            }

            // The device selection is cleared in every case, so the next DeviceName assignment
            // always builds a new texture.
            if (webCamDevice.HasValue)
                webCamDevice = null;
        }
    }
}
