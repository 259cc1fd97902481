/*
 * WPF user control code-behind whose constructor calls InitializeComponent to create its XAML
 * content and adds no logic.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour OpenCloseCommandWarningView.xaml
    /// </summary>
    public partial class OpenCloseCommandWarningView : UserControl
    {
        public OpenCloseCommandWarningView()
        {
            InitializeComponent();
        }
    }
}
