/*
 * Clears a DataGrid row's selection when the user clicks elsewhere in the inner grid. The
 * selection-changed handler records which DataGrid last raised it, and the click handler reads
 * that field, so clicks do nothing until some selection change has occurred.
 */
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningDeviceSettingsEnergyView.xaml
    /// </summary>
    public partial class CommissioningDeviceSettingsEnergyView : UserControl
    {
        private DataGrid _previousItem;

        public CommissioningDeviceSettingsEnergyView()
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
            // Acts only with exactly one item selected. The row container can be null when the row
            // has not been generated, and a click over the selected row itself keeps it selected.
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
