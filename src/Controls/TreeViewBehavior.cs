/*
 * Attached to a TreeView, tracks the selected item and lets the Open and Close application
 * commands expand or collapse it. Selection changes update one field, which the shared command
 * handler reads.
 */
using LorneTro.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Markup;
using LorneTro.Controllers;

namespace LorneTro.Controls
{
    public class TreeViewBehavior : Behavior<TreeView>
    {
        private TreeViewItem selectedItem;
        protected override void OnAttached()
        {
            // The handler is added on the tree itself, so selection changes anywhere in it are
            // seen.
            AssociatedObject.AddHandler(
                 TreeView.SelectedItemChangedEvent,
                 (RoutedPropertyChangedEventHandler<object>)HandleSelectedItemChanged
            );

            // Both commands share one handler, which tells them apart by the command.
            AssociatedObject.CommandBindings.Add(new CommandBinding(
                   ApplicationCommands.Open, CommandExecuted 
                ));
            AssociatedObject.CommandBindings.Add(new CommandBinding(
                  ApplicationCommands.Close, CommandExecuted
               ));
 
        }

        void HandleSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // If the new value is not a TreeViewItem, this becomes null and both commands do nothing.
            selectedItem = e.NewValue as TreeViewItem;
        }

        
        private void CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Open expands; Close, the only other command bound here, collapses.
            bool expend = e.Command == ApplicationCommands.Open;
            if (selectedItem != null)
            {
                selectedItem.IsExpanded = expend;
            };
        }
    }
}
