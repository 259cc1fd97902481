/*
 * User control code-behind whose constructor just builds the visual tree declared in its XAML.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    public partial class SaveSettingsConfigurationWarningMCCBView : UserControl
    {
        public SaveSettingsConfigurationWarningMCCBView()
        {
            InitializeComponent();
        }
    }
}
