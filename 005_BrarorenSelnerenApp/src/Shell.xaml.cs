using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.App
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : Window
    {
        public Shell()
        {
            // Loads the layout defined in Shell.xaml; named elements exist only afterwards.
            InitializeComponent();
        }
    }
}
