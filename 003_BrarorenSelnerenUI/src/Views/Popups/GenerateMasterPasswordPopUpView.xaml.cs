using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views.Popups
{
/// <summary>
/// Logique d'interaction pour GenerateMasterPasswordPopUpView.xaml
/// </summary>
public partial class GenerateMasterPasswordPopUpView : UserControl
{
        /// <summary>
        /// Code-behind holds only initialisation; behaviour comes from the XAML bindings.
        /// </summary>
        public GenerateMasterPasswordPopUpView()
        {
            this.InitializeComponent();
        }
}
}
