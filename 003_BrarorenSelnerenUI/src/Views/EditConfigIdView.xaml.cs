using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour EditConfigIdView.xaml
    /// </summary>
    public partial class EditConfigIdView
    {
        /// <summary>
        /// The configuration ID editor, with XAML only.
        /// </summary>
        public EditConfigIdView()
        {
            InitializeComponent();
        }
    }
}
