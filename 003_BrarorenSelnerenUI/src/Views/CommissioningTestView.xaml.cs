/*
 * Code-behind for a user control whose constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningTestView.xaml
    /// </summary>
    public partial class CommissioningTestView : UserControl
    {
        public CommissioningTestView()
        {
            this.InitializeComponent();
        }
    }
}
