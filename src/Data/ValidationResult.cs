namespace LorneTro.Data
{
    /// <summary>
    /// 表示宗谱数据库的验证结果。
    /// </summary>
    public class ValidationResult
    {
        /// <summary>
        /// 获取或设置数据库是否有效。
        /// </summary>
        public virtual bool IsValid { get; set; }

        /// <summary>
        /// 数据库是否需要迁移或升级。
        /// </summary>
        public virtual bool MigrationRequired { get; set; }

        /// <summary>
        /// 获取或设置数据库是否需要更新架构。
        /// </summary>
        public virtual bool SchemaUpdateRequired { get; set; }

        /// <summary>
        /// 获取或设置验证结果的描述信息。
        /// </summary>
        public virtual string Message { get; set; }
    }
}
