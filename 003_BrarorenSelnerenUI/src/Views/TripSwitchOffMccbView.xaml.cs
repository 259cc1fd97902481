/*
 * Loops an mp4 clip. The constructor gives me a relative source, then each handler seeks to 500 ms
 * and calls Play, one when the clip ends and one when the control turns visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for TripSwitchOffMccbView.xaml
    /// </summary>
    public partial class TripSwitchOffMccbView : UserControl
    {
        public TripSwitchOffMccbView()
        {
            InitializeComponent();
            me.Source = new Uri("Images/Animation_finale_disjoncteur.mp4", UriKind.RelativeOrAbsolute);
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Seeking to 500 ms instead of the start skips the clip's first half second on each
            // repeat.
            me.Position = TimeSpan.FromMilliseconds(500);
            me.Play();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only showing the control restarts playback; hiding it leaves me untouched.
            if (IsVisible)
            {
                me.Position = TimeSpan.FromMilliseconds(500);
                me.Play();
            }
        }
    }
}
