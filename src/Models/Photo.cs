/*
 * A stored picture attached to a Person, with a name, a note and a creation time; the image bytes
 * are held in a separate ByteArray.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorneTro.Models
{
    /// <summary>
    /// 人物照片表
    /// </summary>
    public class Photo
    {
        public virtual int Id {
            get; set;
        }

        /// <summary>
        /// 人物ID
        /// </summary>
        public virtual int? OwnerId {
            get; set;
        }

        /// <summary>
        /// Owner can be any Person subclass, so photos can belong to members or to spouses. OwnerId
        /// is nullable, while ContentId is a plain int.
        /// </summary>
        public virtual Person Owner {
            get; set;
        }

        /// <summary>
        /// 名称
        /// </summary>
        [Required]
        [MaxLength(255)]
        public virtual string Name {
            get; set;
        }

        /// <summary>
        /// 备注
        /// </summary>
        [MaxLength(255)]
        public virtual string Memo {
            get; set;
        }

        /// <summary>
        /// 创建日期
        /// </summary>
        public virtual DateTime Created {
            get; set;
        }

        /// <summary>
        /// 内容的ID
        /// </summary>
        public virtual int ContentId {
            get; set;
        }

        /// <summary>
        /// 图片数据
        /// </summary>
        public ByteArray Content {
            get; set;
        }
    }
}
