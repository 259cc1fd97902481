/*
 * Handles two pieces of data grid behaviour in the view itself: it clears a grid's single selected
 * row when the user clicks elsewhere, and it reports the DeviceSetting under the mouse to the view
 * model's HoveredDevice. The selection handler remembers the last grid in _previousItem, and the
 * mouse-down handler reads that field later.
 */
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views
{
    public partial class SettingsProtectionBasicView : UserControl
    {
        /// <summary>
        /// Holds the last grid that raised SelectionChanged and stays null until a selection change
        /// occurs.
        /// </summary>
        private DataGrid _previousItem = null;

        public SettingsProtectionBasicView()
        {
            InitializeComponent();
        }


        // They are used to automatically deselect rows in datagrid when user clicks outside the datagrid
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For a sender other than a DataGrid this gives null, which turns deselection off
            // until the next grid selection change.
            var dataGrid = sender as DataGrid;
            _previousItem = dataGrid;
        }

        private void InnerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handler acts only when exactly one row is selected and leaves selections of
            // several rows as they are.
            if (_previousItem != null && _previousItem.SelectedItems != null && _previousItem.SelectedItems.Count == 1)
            {
                // ContainerFromItem returns null when no row container has been generated for the
                // item, and then nothing is deselected.
                var row = _previousItem.ItemContainerGenerator.ContainerFromItem(_previousItem.SelectedItem) as DataGridRow;
                // A click on the selected row itself keeps it selected.
                if (row != null && !row.IsMouseOver)
                {
                    row.IsSelected = false;
                }
            }
        }




        // They are used to create a hover effect on a datagridrow
        private void DataGridRow_Enter(object sender, MouseEventArgs e)
        {
            // The check uses the exact type, so subclasses of DataGridRow are ignored.
            if (sender.GetType() != typeof(DataGridRow)) return;

            var r = (sender as DataGridRow).DataContext;
            if (typeof(DeviceSetting) == r.GetType())
            {
                if (this.DataContext != null)
                {
                    DeviceSetting deviceSetting = (DeviceSetting)r;
                    if (deviceSetting != null)
                    {
                        // This cast throws if the view's DataContext is of another type, so the
                        // view must be bound to a SettingsProtectionBasicViewModel.
                        SettingsProtectionBasicViewModel viewSettingsProtectionBasicViewModel = (SettingsProtectionBasicViewModel)this.DataContext;
                        if (viewSettingsProtectionBasicViewModel != null)
                        {
                            viewSettingsProtectionBasicViewModel.HoveredDevice = deviceSetting;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the same checks as DataGridRow_Enter, but sets HoveredDevice back to null when the
        /// pointer leaves a DeviceSetting row.
        /// </summary>
        private void DataGridRow_Leave(object sender, MouseEventArgs e)
        {
            if (sender.GetType() != typeof(DataGridRow)) return;

            var r = (sender as DataGridRow).DataContext;
            if (typeof(DeviceSetting) == r.GetType())
            {
                if (this.DataContext != null)
                {
                    DeviceSetting deviceSetting = (DeviceSetting)r;
                    if (deviceSetting != null)
                    {
                        SettingsProtectionBasicViewModel viewSettingsProtectionBasicViewModel = (SettingsProtectionBasicViewModel)this.DataContext;
                        if (viewSettingsProtectionBasicViewModel != null)
                        {
                            viewSettingsProtectionBasicViewModel.HoveredDevice = null;
                        }
                    }
                }
            }
        }
    }
}
