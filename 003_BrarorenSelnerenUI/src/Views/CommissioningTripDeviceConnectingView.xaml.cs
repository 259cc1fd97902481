namespace Braroren.Selneren.UI.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Braroren.Selneren.UI.ViewModels;

    /// <summary>
    /// Interaction logic for CommissioningTripDeviceConnectingView.xaml.
    /// </summary>
    public partial class CommissioningTripDeviceConnectingView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommissioningTripDeviceConnectingView" /> class.
        /// </summary>
        public CommissioningTripDeviceConnectingView()
        {
            // LoadedBehavior is Manual in the XAML, so playback starts only through Play in the
            // visibility handler.
            this.InitializeComponent();
            // The file name contains a space and is resolved relative to the application, so the
            // video must ship in the Images folder.
            this.mediaElement.Source = new Uri("Images/1-BRANCHEMENT PERIPHERIQUE_02.mp4", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Event when mediaElement finish to played.
        /// </summary>
        /// <param name="sender">object source of the event.</param>
        /// <param name="e">event arguments.</param>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as CommissioningTripDeviceConnectingViewModel)?.ChangePopUpVisibility(false);
            // Stop after hiding the popup so the video is ready to restart the next time it is
            // shown.
            this.mediaElement.Stop();
        }

        /// <summary>
        /// Event when popup is displayed, mediaElement is played.
        /// </summary>
        /// <param name="sender">object source of the event.</param>
        /// <param name="e">event arguments.</param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue carries the boxed IsVisible value; true means the popup has just been
            // shown.
            if (Convert.ToBoolean(e.NewValue))
            {
                // Plays each time the popup becomes visible.
                this.mediaElement.Play();
            }
            else
            {
                // Rewinds on hide so the next showing starts from the beginning.
                this.mediaElement.Position = TimeSpan.FromSeconds(0);
            }
        }
    }
}
