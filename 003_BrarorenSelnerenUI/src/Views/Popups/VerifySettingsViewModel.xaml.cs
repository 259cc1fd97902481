/*
 * Code-behind for the settings verification popup whose constructor only builds its XAML-defined
 * content through InitializeComponent.
 */
using System.Windows.Controls;
using Braroren.Selneren.UI.Controls;
using Braroren.Selneren.UI.ViewModels;

namespace Braroren.Selneren.UI.Views.Popups
{
/// <summary>
/// Logique d'interaction pour VerifySettingsViewModel.xaml
/// </summary>
public partial class VerifySettingsView : UserControl
{
    public VerifySettingsView()
    {
        this.InitializeComponent();
    }
}
}
