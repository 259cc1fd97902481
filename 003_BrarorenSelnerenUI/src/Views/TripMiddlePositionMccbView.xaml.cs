/*
 * Code-behind for a user control whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for TripMiddlePositionMccbView.xaml
    /// </summary>
    public partial class TripMiddlePositionMccbView : UserControl
    {
        public TripMiddlePositionMccbView()
        {
            InitializeComponent();
        }
    }
}
