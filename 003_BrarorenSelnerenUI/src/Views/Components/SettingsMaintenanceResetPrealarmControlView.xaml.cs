/*
 * Code-behind for a WPF user control. Its single constructor loads the markup, and there is no
 * other logic here.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Components
{
    /// <summary>
    /// Interaction logic for SettingsMaintenanceResetPrealarmControlView.xaml
    /// </summary>
    public partial class SettingsMaintenanceResetPrealarmControlView : UserControl
    {
        public SettingsMaintenanceResetPrealarmControlView()
        {
            // InitializeComponent builds the control from its XAML. Fields for named elements are
            // set here, so they are not available before this call.
            InitializeComponent();
        }
    }
}
