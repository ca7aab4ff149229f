namespace Wormhole
{
    /// <summary>
    /// 单个坐标轴
    /// </summary>
    public enum AxisXYZ
    {
        X,
        Y,
        Z
    }
}
