/*
 * Code-behind for a WPF user control; its constructor loads the XAML layout through
 * InitializeComponent and adds nothing else.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour CommissioningWarningView.xaml
    /// </summary>
    public partial class CommissioningWarningView : UserControl
    {
        public CommissioningWarningView()
        {
            InitializeComponent();
        }
    }
}
