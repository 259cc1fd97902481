/*
 * Plays a synchronisation video in a WPF user control: the clip is set once at construction, and
 * each time the control becomes visible it seeks to 200 ms and plays.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SettingProtectionChangedView.xaml
    /// </summary>
    public partial class SettingProtectionChangedView : UserControl
    {
        public SettingProtectionChangedView()
        {
            InitializeComponent();
            me.Source = new Uri("Images/Commissioning/SYNCHRONISATION.mp4", UriKind.RelativeOrAbsolute);
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if (this.IsVisible)
            {
                // Seeking before Play makes every appearance start at the same point rather than
                // continuing from wherever the previous showing left the clip.
                me.Position = TimeSpan.FromMilliseconds(200);
                me.Play();
            }
        }
    }
}
