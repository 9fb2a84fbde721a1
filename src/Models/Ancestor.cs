/*
 * Models a founding ancestor and the list of keyed attributes used as parameters when the
 * ancestor's memorial tablet is generated. Each AncestorAttribute points back to its Ancestor both
 * by reference and by id, and its Ordinal sets the order of the entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace LorneTro.Models
{
    /// <summary>
    /// 始祖(男/女)或老祖太(女)
    /// </summary>
    public class Ancestor
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public Ancestor () 
        {
            // Attributes has no setter, so the list is created here and callers add or remove
            // entries rather than replace it.
            Attributes = new List<AncestorAttribute>();
        }

        /// <summary>
        /// 主键
        /// </summary>
        public virtual int Id {
            get; set;
        }

        /// <summary>
        /// 基祖姓名
        /// </summary>
        [MaxLength(20)]
        public virtual string Name {
            get; set;
        }

        /// <summary>
        /// 层级
        /// </summary>
        public virtual int Level {
            get; set;
        }

        /// <summary>
        /// 层级名称
        /// </summary>
        [MaxLength(255)]
        public virtual string LevelNames {
            get; set;
        }

        /// <summary>
        /// 创建日期
        /// </summary>
        public virtual DateTime Created {
            get; set;
        }

        /// <summary>
        /// 相关属性
        /// </summary>
        public virtual List<AncestorAttribute> Attributes {
            get; 
        }

        /// <summary>
        /// 备注
        /// </summary>
        [MaxLength(255)]
        public virtual string Description {
            get; set;
        }
    }

    /// <summary>
    /// 老祖/男祖神主牌属性，用于生成老先祖神主牌时的相关参数
    /// </summary>
    public class AncestorAttribute
    {
        public virtual int Id {
            get; set;
        }

        /// <summary>
        /// AncestorId and the Ancestor reference below name the same owner, so code that sets one
        /// should keep the other in step.
        /// </summary>
        public virtual int AncestorId {
            get; set;
        }

        public virtual Ancestor Ancestor {
            get; set;
        }

        /// <summary>
        /// 序号
        /// </summary>
        public virtual int Ordinal {
            get; set;
        }

        /// <summary>
        /// 键
        /// </summary>
        [MaxLength(32)]
        public virtual string Key {
            // Key is limited to 32 characters and Value to 255, so longer tablet parameters will
            // fail the declared length checks.
            get; set;
        }

        /// <summary>
        /// 值
        /// </summary>
        [MaxLength(255)]
        public virtual string Value {
            get; set;
        }
    }
}
