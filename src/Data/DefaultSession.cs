/*
 * A GenealogyDbContext is wrapped as a session over a family tree of Member rows linked by
 * ParentId. Level holds the generation and Ordinal the order among siblings. Settings lists are
 * read as JSON text from PropertyValues, with built-in defaults from Consts as the fallback. Index
 * queries project members into MemberIndex objects for tree display. Edits such as AddFather and
 * DeleteMember re-link a member and shift the Level of its whole branch recursively. SetProperty,
 * SetMothers, AddFather and DeleteMember save at once, while Add and Remove only stage changes
 * until Flush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Newtonsoft.Json;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.Data
{
    internal class DefaultSession : ISession, IDisposable
    {
        public DefaultSession(GenealogyDbContext context)
        {
            // The session takes ownership of the context, and Dispose disposes it.
            this.context = context;
        }

        private readonly GenealogyDbContext context;

        // IDisposable相关的方法
        // IDisposable相关的方法 开始

        public void Dispose()
        {
            this.context.Dispose();
        }

        // IDisposable相关的方法 结束

        // 刷新数据
        public int Flush()
        {
            // SaveChanges returns the number of state entries written. A return of 0 means nothing
            // was pending.
            return this.context.SaveChanges();
        }

        // 关系系的通用方法
        // 关系系的通用方法 开始

        public IEnumerable<SettingsItem<int>> GetRelationships()
        {
            // 从数据库中取。
            var value = this.GetTextProperty("relationships");
            // A missing row or empty text falls back to the defaults. A stored empty JSON array is
            // not empty text, so it yields an empty list rather than the defaults.
            if (!string.IsNullOrEmpty(value))
            {
                return JsonConvert.DeserializeObject<List<SettingsItem<int>>>(value);
            }
            return Consts.GetDefaultRelationships();
        }

        public IEnumerable<SettingsItem<int>> GetSpouseships()
        {
            // This works like GetRelationships, but stored under the key spouseships.
            var value = this.GetTextProperty("spouseships");
            if (!string.IsNullOrEmpty(value))
            {
                return JsonConvert.DeserializeObject<List<SettingsItem<int>>>(value);
            }
            return Consts.GetDefaultSpouseships();
        }
        // 取出字典的属性
        public IEnumerable<SettingsItem<string>> GetProperties()
        {
            // The items are keyed by string rather than int, under the key properties.
            var value = this.GetTextProperty("properties");
            if (!string.IsNullOrEmpty(value))
            {
                return JsonConvert.DeserializeObject<List<SettingsItem<string>>>(value);
            }
            return Consts.GetDefaultProperties();
        }

        // 关系系的通用方法 结束

        // 字典系列。
        // 字典系列 开始

        public string GetTextProperty(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // SingleOrDefault gives null when no row has the key and throws if the key appears on
            // more than one row.
            return this.context.PropertyValues.Where(x => x.Key == key).Select(x => x.Text).SingleOrDefault();
        }

        public void SetProperty(string key, string value)
        {
            // This is an upsert by primary key. The SaveChanges below also commits anything staged
            // earlier through Add or Remove.
            var prop = this.context.PropertyValues.Find(key);
            if (prop == null)
            {
                prop = new PropertyValue { Key = key, Text = value };
                this.context.PropertyValues.Add(prop);
            }
            else
            {
                prop.Text = value;
            }
            this.context.SaveChanges();
        }

        // 字典系列 结束

        // 谱载人物索引，用于谱载界面的显示。
        // 谱载人物索引 开始

        public MemberIndex GetMemberIndex(int id)
        {
            // Only the projected columns are fetched. HasChildren is computed in the same database
            // query, so no child rows are loaded. The result is null if no member has the id.
            return this.context.Members
                .Where(x => x.Id == id)
                .Select(x => new MemberIndex
                    {
                        Id = x.Id,
                        ParentId = x.ParentId,
                        PuMing = x.PuMing,
                        Gender = x.Gender,
                        Level = x.Level,
                        Ordinal = x.Ordinal,
                        Spouses = x.Spouses,
                        HasChildren = x.Children.Any(),
                    })
                .SingleOrDefault();
        }

        public IList<MemberIndex> GetAncestorIndexes()
        {
            // Both a null ParentId and a ParentId of 0 count as having no parent here.
            // GetAncestors below matches only null.
            return this.context.Members
                .Where(x => x.ParentId == null || x.ParentId == 0)
                .OrderBy(x => x.Ordinal)
                .Select(x => new MemberIndex
                {
                    Id = x.Id,
                    ParentId = x.ParentId,
                    PuMing = x.PuMing,
                    Gender = x.Gender,
                    Level = x.Level,
                    Ordinal = x.Ordinal,
                    Spouses = x.Spouses,
                    HasChildren = x.Children.Any(),
                })
                .ToList();
        }

        public IList<MemberIndex> GetChildrenIndexes(int parentId)
        {
            // Children come back in Ordinal order, which is the sibling order used for display.
            return this.context.Members
                .Where(x => x.ParentId == parentId)
                .OrderBy(x => x.Ordinal)
                .Select(x => new MemberIndex
                {
                    Id = x.Id,
                    ParentId = x.ParentId,
                    PuMing = x.PuMing,
                    Gender = x.Gender,
                    Ordinal = x.Ordinal,
                    Spouses = x.Spouses,
                    Level = x.Level,
                    HasChildren = x.Children.Any(),
                })
                .ToList();
        }

        // 谱载人物索引 结束

        public void Add<TEntity>(TEntity entity)
    where TEntity : class
        {
            // This only stages the entity. Nothing is written until Flush or another method that
            // saves.
            this.context.Set<TEntity>().Add(entity);
        }

        public int? GetMaxOrdinal(int? parentId)
        {
            // The cast to int? makes Max return null instead of throwing when no sibling exists.
            // For example, siblings with ordinals 1, 2 and 5 give 5, and no siblings give null.
            return this.context.Members.Where(x => x.ParentId == parentId).Max(x => (int?)x.Ordinal);
        }

        // 二、关于成员类的通用方法 开始

        public Member GetMemberWithRelatedObjects(int id)
        {
            // The Includes load the parent with the parent's spouses, the mother, photos, avatar,
            // each child with its mother, and each spouse with its children. AsNoTracking means
            // edits to the returned graph are not saved by Flush.
            return this.context.Members
                .Include(x => x.Parent.Spouses)
                .Include(x => x.Mother)
                .Include(x => x.Photos)
                .Include(x => x.Avatar)
                .Include(x => x.Children.Select(i => i.Mother))
                .Include(x => x.Spouses.Select(i => i.Children))
                .AsNoTracking()
                .Where(x => x.Id == id)
                .SingleOrDefault();
        }

        // 二、关于成员类的通用方法 结束

        #region Transaction

        // 四、关于事务的通用方法 开始

        public Transactional BeginTransaction()
        {
            // If a transaction is already open on this context, it is wrapped rather than a new
            // one started. Commit, Rollback or Dispose on either wrapper then acts on the same
            // underlying transaction.
            if (context.Database.CurrentTransaction != null)
            {
                return new Transactional(context.Database.CurrentTransaction);
            }
            return new Transactional(context.Database.BeginTransaction());
        }

        // 四、关于事务的通用方法 结束

        #endregion Transaction

        public virtual IQueryable<TEntity> Query<TEntity>(string sql, params object[] parameters)
        {
            // Database.SqlQuery results are not tracked by the context. Any LINQ composed on the
            // returned queryable runs in memory after the SQL has executed.
            return this.context.Database.SqlQuery<TEntity>(sql, parameters).AsQueryable();
        }

        // 五、过程的相关方法 开始

        public virtual /*难点*/ List<Member> GetMembersFromSql(string sql, int pageSize, int page, out int count)
        {
            System.Data.Entity.Infrastructure.DbRawSqlQuery<Member> t = this.context.Database.SqlQuery<Member>(sql);
            // The raw query is enumerated twice. Count runs the SQL once, and Skip and Take run it
            // again and page in memory. For example, page 3 with pageSize 20 skips 40 rows and
            // returns rows 41 to 60.
            count = t.Count();
            int skip = (page - 1) * pageSize;
            var pageMembers = t.Skip(skip).Take(pageSize).ToList();
            // The names for the page's distinct parent ids come from one query, and rows with no
            // ParentId are left out.
            var fatherNames = this.GetNames(pageMembers.Where(x => x.ParentId.HasValue).Select(x => x.ParentId.Value).Distinct().ToArray());
            var memberAndFatherNames = pageMembers.Select(x =>
                new
                {
                    Member = x,
                    FatherName = x.ParentId.HasValue && fatherNames.ContainsKey(x.ParentId.Value) ? fatherNames[x.ParentId.Value] : x.FatherName,
                }).ToList();
            foreach (var item in memberAndFatherNames)
            {
                // These Member objects came from raw SQL and are untracked. Setting FatherName
                // only changes the returned objects and is not persisted.
                item.Member.FatherName = item.FatherName;
            }
            return memberAndFatherNames.Select(x => x.Member).ToList();
        }

        public IDictionary<int, string> GetNames(int[] ids)
        {
            var map = new Dictionary<int, string>();
            var members = this.context.Members;
            // Enumerable.Contains is named because C# 14 binds ids.Contains to a span overload
            // that EF cannot translate.
            // Ids with no matching member are left out of the map; a duplicate id in the input is
            // harmless, because each row is returned once.
            members.Where(x => Enumerable.Contains(ids, x.Id)).Select(x => new
            {
                Id = x.Id,
                PuMing = x.PuMing
            }).ToList().ForEach(x => map.Add(x.Id, x.PuMing));
            return map;
        }

        #region IQueryable

        public virtual IQueryable<TEntity> Query<TEntity>()
            where TEntity : class
        {
            // The set is tracked, and any query composed on it is translated and run in the
            // database.
            return this.context.Set<TEntity>().AsQueryable<TEntity>();
        }

        #endregion IQueryable

        // 询问某人的父系

        public int? GetParentId(int id)
        {
            // The result is null both when the member does not exist and when it has no parent.
            return this.context.Members.Where(x => x.Id == id).Select(x => x.ParentId).SingleOrDefault();
        }

        public Spouse FindSpouse(int id)
        {
            // Find returns a spouse already tracked by the context without querying, or null if
            // none has the id.
            return this.context.Spouses.Find(id);
        }

        public IList<Spouse> GetSpouses(int id)
        {
            // These are the spouses recorded for owner id, in their Ordinal order.
            return this.context.Spouses.Where(x => x.OwnerId == id).OrderBy(x => x.Ordinal).ToList();
        }

        public int SetMothers(IDictionary<int, int?> childToMothers)
        {
            if (childToMothers == null)
            {
                throw new ArgumentNullException("childToMothers");
            }
            var ids = childToMothers.Keys.ToArray();
            // Only members whose ids are keys in the map are loaded. Keys with no matching member
            // are ignored.
            var members = this.context.Members.Where(x => Enumerable.Contains(ids, x.Id)).ToArray();
            int? motherId = null;
            foreach (var member in members)
            {
                if (childToMothers.TryGetValue(member.Id, out motherId))
                {
                    // A null value in the map clears the child's mother.
                    member.MotherId = motherId;
                }
            }
            // The count returned is the number of entries SaveChanges wrote, which can include
            // changes staged elsewhere on the context.
            return this.context.SaveChanges();
        }

        public Member AddFather(int id, string puMing)
        {
            Member father = new Member();
            father.PuMing = puMing;
            father.Gender = Gender.Male;
            // The id must name an existing member. Find returns null otherwise, and the lines
            // below dereference it.
            Member child = this.context.Members.Find(id);
            // The new father takes over the child's place in the tree, and the child moves one
            // level down as his only, first-ordinal child; the child's descendants move down too.
            father.ParentId = child.ParentId;
            father.Ordinal = child.Ordinal;
            father.Level = child.Level;
            // For example, a child at Level 4 and Ordinal 2 under P gives a father at Level 4 and
            // Ordinal 2 under P. The child becomes Level 5 and Ordinal 1 under the father, and its
            // children become Level 6.
            MoveDown(child);
            child.Ordinal = 1;
            // The navigation property is set because the new father has no Id until he is
            // inserted. EF fills in the child's ParentId during SaveChanges.
            child.Parent = father;
            this.context.Members.Add(father);
            // The father's insert and all the level changes in the branch are written in one
            // SaveChanges call.
            this.context.SaveChanges();
            return father;
        }

        public Member GetMember(int id)
        {
            return this.context.Members.Find(id);
        }

        // 询问某人是否有子女
        // 就是询问某人作为Id时，是否该成员有ParentId出现。
        public int GetChildrenCount(int? id)
        {
            return this.context.Members.Where(x => x.ParentId == id).Count();
        }



        public void Remove<TEntity>(TEntity entity)
            where TEntity : class
        {
            // This only stages the removal. It takes effect on the next Flush or save.
            this.context.Set<TEntity>().Remove(entity);
        }




        /// <summary>
        /// With moveChildren the children take the member's place under its parent, and they and
        /// their descendants move a generation up; otherwise the whole branch is deleted with it.
        /// </summary>
        public void DeleteMember(int id, bool moveChildren)
        {
            // The member must exist, because its ParentId and the entity itself are used below.
            var member = GetMember(id);
            if (moveChildren)
            {
                // GetChildren queries the database, so the children processed are those already
                // saved under the member.
                foreach (var child in GetChildren(id))
                {
                    child.ParentId = member.ParentId;
                    MoveUp(child);
                }
                // The children are saved under their new parent before the delete takes the
                // member's branch.
                Flush();
            }
            Remove(member);
            Flush();
        }

        void MoveUp(Member member)
        {
            // The recursion runs one query per member to find children and assumes the tree has no
            // cycles. Each descendant's Level drops by exactly one.
            member.Level--;
            foreach (var child in GetChildren(member.Id))
            {
                MoveUp(child);
            }
        }

        void MoveDown(Member member)
        {
            // This mirrors MoveUp, raising Level by one for the member and every descendant.
            member.Level++;
            foreach (var child in GetChildren(member.Id))
            {
                MoveDown(child);
            }
        }

        public IList<Member> GetChildren(int? id)
        {
            // This returns tracked entities, so Level or ParentId changes made to them are saved
            // by the next Flush.
            return this.context.Members.Where(x => x.ParentId == id).OrderBy(x => x.Ordinal).ToList();
        }

        public ByteArray GetPhotoContent(int id)
        {
            // Only Content is selected, so the rest of the Photo row is not loaded. The result is
            // null when no photo has the id.
            return this.context.Photos.Where(x => x.Id == id).Select(x => x.Content).SingleOrDefault();
        }

        public Photo GetPhoto(int id)
        {
            return this.context.Photos.Find(id);
        }

        public int ExecuteSqlCommand(string sql, params object[] parameters)
        {
            // The SQL runs directly, bypassing change tracking, and the affected row count is
            // returned.
            return this.context.Database.ExecuteSqlCommand(sql, parameters);
        }

        public IList<Member> GetAncestors()
        {
            // Only a null ParentId counts as a root here, unlike GetAncestorIndexes.
            return this.context.Members.Where(x => x.ParentId == null).OrderBy(x => x.Ordinal).ToList();
        }

        #region stat

        public IEnumerable<KeyValuePair<int, List<StatResultItem>>> GetStatResults(int options, int startLevel, int endLevel)
        {
            // Each flag set in options runs one grouped query and adds one pair keyed by that
            // flag's value, and unset flags add nothing. For example, MaleLiving with
            // MaleHasAvatar yields two pairs, in the order of the checks below. Levels with no
            // matching rows are absent from an item list.
            List<KeyValuePair<int, List<StatResultItem>>> list = new List<KeyValuePair<int, List<StatResultItem>>>();
            string sql = null;
            // 男性在世统计
            if ((options & (int)StatOption.MaleLiving) != 0)
            {
                // The placeholders bind by position, startLevel then endLevel, and BETWEEN
                // includes both ends. The Key and Count aliases map onto the StatResultItem
                // properties.
                sql = @"select [Level] as Key,count(0) as Count from [Person]
where [IsMember]=1 and [Status]=0 and [Level] between ? and ?
group by [Level]";
                var items = this.context.Database.SqlQuery<StatResultItem>(sql, startLevel, endLevel).ToList();
                list.Add(new KeyValuePair<int, List<StatResultItem>>((int)StatOption.MaleLiving, items));
            }
            // 男性在世且名字中含有×时统计
            if ((options & (int)StatOption.MalePrivate) != 0)
            {
                // This is the same grouping as the living count, but for Status 1 instead of 0.
                sql = @"select [Level] as Key,count(0) as Count from [Person] where [IsMember]=1 and [Status]=1
and [Level] between ? and ?
group by [Level]";
                var items = this.context.Database.SqlQuery<StatResultItem>(sql, startLevel, endLevel).ToList();
                list.Add(new KeyValuePair<int, List<StatResultItem>>((int)StatOption.MalePrivate, items));
            }
            // 男性有传统计
            if ((options & (int)StatOption.MaleHasHistory) != 0)
            {
                // A member is counted when History holds any non-null value.
                sql = @"select [Level] as Key,count(0) as Count from [Person] where [IsMember]=1 and [History] is not null
and [Level] between ? and ?
group by [Level]";
                var items = this.context.Database.SqlQuery<StatResultItem>(sql, startLevel, endLevel).ToList();
                list.Add(new KeyValuePair<int, List<StatResultItem>>((int)StatOption.MaleHasHistory, items));
            }
            // 男性有头像统计
            if ((options & (int)StatOption.MaleHasPendant) != 0)
            {
                sql = @"select [Level] as Key,count(0) as Count from [Person] where [IsMember]=1 and [Pendant] is not null
and [Level] between ? and ?
group by [Level]";
                var items = this.context.Database.SqlQuery<StatResultItem>(sql, startLevel, endLevel).ToList();
                list.Add(new KeyValuePair<int, List<StatResultItem>>((int)StatOption.MaleHasPendant, items));
            }
            // 男性有像统计
            if ((options & (int)StatOption.MaleHasAvatar) != 0)
            {
                // A member is counted when it has an AvatarId.
                sql = @"select [Level] as Key,count(0) as Count from [Person] where [IsMember]=1 and [AvatarId] is not null
and[Level] between ? and ?
group by[Level]";
                var items = this.context.Database.SqlQuery<StatResultItem>(sql, startLevel, endLevel).ToList();
                list.Add(new KeyValuePair<int, List<StatResultItem>>((int)StatOption.MaleHasAvatar, items));
            }
            return list;
        }

        #endregion stat
    }
}
