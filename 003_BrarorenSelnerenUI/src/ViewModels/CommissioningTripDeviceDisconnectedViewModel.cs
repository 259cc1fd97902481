/*
 * Backs a pop-up with two close commands, OK and X. Each one changes the main window's pop-up
 * visibility to false and then reports which button was used to an optional callback: true for OK,
 * false for X. The callback is set after construction through SetNotifyOnClosePopup and stays null
 * until then, so closing before that only hides the pop-up. MainWindowViewModel comes from the
 * global service provider in the constructor, so that provider must be built before this class is
 * created.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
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
    /// Defines the <see cref="CommissioningTripDeviceDisconnectedViewModel" />.
    /// </summary>
    public class CommissioningTripDeviceDisconnectedViewModel : BaseViewModel, INotifyPropertyChanged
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
        /// <summary>
        /// Backing field for the command the OK button binds to; it is assigned once, in the
        /// constructor, through the property setter.
        /// </summary>
        private ICommand _closeFromOkCommand;
        private ICommand _closeFromXCommand;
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
                // Raising the change means a command replaced after the view has bound is still
                // picked up.
                OnPropertyChanged(nameof(CloseFromOkCommand));
            }
        }

        /// <summary>
        /// Gets or sets the CloseFromXCommand.
        /// </summary>
        public ICommand CloseFromXCommand
        {
            get => _closeFromXCommand;
            set
            {
                _closeFromXCommand = value;
                OnPropertyChanged(nameof(CloseFromXCommand));
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CommissioningTripDeviceDisconnectedViewModel"/> class.
        /// </summary>
        /// <inheritdoc/>
        public CommissioningTripDeviceDisconnectedViewModel()
        {
            _notifyOnClosePopup = null;
            // Both commands wrap private handlers and ignore the command parameter x.
            CloseFromOkCommand = new RelayCommand(x =>
            {
                OnCloseFromOk();
            });
            CloseFromXCommand = new RelayCommand(x =>
            {
                OnCloseFromX();
            });
            // GetRequiredService throws if MainWindowViewModel is not registered, so construction
            // fails rather than leaving the field null.
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        private void OnCloseFromOk()
        {
            // Visibility is changed first and the callback runs second, so whatever the callback
            // does happens after this pop-up has been closed.
            _mainWindowViewModel.ChangePopUpVisibility(false);
            // With no callback set, the null-conditional skips reporting; true marks the OK path.
            _notifyOnClosePopup?.Invoke(true);
        }

        private void OnCloseFromX()
        {
            _mainWindowViewModel.ChangePopUpVisibility(false);
            // false lets the receiver tell a dismissal from the X button apart from an OK
            // confirmation.
            _notifyOnClosePopup?.Invoke(false);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the Name.
        /// </summary>
        public override string Name => "CommissioningTripDeviceDisconnectedViewModel";

        /// <summary>
        /// Gets the Title.
        /// </summary>
        public override string Title => "CommissioningTripDeviceDisconnectedViewModel";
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
            // Replaces any earlier callback; passing null turns reporting off again.
            _notifyOnClosePopup = notifyOnClosePopup;
        }
    }
}
