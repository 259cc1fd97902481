/*
 * Code-behind for a user control whose constructor only loads its XAML layout through
 * InitializeComponent.
 */
namespace Braroren.Selneren.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ChangeAutotestProtectionValueView.xaml.
    /// </summary>
    public partial class ChangeAutotestProtectionValueView : UserControl
    {
        public ChangeAutotestProtectionValueView()
        {
            this.InitializeComponent();
        }
    }
}
