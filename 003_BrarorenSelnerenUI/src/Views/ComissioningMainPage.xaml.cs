using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for ComissioningMainPage.xaml
    /// </summary>
    public partial class ComissioningMainPage : UserControl
    {
        public ComissioningMainPage()
        {
            // The code-behind holds no logic beyond loading the XAML markup.
            InitializeComponent();
        }
    }
}
