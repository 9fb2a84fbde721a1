/*
 * Static hub for application-wide services. At type load it fixes the data folder and the SQLite
 * database path. On first use it creates that database with its tables, then opens a settings
 * store over it. LoadOptions makes sure the database exists, imports embedded typographic
 * templates when a stored marker is missing or lower, and decodes the saved options JSON;
 * GetAppSettings and SetAppSettings read and write that same UTF-8 JSON under one key. Startup
 * installs a dispatcher-wide error dialog before handing control to the shell controller, and
 * Authenticate keeps the login result for the session.
 */
using System;
using System.IO;
using System.Data.Common;
using System.Data.SQLite.EF6;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;
using System.Printing;
using LorneTro.Data;
using LorneTro.Services;
using LorneTro.Controllers;
using LorneTro.ViewModels;
using LorneTro.Views;
using LorneTro.Api.Models;

namespace LorneTro
{
    public static class Platform
    {

        // internal SQLiteProviderFactory instance
        static readonly SQLiteProviderFactory providerFactory = new SQLiteProviderFactory();

        /// <summary>
        /// Folder named after ProductName under the machine-wide CommonApplicationData location;
        /// set once in the static constructor.
        /// </summary>
        static readonly string dataPath;
        /// <summary>
        /// Full path of app.db inside dataPath, the SQLite file that holds the settings.
        /// </summary>
        static readonly string appDataFile;

        static readonly string startupPath;

        // application connection string (build from product name and appData file path)

        static string ConnectionString
        {
            get
            {
                // The same string is also written out literally in OpenSettings(), so a change
                // here has to be made there too.
                return "data source=" + appDataFile + ";Version=3;Compress=True";
            }
        }

        public const string ProductName = "云码宗谱管理系统";
        public const string WebSiteTitle = "云码宗谱管理系统";
        public const string ProductVersion = "5.3.167.0";
        public const string Build = "v20241018-1402";

        public static double NodeFontSize = 16;

