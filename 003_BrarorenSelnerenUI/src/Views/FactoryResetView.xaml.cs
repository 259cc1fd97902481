using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour FactoryResetView.xaml
    /// </summary>
    public partial class FactoryResetView
    {
        /// <summary>
        /// The factory reset dialog, with XAML only.
        /// </summary>
        public FactoryResetView()
        {
            InitializeComponent();
        }
    }
}
