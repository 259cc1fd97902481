/*
 * Code-behind only calls InitializeComponent to load the XAML-declared controls and holds no
 * logic.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommandsFirstPageView.xaml
    /// </summary>
    public partial class CommandsFirstPageView : UserControl
    {
        public CommandsFirstPageView()
        {
            InitializeComponent();
        }
    }
}
