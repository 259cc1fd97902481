/*
 * Code-behind for a WPF user control whose constructor only loads the XAML-defined visual tree
 * through InitializeComponent and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Components
{
/// <summary>
/// Logique d'interaction pour SettingsConfigurationCommunicationControlView.xaml
/// </summary>
public partial class SettingsConfigurationCommunicationControlView : UserControl
{
    public SettingsConfigurationCommunicationControlView()
    {
        this.InitializeComponent();
    }
}
}
