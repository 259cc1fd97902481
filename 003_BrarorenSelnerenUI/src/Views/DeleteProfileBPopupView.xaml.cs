/*
 * Code-behind for a popup control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for DeleteProfileBPopupView.xaml
    /// </summary>
    public partial class DeleteProfileBPopupView : UserControl
    {
        public DeleteProfileBPopupView()
        {
            // Builds the visual tree declared in the matching XAML file.
            this.InitializeComponent();
        }
    }
}
