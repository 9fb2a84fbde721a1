using System;
using System.IO;
using LorneTro.Data;
using Xunit;

namespace LorneTro.Tests
{
    /// <summary>
    /// The files the program opens beside itself at run time, as the build output holds them.
    /// </summary>
    public class RuntimeFilesTests
    {
        // The print layout screens open Data/preview.db when no family file is open; it must hold
        // a family for every layout to draw: the ancestor, his wife, two sons and a grandson.
        [Fact]
        public void PreviewDbHoldsAFamily()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Data", "preview.db");
            // Checked first, since SQLite would make an empty file in its place.
            Assert.True(File.Exists(file), file);
            using (var db = GenealogyDb.FromFile(file))
            using (var session = db.OpenSession())
            {
                Assert.True(db.Validate().IsValid);
                var ancestor = Assert.Single(session.GetAncestors());
                Assert.Equal(1, ancestor.Level);
                var wife = Assert.Single(session.GetSpouses(ancestor.Id));
                var sons = session.GetChildren(ancestor.Id);
                Assert.Equal(2, sons.Count);
                Assert.All(sons, x => Assert.Equal(wife.Id, x.MotherId));
                var grandson = Assert.Single(session.GetChildren(sons[0].Id));
                Assert.Equal(3, grandson.Level);
            }
        }
    }
}
