/*
 * Code-behind for the configuration save warning popup whose constructor only builds its XAML
 * content.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Popups
{
/// <summary>
/// Logique d'interaction pour SaveSettingsConfigurationWarningView.xaml
/// </summary>
public partial class SaveSettingsConfigurationWarningView : UserControl
{
    public SaveSettingsConfigurationWarningView()
    {
        this.InitializeComponent();
    }
}
}
