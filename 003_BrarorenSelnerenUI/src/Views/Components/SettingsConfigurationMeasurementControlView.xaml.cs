/*
 * Code-behind for this component does nothing beyond InitializeComponent, which loads the controls
 * its XAML declares for display.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Components
{
    /// <summary>
    /// Interaction logic for SettingsConfigurationMeasurementControlView.xaml
    /// </summary>
    public partial class SettingsConfigurationMeasurementControlView : UserControl
    {
        public SettingsConfigurationMeasurementControlView()
        {
            InitializeComponent();
        }
    }
}
