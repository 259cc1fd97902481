/*
 * Screen for a manual PTA check. The user picks open or closed, which drives the device contact
 * and marks the shared product record as tested. The two check flags are kept mutually exclusive,
 * and Initialize clears them. Leaving through the back or finish command, or through OnExit,
 * releases the device handler's ports, and both commands navigate to TestingStartingPage.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class PtaTestViewModel : BaseViewModel
    {
        private readonly IDeviceHandler _deviceHandler;

        public PtaTestViewModel()
        {
            var servicesProvider = DependencyInjection.ServiceProvider;
            // Resolved from the global service provider. GetRequiredService throws if no
            // IDeviceHandler is registered.
            _deviceHandler = servicesProvider.GetRequiredService<IDeviceHandler>();
            NavigateBack = new RelayCommand(OnNavigateBack);
            FinishClickedEvent = new RelayCommand(x => OnFinishClicked());
            PTAOpenClickedEvent = new RelayCommand(x => PTAOpenClicked());
            PTAClosedClickedEvent = new RelayCommand(x => PTAClosedClicked());
        }

        public ICommand FinishClickedEvent { get; set; }

        private void OnFinishClicked()
        {
            // Ports are released before navigating away.
            _deviceHandler.ReleaseAllPorts();
            NavigateEvent("TestingStartingPage");
        }

        private void OnNavigateBack(object obj)
        {
            _deviceHandler.ReleaseAllPorts();
            NavigateEvent("TestingStartingPage");
        }

        public ICommand NavigateBack { get; set; }
        public ICommand StartClickedCommand { get; set; }
        public ICommand PTAOpenClickedEvent { get; set; }
        public ICommand PTAClosedClickedEvent { get; set; }

        public override string Name => "PtaTestViewModel";
        public override string Title => "PtaTestViewModel";

        public override void Initialize()
        {
            ResetCheckboxes();
        }

        private void ResetCheckboxes()
        {
            IsPTAOpen = false;
            IsPTAClosed = false;
        }

        public override void Awake()
        {
        }

        public override void OnExit()
        {
            _deviceHandler.ReleaseAllPorts();
        }

        private void PTAOpenClicked()
        {
            // The flags are set before the device call, so if that call throws, the check box
            // shows open but the product is not marked as tested.
            IsPTAOpen = true;
            IsPTAClosed = false;
            _deviceHandler.OpenContactMCCBSmartPTA();
            // Both choices write the same status, so the product record keeps no trace of whether
            // open or closed was chosen.
            ConstantsProperties.GetProduct().PtaStatus = "Done";
            ConstantsProperties.GetProduct().IsPtaTested = true;
        }

        private void PTAClosedClicked()
        {
            IsPTAClosed = true;
            IsPTAOpen = false;
            _deviceHandler.CloseContactMCCBSmartPTA();
            ConstantsProperties.GetProduct().PtaStatus = "Done";
            ConstantsProperties.GetProduct().IsPtaTested = true;
        }

        private bool _isStdOpen;
        private bool _isStdClosed;

        /// <summary>
        /// Backed by _isStdOpen. It raises a notification on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsPTAOpen
        {
            get => _isStdOpen;
            set
            {
                _isStdOpen = value;
                OnPropertyChanged("IsPTAOpen");
            }
        }

        public bool IsPTAClosed
        {
            get => _isStdClosed;
            set
            {
                _isStdClosed = value;
                OnPropertyChanged("IsPTAClosed");
            }
        }

        public string UppercaseOpen
        {
            get
            {
                // FindResource throws if no resource named Open exists. Example: "open" becomes
                // "Open", and an empty string yields a single space.
                var Open = System.Windows.Application.Current.FindResource("Open").ToString();
                if (!String.IsNullOrEmpty(Open))
                    return Open[0].ToString().ToUpper() + Open.Substring(1);
                return " ";

            }
        }
    }
}
