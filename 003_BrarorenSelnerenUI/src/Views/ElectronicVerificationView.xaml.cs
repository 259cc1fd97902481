/*
 * Plays a commissioning video in a WPF user control: the constructor assigns the clip, and each
 * time the control becomes visible, playback restarts from half a second in.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour ElectronicVerificationView.xaml
    /// </summary>
    public partial class ElectronicVerificationView : UserControl
    {
        public ElectronicVerificationView()
        {
            InitializeComponent();
            me.Source = new Uri("Images/Commissioning/VALIDATION_ELECTRONIQUE.mp4", UriKind.RelativeOrAbsolute);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if (this.IsVisible)
            {
                // IsVisibleChanged also fires when the control hides, so the check limits this
                // seek-and-play to becoming visible; each appearance starts at 500 ms.
                me.Position = TimeSpan.FromMilliseconds(500);
                me.Play();
            }
        }
    }
}
