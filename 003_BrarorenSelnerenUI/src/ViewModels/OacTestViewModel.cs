/*
 * Runs a manual test of the product's output contacts OAC1 to OAC5 from a UI page. Initialize
 * reads the contact configurations through the device handler and labels each contact with a
 * localized name of its signal source. It then clears all check states and, for MCCB Smart
 * products, hides contacts 2 to 5 and the open/close-all hyperlinks. Each open or close handler
 * sets that contact's pair of flags, sends the command to the device and marks the product's OAC
 * test as done; OpenAll and CloseAll run those handlers for every visible contact. OacStatus
 * starts as "NotDone" at construction, and device ports are released on Finish, Back and OnExit.
 */
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class OacTestViewModel : BaseViewModel
    {
        #region Constructor

        /// <summary>
        /// The device handler is resolved first because every command handler uses it.
        /// GetRequiredService throws if IDeviceHandler is not registered.
        /// </summary>
        public OacTestViewModel()
        {
            var di = DependencyInjection.ServiceProvider;
            _deviceHandler = di.GetRequiredService<IDeviceHandler>();

            // Each contact command wraps a parameterless handler. The number in its name maps to
            // device contact index number minus one, so OAC3 drives contact 2.
            NavigateBack = new RelayCommand(OnNavigateBack);
            OpenAllCommand = new RelayCommand(OpenAll);
            CloseAllCommand = new RelayCommand(CloseAll);
            FinishClickedEvent = new RelayCommand(x => OnFinishClicked());
            Oac1OpenClickedEvent = new RelayCommand(x => Oac1OpenClicked());
            Oac1ClosedClickedEvent = new RelayCommand(x => Oac1ClosedClicked());
            Oac2OpenClickedEvent = new RelayCommand(x => Oac2OpenClicked());
            Oac2ClosedClickedEvent = new RelayCommand(x => Oac2ClosedClicked());
            Oac3OpenClickedEvent = new RelayCommand(x => Oac3OpenClicked());
            Oac3ClosedClickedEvent = new RelayCommand(x => Oac3ClosedClicked());
            Oac4OpenClickedEvent = new RelayCommand(x => Oac4OpenClicked());
            Oac4ClosedClickedEvent = new RelayCommand(x => Oac4ClosedClicked());
            Oac5OpenClickedEvent = new RelayCommand(x => Oac5OpenClicked());
            Oac5ClosedClickedEvent = new RelayCommand(x => Oac5ClosedClicked());

            // Set once per instance here, not in Initialize. If the same instance is initialized
            // again, a "Done" status from earlier clicks is kept.
            ConstantsProperties.GetProduct().OacStatus = "NotDone";
        }

        /// <summary>
        /// OAC1 is always driven; OAC2 to OAC5 only when visible, and Initialize makes them
        /// invisible for MCCB Smart products. Before Initialize has run, all four flags are still
        /// false, so only OAC1 would be opened.
        /// </summary>
        private void OpenAll(object obj)
        {
            Oac1OpenClicked();

            if (IsOac2Visible)
                Oac2OpenClicked();

            if (IsOac3Visible)
                Oac3OpenClicked();

            if (IsOac4Visible)
                Oac4OpenClicked();

            if (IsOac5Visible)
                Oac5OpenClicked();

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        /// <summary>
        /// Mirror of OpenAll, using the close handlers and the same visibility checks.
        /// </summary>
        private void CloseAll(object obj)
        {
            Oac1ClosedClicked();

            if (IsOac2Visible)
                Oac2ClosedClicked();

            if (IsOac3Visible)
                Oac3ClosedClicked();

            if (IsOac4Visible)
                Oac4ClosedClicked();

            if (IsOac5Visible)
                Oac5ClosedClicked();

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        #endregion Constructor

        #region HandleButtonFinish

        public ICommand FinishClickedEvent { get; set; }

        /// <summary>
        /// Releases ports before navigating to the testing start page. Back does the same two steps
        /// in the same order.
        /// </summary>
        private void OnFinishClicked()
        {
            _deviceHandler.ReleaseAllPorts();
            NavigateEvent.Invoke("TestingStartingPage");
        }

        #endregion HandleButtonFinish

        #region Backclick

        /// <summary>
        /// Identical to Finish, so leaving either way ends with ports released and the start page
        /// requested.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            _deviceHandler.ReleaseAllPorts();
            NavigateEvent.Invoke("TestingStartingPage");
        }

        #endregion Backclick

        #region Properties

        public ICommand NavigateBack { get; set; }

        public ICommand OpenAllCommand { get; set; }

        public ICommand CloseAllCommand { get; set; }

        #endregion Properties

        #region Commands OAC1

        public ICommand StartClickedCommand { get; set; }

        public ICommand Oac1OpenClickedEvent { get; set; }
        public ICommand Oac1ClosedClickedEvent { get; set; }

        #endregion Commands OAC1

        #region Commands OAC2

        public ICommand Oac2OpenClickedEvent { get; set; }
        public ICommand Oac2ClosedClickedEvent { get; set; }

        #endregion Commands OAC2

        #region Commands OAC3

        public ICommand Oac3OpenClickedEvent { get; set; }
        public ICommand Oac3ClosedClickedEvent { get; set; }

        #endregion Commands OAC3

        #region Commands OAC4

        public ICommand Oac4OpenClickedEvent { get; set; }
        public ICommand Oac4ClosedClickedEvent { get; set; }

        #endregion Commands OAC4

        #region Commands OAC5

        public ICommand Oac5OpenClickedEvent { get; set; }
        public ICommand Oac5ClosedClickedEvent { get; set; }

        #endregion Commands OAC5

        #region PageNameInNavigation

        public override string Name { get => nameof(OacTestViewModel); }
        public override string Title { get => nameof(OacTestViewModel); }

        #endregion PageNameInNavigation

        #region Fields

        private string _oac1Subtitle;
        private string _oac2Subtitle;
        private string _oac3Subtitle;
        private string _oac4Subtitle;
        private string _oac5Subtitle;

        /// <summary>
        /// The handlers keep each contact's open and closed flags opposite: a click sets one and
        /// clears the other. ResetCheckboxes clears both.
        /// </summary>
        private bool _isOac1Open;
        private bool _isOac2Open;
        private bool _isOac3Open;
        private bool _isOac4Open;
        private bool _isOac5Open;

        private bool _isOac1Closed;
        private bool _isOac2Closed;
        private bool _isOac3Closed;
        private bool _isOac4Closed;
        private bool _isOac5Closed;

        /// <summary>
        /// There is no visibility flag for OAC1; OpenAll and CloseAll drive it unconditionally.
        /// </summary>
        private bool _isOac2Visible;
        private bool _isOac3Visible;
        private bool _isOac4Visible;
        private bool _isOac5Visible;

        private bool _isOpenCloseHyperlinksVisible;
        private bool _isOpenCloseTextBlocksVisible;

        private readonly IDeviceHandler _deviceHandler;

        #endregion

        #region Initialize

        public override void Initialize()
        {
            // Called before OacSettings is read below. The subtitles are built from whatever the
            // product holds after this call.
            _deviceHandler.ReadOacConfigurations();

            var oacSettings = ConstantsProperties.GetProduct().OacSettings;
            // First throws if any of Oac1 to Oac5 is missing from the settings. This holds even
            // for MCCB Smart products, whose contacts 2 to 5 are hidden afterwards.
            var oac1Configuration = oacSettings.First(setting => setting.OacType == OacEnum.Oac1);
            // SignalSourceKey turns the signal source into a resource key, which is looked up in
            // application resources. FindResource throws if that key is not defined.
            Oac1Subtitle = Application.Current.FindResource(SignalSourceKey(oac1Configuration.SignalSource)).ToString();

            var oac2Configuration = oacSettings.First(setting => setting.OacType == OacEnum.Oac2);
            Oac2Subtitle = Application.Current.FindResource(SignalSourceKey(oac2Configuration.SignalSource)).ToString();

            var oac3Configuration = oacSettings.First(setting => setting.OacType == OacEnum.Oac3);
            Oac3Subtitle = Application.Current.FindResource(SignalSourceKey(oac3Configuration.SignalSource)).ToString();

            var oac4Configuration = oacSettings.First(setting => setting.OacType == OacEnum.Oac4);
            Oac4Subtitle = Application.Current.FindResource(SignalSourceKey(oac4Configuration.SignalSource)).ToString();

            var oac5Configuration = oacSettings.First(setting => setting.OacType == OacEnum.Oac5);
            Oac5Subtitle = Application.Current.FindResource(SignalSourceKey(oac5Configuration.SignalSource)).ToString();

            // Clears all ten flags, so no contact shows a state left over from an earlier visit.
            ResetCheckboxes();

            // IsProductMCCBSmart is asked once per flag; MCCB Smart products show only OAC1.
            IsOac2Visible = !ProductService.IsProductMCCBSmart();
            IsOac3Visible = !ProductService.IsProductMCCBSmart();
            IsOac4Visible = !ProductService.IsProductMCCBSmart();
            IsOac5Visible = !ProductService.IsProductMCCBSmart();

            IsOpenCloseHyperlinksVisible = !ProductService.IsProductMCCBSmart();
            // Hyperlinks and text blocks are kept exclusive, so exactly one of the two is visible.
            IsOpenCloseTextBlocksVisible = !IsOpenCloseHyperlinksVisible;
        }

        /// <summary>
        /// GroupAlarmSettingEnum gives most values several names and ToString may return any of
        /// them (5 reads as MaxValueFrequencyPosition). The signal source names are declared
        /// first, so the first name declared with the value is the resource key.
        /// </summary>
        private static string SignalSourceKey(GroupAlarmSettingEnum source) =>
            typeof(GroupAlarmSettingEnum).GetFields(BindingFlags.Public | BindingFlags.Static).First(f => (GroupAlarmSettingEnum)f.GetValue(null) == source).Name;

        /// <summary>
        /// Clears all five contacts regardless of their visibility.
        /// </summary>
        private void ResetCheckboxes()
        {
            IsOac1Open = false;
            IsOac2Open = false;
            IsOac3Open = false;
            IsOac4Open = false;
            IsOac5Open = false;
            IsOac1Closed = false;
            IsOac2Closed = false;
            IsOac3Closed = false;
            IsOac4Closed = false;
            IsOac5Closed = false;
        }

        #endregion Initialize

        #region Life-cycle hooks

        public override void Awake()
        {
        }

        /// <summary>
        /// Releases ports on leaving the page, in addition to the explicit release in Finish and
        /// Back.
        /// </summary>
        public override void OnExit()
        {
            _deviceHandler.ReleaseAllPorts();
        }

        #endregion Life-cycle hooks

        #region Event Handlers

        /// <summary>
        /// The flags are updated before the device call. MCCB Smart products use a dedicated open
        /// call without a contact index; other products open contact 0.
        /// </summary>
        private void Oac1OpenClicked()
        {
            IsOac1Open = true;
            IsOac1Closed = false;

            if (ProductService.IsProductMCCBSmart())
                _deviceHandler.OpenContactMCCBSmart();
            else
                _deviceHandler.OpenContact(0);

            // Each click on its own sets the status to Done and IsOacTested to true, whatever the
            // states of the other contacts.
            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        /// <summary>
        /// Mirrors the open handler: MCCB Smart uses its own close call, and other products close
        /// contact 0.
        /// </summary>
        private void Oac1ClosedClicked()
        {
            IsOac1Closed = true;
            IsOac1Open = false;

            if (ProductService.IsProductMCCBSmart())
                _deviceHandler.CloseContactMCCBSmart();
            else
                _deviceHandler.CloseContact(0);

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        /// <summary>
        /// Contacts 2 to 5 always use the indexed call, since the page shows them only for non-MCCB
        /// Smart products.
        /// </summary>
        private void Oac2OpenClicked()
        {
            IsOac2Open = true;
            IsOac2Closed = false;
            _deviceHandler.OpenContact(1);

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        /// <summary>
        /// OAC2 uses contact index 1 for both open and close.
        /// </summary>
        private void Oac2ClosedClicked()
        {
            IsOac2Closed = true;
            IsOac2Open = false;
            _deviceHandler.CloseContact(1);

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        private void Oac3OpenClicked()
        {
            IsOac3Open = true;
            IsOac3Closed = false;
            _deviceHandler.OpenContact(2);

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        private void Oac3ClosedClicked()
        {
            IsOac3Closed = true;
            IsOac3Open = false;
            _deviceHandler.CloseContact(2);

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        private void Oac4OpenClicked()
        {
            IsOac4Open = true;
            IsOac4Closed = false;
            _deviceHandler.OpenContact(3);

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        private void Oac4ClosedClicked()
        {
            IsOac4Closed = true;
            IsOac4Open = false;
            _deviceHandler.CloseContact(3);

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        private void Oac5OpenClicked()
        {
            IsOac5Open = true;
            IsOac5Closed = false;
            _deviceHandler.OpenContact(4);

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        /// <summary>
        /// Last contact, device index 4.
        /// </summary>
        private void Oac5ClosedClicked()
        {
            IsOac5Closed = true;
            IsOac5Open = false;
            _deviceHandler.CloseContact(4);

            ConstantsProperties.GetProduct().OacStatus = "Done";
            ConstantsProperties.GetProduct().IsOacTested = true;
        }

        #endregion Event Handlers

        #region Controls Bindings

        /// <summary>
        /// Each binding setter stores the value and raises PropertyChanged every time, even when
        /// the value is unchanged.
        /// </summary>
        public string Oac1Subtitle
        {
            get => _oac1Subtitle;
            set
            {
                _oac1Subtitle = value;
                OnPropertyChanged(nameof(Oac1Subtitle));
            }
        }

        public string Oac2Subtitle
        {
            get => _oac2Subtitle;
            set
            {
                _oac2Subtitle = value;
                OnPropertyChanged(nameof(Oac2Subtitle));
            }
        }

        public string Oac3Subtitle
        {
            get => _oac3Subtitle;
            set
            {
                _oac3Subtitle = value;
                OnPropertyChanged(nameof(Oac3Subtitle));
            }
        }

        public string Oac4Subtitle
        {
            get => _oac4Subtitle;
            set
            {
                _oac4Subtitle = value;
                OnPropertyChanged(nameof(Oac4Subtitle));
            }
        }

        public string Oac5Subtitle
        {
            get => _oac5Subtitle;
            set
            {
                _oac5Subtitle = value;
                OnPropertyChanged(nameof(Oac5Subtitle));
            }
        }

        public bool IsOac1Open
        {
            get => _isOac1Open;
            set
            {
                _isOac1Open = value;
                OnPropertyChanged(nameof(IsOac1Open));
            }
        }

        public bool IsOac2Open
        {
            get => _isOac2Open;
            set
            {
                _isOac2Open = value;
                OnPropertyChanged(nameof(IsOac2Open));
            }
        }

        public bool IsOac3Open
        {
            get => _isOac3Open;
            set
            {
                _isOac3Open = value;
                OnPropertyChanged(nameof(IsOac3Open));
            }
        }

        public bool IsOac4Open
        {
            get => _isOac4Open;
            set
            {
                _isOac4Open = value;
                OnPropertyChanged(nameof(IsOac4Open));
            }
        }

        public bool IsOac5Open
        {
            get => _isOac5Open;
            set
            {
                _isOac5Open = value;
                OnPropertyChanged(nameof(IsOac5Open));
            }
        }

        public bool IsOac1Closed
        {
            get => _isOac1Closed;
            set
            {
                _isOac1Closed = value;
                OnPropertyChanged(nameof(IsOac1Closed));
            }
        }

        public bool IsOac2Closed
        {
            get => _isOac2Closed;
            set
            {
                _isOac2Closed = value;
                OnPropertyChanged(nameof(IsOac2Closed));
            }
        }

        public bool IsOac3Closed
        {
            get => _isOac3Closed;
            set
            {
                _isOac3Closed = value;
                OnPropertyChanged(nameof(IsOac3Closed));
            }
        }

        public bool IsOac4Closed
        {
            get => _isOac4Closed;
            set
            {
                _isOac4Closed = value;
                OnPropertyChanged(nameof(IsOac4Closed));
            }
        }

        public bool IsOac5Closed
        {
            get => _isOac5Closed;
            set
            {
                _isOac5Closed = value;
                OnPropertyChanged(nameof(IsOac5Closed));
            }
        }

        public bool IsOac2Visible
        {
            get => _isOac2Visible;
            set
            {
                _isOac2Visible = value;
                OnPropertyChanged(nameof(IsOac2Visible));
            }
        }

        public bool IsOac3Visible
        {
            get => _isOac3Visible;
            set
            {
                _isOac3Visible = value;
                OnPropertyChanged(nameof(IsOac3Visible));
            }
        }

        public bool IsOac4Visible
        {
            get => _isOac4Visible;
            set
            {
                _isOac4Visible = value;
                OnPropertyChanged(nameof(IsOac4Visible));
            }
        }

        public bool IsOac5Visible
        {
            get => _isOac5Visible;
            set
            {
                _isOac5Visible = value;
                OnPropertyChanged(nameof(IsOac5Visible));
            }
        }

        public bool IsOpenCloseHyperlinksVisible
        {
            get => _isOpenCloseHyperlinksVisible;
            set
            {
                _isOpenCloseHyperlinksVisible = value;
                OnPropertyChanged(nameof(IsOpenCloseHyperlinksVisible));
            }
        }

        public bool IsOpenCloseTextBlocksVisible
        {
            get => _isOpenCloseTextBlocksVisible;
            set
            {
                _isOpenCloseTextBlocksVisible = value;
                OnPropertyChanged(nameof(IsOpenCloseTextBlocksVisible));
            }
        }

        /// <summary>
        /// Rebuilt on every read from the "Open" resource, with the first character upper-cased by
        /// the current culture, so "open" becomes "Open". An empty resource yields a single space.
        /// Nothing raises PropertyChanged for this property.
        /// </summary>
        public string UppercaseOpen
        {
            get
            {
                var open = Application.Current.FindResource("Open").ToString();

                return !string.IsNullOrEmpty(open)
                    ? open[0].ToString().ToUpper() + open.Substring(1)
                    : " ";
            }
        }

        #endregion Controls Bindings
    }
}
