/*
 * Base class for player windows that mix a 3D scene, a background image and a video shown on a
 * canvas panel. InitializeViewer adds a Head component, then runs the body, video panel and
 * other-object setup in that order; subclasses supply the body and the camera settings. The video
 * path loads a VideoPlayer prefab and routes its output into a RenderTexture displayed by the
 * VideoPanel image. The fade methods switch between background, video and pad-screen views by
 * animating one shared overlay image between clear and opaque.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace SpacePlayer
{
    /// <summary>
    /// 播放器视窗基类
    /// </summary>
    public abstract class SpacePlayerViewer : MonoBehaviour
    {
        /// <summary>
        /// 当前播放的补齐幕场景的物体
        /// </summary>
        protected GameObject padScreenGO;
        /// <summary>
        /// 视频播放器
        /// </summary>
        protected VideoPlayer videoPlayer;
        /// <summary>
        /// 音频播放器，组件挂在VideoPlayer上
        /// </summary>
        protected AudioSource audioSource;
        /// <summary>
        /// 视频追赶对象
        /// </summary>
        protected RenderTexture videoRenderTexture;
        /// <summary>
        /// 显示视频追赶区域
        /// </summary>
        protected RawImage videoImgPanel;
        /// <summary>
        /// 进行视频切换淡入淡出效果的渐变界面
        /// </summary>
        protected GameObject fadingGO;
        /// <summary>
        /// 进行视频切换淡入淡出效果的渐变界面
        /// </summary>
        protected Image fadingImg;
        /// <summary>
        /// 背景图片
        /// </summary>
        protected GameObject bgObj;

        /// <summary>
        /// 初始化视窗
        /// </summary>
        /// <param name="_space"></param>
        internal virtual void InitializeViewer(BaseSpace _space)
        {
            // Head is added first, then the three setup steps run in this fixed order, all
            // receiving the same space.
            gameObject.AddComponent<Head>();
            InitializeViewerBody(_space);
            InitializeVideoPanel(_space);
            InitializeOtherObjs(_space);
        }
        /// <summary>
        /// 初始化空间架构
        /// </summary>
        /// <param name="_space"></param>
        protected abstract void InitializeViewerBody(BaseSpace _space);
        /// <summary>
        /// （视频补幕）画面追平模块，用于视频补幕功能，追赶实时画面
        /// </summary>
        /// <param name="_space"></param>
        protected virtual void InitializeVideoPanel(BaseSpace _space)
        {
            // Outside player mode nothing is created, so videoPlayer, audioSource and
            // videoImgPanel stay null. PlayVideo, StopVideo and the video fades therefore need
            // this step to have completed.
            if (!SpacePlayerManager.Instance.inPlayer)
                return;
            if (SpacePlayerManager.Instance.extendCanvas != null)
                videoImgPanel = SpacePlayerManager.Instance.extendCanvas.transform.Find("VideoPanel").GetComponent<RawImage>();
            else
            {
                Debug.Log("SpacePlayerManager.Instance.extendCanvas == null");
                return;
            }
            // The prefab is loaded by name from a Resources folder. If it is missing, the panel is
            // still found but no player or texture is created.
            Transform videoPlayerPrefab = Resources.Load<Transform>("VideoPlayer");
            if (videoPlayerPrefab != null)
            {
                GameObject videoPlayerGO = Instantiate(videoPlayerPrefab, this.transform).gameObject;
                videoPlayerGO.name = "VideoPlayer";
                // The player is put on the Screen layer, which has to exist in the project's layer
                // settings.
                videoPlayerGO.layer = LayerMask.NameToLayer("Screen");
                videoPlayer = videoPlayerGO.GetComponent<VideoPlayer>();
                audioSource = videoPlayer.GetComponent<AudioSource>();

                RenderTextureDescriptor renderTextureDescriptor = new RenderTextureDescriptor();
                renderTextureDescriptor.autoGenerateMips = true;
                renderTextureDescriptor.colorFormat = RenderTextureFormat.ARGB32;
                // The texture matches the space's pixel size, for example 1920 by 1080, and has a
                // 24-bit depth buffer.
                renderTextureDescriptor.width = _space.pixelWidth;
                renderTextureDescriptor.height = _space.pixelsHeight;
                renderTextureDescriptor.depthBufferBits = 24;
                renderTextureDescriptor.volumeDepth = 1;
                renderTextureDescriptor.msaaSamples = 4;//MSAA 需要多重采样抗锯齿功能。多重采样，是为了降低锯齿的渲染方法．方法是先在较高的分辨率下正常渲染, 然后再子取样到显示分辨率.
                renderTextureDescriptor.dimension = UnityEngine.Rendering.TextureDimension.Tex2D;

                videoRenderTexture = new RenderTexture(renderTextureDescriptor);
                // The player draws into this texture and the panel shows the same texture, so the
                // video is visible only while the panel is active.
                videoPlayer.targetTexture = videoRenderTexture;
                videoImgPanel.texture = videoRenderTexture;
            }
        }
        /// <summary>
        /// 初始化其他一些需要到物体，包括绑定背景图片、渐变图片等
        /// </summary>
        /// <param name="_space"></param>
        protected virtual void InitializeOtherObjs(BaseSpace _space)
        {
            if (SpacePlayerManager.Instance.extendCanvas == null)
                return;
            // The background sits under RootPanel on the control canvas, while the fading overlay
            // is a child of the extend canvas.
            bgObj = SpacePlayerManager.Instance.controlCanvas.transform.Find("RootPanel/BG").gameObject;
            fadingGO = SpacePlayerManager.Instance.extendCanvas.transform.Find("FadingPanel").gameObject;
            fadingImg = fadingGO.GetComponent<Image>();
        }
        /// <summary>
        /// 设置摄像机相关渲染的参数
        /// </summary>
        /// <param name="refCamera"></param>
        internal abstract void SetRendererCameraParam(Camera refCamera);
        /// <summary>
        /// 播放视频
        /// </summary>
        /// <param name="url"></param>
        internal void PlayVideo(string url, System.Action<float> action)
        {
            videoPlayer.url = url;
            videoPlayer.Play();
            audioSource.enabled = true;

            // The duration callback runs later from a coroutine, not during this call.
            StartCoroutine(GetVideoDuration(action));
        }
        //获取视频的播放时长
        internal System.Collections.IEnumerator GetVideoDuration(System.Action<float> action)
        {
            // Checks once per frame until the player is prepared; length is in seconds, so a
            // 90-second clip reports 90.
            while (!videoPlayer.isPrepared)
            {
                yield return 0;
            }
            action((float)videoPlayer.length);
        }
        /// <summary>
        /// 停止视频播放
        /// </summary>
        internal void StopVideo()
        {
            videoPlayer.Stop();
            audioSource.Stop();
        }
        /// <summary>
        /// 从背景图片场景淡入到视频画面场景，背景图片场景绑定在主摄像机上，因此实际上是背景图片场景淡出。
        /// </summary>
        /// <param name="fadingTime"></param>
        internal void FadeInToVideoScreen(float fadingTime)
        {
            // The overlay fades from its current alpha, which is normally 1 after one of the
            // FadeOut methods has run.
            bgObj.SetActive(false);
            videoImgPanel.gameObject.SetActive(true);
            fadingGO.SetActive(true);
            fadingImg.DOFade(0, fadingTime).onComplete = () =>
            {
                fadingGO.SetActive(false);
            };
        }
        /// <summary>
        /// 从背景图片场景淡入到3D物体场景，背景图片场景绑定在主摄像机上，因此实际上是背景图片场景淡出。
        /// </summary>
        /// <param name="fadingTime"></param>
        internal void FadeInTo3DSourceScreen(float fadingTime)
        {
            bgObj.SetActive(false);
            if (padScreenGO != null)
            {
                padScreenGO.SetActive(true);
            }
            fadingGO.SetActive(true);
            // Unlike the video fade-in, this one forces the overlay fully opaque first, so the
            // fade always runs from black to clear.
            fadingImg.color = new Color(0, 0, 0, 1);
            fadingImg.DOFade(0, fadingTime).onComplete = () =>
            {
                fadingGO.SetActive(false);
            };
        }
        /// <summary>
        /// 从视频场景淡入到背景图片，视频画面绑定在主摄像机上，因此实际上是视频画面淡出。
        /// </summary>
        /// <param name="fadingTime"></param>
        internal void FadeOutFromVideoScreen(float fadingTime)
        {
            fadingGO.SetActive(true);
            // The overlay is reset to clear black so the fade to opaque takes the whole duration,
            // and playback stops only once the screen is fully covered.
            fadingImg.color = new Color(0, 0, 0, 0);
            fadingImg.DOFade(1, fadingTime).onComplete = () =>
             {
                 videoPlayer.Stop();
                 audioSource.Stop();
                 videoImgPanel.gameObject.SetActive(false);
             };
        }
        /// <summary>
        /// 从3D物体场景淡入到背景图片，视频画面绑定在主摄像机上，因此实际上是视频画面淡出。
        /// </summary>
        /// <param name="fadingTime"></param>
        internal void FadeOutFrom3DSourceScreen(float fadingTime)
        {
            fadingGO.SetActive(true);
            // No start colour is set, so the fade begins at the overlay's current alpha. The
            // overlay is left active and opaque, and the next FadeIn method clears it.
            fadingImg.DOFade(1, fadingTime).onComplete = () =>
              {
                  if (padScreenGO != null)
                  {
                      padScreenGO.SetActive(false);
                  }
              };
        }
    }
}
