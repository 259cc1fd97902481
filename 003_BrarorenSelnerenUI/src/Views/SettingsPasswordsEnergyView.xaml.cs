/*
 * Constructor-only code-behind that builds the user control from its XAML markup.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    public partial class SettingsPasswordsEnergyView : UserControl
    {
        public SettingsPasswordsEnergyView()
        {
            InitializeComponent();
        }
    }
}
