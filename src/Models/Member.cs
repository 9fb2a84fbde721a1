/*
 * A genealogy member extends Person with a generation level, tablet and branch labels, and a
 * pendant flag. It also holds the links that form the tree: the father through Parent and
 * ParentId, the birth mother through Mother and MotherId, and lists of spouses and children.
 * CopyTo duplicates a member's own values onto another Member.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorneTro.Models
{
    /// <summary>
    /// 族谱成员，包括男性和女性
    /// </summary>
    public class Member : Person
    {
        /// <summary>
        /// 成员在家族树中的层级，最先祖为 1
        /// </summary>
        public virtual int Level {
            get; set;
        }

        /// <summary>
        /// 状态信息
        /// </summary>
        public virtual int? Options {
            get; set;
        }

        
        /// <summary>
        /// 父亲姓名
        /// </summary>
        public virtual string FatherName {
            // Only code in this assembly can set the father's name; other callers can only read
            // it.
            get; internal set;
        }

        /// <summary>
        /// 吊牌标志，有些人因为特定原因，需要作特殊标记
        /// 如自杀，叛徒或分量不够等等，族谱生成的时候
        /// 作特殊处理，比如文字下加一吊线
        /// </summary>
        public virtual int? Pendant {
            get; set;
        }

        /// <summary>
        /// 牌位序号
        /// </summary>
        public virtual int? HangNo {
            get; set;
        }

        /// <summary>
        /// 牌位名称
        /// </summary>
        [MaxLength(32)]
        public virtual string HangName {
            get; set;
        }

        /// <summary>
        /// 支系标题
        /// </summary>
        [MaxLength(100)]
        public virtual string BranchTitle {
            get; set;
        }

        /// <summary>
        /// 世系描述，一般的格式为 | | 或 - -，表示序号左右的兄弟的数量，如果不同
        /// 则两边可以写二位的数字
        /// </summary>
        [MaxLength(255)]
        public virtual string ChildSuffix {
            get; set;
        }

        /// <summary>
        /// 成员的父亲的ID
        /// </summary>
        public virtual int? ParentId {
            get; set;
        }

        /// <summary>
        /// 成员的父亲对象
        /// </summary>
        public virtual Member Parent {
            get; set;
        }

        /// <summary>
        /// 成员的生母ID
        /// </summary>
        public virtual int ? MotherId {
            get; set;
        }

        /// <summary>
        /// 成员的生母
        /// </summary>
        public virtual Spouse Mother {
            get; set;
        }

        /// <summary>
        /// 成员的配偶(0~n)列表
        /// </summary>
        public virtual System.Collections.Generic.List<Spouse> Spouses {
            // Spouses and Children have no initializer, so they can be null on a newly created
            // Member.
            get; set;
        }

        /// <summary>
        /// 成员的子女列表
        /// </summary>
        public virtual System.Collections.Generic.List<Member> Children {
            get; set;
        }

        /// <summary>
        /// 成员所在村、社或居委会
        /// </summary>
        public virtual string Village {
            get; set;
        }

        /// <summary>
        /// This overloads Person.CopyTo rather than overriding it, so it runs only when both the
        /// receiver and the argument are typed as Member; through a Person reference only the base
        /// copy runs. The base call copies the shared fields, avatar and photos, and the lines
        /// below copy the member scalars. Links to the parent, mother, spouses and children are not
        /// copied, so the target is not attached to the source's tree.
        /// </summary>
        internal void CopyTo(Member target)
        {
            base.CopyTo(target);
            target.Level = this.Level;
            target.Options = this.Options;
            target.Pendant = this.Pendant;

            target.HangName = this.HangName;
            target.HangNo = this.HangNo;
            target.Village = this.Village;
        }
    }
}
