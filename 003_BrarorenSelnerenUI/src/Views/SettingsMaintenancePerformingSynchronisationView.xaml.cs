/*
 * Plays a synchronisation video in a WPF user control: the constructor sets the clip source, and
 * whenever the control becomes visible, playback restarts 500 ms into the clip.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SettingsMaintenancePerformingSynchronisationView.xaml
    /// </summary>
    public partial class SettingsMaintenancePerformingSynchronisationView : UserControl
    {
        public SettingsMaintenancePerformingSynchronisationView()
        {
            InitializeComponent();
            // This clip sits directly under Images, not under Images/Commissioning like the other
            // commissioning videos.
            me.Source = new Uri("Images/8-SYNCHRONISATION.mp4", UriKind.RelativeOrAbsolute);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if (this.IsVisible)
            {
                // IsVisibleChanged fires on hiding too; only the visible case seeks to 500 ms and
                // plays, so each showing starts at the same frame.
                me.Position = TimeSpan.FromMilliseconds(500);
                me.Play();
            }
        }
    }
}
