/*
 * Code-behind for the report information popup whose constructor only builds its XAML content.
 */
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Popups
{
/// <summary>
/// Logique d'interaction pour InformationsForReportPopupView.xaml
/// </summary>
public partial class InformationsForReportPopupView : UserControl
{
    public InformationsForReportPopupView()
    {
        this.InitializeComponent();
    }
}
}
