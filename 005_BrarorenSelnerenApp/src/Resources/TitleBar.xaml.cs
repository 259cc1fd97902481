/*
 * Code-behind for a title-bar resource dictionary; its quit button handler shuts down the
 * application.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.App.Resources
{
    /// <summary>
    /// Interaction logic for TitleBar.xaml
    /// </summary>
    public partial class TitleBar : ResourceDictionary
    {
        public TitleBar()
        {
            InitializeComponent();
        }

        private void quitBtn_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not only the window holding the title bar.
            App.Current.Shutdown();
        }
    }
}
