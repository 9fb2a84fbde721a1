using System;
using System.Collections.Generic;
using System.Linq;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.Data
{
    /// <summary>
    /// 会话
    /// </summary>
    public interface ISession : IDisposable
    {
        /// <summary>
        /// Gets the stat results.
        /// </summary>
        /// <returns>The stat results.</returns>
        /// <param name="options">Options.</param>
        /// <param name="startLevel">Start level.</param>
        /// <param name="endLevel">End level.</param>
        IEnumerable<KeyValuePair<int, List<StatResultItem>>> GetStatResults(int options, int startLevel, int endLevel);

        /// <summary>
        /// 取得父子关系类型
        /// </summary>
        /// <returns>The relationships.</returns>
        IEnumerable<SettingsItem<int>> GetRelationships();

        /// <summary>
        /// 取得夫妻关系类型
        /// </summary>
        /// <returns>The spouseships.</returns>
        IEnumerable<SettingsItem<int>> GetSpouseships();

        /// <summary>
        /// 取得属性
        /// </summary>
        /// <returns>The properties.</returns>
        IEnumerable<SettingsItem<string>> GetProperties();

        /// <summary>
        /// 取得属性值
        /// </summary>
        /// <returns>The text property.</returns>
        /// <param name="key">Key.</param>
        string GetTextProperty(string key);

        /// <summary>
        /// 设置属性值
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        void SetProperty(string key, string value);

        /// <summary>
        /// Gets the photo content.
        /// </summary>
        /// <returns>The photo content.</returns>
        /// <param name="id">Identifier.</param>
        ByteArray GetPhotoContent(int id);

        /// <summary>
        /// Gets the photo.
        /// </summary>
        /// <returns>The photo.</returns>
        /// <param name="id">Identifier.</param>
        Photo GetPhoto(int id);

        /// <summary>
        /// 获取伴侣
        /// </summary>
        /// <returns>The spouse.</returns>
        /// <param name="id">Identifier.</param>
        Spouse FindSpouse(int id);

        /// <summary>
        /// 获取伴侣列表
        /// </summary>
        /// <returns>The spouses.</returns>
        /// <param name="id">Identifier.</param>
        IList<Spouse> GetSpouses(int id);

        /// <summary>
        /// Sets the mothers.
        /// </summary>
        /// <returns>The mothers.</returns>
        /// <param name="childToMothers">Children to mother.</param>
        int SetMothers(IDictionary<int, int?> childToMothers);

        /// <summary>
        /// 为指定的会员添加父亲
        /// </summary>
        /// <returns>The daddy.</returns>
        /// <param name="id">Identifier.</param>
        /// <param name="puMing">Pu ming.</param>
        Member AddFather(int id, string puMing);

        /// <summary>
        /// 获取会员
        /// </summary>
        /// <returns>The members.</returns>
        /// <param name="id">Identifier.</param>
        Member GetMember(int id);

        /// <summary>
        /// Gets all names without surname.
        /// </summary>
        /// <returns>The all names.</returns>
        IDictionary<int, string> GetNames(int[] ids);

        /// <summary>
        /// 获取成员列表
        /// </summary>
        /// <returns>The members.</returns>
        /// <param name="sql">Sql.</param>
        /// <param name="page">Page index.</param>
        List<Member> GetMembersFromSql(string sql, int pageSize, int page, out int count);

        /// <summary>
        /// 取得子孙列表
        /// </summary>
        /// <returns>The children.</returns>
        /// <param name="id">Identifier.</param>
        IList<Member> GetChildren(int? id);

        /// <summary>
        /// 取出父ID
        /// </summary>
        /// <returns>The parent identifier.</returns>
        /// <param name="id">Identifier.</param>
        int? GetParentId(int id);

        /// <summary>
        /// 取得孩子数
        /// </summary>
        /// <returns>The children count.</returns>
        /// <param name="parentId">Parent identifier.</param>
        int GetChildrenCount(int? parentId);

        /// <summary>
        /// 获取多条指定类型的数据
        /// </summary>
        /// <returns>The query.</returns>
        /// <param name="sql">Sql.</param>
        /// <param name="parameters">Parameters.</param>
        /// <typeparam name="TEntity">The 1st type parameter.</typeparam>
        IQueryable<TEntity> Query<TEntity>(string sql, params object[] parameters);

        /// <summary>
        /// Query all entities of the specified type.
        /// </summary>
        /// <typeparam name="TEntity">The 1st type parameter.</typeparam>
        IQueryable<TEntity> Query<TEntity>() where TEntity : class;

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <returns>The sql command.</returns>
        /// <param name="sql">Sql.</param>
        /// <param name="parameters">Parameters.</param>
        int ExecuteSqlCommand(string sql, params object[] parameters);

        /// <summary>
        /// 开启事务
        /// </summary>
        /// <returns>The transaction.</returns>
        Transactional BeginTransaction();

        /// <summary>
        /// Gets all roots
        /// </summary>
        /// <returns>The ancestors.</returns>
        IList<Member> GetAncestors();

        /// <summary>
        /// Gets the memeber summary by index
        /// </summary>
        /// <returns>The member.</returns>
        /// <param name="id">Identifier.</param>
        MemberIndex GetMemberIndex(int id);

        /// <summary>
        /// Gets the ancestor members.
        /// </summary>
        /// <returns>The ancestor members.</returns>
        IList<MemberIndex> GetAncestorIndexes();

        /// <summary>
        /// 取得节点列表
        /// </summary>
        /// <returns>The children node indexes.</returns>
        /// <param name="parentId">Parent identifier.</param>
        IList<MemberIndex> GetChildrenIndexes(int parentId);

        /// <summary>
        /// 取出指定会员及其相关对象
        /// </summary>
        /// <returns>The member with related objects.</returns>
        /// <param name="id">Identifier.</param>
        Member GetMemberWithRelatedObjects(int id);

        /// <summary>
        /// 获取最大序号+1
        /// </summary>
        /// <returns>The max ordinal.</returns>
        /// <param name="parentId">Parent identifier.</param>
        int? GetMaxOrdinal(int? parentId);

        /// <summary>
        /// Queues the entity in the session. Per Flush's own doc, Flush is what writes changes to
        /// the database.
        /// </summary>
        void Add<TEntity>(TEntity entity) where TEntity : class;

        /// <summary>
        /// Generic removal. For members, DeleteMember decides the children's fate through
        /// moveChildren.
        /// </summary>
        void Remove<TEntity>(TEntity entity) where TEntity : class;

        /// <summary>
        /// 删除成员; moveChildren 为 true 时子女移到其父亲名下
        /// </summary>
        void DeleteMember(int id, bool moveChildren);

        /// <summary>
        /// 刷新到数据库
        /// </summary>
        /// <returns>The changes.</returns>
        int Flush();
    }
}
