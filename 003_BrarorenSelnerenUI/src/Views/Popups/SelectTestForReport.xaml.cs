using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Popups
{
/// <summary>
/// Logique d'interaction pour SelectTestForReport.xaml
/// </summary>
public partial class SelectTestForReport : UserControl
{
    /// <summary>
    /// Only initialisation here; behaviour comes from XAML and its bindings.
    /// </summary>
    public SelectTestForReport()
    {
        this.InitializeComponent();
    }
}
}
