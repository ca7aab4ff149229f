namespace Wormhole
{
    /// <summary>
    /// 二维坐标所在的平面
    /// </summary>
    public enum Plane
    {
        XY,
        YZ,
        XZ
    }
}
