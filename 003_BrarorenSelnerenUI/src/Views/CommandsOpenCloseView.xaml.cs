/*
 * Code-behind only calls InitializeComponent to load the XAML-declared controls; no other code
 * runs here.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommandsOpenCloseView.xaml
    /// </summary>
    public partial class CommandsOpenCloseView : UserControl
    {
        public CommandsOpenCloseView()
        {
            InitializeComponent();
        }
    }
}
