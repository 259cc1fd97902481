/*
 * Code-behind whose constructor only calls InitializeComponent; the control adds no handlers or
 * state here.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningTestIntegrityView.xaml
    /// </summary>
    public partial class CommissioningTestIntegrityView : UserControl
    {
        public CommissioningTestIntegrityView()
        {
            InitializeComponent();
        }
    }
}
