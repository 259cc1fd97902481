using Braroren.Selneren.UI.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braroren.Selneren.UI.Views.Popups
{
/// <summary>
/// Logique d'interaction pour GenerateMasterPasswordPopUpView.xaml
/// </summary>
public partial class GenerateMasterPasswordPopUpView : UserControl
{
        /// <summary>
        /// The serial number box hands its typed keys to the view model's validation commands.
        /// </summary>
        public GenerateMasterPasswordPopUpView()
        {
            this.InitializeComponent();
        }

        private void SerialNumber_PreviewTextInput(object sender, TextCompositionEventArgs e) =>
            (DataContext as GenerateMasterPasswordPopUpViewModel)?.ValidateInputAlphaNumericKeyCommand.Execute(e);

        private void SerialNumber_KeyUp(object sender, KeyEventArgs e) =>
            (DataContext as GenerateMasterPasswordPopUpViewModel)?.ValidateInputFunctionKeyCommand.Execute(null);
}
}
