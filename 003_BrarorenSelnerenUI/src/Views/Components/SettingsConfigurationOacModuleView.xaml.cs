/*
 * Code-behind for a WPF user control. All the visual content comes from the XAML, which the
 * constructor loads.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Components
{
    /// <summary>
    /// Interaction logic for SettingsConfigurationOacModuleView.xaml
    /// </summary>
    public partial class SettingsConfigurationOacModuleView : UserControl
    {
        public SettingsConfigurationOacModuleView()
        {
            // Code added to this constructor should come after InitializeComponent, because the
            // XAML elements are created by that call.
            InitializeComponent();
        }
    }
}
