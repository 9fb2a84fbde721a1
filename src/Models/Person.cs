/*
 * Base for family members and their spouses. It holds the shared name, dates, texts, avatar and
 * photos, with validation limits declared through data annotations. CopyTo writes these values
 * onto another Person so that a record can be duplicated: scalars are assigned directly, while the
 * avatar and the photos are rebuilt as new objects bound to the target.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using LorneTro.Utils;

namespace LorneTro.Models
{
    /// <summary>
    /// 人员信息
    /// </summary>
    public abstract class Person : INotifyPropertyChanged
    {
        /// <summary>
        /// 唯一ID
        /// </summary>
        public virtual int Id {
            get; set;
        }

        /// <summary>
        /// 关系
        /// </summary>
        public virtual int Relationship {
            get; set;
        }

        /// <summary>
        /// 用于UI交互的姓名，在服务器端的姓名和谱名是合并在一起的，这里不合并
        /// 如客户端需要使用合并后的姓名，可以使用NamingStrategy接口计算
        /// </summary>
        [MaxLength(20, ErrorMessage="常用名长度超出限制")]
        public virtual string Name {
            get; set;
        }

        /// <summary>
        /// 谱名
        /// </summary>
        [MaxLength(20, ErrorMessage = "谱名长度超出限制")]
        [Required(ErrorMessage="谱名不能为空")]
        public virtual string PuMing {
            // PuMing is the only Required field in this class, so Name may stay empty while PuMing
            // may not.
            get; set;
        }

        /// <summary>
        /// 性别
        /// </summary>
        public virtual Gender? Gender {
            get; set;
        }

        /// <summary>
        /// 序号
        /// </summary>
        public virtual int Ordinal {
            get; set;
        }

        /// <summary>
        /// 在世状态
        /// </summary>
        public virtual int Status {
            get; set;
        }

        /// <summary>
        /// 出生日期格式
        /// </summary>
        public virtual DateFormat? BirthDateFmt {
            // BirthDate is free text of up to 50 characters, and BirthDateFmt tells how to read
            // it; DeathDate and DeathDateFmt work the same way.
            get; set;
        }

        /// <summary>
        /// 出生日期
        /// </summary>
        [MaxLength(50)]
        public virtual string BirthDate {
            get; set;
        }

        /// <summary>
        /// 死亡日期格式
        /// </summary>
        public virtual DateFormat? DeathDateFmt {
            get; set;
        }

        /// <summary>
        /// 死亡日期
        /// </summary>
        [MaxLength(50)]
        public virtual string DeathDate {
            get; set;
        }

        /// <summary>
        /// 谱文
        /// </summary>
        [MaxLength(1024, ErrorMessage = "简介长度超出限制")]
        public virtual string Description {
            get; set;
        }

        /// <summary>
        /// 附注
        /// </summary>
        [MaxLength(255, ErrorMessage = "旁注长度超出限制")]
        public virtual string Annotation {
            get; set;
        }

        /// <summary>
        /// 后记
        /// </summary>
        [MaxLength(1024, ErrorMessage = "后注长度超出限制")]
        public virtual string Appendix {
            get; set;
        }

        /// <summary>
        /// 赞
        /// </summary>
        [MaxLength(1024, ErrorMessage = "赞长度超出限制")]
        public virtual string History {
            get; set;
        }

        /// <summary>
        /// 头像ID
        /// </summary>
        public virtual int? AvatarId {
            // CopyTo copies the Avatar object but never AvatarId, so on a copied target AvatarId
            // keeps whatever value it already had.
            get; set;
        }

        /// <summary>
        /// 头像
        /// </summary>
        public virtual ByteArray Avatar {
            get; set;
        }

        /// <summary>
        /// 照片集合
        /// </summary>
        public virtual List<Photo> Photos {
            get; set;
        }

        public virtual string UniqueId {
            get; set;
        }

        /// <summary>
        /// 属性更改时用于通知所有绑定
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Id, AvatarId and Relationship-independent keys such as photo ids are not copied, so the
        /// target keeps its own identity.
        /// </summary>
        internal virtual void CopyTo(Person target)
        {
            target.Name = this.Name;
            target.Ordinal = this.Ordinal;
            target.PuMing = this.PuMing;
            target.Gender = this.Gender;
            target.Status = this.Status;
            target.UniqueId = this.UniqueId;
            target.Relationship = this.Relationship;
            target.Description = this.Description;
            target.History = History;
            target.Annotation = Annotation;
            target.Appendix = Appendix;
            target.BirthDateFmt = BirthDateFmt;
            target.BirthDate = BirthDate;
            target.DeathDateFmt = DeathDateFmt;
            target.DeathDate = DeathDate;
            // The target gets a new ByteArray object with no Id, but its Value is the same byte
            // array reference and not a copy of the bytes. Changing those bytes in place therefore
            // affects both persons.
            if (this.Avatar != null)
            {
                target.Avatar = new ByteArray { Value = this.Avatar.Value };
            }
            var Photos = this.Photos;
            // Photos are rebuilt only when the source has at least one. With null or empty source
            // Photos, the target's existing Photos list is left untouched.
            if (Photos != null && Photos.Count > 0) {
                var pics = new System.Collections.Generic.List<Photo>();
                foreach (var i in Photos) {
                    var photo = new Photo();
                    photo.Name = i.Name;
                    photo.Created = i.Created;
                    photo.Memo = i.Memo;
                    // Owner must be the target; otherwise the copied photos would still point back
                    // at the source person. Id, OwnerId and ContentId are left at their defaults.
                    photo.Owner = target; // 重要
                    if (i.Content != null) {
                        // Content gets a new ByteArray that shares the same bytes, as with the
                        // avatar. A photo without content keeps Content null.
                        photo.Content = new ByteArray { Value = i.Content.Value };
                    }
                    pics.Add(photo);
                }
                target.Photos = pics;
            }

        }
    }
}
