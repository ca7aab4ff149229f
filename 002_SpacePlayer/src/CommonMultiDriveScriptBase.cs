namespace SpacePlayer
{
    /// <summary>
    /// 通用多数据驱动器的基类：放在没有数据节点ID的驱动单元里时，数据抓取器把整个结果交给它驱动
    /// </summary>
    public class CommonMultiDriveScriptBase : BaseDatumDriver
    {
    }
}
