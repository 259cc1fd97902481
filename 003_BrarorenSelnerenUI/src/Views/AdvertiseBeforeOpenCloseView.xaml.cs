/*
 * Code-behind for a user control that builds its XAML, then sets the warning icon image from a
 * relative path.
 */
namespace Braroren.Selneren.UI.Views
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for AdvertiseBeforeOpenCloseView.xaml.
    /// </summary>
    public partial class AdvertiseBeforeOpenCloseView : UserControl
    {
        public AdvertiseBeforeOpenCloseView()
        {
            // Must come before the next line, because ImageWarning is assigned here.
            this.InitializeComponent();
            this.ImageWarning.Source = new BitmapImage(new Uri(@"..\..\Images\Ico_warning_white.png", UriKind.Relative));
        }
    }
}
