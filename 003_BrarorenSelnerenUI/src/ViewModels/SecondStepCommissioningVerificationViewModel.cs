/*
 * Compares the selected device's file values with the connected device on type, the In value and
 * number of poles. SecurityCheckPassed fills three strings from ConstantsProperties.DeviceSelected
 * and three from ConstantsProperties.GetProduct. It then makes one row visible for each mismatch
 * and returns true only when none differ. The pop-up view binds to the six strings and three row
 * flags and closes through OK or X.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using Braroren.Selneren.Common;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SecondStepCommissioningVerificationViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private ICommand _closeFromOkCommand;
        private ICommand _closeFromXCommand;
        /// <summary>
        /// Row flags: the first is for type, the second for In, the third for poles; each true
        /// means that row shows a mismatch.
        /// </summary>
        private bool _firstRowVisibility;
        private bool _secondRowVisibility;
        private bool _thridRowVisibility;
        private string _inFileDevice;
        private string _polesNumberFileDevice;
        private string _typeFileDevice;
        
        private string _polesNumberConnectedDevice;
        private string _typeConnectedDevice;
        private string _inConnectedDevice;
        #region Constructor
        public SecondStepCommissioningVerificationViewModel()
        {
            // Both buttons only change pop-up visibility and have no effect on the check result.
            CloseFromOkCommand = new RelayCommand(x => ClosePopUp());
            CloseFromXCommand = new RelayCommand(x => ClosePopUp());
            
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
        }
        #endregion
        #region Commands

        public ICommand CloseFromOkCommand
        {
            get => _closeFromOkCommand;
            set
            {
                _closeFromOkCommand = value;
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

        public bool FirstRowVisibility
        {
            get => _firstRowVisibility;
            set
            {
                _firstRowVisibility = value;
                OnPropertyChanged();
            }
        }

        public bool SecondRowVisibility
        {
            get => _secondRowVisibility;
            set
            {
                _secondRowVisibility = value;
                OnPropertyChanged();
            }
        }

        public bool ThridRowVisibility
        {
            get => _thridRowVisibility;
            set
            {
                _thridRowVisibility = value;
                OnPropertyChanged();
            }
        }

        public string InFileDevice
        {
            get => _inFileDevice;
            set
            {
                _inFileDevice = value;
                OnPropertyChanged();
            }
        }

        public string PolesNumberFileDevice
        {
            get => _polesNumberFileDevice;
            set
            {
                _polesNumberFileDevice = value;
                OnPropertyChanged();
            }
        }

        public string TypeFileDevice
        {
            get => _typeFileDevice;
            set
            {
                _typeFileDevice = value;
                OnPropertyChanged();
            }
        }

        public string PolesNumberConnectedDevice
        {
            get => _polesNumberConnectedDevice;
            set
            {
                _polesNumberConnectedDevice = value;
                OnPropertyChanged();
            }
        }

        public string TypeConnectedDevice
        {
            get => _typeConnectedDevice;
            set
            {
                _typeConnectedDevice = value;
                OnPropertyChanged();
            }
        }

        public string InConnectedDevice
        {
            get => _inConnectedDevice;
            set
            {
                _inConnectedDevice = value;
                OnPropertyChanged();
            }
        }

        #endregion
        #region Actions / Functions
        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        public override string Name
        {
            get => nameof(SecondStepCommissioningVerificationViewModel);
        }

        public override string Title
        {
            get => nameof(SecondStepCommissioningVerificationViewModel);
        }
        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public bool SecurityCheckPassed()
        {
            // Rows are cleared first, so a repeated call does not keep mismatches found by an
            // earlier one.
            FirstRowVisibility = false;
            SecondRowVisibility = false;
            ThridRowVisibility = false;
            // Poles are compared as text of the integer value, e.g. 3 poles on both sides gives
            // "3" against "3".
            PolesNumberFileDevice = ((int)ConstantsProperties.DeviceSelected.NumberOfPoles).ToString();
            TypeFileDevice = ConstantsProperties.DeviceSelected.ProductType;
            InFileDevice = ConstantsProperties.DeviceSelected.DictionaryOfSettingsWithValues.In_A;

            var device = ConstantsProperties.GetProduct();
            // Zero poles on the connected device becomes an empty string, so against e.g. "3" from
            // the file the third row shows.
            PolesNumberConnectedDevice = device.Poles != 0 ? ((int)device.Poles).ToString() : string.Empty;
            // A null type or rating from the connected device becomes an empty string before
            // comparison.
            TypeConnectedDevice = device.DeviceType ?? string.Empty;
            InConnectedDevice = device.Rating ?? string.Empty;

            // String != is ordinal, so a difference only in letter case still counts as a type
            // mismatch.
            if (TypeFileDevice != TypeConnectedDevice)
                FirstRowVisibility = true;

            // && binds tighter than ||, so the row shows when both values parse and differ under
            // Utils.IsDoubleEquals, or when either fails to parse. For example, "630" against
            // "630.0" parses to equal numbers and keeps it hidden, while "630" against an empty
            // string shows it. The invariant culture reads "." as the decimal separator.
            if (double.TryParse(InFileDevice, NumberStyles.Any,
                CultureInfo.InvariantCulture, out var one) &&
                double.TryParse(InConnectedDevice, NumberStyles.Any,
                CultureInfo.InvariantCulture, out var two) &&
                !Utils.IsDoubleEquals(one, two) || !double.TryParse(InFileDevice, NumberStyles.Any,
                CultureInfo.InvariantCulture, out var _) ||
                !double.TryParse(InConnectedDevice, NumberStyles.Any,
                CultureInfo.InvariantCulture, out var _))
                SecondRowVisibility = true;

            if (PolesNumberFileDevice != PolesNumberConnectedDevice)
                ThridRowVisibility = true;

            // True only when all three rows are hidden, e.g. a type mismatch alone makes it false.
            return !(FirstRowVisibility || SecondRowVisibility || ThridRowVisibility);
        }
        public override void OnExit()
        {

        }

        #endregion
    }
}
