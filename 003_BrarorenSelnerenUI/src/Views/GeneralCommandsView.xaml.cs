using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for GeneralCommandsView.xaml
    /// </summary>
    public partial class GeneralCommandsView : UserControl
    {
        public GeneralCommandsView()
        {
            InitializeComponent();
        }
    }
}
