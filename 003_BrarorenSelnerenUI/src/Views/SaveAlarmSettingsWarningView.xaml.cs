/*
 * WPF user control code-behind; its constructor builds the XAML-declared content via
 * InitializeComponent and nothing else.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SaveAlarmSettingsWarningView.xaml
    /// </summary>
    public partial class SaveAlarmSettingsWarningView : UserControl
    {
        public SaveAlarmSettingsWarningView()
        {
            InitializeComponent();
        }
    }
}
