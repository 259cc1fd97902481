/*
 * Code-behind for the main maintenance user control whose constructor only builds its XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Braroren.Selneren.UI.Controls;
using Braroren.Selneren.UI.ViewModels;

namespace Braroren.Selneren.UI.Views.Maintenance
{
/// <summary>
/// Logique d'interaction pour SettingsMaintenanceView.xaml
/// </summary>
public partial class SettingsMaintenanceView : UserControl
{
    public SettingsMaintenanceView()
    {
        this.InitializeComponent();
    }
}
}
