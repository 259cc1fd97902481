/*
 * Replays a bundled video each time the popup becomes visible while its view model reports it is
 * the current popup. When the video ends, it waits three seconds, hides the popup through the view
 * model and stops playback.
 */
using System.Threading;
using System.Windows;
using Braroren.Selneren.UI.ViewModels;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour DisconnectPopup.xaml
    /// </summary>
    public partial class DisconnectPopup
    {
        public DisconnectPopup()
        {
            InitializeComponent();
            me.Source = new System.Uri("Images/1-BRANCHEMENT PERIPHERIQUE_03.mp4", System.UriKind.RelativeOrAbsolute);
        }

        private async void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Holds the last frame for three seconds without blocking the UI thread.
            await System.Threading.Tasks.Task.Delay(3000);
            // Without a DataContext, a fresh view model is created just to issue the hide call.
            if(DataContext != null)
                ((DisconnectPopupViewModel)DataContext).ChangePopUpVisibility(false);
            else
                new DisconnectPopupViewModel().ChangePopUpVisibility(false);

            me.Stop();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null && ((DisconnectPopupViewModel)DataContext).IsCurrentPopup() &&
                (bool)e.NewValue)
            {

                // Rewinds to the start so every showing plays the whole clip.
                me.Position = System.TimeSpan.FromSeconds(0);
                me.Play();
            }
        }
    }
}
