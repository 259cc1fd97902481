/*
 * Lets a click on the inner grid deselect the DataGrid row that is currently selected. The last
 * DataGrid to raise SelectionChanged is stored in a field, and the left-button handler uses it, so
 * nothing happens before a first selection.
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
    /// Interaction logic for CommissioningNoConnectionMccbTmDeviceSettingsView.xaml
    /// </summary>
    public partial class CommissioningNoConnectionMccbTmDeviceSettingsView : UserControl
    {
        private DataGrid _previousItem;

        public CommissioningNoConnectionMccbTmDeviceSettingsView()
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
            // Multi-selections and rows without a generated container are left alone; only a click
            // away from the one selected row clears its IsSelected.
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
