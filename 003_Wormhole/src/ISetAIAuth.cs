namespace Wormhole
{
    /// <summary>
    /// 可以接收AI授权配置的组件：AIChatRequestManager按GetAIType()的类型把对应的配置交给SetAuthInfo
    /// </summary>
    public interface ISetAIAuth
    {
        /// <summary>
        /// 返回组件的AI类型名称
        /// </summary>
        string GetAIType();

        /// <summary>
        /// 设置AI授权配置（json文本）
        /// </summary>
        void SetAuthInfo(string authInfo);
    }
}
