using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    #region Usings

    #endregion

    /// <summary>
    /// Defines the <see cref="CommissioningTripDeviceConnectingViewModel" />.
    /// </summary>
    public class CommissioningTripDeviceConnectingViewModel : BaseViewModel, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Defines the _notifyOnClosePopup.
        /// </summary>
        private Action<object> _notifyOnClosePopup;

        /// <summary>
        /// Defines the _mainWindowViewModel.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CommissioningTripDeviceConnectingViewModel"/> class.
        /// </summary>
        /// <inheritdoc/>
        public CommissioningTripDeviceConnectingViewModel()
        {
            // Stays null until SetNotifyOnClosePopup is called; the invoke is null-conditional, so
            // closing before that is harmless.
            _notifyOnClosePopup = null;
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the Name.
        /// </summary>
        public override string Name => "CommissioningTripDeviceConnectingViewModel";

        /// <summary>
        /// Gets the Title.
        /// </summary>
        public override string Title => "CommissioningTripDeviceConnectingViewModel";
        #endregion

        #region Methods
        /// <summary>
        /// The Awake.
        /// </summary>
        public override void Awake()
        {
        }

        /// <summary>
        /// The Initialize.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// The OnExit.
        /// </summary>
        public override void OnExit()
        {
        }
        #endregion

        /// <summary>
        /// The SetNotifyOnClosePopup.
        /// </summary>
        /// <param name="notifyOnClosePopup">The notifyOnClosePopup<see cref="Action{object}"/>.</param>
        public void SetNotifyOnClosePopup(Action<object> notifyOnClosePopup)
        {
            _notifyOnClosePopup = notifyOnClosePopup;
        }

        /// <summary>
        /// Forwards the visibility change to the main window. Only when the pop-up is hidden is the
        /// listener notified, with false.
        /// </summary>
        public void ChangePopUpVisibility(bool status)
        {
            // _mainWindowViewModel is assigned through GetRequiredService, which throws rather
            // than returning null, so the null-conditional here never skips the call.
            _mainWindowViewModel?.ChangePopUpVisibility(status);
            if (!status)
            {
                _notifyOnClosePopup?.Invoke(status);
            }
        }
    }
}
