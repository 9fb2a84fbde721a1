/*
 * Entity Framework context that maps persons, photos, byte arrays and property values onto a
 * SQLite genealogy file. Member and Spouse share the Person table and are told apart by the
 * IsMember column, and the model sets which deletes cascade. Building a context over an existing
 * connection also registers, once per process, a command interceptor that rewrites CHARINDEX tests
 * in generated SQL into LIKE tests before reader and scalar commands run.
 */
namespace LorneTro.Data
{
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure.Interception;
    using System.Text.RegularExpressions;

    using LorneTro.Models;

    /// <summary>
    /// 表示宗谱数据库的数据库上下文。
    /// </summary>
    public class GenealogyDbContext : DbContext
    {
        /// <summary>
        /// Guards interceptorAdded so two contexts built at the same time cannot both register.
        /// </summary>
        private static readonly object interceptorLock = new object();

        /// <summary>
        /// Static, so once set every later context skips registration for the life of the process.
        /// </summary>
        private static bool interceptorAdded;

        /// <summary>
        /// This constructor does not register the interceptor, so CHARINDEX rewriting only happens
        /// once a context over an existing connection has been built.
        /// </summary>
        public GenealogyDbContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        /// <summary>
        /// contextOwnsConnection decides whether disposing the context also disposes
        /// existingConnection.
        /// </summary>
        public GenealogyDbContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
            // DbInterception.Add is global, so the interceptor is registered only once.
            lock (interceptorLock)
            {
                if (!interceptorAdded)
                {
                    DbInterception.Add(new SqliteInterceptor());
                    interceptorAdded = true;
                }
            }
            // Replaces logging with a no-op, discarding the SQL text EF would write.
            this.Database.Log = x => { return; };
        }

        public virtual DbSet<ByteArray> ByteArrays { get; set; }

        public virtual DbSet<Person> Persons { get; set; }

        public virtual DbSet<Member> Members { get; set; }

        public virtual DbSet<Spouse> Spouses { get; set; }

        public virtual DbSet<Photo> Photos { get; set; }

        public virtual DbSet<PropertyValue> PropertyValues { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Table-per-hierarchy: Person rows with IsMember true load as Member, those with false
            // as Spouse.
            modelBuilder.Entity<Person>()
                .HasKey(x => x.Id)
                .ToTable("Person")
                .Map<Member>(x => x.Requires("IsMember").HasValue(true))
                .Map<Spouse>(x => x.Requires("IsMember").HasValue(false));

            // 自增的
            modelBuilder.Entity<Person>().Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Deleting a person removes its photos.
            modelBuilder.Entity<Person>()
                .HasMany(x => x.Photos)
                .WithOptional(x => x.Owner)
                .HasForeignKey(x => x.OwnerId)
                .WillCascadeOnDelete(true);
            // Avatar is an optional reference with no inverse collection and no cascade set here.
            modelBuilder.Entity<Person>()
                .HasOptional(x => x.Avatar)
                .WithMany()
                .HasForeignKey(x => x.AvatarId);

            // Deleting a member cascades to its children and, through them, to every descendant.
            modelBuilder.Entity<Member>()
                .HasMany(x => x.Children)
                .WithOptional(x => x.Parent)
                .HasForeignKey(x => x.ParentId)
                .WillCascadeOnDelete(true);
            // FatherName is not stored in the database.
            modelBuilder.Entity<Member>().Ignore(x => x.FatherName);
            modelBuilder.Entity<Member>()
                .HasMany(x => x.Spouses)
                .WithOptional(x => x.Owner)
                .HasForeignKey(x => x.OwnerId)
                .WillCascadeOnDelete(true);

            // Deleting a spouse does not cascade to the children that name her as Mother.
            modelBuilder.Entity<Spouse>()
                .HasMany(x => x.Children)
                .WithOptional(x => x.Mother)
                .HasForeignKey(x => x.MotherId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Photo>()
                .HasKey(x => x.Id)
                .ToTable("Photo");
            // Every photo needs its content row, and deleting that ByteArray removes the photo
            // too.
            modelBuilder.Entity<Photo>()
                .HasRequired(x => x.Content)
                .WithMany()
                .HasForeignKey(x => x.ContentId)
                .WillCascadeOnDelete(true);
            modelBuilder.Entity<Photo>().Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            modelBuilder.Entity<ByteArray>().HasKey(x => x.Id).ToTable("ByteArray");
            modelBuilder.Entity<ByteArray>().Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
        }

        /// <summary>
        /// Rewrites CHARINDEX comparisons into LIKE for reader and scalar commands; non-query
        /// commands pass through unchanged.
        /// </summary>
        class SqliteInterceptor : IDbCommandInterceptor
        {
            /// <summary>
            /// Captures the first and second argument of each ((CHARINDEX(a, b)) &gt; 0) test.
            /// </summary>
            static Regex replaceRegex = new Regex(@"\(\(CHARINDEX\((.*?), (.*?)\)\) > 0\)");

            void ReplaceCharIndexFunc(DbCommand command)
            {
                // Set inside the evaluator so CommandText is reassigned only when at least one
                // match was rewritten.
                var replaced = false;
                var sql = replaceRegex.Replace(command.CommandText, m =>
                {
                    if (!m.Success)
                    {
                        return m.Value;
                    }

                    replaced = true;
                    var p1 = m.Groups[1].Value;
                    var p2 = m.Groups[2].Value;

                    // If no parameter has that name, for example when the first argument is not a
                    // parameter, nothing gets the % wrapping and the LIKE uses the token as it
                    // stands.
                    foreach (DbParameter parameter in command.Parameters)
                    {
                        // Substring(1) drops the token's leading marker, so "@p0" is compared with
                        // the ParameterName "p0".
                        if (parameter.ParameterName == p1.Substring(1))
                        {
                            // Wrapping the value in % turns LIKE into a contains test; the first
                            // matching parameter is changed in place on the command.
                            parameter.Value = string.Format("%{0}%", parameter.Value);
                            break;
                        }
                    }

                    // Argument order flips: CHARINDEX(needle, haystack) becomes haystack LIKE
                    // needle.
                    return p2 + " LIKE " + p1;
                });

                if (replaced)
                {
                    command.CommandText = sql;
                }
            }

            public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
            {
                // do nothing
            }

            public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
            {
                // do nothing
            }

            /// <summary>
            /// Reader commands are rewritten before they execute, and scalar commands likewise
            /// below.
            /// </summary>
            public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
            {
                ReplaceCharIndexFunc(command);
            }

            public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
            {
                // do nothing
            }

            public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
            {
                ReplaceCharIndexFunc(command);
            }

            public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
            {
                // do nothing
            }
        }
    }
}
