/*
 * Time is the enum's default value, zero; None comes last.
 */
namespace Wormhole
{
    /// <summary>
    /// 输出文件名的后缀类型：时间后缀、数字编号后缀，或者不加后缀
    /// </summary>
    public enum SuffixType
    {
        Time,
        Number,
        None
    }
}
