/*
 * Loads a synchronisation video into the media element me and plays it from 200 ms each time the
 * popup is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Popups
{
/// <summary>
/// Interaction logic for SettingConfigurationChangedView.xaml
/// </summary>
public partial class SettingConfigurationChangedView : UserControl
{
    public SettingConfigurationChangedView()
    {
        this.InitializeComponent();
        this.me.Source = new Uri("Images/Commissioning/SYNCHRONISATION.mp4", UriKind.RelativeOrAbsolute);
    }

    /// <summary>
    /// Fires on both show and hide but acts only when visible, and Position is reset before Play so
    /// every showing restarts at 200 ms rather than resuming.
    /// </summary>
    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (this.IsVisible)
        {
            this.me.Position = TimeSpan.FromMilliseconds(200);
            this.me.Play();
        }
    }
}
}
