/*
 * The constructor only runs InitializeComponent to build the control from its XAML markup.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    public partial class ResetOfMinMaxMetersView : UserControl
    {
        public ResetOfMinMaxMetersView()
        {
            InitializeComponent();
        }
    }
}
