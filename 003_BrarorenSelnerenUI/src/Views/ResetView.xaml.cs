/*
 * Sets a relative .mp4 Uri as me's Source at construction, then seeks me to 500 ms and calls Play
 * each time the control becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    public partial class ResetView : UserControl
    {
        public ResetView()
        {
            InitializeComponent();

            me.Source = new Uri($@"Images/11_REMISE_A_ZERO.mp4", UriKind.RelativeOrAbsolute);
            
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler also fires on hiding, and nothing happens then.
            if (IsVisible == true)
            {
                // Seeking first means every showing starts at 500 ms.
                me.Position = TimeSpan.FromMilliseconds(500);
                me.Play();
            }            
        }
    }
}
