/*
 * Code-behind that only loads the view's markup through InitializeComponent; no event handlers or
 * state are defined here.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour EraseEventsHistoryView.xaml
    /// </summary>
    public partial class EraseEventsHistoryView
    {
        public EraseEventsHistoryView()
        {
            InitializeComponent();
        }
    }
}
