/*
 * Code-behind with no behaviour beyond the constructor, which builds the control from its XAML
 * markup.
 */
using Braroren.Selneren.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    public partial class SettingsAlarmsBasicView : UserControl
    {
        public SettingsAlarmsBasicView()
        {
            InitializeComponent();
        }
    }
}
