/*
 * Clears a single selected row when a click on the inner grid falls outside it, sends each row's
 * on/off choice to the view model, and takes keyboard focus away on any mouse press in the
 * control. _previousItem carries the grid from DataGrid_SelectionChanged to
 * InnerGrid_MouseLeftButtonDown.
 */
using Braroren.Selneren.UI.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SettingsProtectionMccbSmartView.xaml
    /// </summary>
    public partial class SettingsProtectionMccbSmartView : UserControl
    {
        /// <summary>
        /// Set by DataGrid_SelectionChanged and null until a grid's selection first changes, so
        /// earlier clicks deselect nothing.
        /// </summary>
        private DataGrid _previousItem;

        /// <summary>
        /// A row's on/off choice hands the row to MakeSettingsEnableCommand, which enables or
        /// disables the other rows of its protection. The event is kept from the grid.
        /// </summary>
        private void SettingOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            (DataContext as SettingsProtectionMccbSmartViewModel)?.MakeSettingsEnableCommand.Execute(((ComboBox)sender).DataContext);
        }

        public SettingsProtectionMccbSmartView()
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
            // Only a single selected row is cleared. With none or several selected, the click
            // leaves the selection alone.
            if (grid != null &&
                grid.SelectedItems != null && grid.SelectedItems.Count == 1)
            {
                var row_clicked = grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem) as DataGridRow;

                if (row_clicked != null && !row_clicked.IsMouseOver)
                {
                    row_clicked.IsSelected = false;
                }

            }
        }

        /// <summary>
        /// Any mouse press in the control takes keyboard focus away from whichever element held it.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Input.Keyboard.ClearFocus();
        }
    }
}
