using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorneTro.Models
{
    /// <summary>
    /// Unlike the other models, no field here has a length limit.
    /// </summary>
    public class Typographic
    {
        /// <summary>
        /// primary key
        /// </summary>
        public virtual int Id {
            get; set;
        }

        /// <summary>
        /// name
        /// </summary>
        public virtual string Name {
            get; set;
        }

        /// <summary>
        /// category
        /// </summary>
        public virtual string Category {
            get; set;
        }

        /// <summary>
        /// description
        /// </summary>
        public virtual string Description {
            get; set;
        }

        /// <summary>
        /// creation datetime
        /// </summary>
        public virtual DateTime Created {
            get; set;
        }

        /// <summary>
        /// Typograph definition
        /// </summary>
        public virtual byte[] Model {
            // Holds the typeset definition as raw bytes. Nothing in this class reads or parses it.
            get; set;
        }
    }
}
