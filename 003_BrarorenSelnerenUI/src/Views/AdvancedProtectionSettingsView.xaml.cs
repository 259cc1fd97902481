/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for AdvancedProtectionSettingsView.xaml.
    /// </summary>
    public partial class AdvancedProtectionSettingsView : UserControl
    {
        public AdvancedProtectionSettingsView()
        {
            this.InitializeComponent();
        }

    }
}
