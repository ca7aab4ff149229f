/*
 * Stored by integer order, so member order must stay fixed.
 */
namespace Wormhole
{
    /// <summary>
    /// 驱动事件的数据类型
    /// </summary>
    public enum DrivingType
    {
        Bool,
        Int,
        Float,
        String
    }
}
