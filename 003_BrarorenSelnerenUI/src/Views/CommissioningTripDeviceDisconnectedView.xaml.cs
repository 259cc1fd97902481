namespace Braroren.Selneren.UI.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Braroren.Selneren.UI.ViewModels;

    /// <summary>
    /// Interaction logic for CommissioningTripDeviceDisconnectedView.xaml.
    /// </summary>
    public partial class CommissioningTripDeviceDisconnectedView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommissioningTripDeviceDisconnectedView" /> class.
        /// </summary>
        public CommissioningTripDeviceDisconnectedView()
        {
            // LoadedBehavior is Manual, so the video plays only when the popup becomes visible.
            this.InitializeComponent();
            this.mediaElement.Source = new Uri("Images/1-BRANCHEMENT PERIPHERIQUE_03.mp4", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Event when mediaElement finish to played.
        /// </summary>
        /// <param name="sender">object source of the event.</param>
        /// <param name="e">event arguments.</param>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Unlike the connecting popup, this one stays open at the end of the video; closing is
            // left to the close button.
            this.mediaElement.Stop();
        }

        /// <summary>
        /// Event when popup is displayed, mediaElement is played.
        /// </summary>
        /// <param name="sender">object source of the event.</param>
        /// <param name="e">event arguments.</param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // True when the popup has just become visible.
            if (Convert.ToBoolean(e.NewValue))
            {
                this.mediaElement.Play();
            }
            else
            {
                // Rewinds on hide so the video restarts from zero next time.
                this.mediaElement.Position = TimeSpan.FromSeconds(0);
            }
        }
    }
}
