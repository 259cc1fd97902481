/*
 * Clears the selected row of a DataGrid when the inner grid is clicked outside that row. The
 * selection-changed handler keeps a reference to the grid that last changed selection, and the
 * click handler works only on that grid.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningNoConnectionDeviceSettingsView.xaml
    /// </summary>
    public partial class CommissioningNoConnectionDeviceSettingsView : UserControl
    {
        private DataGrid _previousItem;

        public CommissioningNoConnectionDeviceSettingsView()
        {
            InitializeComponent();
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var previousSelectedItem = sender as DataGrid;

            _previousItem = previousSelectedItem;
        }

        private void InnerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dg = _previousItem;
            // Requires exactly one selected item whose row container exists and is not under the
            // mouse; otherwise the click leaves the selection unchanged.
            if (dg != null && dg.SelectedItems != null && dg.SelectedItems.Count == 1)
            {
                var row = dg.ItemContainerGenerator.ContainerFromItem(dg.SelectedItem) as DataGridRow;
                if (row != null && !row.IsMouseOver)
                {
                    row.IsSelected = false;
                }
            }
        }
    }
}
