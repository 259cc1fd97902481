/*
 * Code-behind for a user control that only loads its XAML-defined layout in the constructor.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningTripCircuitBreakerOnView.xaml
    /// </summary>
    public partial class CommissioningTripCircuitBreakerOnView : UserControl
    {
        public CommissioningTripCircuitBreakerOnView()
        {
            // Builds the visual tree declared in the matching XAML file.
            this.InitializeComponent();
        }
    }
}
