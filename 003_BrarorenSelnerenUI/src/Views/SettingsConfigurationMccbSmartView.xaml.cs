/*
 * No state or handlers live in this code-behind; the constructor simply loads the control's XAML
 * layout.
 */
using Braroren.Selneren.UI.ViewModels;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    public partial class SettingsConfigurationMccbSmartView : UserControl
    {
        public SettingsConfigurationMccbSmartView()
        {
            InitializeComponent();
        }
    }
}
