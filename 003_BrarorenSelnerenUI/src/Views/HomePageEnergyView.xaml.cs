namespace Braroren.Selneren.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for HomePageEnergyView.xaml.
    /// </summary>
    public partial class HomePageEnergyView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HomePageEnergyView" /> class.
        /// </summary>
        public HomePageEnergyView()
        {
            // Builds the named elements declared in the XAML; code-behind holds no other logic, so
            // behaviour comes from the bound view model.
            this.InitializeComponent();
        }
    }
}
