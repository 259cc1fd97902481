/*
 * Code-behind for a user control whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for TestingMainPageView.xaml
    /// </summary>
    public partial class TestingMainPageView : UserControl
    {
        public TestingMainPageView()
        {
            InitializeComponent();
        }
    }
}
