/*
 * Plays an mp4 clip in a loop. The constructor sets me to a relative source, and both handlers
 * seek to 500 ms and call Play: at the end of the clip, and each time the control becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for TripResetOcrCircuitBreakerView.xaml
    /// </summary>
    public partial class TripResetOcrCircuitBreakerView : UserControl
    {
        public TripResetOcrCircuitBreakerView()
        {
            InitializeComponent();
            me.Source = new Uri("Images/Reset_circuit_breaker.mp4", UriKind.RelativeOrAbsolute);
        }
        
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // A restart at 500 ms rather than zero leaves out the clip's first half second on
            // every loop.
            me.Position = TimeSpan.FromMilliseconds(500);
            me.Play();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Playback restarts only when the control is shown; the handler does nothing when it
            // is hidden.
            if (IsVisible)
            {
                me.Position = TimeSpan.FromMilliseconds(500);
                me.Play();
            }
        }
    }
}
