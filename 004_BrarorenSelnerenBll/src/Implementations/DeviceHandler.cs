/*
 * Wraps one IProductService and serializes access to it through the IsLibraryWorking flag. Most
 * public methods spin until the flag is false, set it, forward a single call with the arguments
 * unchanged, clear the flag again and hand back any result. Two DispatcherTimers started in the
 * constructor share that flag: one polls the connection every two seconds into a cached field that
 * IsConnected returns, and the other sends an echo once the service has been idle long enough.
 * Every write to the flag also stamps the time of the last library call, which the echo timer
 * reads. Disconnect and StopCronJobsForTesting halt both timers, and StartCronJobsForTesting
 * restarts whichever of them is stopped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.DTOs.Testing;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace Braroren.Selneren.Bll.Implementations
{
    public class DeviceHandler:IDeviceHandler
    {
        /// <summary>
        /// Read-only view of ConstantAdditionalTestTime. The value is fixed at compile time and no
        /// member here changes it.
        /// </summary>
        public int AdditionalTestTime => ConstantAdditionalTestTime;

        #region Privates
        /// <summary>
        /// Fixed at 100. No other member of this class reads it; it is exposed only through
        /// AdditionalTestTime.
        /// </summary>
        private const int ConstantAdditionalTestTime = 100;

        /// <summary>
        /// Calls CheckConnection every two seconds. It is created and started in
        /// InitDispatcherIsConnected and stopped by Disconnect or StopCronJobsForTesting.
        /// </summary>
        private DispatcherTimer _isConnectedTimer;
        /// <summary>
        /// Calls RunEcho once a second. It is started in InitKeepLibraryAlive and stopped together
        /// with _isConnectedTimer.
        /// </summary>
        private DispatcherTimer _keepLibraryAlive;
        /// <summary>
        /// All device traffic goes through this one service instance, resolved once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly IProductService _productService;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Cached connection state. The constructor, CheckConnection and
        /// ReevaluateIsDeviceConnected refresh it, and IsConnected returns it without touching the
        /// library.
        /// </summary>
        private bool _isDeviceConnected;
        /// <summary>
        /// Busy flag guarding the service. Always write it through IsLibraryWorking so that
        /// _lastLibraryCall moves with it; a direct write to this field would not reset the echo
        /// idle clock.
        /// </summary>
        private bool _isLibraryWorking;
        /// <summary>
        /// Time of the most recent write to IsLibraryWorking, whether the flag was set or cleared.
        /// RunEcho compares it with the current time to decide whether the service has been idle.
        /// </summary>
        private DateTime _lastLibraryCall;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the timers and takes an initial connection reading, so IsConnected has a real
        /// value before the first poll tick.
        /// </summary>
        public DeviceHandler()
        {
            // Resolves from the static provider, so DependencyInjection.ServiceProvider must be
            // built and IProductService registered before the first DeviceHandler is created.
            // GetRequiredService throws InvalidOperationException when the service is missing.
            _serviceProvider = DependencyInjection.ServiceProvider;
            _productService = _serviceProvider.GetRequiredService<IProductService>();

            // Both timers start before the first connection read. DispatcherTimer binds to the
            // dispatcher of the thread running this constructor, so their ticks run on that
            // thread.
            InitDispatcherIsConnected();
            InitKeepLibraryAlive();

            // Bracketing the first read with the flag also stamps _lastLibraryCall, so the echo
            // idle time counts from construction.
            IsLibraryWorking = true;
              // The cache takes the Value of whatever IsConnected returns. There is no try here,
              // so an exception from this first read propagates out of the constructor.
              _isDeviceConnected = _productService.IsConnected().Value;
            IsLibraryWorking = false;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Set/Get _isLibraryWorking field and last call time
        /// </summary>
        public bool IsLibraryWorking
        {
            // Reports whether a wrapped call is in progress. CheckConnection and RunEcho read it
            // to skip their tick, and the wrappers spin on it.
            get => _isLibraryWorking;
            set
            {
                _isLibraryWorking = value;
                // Both setting and clearing refresh the timestamp, so RunEcho measures idle time
                // from the end of the last call. Example: a read clears the flag at time T; ticks
                // at T+1 s through T+7 s do nothing and the tick near T+8 s sends the echo.
                _lastLibraryCall = DateTime.Now;
            }
        }
        #endregion

        #region Cron Jobs

        /// <summary>
        /// Method for DispatcherTimer
        /// </summary>
        private void InitDispatcherIsConnected()
        {
            // Each call replaces the timer field; the constructor calls this once.
            _isConnectedTimer = new DispatcherTimer();
            _isConnectedTimer.Tick += CheckConnection;
            // TimeSpan(0, 0, 2) is two seconds between connection polls.
            _isConnectedTimer.Interval = new TimeSpan(0, 0, 2);
            _isConnectedTimer.Start();
        }

        /// <summary>
        /// Method for Keep Library Alive DispatcherTimer
        /// </summary>
        private void InitKeepLibraryAlive()
        {
            _keepLibraryAlive = new DispatcherTimer();
            _keepLibraryAlive.Tick += RunEcho;
            // The one-second tick only sets how often the idle check in RunEcho runs. The echo
            // itself waits for the eight-second condition there.
            _keepLibraryAlive.Interval = new TimeSpan(0, 0, 1);
            _keepLibraryAlive.Start();
        }

        /// <summary>
        /// Run Echo method from Library to keep Library alive
        /// </summary>
        private void RunEcho(object sender, EventArgs e)
        {
            // Echoes only when no call is in progress and the Seconds component of the time since
            // the last flag write is at least 8. Example: last write at T, tick at T+8.3 s gives
            // Seconds = 8 and the echo runs; a tick at T+7.9 s gives 7 and is skipped.
            if ((DateTime.Now - _lastLibraryCall).Seconds >= 8 && !IsLibraryWorking)
            {
                // Taking the flag blocks the wrappers during the echo. Releasing it stamps the
                // idle clock again, so with no other traffic the next echo comes roughly eight
                // seconds later.
                IsLibraryWorking = true;
                _productService.RunEcho();
                IsLibraryWorking = false;
            }
        }
        /// <summary>
        /// Check if is device is connected
        /// </summary>
        private void CheckConnection(object sender, EventArgs e)
        {
            // ConstantsProperties.IsTriping is shared state read on every tick. While it is true
            // no poll is made, so the cached connection state keeps its last value.
            var isTripping = ConstantsProperties.IsTriping;
            // Returns instead of waiting, so a busy library or a trip in progress costs only this
            // tick; the next attempt comes two seconds later.
            if (IsLibraryWorking || isTripping)
            {
                return;
            }

            IsLibraryWorking = true;
            try
            {
                // Of the three connection reads in this class, only this one catches failures. An
                // exception leaves _isDeviceConnected at its previous value and writes only the
                // message at Trace level.
                _isDeviceConnected = _productService.IsConnected().Value;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Trace(ex.Message);
            }
            finally
            {
                // The finally clears the flag even after a failed read, so wrappers spinning on it
                // can proceed.
                IsLibraryWorking = false;
            }
        }
        #endregion

        /// <summary>
        /// Returns the cached state from the last successful read, which can be several poll
        /// intervals old while the library is busy or a trip is in progress. Call
        /// ReevaluateIsDeviceConnected first when a fresh value is needed.
        /// </summary>
        public bool IsConnected()
        {
            return _isDeviceConnected;
        }

        /// <summary>
        /// Forces an immediate connection read. It spins until no other call holds the flag,
        /// queries the service, then updates the cache that IsConnected returns.
        /// </summary>
        public void ReevaluateIsDeviceConnected()
        {
            // This empty loop busy-waits until the flag is clear. Most wrappers below follow the
            // same wait, set, call, clear sequence around a single service call.
            while (IsLibraryWorking) { }

            IsLibraryWorking = true;
              _isDeviceConnected = _productService.IsConnected().Value;
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Disconnects first, then stops both timers so no poll or echo is sent afterwards. It
        /// neither waits for nor takes the flag; StartCronJobsForTesting can restart the timers
        /// later.
        /// </summary>
        public void Disconnect()
        {
            _productService.Disconnect();
            _isConnectedTimer.Stop();
            _keepLibraryAlive.Stop();
        }

        /// <summary>
        /// Forwarded without waiting for or taking the flag, so it can run while
        /// ReadAllEventDataFromLibrary or ReadEvent still holds it.
        /// </summary>
        public void StopReadingEvents()
        {
            _productService.StopReadingEvents();
        }

        /// <summary>
        /// Also forwarded without touching the flag, so it does not queue behind a call in
        /// progress.
        /// </summary>
        public void ResetStopReadingEvents()
        {
            _productService.ResetStopReadingEvents();
        }

        /// <summary>
        /// Passes offset, which defaults to 0, through unchanged and returns the service's bool as
        /// it is.
        /// </summary>
        public bool ReadAllEventDataFromLibrary(int offset = 0)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            try
            {
                // Returning from inside the try still runs the finally, so the flag is cleared
                // after the value is obtained.
                return _productService.ReadAllEventDataFromLibrary(offset);
            }
            finally
            {
                // The flag is cleared even if the read throws, and the exception still reaches the
                // caller.
                IsLibraryWorking = false;
            }
        }

        /// <summary>
        /// Same guarded shape as ReadAllEventDataFromLibrary, calling the Energy variant with the
        /// same offset and returning its bool.
        /// </summary>
        public bool ReadAllEventDataFromLibraryForEnergy(int offset = 0)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            try
            {
                return _productService.ReadAllEventDataFromLibraryForEnergy(offset);
            }
            finally
            {
                IsLibraryWorking = false;
            }
        }

        /// <summary>
        /// eventName and offset go to the service as given. The finally releases the flag when the
        /// read fails as well.
        /// </summary>
        public void ReadEvent(string eventName, int offset = 0)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            try
            {
                _productService.ReadEvent(eventName, offset);
            }
            finally
            {
                IsLibraryWorking = false;
            }
        }

        /// <summary>
        /// Unlike StopReadingEvents, this waits for and takes the flag, so it runs only after any
        /// call in progress has returned.
        /// </summary>
        public void LoadingEventsStopRequested()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.LoadingEventsStopRequested();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Plain guarded pass-through with no try block around the service call, like most void
        /// wrappers that follow.
        /// </summary>
        public void ReadAllDataForHomePage()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
              _productService.ReadAllDataForHomePage();
            IsLibraryWorking = false;
        }

        public void ReadAllDataForHomePageForMccb()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForHomePageForMccb();
            IsLibraryWorking = false;
        }

        public void ReadDeviceSettingsValuesForMccbSmart()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadDeviceSettingsValuesForMccbSmart();
            IsLibraryWorking = false;
        }

        public void ReadAllDataForHomePageForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForHomePageForEnergy();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Service exceptions are written at Trace level and swallowed, and the catch clears the
        /// flag. Callers see a normal return even when the read fails.
        /// </summary>
        public void ReadDeviceType()
        {
            while (IsLibraryWorking) { }
            try
            {
                // The flag is taken inside the try, so both the success path and the catch reach a
                // statement that clears it.
                IsLibraryWorking = true;
                _productService.ReadDeviceType();
                IsLibraryWorking = false;
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Trace(e.Message);
                IsLibraryWorking = false;
            }
        }
        public void ReadDataForTestingPage()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadDataForTestingPage();
            IsLibraryWorking = false;
        }

        public void ReadAllDeviceSettingsValues()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDeviceSettingsValues();
            IsLibraryWorking = false;
        }
        /// <summary>
        /// Guarded pass-through with no argument.
        /// </summary>
        public void ReadIrMax()            //read IrMax from Device
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadIrMax();
            IsLibraryWorking = false;
        }
        public void ReadStartMode()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadStartMode();
            IsLibraryWorking = false;
        }

        public void ReadDeviceSettingsValuesForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadDeviceSettingsValuesForEnergy();
            IsLibraryWorking = false;
        }

        public void ReadDeviceSettingsForSwitchingProfilesCommands()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadDeviceSettingsForSwitchingProfilesCommands();
            IsLibraryWorking = false;
        }

        public void ReadAdvancedSettingsValuesForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAdvancedSettingsValuesForEnergy();
            IsLibraryWorking = false;
        }

        public void ReadValueForCreatingProfileBForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadValueForCreatingProfileBForEnergy();
            IsLibraryWorking = false;
        }

        public void ReadDeviceSettingsValuesForMCCB()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadDeviceSettingsValuesForMCCB();
            IsLibraryWorking = false;
        }

        public void ReadDualSettingsBankSelectionForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadDualSettingsBankSelectionForEnergy();
            IsLibraryWorking = false;
        }

        public void ReadAlarmsValueForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAlarmsValueForEnergy();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// value is passed as given; no range check is done here.
        /// </summary>
        public void SetDualSettingsBankSelectionForEnergy(int value)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetDualSettingsBankSelectionForEnergy(value);
            IsLibraryWorking = false;
        }

        public void ReadDIPandSwellAlarmsForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadDIPandSwellAlarmsForEnergy();
            IsLibraryWorking = false;
        }

        public void ReadHardwareAlarmsForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadHardwareAlarmsForEnergy();
            IsLibraryWorking = false;
        }

        public void ReadGroupAlarmsForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadGroupAlarmsForEnergy();
            IsLibraryWorking = false;
        }

        public void ReadActiveAlarmsForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadActiveAlarmsForEnergy();
            IsLibraryWorking = false;
        }

        public void ReadAppFeatureAvailablilityForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAppFeatureAvailablilityForEnergy();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// isEnabled goes to the service unchanged under the flag.
        /// </summary>
        public void SetDualSettingsEnable(bool isEnabled)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetDualSettingsEnable(isEnabled);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// The settings list goes to the service as it is. This wrapper neither copies nor inspects
        /// it, so any validation of keys or values happens in the service.
        /// </summary>
        public void SetDataForProtectionSettings(List<KeyValuePair<string, object>> settings)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetDataForProtectionSettings(settings);
            IsLibraryWorking = false;
        }

        public void ReadDeviceSettingsValuesForProfileBForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadDeviceSettingsValuesForProfileBForEnergy();
            IsLibraryWorking = false;
        }

        public void ReadOACsignalSource()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadOACsignalSource();
            IsLibraryWorking = false;
        }

        public void ReadOacConfigurations()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadOacConfigurations();
            IsLibraryWorking = false;
        }

        public void ReadLedStatus()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadLedStatus();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Like ReadDeviceType, failures are written at Trace level and not rethrown, and the flag
        /// is cleared in both paths.
        /// </summary>
        public void ReadBreakerStatus()
        {
            while (IsLibraryWorking) { }
            try
            {
                IsLibraryWorking = true;
                _productService.ReadBreakerStatus();
                IsLibraryWorking = false;
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Trace(e.Message);
                IsLibraryWorking = false;
            }
        }
        public void ReadAllData()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllData();
            IsLibraryWorking = false;
        }

        public void ReadAllDataForMaintenancePage()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForMaintenancePage();
            IsLibraryWorking = false;
        }

        public void ReadTripsCounters()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadTripsCounters();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// isOldProductVersion is forwarded unchanged; the choice it drives is made inside the
        /// service.
        /// </summary>
        public void ResetValuesForTesting(bool isOldProductVersion)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetValuesForTesting(isOldProductVersion);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// status goes to the service unchanged.
        /// </summary>
        public void EnableLogImpact(bool status)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.EnableLogImpact(status);
            IsLibraryWorking = false;
        }

        public void SetThermalImage()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetThermalImage();
            IsLibraryWorking = false;
        }

        public void ResetTrippingTime()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetTrippingTime();
            IsLibraryWorking = false;
        }

        public void OpenCommand()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.OpenCommand();
            IsLibraryWorking = false;
        }

        public void CloseCommand()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.CloseCommand();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Returns the service's Task as soon as the service hands it back. The flag is cleared at
        /// that moment, before the Task completes, so other wrappers and the timers may reach the
        /// service while the test is still running.
        /// </summary>
        public Task<TestItem> TestCommissioningAsync(string valueAlias, string delayAlias, double setValue, TestTargetEnum target, string deviceType, List<double> productVersion)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            try
            {
                var returnItem =  _productService.TestCommissioningAsync(valueAlias,delayAlias,setValue,target, deviceType, productVersion);
                IsLibraryWorking = false;
                return returnItem;
            }
            catch (Exception e)
            {
                // A synchronous exception from the service also clears the flag before being
                // rethrown to the caller.
                IsLibraryWorking = false;
                throw e;
            }
        }


        /// <summary>
        /// Relays the double the service returns for target, under the flag.
        /// </summary>
        public double GetTestTrippingTimeMaxValue(TestTargetEnum target)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var result = _productService.GetTestTrippingTimeMaxValue(target);
            IsLibraryWorking = false;
            return result;
        }
        public void InitMinMaxValuesForTesting()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.InitMinMaxValuesForTesting();
            IsLibraryWorking = false;
        }

        public void InitMinMaxValuesAgainForLongTimeProtection(double multiplier)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.InitMinMaxValuesAgainForLongTimeProtection(multiplier);
            IsLibraryWorking = false;
        }

        public void ReadAllIdentificationInformations()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllIdentificationInformations();
            IsLibraryWorking = false;
        }

        public void ReadAllIdentificationInformationsForEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllIdentificationInformationsForEnergy();
            IsLibraryWorking = false;
        }
        public void ReadAllIdentificationInformationsForMccb()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllIdentificationInformationsForMccb();
            IsLibraryWorking = false;
        }
        public void ReadProductVersionAllDevices()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadProductVersionAllDevices();
            IsLibraryWorking = false;
        }

        public void ReadCustomFieldsForMccb()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadCustomFieldsForMccb();
            IsLibraryWorking = false;
        }

        public void ReadSerialNumber()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadSerialNumber();
            IsLibraryWorking = false;
        }

        public void ReadProductCodeId()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadProductCodeId();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Returns the service's bool after releasing the flag.
        /// </summary>
        public bool ReadLogImpact()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.ReadLogImpact();
            IsLibraryWorking = false;
            return res;
        }
        public void SendTripCommand()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SendTripCommand();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// id is passed as given.
        /// </summary>
        public void SetConfigId(string id)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetConfigId(id);
            IsLibraryWorking = false;
        }

        public void SetLogicalSelectivityShort(string value)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetLogicalSelectivityShort(value);
            IsLibraryWorking = false;
        }

        public void SetLogicalSelectivityGround(string value)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetLogicalSelectivityGround(value);
            IsLibraryWorking = false;
        }

        public void SetLastCommissiong(string value)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetLastCommissiong(value);
            IsLibraryWorking = false;
        }

        public void SetCustomField1(string value)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetCustomField1(value);
            IsLibraryWorking = false;
        }

        public void SetDeviceName(string value)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetDeviceName(value);
            IsLibraryWorking = false;
        }

        public void ReadAllDataForSettingsAlarms()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForSettingsAlarms();
            IsLibraryWorking = false;
        }

        public void SetAutotestProtection(string value)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetAutotestProtection(value);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// yearSeconds and operationCycles go to the service unchanged, with no conversion in this
        /// wrapper.
        /// </summary>
        public void ResetPrealarmMaintenanceData(long yearSeconds, int operationCycles)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetPrealarmMaintenanceData(yearSeconds, operationCycles);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// dateSeconds and maintenanceType are forwarded as given.
        /// </summary>
        public void SaveMaintenanceSessionData(long dateSeconds, string maintenanceType)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SaveMaintenanceSessionData(dateSeconds, maintenanceType);
            IsLibraryWorking = false;
        }

        public void ReadTimestamp()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadTimestamp();
            IsLibraryWorking = false;
        }

        public void ReadAllDataForSettingsConfiguration()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForSettingsConfiguration();
            IsLibraryWorking = false;
        }

        public void ReadAllDataForSettingsConfigurationNetwork()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForSettingsConfigurationNetwork();
            IsLibraryWorking = false;
        }

        public void ReadAllDataForSettingsConfigurationBluetooth()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForSettingsConfigurationBluetooth();
            IsLibraryWorking = false;
        }

        public void ReadAllDataForSettingsConfigurationRemoteAccess()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForSettingsConfigurationRemoteAccess();
            IsLibraryWorking = false;
        }

        public void ResetMaintenanceStatus()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetMaintenanceStatus();
            IsLibraryWorking = false;
        }

        public void ReadSpringChargePortState()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadSpringChargePortState();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Each bool is passed in the same position to the service, which decides which histories
        /// are erased.
        /// </summary>
        public void EraseEventsHistory(bool trips, bool alarms, bool errors, bool diagnostics, bool operations, bool settings, bool productTests)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.EraseEventsHistory(trips, alarms, errors, diagnostics, operations, settings, productTests);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Same as EraseEventsHistory with the extra customAlarm flag passed before productTests;
        /// the argument order must match the service signature.
        /// </summary>
        public void EraseEventsHistoryForEnergy(bool trips, bool alarms, bool errors, bool diagnostics, bool operations, bool settings, bool customAlarm, bool productTests)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.EraseEventsHistoryForEnergy(trips, alarms, errors, diagnostics, operations, settings, customAlarm, productTests);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Only the trips and alarms selectors are passed for this variant.
        /// </summary>
        public void EraseEventsHistoryForMCCBSmart(bool trips, bool alarms)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.EraseEventsHistoryForMCCBSmart(trips, alarms);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// The five selectors are forwarded in the order given.
        /// </summary>
        public void ResetOfCounters(bool energy, bool OAC,bool AXAL, bool trip, bool customAlarm)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetOfCounters(energy,OAC, AXAL, trip, customAlarm);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Adds preTripAlarm after customAlarm; the other selectors are passed as in
        /// ResetOfCounters.
        /// </summary>
        public void ResetOfCountersForMCCB(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm, bool preTripAlarm)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetOfCountersForMCCB(energy, OAC, AXAL, trip, customAlarm, preTripAlarm);
            IsLibraryWorking = false;
        }

        public void ResetOfCountersForACBEnergy(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm, bool preTripAlarm)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetOfCountersForACBEnergy(energy, OAC, AXAL, trip, customAlarm,preTripAlarm);
            IsLibraryWorking = false;
        }

        public void ResetOfCountersForACBBasic(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm, bool preTripAlarm)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetOfCountersForACBBasic(energy, OAC, AXAL, trip, customAlarm,preTripAlarm);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Only the trip selector is passed.
        /// </summary>
        public void ResetOfCountersForMCCBElectronics(bool trip)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetOfCountersForMCCBElectronics(trip);
            IsLibraryWorking = false;
        }
        public void FactoryReset()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.FactoryReset();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// value is passed as given.
        /// </summary>
        public void EditTimestampUser(double value)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.EditTimestampUser(value);
            IsLibraryWorking = false;
        }

        public void RefreshMaintenanceDateForAcbBasic()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.RefreshMaintenanceDateForAcbBasic();
            IsLibraryWorking = false;
        }

        public void ResetMaintenanceDateForAcbEnergy()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetMaintenanceDateForAcbEnergy();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// assignment goes to the service unchanged.
        /// </summary>
        public void SetDataForConfigurationSettingsDigitalInput(DigitalInputEnum assignment)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetDataForConfigurationSettingsDigitalInput(assignment);
            IsLibraryWorking = false;
        }

        public void ReadAllDataForSettingsConfigurationDigitalInput()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForSettingsConfigurationDigitalInput();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// The alias list is forwarded without copying or checking for empty or duplicate entries.
        /// </summary>
        public void ResetMinMaxCounters(List<string> counterAlias)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ResetMinMaxCounters(counterAlias);
            IsLibraryWorking = false;
        }

        public void ReadAllDataForSettingsConfigurationModbus()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForSettingsConfigurationModbus();
            IsLibraryWorking = false;
        }

        public void ReadAllDataForSettingsConfigurationOACModuleForMCCB()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForSettingsConfigurationOACModuleForMCCB();
            IsLibraryWorking = false;
        }

        public void ReadAllDataForSettingsConfigurationMeasurementForMCCB()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllDataForSettingsConfigurationMeasurementForMCCB();
            IsLibraryWorking = false;
        }

        public void SetAxPortState()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetAxPortState();
            IsLibraryWorking = false;
        }

        public void ReleaseAllPorts()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReleaseAllPorts();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Returns the service's bool once the flag is released.
        /// </summary>
        public bool FactoryResetWebserverPassword()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.FactoryResetWebserverPassword();
            IsLibraryWorking = false;
            return res;
        }

        public bool FactoryresetDisplayPassword()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.FactoryresetDisplayPassword();
            IsLibraryWorking = false;
            return res;
        }

        public bool FactoryResetPanelDisplayPassword()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.FactoryResetPanelDisplayPassword();
            IsLibraryWorking = false;
            return res;
        }

        public void ReadDisplayPassword()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadDisplayPassword();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// index is forwarded with no bounds check here, as in CloseContact.
        /// </summary>
        public void OpenContact(int index)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.OpenContact(index);
            IsLibraryWorking = false;
        }

        public void CloseContact(int index)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.CloseContact(index);
            IsLibraryWorking = false;
        }

        public void OpenContactMCCBSmartPTA()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.OpenContactMCCBSmartPTA();
            IsLibraryWorking = false;
        }

        public void CloseContactMCCBSmartPTA()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.CloseContactMCCBSmartPTA();
            IsLibraryWorking = false;
        }

        public void OpenContactMCCBSmart()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.OpenContactMCCBSmart();
            IsLibraryWorking = false;
        }

        public void CloseContactMCCBSmart()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.CloseContactMCCBSmart();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// openClosed is forwarded as an int with no range check in this wrapper.
        /// </summary>
        public void ChangeLspShortOutputPortState(int openClosed)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ChangeLspShortOutputPortState(openClosed);
            IsLibraryWorking = false;
        }
        public void ChangeLspGroundOutputPortState(int openClosed)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ChangeLspGroundOutputPortState(openClosed);
            IsLibraryWorking = false;
        }
        public void SetLspShortInputPortState()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetLspShortInputPortState();
            IsLibraryWorking = false;
        }
        public void SetLspGroundInputPortState()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SetLspGroundInputPortState();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Stops both timers but keeps the connection open. While they are stopped no poll or echo
        /// is sent and IsConnected keeps returning the last cached value.
        /// </summary>
        public void StopCronJobsForTesting()
        {
            _isConnectedTimer.Stop();
            _keepLibraryAlive.Stop();
        }

        /// <summary>
        /// Starts each timer only when IsEnabled is false, so it restarts timers stopped by
        /// StopCronJobsForTesting or by Disconnect.
        /// </summary>
        public void StartCronJobsForTesting()
        {
            if (!_isConnectedTimer.IsEnabled)
            {
                _isConnectedTimer.Start();
            }

            if (!_keepLibraryAlive.IsEnabled)
            {
                _keepLibraryAlive.Start();
            }
        }

        /// <summary>
        /// Calls the service directly without waiting for or taking the flag, unlike
        /// GetTestTrippingTimeMaxValue, so it can run while another call is in progress.
        /// </summary>
        public double GetMaxTrippingTimeForTarget(TestTargetEnum target)
        {
            return _productService.GetMaxTrippingTimeForTarget(target);
        }

        public void ReadCustomAlarmDataForRules()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadCustomAlarmDataForRules();
            IsLibraryWorking = false;
        }

        public void ReadCustomAlarmDataForMccbRules()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadCustomAlarmDataForMccbRules();
            IsLibraryWorking = false;
        }

        public void ReadCustomAlarms()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadCustomAlarms();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// Returns the CustomAlarmInfo for index as the service produces it; no bounds check is
        /// done here.
        /// </summary>
        public CustomAlarmInfo ReadCustomAlarmForIndex(int index)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.ReadCustomAlarmForIndex(index);
            IsLibraryWorking = false;
            return res;
        }

        /// <summary>
        /// The list is passed as it is, without copying.
        /// </summary>
        public void SaveAllCustomAlarms(List<CustomAlarmInfo> customAlarmInfos)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SaveAllCustomAlarms(customAlarmInfos);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// The key and value pairs go to the service without being enumerated or checked here.
        /// </summary>
        public void SendDataToBreaker(IEnumerable<KeyValuePair<string, object>> data)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.SendDataToBreaker(data);
            IsLibraryWorking = false;
        }

        /// <summary>
        /// index and password go to the service as given, and its bool is returned after the flag
        /// is cleared.
        /// </summary>
        public bool SavePasswordForTcp(int index, string password)
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.SavePasswordForTcp(index, password);
            IsLibraryWorking = false;
            return res;
        }

        /// <summary>
        /// Calls the service method IsReadReadyToProtect and relays its bool.
        /// </summary>
        public bool IsReadyToProtect()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var resp = _productService.IsReadReadyToProtect();
            IsLibraryWorking = false;
            return resp;
        }

        /// <summary>
        /// Calls IsMCCBReadReadyToProtect and relays its bool.
        /// </summary>
        public bool IsMCCBReadyToProtect()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var resp = _productService.IsMCCBReadReadyToProtect();
            IsLibraryWorking = false;
            return resp;
        }

        /// <summary>
        /// Like ReadDeviceType, exceptions are written at Trace level and swallowed, and the flag
        /// is cleared in the catch.
        /// </summary>
        public void ReadProductRange()
        {
            while (IsLibraryWorking) { }
            try
            {
                IsLibraryWorking = true;
                _productService.ReadProductRange();
                IsLibraryWorking = false;
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Trace(e.Message);
                IsLibraryWorking = false;
            }
        }

        public void ReadActiveAlarmsForMccb()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadActiveAlarmsForMccb();
            IsLibraryWorking = false;
        }

        public void ReadAllCountersPageForMccb()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllCountersPageForMccb();
            IsLibraryWorking = false;
        }
        public void ReadAlarmsHistoryForMccb()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAlarmsHistoryForMccb();
            IsLibraryWorking = false;
        }
        public void ReadSettingsHistoryForMccb()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadSettingsHistoryForMccb();
            IsLibraryWorking = false;
        }
        public void ReadTripHistoryForMccb()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadTripHistoryForMccb();
            IsLibraryWorking = false;
        }

        public void ReadAllCountersPageForAcb()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAllCountersPageForAcb();
            IsLibraryWorking = false;
        }

        public void ReadOacCounters()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadOacCounters();
            IsLibraryWorking = false;
        }
        public void ReadAlarmsValueForMccb()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            _productService.ReadAlarmsValueForMccb();
            IsLibraryWorking = false;
        }

        /// <summary>
        /// This and the following inhibit queries each relay one bool from the service method of
        /// the same name, under the flag.
        /// </summary>
        public bool IsInhibitEnable()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.IsInhibitEnable();
            IsLibraryWorking = false;

            return res;
        }

        public bool IsInhibitStatus()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res =_productService.IsInhibitStatus();
            IsLibraryWorking = false;

            return res;
        }

        public bool IsInhibitAuthorized()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.IsInhibitAuthorized();
            IsLibraryWorking = false;

            return res;
        }

        public bool IsUVInhibitable()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.IsUVInhibitable();
            IsLibraryWorking = false;

            return res;
        }

        public bool IsOVInhibitable()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.IsOVInhibitable();
            IsLibraryWorking = false;

            return res;
        }

        public bool IsUFInhibitable()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.IsUFInhibitable();
            IsLibraryWorking = false;

            return res;
        }

        public bool IsOFInhibitable()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.IsOFInhibitable();
            IsLibraryWorking = false;

            return res;
        }

        public bool IsINBAInhibitable()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.IsINBAInhibitable();
            IsLibraryWorking = false;

            return res;
        }

        public bool IsUNBAInhibitable()
        {
            while (IsLibraryWorking) { }
            IsLibraryWorking = true;
            var res = _productService.IsUNBAInhibitable();
            IsLibraryWorking = false;

            return res;
        }

        /// <summary>
        /// Same guarded query as the other inhibit checks, with the empty wait loop spread over
        /// several lines.
        /// </summary>
        public bool IsRpInhibitable()
        {
            while (IsLibraryWorking)
            {
            }

            IsLibraryWorking = true;
            var res = _productService.IsRpInhibitable();
            IsLibraryWorking = false;
            return res;
        }
        
    }
}
