/*
 * Code-behind for a user control whose constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningTripView.xaml
    /// </summary>
    public partial class CommissioningTripView : UserControl
    {
        public CommissioningTripView()
        {
            this.InitializeComponent();
        }
    }
}
