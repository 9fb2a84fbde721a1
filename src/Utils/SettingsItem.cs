namespace LorneTro.Utils
{
    /// <summary>
    /// 设置项: a name and value pair kept in the genealogy file as JSON (properties, relationships
    /// and spouseships). Alias, when set, is shown in place of Name; a disabled item is kept but not
    /// offered; only custom items may be removed.
    /// </summary>
    public class SettingsItem<T> : DictionaryItem<T>
    {
        public SettingsItem()
        {
        }

        public SettingsItem(string name, T value) : base(name, value)
        {
        }

        /// <summary>
        /// 别名
        /// </summary>
        public virtual string Alias
        {
            get; set;
        }

        /// <summary>
        /// 是否为用户添加的项
        /// </summary>
        public virtual bool IsCustom
        {
            get; set;
        }

        /// <summary>
        /// 是否已禁用
        /// </summary>
        public virtual bool IsDisabled
        {
            get; set;
        }
    }
}
