/*
 * Code-behind for a user control whose constructor only builds the XAML-defined content; no other
 * logic runs here.
 */
namespace Braroren.Selneren.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CommandsConfirmationView.xaml.
    /// </summary>
    public partial class CommandsConfirmationView : UserControl
    {
        public CommandsConfirmationView()
        {
            this.InitializeComponent();
        }
    }
}
