/*
 * Clears the selected row of the grid whose selection last changed when the inner grid is clicked
 * away from that row. _previousItem links the two handlers and stays null until the first
 * selection change.
 */
using Braroren.Selneren.UI.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SettingsProtectionView.xaml
    /// </summary>
    public partial class SettingsProtectionView : UserControl
    {
        private DataGrid _previousItem;

        public SettingsProtectionView()
        {
            InitializeComponent();
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var grid = sender as DataGrid;
            _previousItem = grid;
        }

        private void InnerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var grid = _previousItem;
            if (grid != null &&
                grid.SelectedItems != null && grid.SelectedItems.Count == 1)
            {
                var row_clicked = grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem) as DataGridRow;
                // Deselects only when the pointer is off the selected row, so a click on that row
                // keeps it.
                if (row_clicked != null && !row_clicked.IsMouseOver)
                {
                    row_clicked.IsSelected = false;
                }
            }
        }
    }
}
