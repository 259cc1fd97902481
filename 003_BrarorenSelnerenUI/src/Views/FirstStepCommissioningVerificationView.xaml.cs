/*
 * Shows a looping commissioning video: loading the control starts playback one second into the
 * clip, and each time the clip ends it rewinds to zero and plays again.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour FirstStepCommissioningVerificationView.xaml
    /// </summary>
    public partial class FirstStepCommissioningVerificationView : UserControl
    {
        public FirstStepCommissioningVerificationView()
        {
            InitializeComponent();
            me.Source = new Uri("Images/Commissioning/BRANCHEMENT_PERIPHERIQUE_01.mp4", UriKind.RelativeOrAbsolute);
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Resetting Position before Play restarts the loop from the very start, while the
            // first run from Loaded begins at one second.
            me.Position = TimeSpan.FromSeconds(0);
            me.Play();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            me.Position = TimeSpan.FromSeconds(1);
            me.Play();
            // Loaded runs on the UI thread, so this sleep holds that thread for 350 ms just after
            // playback starts.
            Thread.Sleep(350);
        }
    }
}
