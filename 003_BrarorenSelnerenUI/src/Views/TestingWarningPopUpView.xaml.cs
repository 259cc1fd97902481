/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    public partial class TestingWarningPopUpView : UserControl
    {
        public TestingWarningPopUpView()
        {
            InitializeComponent();
        }
    }
}
