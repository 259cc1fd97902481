using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour SetupWarningView.xaml
    /// </summary>
    public partial class SetupWarningView : UserControl
    {
        public SetupWarningView()
        {
            // Builds an empty grid; this class adds no behaviour of its own.
            InitializeComponent();
        }
    }
}
