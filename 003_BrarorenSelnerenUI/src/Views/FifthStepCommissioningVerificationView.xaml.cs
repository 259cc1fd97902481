/*
 * WPF user control code-behind that builds its XAML content and then sets the ImageWarning element
 * to a warning icon loaded from a relative path.
 */
using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour FifthStepCommissioningVerificationView.xaml
    /// </summary>
    public partial class FifthStepCommissioningVerificationView : UserControl
    {
        public FifthStepCommissioningVerificationView()
        {
            InitializeComponent();
            // The path climbs two folder levels before reaching Images, so moving the icon or
            // changing how relative paths resolve breaks the icon.
            ImageWarning.Source = new BitmapImage(new Uri("..\\..\\Images\\Ico_warning_white.png", UriKind.Relative));
        }
    }
}
