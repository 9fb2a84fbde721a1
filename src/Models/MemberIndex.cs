/*
 * Holds the light per-member data that the tree view binds to, and builds the WPF control used as
 * each node's header. The header control is created on the first read of Control, chosen by
 * ParentId and Gender, and then cached until Invalidate drops it. Invalidate also raises a change
 * notice so that bindings fetch a fresh control. FullName is derived through the assigned
 * INamingStrategy, so replacing the strategy raises notices for both NamingStrategy and FullName.
 * Within this class only those three notices are raised; setting Gender or ParentId notifies
 * nothing and does not rebuild a cached control.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace LorneTro.Models
{
    /// <summary>
    /// 树形组件使用的数据源
    /// </summary>
    public class MemberIndex : INotifyPropertyChanged
    {
        /// <summary>
        /// control stays null until Control is first read, and again after each Invalidate.
        /// </summary>
        INamingStrategy namingStrategy;
        Control control;

        /// <summary>
        /// 属性更改时触发
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性更改通知
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the notice is simply dropped.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        // 公母头图标
        static readonly char MaleIcon = '\ue7b0';
        static readonly char FemaleIcon = '\ueb8a';
        static readonly char AncestorFemaleIcon = '奶';
        static readonly char AncestorMaleIcon = '祖';

        /// <summary>
        /// 每个成员对应的控件，用于在树形店里定制样式
        /// </summary>
        public virtual Control Control
        {
            get {
                // Members without a ParentId get an ancestor header and all others get a plain
                // header. Any Gender other than Female, null included, gets the male variant.
                // Example: ParentId null with Gender Female gives NodeFemaleAncestorHeader, and
                // ParentId 5 with Gender null gives NodeMaleHeader.
                if (control == null) {
                    Control c = null;
                    if (this.ParentId == null) {
                        if (this.Gender == Models.Gender.Female)
                            c = new Controls.NodeFemaleAncestorHeader();
                        else 
                            c = new Controls.NodeMaleAncestorHeader();
                    }
                    else if (this.Gender == Models.Gender.Female) {
                        c = new Controls.NodeFemaleHeader();
                    }
                    else {
                        c = new Controls.NodeMaleHeader();
                    }
                    this.control = c;
                }
                return control;
            }
        }

        /// <summary>
        /// 成员的姓名格式化
        /// </summary>
        public virtual INamingStrategy NamingStrategy {
            get { 
                return namingStrategy;
            }
            set {
                // A reference comparison avoids raising notices when the same strategy is assigned
                // again.
                if(namingStrategy == value)
                    return;
                namingStrategy = value;
                OnPropertyChanged("NamingStrategy");
                OnPropertyChanged("FullName");
            }
        }

        /// <summary>
        /// 主键
        /// </summary>
        public virtual int Id {
            get; set;
        }

        /// <summary>
        /// 成员在父辈的所有孩子中的序号，取值范围一般为 1 ~ n，
        /// 实际上该序号只用来在UI中排序，实际应用可能取值0~n
        /// </summary>
        public virtual int Ordinal {
            get; set;
        }

        /// <summary>
        /// 父辈的ID
        /// </summary>
        public virtual int? ParentId {
            get; set;
        }

        /// <summary>
        /// 配偶
        /// </summary>
        public virtual System.Collections.Generic.ICollection<Spouse> Spouses {
            get; set;
        }

        /// <summary>
        /// 控件样式
        /// </summary>
        public virtual string Style {
            get {
                // A null Gender falls through to the male style.
                if (this.Gender == Models.Gender.Female)
                    return "FemaleNodeStyle";
                else
                    return "MaleNodeStyle";
            }
        }

        /// <summary>
        /// 控件公母图标
        /// </summary>
        public virtual char Icon {
            get {
                // Any Gender other than Female, null included, shows the male icon.
                if (this.Gender != Models.Gender.Female)
                    return MaleIcon;
                else
                    return FemaleIcon;
            }
        }

        /// <summary>
        /// 成员的谱名，也就是男性成员的派名
        /// </summary>
        public virtual string PuMing {
            get; set;
        }

        /// <summary>
        /// 成员的性别
        /// </summary>
        public virtual Gender? Gender {
            get; set;
        }

        /// <summary>
        /// 成员在家族树中的层级
        /// </summary>
        public virtual int Level {
            get; set;
        }

        /// <summary>
        /// 成员是否有后代
        /// </summary>
        public virtual bool HasChildren {
            get; set;
        }

        /// <summary>
        /// 作废（清除）界面元素
        /// </summary>
        public virtual void Invalidate()
        {
            // The cache is cleared before the notice, so when bindings re-read Control the getter
            // builds a new control from the current ParentId and Gender.
            control = null;
            OnPropertyChanged("Control");
        }

        /// <summary>
        /// 成员的全名，姓名格式化后自动更新
        /// </summary>
        public virtual string FullName {
            get { 
                // FullName is null while no naming strategy is set; otherwise the strategy formats
                // this index.
                return this.namingStrategy?.GetName(this);
            }
        }
    }
}
