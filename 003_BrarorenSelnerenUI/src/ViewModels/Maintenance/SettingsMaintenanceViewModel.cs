/*
 * Hosts the maintenance page and picks a sub-view from the connected breaker's device type. Two
 * named energy models get the energy view and other compatible products get the basic view. MCCB
 * electronics or smart products, and no connection, get none. Awake makes the first check and
 * starts a one-second DispatcherTimer that polls the connection, and OnExit stops it. Each time
 * the connection state flips, the tick shows a connect or disconnect popup and either initializes
 * and wakes the selected sub-view or exits it.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using System;
using System.Windows.Threading;
using Braroren.Selneren.UI.Interfaces.Providers;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels.Maintenance
{
	public class SettingsMaintenanceViewModel : BaseViewModel
	{
		private readonly IDeviceHandler _deviceHandler;
		private readonly MainWindowViewModel _mainWindowViewModel;
		private bool _isDeviceConnected;
		private BaseViewModel _selectedViewModel;
		private bool _isProductCompatible;
		private readonly DispatcherTimer _dispatcherTimer;

		public override string Name => "SettingsMaintenanceViewModel";
		public override string Title => "SettingsMaintenanceViewModel";

		public SettingsMaintenanceBasicViewModel BasicViewModel { get; }
		public SettingsMaintenanceEnergyViewModel EnergyViewModel { get; }

		/// <summary>
		/// Also raises notifications for the two derived flags, since they are computed from this
		/// property.
		/// </summary>
		public BaseViewModel SelectedViewModel
		{
			get => _selectedViewModel;
			set
			{
				_selectedViewModel = value;
				OnPropertyChanged();
				OnPropertyChanged("IsBasicDeviceConnected");
				OnPropertyChanged("IsEnergyDeviceConnected");
			}
		}

		public bool IsBasicDeviceConnected => SelectedViewModel == BasicViewModel;
		public bool IsEnergyDeviceConnected => SelectedViewModel == EnergyViewModel;

		/// <summary>
		/// Only the basic sub-view receives the connection flag.
		/// </summary>
		public bool IsDeviceConnected
		{
			get => _isDeviceConnected;
			set
			{
				_isDeviceConnected = value;
				BasicViewModel.IsDeviceConnected = value;
				OnPropertyChanged();
				OnPropertyChanged("IsDeviceNotConnected");
			}
		}
		
		public bool IsDeviceNotConnected => !IsDeviceConnected;

		public SettingsMaintenanceViewModel(IDeviceHandler deviceHandler, MainWindowViewModel mainWindowViewModel,
			IColorProvider colorProvider, ITextProvider textProvider)
		{
			_deviceHandler = deviceHandler ?? throw new ArgumentNullException(nameof(deviceHandler));
			_mainWindowViewModel = mainWindowViewModel ?? throw new ArgumentNullException(nameof(mainWindowViewModel));

			// The basic view comes from the shared service container, while the energy view is
			// created here with this page's dependencies.
			var serviceProvider = DependencyInjection.ServiceProvider;

			BasicViewModel = serviceProvider.GetRequiredService<SettingsMaintenanceBasicViewModel>();
			EnergyViewModel = new SettingsMaintenanceEnergyViewModel(deviceHandler, mainWindowViewModel, colorProvider, textProvider);
			_dispatcherTimer = new DispatcherTimer();
			_dispatcherTimer.Tick += UpdateViewModelData;
			// Ticks run on the UI dispatcher every second, but only while the timer is started.
			_dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
		}

		/// <summary>
		/// Acts only when the live connection state differs from the cached one, so a steady state
		/// costs one IsConnected call per tick; the cached flag is updated last, after the sub-view
		/// is handled.
		/// </summary>
		private void UpdateViewModelData(object sender, EventArgs e)
		{
			bool isDeviceConnected = _deviceHandler.IsConnected();
			
			if (IsDeviceConnected != isDeviceConnected)
			{
				if (isDeviceConnected)
				{
					_mainWindowViewModel.ChangePopUp(new ConnectPopupViewModel(), true, true);
					_mainWindowViewModel.ChangePopUpVisibility(true);
					UpdateConnectedDeviceType();
					if (IsProductCompatible)
					{
						SelectedViewModel?.Initialize();
						SelectedViewModel?.Awake();
					}
				}
				else
				{
					_mainWindowViewModel.ChangePopUp(new DisconnectPopupViewModel(), true, true);
					_mainWindowViewModel.ChangePopUpVisibility(true);
					SelectedViewModel?.OnExit();
				}
				IsDeviceConnected = isDeviceConnected;
			}
		}

		private void UpdateConnectedDeviceType()
		{
			// The device type is read before the product snapshot is taken and checked.
			_deviceHandler.ReadDeviceType();

			var actualDevice = ConstantsProperties.GetProduct();

			IsProductCompatible = !ProductService.IsProductMCCBElectronics(actualDevice.DeviceType)
				&& !ProductService.IsProductMCCBSmart(actualDevice.DeviceType);

			// An incompatible product clears the selection, so no sub-view is shown and
			// ShowExitConfirmation returns false.
			if (!IsProductCompatible)
			{
				SelectedViewModel = null;
				return;
			}

				_deviceHandler.ReadAllDataForMaintenancePage();

			// Matches exact strings; any other compatible type gets the basic view.
			if (actualDevice.DeviceType == "ACB Sentinel Energy LSI"
				|| actualDevice.DeviceType == "ACB Sentinel Energy LSIG")
			{
				SelectedViewModel = EnergyViewModel;
			}
			else
			{
				SelectedViewModel = BasicViewModel;
			}
		}
		
		public override void Initialize()
		{
		}

		/// <summary>
		/// Delegates to the selected sub-view; with none selected, exit is never blocked.
		/// </summary>
		public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
		{
			if (SelectedViewModel == null)
			{
				return false;
			}
			
			return SelectedViewModel.ShowExitConfirmation(changeViewAfterConfirmation);
		}

		public override void Awake()
		{
			bool isDeviceConnected = _deviceHandler.IsConnected();
			// Clears the selection first, so no earlier sub-view stays selected when the device is
			// absent or incompatible.
			SelectedViewModel = null;

			if (isDeviceConnected)
			{
				UpdateConnectedDeviceType();
				
				if (IsProductCompatible)
				{
					SelectedViewModel?.Initialize();
					SelectedViewModel?.Awake();
				}
			}

			// The live state is stored before the timer starts, so the first tick reacts only to a
			// later change.
			IsDeviceConnected = isDeviceConnected;
			_dispatcherTimer.Start();
		}

		public bool IsProductCompatible
		{
			get => _isProductCompatible;
			set { _isProductCompatible = value; OnPropertyChanged(); }
		}

		/// <summary>
		/// Exits the sub-view and stops polling; Awake starts the timer again.
		/// </summary>
		public override void OnExit()
		{
			SelectedViewModel?.OnExit();
			_dispatcherTimer.Stop();
		}
	}
}
