/*
 * Code-behind only loads the XAML-declared controls through InitializeComponent; this class adds
 * no behaviour of its own.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommandsOpenCloseCountdownView.xaml
    /// </summary>
    public partial class CommandsOpenCloseCountdownView : UserControl
    {
        public CommandsOpenCloseCountdownView()
        {
            InitializeComponent();
        }
    }
}
