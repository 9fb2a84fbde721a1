/*
 * An Entity Framework context over its base model, used while copying old data so that Person keys
 * are stored as assigned instead of being generated.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using LorneTro.Models;

namespace LorneTro.Data.Internal
{
    internal class UpgradeDbContext : GenealogyDbContext
    {
        public UpgradeDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
            this.Database.Log = x=> { return; };
        }

        public UpgradeDbContext(DbConnection existingConnection, bool contextOwnsConnection) : base(existingConnection, contextOwnsConnection)
        {
            
        }

        /// <summary>
        /// With generation turned off, the old ids set during the copy are written unchanged, so
        /// references copied from old rows still match.
        /// </summary>
        protected override void  OnModelCreating(DbModelBuilder modelBuilder)
        {
 	        base.OnModelCreating(modelBuilder);
            // 主键不由数据库自动生成
            modelBuilder.Entity<Person>().Property(x => x.Id)
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
                
        }
    }
}
