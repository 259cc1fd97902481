/*
 * Code-behind that only loads the view's markup through InitializeComponent; it declares no
 * handlers, fields or state.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour GroupAlarmView.xaml
    /// </summary>
    public partial class GroupAlarmView
    {
        public GroupAlarmView()
        {
            InitializeComponent();
        }
    }
}
