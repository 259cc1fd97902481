/*
 * Code-behind for a WPF user control; its constructor only loads the XAML layout with
 * InitializeComponent, and the file has no other code.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour UnsupportedCommissioningFileView.xaml
    /// </summary>
    public partial class UnsupportedCommissioningFileView : UserControl
    {
        public UnsupportedCommissioningFileView()
        {
            InitializeComponent();
        }
    }
}
