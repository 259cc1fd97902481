/*
 * Code-behind for the inhibit command testing view; its constructor only loads the XAML layout and
 * adds no further logic.
 */
using Braroren.Selneren.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour TestingInhibitCommandView.xaml
    /// </summary>
    public partial class TestingInhibitCommandView : UserControl
    {
        public TestingInhibitCommandView()
        {
            InitializeComponent();
        }
    }
}
