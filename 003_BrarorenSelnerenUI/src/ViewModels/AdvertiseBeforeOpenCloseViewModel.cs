using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    #region Usings
    #endregion
    /// <summary>
    /// Defines the <see cref="AdvertiseBeforeOpenCloseViewModel" />.
    /// </summary>
    public class AdvertiseBeforeOpenCloseViewModel : BaseViewModel, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Defines the _mainWindowViewModel.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Defines the _closeFromOkCommand.
        /// </summary>
        private ICommand _closeFromOkCommand;

        /// <summary>
        /// Defines the _onClose.
        /// </summary>
        private readonly Action _onClose;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the CloseFromOkCommand.
        /// </summary>
        public ICommand CloseFromOkCommand
        {
            get => _closeFromOkCommand;
            set
            {
                _closeFromOkCommand = value;
                OnPropertyChanged(nameof(CloseFromOkCommand));
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvertiseBeforeOpenCloseViewModel"/> class.
        /// </summary>
        /// <inheritdoc />
        public AdvertiseBeforeOpenCloseViewModel(Action onClose)
        {
            // The callback is stored as given and is not null-checked; ClosePopUp calls it without
            // a null check.
            _onClose = onClose;
            // OK is the only command this pop-up offers; the main window does not close it any
            // other way.
            CloseFromOkCommand = new RelayCommand(x => { ClosePopUp(); });
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        /// <summary>
        /// Hides the pop-up first and then runs the caller's callback, so the callback sees the
        /// pop-up already closed and is free to open another one.
        /// </summary>
        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility(null);
            _onClose.Invoke();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the Name.
        /// </summary>
        public override string Name => "AdvertiseBeforeOpenCloseViewModel";

        /// <summary>
        /// Gets the Title.
        /// </summary>
        public override string Title => "AdvertiseBeforeOpenCloseViewModel";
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
    }
    #region Usings
    #endregion
}
