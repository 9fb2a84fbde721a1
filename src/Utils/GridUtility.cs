/*
 * Selects a DataGrid row by index and requires full-row selection and an index from 0 to
 * Items.Count - 1, so an empty grid always throws. When the row container has not been generated
 * yet, as with a virtualised row out of view, it scrolls the item into view and asks the generator
 * again.
 */
using System;
using System.Windows.Controls;

namespace LorneTro.Utils
{
    static class GridUtility
    {
        public static void SelectRowByIndex(DataGrid dataGrid, int rowIndex)
        {
            if (!dataGrid.SelectionUnit.Equals(DataGridSelectionUnit.FullRow))
            {
                throw new ArgumentException("The SelectionUnit of the DataGrid must be set to FullRow.");
            }

            if (rowIndex < 0 || rowIndex > (dataGrid.Items.Count - 1))
            {
                throw new ArgumentException(string.Format("{0} is an invalid row index.", rowIndex));
            }

            var item = dataGrid.Items[rowIndex];
            dataGrid.SelectedItem = item;

            var row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row == null)
            {
                dataGrid.ScrollIntoView(item);

                row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            }

        }
    }
}
