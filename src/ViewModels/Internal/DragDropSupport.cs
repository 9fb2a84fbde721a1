/*
 * Adds internal drag-and-drop of member nodes to a WPF TreeView. A left-button press records a
 * start point. Once the mouse moves past the system drag thresholds, the selected item is wrapped
 * in a DataObject under the custom format "inadt" and a modal drag starts. On drop, the node under
 * the pointer decides the target collection and insert index, and the move is handed to
 * DropHandler as a DropInfo; this class never moves items itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;
using LorneTro.Controls;

namespace LorneTro.ViewModels.Internal
{
    class DragDropSupport
    {
        Point startPoint;
        bool isDragging;
        private readonly TreeView view;

        /// <summary>
        /// Hooks the preview (tunnelling) mouse events so the view sees presses and moves before
        /// its items can handle them.
        /// </summary>
        public DragDropSupport(TreeView view)
        {
            this.view = view;
            this.view.AllowDrop = true;

            this.view.DragEnter += this.HandleDragEnter;
            this.view.Drop += this.HanleDrop;
            this.view.PreviewMouseMove += this.HandlePreviewMouseMove;
            this.view.PreviewMouseLeftButtonDown += this.HandlePreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// Receives the dropped tree items.
        /// </summary>
        public virtual IDropTarget DropHandler { get; set; }

        /// <summary>
        /// Dropped on the upper or lower quarter of a node's header, the item goes before or after
        /// that node; dropped on the rest of the header, it becomes the node's last child; dropped
        /// below all nodes, it becomes the last top-level node. A node is never dropped into
        /// itself or its own descendants.
        /// </summary>
        private void HanleDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("inadt"))
            {
                var data = e.Data.GetData("inadt") as MemberNode;
                if (data == null || this.DropHandler == null)
                    return;
                // Climbs the visual tree from the element actually hit to the nearest MemberNode.
                // Reaching the root without finding one leaves target null, which means the drop
                // landed below all nodes.
                DependencyObject element = e.OriginalSource as DependencyObject;
                while (element != null && !(element is MemberNode))
                {
                    element = VisualTreeHelper.GetParent(element);
                }
                var target = element as MemberNode;
                ItemsControl targetParent = this.view;
                int insertIndex = this.view.Items.Count;
                if (target != null)
                {
                    // Walks the logical parents of the target. Finding the dragged node among them
                    // means the drop would put it inside itself, so the drop is ignored.
                    for (var node = target; node != null; node = node.Parent as MemberNode)
                    {
                        if (node == data)
                            return;
                    }
                    var header = (FrameworkElement)target.Header;
                    double y = e.GetPosition(header).Y;
                    // For example, with a 20-pixel header, y below 5 inserts before the target, y
                    // above 15 inserts after it, and 5 to 15 makes it the last child.
                    if (y < header.ActualHeight / 4 || y > header.ActualHeight * 3 / 4)
                    {
                        // A top-level node's Parent is the TreeView itself, so this cast still
                        // yields an ItemsControl.
                        targetParent = (ItemsControl)target.Parent;
                        insertIndex = targetParent.Items.IndexOf(target) + (y < header.ActualHeight / 4 ? 0 : 1);
                    }
                    else
                    {
                        targetParent = target;
                        insertIndex = target.Items.Count;
                    }
                }
                var sourceParent = (ItemsControl)data.Parent;
                // The index is computed against the target collection as it stands, which still
                // contains the dragged node when source and target share a parent.
                this.DropHandler.Drop(new DropInfo(data, sourceParent.Items, targetParent.Items, insertIndex));
            }
        }

        private void HandleDragEnter(object sender, DragEventArgs e)
        {
            // Refuses the drag when it carries no "inadt" data or when the event's source is the
            // handling view itself.
            if (!e.Data.GetDataPresent("inadt") || sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        public virtual bool IsDragging
        {
            get { return this.isDragging; }
        }

        private void HandlePreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A right-button move starts a drag only when none is running, so the modal DoDragDrop
            // loop is not entered twice. The distance is always measured from the last left-button
            // press, since only that event updates startPoint.
            if (e.LeftButton == MouseButtonState.Pressed ||
                (e.RightButton == MouseButtonState.Pressed && !isDragging))
            {
                Point currentPosition = e.GetPosition(null);

                if (Math.Abs(currentPosition.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentPosition.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    StartDrag(e);
                }
            }
        }

        private void HandlePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        private void StartDrag(MouseEventArgs e)
        {
            // DoDragDrop blocks until the drop or cancel finishes, so IsDragging is true for
            // exactly the length of that call. With nothing selected no drag starts, and the flag
            // just goes true and back to false.
            isDragging = true;
            object item = this.view.SelectedItem;

            DataObject data = null;
            if (item != null)
                data = new DataObject("inadt", item);

            if (data != null)
            {
                DragDropEffects effects = DragDropEffects.Move;
                // A right-button drag offers every effect instead of Move only.
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    effects = DragDropEffects.All;
                }
                DragDrop.DoDragDrop(this.view, data, effects);
            }

            isDragging = false;
        }
    }
}
