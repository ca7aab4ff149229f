/*
 * Single axes first, then pairs, then all three together.
 */
namespace Wormhole
{
    /// <summary>
    /// 作用的坐标轴或坐标轴组合
    /// </summary>
    public enum Axis
    {
        X,
        Y,
        Z,
        XZ,
        XY,
        YZ,
        XYZ
    }
}
