/*
 * Builds a lazily loaded member tree. Each MemberNode wraps a MemberIndex, which is also its data
 * context. A node whose member has children holds one LoadingNode placeholder, and that
 * placeholder is the only sign that its children are not loaded yet. Expanding the node, or
 * calling an EnsureChildrenLoaded method, fetches child indexes from a session and replaces the
 * placeholder with child nodes that repeat the pattern.
 */
using LorneTro.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorneTro.Data;
using System.Windows.Interactivity;
using LorneTro.Controllers;

namespace LorneTro.Controls
{
	///<summary>
	/// Interaction logic for MemberExpandingControl.xaml
	///</summary>
	public partial class MemberExpandingControl : UserControl
	{
		public MemberExpandingControl()
		{
			InitializeComponent();
		}
	}

	public class MemberNode : TreeViewItem
	{
		private MemberIndex index;

		public MemberNode(MemberIndex index)
		{
			// The header shows the Control property of the index, resolved through the data
			// context assigned below.
			this.SetBinding(HeaderProperty, "Control");
			Expanded += new RoutedEventHandler(HandleExpanded);
			ContextMenuOpening += new ContextMenuEventHandler(HandleContextMenuOpening);
			this.index = index;
			this.DataContext = index;
		}

		/// <summary>
		/// Loads the children through the given session if they are not loaded yet.
		/// </summary>
		internal void EnsureChildrenLoaded(ISession session)
		{
			// A LoadingNode is only present until LoadChildren clears the items, so a second call
			// runs no query.
			if (this.Items.OfType<LoadingNode>().Count() > 0)
			{
				LoadChildren(session.GetChildrenIndexes(index.Id));
			}
		}

		/// <summary>
		/// Loads the children on a worker thread if they are not loaded yet, then calls back on the
		/// window thread.
		/// </summary>
		internal void EnsureChildrenLoadedAsync(Action callback)
		{
			// When the children are already loaded, the callback runs at once, synchronously,
			// before this method returns.
			if (this.Items.OfType<LoadingNode>().Count() == 0)
			{
				callback();
				return;
			}
			// The database and id are read here on the window thread; the worker opens and
			// disposes its own session and touches no node state.
			ShellController controller = ShellController.Instance;
			GenealogyDb db = controller.GenealogyDb;
			int id = index.Id;
			controller.BeginAction(monitor =>
			{
				IList<MemberIndex> indexes;
				using (ISession session = db.OpenSession())
				{
					indexes = session.GetChildrenIndexes(id);
				}
				controller.Invoke(() =>
				{
					LoadChildren(indexes);
					callback();
				});
			}, "加载 " + index.PuMing);
		}

		void HandleContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// The menu is built only once; the handler on the menu catches the Click that bubbles
			// up from the generated item.
			if (this.ContextMenu == null)
			{
				this.ContextMenu = new ContextMenu();
				this.ContextMenu.Items.Add("子女与配偶关联");
				this.ContextMenu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(HandleParentshipClick));
			}
			;
			this.ContextMenu.IsOpen = true;
			e.Handled = true;
		}

		/// <summary>
		/// Opens the dialog that sets, for each child of this member, which spouse is the mother.
		/// </summary>
		void HandleParentshipClick(object sender, RoutedEventArgs e)
		{
			ShellController controller = ShellController.Instance;
			Views.ParentshipDialog dialog = new Views.ParentshipDialog();
			ViewModels.ParentshipViewModel viewModel = new ViewModels.ParentshipViewModel(controller, dialog);
			viewModel.MemberNode = this;
			dialog.DataContext = viewModel;
			dialog.Owner = controller.Window;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.ShowDialog();
		}

		public virtual void Invalidate(MemberIndex index)
		{
			// Refreshed data keeps the node's current naming strategy.
			MemberIndex oldIndex = this.index;
			this.index = index;
			this.DataContext = index;
			index.NamingStrategy = oldIndex.NamingStrategy;
		}

		public virtual MemberIndex MemberIndex
		{
			get
			{
				return index;
			}
		}

		void HandleExpanded(object sender, RoutedEventArgs e)
		{
			if (this.Items.Count > 0 && this.Items.OfType<LoadingNode>().Count() > 0)
			{
				// A session supplied by the current NodeExpandingContext is borrowed and left
				// open; only a session opened here is disposed in the finally block.
				ISession session = NodeExpandingContext.Current == null ? null : NodeExpandingContext.Current.Session;
				bool disposeSession = false;
				try
				{
					if (session == null)
					{
						session = ShellController.Instance.GenealogyDb.OpenSession();
						disposeSession = true;
					}
					IList<MemberIndex> indexes = session.GetChildrenIndexes(index.Id);
					LoadChildren(indexes);
				}
				finally
				{
					if (disposeSession)
					{
						session.Dispose();
					}
				}

				
			}
			;
		}

		/// <summary>
		/// Replaces the items with one node for each child; the children take this member's
		/// naming strategy.
		/// </summary>
		void LoadChildren(IList<MemberIndex> indexes)
		{
			// Clearing first removes the placeholder. For example, three child indexes, two of
			// which have children, yield three nodes, two of them holding one placeholder each so
			// they can load on expansion.
			this.Items.Clear();
			foreach (MemberIndex childIndex in indexes)
			{
				childIndex.NamingStrategy = index.NamingStrategy;
				MemberNode childNode = new MemberNode(childIndex);
				this.Items.Add(childNode);
				if (childIndex.HasChildren)
				{
					childNode.Items.Add(new LoadingNode());
				}
				;
			}
			;
		}

		public virtual Action<MemberNode> ExpandedAction
		{
			get;
			set;
		}

		public virtual void Apply(INamingStrategy strategy)
		{
			index.NamingStrategy = strategy;
		}

	}

	/// <summary>
	/// 指示正在加载指定节点的子节点
	/// </summary>
	public class LoadingNode : TreeViewItem
	{
		LoadingIndicator loadingIndicator = new LoadingIndicator();
		static System.Windows.Style style;
		/// <summary>
		/// The style is looked up once per type; if the resource is missing, TryFindResource yields
		/// null and no style is applied.
		/// </summary>
		static LoadingNode()
		{
			style = (Style)Application.Current.TryFindResource("SmallRingLoadingIndicatorStyleKey");
		}

		public LoadingNode()
		{
			loadingIndicator.SpeedRatio = 0.7;
			loadingIndicator.IsActive = false;
			loadingIndicator.VerticalAlignment = VerticalAlignment.Center;
			loadingIndicator.Style = style;
			this.Header = loadingIndicator;
			this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(HandleIsVisibleChanged);
		}

		/// <summary>
		/// The indicator is active only while the placeholder is visible, so its animation runs
		/// only when it can be seen.
		/// </summary>
		void HandleIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			loadingIndicator.IsActive = this.IsVisible;
		}
	}
}
