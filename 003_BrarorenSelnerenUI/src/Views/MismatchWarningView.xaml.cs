namespace Braroren.Selneren.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MismatchWarningView.xaml.
    /// </summary>
    public partial class MismatchWarningView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MismatchWarningView" /> class.
        /// </summary>
        public MismatchWarningView()
        {
            // Builds the warning title and grid that list mismatched values.
            this.InitializeComponent();
        }
    }
}
