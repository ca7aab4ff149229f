/*
 * Holds a space's machine code and picture pixel size; SpaceViewer uses width over height as the
 * camera aspect.
 */
using UnityEngine;

namespace SpacePlayer
{
    /// <summary>
    /// 空间的基类：保存空间的机器码和画面像素尺寸
    /// </summary>
    public class BaseSpace : MonoBehaviour
    {
        [Header("空间的机器码，未经授权的机器码含有“.”")]
        public string machineCode = "0.0.0";

        [Header("空间画面的像素宽度")]
        public int pixelWidth = 1920;

        [Header("空间画面的像素高度")]
        public int pixelsHeight = 1080;
    }
}
