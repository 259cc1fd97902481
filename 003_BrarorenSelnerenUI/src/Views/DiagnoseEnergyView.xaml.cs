/*
 * Code-behind for a WPF user control that only loads its XAML; it has no logic of its own.
 */
namespace Braroren.Selneren.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DiagnoseEnergyView.xaml
    /// </summary>
    public partial class DiagnoseEnergyView : UserControl
    {
        public DiagnoseEnergyView()
        {
            this.InitializeComponent();
        }
    }
}
