/*
 * Creates, checks, opens and upgrades the SQLite genealogy file. The helpers share one DbCommand
 * passed in by the caller and each overwrites its CommandText, so they run one after another on
 * the same command and transaction. A file counts as the current format when it has both ZP_PROPS
 * and Person tables, and as the old format when it has a Member table. ZP_PROPS stores the schema
 * version under the key db_schema_version, and that value is compared with currentSchemaVersion.
 * Validate only reports which case applies. Migrate and Open upgrade a file in place inside one
 * transaction, and MigrateTo copies an old file into a new one.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.Data.Internal
{
    // 创建和迁移自2.0以后的数据文件
    internal class GenealogyHelper
    {
        /// <summary>
        /// Factory behind both CreateConnection overloads; Create does not use it and gets its
        /// connection from Platform.CreateConnection instead.
        /// </summary>
        protected readonly System.Data.SQLite.EF6.SQLiteProviderFactory providerFactory = new System.Data.SQLite.EF6.SQLiteProviderFactory();

        /// <summary>
        /// Version stamped into ZP_PROPS for new or upgraded files. Validate and Open refuse files
        /// stamped higher, and Validate reports lower ones as needing an upgrade.
        /// </summary>
        public const int currentSchemaVersion = 3;

        /// <summary>
        /// Returns the connection unopened; the caller opens it and owns it.
        /// </summary>
        protected virtual DbConnection CreateConnection(string fileName)
        {
            var cn = providerFactory.CreateConnection();
            cn.ConnectionString = "data source=" + fileName;
            return cn;
        }

        // 升级数据库结构
        private void UpgradeSchemaToV2(DbCommand cmd)
        {
            // Each ALTER has its own try, so an existing Village column does not stop ChildSuffix
            // from being added, and a partly upgraded file can pass through this step again.
            try
            {
                cmd.CommandText = "alter table [Person] add [Village] varchar(100)";
                cmd.ExecuteNonQuery();
            }
            catch { /* 忽略错误，目标字段可能已经存在 */ }

            try
            {
                cmd.CommandText = "alter table [Person] add [ChildSuffix] varchar(255)";
                cmd.ExecuteNonQuery();
            }
            catch { /* 忽略错误，目标字段可能已经存在 */ }

            // Stamps currentSchemaVersion (3), not 2, so the file counts as current afterwards. If
            // the file has no db_schema_version row, the update matches nothing and no stamp is
            // written.
            cmd.CommandText = string.Format("update [ZP_PROPS] set [_INT]={0} where [_KEY]='db_schema_version'", currentSchemaVersion);
            cmd.ExecuteNonQuery();

        }

        /// <summary>
        /// Has no data source; Open and MigrateTo set the full ConnectionString themselves, adding
        /// Version and Compress options.
        /// </summary>
        protected virtual DbConnection CreateConnection()
        {
            return providerFactory.CreateConnection();
        }

        /// <summary>
        /// With no name given, the embedded init script is read. If the resource does not exist,
        /// GetManifestResourceStream returns null and the StreamReader constructor throws
        /// ArgumentNullException.
        /// </summary>
        protected virtual StreamReader GetSql(string sqlResourceName = null)
        {
            if (sqlResourceName == null)
            {
                sqlResourceName = "LorneTro.Data.Internal.db_init.sql";
            }
            var asm = this.GetType().Assembly;
            var reader = new StreamReader(asm.GetManifestResourceStream(sqlResourceName));
            return reader;
        }

        /// <summary>
        /// Counts sqlite_master rows of type table with the given name. The '?' placeholder is
        /// filled from the single parameter added below.
        /// </summary>
        protected virtual bool IsTableExists(string tableName, DbCommand cmd)
        {
            string sql = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=?";
            cmd.CommandText = sql;
            var p = cmd.CreateParameter();
            p.ParameterName = "name";
            p.Value = tableName;
            cmd.Parameters.Add(p);
            int count = Convert.ToInt32(cmd.ExecuteScalar());
            // The next helper reuses this same command, so it must start with no parameters left
            // over.
            cmd.Parameters.Clear();
            return count > 0;
        }
        /// <summary>
        /// Writes two ZP_PROPS rows: the version as an integer, and the local creation time as a
        /// date bound through a parameter. Parameters are cleared afterwards so the shared command
        /// can be reused.
        /// </summary>
        protected virtual void InsertSchemaInfo(DbCommand cmd)
        {
            string sql = string.Format("insert into [ZP_PROPS] ([_KEY], [_INT]) VALUES ('db_schema_version', {0})", currentSchemaVersion);
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();

            sql = "insert into [ZP_PROPS] ([_KEY], [_DATE]) VALUES ('db_schema_created', ?)";
            cmd.CommandText = sql;
            var p = cmd.CreateParameter();
            p.ParameterName = "created";
            p.Value = DateTime.Now;
            cmd.Parameters.Add(p);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
        }

        /// <summary>
        /// Builds a fresh file: new=true asks for a new database. The script, the schema stamp and
        /// the optional root Person all run in one transaction, so a failure leaves no half-built
        /// schema. The open connection is returned and the caller owns it.
        /// </summary>
        public virtual DbConnection Create(string fileName, bool createDefaultAncestor = true)
        {
            DbConnection cn = null;
            try
            {
                cn = Platform.CreateConnection();
                cn.ConnectionString = "data source=" + fileName + ";new=true";
                cn.Open();

                using (var transaction = cn.BeginTransaction())
                {
                    var cmd = cn.CreateCommand();
                    cmd.Transaction = transaction;
                    CreateDatabaseObjects(cmd);

                    if (createDefaultAncestor)
                    {
                        // The root Person gets Level 1 and Ordinal 1; its other columns keep their
                        // defaults.
                        cmd.CommandText = @"insert into [Person] ([PuMing],[Level],[Ordinal]) values ('始祖',1,1)";
                        cmd.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
                return cn;
            }
            catch (Exception ex)
            {
                // On any failure the connection is disposed before rethrowing, so the caller never
                // receives a half-created connection.
                if (cn != null) cn.Dispose();

                throw ex;
            }
        }

        /// <summary>
        /// Runs the script one statement at a time. Non-empty lines are gathered until a line ends
        /// with ';', then the gathered text runs as one command. For example, the lines 'create
        /// table T (' and 'a int);' run together. A trailing space after ';' keeps the statement
        /// open, and text after the last such line is never run. The method ends by stamping the
        /// schema version.
        /// </summary>
        protected virtual void CreateDatabaseObjects(DbCommand cmd, string sqlResourceName = null)
        {
            var reader = GetSql(sqlResourceName);
            var sb = new StringBuilder();
            while (!reader.EndOfStream)
            {
                var line = reader.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {

                    sb.AppendLine(line);
                    if (line.EndsWith(";"))
                    {
                        cmd.CommandText = sb.ToString();
                        cmd.ExecuteNonQuery();
                        sb.Clear();
                    }
                }
            }
            InsertSchemaInfo(cmd);
        }

        /// <summary>
        /// Both tables are required. A file with only one of them is treated as old format only if
        /// it also has a Member table.
        /// </summary>
        protected virtual bool IsDatabaseV20(DbCommand cmd)
        {
            return IsTableExists("ZP_PROPS", cmd) && IsTableExists("Person", cmd);
        }

        protected virtual bool IsDatabaseV10(DbCommand cmd)
        {
            return IsTableExists("Member", cmd);
        }

        /// <summary>
        /// Returns true when the stored version is above currentSchemaVersion. version is 0 when
        /// the row is missing. Example: a stored 4 gives true and 4; a stored 2 gives false and 2,
        /// which Validate then compares to flag an upgrade.
        /// </summary>
        protected virtual bool CheckIfNewerAppRequired(DbCommand cmd, out int version)
        {
            version = 0;

            string sql = "select [_INT] from [ZP_PROPS] where [_KEY]='db_schema_version'";
            cmd.CommandText = sql;
            object result = cmd.ExecuteScalar();
            if (result != null)
            {
                version = Convert.ToInt32(result);
                return currentSchemaVersion < version;
            }

            return false;
        }

        /// <summary>
        /// A missing ZP_PROPS table or a missing version row counts as needing an upgrade;
        /// otherwise only a stored value below currentSchemaVersion does.
        /// </summary>
        protected virtual bool CheckIfSchemaNeedUpgrade(DbCommand cmd)
        {
            if (!IsTableExists("ZP_PROPS", cmd))
                return true;

            string sql = "select [_INT] from [ZP_PROPS] where [_KEY]='db_schema_version'";
            cmd.CommandText = sql;
            object result = cmd.ExecuteScalar();
            return result == null || Convert.ToInt32(result) < currentSchemaVersion;

        }

        /// <summary>
        /// version starts at currentSchemaVersion and changes only when the version row drives an
        /// upgrade. A missing row gives 0, because Convert.ToInt32(null) returns 0. A missing table
        /// returns true with version left at 3. Example: a stored 1 gives true and 1; a stored 3
        /// gives false and 3.
        /// </summary>
        protected virtual bool CheckIfSchemaNeedUpgrade(DbCommand cmd, out int version)
        {
            version = currentSchemaVersion;

            if (!IsTableExists("ZP_PROPS", cmd))
                return true;

            string sql = "select [_INT] from [ZP_PROPS] where [_KEY]='db_schema_version'";
            cmd.CommandText = sql;
            object result = cmd.ExecuteScalar();
            if (result == null || Convert.ToInt32(result) < currentSchemaVersion)
            {
                version = Convert.ToInt32(result);
                return true;
            }
            return false;
        }

        /// <summary>
        /// cmd reads the old Member rows and context writes the new ones. They may sit on different
        /// connections, as in MigrateTo.
        /// </summary>
        private void UpgradeFromV10(DbCommand cmd, GenealogyDbContext context, IProgressMonitor progressMonitor)
        {
            var task = new UpgradeFromV10Task(cmd, progressMonitor);
            task.Execute(context);
        }

        /// <summary>
        /// Upgrades an already open connection in place under one transaction. If any step throws
        /// before Commit, disposing the uncommitted transaction rolls it back.
        /// </summary>
        public virtual void Migrate(DbConnection conn, IProgressMonitor progressMonitor)
        {
            using (var transaction = conn.BeginTransaction())
            {
                var cmd = conn.CreateCommand();

                if (IsDatabaseV20(cmd))
                {
                    int version = 0;
                    if (CheckIfSchemaNeedUpgrade(cmd, out version))
                    {
                        // Example: a stored 2, or a missing row (0), runs UpgradeSchemaToV2, which
                        // adds the columns and stamps 3. A missing ZP_PROPS table cannot reach
                        // here, because IsDatabaseV20 already required it.
                        if (version <= 2)
                            UpgradeSchemaToV2(cmd);
                    }
                }
                else if (IsDatabaseV10(cmd))
                {
                    progressMonitor.TaskName = "创建表结构";

                    // The old Member table stays in the file; the new tables are created beside it
                    // and filled from it.
                    CreateDatabaseObjects(cmd);

                    progressMonitor.TaskName = "移植旧版数据";

                    // false leaves conn owned by the caller. UseTransaction makes SaveChanges run
                    // inside the transaction that is committed below.
                    var context = new UpgradeDbContext(conn, false);
                    context.Database.UseTransaction(transaction);
                    {
                        UpgradeFromV10(cmd, context, progressMonitor);
                    }
                }

                // A file matching neither format is committed unchanged.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies an old-format source file into a new destination file. The source is only read,
        /// through cmd. The destination gets the new schema and the copied rows in one transaction.
        /// The source closes when its using block ends, while dest stays open and is returned to
        /// the caller, who must dispose it.
        /// </summary>
        public virtual DbConnection MigrateTo(string srcFileName, string destFileName, IProgressMonitor progressMonitor)
        {
            using (var src = CreateConnection())
            {
                src.ConnectionString = "data source=" + srcFileName + ";Version=3;Compress=True";
                src.Open();
                var cmd = src.CreateCommand();

                var dest = CreateConnection();
                dest.ConnectionString = "data source=" + destFileName + ";new=true";
                dest.Open();
                // The context does not own dest, so disposing it here leaves dest open for the
                // return.
                using (var context = new UpgradeDbContext(dest, false))
                {
                    using (var target = dest.BeginTransaction())
                    {
                        using (var cmd2 = dest.CreateCommand())
                        {
                            cmd2.Transaction = target;

                            CreateDatabaseObjects(cmd2);

                            // The transaction is attached after the schema script, so SaveChanges
                            // joins the same uncommitted transaction that created the tables.
                            context.Database.UseTransaction(target);

                            progressMonitor.TaskName = "移植旧版数据";
                            UpgradeFromV10(cmd, context, progressMonitor);
                        }
                        target.Commit();
                    }
                }
                cmd.Dispose();

                return dest;
            }
        }

        /// <summary>
        /// Classifies a file without changing it. Example: a stored 5 returns the message for newer
        /// software. A stored 2, or no row (0), sets SchemaUpdateRequired. A stored 3 sets IsValid.
        /// A file with a Member table but not both current tables sets MigrationRequired. Anything
        /// else returns invalid.
        /// </summary>
        public virtual ValidationResult Validate(DbConnection conn)
        {
            var result = new ValidationResult();
            int version = 0;
            result.Message = "不是有效的宗谱文件";
            var cmd = conn.CreateCommand();

            if (IsDatabaseV20(cmd))
            {
                if (CheckIfNewerAppRequired(cmd, out version))
                {
                    result.Message = "该家谱文件需要更高版本的软件才能打开";
                    return result;
                }
                else if (version < currentSchemaVersion)
                {
                    result.SchemaUpdateRequired = true;
                    result.Message = "需要升级文件";
                    return result;
                }

                result.IsValid = true;
                return result;
            }
            else if (IsDatabaseV10(cmd))
            {
                result.MigrationRequired = true;
                result.Message = "需要升级文件";
                return result;
            }

            result.Message = "不是有效的家谱文件";
            return result;
        }

        /// <summary>
        /// Opens a file for use, upgrading an old-format file in place first. The connection is
        /// open only for these checks; it is then closed and given to a GenealogyDbContext that
        /// owns it, which opens and closes it as it needs.
        /// </summary>
        public virtual GenealogyDbContext Open(string fileName, IProgressMonitor progressMonitor = null)
        {
            var cn = CreateConnection();
            cn.ConnectionString = "data source=" + fileName + ";Version=3;Compress=True";
            cn.Open();
            using (var cmd = cn.CreateCommand())
            {
                cmd.Connection = cn;

                if (progressMonitor != null) progressMonitor.TaskName = "检查是否为旧版数据格式";

                if (IsDatabaseV10(cmd))
                {
                    // The whole migration shares this one transaction, which is committed only
                    // after every member is copied.
                    var transaction = cn.BeginTransaction();
                    cmd.Transaction = transaction;

                    if (progressMonitor != null) progressMonitor.TaskName = "开始更新数据";

                    CreateDatabaseObjects(cmd);

                    using (var context = new UpgradeDbContext(cn, false))
                    {
                        context.Database.UseTransaction(transaction);
                        if (progressMonitor != null) progressMonitor.TaskName = "迁移数据";
                        {
                            UpgradeFromV10(cmd, context, progressMonitor);


                            transaction.Commit();
                        }
                    }
                }
                else
                {
                    int version = 0;
                    // A file stamped with a newer version is refused with that version in the
                    // message, for example [4].
                    if (CheckIfNewerAppRequired(cmd, out version))
                    {
                        throw new Exception(string.Format("该家谱文件需要更高版本的软件才能打开[{0}]", version));
                    }
                    else
                    {
                        CheckIfSchemaNeedUpgrade(cmd);
                    }
                }
            }
            // The context is created with contextOwnsConnection true, so it receives an idle
            // connection and disposes it later.
            cn.Close();
            return new GenealogyDbContext(cn, true);
        }
    }
}
