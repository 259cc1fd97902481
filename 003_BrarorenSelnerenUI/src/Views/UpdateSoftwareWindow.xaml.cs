/*
 * Window whose DataContext is the given view model; it closes when that view model raises
 * CloseRequest.
 */
using Braroren.Selneren.UI.ViewModels;
using System.Windows;

namespace Braroren.Selneren.UI.Views
{
    /// <summary>
    /// Interaction logic for UpdateSoftwareWindow.xaml
    /// </summary>
    public partial class UpdateSoftwareWindow : Window
    {
        public UpdateSoftwareWindow(UpdateSoftwareWindowViewModel updateSoftwareWindowViewModel)
        {
            // Set before InitializeComponent, so bindings created while the XAML loads resolve
            // against the view model straight away.
            DataContext = updateSoftwareWindowViewModel;
            InitializeComponent();

            updateSoftwareWindowViewModel.CloseRequest += (s,e) => Close();

        }
    }
}
