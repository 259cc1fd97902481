/*
 * Code-behind for a user control whose constructor only loads its XAML content by calling
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for ThirdStepCommissioningVerificationView.xaml
    /// </summary>
    public partial class ThirdStepCommissioningVerificationView : UserControl
    {
        public ThirdStepCommissioningVerificationView()
        {
            InitializeComponent();
        }
    }
}
