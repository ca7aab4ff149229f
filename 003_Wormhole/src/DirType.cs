namespace Wormhole
{
    /// <summary>
    /// 文件夹的根路径类型
    /// </summary>
    public enum DirType
    {
        Desktop,
        AppPersistantPath,
        StreamingAssets,
        AppRootPath,
        Document,
        Absolute,
        /// <summary>
        /// 父级WormholeSrc的主目录
        /// </summary>
        MainWormholeDir,
        /// <summary>
        /// 父级WormholeSrc的主目录（虫洞项目目录）
        /// </summary>
        WormholeProject,
        MulDisc
    }
}
