/*
 * WPF user control code-behind; the constructor calls InitializeComponent to build the
 * XAML-defined content and does nothing more.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour ConfimOnScreenExitView.xaml
    /// </summary>
    public partial class ConfimOnScreenExitView : UserControl
    {
        public ConfimOnScreenExitView()
        {
            InitializeComponent();
        }
    }
}
