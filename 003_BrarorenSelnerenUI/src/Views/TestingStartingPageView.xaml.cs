/*
 * Code-behind for a user control whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for TestingStartingPageView.xaml
    /// </summary>
    public partial class TestingStartingPageView : UserControl
    {
        public TestingStartingPageView()
        {
            InitializeComponent();
        }
    }
}
