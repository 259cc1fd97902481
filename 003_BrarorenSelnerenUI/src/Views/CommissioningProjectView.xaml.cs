using Braroren.Selneren.UI.DTOs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningProjectView.xaml
    /// </summary>
    public partial class CommissioningProjectView : UserControl
    {
        public CommissioningProjectView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enter or Right arrow expands the selected hierarchical row. The event is not marked
        /// handled, so the grid's own handling of those keys still runs afterwards.
        /// </summary>
        private void dg_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Right)
            {
                // Rows whose item is not a DataGridHierarchialDataModel are ignored.
                if (dg.SelectedItem is DataGridHierarchialDataModel selected)
                {
                    selected.IsExpanded = true;
                }
            }
        }

    }
}
