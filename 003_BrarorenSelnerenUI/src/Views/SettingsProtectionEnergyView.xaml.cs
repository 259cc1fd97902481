using Braroren.Selneren.UI.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SettingsProtectionEnergyView.xaml
    /// </summary>
    public partial class SettingsProtectionEnergyView : UserControl
    {
        public SettingsProtectionEnergyView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Remembers the grid whose selection last changed, so a click elsewhere in the view can
        /// act on it. A sender that is not a DataGrid stores null, which the click handler then
        /// ignores.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var grid = sender as DataGrid;
            _previousItem = grid;
        }

        private void InnerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single selected row is cleared, and only when the pointer is not over that
            // row, so clicking empty space deselects while clicking the row itself keeps it
            // selected.
            var grid = _previousItem;
            if (grid != null &&
                grid.SelectedItems != null && grid.SelectedItems.Count == 1)
            {
                // ContainerFromItem returns null when the row has no generated container, such as
                // a virtualised row scrolled out of view; that case is skipped.
                var row_clicked = grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem) as DataGridRow;
                if (row_clicked != null && !row_clicked.IsMouseOver)
                {
                    row_clicked.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Any mouse down in the view drops keyboard focus, which moves focus out of whichever
        /// field held it.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Input.Keyboard.ClearFocus();
        }

        /// <summary>
        /// A row's on/off (or curve) choice hands the row to MakeSettingsEnableCommand, which
        /// enables or disables the rows of its protection group. The event is kept from the grid.
        /// </summary>
        private void SettingOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            (DataContext as SettingsProtectionEnergyViewModel)?.MakeSettingsEnableCommand.Execute(((ComboBox)sender).DataContext);
        }

        private DataGrid _previousItem;
    }
}
