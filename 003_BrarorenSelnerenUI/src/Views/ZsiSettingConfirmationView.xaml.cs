/*
 * WPF user control code-behind whose constructor builds the XAML-declared content through
 * InitializeComponent and adds no logic.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour ZsiSettingConfirmationView.xaml
    /// </summary>
    public partial class ZsiSettingConfirmationView : UserControl
    {
        public ZsiSettingConfirmationView()
        {
            InitializeComponent();
        }
    }
}
