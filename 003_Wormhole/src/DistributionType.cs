/*
 * Exponential and logarithmic kinds each come in base 10, 2 and e.
 */
namespace Wormhole
{
    /// <summary>
    /// 输入值与输出值的对应关系：线性、指数、对数和幂分布
    /// </summary>
    public enum DistributionType
    {
        Linear,
        Exp10,
        Exp2,
        ExpE,
        Log10,
        Log2,
        Ln,
        Power
    }
}
