using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CreateDesignFiles
{
    /// <summary>
    /// Class handlers for the window's grids.
    /// </summary>
    public static class EventHelper
    {
        /// <summary>
        /// Single-click editing: a press on a cell that is not yet editing focuses and selects it,
        /// so the grid's own handling of the same press starts the edit (and ticks a check box)
        /// instead of only selecting the cell.
        /// </summary>
        public static void DataGridPreviewMouseLeftButtonDownEvent(object sender, RoutedEventArgs e)
        {
            DependencyObject element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is DataGridCell))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            DataGridCell cell = element as DataGridCell;
            if (cell == null || cell.IsEditing || cell.IsReadOnly)
            {
                return;
            }
            if (!cell.IsFocused)
            {
                cell.Focus();
            }
            if (!cell.IsSelected)
            {
                cell.IsSelected = true;
            }
        }
    }
}
