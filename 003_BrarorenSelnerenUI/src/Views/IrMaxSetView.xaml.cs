using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour IrMaxSetView.xaml
    /// </summary>
    public partial class IrMaxSetView : UserControl
    {
        public IrMaxSetView()
        {
            // Builds the XAML tree; nothing in this class sets any value.
            InitializeComponent();
        }
    }
}
