/*
 * Code-behind for this component only builds its XAML-declared controls through
 * InitializeComponent and adds no behaviour.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Components
{
    /// <summary>
    /// Interaction logic for SettingsConfigurationModbusControlView.xaml
    /// </summary>
    public partial class SettingsConfigurationModbusControlView : UserControl
    {
        public SettingsConfigurationModbusControlView()
        {
            InitializeComponent();
        }
    }
}
