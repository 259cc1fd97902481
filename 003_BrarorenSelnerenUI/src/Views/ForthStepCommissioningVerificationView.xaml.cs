/*
 * Code-behind for a WPF user control; the constructor only builds the layout declared in XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour ForthStepCommissioningVerificationView.xaml
    /// </summary>
    public partial class ForthStepCommissioningVerificationView : UserControl
    {
        public ForthStepCommissioningVerificationView()
        {
            InitializeComponent();
        }
    }
}
