/*
 * Lets the user pick which poles (L1, L2, L3, N) and which curve sections (LTD, STD, INST, GF) to
 * test, with an Ir multiplier, and shows a time estimate for the run. Initialize resets every
 * checkbox, reads device data through IDeviceHandler according to the product family, builds the
 * Ir stepper at 6 and hides the options that the connected product's settings switch off. Each
 * checkbox setter refreshes IsStartButtonEnabled and recomputes the estimate, which copies the
 * choices into the shared Common.ConstantsProperties.TestingCurveChoices and asks a
 * ProgressbarHandler for the time to completion. Start writes the choices once more and navigates
 * to "TestingPage". Initialize must run before the checkboxes are set, because the estimate uses
 * the handler it creates.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Common;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.UI.Providers;
using Microsoft.Extensions.DependencyInjection;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Bll.Implementations;
using System.Windows.Media;
using Braroren.Selneren.Common.Dependency;

namespace Braroren.Selneren.UI.ViewModels
{
    public class TestingCurveChoicesViewModel: BaseViewModel
    {
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        private bool _l1IsSelected = false;
        private bool _l2IsSelected = false;
        private bool _l3IsSelected = false;
        private bool _nIsSelected = false;
        private bool _instSelected = false;
        private bool _stdSelected = false;
        private bool _ltdSelected = false;
        private bool _gfSelected = false;
        private bool _isNPoleVisible;
        private bool _isSTDVisible;
        private bool _isINSTVisible;
        private bool _isGFVisible;
        private bool _isDeviceEnergy;
        private string _calculation;
        private ProgressbarHandler _progressbarHandler;
        private string _timeEstimation;
        /// <summary>
        /// Stepper for the Ir multiplier. It is null until Initialize creates it, which is why
        /// SetTestingCurveChoices falls back to 6.
        /// </summary>
        private PropertyWithStepsViewModel<TestingChoiceEnum> _Ir;

        /// <summary>
        /// The device handler comes from the static DependencyInjection.ServiceProvider, and
        /// GetRequiredService throws if none is registered. The visibility flags start false and
        /// only become meaningful after Initialize.
        /// </summary>
        public TestingCurveChoicesViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();

            NavigateBack = new RelayCommand(OnNavigateBack);
            SelectAllCommand = new RelayCommand(SelectAll);
            StartClickedCommand = new RelayCommand(StartClicked);
            NextClickedEvent = new RelayCommand(x => OnNextClicked());

            IsNPoleVisible = false;
            IsSTDVisible = false;
        }

        /// <summary>
        /// The choices are written to the shared store before navigating, so the testing page finds
        /// the current selection even if no estimate ran after the last change.
        /// </summary>
        private void StartClicked(object obj)
        {
            SetTestingCurveChoices();

            NavigateEvent.Invoke("TestingPage");
        }

        /// <summary>
        /// Copies the view state into the static shared TestingCurveChoices, which outlives this
        /// view model. A null stepper yields Ir 6, the same value Initialize gives the stepper as
        /// its initial value.
        /// </summary>
        private void SetTestingCurveChoices()
        {
            Common.ConstantsProperties.TestingCurveChoices.GfSelected = GfSelected;
            Common.ConstantsProperties.TestingCurveChoices.L1IsSelected = L1IsSelected;
            Common.ConstantsProperties.TestingCurveChoices.L2IsSelected = L2IsSelected;
            Common.ConstantsProperties.TestingCurveChoices.L3IsSelected = L3IsSelected;
            Common.ConstantsProperties.TestingCurveChoices.NIsSelected = NIsSelected;
            Common.ConstantsProperties.TestingCurveChoices.StdSelected = StdSelected;
            Common.ConstantsProperties.TestingCurveChoices.LtdSelected= LtdSelected;
            Common.ConstantsProperties.TestingCurveChoices.InstSelected = InstSelected;
            Common.ConstantsProperties.TestingCurveChoices.Ir = Ir?.Value ?? 6;
        }

        /// <summary>
        /// L1 to L3 and LTD are always set, while N, STD, GF and INST are set only when visible, so
        /// hidden options stay unselected. Each assignment goes through its setter, so the estimate
        /// can be recomputed up to eight times here.
        /// </summary>
        private void SelectAll(object obj)
        {
            L1IsSelected = true;
            L2IsSelected = true;
            L3IsSelected = true;

            if (IsNPoleVisible)
            {
                NIsSelected = true;
            }

            LtdSelected = true;

            if (IsSTDVisible)
            {
                StdSelected = true;
            }

            if (IsGFVisible)
            {
                GfSelected = true;
            }

            if (IsINSTVisible)
            {
                InstSelected = true;
            }
        }

        public ICommand NextClickedEvent { get; set; }
        private void OnNextClicked()
        {
        }

        private void OnNavigateBack(object obj)
        {
            NavigateEvent.Invoke("TestingStartingPage");
        }

        public ICommand NavigateBack { get; set; }
        public ICommand SelectAllCommand { get; set; }
        public ICommand StartClickedCommand { get; set; }
        public override string Name => "TestingCurveChoicesViewModel";

        public override string Title => "TestingCurveChoicesViewModel";

        public PropertyWithStepsViewModel<TestingChoiceEnum> Ir
        {
            get { return _Ir; }
            set
            {
                _Ir = value;
                OnPropertyChanged("Ir");
            }
        }

        /// <summary>
        /// _progressbarHandler is created before ResetCheckboxes because clearing the flags one at
        /// a time can leave Start enabled for a few steps, and each of those steps runs an estimate
        /// through the handler. Only the first matching product-family branch reads settings; if
        /// none matches, only the testing-page data is read.
        /// </summary>
        public override void Initialize()
        {
            _progressbarHandler = new ProgressbarHandler();
            ResetCheckboxes();
            _deviceHandler.ReadDataForTestingPage();

            if (ProductService.IsProductACBEnergy())
            {
                _deviceHandler.ReadDeviceSettingsValuesForEnergy();
            }
            else if (ProductService.IsProductACBBasic())
            {
                _deviceHandler.ReadAllDeviceSettingsValues();
            }
            else if (ProductService.IsProductMCCBSmart())
            {
                _deviceHandler.ReadDeviceSettingsValuesForMccbSmart();
            }
            else if (ProductService.IsProductMCCBElectronics())
            {
                _deviceHandler.ReadDeviceSettingsValuesForMCCB();
            }

            // Both colours use the same WhiteBrush resource. FindResource throws if the key is
            // missing, and the "as Brush" cast gives null if the resource is not a Brush.
            IColorProvider colorProvider = new ColorProvider(Application.Current.FindResource("WhiteBrush") as Brush,
                Application.Current.FindResource("WhiteBrush") as Brush);
            var product = Common.Constants.ConstantsProperties.GetProduct();
            // OnSettingsChange is the stepper's callback, so every change to Ir refreshes the
            // ampere label and the time estimate.
            Ir = new PropertyWithStepsViewModel<TestingChoiceEnum>(OnSettingsChange, TestingChoiceEnum.Ir, TestingChoiceOptionEnum.Ir, 1.3m, 10, 0.1m, colorProvider);
            Ir.InitialValue = 6;
            // Called directly so the Calculation label is filled for the initial value of 6.
            CalculateIr();
            // All four options start visible and the rules below only ever hide them, so one rule
            // cannot undo another. For example, a three-pole device with NeutralProtectionActive
            // "ON" but In_proc "OFF" still hides N at the last rule.
            IsNPoleVisible = true;
            IsSTDVisible = true;
            IsGFVisible = true;
            IsINSTVisible = true;
            TimeEstimation = string.Empty;

            // A three-pole device shows N only when neutral protection is "ON".
            if (product.Poles == Common.DTOs.Enums.DevicePolesNoEnum.Three && product.NeutralProtectionActive != "ON")
            {
                IsNPoleVisible = false;
            }

            // The LI type hides both STD and GF, and the two LSI types hide GF only. Any other
            // type keeps them unless the setting checks below hide them.
            if (product.DeviceType == "ACB Sentinel LI")
            {
                IsSTDVisible = false;
                IsGFVisible = false;
            }
            else if (product.DeviceType == "ACB Sentinel LSI" || product.DeviceType == "ACB Sentinel Energy LSI")
            {
                IsGFVisible = false;
            }

            if (product.Isd == "OFF" || product.ShortProtectionActive == "OFF")
            {
                IsSTDVisible = false;
            }

            if (product.Ii == "OFF" || product.InstantaneousProtectionActive == "OFF")
            {
                IsINSTVisible = false;
            }

            // Ig "OFF" hides GF for every device type, but GroundProtectionActive "OFF" hides it
            // only on the Energy LSIG type.
            if (product.Ig == "OFF" || (product.DeviceType == "ACB Sentinel Energy LSIG" &&
                                                         product.GroundProtectionActive == "OFF"))
            {
                IsGFVisible = false;
            }

            if (product.In_proc == "OFF" || product.NeutralProtectionActive == "OFF")
            {
                IsNPoleVisible = false;
            }
        }

        /// <summary>
        /// The arguments are ignored because any stepper change calls for the same two refreshes.
        /// </summary>
        private void OnSettingsChange(TestingChoiceEnum settingsType, object setting, object value, bool useConverterToDisplay)
        {
            CalculateIr();
            CalculateEstimatedTime();
        }

        /// <summary>
        /// Multiplies the stepper value by the product's Ir_A amps. For example, 6 × "400" gives "=
        /// 2400 A". Decimal Math.Round rounds midpoints to even, so 1.3 × 125 = 162.5 shows as "=
        /// 162 A". If Ir_A does not convert, Calculation becomes null.
        /// </summary>
        private void CalculateIr()
        {
            var currentValue = Utils.TryConvertToDecimal(Common.Constants.ConstantsProperties.GetProduct().Ir_A, out bool flag);
            Calculation = flag ? $"= {Math.Round(Ir.Value * currentValue)} A" : null;
        }

        /// <summary>
        /// GF is cleared first because it alone enables Start. Each setter still recomputes the
        /// estimate, until the remaining flags no longer satisfy IsStartButtonEnabled.
        /// </summary>
        private void ResetCheckboxes()
        {
            GfSelected = false;

            L1IsSelected = false;
            L2IsSelected = false;
            L3IsSelected = false;
            NIsSelected = false;
            StdSelected = false;
            LtdSelected = false;
            InstSelected = false;
        }

        public override void Awake()
        {

        }

        public override void OnExit()
        {

        }

        /// <summary>
        /// GF alone is enough; otherwise at least one pole and at least one curve section are
        /// needed. L2 with INST gives true, L1 alone gives false, and GF alone gives true.
        /// </summary>
        public bool IsStartButtonEnabled {
            get
            {
                return (GfSelected || ((L1IsSelected ||
                                        L2IsSelected ||
                                        L3IsSelected ||
                                        NIsSelected) &&
                                       (InstSelected ||
                                        StdSelected ||
                                        LtdSelected || GfSelected)));
            }        
        }

        /// <summary>
        /// Every checkbox setter follows the same pattern: store the value, notify the dependent
        /// IsStartButtonEnabled and the property itself, then recompute the estimate.
        /// </summary>
        public bool L1IsSelected
        {
            get { return _l1IsSelected; }
            set
            {
                _l1IsSelected = value;
                OnPropertyChanged("IsStartButtonEnabled");
                OnPropertyChanged("L1IsSelected");
                CalculateEstimatedTime();
            }
        }

        public bool L2IsSelected
        {
            get { return _l2IsSelected; }
            set
            {
                _l2IsSelected = value;
                OnPropertyChanged("IsStartButtonEnabled");
                OnPropertyChanged("L2IsSelected");
                CalculateEstimatedTime();
            }
        }

        public bool L3IsSelected
        {
            get { return _l3IsSelected; }
            set
            {
                _l3IsSelected = value;
                OnPropertyChanged("IsStartButtonEnabled");
                OnPropertyChanged("L3IsSelected");
                CalculateEstimatedTime();
            }
        }

        public bool NIsSelected
        {
            get { return _nIsSelected; }
            set
            {
                _nIsSelected = value;
                OnPropertyChanged("IsStartButtonEnabled");
                OnPropertyChanged("NIsSelected");
                CalculateEstimatedTime();
            }
        }

        public bool InstSelected
        {
            get { return _instSelected; } 
            set
            {
                _instSelected = value;
                OnPropertyChanged("IsStartButtonEnabled");
                OnPropertyChanged("InstSelected");
                CalculateEstimatedTime();
            }
        }

        public bool StdSelected
        {
            get { return _stdSelected; }
            set
            {
                _stdSelected = value;
                OnPropertyChanged("IsStartButtonEnabled");
                OnPropertyChanged("StdSelected");
                CalculateEstimatedTime();
            }
        }

        public bool LtdSelected
        {
            get { return _ltdSelected; }
            set
            {
                _ltdSelected = value;
                OnPropertyChanged("IsStartButtonEnabled");
                OnPropertyChanged("LtdSelected");
                CalculateEstimatedTime();
            }
        }

        public bool GfSelected
        {
            get { return _gfSelected; }
            set
            {
                _gfSelected = value;
                OnPropertyChanged("IsStartButtonEnabled");
                OnPropertyChanged("GfSelected");
                CalculateEstimatedTime();
            }
        }

        /// <summary>
        /// Every toggle that leaves Start enabled overwrites the shared TestingCurveChoices, even
        /// if Start is never pressed. The device handler's min/max testing values are reinitialised
        /// before the handler runs, and its TimeEstimationToTestingCompletion is then formatted as
        /// minutes.
        /// </summary>
        private void CalculateEstimatedTime()
        {
            if (IsStartButtonEnabled)
            {
                SetTestingCurveChoices();
                _deviceHandler.InitMinMaxValuesForTesting();
                _progressbarHandler.StartTesting(_deviceHandler, Common.Constants.ConstantsProperties.GetProduct(), false, false);
                TimeEstimation = GetProgressTimeLeft(_progressbarHandler.TimeEstimationToTestingCompletion);
            }
            else
            {
                TimeEstimation = string.Empty;
            }
        }

        /// <summary>
        /// Whole minutes are floored and then increased by one when the seconds part is over 30. So
        /// 4:45 gives "5", 4:30 gives "4", and anything under a minute, or negative, gives "&lt;
        /// 1".
        /// </summary>
        private string GetProgressTimeLeft(TimeSpan timeSpan)
        {
            var total = Convert.ToInt32(Math.Floor(timeSpan.TotalMinutes));
            if (total > 0)
            {
                if (timeSpan.Seconds > 30)
                {
                    total++;
                }
                return total.ToString();
            }

            return "< 1";
        }

        public bool IsNPoleVisible
        {
            get { return _isNPoleVisible; } 
            set
            {
                _isNPoleVisible = value;
                OnPropertyChanged("IsNPoleVisible");
            }
        }

        public bool IsSTDVisible
        {
            get { return _isSTDVisible; } 
            set
            {
                _isSTDVisible = value;
                OnPropertyChanged("IsSTDVisible");
            }
        }

        public bool IsINSTVisible
        {
            get { return _isINSTVisible; } 
            set
            {
                _isINSTVisible = value;
                OnPropertyChanged("IsINSTVisible");
            }
        }

        public bool IsGFVisible
        {
            get { return _isGFVisible; }
            set
            {
                _isGFVisible = value;
                OnPropertyChanged("IsGFVisible");
            }
        }

        public bool IsDeviceEnergy
        {
            get { return _isDeviceEnergy; }
            set
            {
                _isDeviceEnergy = value;
                OnPropertyChanged("IsDeviceEnergy");
            }
        }

        public string Calculation
        {
            get { return _calculation; }
            set
            {
                _calculation = value;
                OnPropertyChanged("Calculation");
            }
        }

        /// <summary>
        /// Uses the singular "Minute" resource for "&lt; 1" and "1" and the plural "Minutes"
        /// otherwise. It returns empty when there is no estimate.
        /// </summary>
        public string MinutesTranslation
        {
            get
            {
                if (IsTimeEstimationVisible)
                {
                    if (!(this.TimeEstimation == "< 1" || this.TimeEstimation == "1"))
                    {
                        return Application.Current.FindResource("Minutes").ToString();
                    }
                    else
                    {
                        return Application.Current.FindResource("Minute").ToString();
                    }
                }
                return string.Empty;

            }
        }

        public bool IsTimeEstimationVisible => !string.IsNullOrEmpty(TimeEstimation);
        /// <summary>
        /// The setter also notifies IsTimeEstimationVisible and MinutesTranslation, because both
        /// are computed from this value and have no setters of their own to raise the change.
        /// </summary>
        public string TimeEstimation
        {
            get { return _timeEstimation; }
            set
            {
                _timeEstimation = value;
                OnPropertyChanged("TimeEstimation");
                OnPropertyChanged("IsTimeEstimationVisible");
                OnPropertyChanged("MinutesTranslation");
            }
        }
    }
}
