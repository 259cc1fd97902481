/*
 * Code-behind for this component holds no logic; its constructor only calls InitializeComponent to
 * build the controls declared in XAML.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Components
{
    /// <summary>
    /// Interaction logic for SettingsConfigurationDigitalInputControlView.xaml
    /// </summary>
    public partial class SettingsConfigurationDigitalInputControlView : UserControl
    {
        public SettingsConfigurationDigitalInputControlView()
        {
            InitializeComponent();
        }
    }
}
