/*
 * Prints a WPF paginated document through the WPF print dialog, and only after the user confirms;
 * a null or false dialog result prints nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LorneTro.Typographics.Utils
{
    static class PrinterHelper
    {
        public static void Print(IDocumentPaginatorSource documentPaginatorSource, string description = null)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                dialog.PrintDocument(documentPaginatorSource.DocumentPaginator, description);
            }
        }
    }
}
