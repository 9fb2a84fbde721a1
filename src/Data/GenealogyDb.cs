/*
 * Wraps one open connection to a genealogy database file and hands out sessions over it. Instances
 * come from Create, UpgradeFrom or FromFile, each of which produces the connection and passes it
 * to the protected constructor; the instance then owns it and Dispose releases it. Every session
 * from OpenSession shares that connection without owning it, while Validate, Upgrade, Migrate and
 * Vacuum work on the connection directly. Import copies whole member trees into one session and
 * one transaction by recursing through CreateFrom, pointing each copied child at the copy of its
 * mother as it goes.
 */
namespace LorneTro.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;

    using LorneTro.Data.Internal;
    using LorneTro.Models;

    /// <summary>
    /// 表示宗谱数据库。
    /// </summary>
    public class GenealogyDb : IDisposable
    {
        /// <summary>
        /// Set only by the constructor; FileName returns it unchanged.
        /// </summary>
        private string fileName;

        /// <summary>
        /// 数据库连接。
        /// </summary>
        private readonly DbConnection connection;

        /// <summary>
        /// 初始化 <see cref="GenealogyDb"/> 类的新实例。
        /// </summary>
        /// <param name="fileName">数据库文件名</param>
        /// <param name="connection">数据库连接</param>
        protected GenealogyDb(string fileName, DbConnection connection)
        {
            this.connection = connection;
            this.fileName = fileName;
            // Name is the file name without folder or extension, so "family.db" gives "family".
            this.Name = Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>
        /// 获取数据库文件名。
        /// </summary>
        public virtual string FileName
        {
            get { return fileName; }
        }

        public virtual string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Recursively copies source, its spouses and every descendant into session as new
        /// entities, hangs the copy under parent with mother as its Mother, and returns the copy of
        /// source.
        /// </summary>
        private Member CreateFrom(ISession session, Member source, IProgressMonitor monitor, Member parent = null, Spouse mother = null)
        {
            monitor.TaskName = "复制 " + source.PuMing +" 信息";

            var dest = new Member
                {
                    Parent = parent,
                    Mother = mother,
                };

            source.CopyTo(dest);

            var editorSpouses = source.Spouses;
            var dstSpouses = new List<Spouse>();
            // Maps each source spouse Id to its new copy, so that a child's MotherId can be turned
            // into the copied spouse; a repeated spouse Id would make Add throw.
            var spousesMapping = new Dictionary<int, Spouse>();

            foreach (var spouse in editorSpouses)
            {
                var dstSpouse = new Spouse { Owner = dest };
                spouse.CopyTo(dstSpouse);
                dstSpouses.Add(dstSpouse);
                spousesMapping.Add(spouse.Id, dstSpouse);
            }

            dest.Spouses = dstSpouses;
            // The member and its spouses are added and flushed before any child is copied, so each
            // level is written before the level below it.
            session.Add(dest);
            session.Flush();

            var children = source.Children;
            Spouse mom = null;
            foreach (var child in children)
            {
                // Reset for each child: a child with no MotherId, or whose mother is not among
                // this source's spouses, gets a null Mother.
                mom = null;
                if (child.MotherId.HasValue)
                {
                    spousesMapping.TryGetValue(child.MotherId.Value, out mom);
                }

                // Recursion goes one call deeper per generation below the member passed to Import.
                CreateFrom(session, child, monitor, dest, mom);
            }

            return dest;
        }

        /// <summary>
        /// 导入指定的成员信息。
        /// </summary>
        /// <param name="members">成员列表</param>
        /// <param name="monitor">进度监视器</param>
        /// <param name="callback">导入完成后的回调方法</param>
        public virtual void Import(IEnumerable<Member> members, IProgressMonitor monitor, Action<ISession, IEnumerable<Member>> callback = null)
        {
            if (members == null)
            {
                throw new ArgumentNullException("members");
            }

            if (monitor == null)
            {
                throw new ArgumentNullException("monitor");
            }

            // Holds only the top-level copies, which are what the callback receives.
            var list = new List<Member>();

            monitor.TaskName = "开始导入数据";
            using (var session = this.OpenSession())
            {
                // All copies share one transaction; if a copy or the callback throws, Commit is
                // never reached.
                var trans = session.BeginTransaction();
                foreach (var member in members)
                {
                    var dest = this.CreateFrom(session, member, monitor: monitor);
                    list.Add(dest);
                }

                if (callback != null)
                {
                    // The callback runs in the same session before the commit, so its changes join
                    // the same transaction.
                    callback(session, list);
                }

                trans.Commit();
            }
        }

        public virtual void Vacuum()
        {
            // Runs SQLite's VACUUM on the shared connection, outside any session.
            var command = connection.CreateCommand();
            command.CommandText = "VACUUM";
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// 在指定的路径创建宗谱数据文件并初始化。
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="createDefaultAncestor">是否创建默认的始祖板块</param>
        /// <returns>表示宗谱数据库的 <see cref="GenealogyDb"/> 实例</returns>
        public static GenealogyDb Create(string fileName, bool createDefaultAncestor = true)
        {
            var helper = new GenealogyHelper();
            // The helper creates and initialises the file and returns the connection, which this
            // instance then owns.
            var connection = helper.Create(fileName, createDefaultAncestor);
            return new GenealogyDb(fileName, connection);
        }

        /// <summary>
        /// 升级旧的宗谱数据。
        /// </summary>
        /// <param name="fileName">目标数据库文件</param>
        /// <param name="srcFileName">源文件</param>
        /// <param name="progressMonitor">进度监视器</param>
        /// <returns>指向目标数据库文件的 <see cref="GenealogyDb"/> 实例</returns>
        public static GenealogyDb UpgradeFrom(string fileName, string srcFileName, IProgressMonitor progressMonitor)
        {
            var helper = new GenealogyHelper();
            // The source file is migrated into fileName; the returned instance points at the
            // target file, not the source.
            var connection = helper.MigrateTo(srcFileName, fileName, progressMonitor);
            return new GenealogyDb(fileName, connection);
        }

        /// <summary>
        /// 验证数据库是否有效的。
        /// </summary>
        /// <returns>验证的结果</returns>
        public virtual ValidationResult Validate()
        {
            return new GenealogyHelper().Validate(this.connection);
        }

        /// <summary>
        /// 升级数据库架构。
        /// </summary>
        /// <param name="progressMonitor">进度监视器</param>
        public virtual void Upgrade(IProgressMonitor progressMonitor)
        {
            var helper = new GenealogyHelper();
            // Same helper call as Migrate.
            helper.Migrate(this.connection, progressMonitor);
        }

        /// <summary>
        /// 升级宗谱数据库
        /// </summary>
        /// <param name="progressMonitor">进度监视器</param>
        public virtual void Migrate(IProgressMonitor progressMonitor)
        {
            var helper = new GenealogyHelper();
            helper.Migrate(this.connection, progressMonitor);
        }

        /// <summary>
        /// 打开数据库会话。
        /// </summary>
        /// <returns>表示数据库会话的 <see cref="ISession"/> 实例</returns>
        public virtual ISession OpenSession()
        {
            // false leaves the shared connection open when the session is disposed, so later
            // sessions can still use it and Dispose closes it.
            var context = new GenealogyDbContext(connection, false);
            return new DefaultSession(context);
        }

        /// <summary>
        /// Disposes the connection this instance owns; sessions opened from it use that same
        /// connection.
        /// </summary>
        public virtual void Dispose()
        {
            connection.Dispose();
        }

        /// <summary>
        /// Opens an existing file, clearing its read-only attribute first so the database can be
        /// written.
        /// </summary>
        public static GenealogyDb FromFile(string fileName)
        {
            DbConnection conn = null;
            try
            {
                var info = new FileInfo(fileName);
                if (info.IsReadOnly)
                {
                    info.IsReadOnly = false;
                }

                conn = Platform.CreateConnection();
                // The path goes into the connection string as given.
                conn.ConnectionString = "data source=" + fileName + ";Version=3;Compress=True";
                conn.Open();
                return new GenealogyDb(fileName, conn);
            }
            catch (Exception ex)
            {
                // On any failure the partly opened connection is disposed and the error is
                // rethrown wrapped, with the original as InnerException.
                if (conn != null)
                {
                    conn.Dispose();
                }

                throw new Exception("打开文件失败", ex);
            }
        }
    }
}
