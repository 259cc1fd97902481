/*
 * Code-behind only builds the markup's controls through InitializeComponent; nothing else runs in
 * this class.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for ChangeTimestampUserValueView.xaml
    /// </summary>
    public partial class ChangeTimestampUserValueView : UserControl
    {
        public ChangeTimestampUserValueView()
        {
            InitializeComponent();
        }
    }
}
