/*
 * Code-behind for a maintenance user control whose constructor only builds its XAML content
 * through InitializeComponent, with no handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Braroren.Selneren.UI.Controls;

namespace Braroren.Selneren.UI.Views.Maintenance
{
/// <summary>
/// Logique d'interaction pour SettingsMaintenanceBasicView.xaml
/// </summary>
public partial class SettingsMaintenanceBasicView : UserControl
{
    public SettingsMaintenanceBasicView()
    {
        this.InitializeComponent();
    }
}
}
