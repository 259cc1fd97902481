/*
 * Code-behind for the maintenance save warning popup whose constructor only builds its XAML
 * content.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Popups
{
/// <summary>
/// Logique d'interaction pour SaveSettingsMaintenanceWarningView.xaml
/// </summary>
public partial class SaveSettingsMaintenanceWarningView : UserControl
{
    public SaveSettingsMaintenanceWarningView()
    {
        this.InitializeComponent();
    }
}
}
