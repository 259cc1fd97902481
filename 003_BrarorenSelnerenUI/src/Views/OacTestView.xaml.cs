namespace Braroren.Selneren.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for OacTestView.xaml.
    /// </summary>
    public partial class OacTestView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OacTestView" /> class.
        /// </summary>
        public OacTestView()
        {
            // Builds the grid and back button declared in the XAML.
            this.InitializeComponent();
        }
    }
}
