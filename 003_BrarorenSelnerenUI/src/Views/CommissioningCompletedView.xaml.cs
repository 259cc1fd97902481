/*
 * Code-behind whose constructor only calls InitializeComponent to load the XAML; the control adds
 * no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningCompletedView.xaml
    /// </summary>
    public partial class CommissioningCompletedView : UserControl
    {
        public CommissioningCompletedView()
        {
            InitializeComponent();
        }
    }
}
