/*
 * Code-behind for a WPF user control whose constructor only loads the content declared in its XAML
 * markup.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Components
{
    /// <summary>
    /// Interaction logic for SettingsMaintenanceEraseHistoryControlView.xaml
    /// </summary>
    public partial class SettingsMaintenanceEraseHistoryControlView : UserControl
    {
        public SettingsMaintenanceEraseHistoryControlView()
        {
            // This loads the XAML markup. Until it returns, the control has no child elements.
            InitializeComponent();
        }
    }
}
