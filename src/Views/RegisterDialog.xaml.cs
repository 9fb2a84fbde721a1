/*
 * Registration dialog code-behind that exposes the entered credentials to other code in the
 * assembly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LorneTro.ViewModels;
using LorneTro.Models;

namespace LorneTro.Views
{
    /// <summary>
    /// RegisterDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterDialog : Window
    {
        private RegisterViewModel model;
        public RegisterDialog()
        {
            InitializeComponent();
            // The view model is created after InitializeComponent and is handed the window itself,
            // so the named controls already exist.
            model = new RegisterViewModel(this);
        }

        #region 错误显示逻辑
        /// <summary>
        /// Trimmed user name, or null when the model's value is null.
        /// </summary>
        internal string Username { get { return this.model.Username?.Trim(); } }
        /// <summary>
        /// Read straight from the password box rather than from the view model.
        /// </summary>
        internal string Password { get { return passwordBox.Password; } }
        #endregion

    }
}
