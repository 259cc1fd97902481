/*
 * Code-behind whose constructor only loads the popup's XAML content.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    public partial class UpdateSoftwarePopupView : UserControl
    {
        public UpdateSoftwarePopupView()
        {
            InitializeComponent();
        }
    }
}
