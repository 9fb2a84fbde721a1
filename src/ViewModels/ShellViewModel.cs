/*
 * View model for the main shell window. Most commands forward straight to IShellController, and
 * their CanExecute checks need an open GenealogyDb, a selected tree node or a signed-in
 * Platform.User. Other commands open modal dialogs owned by controller.Window, launch URLs, upload
 * the open database file or check for a newer package. Each bindable property raises its change
 * notification only when the value actually changes. Workspace and Tree are read through from the
 * controller on every access.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LorneTro.Api.Models;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Controls;
using LorneTro.Services;
using LorneTro.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LorneTro.ViewModels
{
	public class ShellViewModel : BaseViewModel
    {
        /// <summary>
        /// Json.NET calls Create for each DashStyle it deserializes and then fills in the
        /// properties of the fresh instance.
        /// </summary>
        private class DashStyleConverter : CustomCreationConverter<DashStyle>
        {
            public override DashStyle Create(Type objectType) => new DashStyle();
        }

		private class JsonObj
		{
			public virtual Thickness Margin { get; set; }

			public virtual FontFamily Font { get; set; }

			public virtual FontStyle FontStyle { get; set; }

			public virtual Color Color { get; set; }

			public virtual Thickness Thickness { get; set; }

			public virtual Brush Brush { get; set; }

			public virtual DashStyle DashStyle { get; set; }
		}


		private bool isLoaded;
		public virtual bool IsLoaded
		{
			get { return this.isLoaded; }
			set
			{
				if (this.isLoaded == value)
				{
					return;
				}

				this.isLoaded = value;
				this.OnPropertyChanged("IsLoaded");
			}
		}


		private bool isBusy;
		private readonly IShellController controller;
		private string title;

		/// <summary>
		/// These read from the controller on every access and raise no notification of their own.
		/// </summary>
		public virtual WorkspaceViewModel Workspace => controller.Workspace;

        public virtual FamilyTreeViewModel Tree => controller.Tree;

        public virtual bool IsBusy
		{
			get { return this.isBusy; }
			set
			{
				if (this.isBusy == value) return;
				this.isBusy = value;
				this.OnPropertyChanged("IsBusy");
			}
		}

		public virtual string Title
		{
			get { return this.title; }
			set
			{
				// Strings compare by value here, so assigning an equal title raises nothing.
				if (this.title == value)
				{
					return;
				}

				this.title = value;
				this.OnPropertyChanged("Title");
			}
		}

		public virtual string ContactInfo
		{
			get { return this.contactInfo; }
			set
			{
				if (this.contactInfo == value)
				{
					return;
				}

				this.contactInfo = value;
				this.OnPropertyChanged("ContactInfo");
			}
		}

		private LinkInfo activeLink;
		public virtual LinkInfo ActiveLink
		{
			get { return this.activeLink; }
			set
			{
				// Reference comparison means a different LinkInfo instance with equal contents
				// still raises ActiveLink.
				if (ReferenceEquals(this.activeLink, value))
				{
					return;
				}

				this.activeLink = value;
				this.OnPropertyChanged("ActiveLink");
			}
		}

		/// <summary>
		/// Links has no setter and this instance is set only here, so bindings follow changes to
		/// the collection's contents.
		/// </summary>
		private ObservableCollection<LinkInfo> links = new ObservableCollection<LinkInfo>();
		public virtual ObservableCollection<LinkInfo> Links => this.links;

		public ShellViewModel(IShellController controller)
		{
			this.controller = controller;
			// Writing the field skips OnPropertyChanged, which is fine before any view has bound.
			title = "云码宗谱管理系统";
			StartCommand = new Command(controller.Start);
			UpgradeCommand = new Command(controller.Upgrade);
			NewCommand = new Command(() => controller.New());
			OptionsCommand = new Command(this.controller.Options);
			// The commands gated on GenealogyDb are enabled only while a genealogy database is
			// open.
			StatCommand = new Command(this.controller.Stat, () => this.controller.GenealogyDb != null);
			SearchCommand = new Command(this.controller.Search, () => this.controller.GenealogyDb != null);
			HangEditCommand = new Command(this.controller.HangEdit, () => this.controller.GenealogyDb != null);
			// These act on the member selected in the tree.
			RepairLevelCommand = new Command(this.controller.RepairLevel, () => this.controller.Tree.SelectedNode != null);
			RearrangeCommand = new Command(this.controller.Rearrage, () => this.controller.Tree.SelectedNode != null);
			DeleteCommand = new Command(this.controller.Delete, () => this.controller.Tree.SelectedNode != null);
			ExitCommand = new Command(() => this.controller.Exit());
			DateConverterCommand = new Command(() => this.controller.DateConverter());
			AddressSearchCommand = new Command(() => this.controller.AddressSearch());
			PropertiesCommand = new Command(this.controller.Properties, () => this.controller.GenealogyDb != null);
			NineNationalityCommand = new Command(() => this.controller.NineNationality());
			OfficialPositionCommand = new Command(() => this.controller.OfficialPosition());
			PrintCommand = new Command(this.controller.Print, () => this.controller.GenealogyDb != null);
			OpenCommand = new Command(this.controller.Open);
			CloseCommand = new Command(this.controller.Close, () => this.controller.GenealogyDb != null);
			ImageExplorerCommand = new Command(this.controller.ImageExplorer, () => this.controller.GenealogyDb != null);
			ShowTypographicsCommand = new Command(this.controller.Typographics);
			AboutCommand = new Command(this.controller.About);
			WebSiteCommand = new Command(this.controller.WebSite);
			ShowProfileCommand = new Command(controller.UserProfile, () => Platform.User != null);
			// The cloud view model receives its dialog so it can close it, and ShowDialog blocks
			// until then.
			OpenFromCloudCommand = new Command(() =>
			{
				var dialog = new CloudFilesDialog();
				dialog.DataContext = new CloudFilesViewModel(dialog);
				dialog.Owner = controller.Window;
				dialog.ShowDialog();
			}, () => Platform.User != null);

			// Null arguments are ignored, and any other argument is turned into a string with
			// ToString before launching. OpenLinkCommand below behaves the same way.
			NavigateCommand = new RelayCommand(args =>
			{
				if (args != null)
				{
					Platform.LaunchUrl(args.ToString());
				}
			});

			OpenLinkCommand = new RelayCommand(url =>
			{
				if (url != null)
				{
					Platform.LaunchUrl(url.ToString());
				}
			});

			// Hands an executable name, not a web address, to Platform.LaunchUrl.
			LaunchCharacterEditorCommand = new RelayCommand(_ => Platform.LaunchUrl("eudcedit.exe"));

			OpenAccountCommand = new RelayCommand(
				_ =>
				{
					var dialog = new AccountDialog()
					{
						Owner = this.controller.Window
					};
					dialog.DataContext = new AccountViewModel(dialog);
					dialog.ShowDialog();
				},
				_ => Platform.User != null);

			// GenealogyDb is read when the command runs, so with no file open it returns quietly.
			// Every exception from the upload is caught and shown in a message box owned by the
			// main window instead of propagating.
			UploadCommand = new RelayCommand(_ =>
			{
				var db = controller.GenealogyDb;
				if (db == null) return;
				try
				{
					string fileName = db.FileName;
					AppService.Instance.UploadFile(fileName);
					MessageBox.Show(this.controller.Window, "成功上传文件", "云码宗谱管理系统", MessageBoxButton.OK, MessageBoxImage.Information);
				}
				catch (Exception ex)
				{
					MessageBox.Show(this.controller.Window, "上传文件出现异常: " + ex.Message, "云码宗谱管理系统", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}, _ => Platform.User != null);

			TestCommand = new RelayCommand(args => 
			{
			});

			// CheckForUpdate fills info through its out parameter. The dialog is shown only when
			// an update is reported.
			CheckUpdateCommand = new RelayCommand(_ =>
			{
				var owner = controller.Window;
				AppPackageInfo info = null;

				if (AppService.Instance.CheckForUpdate(out info))
				{
					var dialog = new NewVersionDialog() { Owner = owner };
					dialog.DataContext = new NewVersionViewModel(dialog, info);
					// The download starts only when the dialog returns true, so cancelling it does
					// nothing further.
					if (dialog.ShowDialog() == true)
					{
						// No separator is inserted, so file_path must carry its own leading slash.
						Platform.LaunchUrl("http://www.genealogy-soft.example" + info.file_path);
					}
				}
				else
				{
					// Reached when no update is reported, and the user is told through
					// Platform.Information.
					Platform.Information(owner, "当前软件已是最新版本");
				}
			});
		}

		public virtual ICommand NewCommand { get; }

		public virtual ICommand TestCommand { get; }

		public virtual ICommand ShowTypographicsCommand { get; }

		public virtual ICommand DateConverterCommand { get; }

		public virtual ICommand AddressSearchCommand { get; }

		public virtual ICommand OfficialPositionCommand { get; }

		public virtual ICommand NineNationalityCommand { get; }

		public virtual ICommand PrintCommand { get; }

		public virtual ICommand OpenCommand { get; }

		public virtual ICommand CloseCommand { get; }

		public virtual ICommand OptionsCommand { get; }

		public virtual ICommand ImageExplorerCommand { get; }

		public virtual ICommand AboutCommand { get; }

		public virtual ICommand WebSiteCommand { get; }

		public virtual ICommand PropertiesCommand { get; }

		public virtual ICommand StatCommand { get; }

		public virtual ICommand SearchCommand { get; }

		public virtual ICommand HangEditCommand { get; }

		public virtual ICommand RepairLevelCommand { get; }

		public virtual ICommand RearrangeCommand { get; }

		public virtual ICommand DeleteCommand { get; }

		public virtual ICommand UpgradeCommand { get; }

		public virtual ICommand StartCommand { get; }

		public virtual ICommand ExitCommand { get; }

		public virtual ICommand ShowProfileCommand { get; }

		public virtual ICommand NavigateCommand{ get; }

		public virtual ICommand OpenLinkCommand { get; }

		public virtual ICommand OpenAccountCommand { get; }

		public virtual ICommand LaunchCharacterEditorCommand { get; }

		public virtual ICommand OpenFromCloudCommand { get; }

		public virtual ICommand UploadCommand { get; }

		public virtual ICommand CheckUpdateCommand { get; }

		/// <summary>
		/// Backing field for ContactInfo. It stays null until set.
		/// </summary>
		private string contactInfo;
	}
}
