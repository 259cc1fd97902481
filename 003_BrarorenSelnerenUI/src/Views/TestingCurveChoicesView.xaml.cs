/*
 * Code-behind for the curve choices testing view; it only loads the XAML and has no handlers of
 * its own.
 */
using Braroren.Selneren.UI.ViewModels;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour TestingCurveChoicesView.xaml
    /// </summary>
    public partial class TestingCurveChoicesView : UserControl
    {
        public TestingCurveChoicesView()
        {
            InitializeComponent();
        }
    }
}
