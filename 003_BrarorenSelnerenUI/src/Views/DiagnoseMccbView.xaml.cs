using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour DiagnoseMccbView.xaml
    /// </summary>
    public partial class DiagnoseMccbView
    {
        /// <summary>
        /// A view with no logic of its own; the XAML defines the behaviour.
        /// </summary>
        public DiagnoseMccbView()
        {
            InitializeComponent();
        }
    }
}
