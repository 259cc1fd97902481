using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommissioningView.xaml
    /// </summary>
    public partial class CommissioningView : UserControl
    {
        /// <summary>
        /// Builds the screen from its XAML; no further code-behind logic.
        /// </summary>
        public CommissioningView()
        {
            this.InitializeComponent();
        }
    }
}
