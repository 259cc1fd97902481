/*
 * WPF user control code-behind; the constructor only calls InitializeComponent, so all of the
 * control's content comes from its XAML.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SecondStepCommissioningVerificationView.xaml
    /// </summary>
    public partial class SecondStepCommissioningVerificationView : UserControl
    {
        public SecondStepCommissioningVerificationView()
        {
            InitializeComponent();
        }
    }
}
