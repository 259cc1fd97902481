/*
 * Code-behind with no logic of its own beyond loading the popup's markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour DisplayPasswordPopUpView.xaml
    /// </summary>
    public partial class DisplayPasswordPopUpView
    {
        public DisplayPasswordPopUpView()
        {
            InitializeComponent();
        }
    }
}
