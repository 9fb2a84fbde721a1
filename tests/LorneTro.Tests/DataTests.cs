/*
 * Exercises GenealogyDb, its sessions and the app settings store on real SQLite files in a folder
 * made for each test. Files are created or opened through GenealogyDb. Execute edits them with
 * plain SQL to fake newer, older or version-one layouts before the program opens them. AddFamily
 * gives a new file a wife and a son under its single ancestor, and several tests build on that.
 * Monitor stands in for the progress reporting that Upgrade and Migrate take. Data is mostly
 * written in one session and checked in a later session or after the file is opened again.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Utils;
using Xunit;

namespace LorneTro.Tests
{
    /// <summary>
    /// The genealogy file and app.db jobs, through the program's own data classes, on files made in
    /// a temporary folder.
    /// </summary>
    public class DataTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own uniquely named
        /// folder. Dispose removes the folder, and xUnit calls Dispose after the test.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lornetro-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            // The recursive delete removes every file the test left in the folder.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Tests that need another file, such as app.db or a missing file, pass their own name.
        /// </summary>
        private string NewFile(string name = "a.zpx")
        {
            return Path.Combine(dir, name);
        }

        private static void Execute(string file, string sql)
        {
            // A bare connection outside the program's data classes lets a test change a file
            // directly. SQLite creates the file when it does not exist, which is how the
            // version-one file and app.db begin.
            using (var cn = new SQLiteConnection("data source=" + file))
            {
                cn.Open();
                var cmd = cn.CreateCommand();
                cmd.CommandText = sql;
                // One call may carry several statements separated by semicolons, as the schema and
                // migration tests pass.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Never reports cancellation and hands itself out as every sub-task, so Upgrade and
        /// Migrate can run without any dialog.
        /// </summary>
        private class Monitor : IProgressMonitor
        {
            public bool IsCancelled => false;
            public double Progress { get; set; }
            public IProgressMonitor CreateSubTask(double workAmount = 0) => this;
            public string TaskName { get; set; }
            public bool ShowingDialog { get; set; }
            public void Dispose() { }
        }

        // The spouse and the child are saved as SpouseViewModel.Save and QuickInputUpdater do.
        private static (int Root, Member Son) AddFamily(ISession session)
        {
            // A fresh file holds exactly one ancestor, so Single both finds it and checks that
            // there is only one.
            var root = session.GetAncestorIndexes().Single();
            var wife = new Spouse { OwnerId = root.Id, PuMing = "王氏", Gender = Gender.Female, Ordinal = 1 };
            session.Add(wife);
            // The flush comes before wife.Id is read for the son's MotherId.
            session.Flush();
            var son = new Member { ParentId = root.Id, MotherId = wife.Id, PuMing = "长子", Gender = Gender.Male, Level = root.Level + 1, Ordinal = 1, History = "赞" };
            session.Add(son);
            // The son is flushed before returning, and callers read son.Id only after that. His
            // History text is what StatisticsCountWhatWasAdded counts under MaleHasHistory.
            session.Flush();
            return (root.Id, son);
        }

        [Fact]
        public void NewFileReopensWithItsAncestor()
        {
            var file = NewFile();
            // Disposed at once, so the file is closed before FromFile opens it again.
            GenealogyDb.Create(file, true).Dispose();

            using (var db = GenealogyDb.FromFile(file))
            using (var session = db.OpenSession())
            {
                Assert.True(db.Validate().IsValid);
                var ancestor = Assert.Single(session.GetAncestorIndexes());
                Assert.Equal("始祖", ancestor.PuMing);
                Assert.Equal(1, ancestor.Level);
                Assert.False(ancestor.HasChildren);
            }
        }

        [Fact]
        public void MemberWithSpouseAndChildReadsBackAsTree()
        {
            var file = NewFile();
            int sonId;
            using (var db = GenealogyDb.Create(file))
            using (var session = db.OpenSession())
            {
                // Only the Id is kept; every check below reads through a new GenealogyDb over the
                // same file.
                sonId = AddFamily(session).Son.Id;
            }

            using (var db = GenealogyDb.FromFile(file))
            using (var session = db.OpenSession())
            {
                var root = Assert.Single(session.GetAncestorIndexes());
                Assert.True(root.HasChildren);
                Assert.Equal("王氏", Assert.Single(root.Spouses).PuMing);
                var child = Assert.Single(session.GetChildrenIndexes(root.Id));
                Assert.Equal(sonId, child.Id);
                Assert.Equal(2, child.Level);
                // The son's Mother and Parent come back as objects naming the wife and the
                // ancestor.
                var son = session.GetMemberWithRelatedObjects(sonId);
                Assert.Equal("王氏", son.Mother.PuMing);
                Assert.Equal("始祖", son.Parent.PuMing);
                // ParentshipViewModel clears a mother this way.
                Assert.Equal(1, session.SetMothers(new Dictionary<int, int?> { { sonId, null } }));
            }
        }

        // Deleting a member with "删除并移动子女" first hands its children to its parent; with
        // "全部删除" the member goes with everything below it.
        [Fact]
        public void DeleteMovesChildrenUpOrTakesTheBranch()
        {
            using (var db = GenealogyDb.Create(NewFile()))
            {
                int rootId, grandsonId;
                using (var session = db.OpenSession())
                {
                    // The tree built is 始祖, then 长子 (wife 王氏), then 孙 (mother 李氏, the son's wife),
                    // then 曾孙, four levels deep.
                    var family = AddFamily(session);
                    rootId = family.Root;
                    var daughterInLaw = new Spouse { OwnerId = family.Son.Id, PuMing = "李氏" };
                    session.Add(daughterInLaw);
                    session.Flush();
                    var grandson = new Member { ParentId = family.Son.Id, MotherId = daughterInLaw.Id, PuMing = "孙", Level = 3, Ordinal = 1 };
                    session.Add(grandson);
                    session.Flush();
                    session.Add(new Member { ParentId = grandson.Id, PuMing = "曾孙", Level = 4, Ordinal = 1 });
                    session.Flush();
                    grandsonId = grandson.Id;

                    // True moves the son's children up to his parent, and the branch below them
                    // stays attached.
                    session.DeleteMember(family.Son.Id, true);
                }

                using (var session = db.OpenSession())
                {
                    // The grandson now sits directly under the root at level 2, and his child
                    // moves from level 4 to 3. His MotherId is null, and 李氏 has gone with the son,
                    // so 王氏 is the only spouse left.
                    var moved = session.GetMember(Assert.Single(session.GetChildrenIndexes(rootId)).Id);
                    Assert.Equal(grandsonId, moved.Id);
                    Assert.Equal(2, moved.Level);
                    Assert.Equal(3, Assert.Single(session.GetChildren(moved.Id)).Level);
                    Assert.Null(moved.MotherId);
                    Assert.Equal(new[] { "王氏" }, session.Query<Spouse>().Select(x => x.PuMing).ToArray());

                    // False removes the member together with everything below him, here the
                    // grandson and 曾孙.
                    session.DeleteMember(moved.Id, false);
                }

                using (var session = db.OpenSession())
                {
                    // Only the ancestor is left, and he no longer reports children.
                    Assert.Equal(new[] { "始祖" }, session.Query<Member>().Select(x => x.PuMing).ToArray());
                    Assert.False(session.GetAncestorIndexes().Single().HasChildren);
                }
            }
        }

        [Fact]
        public void NewerSchemaIsRefusedAndOlderUpgraded()
        {
            var file = NewFile();
            GenealogyDb.Create(file).Dispose();
            // Raising db_schema_version in ZP_PROPS to 4 makes the file look newer than this build
            // handles. Validate then sets none of its three flags and gives only the message.
            Execute(file, "update [ZP_PROPS] set [_INT]=4 where [_KEY]='db_schema_version'");
            using (var db = GenealogyDb.FromFile(file))
            {
                var result = db.Validate();
                Assert.False(result.IsValid || result.SchemaUpdateRequired || result.MigrationRequired);
                Assert.Equal("该家谱文件需要更高版本的软件才能打开", result.Message);
            }

            // Version 2 lacks the Village column that UpgradeSchemaToV2 adds.
            Execute(file, "update [ZP_PROPS] set [_INT]=2 where [_KEY]='db_schema_version'; alter table [Person] drop column [Village]");
            using (var db = GenealogyDb.FromFile(file))
            {
                // At version 2, Validate asks for a schema update rather than a migration, and
                // after Upgrade the file passes.
                Assert.True(db.Validate().SchemaUpdateRequired);
                db.Upgrade(new Monitor());
                Assert.True(db.Validate().IsValid);
                using (var session = db.OpenSession())
                {
                    // Writing and querying Village proves that the dropped column exists again.
                    session.GetMember(session.GetAncestorIndexes().Single().Id).Village = "东村";
                    session.Flush();
                    Assert.Equal(1, session.Query<Member>().Count(x => x.Village == "东村"));
                }
            }
        }

        [Fact]
        public void VersionOneFileMigratesWithItsMembers()
        {
            var file = NewFile();
            // This is the version-one layout the migration reads. Spouses are rows of Member too
            // (王氏 has FatherId -1), linked through MemberSpouses. FatherId 0 marks the ancestor,
            // and the son's Position 2 comes back as Level 2. DetailsInfo splits at @@ into
            // Description and Appendix, and the DateOfBirth prefix 1: gives Solar. The value
            // 0::0:0:0:0 migrates to no birth date.
            Execute(file, @"create table [Member]([MemberId] integer primary key, [FatherId] int, [MotherId] int, [Position] int, [Ordinal] int, [PuMing] varchar(20), [Gender] int, [DetailsInfo] text, [DateOfBirth] varchar(50));
create table [MemberSpouses]([MemberId] int, [SpouseId] int);
insert into [Member] values (1, 0, null, 1, 1, '始祖', 0, '简介@@后注', '1:1900-01-01');
insert into [Member] values (2, -1, null, null, 1, '王氏', 1, null, null);
insert into [MemberSpouses] values (1, 2);
insert into [Member] values (3, 1, 2, 2, 1, '长子', 0, null, '0::0:0:0:0');");

            using (var db = GenealogyDb.FromFile(file))
            {
                // Validate reports MigrationRequired for these tables. After Migrate the file is
                // valid and keeps its ids, so the ancestor is still 1.
                Assert.True(db.Validate().MigrationRequired);
                db.Migrate(new Monitor());
                Assert.True(db.Validate().IsValid);
                using (var session = db.OpenSession())
                {
                    var root = Assert.Single(session.GetAncestorIndexes());
                    Assert.Equal(1, root.Id);
                    Assert.Equal("王氏", Assert.Single(root.Spouses).PuMing);
                    var son = session.GetMemberWithRelatedObjects(Assert.Single(session.GetChildrenIndexes(1)).Id);
                    Assert.Equal(("长子", 2, "王氏", (string)null), (son.PuMing, son.Level, son.Mother.PuMing, son.BirthDate));
                    var ancestor = session.GetMember(1);
                    Assert.Equal(("简介", "后注", "1900-01-01", DateFormat.Solar), (ancestor.Description, ancestor.Appendix, ancestor.BirthDate, ancestor.BirthDateFmt.Value));
                }
            }
        }

        [Fact]
        public void StatisticsCountWhatWasAdded()
        {
            using (var db = GenealogyDb.Create(NewFile()))
            using (var session = db.OpenSession())
            {
                var family = AddFamily(session);
                session.Add(new Member { ParentId = family.Root, PuMing = "次子", Level = 2, Ordinal = 2, Status = 1, Pendant = 1 });
                // A one-byte avatar is enough for MaleHasAvatar to count the root.
                session.GetMember(family.Root).Avatar = new ByteArray { Value = new byte[] { 1 } };
                session.Flush();

                // Each result's Key is a StatOption, and its Value is a list of Key/Count pairs,
                // flattened here to text such as 1:1,2:1. The pairs line up with levels: the
                // root's avatar shows as 1:1 and 长子's history as 2:1.
                var stats = session.GetStatResults(31, 1, 10).ToDictionary(x => (StatOption)x.Key, x => string.Join(",", x.Value.Select(i => i.Key + ":" + i.Count)));
                Assert.Equal("1:1,2:1", stats[StatOption.MaleLiving]);
                Assert.Equal("2:1", stats[StatOption.MalePrivate]);
                Assert.Equal("2:1", stats[StatOption.MaleHasHistory]);
                Assert.Equal("2:1", stats[StatOption.MaleHasPendant]);
                Assert.Equal("1:1", stats[StatOption.MaleHasAvatar]);
            }
        }

        // Platform keeps app.db under CommonApplicationData, which a test cannot redirect, so the
        // settings are opened here as Platform.OpenSettings opens them, on tables made as
        // Platform.EnsureSettingsCreated makes them.
        [Fact]
        public void OptionsAndLayoutsRoundTripThroughAppDb()
        {
            var file = NewFile("app.db");
            Execute(file, "CREATE TABLE [Typographic]([Id] INTEGER PRIMARY KEY, [Name] VARCHAR(50) NOT NULL, [Category] VARCHAR(50), [Description] VARCHAR(255), [Created] DateTime NOT NULL, [Model] blob, [Tags] VARCHAR(255));" +
                "CREATE TABLE [ZP_PROPS]([_KEY] VARCHAR(64) PRIMARY KEY NOT NULL, [_BLOB] BLOB, [_INT] BIGINT, [_TEXT] TEXT, [_DATE] DATETIME);");
            // ApplicationSettings is not public, so reflection builds it, over a new connection to
            // the test file each time open is called.
            Func<IApplicationSettings> open = () => (IApplicationSettings)Activator.CreateInstance(
                typeof(ApplicationDbContext).Assembly.GetType("LorneTro.Data.ApplicationSettings"),
                new ApplicationDbContext(new SQLiteConnection("data source=" + file + ";Version=3;Compress=True"), true));

            using (var settings = open())
            {
                // Both writes go through one settings object; the second open shows that they
                // reached the file.
                settings.SetBytes("app_settings", Encoding.UTF8.GetBytes("{\"a\":1}"));
                settings.Typographics.Add(new Typographic { Name = "版式", Category = "预设版式", Created = DateTime.Now, Model = new byte[] { 7 } });
            }

            using (var settings = open())
            {
                Assert.Equal("{\"a\":1}", Encoding.UTF8.GetString(settings.GetBytes("app_settings")));
                // A key that was never written gives null rather than throwing.
                Assert.Null(settings.GetBytes("missing"));
                var layout = Assert.Single(settings.Typographics.Get());
                Assert.Equal("版式 7", layout.Name + " " + layout.Model.Single());
                Assert.Equal(new[] { "预设版式" }, settings.Typographics.GetCategories());
                settings.Typographics.Delete(layout);
                // Updating a deleted layout throws a plain Exception with this message; it does
                // not add the layout back.
                var error = Assert.Throws<Exception>(() => settings.Typographics.Update(layout));
                Assert.Equal("指定的版式不存在, 可能已经被移除", error.Message);
            }
        }

        // WorkspaceViewModel.FormatDescriptionDate writes the box into the file, and
        // ShellController.Open reads it back when the file is opened again.
        [Fact]
        public void FormatDescriptionDateIsKeptInTheFile()
        {
            var file = NewFile();
            GenealogyDb.Create(file).Dispose();
            // True is written first and then False, so the second pass replaces a value that is
            // already in the file.
            foreach (var value in new[] { true, false })
            {
                using (var db = GenealogyDb.FromFile(file))
                using (var session = db.OpenSession())
                {
                    // The flag is stored as the text True or False, which bool.TryParse reads
                    // back.
                    session.SetProperty("formatDescriptionDate", value.ToString());
                }
                using (var db = GenealogyDb.FromFile(file))
                using (var session = db.OpenSession())
                {
                    Assert.True(bool.TryParse(session.GetTextProperty("formatDescriptionDate"), out var read));
                    Assert.Equal(value, read);
                }
            }
        }

        [Fact]
        public void OpenRejectsWhatIsNoGenealogyFile()
        {
            var missing = NewFile("missing.zpx");
            // FromFile itself refuses a missing file, with this message.
            Assert.Equal("打开文件失败", Assert.Throws<Exception>(() => GenealogyDb.FromFile(missing)).Message);

            var empty = NewFile("empty.zpx");
            File.WriteAllBytes(empty, new byte[0]);
            // An empty file does open, and only Validate tells that it is not a genealogy file.
            using (var db = GenealogyDb.FromFile(empty))
            {
                var result = db.Validate();
                Assert.False(result.IsValid || result.SchemaUpdateRequired || result.MigrationRequired);
                Assert.Equal("不是有效的家谱文件", result.Message);
            }

            var file = NewFile();
            GenealogyDb.Create(file).Dispose();
            // Create refuses a path that already holds a file, and the file it refused still opens
            // with its one ancestor.
            Assert.ThrowsAny<Exception>(() => GenealogyDb.Create(file));
            using (var db = GenealogyDb.FromFile(file))
            using (var session = db.OpenSession())
            {
                Assert.Single(session.GetAncestorIndexes());
            }
        }
    }
}
