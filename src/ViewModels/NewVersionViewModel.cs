/*
 * Shows an available update taken from the given AppPackageInfo. The dialog closes with a true
 * result when accepted and false when cancelled.
 */
using System.Windows;
using System.Windows.Input;
using LorneTro.Api.Models;
using LorneTro.Commands;
using LorneTro.Views;

namespace LorneTro.ViewModels
{
    class NewVersionViewModel : BaseViewModel
    {
        private readonly NewVersionDialog dialog;
        private readonly AppPackageInfo packageInfo;

        public NewVersionViewModel(NewVersionDialog dialog, AppPackageInfo packageInfo)
        {
            this.dialog = dialog;
            this.packageInfo = packageInfo;
            this.AcceptCommand = new RelayCommand(_ =>
            {
                this.dialog.DialogResult = true;
                this.dialog.Close();
            });
            this.CancelCommand = new RelayCommand(_ =>
            {
                this.dialog.DialogResult = false;
                this.dialog.Close();
            });
            this.Version = this.packageInfo.version;
            this.Memo = this.packageInfo.commit;
            this.Date = this.packageInfo.create_time;
            var v = new System.Version("5.3.167.0");
            var ver = $"{v.Major}.{v.Minor.ToString().PadLeft(2, '0')}.{v.Build.ToString().PadLeft(4, '0')}";
            this.VersionPath = ver + " -> " + this.Version;
        }

        public string Version { get; }
        public string VersionPath { get; }
        public string Memo { get; }
        public string Date { get; }

        public ICommand AcceptCommand { get; }
        public ICommand CancelCommand { get; }
    }
}
