/*
 * A Person tied to one Member through Owner and OwnerId, with its own list of child Members.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorneTro.Models
{
    public class Spouse : Person
    {
        public virtual Member Owner {
            get; set;
        }

        public virtual int? OwnerId {
            get; set;
        }

        public virtual System.Collections.Generic.List<Member> Children {
            get; set;
        }
    }
}
