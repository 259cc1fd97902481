using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningEnclosureView.xaml
    /// </summary>
    public partial class CommissioningEnclosureView : UserControl
    {
        public CommissioningEnclosureView()
        {
            // The code-behind holds no logic beyond loading the XAML markup for this view.
            InitializeComponent();
        }
    }
}
