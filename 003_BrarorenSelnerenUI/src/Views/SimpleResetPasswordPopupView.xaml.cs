/*
 * Code-behind for the reset-password pop-up; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SimpleResetPasswordPopUpView.xaml
    /// </summary>
    public partial class SimpleResetPasswordPopUpView : UserControl
    {
        public SimpleResetPasswordPopUpView()
        {
            InitializeComponent();
        }
    }
}
