using System;
using System.ComponentModel;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Popup wrapper that runs an optional callback when it is hidden.
    /// </summary>
    public class ConnectPopupViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IServiceProvider _serviceProvider;

        public Action OnPopupHide { get; set; }

        public ConnectPopupViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        public void ChangePopUpVisibility(bool status)
        {
            _mainWindowViewModel.ChangePopUpVisibility(status);
            // OnPopupHide is called only when hiding, and only after visibility has been changed.
            if (!status && OnPopupHide != null)
            {
                OnPopupHide();
            }
        }

        public bool IsCurrentPopup()
        {
            // Throws if no popup is current, because CurrentPopUp is dereferenced without a check.
            return _mainWindowViewModel.CurrentPopUp.GetType() == typeof(ConnectPopupViewModel);
        }

        /// <summary>
        /// The type of the page owning OnPopupHide is appended, so a page's cached pop-up never runs
        /// another page's hide action (the commands and testing pages set one, the others none).
        /// </summary>
        public override string Name => "ConnectPopupViewModel" + OnPopupHide?.Target?.GetType().Name;
        public override string Title => "ConnectPopupViewModel";

        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }
    }
}
