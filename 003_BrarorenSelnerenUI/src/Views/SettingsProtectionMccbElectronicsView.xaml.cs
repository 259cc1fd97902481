/*
 * Keeps this view's settings grids tidy and tells the view model which device row the pointer is
 * over. DataGrid_SelectionChanged stores the grid whose selection last changed in _previousItem,
 * and InnerGrid_MouseLeftButtonDown reads it back, so no click deselects anything until some grid
 * has raised a selection change. DataGridRow_Enter sets HoveredDevice on
 * SettingsProtectionMccbElectronicsViewModel to the row's DeviceSetting, and DataGridRow_Leave
 * sets it back to null.
 */
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SettingsProtectionMccbElectronicsView.xaml
    /// </summary>
    public partial class SettingsProtectionMccbElectronicsView : UserControl
    {
        /// <summary>
        /// Last grid to raise SelectionChanged. It stays set after its selection empties, and the
        /// count check in the click handler covers that case.
        /// </summary>
        private DataGrid _previousItem;

        public SettingsProtectionMccbElectronicsView()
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
                // This can be null when the row has not been generated, for example when it is
                // virtualized out of view.
                var row_clicked = grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem) as DataGridRow;

                // A click with the pointer off the selected row drops the selection, so clicking
                // empty space in the inner grid deselects.
                if (row_clicked != null && !row_clicked.IsMouseOver)
                {
                    row_clicked.IsSelected = false;
                }

            }
        }


        private void DataGridRow_Enter(object sender, MouseEventArgs e)
        {
            if (sender.GetType() != typeof(DataGridRow))
            {
                return;
            }
            object dataContext = ((DataGridRow)sender).DataContext;
            // Exact type test: only rows bound to a DeviceSetting, and not to a derived type,
            // change the hovered device.
            if (typeof(DeviceSetting) != dataContext.GetType())
            {
                return;
            }
            if (this.DataContext == null)
            {
                return;
            }
            var model = (DeviceSetting)dataContext;
            if (model == null)
            {
                return;
            }
            var viewmodel = (SettingsProtectionMccbElectronicsViewModel)this.DataContext;
            if (viewmodel == null)
            {
                return;
            }
            viewmodel.HoveredDevice = model;
        }

        private void DataGridRow_Leave(object sender, MouseEventArgs e)
        {
            if (sender.GetType() != typeof(DataGridRow))
            {
                return;
            }
            object dataContext = ((DataGridRow)sender).DataContext;
            if (typeof(DeviceSetting) != dataContext.GetType())
            {
                return;
            }
            if (this.DataContext == null)
            {
                return;
            }
            var model = (DeviceSetting)dataContext;
            if (model == null)
            {
                return;
            }
            var viewmodel = (SettingsProtectionMccbElectronicsViewModel)this.DataContext;
            if (viewmodel == null)
            {
                return;
            }
            // No device counts as hovered until another row's Enter sets one.
            viewmodel.HoveredDevice = null;
        }
    }
}
