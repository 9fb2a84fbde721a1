/*
 * An Entity Framework 6 context maps Typographic and PropertyValue entities over a connection the
 * caller supplies. ApplicationDb holds a protected context field and virtual Typographic members
 * that a subclass can override; FromFile returns a new instance.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using LorneTro.Models;

namespace LorneTro.Data
{
    public class ApplicationDb
    {
        protected ApplicationDbContext context;
        protected ApplicationDb()
        {

        }

        public static ApplicationDb FromFile(string fileName)
        {
            return new ApplicationDb();
        }

        public virtual IList<Typographic> GetTypographics()
        {
            return null;
        }

        public virtual void CreateTypographic(Typographic item)
        {
        }

        public virtual void UpdateTypographic(Typographic item)
        {
        }
    }
    public class ApplicationDbContext : DbContext
    {
        /// <summary>
        /// When contextOwnsConnection is true, disposing the context also disposes the passed
        /// connection. Otherwise the caller keeps the connection and must close it.
        /// </summary>
        public ApplicationDbContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
            // 此委托为了不记录sql语句中的参数，导致IndexOutOfRange错误，必须加上的代码。
            this.Database.Log += (text) => { };
        }

        public virtual DbSet<Typographic> Typographics { get; set; }

        public virtual DbSet<PropertyValue> PropertyValues { get; set; }

        // 映射的意思是，保证数据库表的名字与数据库上下文的名字一致。
        // 比如数据库的表名叫Typographic,那么数据上下文的字段名一定要有Typographic的假名叫Typographics

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The base call keeps EF's default conventions, and the explicit Typographic mapping
            // below is applied on top of them.
            base.OnModelCreating(modelBuilder);
            // The table name is fixed to Typographic, so EF does not use the pluralised name its
            // conventions would otherwise produce for the table.
            modelBuilder.Entity<Typographic>().HasKey(x => x.Id).ToTable("Typographic");
            // Id is an identity column, so the database assigns it on insert and EF writes it back
            // into the entity after SaveChanges.
            modelBuilder.Entity<Typographic>().Property(x => x.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
        }
    }
}
