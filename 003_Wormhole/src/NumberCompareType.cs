/*
 * Six relations of a value to a threshold, stored by integer order.
 */
namespace Wormhole
{
    /// <summary>
    /// 数值与阈值的比较方式
    /// </summary>
    public enum NumberCompareType
    {
        Equal,
        NotEqual,
        Greater,
        Lesser,
        GreaterEqual,
        LesserEqual
    }
}
