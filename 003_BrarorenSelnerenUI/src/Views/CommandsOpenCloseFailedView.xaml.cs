/*
 * Code-behind holds no logic; its constructor only calls InitializeComponent to build the controls
 * declared in XAML.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommandsOpenCloseFailedView.xaml
    /// </summary>
    public partial class CommandsOpenCloseFailedView : UserControl
    {
        public CommandsOpenCloseFailedView()
        {
            InitializeComponent();
        }
    }
}
