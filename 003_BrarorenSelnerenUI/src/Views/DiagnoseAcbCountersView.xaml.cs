/*
 * Code-behind for a user control with no logic of its own; the constructor only loads its XAML
 * content.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for DiagnoseAcbCountersView.xaml
    /// </summary>
    public partial class DiagnoseAcbCountersView : UserControl
    {
        public DiagnoseAcbCountersView()
        {
            InitializeComponent();
        }
    }
}
