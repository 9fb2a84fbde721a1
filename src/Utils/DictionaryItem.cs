/*
 * Defines a name-value pair and a checkable variant of it for data binding. CheckableItem
 * overrides both properties with its own fields and raises PropertyChanged only when a value
 * actually changes. This lets bound views refresh without redundant notifications.
 */
using System.ComponentModel;

namespace LorneTro.Utils
{
    /// <summary>
    /// 表示一个可勾选的选项
    /// </summary>
    public class CheckableItem<T>: DictionaryItem<T>, INotifyPropertyChanged
    {
        protected bool isSelected;
        protected T value;
        protected string name;
        /// <summary>
        /// 构造函数
        /// </summary>
        public CheckableItem():base()
        {

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">选项名称</param>
        /// <param name="value">选项值</param>
        public CheckableItem(string name, T value):base(name, value)
        {

        }

        /// <summary>
        /// 是否已被选中
        /// </summary>
        public virtual bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                // Only a real change raises the event; setting true twice notifies once.
                if (isSelected != value)
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        /// <summary>
        /// 选项名称
        /// </summary>
        public override string Name {
            get
            {
                return name;
            }

            set
            {
                // Names are compared with string equality, so assigning identical text raises
                // nothing.
                if (name == value)
                {
                    return;
                }
                name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            }
        }

        /// <summary>
        /// 选项值
        /// </summary>
        public override T Value {
            get {
                return value;
            }

            set {
                // When the stored value is null, the equality check is skipped, so the assignment
                // goes through and raises Value. For value types, the current value is compared
                // with Equals, so setting an int field of 0 to 0 raises nothing.
                if (this.value != null && this.value.Equals(value))
                {
                    return;
                }
                this.value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
    /// <summary>
    /// 字、值对类型
    /// </summary>
    public class DictionaryItem<T>
    {
        public DictionaryItem()
        {
        }

        public DictionaryItem(string name, T value)
        {
            // These assignments go through the virtual properties, so a subclass override runs
            // here. In CheckableItem they store into its own fields before any handler can be
            // attached, so no event fires.
            this.Name = name;
            this.Value = value;
        }

        /// <summary>
        /// 值
        /// </summary>
        public virtual T Value
        {
            get; set;
        }

        /// <summary>
        /// 名称
        /// </summary>
        public virtual string Name
        {
            get; set;
        }
    }
}
