using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for DeleteAnimationView.xaml
    /// </summary>
    public partial class DeleteAnimationView : UserControl
    {
        /// <summary>
        /// Loops a bundled video while shown: becoming visible starts playback at 500 ms, and each
        /// end of media rewinds to zero and plays again.
        /// </summary>
        public DeleteAnimationView()
        {
            InitializeComponent();
            me.Source = new Uri("Images/7-SUPPRESSION_DES_INFORMATIONS.mp4", UriKind.RelativeOrAbsolute);
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinds to zero, so every pass after the first also plays the opening 500 ms that
            // was skipped on show.
            me.Position = TimeSpan.FromMilliseconds(0);
            me.Play();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler fires on both show and hide, so playback restarts only on show.
            if (this.IsVisible)
            {
                me.Position = TimeSpan.FromMilliseconds(500);
                me.Play();
            }
        }
    }
}
