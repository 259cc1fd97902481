/*
 * Code-behind for an energy maintenance user control whose constructor only calls
 * InitializeComponent to build the XAML content, adding no further behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Helpers;
using Braroren.Selneren.UI.Controls;

namespace Braroren.Selneren.UI.Views.Maintenance
{
/// <summary>
/// Logique d'interaction pour SettingsMaintenanceEnergyView.xaml
/// </summary>
public partial class SettingsMaintenanceEnergyView : UserControl
{
    public SettingsMaintenanceEnergyView()
    {
        this.InitializeComponent();
    }
}
}
