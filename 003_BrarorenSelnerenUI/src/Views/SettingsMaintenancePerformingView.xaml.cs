/*
 * WPF user control code-behind; the constructor calls InitializeComponent to build the XAML
 * content and this code-behind adds nothing more.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SettingsMaintenancePerformingView.xaml
    /// </summary>
    public partial class SettingsMaintenancePerformingView : UserControl
    {
        public SettingsMaintenancePerformingView()
        {
            InitializeComponent();
        }
    }
}
