/*
 * Uses the space's own object as padScreenGO and gives the render camera the space's pixel aspect
 * ratio.
 */
using UnityEngine;

namespace SpacePlayer
{
    /// <summary>
    /// 空间播放器视窗：空间物体即补齐幕场景的物体，摄像机按空间画面的像素比例渲染
    /// </summary>
    public class SpaceViewer : SpacePlayerViewer
    {
        /// <summary>
        /// 当前播放的空间
        /// </summary>
        protected BaseSpace space;

        protected override void InitializeViewerBody(BaseSpace _space)
        {
            space = _space;
            padScreenGO = _space.gameObject;
        }

        internal override void SetRendererCameraParam(Camera refCamera)
        {
            // The float cast avoids integer division, so 1920/1080 gives 1.78, not 1.
            refCamera.aspect = (float)space.pixelWidth / space.pixelsHeight;
        }
    }
}
