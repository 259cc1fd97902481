/*
 * Code-behind for a WPF user control whose constructor loads the XAML-defined layout through
 * InitializeComponent and does nothing more.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SettingsMaintenanceConfirmationView.xaml
    /// </summary>
    public partial class SettingsMaintenanceConfirmationView : UserControl
    {
        public SettingsMaintenanceConfirmationView()
        {
            InitializeComponent();
        }
    }
}
