/*
 * Nine anchors in a 3×3 grid: rows top to bottom, columns left to right.
 */
namespace Wormhole
{
    /// <summary>
    /// 排列的对齐方式
    /// </summary>
    public enum AlignType
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }
}
