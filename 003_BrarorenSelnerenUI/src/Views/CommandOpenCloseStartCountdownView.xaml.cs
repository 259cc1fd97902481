/*
 * Code-behind does nothing beyond InitializeComponent, which loads the controls the XAML declares
 * for this view.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommandOpenCloseStartCountdownView.xaml
    /// </summary>
    public partial class CommandOpenCloseStartCountdownView : UserControl
    {
        public CommandOpenCloseStartCountdownView()
        {
            InitializeComponent();
        }
    }
}
