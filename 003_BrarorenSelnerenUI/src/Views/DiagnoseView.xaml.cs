using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour DiagnoseView.xaml
    /// </summary>
    public partial class DiagnoseView
    {
        /// <summary>
        /// Only builds the XAML tree.
        /// </summary>
        public DiagnoseView()
        {
            InitializeComponent();
        }
    }
}