        /// <summary>
        /// Warning, Information and Error differ only in the icon; each shows a modal OK box over
        /// owner with ProductName as the caption.
        /// </summary>
        public static void Warning(Window owner, string message)
        {
            MessageBox.Show(owner, message, ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void Information(Window owner, string message)
        {
            MessageBox.Show(owner, message, ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void Error(Window owner, string message)
        {
            MessageBox.Show(owner, message, ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void LaunchUrl(string url)
        {
            // Setting UseShellExecute lets the shell open the URL with its registered handler
            // instead of trying to run the string as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }



        /// <summary>
        /// URI of a font file in the Windows Fonts folder, built once in the static constructor and
        /// appended by GetFontFamily as a fallback.
        /// </summary>
        static readonly string specialCharacterFontName;

        public static string SpecialCharacterFontName
        {
            get { return specialCharacterFontName; }
        }

        /// <summary>
        /// 确认应用程序的配置参数
        /// </summary>
        /// <returns></returns>

        static DbConnection EnsureSettingsCreated()
        {
            // Returns an open connection to app.db, creating the folder, the file and its two
            // tables when the file is missing; any failure is rethrown wrapped with the original
            // as inner exception.
            try
            {
                var conn = CreateConnection();
                var file = new FileInfo(appDataFile);
                if (!file.Exists)
                {
                    // ensure directory has been created
                    if (!Directory.Exists(dataPath)) Directory.CreateDirectory(dataPath);
                    
                    // create database
                    var connStr = ConnectionString + ";new=true";

                    // new=true lets the provider create the missing database file; it is added
                    // only on this first-run branch.
                    conn.ConnectionString = connStr;
                    conn.Open();
                    // Both CREATE TABLE statements run in one transaction, so a failure before
                    // Commit leaves neither table committed.
                    var trans = conn.BeginTransaction();
                    var cmd = conn.CreateCommand();
                    cmd.Transaction = trans;
                    cmd.CommandText = "CREATE TABLE [Typographic](\r\n" +
                                        "  [Id] INTEGER PRIMARY KEY, \r\n" +
                                        "  [Name] VARCHAR(50) NOT NULL, \r\n" +
                                        "  [Category] VARCHAR(50), \r\n" +
                                        "  [Description] VARCHAR(255), \r\n" +
                                        "  [Created] DateTime NOT NULL, \r\n" +
                                        "  [Model] blob, \r\n" +
                                        "  [Tags] VARCHAR(255))";
                    cmd.ExecuteNonQuery();

                    // ZP_PROPS is a typed key-value table: a key of up to 64 characters plus one
                    // column each for blob, integer, text and date values.
                    cmd.CommandText = @"
CREATE TABLE [ZP_PROPS](
  [_KEY] VARCHAR(64) PRIMARY KEY NOT NULL, 
  [_BLOB] BLOB, 
  [_INT] BIGINT, 
  [_TEXT] TEXT, 
  [_DATE] DATETIME);
";
                    cmd.ExecuteNonQuery();


                    trans.Commit();
                    // The connection is closed after setup and reopened below, so every branch
                    // ends at the shared Open call.
                    conn.Close();
                }
                else if (file.IsReadOnly)
                {
                    // A read-only database file is made writable before opening so SQLite can
                    // write to it.
                    file.IsReadOnly = false;

                    conn.ConnectionString = ConnectionString;
                }
                else
                {
                    conn.ConnectionString = ConnectionString;
                }

                conn.Open();

                return conn;
            }
            catch (Exception e)
            {
                throw new Exception("初始化应用程序出现异常", e);
            }
        }

        // create SQLite connection

        internal static DbConnection CreateConnection()
        {
            return providerFactory.CreateConnection();
        }

        static Platform()
        {
            // CommonApplicationData is shared by all users of the machine, so every account uses
            // the same app.db.
            dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductName);
            appDataFile = Path.Combine(dataPath, "app.db");

            // BaseDirectory is the folder the application was started from, exposed through
            // StartupPath.
            startupPath = AppDomain.CurrentDomain.BaseDirectory;



            var specialCharacterFontFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts");
            specialCharacterFontName = @"file:\\" + specialCharacterFontFilePath + @"\EUDC.TTE#EUDC";
        }

        public static System.Windows.Media.FontFamily GetFontFamily(System.Windows.Media.FontFamily fontFamily)
        {
            // WPF treats a comma-separated family list as a fallback chain, so glyphs missing from
            // the given family are looked up in the special-character font; a family with Source
            // "Arial" becomes "Arial," followed by the font URI.
            return new FontFamily(string.Join(",", new[] { fontFamily.Source, SpecialCharacterFontName }));
        }

        // open application settings with given connection

        static IApplicationSettings OpenSettings(DbConnection conn)
        {
            // Wraps the given connection in a new database context and settings object; disposing
            // the result is the caller's job, as the using blocks here do.
            return new ApplicationSettings(new ApplicationDbContext(conn, true));
        }

        /// <summary>
        /// Skips EnsureSettingsCreated, so it expects app.db and its tables to exist already, which
        /// in this code only a prior LoadOptions call guarantees.
        /// </summary>
        public static IApplicationSettings OpenSettings()
        {
            var conn = CreateConnection();
            conn.ConnectionString = "data source=" + appDataFile + ";Version=3;Compress=True";

            return OpenSettings(conn);
        }

        // handle exception

        static void HandleException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps WPF from shutting the application down after it.
            e.Handled = true;
            // Invoke runs the dialog synchronously on the dispatcher, so the handler returns only
            // after the user closes it.
            e.Dispatcher.Invoke(new Action(() =>
            {
                var dlg = new ReportErrorDialog();
                dlg.DataContext = new ReportErrorViewModel(dlg, e.Exception);
                dlg.ShowDialog();
            }));
        }

        /// <summary>
        /// Returns null when no options have been saved yet, so callers must handle that.
        /// </summary>
        internal static OptionsViewModel LoadOptions()
        {
            try
            {
                OptionsViewModel result = null;

                // EnsureSettingsCreated runs here, making this the call that creates the database
                // on first launch.
                using (var settings = OpenSettings(EnsureSettingsCreated()))
                {
                    var version = settings.GetString("installed_typographics");
                    // Import runs when the marker is absent or sorts before "00000001"; with
                    // equal-length digit strings that matches numeric order, so "00000000" imports
                    // and "00000002" does not.
                    if (version == null || String.Compare(version, "00000001") < 0)
                    {
                        var typographicDbRepository = settings.Typographics;
                        // Picks only embedded resources ending in .zpt under the
                        // LorneTro.Typographics.Resources. prefix, sorted by name so the import
                        // order is the same on every run.
                        var resources = Assembly.GetAssembly(typeof(Platform)).GetManifestResourceNames()
                            .Where(x => x.EndsWith(".zpt") && x.StartsWith("LorneTro.Typographics.Resources."))
                            .OrderBy(x => x).ToList();
                        if (resources.Count > 0)
                        {
                            typographicDbRepository.ImportFromResources(resources.ToArray());
                        }
                    }
                    // Same key that GetAppSettings and SetAppSettings use, holding UTF-8 encoded
                    // JSON.
                    var data = settings.GetBytes("app_settings");
                    if (data != null)
                    {
                        result = OptionsViewModel.FromJson(System.Text.Encoding.UTF8.GetString(data));
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                throw new Exception("加载系统设置出现异常", e);
            }
        }

        public static void Startup(string[] args)
        {
            // Attached before the shell starts, so exceptions on the UI dispatcher during shell
            // startup already reach the report dialog.
            Application.Current.DispatcherUnhandledException += HandleException;
            ShellController.Startup(args);
        }

        /// <summary>
        /// Set only by Authenticate; null until a login call returns.
        /// </summary>
        internal static LoginResult User { get; private set; }

        internal static void Authenticate(string username, string password)
        {
            // If Login throws, the exception propagates and User keeps its previous value.
            User = AppService.Instance.Login(new UserLoginRequest
            {
                Name = username,
                Password = password
            });
        }

        public static string GetAppSettings()
        {
            byte[] data = null; 

            using (var settings = OpenSettings())
            {
                data = settings.GetBytes("app_settings");
            }

            // Returns null when nothing has been stored under app_settings.
            if (data != null)
                return System.Text.Encoding.UTF8.GetString(data);

            return null;
        }

        public static void SetAppSettings(string json)
        {
            byte[] data = null;
            // A null json is passed on as null bytes rather than encoded.
            if (json != null)
                data = System.Text.Encoding.UTF8.GetBytes(json);

            using (var settings = OpenSettings())
            {
                settings.SetBytes("app_settings", data);
            }            
        }

        public static string StartupPath
        {
            get { return startupPath; }
        }

        public static void CallAsync(Action action, Action<Exception> then)
        {
        }

        public static string DataPath
        {
            get
            {
                return dataPath;
            }
        }
    }
}
