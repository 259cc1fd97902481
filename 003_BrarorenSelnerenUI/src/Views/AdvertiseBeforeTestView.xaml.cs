/*
 * Code-behind only loads the controls declared in the XAML through InitializeComponent and adds no
 * logic.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for AdvertiseBeforeTestView.xaml
    /// </summary>
    public partial class AdvertiseBeforeTestView : UserControl
    {
        public AdvertiseBeforeTestView()
        {
            InitializeComponent();
        }
    }
}
