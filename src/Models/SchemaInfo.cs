/*
 * Describes the database schema a file was written with: its schema version, the app version it
 * requires and a timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorneTro.Models
{
    /// <summary>
    /// 保存数据库Schema信息
    /// </summary>
    public class SchemaInfo
    {
        /// <summary>
        /// The fixed identifier and the schema version for this build are static, so they belong to
        /// the type rather than to any stored row.
        /// </summary>
        public static readonly string UniqueId = "43A8C2D4-E033-4428-9047-74FF9995B880";
        public static readonly int SchemaVersion = 2000;

        [MaxLength(50)]
        public virtual string Id { 
            get; set;
        }

        /// <summary>
        /// Schema Version
        /// </summary>
        public virtual int Version {
            get; set;
        }

        /// <summary>
        /// 适应的APP版本
        /// </summary>
        [MaxLength(32)]
        public virtual string RequiredAppVersion {
            get; set;
        }

        /// <summary>
        /// 时间戳
        /// </summary>
        public virtual long Timestamp {
            get; set;
        }
    }
}
