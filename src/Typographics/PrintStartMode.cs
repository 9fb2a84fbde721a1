namespace LorneTro.Typographics
{
    /// <summary>
    /// 打印方式
    /// </summary>
    public enum PrintStartMode
    {
        /// <summary>
        /// 祖先节点开始
        /// </summary>
        Ancestor,
        /// <summary>
        /// 目录开始
        /// </summary>
        Level
    }
}
