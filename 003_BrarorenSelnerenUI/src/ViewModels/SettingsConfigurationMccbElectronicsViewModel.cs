/*
 * Presents a reset-of-counter action for the settings screen. It resolves its collaborators from
 * the global service provider and exposes a command that opens a popup through the main window
 * view model. The popup it opens depends on IsSaveBannerVisible. Both possible popups get Init as
 * their completion callback, and Init sets the banner back to hidden. The lifecycle overrides do
 * nothing.
 */
using Braroren.Selneren.Bll.Interfaces;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsConfigurationMccbElectronicsViewModel : ConfigurationBaseViewModel
    {
        private readonly IDeviceHandler _deviceHandler;
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Chooses the popup in ResetOfCounterClick, and the setter raises change notification so
        /// bound controls follow it.
        /// </summary>
        private bool _isSaveBannerVisible;
        private ICommand _resetOfCounterCommand;

        public bool IsSaveBannerVisible
        {
            get => _isSaveBannerVisible;
            set
            {
                _isSaveBannerVisible = value;
                OnPropertyChanged(nameof(IsSaveBannerVisible));
            }
        }

        [SuppressMessage("ReSharper", "ConstantConditionalAccessQualifier")]
        public ICommand ResetOfCounterCommand
        {
            get => _resetOfCounterCommand;
            set
            {
                _resetOfCounterCommand = value;
                OnPropertyChanged(nameof(ResetOfCounterCommand));
            }
        }

        public override string Name => nameof(SettingsConfigurationMccbElectronicsViewModel);

        public override string Title => nameof(SettingsConfigurationMccbElectronicsViewModel);
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// GetRequiredService throws if a service is not registered. Init runs last so a new
        /// instance starts with the banner hidden.
        /// </summary>
        public SettingsConfigurationMccbElectronicsViewModel()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            ResetOfCounterCommand = new RelayCommand(x => { ResetOfCounterClick(); });
            Init();
        }

        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }

        public override void ReloadData()
        {
        }

        public override void ResetValues()
        {
        }

        public void Init()
        {
            _logger.Trace($"{Title} call {nameof(Init)} method");
            IsSaveBannerVisible = false;
        }

        private void ResetOfCounterClick()
        {
            // While the banner is visible, a confirmation popup set to the ResetOfCounter option
            // is shown, with Init passed to its constructor.
            if (IsSaveBannerVisible)
            {
                ((ConfigurationEraseAndResetCommandConfirmationPopUp)_mainWindowViewModel
                .ChangePopUp(new ConfigurationEraseAndResetCommandConfirmationPopUp(Init), true, true))
                    .SetButtonOption(ConfigurationResetAndEraseOption.ResetOfCounter);
            }
            else
            {
                // The casts expose setup methods on the returned popup. Registering Init as the
                // finish action hides the banner once the reset completes.
                var viewModel = (ResetOfCounterViewModel)_mainWindowViewModel.ChangePopUp(new ResetOfCounterViewModel(), true, true);
                viewModel.SetDeviceType();
                viewModel.SetResetFinishedAction(Init);
            }

            // Runs after either branch, once the chosen popup is configured.
            _mainWindowViewModel.ChangePopUpVisibility();
        }
    }
}
