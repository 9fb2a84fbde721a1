using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorneTro.Controllers;
using LorneTro.Controls;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Utils;
using LorneTro.ViewModels.Internal;

namespace LorneTro.ViewModels
{
    /// <summary>
    /// The family tree on the left of the shell: the top-level ancestors of the open file, each a
    /// MemberNode that loads its children on first expand. Selecting a node hands it to the
    /// controller, which loads it into the member editor.
    /// </summary>
    public class FamilyTreeViewModel : BaseViewModel
    {
        private readonly IShellController controller;
        private TreeView view;
        private MemberNode selectedNode;
        private DefaultNamingStrategy namingStrategy = new DefaultNamingStrategy();

        public FamilyTreeViewModel(IShellController controller)
        {
            this.controller = controller;
        }

        public virtual TreeView View
        {
            get { return this.view; }
        }

        /// <summary>
        /// The top-level nodes, one for each ancestor of the open file.
        /// </summary>
        public virtual ItemCollection Ancestors
        {
            get { return this.view.Items; }
        }

        /// <summary>
        /// Kept from the selection event, so worker threads can read it without touching the view.
        /// </summary>
        public virtual MemberNode SelectedNode
        {
            get { return this.selectedNode; }
        }

        public virtual bool HasOrdinal
        {
            get { return this.namingStrategy.HasOrdinal; }
            set
            {
                if (this.namingStrategy.HasOrdinal == value)
                    return;
                this.SetNamingStrategy(value, this.namingStrategy.HasSpouseName);
                this.OnPropertyChanged("HasOrdinal");
            }
        }

        public virtual bool HasSpouseName
        {
            get { return this.namingStrategy.HasSpouseName; }
            set
            {
                if (this.namingStrategy.HasSpouseName == value)
                    return;
                this.SetNamingStrategy(this.namingStrategy.HasOrdinal, value);
                this.OnPropertyChanged("HasSpouseName");
            }
        }

        /// <summary>
        /// A new strategy object is applied to every loaded node, because MemberIndex refreshes
        /// FullName only when it is given a different strategy.
        /// </summary>
        private void SetNamingStrategy(bool hasOrdinal, bool hasSpouseName)
        {
            this.namingStrategy = new DefaultNamingStrategy { HasOrdinal = hasOrdinal, HasSpouseName = hasSpouseName };
            if (this.view != null)
            {
                this.Apply(this.view.Items);
            }
        }

        private void Apply(ItemCollection items)
        {
            foreach (var node in items.OfType<MemberNode>())
            {
                node.Apply(this.namingStrategy);
                this.Apply(node.Items);
            }
        }

        public virtual void SetTreeView(TreeView view)
        {
            this.view = view;
            view.SelectedItemChanged += this.HandleSelectedItemChanged;
            new TreeViewBehavior().Attach(view);
            new DragDropSupport(view) { DropHandler = new PedigreeDropHandler(this.controller) };
        }

        private void HandleSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.selectedNode = e.NewValue as MemberNode;
            this.OnPropertyChanged("SelectedNode");
            this.controller.Edit(this.selectedNode);
        }

        /// <summary>
        /// Replaces the tree with one node for each root member; a member with children gets a
        /// LoadingNode so that it shows an expander.
        /// </summary>
        public virtual void Load(IEnumerable<MemberIndex> rootMembers)
        {
            this.view.Items.Clear();
            foreach (var index in rootMembers)
            {
                index.NamingStrategy = this.namingStrategy;
                var node = new MemberNode(index);
                this.view.Items.Add(node);
                if (index.HasChildren)
                {
                    node.Items.Add(new LoadingNode());
                }
            }
        }

        /// <summary>
        /// Reads the ancestors of the open file on a worker thread and loads them on the window
        /// thread.
        /// </summary>
        public virtual void LoadAsync()
        {
            var db = this.controller.GenealogyDb;
            this.controller.BeginAction(monitor =>
            {
                IList<MemberIndex> ancestors = null;
                using (ISession session = db.OpenSession())
                {
                    ancestors = session.GetAncestorIndexes();
                }
                this.controller.Invoke(() => this.Load(ancestors));
            }, "加载家谱目录");
        }

        /// <summary>
        /// Reloads the children of the node from the file, expands it and selects the child with
        /// the given id.
        /// </summary>
        public virtual void LoadChildrenAndSelectAsync(MemberNode node, int id)
        {
            this.ResetNodeState(node);
            node.EnsureChildrenLoadedAsync(() =>
            {
                node.IsExpanded = true;
                this.Select(node.Items.OfType<MemberNode>().FirstOrDefault(x => x.MemberIndex.Id == id));
            });
        }

        /// <summary>
        /// Finds the member's line from its top-level ancestor on a worker thread, then expands
        /// the tree down that line and selects the member.
        /// </summary>
        public virtual void FindAndSelectAsync(int id)
        {
            var db = this.controller.GenealogyDb;
            this.controller.BeginAction(monitor =>
            {
                var line = new List<int>();
                using (ISession session = db.OpenSession())
                {
                    // A parent id of 0 means no parent, as in GetAncestorIndexes.
                    int? current = id;
                    while (current.HasValue && current.Value != 0)
                    {
                        line.Insert(0, current.Value);
                        current = session.GetParentId(current.Value);
                    }
                }
                this.controller.Invoke(() =>
                {
                    using (ISession session = db.OpenSession())
                    {
                        MemberNode node = null;
                        var items = this.view.Items;
                        foreach (var memberId in line)
                        {
                            if (node != null)
                            {
                                node.EnsureChildrenLoaded(session);
                                node.IsExpanded = true;
                                items = node.Items;
                            }
                            node = items.OfType<MemberNode>().FirstOrDefault(x => x.MemberIndex.Id == memberId);
                            if (node == null)
                                return;
                        }
                        this.Select(node);
                    }
                });
            }, "查找成员");
        }

        private void Select(MemberNode node)
        {
            if (node != null)
            {
                node.IsSelected = true;
                node.BringIntoView();
            }
        }

        /// <summary>
        /// Collapses the node and drops its loaded children, so that they are read again on the
        /// next expand.
        /// </summary>
        public virtual void ResetNodeState(MemberNode node)
        {
            var hasChildren = node.Items.Count > 0;
            node.IsExpanded = false;
            node.Items.Clear();
            if (hasChildren)
            {
                node.Items.Add(new LoadingNode());
            }
        }

        /// <summary>
        /// Empties the tree when the file is closed.
        /// </summary>
        public virtual void Reset()
        {
            this.view.Items.Clear();
            this.selectedNode = null;
        }
    }
}
