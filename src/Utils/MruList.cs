/*
 * Keeps the recent-files list for genealogy documents by writing Windows shortcut files into the
 * user's Recent folder and reading them back. Add creates or overwrites a .lnk named after the
 * file. GetRecentItems resolves the *.zpx.lnk shortcuts through WScript.Shell and keeps targets
 * that still exist. It then appends .zpx files from the 我的宗谱 folder under Documents that were not
 * already listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IWshRuntimeLibrary;

namespace LorneTro.Utils
{
    /// <summary>
    /// MRU
    /// </summary>
    static class MruList
    {
        /// <summary>
        /// This path is set once in the static constructor; GetRecentItems scans it only if the
        /// folder exists.
        /// </summary>
        static readonly string MyFilesPath;

        static MruList()
        {
            MyFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "我的宗谱");
        }

        private static string GetTargetPath(string shortcutFilename)
        {
            // Uses late binding on the WScript.Shell ProgID. CreateShortCut on an existing .lnk
            // path loads that shortcut, so TargetPath returns its stored target.
            Type t = Type.GetTypeFromProgID("WScript.Shell");
            object shell = Activator.CreateInstance(t);
            var shortcut = t.InvokeMember("CreateShortCut", System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { shortcutFilename });
            return shortcut.GetType().InvokeMember("TargetPath", System.Reflection.BindingFlags.GetProperty, null, shortcut, null) as string;
        }

        /// <summary>
        /// 添加到最近使用
        /// </summary>
        /// <param name="fileName">文件名</param>
        public static void TryAdd(string fileName)
        {
            // Any failure, such as a COM error from the shell, is swallowed so that recording
            // history does not reach the caller.
            try
            {
                Add(fileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 添加到最近使用
        /// </summary>
        /// <param name="fileName">文件名</param>
        public static void Add(string fileName, string description=null)
        {
            string recentPath = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
            WshShell shell = new IWshRuntimeLibrary.WshShell();
            // The shortcut is named from the file name alone, so "a.zpx" becomes "a.zpx.lnk",
            // which matches what GetRecentItems searches for. Two files with the same name in
            // different folders share one shortcut, and the later call replaces the earlier
            // target.
            string filePath = Path.Combine(recentPath, Path.GetFileName(fileName) + ".lnk");

            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(filePath);
            shortcut.Description = description;
            shortcut.TargetPath = fileName;
            shortcut.Save();
        }

        public static IEnumerable<RecentItem> GetRecentItems()
        {
            try
            {
                // Shortcuts are ordered newest access first. The inner catch skips, one by one,
                // any shortcut whose target cannot be resolved or no longer exists.
                var files = (new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Recent)).GetFiles("*.zpx.lnk")).OrderByDescending(x => x.LastAccessTimeUtc).ToList();
                var results = new List<RecentItem>();
                var fileNames = new List<string>();
                files.ForEach(x =>
                {
                    try
                    {
                        var fileInfo = new FileInfo(GetTargetPath(x.FullName));
                        if (fileInfo.Exists)
                        {
                            results.Add(new RecentItem(fileInfo));
                            fileNames.Add(fileInfo.FullName);
                        }
                    }
                    catch { }
                });
                var t = new DirectoryInfo(MyFilesPath);
                if (t.Exists)
                {
                    foreach (var file in t.GetFiles("*.zpx").OrderByDescending(x => x.LastAccessTimeUtc).ToList())
                    {
                        // Paths already taken from shortcuts are skipped by exact string
                        // comparison, so a file reached both ways appears once, in its shortcut
                        // position.
                        if (file.Exists && !fileNames.Contains(file.FullName))
                        {
                            results.Add(new RecentItem(file));
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the full paths of Recent entries matching the pattern, using "*" when it is
        /// null, ordered newest access first.
        /// </summary>
        public static IEnumerable<string> Get(string searchPattern=null)
        {
            var files = (new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Recent))
              .GetFiles(searchPattern ?? "*")).OrderByDescending(x => x.LastAccessTimeUtc).ToList();

            return files.Select(x => x.FullName).ToArray();
        }
    }

    class RecentItem
    {
        readonly string name;
        readonly FileInfo file;

        public RecentItem(FileInfo file)
        {
            this.file = file;
            // The display name drops only the last extension, so "family.zpx" gives "family".
            this.name = System.IO.Path.GetFileNameWithoutExtension(file.Name);
        }

        public virtual string Path { get { return this.file.FullName; } }

        public virtual string Name { get { return this.name; } }

        public virtual DateTime Created { get { return this.file.CreationTime; } }

        public virtual DateTime LastAccessTime { get { return this.file.LastAccessTime; } }
    }

}
