/*
 * Code-behind for a WPF user control whose only job is loading its XAML.
 */
namespace Braroren.Selneren.UI.Views
{
    using System.Windows.Controls;

    public partial class DiagnoseMccbCountersView : UserControl
    {
        public DiagnoseMccbCountersView()
        {
            this.InitializeComponent();
        }
    }
}
