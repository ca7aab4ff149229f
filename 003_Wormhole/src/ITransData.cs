namespace Wormhole
{
    /// <summary>
    /// 虫洞传输数据的接口，所有虫洞（WormHoleBase）都实现它
    /// </summary>
    public interface ITransData
    {
    }
}
