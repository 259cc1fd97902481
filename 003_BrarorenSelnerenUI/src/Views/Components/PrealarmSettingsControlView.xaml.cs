/*
 * Code-behind only loads the component's XAML-declared controls through InitializeComponent and
 * adds no logic.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Components
{
    /// <summary>
    /// Interaction logic for PrealarmSettingsControlView.xaml
    /// </summary>
    public partial class PrealarmSettingsControlView : UserControl
    {
        public PrealarmSettingsControlView()
        {
            InitializeComponent();
        }
    }
}
