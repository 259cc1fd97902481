using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for DeviceIdView.xaml
    /// </summary>
    public partial class DeviceIdView : UserControl
    {
        /// <summary>
        /// Builds the screen from its XAML; no further code-behind logic.
        /// </summary>
        public DeviceIdView()
        {
            this.InitializeComponent();
        }
    }
}
