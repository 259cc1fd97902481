/*
 * Code-behind only builds this view's XAML-declared controls through InitializeComponent and adds
 * no logic of its own.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommandsOpenCloseSuccessfulView.xaml
    /// </summary>
    public partial class CommandsOpenCloseSuccessfulView : UserControl
    {
        public CommandsOpenCloseSuccessfulView()
        {
            InitializeComponent();
        }
    }
}
