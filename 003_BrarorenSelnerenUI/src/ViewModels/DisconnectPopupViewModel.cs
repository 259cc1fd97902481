/*
 * Popup view model shown when the device disconnects; it keeps no state of its own and passes
 * visibility changes to the main window view model, which it fetches from the static service
 * provider.
 */
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DisconnectPopupViewModel : BaseViewModel, INotifyPropertyChanged
    {
        #region Variable Diclaring
        private readonly IServiceProvider _serviceProvider;
        private readonly MainWindowViewModel _mainWindowViewModel;

        #endregion

        #region Constructor
        public DisconnectPopupViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Lets the popup's view hide or show the popup layer without holding its own reference to
        /// the main window.
        /// </summary>
        public void ChangePopUpVisibility(bool status)
        {
            _mainWindowViewModel.ChangePopUpVisibility(status);
        }
        /// <summary>
        /// Exact type comparison, so a subclass popup would not count; CurrentPopUp must be set, as
        /// GetType is called on it.
        /// </summary>
        public bool IsCurrentPopup()
        {
            return _mainWindowViewModel.CurrentPopUp.GetType() == typeof(DisconnectPopupViewModel);
        }
        #endregion
        #region UI MVVM
        public override string Name => "DisconnectPopupViewModel";

        public override string Title => "DisconnectPopupViewModel";

        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }
        #endregion
    }
}
