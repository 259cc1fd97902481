/*
 * Plays a bundled video when the popup is shown and is the current popup, then hides the popup
 * through its view model three seconds after the video ends. The visibility handler starts
 * playback, and the end-of-media handler closes the popup and stops the player. The DataContext is
 * cast to ConnectPopupViewModel, so it must be that type or null.
 */
using Braroren.Selneren.UI.ViewModels;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for ConnectPopup.xaml
    /// </summary>
    public partial class ConnectPopup : UserControl
    {
        public ConnectPopup()
        {
            InitializeComponent();
            me.Source = new Uri("Images/1-BRANCHEMENT PERIPHERIQUE_02.mp4", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// The awaited delay does not block the UI thread, and the continuation resumes on the UI
        /// thread, so the later calls on the view model and on the player run there.
        /// </summary>
        private async void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            await System.Threading.Tasks.Task.Delay(3000);
            if (this.DataContext != null)
            {
                ((ConnectPopupViewModel)this.DataContext).ChangePopUpVisibility(false);
            }
            else
            {
                // With no DataContext, a fresh view model instance receives the hide request
                // instead.
                new ConnectPopupViewModel().ChangePopUpVisibility(false);
            }
            me.Stop();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The null check comes first so the cast never runs on a null DataContext, and
            // requiring NewValue to be true means hiding the popup does not restart the video.
            if (this.DataContext != null
                && ((ConnectPopupViewModel)this.DataContext).IsCurrentPopup()
                && (bool)e.NewValue)
            {
                me.Position = TimeSpan.FromMilliseconds(351);
                me.Play();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Thread.Sleep(350);
        }
    }
}
