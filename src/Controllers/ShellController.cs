/*
 * Creates and runs the main application window, owns the genealogy file that is currently open,
 * and routes menu actions to pages in the window's frame and to dialogs. Startup asks for a login,
 * builds the controller and, once the window has loaded, shows the start page and checks for an
 * update in the background. Opening a file goes through BeginAction: a worker task reads, checks
 * and upgrades the file and gathers root members and settings, then a marshalled action closes the
 * previous file and fills the tree and workspace. Running tasks are tracked in a shared
 * progress-monitor collection that drives IsBusy, and Invoke moves work onto the window's
 * dispatcher thread so property changes and dialogs happen on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using LorneTro.ViewModels;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Views;
using LorneTro.Utils;
using LorneTro.Controls;
using LorneTro.Services;

namespace LorneTro.Controllers
{
    /// <summary>
    /// Serves as the main window's DataContext, which the constructor sets, and raises
    /// PropertyChanged for Title, Status and IsBusy through OnPropertyChanged.
    /// </summary>
    public class ShellController : IShellController, INotifyPropertyChanged
    {
        #region 字段
        private const string WebSiteUrl = "http://www.familyrecords.example";
        /// <summary>
        /// Assigned from the window after construction, in Startup or Start(options); Error and
        /// Information call Show on it, so they depend on that assignment having happened.
        /// </summary>
        Notifications.Wpf.INotificationManager notificationManager;

        /// <summary>
        /// The one page that Home navigates to; it is reused on every visit, and the tree and
        /// workspace view models are wired to its panes in the constructor.
        /// </summary>
        readonly ShellView shellView;

        readonly MainWindow window;

        readonly ShellViewModel shell;
        readonly FamilyTreeViewModel tree;
        readonly WorkspaceViewModel workspace;
        readonly PhotosViewModel photos;

        bool isBusy;
        string title;
        string status;

        GenealogyDb genealogyDb;
        /// <summary>
        /// The navigation service of the main window's frame; Home, Start and Typographics replace
        /// the frame content through it.
        /// </summary>
        readonly NavigationService navigation;

        /// <summary>
        /// Set by the constructor, so every new controller replaces it and Instance returns the
        /// last one constructed.
        /// </summary>
        static ShellController _instance;

        /// <summary>
        /// Holds one entry per running BeginAction task; entries are added inside Invoke, and after
        /// each add or remove IsBusy is recomputed as Count &gt; 0.
        /// </summary>
        ObservableCollection<IProgressMonitor> progressMonitors = new ObservableCollection<IProgressMonitor>();
        readonly AsyncWaitingDialog asyncWaitingDialog = new AsyncWaitingDialog();

        /// <summary>
        /// Not null while the modeless search dialog is open, so Search brings that dialog forward
        /// instead of opening a second one; SearchDiaogClosed clears it.
        /// </summary>
        SearchDialog searchDialog;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region 属性
        public static ShellController Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The setter returns early on an equal value, so PropertyChanged fires only on a real
        /// change.
        /// </summary>
        public virtual bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;

                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public virtual string Status
        {
            get { return status; }
            set
            {
                if (status == value)
                    return;

                status = value;
                OnPropertyChanged("Status");
            }
        }

        public virtual IEnumerable<IProgressMonitor> ProgressMonitors
        {
            get { return progressMonitors; }
        }

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null delegate. The event is raised through Invoke, so
        /// listeners get it on the window's thread even when a setter runs on a worker.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                //PropertyChanged为空时会抛出异常
                Invoke(() =>
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                });

            }

        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title == value)
                    return;
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public virtual FamilyTreeViewModel Tree
        {
            get { return tree; }
        }

        public virtual WorkspaceViewModel Workspace
        {
            get { return workspace; }
        }

        public virtual PhotosViewModel Photos
        {
            get { return photos; }
        }

        #endregion

        /// <summary>
        /// The monitor gets this controller; Remove is the internal method that takes a monitor out
        /// of the collection and resets IsBusy.
        /// </summary>
        IProgressMonitor CreateProgressMonitor(string taskName)
        {
            return new DefaultProgressMonitor(this, taskName);
        }

        #region 构造方法
        /// <summary>
        /// Protected, so instances come only from the static Startup and Start. The order matters:
        /// the window must exist before its frame's navigation service is taken, and the shell view
        /// must exist before the tree and workspace view models are given its panes.
        /// </summary>
        protected ShellController()
        {
            _instance = this;

            title = "云码宗谱管理系统";

            window = new MainWindow();
            window.DataContext = this;
            // The window is sized to the work area, which is the screen minus the taskbar, and it
            // is then centred.
            window.Width = SystemParameters.WorkArea.Width;
            window.Height = SystemParameters.WorkArea.Height;
            navigation = window.frame.NavigationService;
            navigation.Navigated += HandleNavigated;
            shellView = new ShellView();
            // The Closed handler saves options and shuts the application down; the Closing handler
            // that asks before exiting is attached only in Startup.
            window.Closed += HandleWindowClosed;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;


            shell = new ShellViewModel(this);
            tree = new FamilyTreeViewModel(this);
            tree.SetTreeView(shellView.familyTreePane.familyTreeView);

            workspace = new WorkspaceViewModel(this, shellView.workspacePane);

            photos = new PhotosViewModel(this);

            // The shell view binds to the shell view model, while the window itself binds to this
            // controller.
            shellView.DataContext = shell;
            asyncWaitingDialog.ShowInTaskbar = false;
        }
        #endregion
        #region 方法
        void HandleNavigated(object sender, NavigationEventArgs e)
        {
        }


        /// <summary>
        /// Because the same ShellView instance is navigated to each time, its panes keep their
        /// state between visits.
        /// </summary>
        public virtual void Home()
        {
            navigation.Navigate(shellView);
        }

        public virtual void Start()
        {
            Start(false);
        }

        /// <summary>
        /// Each call builds a new start page and view model. The page is navigated to before
        /// LoadAsync starts, so it is already visible while its list loads; isInitializing is true
        /// only on the call made from Startup's Loaded handler.
        /// </summary>
        protected virtual void Start(bool isInitializing)
        {
            var startPage = new StartPage();
            var startViewModel = new StartViewModel(this, startPage.listView);
            startPage.DataContext = startViewModel;
            startPage.listView.MouseDoubleClick += (sender, e) => ActivateClickedItem((ItemsControl)sender, e, startViewModel.ItemActivateCommand);

            navigation.Navigate(startPage);

            startViewModel.LoadAsync(isInitializing);
        }

        /// <summary>
        /// A list's double-click runs its item command only when the click fell on an item, not on
        /// a header or empty space.
        /// </summary>
        static void ActivateClickedItem(ItemsControl list, System.Windows.Input.MouseButtonEventArgs e, System.Windows.Input.ICommand command)
        {
            // ContainerFromElement gives the item container that holds the clicked element, or
            // null when the click landed outside every item.
            if (ItemsControl.ContainerFromElement(list, (DependencyObject)e.OriginalSource) != null && command.CanExecute(null))
                command.Execute(null);
        }

        public virtual void Login()
        {
            var dialog = new LoginDialog();
            dialog.Owner = window;
        }
        /// <summary>
        /// 禁用直接关闭主窗口
        /// </summary>
        void HandleWindowClosing(object sender, CancelEventArgs e)
        {
            // Cancelling the event keeps the window open. After a Yes, unsaved member changes are
            // offered for saving, and answering No closes the window without saving them.
            if (!AskQuestion("确定要退出系统?"))
            {
                e.Cancel = true;
                return;
            }

            var workspace = this.Workspace;
            var window = this.Window;
            if (workspace.IsDirty)
            {
                if (MessageBox.Show(window, "存在未保存的成员信息更改, 是否要保存?", Platform.WebSiteTitle,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    workspace.SaveChangesSilent();
            }
        }
        /// <summary>
        /// The options are written as JSON from a freshly built OptionsViewModel. Any exception in
        /// that step is swallowed, so Shutdown with exit code 0 is reached whatever happens.
        /// </summary>
        void HandleWindowClosed(object sender, EventArgs e)
        {
            try
            {
                Platform.SetAppSettings(new OptionsViewModel(this, null).ToJson());
            }
            catch (Exception)
            { }

            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// The login dialog is modal. Only an explicit false result counts as a failed login, and
        /// the method then shuts the application down and returns null, so callers must allow for a
        /// null controller.
        /// </summary>
        public static IShellController Startup(string[] args = null)
        {
            var loginDialog = new LoginDialog();
            loginDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var success = loginDialog.ShowDialog();
            if (success == false)
            {
                Application.Current.Shutdown();
                return null;
            }

            var controller = new ShellController();
            // Window is typed as the base Window class, so it is cast back to MainWindow to reach
            // its notification manager.
            var window = controller.Window as MainWindow;

            window.Closing += controller.HandleWindowClosing;
            controller.notificationManager = window.notificationManager;//这行代码必须写在MainWindow_Loaded事件之前
            // Work that needs a shown window is done here: the waiting dialog gets its owner, the
            // start page is shown, and the update check starts on a thread-pool task.
            window.Loaded += (sender, args2) =>
            {
                controller.asyncWaitingDialog.Owner = window;
                controller.Start(true);

                //更新检查
                Task.Factory.StartNew(() =>
                {
                    LorneTro.Api.Models.AppPackageInfo pkg = null;
                    // CheckForUpdate reports through its out parameter, so the task's result is
                    // the package only when an update is available and null otherwise.
                    if (AppService.Instance.CheckForUpdate(out pkg))
                    {
                        return pkg;
                    }
                    return null;
                }).ContinueWith((t) =>
                {
                    // Reading Result on a faulted task would rethrow the exception, so IsFaulted
                    // is checked first; a failed or empty check shows nothing.
                    var pkg = t.IsFaulted ? null : t.Result;
                    if (pkg == null || t.IsFaulted)
                        return;

                    // The continuation is not on the UI thread, so the dialog is created and shown
                    // through the window's dispatcher.
                    window.Dispatcher.Invoke(new Action(() =>
                    {
                        var vwDialog = new NewVersionDialog();
                        vwDialog.Owner = window;
                        vwDialog.DataContext = new NewVersionViewModel(vwDialog, pkg);
                        // A null dialog result counts as No. The launched address is the constant
                        // site address with file_path appended as it is, with no separator added.
                        if (vwDialog.ShowDialog().GetValueOrDefault())
                        {
                            Platform.LaunchUrl(WebSiteUrl + pkg.file_path);
                        }
                    }));
                });

            };

            Application.Current.MainWindow = window;
            window.Show();

            return controller;
        }

        /// <summary>
        /// This entry point skips the login, the exit question and the update check. When options
        /// are given they are bound to the new controller and applied before the window is shown,
        /// and the frame goes straight to the shell view instead of the start page.
        /// </summary>
        public static IShellController Start(OptionsViewModel options)
        {
            var controller = new ShellController();
            var window = controller.Window as MainWindow;

            if (options != null)
            {
                options.SetController(controller);
                options.Apply();
            }

            Application.Current.MainWindow = window;
            window.Show();

            controller.notificationManager = window.notificationManager;//这行代码必须写在MainWindow_Loaded事件之前
            // Called on the UI thread, so Invoke runs the lambda at once and the shell view is in
            // the frame before the method returns.
            controller.Invoke(() =>
            {
                controller.asyncWaitingDialog.Owner = window;
                controller.Home();
            });


            return controller;
        }

        public virtual Window Window
        {
            get { return window; }
        }

        public virtual GenealogyDb GenealogyDb
        {
            get { return genealogyDb; }
        }

        /// <summary>
        /// Follows the same pattern as Start, except that the index list starts loading before the
        /// page is navigated to.
        /// </summary>
        public virtual void Typographics()
        {
            var index = new LorneTro.Typographics.Views.Index();
            var indexViewModel = new LorneTro.Typographics.ViewModels.IndexViewModel(this, index);
            index.DataContext = indexViewModel;
            index.listView.MouseDoubleClick += (sender, e) => ActivateClickedItem((ItemsControl)sender, e, indexViewModel.ItemActivateCommand);
            indexViewModel.LoadAsync();
            navigation.Navigate(index);
        }

        /// <summary>
        /// An AggregateException is replaced by its first InnerException only. The shown text is
        /// the fixed prefix, a colon and the exception's Message, or the prefix alone when the
        /// exception is null. Every notification goes to the "WindowArea" region.
        /// </summary>
        public void Error(Exception exception)
        {

            string message = "系统出现未处理的异常";
            if (exception != null)
            {
                if (exception is AggregateException)
                {
                    exception = ((AggregateException)exception).InnerException;
                }
                message = message + ":" + exception.Message;
            }

            Notifications.Wpf.NotificationContent content = new Notifications.Wpf.NotificationContent()
            {
                Title = Platform.WebSiteTitle,
                Message = message,
                Type = Notifications.Wpf.NotificationType.Error
            };
            notificationManager.Show(content, "WindowArea");
        }

        /// <summary>
        /// For an entity validation exception, every error of every invalid entity is put on its
        /// own line; for example, two invalid entities with one error each give two lines. Any
        /// other exception gives its Message.
        /// </summary>
        string GetErrorMessage(Exception ex)
        {
            if (ex is System.Data.Entity.Validation.DbEntityValidationException)
            {
                var errors = (ex as System.Data.Entity.Validation.DbEntityValidationException).EntityValidationErrors;
                var sb = new System.Text.StringBuilder();
                foreach (var item in errors)
                {
                    if (!item.IsValid)
                    {
                        foreach (var err in item.ValidationErrors)
                        {
                            sb.AppendLine(err.ErrorMessage);
                        }
                    }
                }
                return sb.ToString();
            }
            else
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Unlike Error(Exception), this overload uses GetErrorMessage, so validation errors are
        /// listed. For example, message "A" with an exception whose message is "B" shows "A:B";
        /// with a null exception it shows "A" alone.
        /// </summary>
        public void Error(string message, Exception exception = null)
        {
            if (exception != null)
            {
                if (exception is AggregateException)
                {
                    exception = ((AggregateException)exception).InnerException;
                }
                message = message + ":" + GetErrorMessage(exception);
            }

            Notifications.Wpf.NotificationContent content = new Notifications.Wpf.NotificationContent()
            {
                Title = Platform.WebSiteTitle,
                Message = message,
                Type = Notifications.Wpf.NotificationType.Error
            };
            notificationManager.Show(content, "WindowArea");
        }

        /// <summary>
        /// 自动判断调用线程是否窗口消息线程
        /// </summary>
        public virtual void Invoke(Action action)
        {
            // On the window's thread the action runs inline. From any other thread,
            // Dispatcher.Invoke blocks the caller until the UI thread has run the action and
            // rethrows its exception, so the UI thread must never be waiting on that caller, or
            // both will wait forever.
            var window = this.window;
            var dispatcher = window.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }

        public virtual void Invoke(Delegate @delegate, params object[] arguments)
        {
            // Same dispatch rule as Invoke(Action); the inline path uses DynamicInvoke, which
            // wraps any exception from the delegate in a TargetInvocationException.
            var window = this.window;
            var dispatcher = window.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(@delegate, arguments);
            }
            else
            {
                @delegate.DynamicInvoke(arguments);
            }
        }

        public void Information(string message)
        {
            Notifications.Wpf.NotificationContent content = new Notifications.Wpf.NotificationContent()
            {
                Title = Platform.WebSiteTitle,
                Message = message,
                Type = Notifications.Wpf.NotificationType.Success
            };
            notificationManager.Show(content, "WindowArea");
        }

        /// <summary>
        /// The closure writes result inside Invoke, which runs synchronously on either path, so the
        /// value is set before it is returned. Any answer other than Yes, including closing the
        /// box, gives false.
        /// </summary>
        public bool AskQuestion(string message)
        {
            bool result = false;
            this.Invoke(() =>
            {
                result = MessageBox.Show(window, message, window.Title,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            });
            return result;
        }

        public virtual void DateConverter()
        {
            // Starts an external program from the Tools folder under the startup path;
            // Process.Start throws when that file is missing.
            var processFilename = Path.Combine(Platform.StartupPath, "Tools", "中西纪元换算.exe");
            Process.Start(processFilename);
        }

        public virtual void AddressSearch()
        {
            // The dialog is modal and is owned by the main window. The document load is deferred
            // to the window's Loaded event, so it begins once the window is shown; NineNationality
            // and OfficialPosition follow the same pattern with other files.
            string filename = Path.Combine(Platform.StartupPath, "Data", "古地名.xps");
            var viewModel = new DocumentViewModel(this);
            var window = new DocumentWindow()
            {
                Title = "古地名",
                DataContext = viewModel,
                Owner = this.window
            };
            window.Loaded += (sender, e) =>
            {
                viewModel.LoadAsync(filename);
            };

            window.ShowDialog();
        }

        public virtual void OpenFromStart(string fileName)
        {
            // The shell view is shown first, so the workspace is in the frame while the file opens
            // on a background task.
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            this.Home();
            this.Open(fileName);
        }

        public virtual void Open()
        {
            var dialog = new OpenFileDialog();
            dialog.Title = "打开宗谱文件..";
            dialog.Filter = "宗谱文件|*.zpx";
            // Cancelling the dialog, or a null result, opens nothing.
            if (!dialog.ShowDialog(window).GetValueOrDefault())
                return;

            var fileName = dialog.FileName;
            this.Open(fileName);
        }

        public virtual void Open(string fileName)
        {
            // string.Equals compares ordinally, so the same path in a different letter case, for
            // example "C:\a.zpx" and "c:\A.zpx", is treated as a different file and opened again.
            if (this.genealogyDb != null && this.genealogyDb.FileName.Equals(fileName))
            {
                return;
            }

            // The file enters the recent list before it is read, so a file that then fails to open
            // still stays in the list.
            MruList.Add(fileName, null);

            // These locals are written by the worker and read by the action; the action runs only
            // through the Invoke at the end of the worker, after all of them have been filled.
            GenealogyDb db = null;
            IEnumerable<MemberIndex> rootMembers = null;
            IEnumerable<SettingsItem<int>> relationships = null;
            IEnumerable<SettingsItem<int>> spouseships = null;
            bool formatDescriptionDate = false;
            // Runs on the UI thread. Close disposes the previous database before the new one
            // becomes current, so the two are never current at the same time.
            Action action = () =>
            {
                Close();
                this.genealogyDb = db;
                // The setter writes to the current file, so it runs once the new file is current.
                workspace.FormatDescriptionDate = formatDescriptionDate;
                shell.IsLoaded = true;
                shell.IsBusy = false;
                UpdateTitle();
                tree.Load(rootMembers);

                // Disabled entries are dropped, and each item shows its Alias when that is not
                // empty, or its Name otherwise; for example, Name "A" with an empty Alias is shown
                // as "A". Spouseships below use the same rule.
                var relationshipItems = relationships
                    .Where(x => !x.IsDisabled)
                    .Select(x => new DictionaryItem<int>(!string.IsNullOrEmpty(x.Alias) ? x.Alias : x.Name, x.Value)).ToList();
                workspace.SetRelationships(relationshipItems);

                var spouseshipItems = spouseships.Where(x => !x.IsDisabled)
                    .Select(x => new DictionaryItem<int>(!string.IsNullOrEmpty(x.Alias) ? x.Alias : x.Name, x.Value)).ToList();
                workspace.SetSpouseships(spouseshipItems);
            };
            var taskName = "打开家谱: " + fileName;
            // Runs on a thread-pool task. A file that needs a schema update or a migration is
            // upgraded in place before it is read.
            BeginAction((monitor) =>
            {
                db = GenealogyDb.FromFile(fileName);

                monitor.TaskName = "检查文件";
                LorneTro.Data.ValidationResult vr = db.Validate();
                if (!vr.IsValid)
                {
                    if (vr.SchemaUpdateRequired)
                    {
                        monitor.TaskName = "开始更新文件:";
                        using (var sm = monitor.CreateSubTask(0d))
                        {
                            db.Upgrade(sm);
                        }
                    }
                    else if (vr.MigrationRequired)
                    {
                        monitor.TaskName = "正在升级旧版文件:";
                        using (var sm = monitor.CreateSubTask(0d))
                        {
                            db.Migrate(sm);
                        }
                    }
                    else
                    {
                        // An invalid file that can be neither updated nor migrated ends the worker
                        // here: the action is never invoked, so the current file, tree and
                        // workspace stay as they were.
                        monitor.TaskName = vr.Message;
                        return;
                    }
                }

                using (var session = db.OpenSession())
                {
                    rootMembers = session.GetAncestorIndexes();
                    relationships = session.GetRelationships();
                    spouseships = session.GetSpouseships();
                    // TryParse yields false when the property is missing or is not a boolean, so
                    // date formatting stays off by default.
                    bool.TryParse(session.GetTextProperty("formatDescriptionDate"), out formatDescriptionDate);
                    var json = session.GetTextProperty("formOptions");
                    // Saved form options are deserialized from JSON; a file without them gets
                    // default options.
                    if (json != null)
                    {
                        workspace.FormOptions = JsonConvert.DeserializeObject<FormOptions>(json);
                    }
                    else
                    {
                        workspace.FormOptions = new FormOptions();
                    }
                }

                // The handler is attached to the options object just installed, so changes to
                // IsOldVersion are saved into this file.
                workspace.FormOptions.PropertyChanged += FormOptions_PropertyChanged;

                // Invoke blocks the worker until the action has run, so the task, and with it its
                // progress monitor, ends only after the UI has been filled.
                Invoke(action);
            }, taskName);
        }

        /// <summary>
        /// Reacts only to IsOldVersion while a file is open: member options are rebuilt, every
        /// workspace item is told the new value, and the options are written back as JSON under the
        /// same key that Open reads.
        /// </summary>
        private void FormOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOldVersion" && genealogyDb != null)
            {
                this.workspace.MemberViewModel.InitOptions();
                foreach (var item in workspace.Items)
                {
                    item.RaiseOldVersionChanged(workspace.FormOptions.IsOldVersion);
                }
                var json = JsonConvert.SerializeObject(workspace.FormOptions);
                using (var session = genealogyDb.OpenSession())
                {
                    session.SetProperty("formOptions", json);
                }
            }
        }

        /// <summary>
        /// shell.Title holds the file name or null, and Title adds the site title in front; for
        /// example, a file named "X" gives the site title, " - " and "X", and no open file gives
        /// the site title alone.
        /// </summary>
        void UpdateTitle()
        {
            if (this.genealogyDb != null)
            {
                shell.Title = this.genealogyDb.Name;
            }
            else
            {
                shell.Title = null;
            }
            var t = shell.Title;
            t = t != null ? (Platform.WebSiteTitle + " - " + t) : Platform.WebSiteTitle;
            Title = t;
        }

        /// <summary>
        /// When the last monitor is removed, Count is 0 and IsBusy becomes false.
        /// </summary>
        internal void Remove(IProgressMonitor progressMonitor)
        {
            if (progressMonitor == null) throw new ArgumentNullException("progressMonitor");

            this.progressMonitors.Remove(progressMonitor);
            IsBusy = this.progressMonitors.Count > 0;
        }

        /// <summary>
        /// The monitor is registered on the UI thread before the task starts, so IsBusy is already
        /// true when the work begins. Once the work ends, the monitor is disposed on the UI thread,
        /// and a failure is reported with the task name as its prefix.
        /// </summary>
        public void BeginAction(Action<IProgressMonitor> action, string taskName)
        {
            if (action == null) throw new ArgumentNullException("action");

            var progressMonitor = CreateProgressMonitor(taskName);
            Invoke(() =>
            {
                this.progressMonitors.Add(progressMonitor);
                IsBusy = this.progressMonitors.Count > 0;
            });
            Task.Factory.StartNew(() =>
            {
                action(progressMonitor);
            }).ContinueWith((task) =>
            {
                Invoke(() =>
                {
                    progressMonitor.Dispose();
                });

                if (task.IsFaulted)
                {
                    Error(taskName, task.Exception);
                }
            });

        }

        /// <summary>
        /// The offer to save unsaved changes comes first, whatever node is chosen. A null node
        /// clears the workspace, and a node whose data is not a MemberIndex is ignored.
        /// </summary>
        public virtual void Edit(MemberNode memberNode)
        {
            var window = this.window;
            if (workspace.IsDirty)
            {
                if (MessageBox.Show(window, "存在未保存的成员信息更改, 是否要保存?", Platform.WebSiteTitle,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    workspace.SaveChangesSilent();
            }

            if (memberNode == null)
            {
                workspace.Reset();
                return;
            }

            if (!(memberNode.DataContext is MemberIndex))
                return;

            workspace.Load(memberNode);
        }

        public void Exit()
        {
            // Closing the window raises Closing, which has the exit question when Startup attached
            // it, and then Closed, which saves options and shuts the application down.
            Window.Close();
        }

        /// <summary>
        /// Views are reset and the database is disposed and set to null, so Open's same-file check
        /// and the options handler both see that no file is open. With no file open, only the views
        /// and the title are reset.
        /// </summary>
        public void Close()
        {
            shell.IsBusy = false;
            workspace.Reset();
            tree.Reset();
            if (this.genealogyDb != null)
            {
                this.genealogyDb.Dispose();
                this.genealogyDb = null;
            }

            UpdateTitle();
        }

        public void ImageExplorer()
        {
        }

        public void Print()
        {
            Typographics();
        }

        public void New()
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = "宗谱文件|*.zpx";
            if (!dialog.ShowDialog(window).GetValueOrDefault())
                return;

            // New(fileName) calls Close again; on that second call no file is open, so only the
            // views and the title are reset.
            Close();
            New(dialog.FileName);
        }

        /// <summary>
        /// Creating the file clears the current one first. A failure is shown as a notification,
        /// and the busy flag is reset in every case. The created file is then opened as any other,
        /// so the workspace gets its relationships, spouseships, form options and title.
        /// </summary>
        public void New(string fileName)
        {
            Home();
            this.Close();
            try
            {
                shell.IsBusy = true;
                // The database returned by Create is disposed at once; Open then reads the new
                // file from disk.
                GenealogyDb.Create(fileName, true).Dispose();
            }
            catch (Exception ex)
            {
                Error("创建家谱文件失败", ex);
                return;
            }
            finally
            {
                shell.IsBusy = false;
            }
            // Close has already cleared the current database, so Open's same-file check cannot
            // skip this file.
            Open(fileName);
        }
        /// <summary>
        /// 打开九族文件
        /// </summary>
        public void NineNationality()
        {
            string filename = Path.Combine(Platform.StartupPath, "Data", "九族图.xps");
            var viewModel = new DocumentViewModel(this);
            var window = new DocumentWindow()
            {
                Title = "九族图",
                DataContext = viewModel,
                Owner = this.window
            };
            window.Loaded += (sender, e) =>
            {
                viewModel.LoadAsync(filename);
            };

            window.ShowDialog();
        }
        /// <summary>
        /// 打开古代官职对表文件
        /// </summary>
        public void OfficialPosition()
        {
            string filename = Path.Combine(Platform.StartupPath, "Data", "古代官职对表.xps");
            var viewModel = new DocumentViewModel(this);
            var window = new DocumentWindow()
            {
                Title = "古代官职对表",
                DataContext = viewModel,
                Owner = this.window
            };
            window.Loaded += (sender, e) =>
            {
                viewModel.LoadAsync(filename);
            };

            window.ShowDialog();
        }

        public void RepairLevel()
        {
            // Without a selected node nothing happens; the dialog starts from the node's current
            // level.
            var node = this.tree.SelectedNode;
            if (node == null)
                return;
            var dialog = new RepairLevelDialog();
            var viewModel = new RepairLevelViewModel(this, dialog);
            viewModel.Node = node;
            viewModel.Level = node.MemberIndex.Level;

            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.DataContext = viewModel;
            dialog.Owner = this.window;
            dialog.ShowDialog();
        }

        /// <summary>
        /// A member with children is deleted in the mode picked in the delete dialog; one without
        /// is deleted after a question. The tree is then read again from the parent, or whole.
        /// </summary>
        public void Delete()
        {
            var node = this.tree.SelectedNode;
            if (node == null)
                return;
            bool moveChildren = false;
            if (node.MemberIndex.HasChildren)
            {
                var dialog = new DeleteDialog();
                var viewModel = new DeleteViewModel(dialog);
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.DataContext = viewModel;
                dialog.Owner = this.window;
                if (!dialog.ShowDialog().GetValueOrDefault())
                    return;
                moveChildren = viewModel.Result == DeletionMode.DeleteAndMove;
            }
            else if (!AskQuestion("确定要删除" + node.MemberIndex.PuMing + "?"))
            {
                return;
            }

            // The workspace is cleared before the member is deleted by its id; moveChildren is
            // true only when the dialog's DeleteAndMove mode was chosen.
            workspace.Reset();
            using (var session = genealogyDb.OpenSession())
            {
                session.DeleteMember(node.MemberIndex.Id, moveChildren);
            }
            // A top-level member has no MemberNode parent, so the whole tree is reloaded;
            // otherwise only the parent's node is reset, and the parent is selected.
            var parent = node.Parent as MemberNode;
            if (parent == null)
            {
                this.tree.LoadAsync();
            }
            else
            {
                this.tree.ResetNodeState(parent);
                parent.IsSelected = true;
            }
        }

        public virtual void Search()
        {
            if (searchDialog != null)
            {
                searchDialog.Activate();
                return;
            }
            var dialog = new SearchDialog();
            var viewModel = new SearchViewModel(this, dialog);
            dialog.dataGrid.MouseDoubleClick += (sender, e) =>
            {
                // find out which cell was double clicked on and call the ItemActivateCommand
                var dep = (DependencyObject)e.OriginalSource;

                // Walks up the visual tree from the clicked element to the nearest cell; clicks on
                // headers or empty space reach the root and give null, so they run no command.
                while ((dep != null) && !(dep is DataGridCell))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return;

                if (dep is DataGridCell)
                {
                    var command = viewModel.ItemActivateCommand;
                    if (command.CanExecute(null))
                    {
                        command.Execute(null);
                    }
                }
            };
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.DataContext = viewModel;
            dialog.Owner = this.window;
            // The Closed handler clears searchDialog, so the next Search creates a new dialog.
            dialog.Closed += SearchDiaogClosed;
            dialog.Show();
            searchDialog = dialog;
        }

        void SearchDiaogClosed(object sender, EventArgs e)
        {
            searchDialog = null;
        }

        public virtual void HangEdit()
        {
            var dialog = new HangEditDialog();
            var viewModel = new HangEditViewModel(this, dialog, dialog.dataGrid);

            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.DataContext = viewModel;
            dialog.Owner = this.window;
            dialog.ShowDialog();
        }

        public void Rearrage()
        {
            var node = this.tree.SelectedNode;
            if (node == null)
                return;

            var dialog = new RearrangeDialog();
            var viewModel = new RearrangeViewModel(this, dialog);
            System.Collections.IEnumerable items = null;
            MemberNode memberNode = null;
            // The nodes to reorder are the siblings of the selected node: the parent's children,
            // or the top-level ancestors when there is no parent; ParentId is set only in the
            // first case.
            var parent = node.Parent;
            if (parent != null)
            {
                memberNode = parent as MemberNode;
                items = memberNode.Items;
                viewModel.ParentId = memberNode.MemberIndex.Id;
            }
            else
            {
                items = tree.Ancestors;
            }

            // Each item is cast to MemberNode, so any other element in the collection throws
            // InvalidCastException.
            foreach (MemberNode item in items)
            {
                viewModel.Items.Add(item.MemberIndex);
            }

            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.DataContext = viewModel;
            dialog.Owner = this.window;
            dialog.ShowDialog();

            // After a successful reorder, a missing ParentId means the top level changed and the
            // whole tree is reloaded; otherwise the parent's children are reloaded and the moved
            // member is selected again by its id.
            if (viewModel.IsSucceded)
            {
                if (!viewModel.ParentId.HasValue)
                {
                    this.tree.LoadAsync();
                }
                else
                {
                    this.tree.LoadChildrenAndSelectAsync(memberNode, node.MemberIndex.Id);
                }
            }
        }

        public void Options()
        {
            var dialog = new OptionsDialog();
            dialog.FontFamily = Platform.GetFontFamily(dialog.FontFamily);

            // Stored options are used when they exist, otherwise new ones; the controller is bound
            // before Init receives the dialog.
            var viewModel = Platform.LoadOptions() ?? new OptionsViewModel(this, null);
            viewModel.SetController(this);
            viewModel.Init(dialog);

            dialog.DataContext = viewModel;
            dialog.Owner = this.window;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        public void About()
        {
            var dialog = new AboutDialog();
            dialog.DataContext = new AboutViewModel(dialog);
            dialog.Owner = this.window;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        public void WebSite()
        {
            // The URL is launched on a thread-pool task, so the UI thread does not wait for it.
            Task.Factory.StartNew(() =>
            {
                Platform.LaunchUrl(WebSiteUrl);
            });
        }

        public void Properties()
        {
            var dialog = new PropertiesDialog();
            var viewModel = new PropertiesViewModel(this, dialog);
            // Loading starts before the modal dialog is shown, so it fills in while the dialog is
            // open.
            viewModel.LoadAsync();

            dialog.DataContext = viewModel;
            dialog.Owner = this.window;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        public void Stat()
        {
            var dialog = new StatDialog();
            var viewModel = new StatViewModel(this, dialog, dialog.dataGrid);

            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.DataContext = viewModel;
            dialog.Owner = this.window;
            dialog.ShowDialog();
        }

        public void Upgrade()
        {
            // Unlike the other dialogs, this one is modeless and has no owner.
            var dialog = new UpgradeDialog();
            var viewModel = new UpgradeViewModel(dialog);

            dialog.DataContext = viewModel;
            dialog.Show();
        }

        #endregion

        public void UserProfile()
        {
            // Without a logged-in user nothing happens. The user record is fetched on a pool
            // thread and then shown on the window's thread; a failure shows the
            // AggregateException's own message instead of the dialog.
            if (Platform.User == null)
                return;

            Task.Factory.StartNew(() =>
            {
                var id = Platform.User.UserId;
                return AppService.Instance.GetUser(id);
            }).ContinueWith((t) =>
            {
                window.Dispatcher.Invoke(new Action(() =>
                {
                    if (t.IsFaulted)
                    {
                        Platform.Error(window, t.Exception.Message);
                        return;
                    }
                    var vw = new UserProfileDialog();
                    vw.Owner = this.window;
                    vw.DataContext = t.Result;
                    vw.ShowDialog();
                }));
            });
        }
    }
}
