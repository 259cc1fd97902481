/*
 * Code-behind for this component does nothing beyond InitializeComponent, which builds the
 * controls its XAML declares.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Components
{
    /// <summary>
    /// Interaction logic for MaintenanceLogMaintenanceControlView.xaml
    /// </summary>
    public partial class MaintenanceLogMaintenanceControlView : UserControl
    {
        public MaintenanceLogMaintenanceControlView()
        {
            InitializeComponent();
        }
    }
}
