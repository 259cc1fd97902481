using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour GenerateReportView.xaml
    /// </summary>
    public partial class GenerateReportView : UserControl
    {
        public GenerateReportView()
        {
            // Builds the XAML tree only; this class has no behaviour of its own.
            InitializeComponent();
        }
    }
}
