/*
 * Backs the delete dialog. The two delete choices record the chosen DeletionMode in Result and
 * close the dialog with a true result. Cancel closes it with a null result and leaves Result
 * unset.
 */
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Views;

namespace LorneTro.ViewModels
{
    class DeleteViewModel
    {
        private readonly DeleteDialog dialog;
        public DeleteViewModel(DeleteDialog dialog)
        {
            this.dialog = dialog;
            this.DeleteAndMoveCommand = new Command(() =>
            {
                Result = DeletionMode.DeleteAndMove;
                dialog.DialogResult = true;
                dialog.Close();
            });
            this.DeleteAllCommand = new Command(() =>
            {
                Result = DeletionMode.DeleteAll;
                dialog.DialogResult = true;
                dialog.Close();
            });
            this.CancelCommand = new Command(() =>
            {
                dialog.DialogResult = null;
                dialog.Close();
            });
        }

        /// <summary>
        /// Result keeps its default value when the dialog is cancelled, so callers should read it
        /// only after a true dialog result.
        /// </summary>
        public DeletionMode Result { get; set; }

        public virtual ICommand DeleteAndMoveCommand { get; }
        public virtual ICommand DeleteAllCommand { get; }
        public virtual ICommand CancelCommand { get; }
    }
}
