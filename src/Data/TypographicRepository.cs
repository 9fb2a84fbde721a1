/*
 * Stores and retrieves Typographic layouts through an ApplicationDbContext passed in by the
 * caller. Every writing method saves at once with SaveChanges; ImportFromResources seeds preset
 * layouts from embedded resources of this assembly and records VersionNumber under the
 * installed_typographics key in the same save. Reads list layouts newest first, list distinct
 * category names, or find one by Id, which Update uses to change a layout in place.
 */
namespace LorneTro.Data
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Collections.Generic;
    using System.IO;
    using Models;

    /// <summary>
    /// 表示版式的通用存储方法。
    /// </summary>
    internal class TypographicRepository : ITypographicRepository
    {
        /// <summary>
        /// Stored under installed_typographics when the presets are imported.
        /// </summary>
        public const string VersionNumber = "00000001";

        /// <summary>
        /// 初始化 <see cref="TypographicRepository"/> 类的新实例。
        /// </summary>
        /// <param name="context">版式数据库上下文</param>
        public TypographicRepository(ApplicationDbContext context)
        {
            Context = context;
        }

        private static byte[] StreamToByteArray(Stream input)
        {
            // Copies input from its current position to the end into memory; the caller still
            // disposes input.
            var ms = new MemoryStream();
            input.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// 从资源加载预设版式
        /// </summary>
        /// <param name="resourceNames"></param>
        public void ImportFromResources(string[] resourceNames)
        {
            var list = new List<Typographic>();
            // Every resource name is expected to start with this prefix, which is cut off to form
            // the display name.
            var RootNamespace = "LorneTro.Typographics.Resources.";
            int length = RootNamespace.Length;
            var categoryName = "预设版式";

            foreach (var name in resourceNames)
            {
                // A name that is not an embedded resource of this assembly gives a null stream.
                var stream = GetType().Assembly.GetManifestResourceStream(name);
                var displayName = name.Substring(length);
                // Also drops the last four characters, so
                // "LorneTro.Typographics.Resources.Classic.abc" becomes "Classic"; a name shorter
                // than prefix plus four makes Substring throw.
                displayName = displayName.Substring(0, displayName.Length - 4);

                var item = new Typographic
                {
                    Name = displayName,
                    Category = categoryName,
                    Created = DateTime.Now,
                    Description = categoryName,
                    Model = StreamToByteArray(stream),
                };

                list.Add(item);
                stream.Dispose();
            }

            Context.PropertyValues.Add(new PropertyValue
            {
                Key = "installed_typographics",
                Text = VersionNumber
            });

            Context.Typographics.AddRange(list.ToArray());
            // The version marker and all layouts are written by this single SaveChanges.
            Context.SaveChanges();
        }

        public IList<string> GetCategories()
        {
            var query = from x in Context.Typographics
                        where x.Category != null
                        select x.Category;

            // Null categories are left out; duplicates are removed and the rest sorted in the
            // database query.
            return query.Distinct().OrderBy(x => x).ToList();
        }

        public virtual ApplicationDbContext Context
        {
            get;
            private set;
        }

        public virtual Typographic Find(int id)
        {
            return Context.Typographics.Find(id);
        }

        public virtual void Add(Typographic item)
        {
            Context.Typographics.Add(item);
            Context.SaveChanges();
        }

        public virtual void Delete(Typographic item)
        {
            // Marking the entry Deleted attaches item if it is not tracked, so a detached object
            // carrying the right Id is enough.
            Context.Entry(item).State = EntityState.Deleted;
            Context.SaveChanges();
        }

        public virtual IList<Typographic> Get()
        {
            // Newest Created first.
            var query = from x in Context.Typographics
                        orderby x.Created descending
                        select x;

            return query.ToList();
        }

        public virtual void Update(Typographic item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Copies Name, Description, Category and Model onto the tracked entity while Id and
            // Created stay as stored; an Id with no row throws.
            var entity = this.Find(item.Id);
            if (entity != null)
            {
                entity.Name = item.Name;
                entity.Description = item.Description;
                entity.Category = item.Category;
                entity.Model = item.Model;
            }
            else
            {
                throw new Exception("指定的版式不存在, 可能已经被移除");
            }

            Context.SaveChanges();
        }
    }
}
