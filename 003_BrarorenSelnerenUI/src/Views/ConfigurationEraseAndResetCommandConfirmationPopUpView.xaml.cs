/*
 * Code-behind for a WPF user control whose constructor loads the XAML markup with
 * InitializeComponent; this file gives the control no other behavior.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour ConfigurationEraseAndResetCommandConfirmationPopUpView.xaml
    /// </summary>
    public partial class ConfigurationEraseAndResetCommandConfirmationPopUpView : UserControl
    {
        public ConfigurationEraseAndResetCommandConfirmationPopUpView()
        {
            InitializeComponent();
        }
    }
}
