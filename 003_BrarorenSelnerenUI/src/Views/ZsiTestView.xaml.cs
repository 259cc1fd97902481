using System.Windows.Controls;


namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for ZsiTestView.xaml
    /// </summary>
    public partial class ZsiTestView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the back button has no handler here.
        /// </summary>
        public ZsiTestView()
        {
            InitializeComponent();
        }
    }
}
