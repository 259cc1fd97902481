/*
 * Backs a notice pop-up whose OK and X commands do the same thing: ask the shared main window view
 * model to change pop-up visibility, passing false.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using System.Windows.Input;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class IrMaxSetViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Both commands are get-only and assigned once in the constructor, so they need no change
        /// notification.
        /// </summary>
        public ICommand OkCommand { get; }
        public ICommand CloseFromXCommand { get; }

        public override string Name => "IrMaxSetViewModel";

        public override string Title => "IrMaxSetViewModel";

        public IrMaxSetViewModel()
        {
            OkCommand = new RelayCommand(x =>
            {
                CloseButtonClick();
            });
            CloseFromXCommand = new RelayCommand(x =>
            {
                CloseButtonClick();
            });
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        public override void Initialize()
        {
        }
        /// <summary>
        /// Passes false explicitly, unlike the other pop-ups here, which call the parameterless
        /// overload.
        /// </summary>
        private void CloseButtonClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility(false);
        }
        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }
    }
}
