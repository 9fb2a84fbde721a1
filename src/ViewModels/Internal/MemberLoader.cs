/*
 * Fills a WPF TreeView with member nodes on demand. Each load asks IMemberIndexProvider for index
 * entries on a worker task, then queues node creation onto the view's dispatcher, because tree
 * items may only be touched on the UI thread. A node whose entry has children starts with a
 * LoadingNode placeholder and an Expanded handler. The first expansion replaces the placeholder
 * with real children and detaches the handler. The optional callbacks run on the dispatcher once
 * the worker task ends, and the Failed variants receive the task's exception.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using LorneTro.Controls;
using LorneTro.Data;
using LorneTro.Models;

namespace LorneTro.ViewModels.Internal
{
    class MemberLoader
    {
        private readonly System.Windows.Controls.TreeView treeView;
        private readonly IMemberIndexProvider indexProvider;
        public MemberLoader(System.Windows.Controls.TreeView treeView,
            IMemberIndexProvider indexProvider)
        {
            this.treeView = treeView;
            this.indexProvider = indexProvider;
        }

        public virtual Action Completed { get; set; }
        public virtual Action Success { get; set; }
        public virtual Action<Exception> Failed { get; set; }

        public virtual Action LoadChildrenCompleted { get; set; }
        public virtual Action<Exception> LoadChildrenFailed { get; set; }

        public virtual void Load()
        {
            // Tree View
            this.treeView.Items.Clear();

            var dispatcher = treeView.Dispatcher;
            var t = Task.Factory.StartNew(() =>
            {

                var members = indexProvider.GetMemberIndexes();

                Action action = () =>
                {
                    // members was fetched on the worker; this action only builds nodes from it.
                    foreach (var item in members)
                    {
                        this.treeView.Items.Add(this.CreateMemberNode(item));
                    }
                };

                // action()时需要在主线程启动线程加载
                dispatcher.BeginInvoke(action);
            }).ContinueWith(next =>
            {
                if (null != Completed)
                {
                    // Completed is invoked whether or not the fetch failed, and before Success or
                    // Failed.
                    dispatcher.Invoke(this.Completed);
                }
                // Only exceptions from GetMemberIndexes fault the task. An exception thrown while
                // building nodes happens later on the dispatcher and never reaches Failed.
                if (!next.IsFaulted)
                {
                    if (null != Success)
                    {
                        dispatcher.Invoke(Success);
                    }
                }
                else if (null != this.Failed)
                {
                    // next.Exception is the AggregateException wrapping what the provider threw.
                    dispatcher.Invoke(this.Failed, next.Exception);
                 }
            });
        }

        private MemberNode CreateMemberNode(MemberIndex item)
        {
            var childNode = new MemberNode(item);
            childNode.DataContext = item;
            // The placeholder gives the node an expander before any children are fetched; loading
            // later removes it with Items.Clear.
            if (item.HasChildren)
            {
                childNode.Expanded += this.HandleExpanded;
                childNode.Items.Add(new LoadingNode());
            }
            return childNode;
        }

        public virtual void ExpandAndSelectChild(MemberNode node, int id)
        {
            // Detached first so that setting IsExpanded below does not also start HandleExpanded's
            // fetch of the same children.
            node.Expanded -= this.HandleExpanded;

            // node是跨界面调用
            MemberIndex vm = node.DataContext as MemberIndex;

            var dispatcher = node.Dispatcher;
            var t = Task.Factory.StartNew(() =>
            {
                // vm is read inside the task, so a node whose DataContext is not a MemberIndex
                // fails here and reports through LoadChildrenFailed.
                var members = indexProvider.GetMemberIndexes(vm.Id);

                Action action = () =>
                {
                    node.Items.Clear();
                    MemberNode selectedNode = null;
                    foreach (var item in members)
                    {
                        var childNode = this.CreateMemberNode(item);
                        // Only the first child with the matching id is selected. If none matches,
                        // the node still expands but nothing is selected.
                        if (null == selectedNode && item.Id == id)
                        {
                            selectedNode = childNode;
                        }
                        node.Items.Add(childNode);
                    }

                    // 这里添加节点时不用考虑执行地方，添加完后再置为展开
                    node.IsExpanded = true;
                    if (null != selectedNode)
                    {
                        selectedNode.IsSelected = true;
                        selectedNode.BringIntoView();
                    }
                };

                // action()时需要在主线程启动线程加载
                dispatcher.BeginInvoke(action);
            }).ContinueWith(next =>
            {
                if (null != LoadChildrenCompleted)
                {
                    dispatcher.Invoke(LoadChildrenCompleted);
                }
                if (next.IsFaulted)
                {
                    if (null != this.LoadChildrenFailed)
                    {
                        dispatcher.Invoke(this.LoadChildrenFailed, next.Exception);
                    }
                }
            });
        }

        private void HandleExpanded(object sender, System.Windows.RoutedEventArgs e)
        {
            // sender is the node the handler was attached to, so the fetch is for that node's own
            // children.
            var currentNode = sender as MemberNode;
            MemberIndex vm = currentNode.DataContext as MemberIndex;

            var dispatcher = currentNode.Dispatcher;

            var t = Task.Factory.StartNew(() =>
            {
                var members = this.indexProvider.GetMemberIndexes(vm.Id);

                Action action = () =>
                {
                    currentNode.Items.Clear();
                    foreach (var item in members)
                    {
                        var childNode = this.CreateMemberNode(item);
                        currentNode.Items.Add(childNode);
                    }

                    // Detaching after the children are added makes later collapse-and-expand
                    // cycles reuse the loaded items instead of fetching them again.
                    currentNode.Expanded -= this.HandleExpanded;
                };

                // action()时需要在主线程启动线程加载
                dispatcher.BeginInvoke(action);
                
            }).ContinueWith(next =>
            {
                if (null != LoadChildrenCompleted)
                {
                    dispatcher.Invoke(LoadChildrenCompleted);
                }
                if (next.IsFaulted)
                {
                    if (null != this.LoadChildrenFailed)
                    {
                        dispatcher.Invoke(this.LoadChildrenFailed, next.Exception);
                    }
                }
            });

        }
    }
}
