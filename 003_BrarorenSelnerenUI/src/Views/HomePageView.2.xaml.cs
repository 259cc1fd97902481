namespace Braroren.Selneren.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for HomePageView.xaml.
    /// </summary>
    public partial class HomePageView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HomePageView" /> class.
        /// </summary>
        public HomePageView()
        {
            // Builds the view whose single ContentControl hosts whichever home page is selected.
            this.InitializeComponent();
        }
    }
}
