/*
 * Code-behind holds no logic; its constructor only loads the controls declared in XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for CommandsSwitchProfileView.xaml
    /// </summary>
    public partial class CommandsSwitchProfileView : UserControl
    {
        public CommandsSwitchProfileView()
        {
            InitializeComponent();
        }
    }
}
