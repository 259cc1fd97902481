/*
 * Lets the user pick which groups of min/max meter values to reset and sends that choice to the
 * device. Initialize clears every selection and decides whether THD can be chosen. The check boxes
 * bind to the Selected properties, whose setters also refresh IsResetButtonEnabled. ResetCounters
 * swaps the pop-up for an erase animation, starts a five-second timer and passes one text per
 * selected group to the device handler. When the timer ticks, it runs the callback given to
 * SetResetFinishedAction and then changes pop-up visibility through the main window view model;
 * the callback is read at tick time, so it can be set any time before then.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs.Enums;

namespace Braroren.Selneren.UI.ViewModels
{
    public class ResetOfMinMaxMetersViewModel : BaseViewModel
    {
        /// <summary>
        /// Main window view model through which the pop-up content is swapped and its visibility
        /// changed.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        private ICommand _eraseCommand;
        /// <summary>
        /// Callback run when the five-second timer after a reset ticks; it may stay null, since it
        /// is invoked with a null check.
        /// </summary>
        private Action _resetFinishedAction;
        private bool _currentSelected;
        private bool _frequencySelected;
        private bool _iDemandSelected;
        /// <summary>
        /// Whether THD may be chosen; Initialize sets it from the product and SelectAll copies it
        /// into ThdSelected.
        /// </summary>
        private bool _isThdEnabled;
        private bool _pDemandSelected;
        private bool _powerFactorSelected;
        private bool _powerSelected;
        private bool _thdSelected;
        private bool _voltageSelected;
        private ICommand _cancelCommand;
        private ICommand _closeFromXCommand;
        #region Constructor
        public ResetOfMinMaxMetersViewModel()
        {
            SelectAllCommand = new RelayCommand(x => { SelectAll(); });
            ResetCommand = new RelayCommand(x => { ResetCounters(); });
            // Cancel and the X button only change pop-up visibility; neither clears the
            // selections, which Initialize does on the next showing.
            CancelCommand = new RelayCommand(x => { ClosePopUp(); });
            CloseFromXCommand = new RelayCommand(y => { ClosePopUp(); });

            // GetRequiredService throws if MainWindowViewModel or IDeviceHandler is not
            // registered, so this view model can only be built once the provider is set up.
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
        }

        #endregion

        #region Commands
        public ICommand SelectAllCommand { get; set; }
        public ICommand ResetCommand
        {
            get => _eraseCommand;
            set
            {
                _eraseCommand = value;
                OnPropertyChanged();
            }
        } 
        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                _cancelCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand CloseFromXCommand
        {
            get => _closeFromXCommand;
            set
            {
                _closeFromXCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion
        #region Actions / Functions

        public bool CurrentSelected
        {
            get => _currentSelected;
            set
            {
                // Each selection setter also raises a change for IsResetButtonEnabled, because
                // that property has no field of its own and the view would otherwise keep a stale
                // enabled state.
                _currentSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on each read: true when at least one group is selected, e.g. only
        /// FrequencySelected set gives true, and all eight cleared gives false.
        /// </summary>
        public bool IsResetButtonEnabled => CurrentSelected 
                                            || VoltageSelected
                                            || PowerSelected
                                            || PowerFactorSelected
                                            || ThdSelected
                                            || FrequencySelected
                                            || IDemandSelected
                                            || PDemandSelected;

        public bool IsThdEnabled
        {
            get => _isThdEnabled;
            set
            {
                _isThdEnabled = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsThdEnabled));
            }
        }

        public bool VoltageSelected
        {
            get => _voltageSelected;
            set
            {
                _voltageSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged();
            }
        }
        public override string Name
        {
            get => nameof(ResetOfMinMaxMetersViewModel);
        }

        public bool PowerSelected
        {
            get => _powerSelected;
            set
            {
                _powerSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged();
            }
        }
        public bool PowerFactorSelected
        {
            get => _powerFactorSelected;
            set
            {
                _powerFactorSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged();
            }
        }

        public bool ThdSelected
        {
            get => _thdSelected;
            set
            {
                _thdSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged();
            }
        }

        public bool FrequencySelected
        {
            get => _frequencySelected;
            set
            {
                _frequencySelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged();
            }
        }

        public bool IDemandSelected
        {
            get => _iDemandSelected;
            set
            {
                _iDemandSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged();
            }
        }

        public bool PDemandSelected
        {
            get => _pDemandSelected;
            set
            {
                _pDemandSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged();
            }
        }

        public override string Title
        {
            get => nameof(ResetOfMinMaxMetersViewModel);
        }

        #endregion
        #region Functions

        private void SelectAll()
        {
            // Each assignment goes through its setter, so the reset button state is refreshed as
            // well.
            CurrentSelected = true;
            VoltageSelected = true;
            PowerSelected = true;
            PowerFactorSelected = true;
            FrequencySelected = true;
            IDemandSelected = true;
            PDemandSelected = true;
            // THD takes IsThdEnabled rather than true, so Select all never selects THD on a
            // product where it is disabled.
            ThdSelected = IsThdEnabled;
        }
        
        public override void Awake()
        {
        }

        /// <summary>
        /// Replaces any earlier callback; the stored value is used only when the reset timer ticks.
        /// </summary>
        public void SetResetFinishedAction(Action resetFinishedAction)
        {
            _resetFinishedAction = resetFinishedAction;
        }
        public override void Initialize()
        {
            // All selections are cleared on each Initialize, so a reopened pop-up starts with
            // nothing chosen and the reset button disabled.
            CurrentSelected = false;
            VoltageSelected = false;
            PowerSelected = false;
            PowerFactorSelected = false;
            ThdSelected = false;
            FrequencySelected = false;
            IDemandSelected = false;
            PDemandSelected = false;
            // THD stays available by default; only for an ACB energy product is it set from the
            // product flag, and a null product keeps it true.
            IsThdEnabled = true;
            if (ProductService.IsProductACBEnergy())
            {
                // Feature availability is read from the device before the product's IsTHDIEnabled
                // flag is taken on the next line.
                _deviceHandler?.ReadAppFeatureAvailablilityForEnergy();
                IsThdEnabled = ConstantsProperties.GetProduct()?.IsTHDIEnabled ?? true;
            }

        }

        public override void OnExit()
        {

        }


        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        private void ResetCounters()
        {
            // A DispatcherTimer ticks on the dispatcher, so its handler cannot run until this
            // method has returned, including the device call at its end.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (sender, e) =>
            {
                // Stopping first makes the handler run only once.
                timer.Stop();

                // After five seconds the finished callback runs first, then pop-up visibility is
                // changed through the main window view model.
                _resetFinishedAction?.Invoke();
                _mainWindowViewModel.ChangePopUpVisibility();

            };
            // TimeSpan(0, 0, 5) is zero hours, zero minutes and five seconds, so the erase
            // animation is shown that long before the tick handler runs.
            timer.Interval = new TimeSpan(0, 0, 5);
            ((DeleteAnimationViewModel)_mainWindowViewModel.ChangePopUp(new DeleteAnimationViewModel())).SetButtonOption(
                ConfigurationResetAndEraseOption.EraseAnimation);
            // The timer starts before the device call, so the five seconds count from the click
            // rather than from the end of the reset.
            timer.Start();
            
            // Reset Count
            var resetCounterList = new List<string>();
            
            // Current Max/Min 
            if (CurrentSelected) resetCounterList.Add("Reset min/max Current");
            
            // Voltage Max/Min 
            if (VoltageSelected) resetCounterList.Add("Reset min/max Voltage");

            // Power Max/Min 
            if (PowerSelected) resetCounterList.Add("Reset min/max Power");

            // FP Max/Min 
            if (PowerFactorSelected) resetCounterList.Add("Reset min/max Fundamental power factor");

            // THD Max/Min 
            if (ThdSelected) resetCounterList.Add("Reset min/max THD");

            //Frequency Max/Min 
            if (FrequencySelected) resetCounterList.Add("Reset min/max Frequency");

            // IDemand Max/Min 
            if (IDemandSelected) resetCounterList.Add("Reset min/max OnDemand current");

            // PDemand Max/Min 
            if (PDemandSelected) resetCounterList.Add("Reset min/max OnDemand power");
            
            // One text per selected group, in the fixed order above, is passed as it stands, so
            // changing a text changes what the handler receives. The reset button is disabled
            // while nothing is selected, so the list normally has at least one entry.
            _deviceHandler.ResetMinMaxCounters(resetCounterList);
        }

        #endregion
    }
}
