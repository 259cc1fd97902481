/*
 * Code-behind for HomePageBasicView that only loads its markup through InitializeComponent, with
 * no handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour HomePageBasicView.xaml
    /// </summary>
    public partial class HomePageBasicView
    {
        public HomePageBasicView()
        {
            InitializeComponent();
        }
    }
}
