/*
 * A key-value settings row mapped to table ZP_PROPS. The string Key is the primary key, and each
 * kind of value (bytes, text, date or 64-bit integer) has its own column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace LorneTro.Models
{
    [Table("ZP_PROPS")]
    public class PropertyValue
    {
        [Key]
        [Column("_KEY")]
        public virtual string Key { get; set; }
        [Column("_BLOB")]
        public virtual byte [] Bytes { get; set; }
        [Column("_TEXT")]
        public virtual string Text { get; set; }
        [Column("_DATE")]
        public virtual DateTime? Date { get; set; }
        [Column("_INT")]
        public virtual long? IntValue { get; set; }
    }
}
