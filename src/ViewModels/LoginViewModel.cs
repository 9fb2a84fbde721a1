/*
 * Drives the login dialog: signing in, remembering the last successful username and password in
 * the current user's registry, guest entry and several external pages. On load, a worker task
 * reads back the saved credentials and fetches a link text and address, then fills them into the
 * dialog on its dispatcher. Login checks the username, authenticates on a worker task, stores the
 * credentials protected with DPAPI for the current user, and closes the dialog with a true result
 * once the task succeeds. Guest closes with a true result without authenticating.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Services;
using LorneTro.Views;

namespace LorneTro.ViewModels
{
    class LoginViewModel : BaseViewModel
    {
        private bool isLoading;
        private readonly LoginDialog dialog;
        private readonly AppService service;
        /// <summary>
        /// Both are set from the link info fetched on load. OpenLinkCommand is enabled only when
        /// linkText is non-empty and acts only when linkUrl is non-null.
        /// </summary>
        private string linkText, linkUrl;

        private string userName;

        public LoginViewModel(LoginDialog dialog)
        {
            this.service = AppService.Instance;
            this.dialog = dialog;

            this.dialog.Loaded += OnLoaded;

            this.CloseCommand = new RelayCommand(_ =>
            {
                this.dialog.Close();
            });
            this.OpenLinkCommand = new RelayCommand(_ =>
            {
                if (linkUrl != null)
                {
                    Platform.LaunchUrl(linkUrl);
                }
            }, _ =>
            {
                return !string.IsNullOrEmpty(linkText);
            });
            this.GuestCommand = new RelayCommand(args =>
            {
                this.dialog.DialogResult = true;
                this.dialog.Close();
            }, _ =>
            {
                return !this.isLoading;
            });
            this.LoginCommand = new RelayCommand(args =>
            {
                this.ExecuteAuthAction();
            }, _ =>
            {
                return !this.isLoading;
            });
            this.RegisterCommand = new RelayCommand(args =>
            {
                Platform.LaunchUrl("http://www.familybook.example/zc");
            }, _ =>
            {
                return !this.isLoading;
            });
            this.ForgotPasswordCommand = new RelayCommand(_ =>
            {
                Platform.LaunchUrl("http://www.familybook.example/find_psw");
            }, _ =>
            {
                return !this.isLoading;
            });
        }

        public string LinkText
        {
            get { return this.linkText; }
            set
            {
                if (this.linkText != value)
                {
                    this.linkText = value;
                    this.OnPropertyChanged("LinkText");
                }
            }
        }
        public string LinkUrl
        {
            get { return this.linkUrl; }
            set
            {
                if (this.linkUrl != value)
                {
                    this.linkUrl = value;
                    this.OnPropertyChanged("linkUrl");
                }
            }
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The worker writes this and the second dispatcher call reads it; that call runs only
            // after the worker has ended.
            LastLogon lastLogon = null;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var key = GetOrCreateRegistryKey();
                    // The stored value is Base64 text of DPAPI-protected UTF-8 JSON. It is decoded
                    // here in the reverse order of the steps in ExecuteAuthAction.
                    var lastLogonString = key?.GetValue("last_logon");
                    if (lastLogonString != null)
                    {
                        var lastLogonBytes = UnprotectLastLogon(Convert.FromBase64String(lastLogonString.ToString()));
                        lastLogon = JsonConvert.DeserializeObject<LastLogon>(
                            System.Text.Encoding.UTF8.GetString(lastLogonBytes));
                    }
                    key?.Dispose();
                }
                catch { }
                // Registry and decoding failures are swallowed above, so a missing or unreadable
                // entry just leaves lastLogon null. Only an exception from GetLinkInfo faults the
                // task.
                return this.service.GetLinkInfo(27);
            }).ContinueWith(task =>
            {
                if (!task.IsFaulted && task.Result != null)
                {
                    this.dialog.Dispatcher.Invoke(new Action(() =>
                    {
                        var linkInfo = task.Result;
                        LinkText = linkInfo.Text;
                        LinkUrl = linkInfo.Url;
                    }));
                }
                // This runs whether or not the link fetch failed, so saved credentials are still
                // restored. The password box is also set directly, because its text is not filled
                // from the Password property.
                this.dialog.Dispatcher.Invoke(new Action(() =>
                { 
                    if (lastLogon != null)
                    {
                        Username = lastLogon.Username;
                        Password = lastLogon.Password;
                        dialog.passwordBox.Password = Password;
                    }
                }));
            });
        }

        /// <summary>
        /// Returns the decrypted bytes. If DPAPI rejects the data with a CryptographicException,
        /// the input is returned unchanged and then parsed as plain JSON.
        /// </summary>
        private static byte[] UnprotectLastLogon(byte[] data)
        {
            try
            {
                return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
                return data;
            }
        }

        /// <summary>
        /// Opens a per-application subkey under HKEY_CURRENT_USER with write access, creating the
        /// parent and child keys if they are absent. The parent key is disposed here; the caller
        /// owns the returned key and must dispose it.
        /// </summary>
        private RegistryKey GetOrCreateRegistryKey()
        {
            var root = Registry.CurrentUser.OpenSubKey("rentemex", true);
            if (root == null)
            {
                root = Registry.CurrentUser.CreateSubKey("rentemex");
            }
            var key = root.OpenSubKey("云码宗谱管理系统", true);
            if (key == null)
            {
                key = root.CreateSubKey("云码宗谱管理系统");
            }
            root.Dispose();
            return key;
        }

        private void ExecuteAuthAction()
        {
            // A null or whitespace-only username counts as empty. Focus moves to the username box
            // and no request is sent.
            if (string.IsNullOrEmpty(this.Username?.Trim()))
            {
                dialog.userNameTextBox.Focus();
                Platform.Warning(dialog, "请输入账号");
            }
            else
            {
                // The main window's dispatcher is captured on the UI thread before the task
                // starts; the continuation uses it to get back to the UI thread.
                var dispatcher = Application.Current.MainWindow.Dispatcher;
                this.IsLoading = true;
                Task.Factory.StartNew(() =>
                {
                    // Any exception from Authenticate faults the task and skips saving the
                    // credentials.
                    Platform.Authenticate(this.Username, this.Password);
                    try
                    {
                        var key = this.GetOrCreateRegistryKey();
                        var lastLogonString = JsonConvert.SerializeObject(new LastLogon()
                        {
                            Username = this.Username,
                            Password = this.Password
                        });
                        var lastLogonBytes = System.Text.Encoding.UTF8.GetBytes(lastLogonString);
                        // The protection is bound to the current Windows user. Any failure in this
                        // block is ignored, so saving never turns a successful login into an
                        // error.
                        var protectedBytes = ProtectedData.Protect(lastLogonBytes, null, DataProtectionScope.CurrentUser);
                        key.SetValue("last_logon", Convert.ToBase64String(protectedBytes));
                        key.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }).ContinueWith(task =>
                {
                    dispatcher.Invoke(new Action(() =>
                    {
                        this.IsLoading = false;
                        if (task.IsFaulted)
                        {
                            // task.Exception is an AggregateException. Its inner exception, when
                            // present, carries the original message, and that message is the one
                            // shown.
                            Exception exception = task.Exception;
                            if (exception.InnerException != null)
                            {
                                exception = exception.InnerException;
                            }
                            Platform.Error(dialog, exception.Message);
                        }
                        else
                        {
                            dialog.DialogResult = true;
                            dialog.Close();
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// This setter raises no change notification; the commands read the value through their
        /// can-execute checks.
        /// </summary>
        public bool IsLoading
        {
            get { return this.isLoading; }
            set { this.isLoading = value; }
        }
        public string Username
        {
            get { return this.userName; }
            set
            {
                if (this.userName != value)
                {
                    this.userName = value;
                    this.OnPropertyChanged("Username");
                }
            }
        }
        public string Password { get; set; }

        public ICommand LoginCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand RegisterCommand { get; }
        public ICommand OpenLinkCommand { get; }
        public ICommand GuestCommand { get; }
        public ICommand ForgotPasswordCommand { get; }

        class LastLogon
        {
            public string Username { get; set; }
            public string Password { get; set; }
        }
    }
}
