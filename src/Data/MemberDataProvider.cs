/*
 * Reads and edits the member tree of one genealogy file through its own context and connection.
 * Roots have no ParentId and are listed by Ordinal; each child listing is fetched by parent Id and
 * flags whether each entry has children, so callers can load the tree level by level. New members
 * are saved at once, take their level and ordinal from the parent or the arguments, and come back
 * as MemberIndex entries.
 */
namespace LorneTro.Data
{
    using System;
    using System.Data.Entity;
    using System.Data.SQLite.EF6;
    using System.Linq;

    using LorneTro.Models;

    internal class MemberDataProvider : IMemberIndexProvider
    {
        private readonly GenealogyDbContext context;

        public MemberDataProvider(string fileName)
        {
            // A new connection from the SQLite EF6 factory, separate from any GenealogyDb
            // connection.
            var connection = new SQLiteProviderFactory().CreateConnection();
            connection.ConnectionString = "data source=" + fileName + ";Version=3;Compress=True";
            // true hands the connection to the context, so disposing the context also disposes the
            // connection.
            this.context = new GenealogyDbContext(connection, true);
        }

        public virtual Member Find(int id)
        {
            // Spouses are loaded with the member in the same query; returns null when no member
            // has that id.
            return this.context.Members.Include(x => x.Spouses).Where(x => x.Id == id).SingleOrDefault();
        }

        public virtual MemberIndex CreateMember(int parentId, string puMing)
        {
            // The (int?) cast makes Max yield null for a parent with no children instead of
            // failing on an empty set; a null parentInfo means no member has parentId.
            var parentInfo = context.Members.Where(x => x.Id == parentId).Select(x => new { x.Level, Ordinal = x.Children.Max(c => (int?)c.Ordinal) }).SingleOrDefault();
            if (parentInfo == null)
            {
                throw new Exception("记录不存在");
            }

            var result = new Member();
            result.PuMing = puMing;
            result.Gender = Gender.Male;
            // The child is one generation below the parent.
            result.Level = parentInfo.Level + 1;
            result.ParentId = parentId;
            // Appends after the last sibling: ordinals 1, 2 and 5 give 6, and no siblings gives 1.
            result.Ordinal = parentInfo.Ordinal.HasValue ? parentInfo.Ordinal.Value + 1 : 1;
            context.Members.Add(result);
            // SaveChanges fills result.Id from the identity column, and the returned index needs
            // it.
            context.SaveChanges();

            return new MemberIndex
                       {
                           Id = result.Id,
                           PuMing = result.PuMing,
                           Gender = result.Gender,
                           Level = result.Level,
                           HasChildren = false
                       };
        }

        /// <summary>
        /// Roots take level and ordinal from the caller, with no check against existing roots.
        /// </summary>
        public virtual MemberIndex CreateRoot(string puMing, int level, int ordinal)
        {
            var member = new Member();
            member.PuMing = puMing;
            member.Gender = Gender.Male;
            member.Level = level;
            member.ParentId = null;
            member.Ordinal = ordinal;
            context.Members.Add(member);
            context.SaveChanges();
            return new MemberIndex
                       {
                           Id = member.Id,
                           PuMing = member.PuMing,
                           Gender = member.Gender,
                           Level = member.Level,
                           HasChildren = false
                       };
        }

        public virtual System.Collections.Generic.IList<MemberIndex> GetMemberIndexes()
        {
            // HasChildren is worked out in the same SQL query through Any on Children.
            return context.Members
                .Where(x => x.ParentId == null)
                .OrderBy(x => x.Ordinal)
                .Select(x => new MemberIndex
                                 {
                                     Id = x.Id,
                                     PuMing = x.PuMing,
                                     Gender = x.Gender,
                                     Level = x.Level,
                                     HasChildren = x.Children.Any(),
                                 })
                .ToList();
        }

        public virtual System.Collections.Generic.IList<MemberIndex> GetMemberIndexes(int parentId)
        {
            return context.Members
                .Where(x => x.ParentId == parentId)
                .OrderBy(x => x.Ordinal)
                .Select(x => new MemberIndex
                {
                    Id = x.Id,
                    PuMing = x.PuMing,
                    Gender = x.Gender,
                    Level = x.Level,
                    HasChildren = x.Children.Any(),
                }).ToList();
        }

        /// <summary>
        /// Returns false when no member has that id; otherwise removes it, and the model's cascade
        /// rules extend the delete to its children, spouses and photos.
        /// </summary>
        public virtual bool Delete(int id)
        {
            var member = this.context.Members.Find(id);
            if (member != null)
            {
                this.context.Members.Remove(member);
                this.context.SaveChanges();
                return true;
            }

            return false;
        }
    }
}
