/*
 * Code-behind whose constructor only builds the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    public partial class PtaTestView : UserControl
    {
        public PtaTestView()
        {
            InitializeComponent();
        }
    }
}
