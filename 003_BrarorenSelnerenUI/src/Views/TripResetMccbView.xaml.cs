/*
 * Loops an mp4 clip. The constructor sets a relative source on me, and each handler seeks to 500
 * ms and calls Play, once on clip end and once on becoming visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for TripResetMccbView.xaml
    /// </summary>
    public partial class TripResetMccbView : UserControl
    {
        public TripResetMccbView()
        {
            InitializeComponent();
            me.Source = new Uri("Images/Reset_MCCB_Energy_Animation.mp4", UriKind.RelativeOrAbsolute);
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Each repeat starts at 500 ms, so the first half second plays at most once per
            // showing.
            me.Position = TimeSpan.FromMilliseconds(500);
            me.Play();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the control does not stop or rewind me.
            if (IsVisible)
            {
                me.Position = TimeSpan.FromMilliseconds(500);
                me.Play();
            }
        }
    }
}
