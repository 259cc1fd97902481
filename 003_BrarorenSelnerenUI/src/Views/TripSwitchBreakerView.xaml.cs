/*
 * Code-behind for a user control whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for TripSwitchBreakerView.xaml
    /// </summary>
    public partial class TripSwitchBreakerView : UserControl
    {
        public TripSwitchBreakerView()
        {
            InitializeComponent();
        }
    }
}
