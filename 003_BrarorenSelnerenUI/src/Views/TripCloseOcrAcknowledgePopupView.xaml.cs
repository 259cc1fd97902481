/*
 * Plays an mp4 clip in a loop. The constructor points me at a relative path, and both handlers
 * seek to 500 ms and call Play: one when the clip ends, the other when the control becomes
 * visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for TripCloseOcrAcknowledgePopupView.xaml
    /// </summary>
    public partial class TripCloseOcrAcknowledgePopupView : UserControl
    {
        public TripCloseOcrAcknowledgePopupView()
        {
            InitializeComponent();
            me.Source = new Uri("Images/Reset_ACB_Trip_Animation.mp4", UriKind.RelativeOrAbsolute);
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Seeking to 500 ms instead of zero skips the first half second of the clip on every
            // repeat.
            me.Position = TimeSpan.FromMilliseconds(500);
            me.Play();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible starts playback; when the control is hidden, me is left
            // as it is.
            if (IsVisible)
            {
                me.Position = TimeSpan.FromMilliseconds(500);
                me.Play();
            }
        }
    }
}
