/*
 * Code-behind that loads the settings view and drops keyboard focus whenever the user clicks its
 * background.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour GeneralSettingsView.xaml
    /// </summary>
    public partial class GeneralSettingsView
    {
        public GeneralSettingsView()
        {
            InitializeComponent();
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing focus means no control keeps keyboard focus after a click on empty space.
            Keyboard.ClearFocus();
        }
    }
}
