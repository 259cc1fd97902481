/*
 * Loops a video in this control: the constructor sets the media element's source to a relative
 * path, and the end and visibility handlers both rewind to zero and play.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for ChargeAnimationView.xaml
    /// </summary>
    public partial class ChargeAnimationView : UserControl
    {
        public ChargeAnimationView()
        {
            InitializeComponent();
            me.Source = new Uri("Images/6-CHARGEMENT.mp4", UriKind.RelativeOrAbsolute);
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            me.Position = TimeSpan.FromMilliseconds(0);
            me.Play();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible restarts playback; hiding the control leaves the media
            // element as it is.
            if (IsVisible)
            {
                me.Position = TimeSpan.FromMilliseconds(0);
                me.Play();
            }
        }
    }
}
