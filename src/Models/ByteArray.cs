using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorneTro.Models
{
    /// <summary>
    /// 用于持久化数据中的Blob（二进制大对象）对象
    /// 头像及图片数据都使用该表存储
    /// </summary>
    public class ByteArray
    {
        /// <summary>
        /// Primay Key
        /// </summary>
        public virtual int Id {
            // Value may be null. Avatars and photo contents both point at rows of this type.
            get; set;
        }

        /// <summary>
        /// Blob (Binary Large Object)
        /// </summary>
        public virtual byte[] Value {
            get; set;
        }
    }
}
