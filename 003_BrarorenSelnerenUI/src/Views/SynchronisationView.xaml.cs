using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SynchronisationView.xaml
    /// </summary>
    public partial class SynchronisationView : UserControl
    {
        public SynchronisationView()
        {
            InitializeComponent();
            // The relative URI is resolved by the media element, so the file must be found at this
            // path when the video plays.
            me.Source = new Uri("Images/8-SYNCHRONISATION.mp4", UriKind.RelativeOrAbsolute);
        }
                

        /// <summary>
        /// Playback restarts at 500 ms every time the view becomes visible; hiding the view does
        /// not stop it.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                me.Position = TimeSpan.FromMilliseconds(500); // Skip past the white section at the start of the video..
                me.Play();
            }
        }

    }
}
