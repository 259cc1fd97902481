/*
 * Drives a page that switches two device output ports through the device handler taken from the
 * shared service provider. Each open or closed handler sets its own checkbox flag, clears the
 * opposite flag, writes port state 0 for open or 1 for closed, and marks the current product as
 * tested with status "Done". Initialize clears the four flags and decides IsGfVisible, which
 * controls whether OpenAll and CloseAll also touch the Gf port. Back, finish and OnExit all
 * release every port.
 */
using System.Resources;
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class ZsiTestViewModel : BaseViewModel
    {
        private readonly IDeviceHandler _deviceHandler;

        public ZsiTestViewModel()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;
            // GetRequiredService throws if no IDeviceHandler is registered, so the view model
            // cannot be built without one.
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            NavigateBack = new RelayCommand(OnNavigateBack);
            OpenAllCommand = new RelayCommand(OpenAll);
            CloseAllCommand = new RelayCommand(CloseAll);
            FinishClickedEvent = new RelayCommand(x => OnFinishClicked());
            StdOpenClickedEvent = new RelayCommand(x => StdOpenClicked());
            StdClosedClickedEvent = new RelayCommand(x => StdClosedClicked());
            GfOpenClickedEvent = new RelayCommand(x => GfOpenClicked());
            GfClosedClickedEvent = new RelayCommand(x => GfClosedClicked());
        }

        private void OpenAll(object obj)
        {
            StdOpenClicked();
            // When IsGfVisible is false, OpenAll changes only the Std port and leaves the Gf flags
            // and port untouched.
            if (IsGfVisible)
                GfOpenClicked();
        }
        private void CloseAll(object obj)
        {
            StdClosedClicked();
            if (IsGfVisible)
                GfClosedClicked();
        }
        public ICommand FinishClickedEvent { get; set; }

        /// <summary>
        /// Ports are released before navigating, so no output stays set after the page is left;
        /// OnNavigateBack does the same.
        /// </summary>
        private void OnFinishClicked()
        {
            _deviceHandler.ReleaseAllPorts();
            NavigateEvent("TestingStartingPage");
        }

        private void OnNavigateBack(object obj)
        {
            _deviceHandler.ReleaseAllPorts();
            NavigateEvent("TestingStartingPage");
        }

        public ICommand NavigateBack { get; set; }
        public ICommand OpenAllCommand { get; set; }
        public ICommand CloseAllCommand { get; set; }
        public ICommand StartClickedCommand { get; set; }
        public ICommand StdOpenClickedEvent { get; set; }
        public ICommand StdClosedClickedEvent { get; set; }
        public ICommand GfOpenClickedEvent { get; set; }
        public ICommand GfClosedClickedEvent { get; set; }

        public override string Name => "ZsiTestViewModel";
        public override string Title => "ZsiTestViewModel";

        /// <summary>
        /// The resource key depends on the product check, for example "ZsiTestInfoMccbSmart" when
        /// IsProductMCCBSmart is true and "ZsiTestInfo" otherwise. FindResource throws if the key
        /// is missing. The value is recomputed on every read and raises no change notification.
        /// </summary>
        public string ZsiTestInformation =>
            Application.Current.FindResource(
                ProductService.IsProductMCCBSmart(null) ? "ZsiTestInfoMccbSmart" : "ZsiTestInfo").ToString();

        public override void Initialize()
        {
            ResetCheckboxes();
            // The null-conditional returns null when there is no product, so both string
            // comparisons are then false and only the MCCBSmart check can make the Gf controls
            // visible.
            IsGfVisible = ConstantsProperties.GetProduct()?.DeviceType == "ACB Sentinel LSIG"
                          || ConstantsProperties.GetProduct()?.DeviceType == "ACB Sentinel Energy LSIG"
                          || ProductService.IsProductMCCBSmart(null);
        }

        /// <summary>
        /// Clearing the flags on Initialize means re-entering the page starts with no box ticked,
        /// even though the ports themselves are not reset here.
        /// </summary>
        private void ResetCheckboxes()
        {
            IsStdOpen = false;
            IsGfOpen = false;
            IsStdClosed = false;
            IsGfClosed = false;
        }

        public override void Awake()
        {
        }

        public override void OnExit()
        {
            _deviceHandler.ReleaseAllPorts();
        }

        private bool _isStdOpen;
        private bool _isStdClosed;
        private bool _isGfOpen;
        private bool _isGfClosed;
        private bool _isGfVisible;

        private void StdOpenClicked()
        {
            // The flag pair is kept mutually exclusive: setting one clears its opposite, so at
            // most one of IsStdOpen and IsStdClosed is true.
            IsStdOpen = true;
            IsStdClosed = false;
            _deviceHandler.ChangeLspShortOutputPortState(0);
            // A single click on any of the four buttons is enough to mark the product as tested;
            // the status does not record which state was chosen.
            ConstantsProperties.GetProduct().ZsiStatus = "Done";
            ConstantsProperties.GetProduct().IsZsiTested = true;
        }

        private void StdClosedClicked()
        {
            IsStdClosed = true;
            IsStdOpen = false;
            _deviceHandler.ChangeLspShortOutputPortState(1);
            ConstantsProperties.GetProduct().ZsiStatus = "Done";
            ConstantsProperties.GetProduct().IsZsiTested = true;
        }

        private void GfOpenClicked()
        {
            IsGfOpen = true;
            IsGfClosed = false;
            _deviceHandler.ChangeLspGroundOutputPortState(0);
            ConstantsProperties.GetProduct().ZsiStatus = "Done";
            ConstantsProperties.GetProduct().IsZsiTested = true;
        }

        private void GfClosedClicked()
        {
            IsGfClosed = true;
            IsGfOpen = false;
            _deviceHandler.ChangeLspGroundOutputPortState(1);
            ConstantsProperties.GetProduct().ZsiStatus = "Done";
            ConstantsProperties.GetProduct().IsZsiTested = true;
        }

        public bool IsStdOpen
        {
            get => _isStdOpen;
            // The setter raises OnPropertyChanged on every assignment, even when the value does
            // not change, so ResetCheckboxes always notifies the view.
            set { _isStdOpen = value; OnPropertyChanged(nameof(IsStdOpen)); }
        }

        public bool IsStdClosed
        {
            get => _isStdClosed;
            set { _isStdClosed = value; OnPropertyChanged(nameof(IsStdClosed)); }
        }

        public bool IsGfOpen
        {
            get => _isGfOpen;
            set { _isGfOpen = value; OnPropertyChanged(nameof(IsGfOpen)); }
        }

        public bool IsGfClosed
        {
            get => _isGfClosed;
            set { _isGfClosed = value; OnPropertyChanged(nameof(IsGfClosed)); }
        }
        public bool IsGfVisible
        {
            get => _isGfVisible;
            set { _isGfVisible = value; OnPropertyChanged(nameof(IsGfVisible)); }
        }
    }
}
