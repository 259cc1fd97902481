using Braroren.Selneren.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Braroren.Selneren.UI.Views
{
    public partial class SafetyInstructionsView : Window
    {
        /// <summary>
        /// The view model must be set before InitializeComponent so bindings resolve against it
        /// from the start.
        /// </summary>
        public SafetyInstructionsView(SafetyInstructionsViewModel safetyInstructionsViewModel)
        {
            this.DataContext = safetyInstructionsViewModel;
            
            InitializeComponent();

            // The handler keeps the window referenced by the view model for as long as the view
            // model lives.
            safetyInstructionsViewModel.CloseRequest += (s, e) => this.Close();  // Subscribing to events (allowing the VM to raise an event in the View)
        }
    }
}
