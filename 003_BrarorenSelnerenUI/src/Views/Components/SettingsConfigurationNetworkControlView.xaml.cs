/*
 * Code-behind for a WPF user control. Its only logic is the constructor, which builds the content
 * declared in the matching XAML.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Components
{
    /// <summary>
    /// Interaction logic for SettingsConfigurationNetworkControlView.xaml
    /// </summary>
    public partial class SettingsConfigurationNetworkControlView : UserControl
    {
        public SettingsConfigurationNetworkControlView()
        {
            // InitializeComponent is generated from the XAML and loads the markup. Named elements
            // exist only after it has run.
            InitializeComponent();
        }
    }
}
