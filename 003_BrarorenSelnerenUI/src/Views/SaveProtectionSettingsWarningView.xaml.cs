/*
 * Code-behind for a WPF user control whose constructor runs InitializeComponent to load the XAML
 * layout, with nothing further.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SaveProtectionSettingsWarningView.xaml
    /// </summary>
    public partial class SaveProtectionSettingsWarningView : UserControl
    {
        public SaveProtectionSettingsWarningView()
        {
            InitializeComponent();
        }
    }
}
