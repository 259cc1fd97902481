/*
 * Code-behind for a WPF user control; constructing it runs InitializeComponent to build the XAML
 * layout, with no further code here.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SaveAdvancedProtectionSettingsWarningView.xaml
    /// </summary>
    public partial class SaveAdvancedProtectionSettingsWarningView : UserControl
    {
        public SaveAdvancedProtectionSettingsWarningView()
        {
            InitializeComponent();
        }
    }
}
