/*
 * Adds two mouse behaviours to the device-settings DataGrid. A click on the inner grid outside the
 * single selected row clears that selection, using the DataGrid recorded at the last selection
 * change. Row enter and leave handlers set the view model's HoveredDevice to the row's
 * DeviceSetting and back to null, so the DataContext is expected to be a
 * CommissioningDeviceSettingsViewModel.
 */
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningDeviceSettingsView.xaml
    /// </summary>
    public partial class CommissioningDeviceSettingsView : UserControl
    {
        private DataGrid _previousItem;

        public CommissioningDeviceSettingsView()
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
            if (dg != null && dg.SelectedItems != null && dg.SelectedItems.Count == 1)
            {
                var row = dg.ItemContainerGenerator.ContainerFromItem(dg.SelectedItem) as DataGridRow;
                if (row != null && !row.IsMouseOver)
                {
                    row.IsSelected = false;
                }
            }
        }

        private void DataGridRow_Enter(object sender, MouseEventArgs e)
        {

            var type = sender.GetType();
            // The exact type comparison skips any sender that is not precisely DataGridRow, and
            // the row's DataContext must be exactly DeviceSetting, not a derived type.
            if (type != typeof(DataGridRow))
            {
                return;
            }
            var dsPar = ((DataGridRow)sender).DataContext;
            if (typeof(DeviceSetting) == dsPar.GetType() && DataContext != null)
            {
                var ds = (DeviceSetting)dsPar;
                if (ds != null)
                {
                    // This is a direct cast, so a DataContext of any other type throws here
                    // instead of being skipped.
                    var vm = (CommissioningDeviceSettingsViewModel)DataContext;
                    if (vm != null)
                    {
                        vm.HoveredDevice = ds;
                    }
                }
            }
        }

        private void DataGridRow_Leave(object sender, MouseEventArgs e)
        {
            var type = sender.GetType();
            if (type != typeof(DataGridRow))
            {
                return;
            }
            var dsPar = ((DataGridRow)sender).DataContext;
            if (typeof(DeviceSetting) == dsPar.GetType() && DataContext != null)
            {
                var ds = (DeviceSetting)dsPar;
                if (ds != null)
                {
                    var vm = (CommissioningDeviceSettingsViewModel)DataContext;
                    if (vm != null)
                    {
                        // Sets HoveredDevice to null without checking that it still holds this
                        // row's setting; entering another row sets it again when that row's enter
                        // handler runs.
                        vm.HoveredDevice = null;
                    }
                }
            }
        }
    }
}
