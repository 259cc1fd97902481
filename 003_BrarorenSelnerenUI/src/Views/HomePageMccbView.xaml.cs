namespace Braroren.Selneren.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for HomePageMccbView.xaml.
    /// </summary>
    public partial class HomePageMccbView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HomePageMccbView" /> class.
        /// </summary>
        public HomePageMccbView()
        {
            // Builds the named elements declared in the XAML; this page shows counters rather than
            // the status grid used on the energy page.
            this.InitializeComponent();
        }
    }
}
