/*
 * Calculates the expected trip-time windows for a breaker's protection tests and drives those
 * tests on the device through `_deviceManager`. `InitMinMaxValuesForTesting` reads the current
 * `ProductDto` settings and fills `_minMaxValues` with one (min, max) millisecond pair per
 * `TestTargetEnum`, using `_businessService` for the curve maths.
 * `InitMinMaxValuesAgainForLongTimeProtection` later replaces just the `Irup` and `SpecOverdrive`
 * pairs for a new multiplier. `TestCommissioningAsync` reads a stored pair, writes a test value
 * and delay to the device, polls "Tripping time", grades the result and then resets the device.
 * The remaining methods are one-shot writes (`SetData`) or commands (`SendCommand`) keyed by
 * device parameter aliases, and several of them also run as test steps.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.DTOs.Testing;
using Braroren.Selneren.Product;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ConstantsProperties = Braroren.Selneren.Common.Constants.ConstantsProperties;

namespace Braroren.Selneren.Bll.Implementations
{
    public partial class ProductService : IProductService
    {
        #region initialize testing caracteristics
        /// <summary>
        /// Writes ten entries in one `SetData` call: an overdrive current and an overdrive delay
        /// for each of phases R, S, T, N and G, all set to 0.0. For the current keys, older
        /// products use the plain alias and newer ones use the alias ending in " v2". The delay
        /// aliases are the same for both versions.
        /// </summary>
        public void ResetValuesForTesting(bool isOldProductVersion)
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            if (isOldProductVersion)
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive current: Phase 1 (R)", 0.0));
            }
            else
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive current: Phase 1 (R) v2", 0.0));
            }
            _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive delay: Phase 1 (R)", 0.0));

            if (isOldProductVersion)
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive current: Phase 2 (S)", 0.0));
            }
            else
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive current: Phase 2 (S) v2", 0.0));
            }
            _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive delay: Phase 2 (S)", 0.0));

            if (isOldProductVersion)
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive current: Phase 3 (T)", 0.0));
            }
            else
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive current: Phase 3 (T) v2", 0.0));
            }
            _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive delay: Phase 3 (T)", 0.0));

            if (isOldProductVersion)
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive current: Phase N", 0.0));
            }
            else
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive current: Phase N v2", 0.0));
            }
            _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive delay: Phase N", 0.0));

            if (isOldProductVersion)
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive current: Phase G", 0.0));
            }
            else
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive current: Phase G v2", 0.0));
            }
            _breakerSettings.Add(new KeyValuePair<string, object>("RMS overdrive delay: Phase G", 0.0));

            // All ten values go to the device together in a single `SetData` call.
            _deviceManager.SetData(_breakerSettings);
        }
        #endregion

        #region specific breaker testing
        /// <summary>
        /// Returns the device's "LogImpact enable" flag. The flag counts as enabled unless the
        /// value reads "False", compared case-insensitively. A missing key gives false, while any
        /// exception is logged and gives true.
        /// </summary>
        public bool ReadLogImpact()
        {
            List<string> parameters = new List<string> { "LogImpact enable" };
            try
            {
                var data = _deviceManager.GetData(parameters);

                if (data.TryGetValue("LogImpact enable", out var logImpact))
                {

                    // Compares the value's string form, so "false" gives false, while "True", "1"
                    // or even "0" all give true, since "0" is not the text "False".
                    return String.Compare(logImpact.ToString(), "False", true, CultureInfo.CurrentCulture) != 0;
                }

                return false;
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
                // On a read failure the method reports enabled rather than disabled.
                return true;
            }
        }
        #endregion

        #region activate "LogImpact enable" parameter
        /// <summary>
        /// Writes 1 or 0 to "LogImpact enable". `TestCommissioningAsync` calls this with false
        /// before each test point.
        /// </summary>
        public void EnableLogImpact(bool status)
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            if (status)
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("LogImpact enable", 1));
            }
            else
            {
                _breakerSettings.Add(new KeyValuePair<string, object>("LogImpact enable", 0));
            }
            _deviceManager.SetData(_breakerSettings);
        }
        #endregion

        #region send trip command
        /// <summary>
        /// Sends the "Trip test Trip test" command and passes no settings list.
        /// </summary>
        public void SendTripCommand()
        {
            List<KeyValuePair<string, object>> _breakerSettings = null;
            _deviceManager.SendCommand(_breakerSettings, "Trip test Trip test");
        }
        #endregion



        #region set thermal image
        /// <summary>
        /// Writes 0 to "Thermal image overdrive value". `TestCommissioningAsync` calls this after
        /// each test point, together with `ResetTrippingTime`, so the next point starts from a
        /// zeroed overdrive.
        /// </summary>
        public void SetThermalImage()
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Thermal image overdrive value", 0));
            _deviceManager.SetData(_breakerSettings);
        }
        #endregion

        #region Enable AX Port
        /// <summary>
        /// Writes 1 to "Ax Port State" and never writes any other value.
        /// </summary>
        public void SetAxPortState()
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Ax Port State", 1));
            _deviceManager.SetData(_breakerSettings);
        }
        #endregion

        #region release overdrive ports
        /// <summary>
        /// Sends "Overdrive port Release" with no settings. The device manager's result is
        /// discarded.
        /// </summary>
        public void ReleaseAllPorts()
        {
            List<KeyValuePair<string, object>> _breakerSettings = null;
            _deviceManager.SendCommand(_breakerSettings, "Overdrive port Release");
        }
        #endregion

        #region Factory reset all passwords

        /// <summary>
        /// Each factory-reset method sends one named command with no settings and returns the
        /// device manager's boolean result unchanged.
        /// </summary>
        public bool FactoryResetWebserverPassword()
        {
            List<KeyValuePair<string, object>> _breakerSettings = null;
            return _deviceManager.SendCommand(_breakerSettings, "Factory reset Webserver Password");
        }
        public bool FactoryresetDisplayPassword()
        {
            List<KeyValuePair<string, object>> _breakerSettings = null;
            return _deviceManager.SendCommand(_breakerSettings, "Factory reset Display Password");
        }
        public bool FactoryResetPanelDisplayPassword()
        {
            List<KeyValuePair<string, object>> _breakerSettings = null;
            return _deviceManager.SendCommand(_breakerSettings, "Factory reset Panel Display Password");
        }

        /// <summary>
        /// Reads "Display Password" and stores its string form on the shared product from
        /// `ConstantsProperties.GetProduct()`. Failures are logged, and the product keeps its
        /// previous value.
        /// </summary>
        public void ReadDisplayPassword()
        {
            List<string> parameters = new List<string>
            {
                "Display Password"
            };
            try
            {
                var result = _deviceManager.GetData(parameters);
                // Stores the value only when exactly one entry came back. If that entry is under a
                // different key, the indexer throws, and the catch below logs it.
                if (result.Count == parameters.Count)
                {
                    ConstantsProperties.GetProduct().DisplayPassword = result["Display Password"].ToString();
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
        }

        #endregion

        /// <summary>
        /// Writes 1 to "Lsp Short Input Port State". The sibling method below writes 1 to the
        /// ground input port in the same way.
        /// </summary>
        public void SetLspShortInputPortState()
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Lsp Short Input Port State", 1));
            _deviceManager.SetData(_breakerSettings);
        }

        public void SetLspGroundInputPortState()
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Lsp Ground Input Port State", 1));
            _deviceManager.SetData(_breakerSettings);
        }

        /// <summary>
        /// Sends the contact state (0 = open) and the contact index together in one `SetData` call,
        /// so both reach the device in the same write.
        /// </summary>
        public void OpenContact(int index)
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Output contact state", 0)); // 0 : open contact
            _breakerSettings.Add(new KeyValuePair<string, object>("Output contact index", index)); // index
            _deviceManager.SetData(_breakerSettings);
        }
        /// <summary>
        /// Mirrors `OpenContact`, but with state 1 for closed, again paired with the index in one
        /// write.
        /// </summary>
        public void CloseContact(int index)
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Output contact state", 1)); // 1 : close contact
            _breakerSettings.Add(new KeyValuePair<string, object>("Output contact index", index)); // index
            _deviceManager.SetData(_breakerSettings);
        }
        /// <summary>
        /// The MCCB Smart variants do not use an index. They write 0 or 1 directly to "Oap Port
        /// State".
        /// </summary>
        public void OpenContactMCCBSmart()
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Oap Port State", 0)); // open contact
            _deviceManager.SetData(_breakerSettings);
        }
        public void CloseContactMCCBSmart()
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Oap Port State", 1)); // close contact
            _deviceManager.SetData(_breakerSettings);
        }

        /// <summary>
        /// The PTA variants do the same on "Pap Port State".
        /// </summary>
        public void OpenContactMCCBSmartPTA()
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Pap Port State", 0)); // open contact
            _deviceManager.SetData(_breakerSettings);
        }
        public void CloseContactMCCBSmartPTA()
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Pap Port State", 1)); // close contact
            _deviceManager.SetData(_breakerSettings);
        }

        /// <summary>
        /// Passes `openClosed` through as given. The method does not check the range, so the caller
        /// picks the device's open/closed code.
        /// </summary>
        public void ChangeLspShortOutputPortState(int openClosed)
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Lsp Short Output Port State", openClosed)); // open/close contact
            _deviceManager.SetData(_breakerSettings);
        }

        public void ChangeLspGroundOutputPortState(int openClosed)
        {
            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>();
            _breakerSettings.Add(new KeyValuePair<string, object>("Lsp Ground Output Port State", openClosed)); // open/close contact
            _deviceManager.SetData(_breakerSettings);
        }

        /// <summary>
        /// Treats each string in `counterAlias` as a command alias and sends the commands one by
        /// one in list order, with no settings. An empty list sends nothing, and a null list throws
        /// when the loop starts.
        /// </summary>
        public void ResetMinMaxCounters(List<string> counterAlias)
        {
            foreach (var alias in counterAlias)
            {
                this._deviceManager.SendCommand(null, alias);
            }
        }
        /// <summary>
        /// Copies `settings` into a list and writes it to the device in one call. Any exception,
        /// including one from a null `settings`, is caught and discarded, so the method returns
        /// normally whether or not the write worked.
        /// </summary>
        public void SendDataToBreaker(IEnumerable<KeyValuePair<string, object>> settings)
        {
            try
            {
                this._deviceManager.SetData(settings.ToList());
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Sends "Maintenance Reset tripping time". `TestCommissioningAsync` calls this after each
        /// point so that the next poll of "Tripping time" reads 0 until a new trip happens.
        /// </summary>
        public void ResetTrippingTime()
        {
            List<KeyValuePair<string, object>> _breakerSettings = null;
            _deviceManager.SendCommand(_breakerSettings, "Maintenance Reset tripping time");
        }
        /// <summary>
        /// `OpenCommand` and `CloseCommand` each send a single I/O action command that drives the
        /// SH or CC coil. Neither uses settings or returns a result.
        /// </summary>
        public void OpenCommand()
        {
            List<KeyValuePair<string, object>> _breakerSettings = null;
            _deviceManager.SendCommand(_breakerSettings, "I/O actions Drive SH Coils");
        }
        public void CloseCommand()
        {
            List<KeyValuePair<string, object>> _breakerSettings = null;
            _deviceManager.SendCommand(_breakerSettings, "I/O actions Drive CC Coil");
        }


        #region Initialize Min/Max Values For Testing
        /// <summary>
        /// Recomputes only the `Irup` and `SpecOverdrive` windows for a new current `multiplier`
        /// and leaves every other target as `InitMinMaxValuesForTesting` stored it. It expects
        /// `_minMaxValues` to exist already; if it is null, the first `Remove` throws.
        /// </summary>
        public void InitMinMaxValuesAgainForLongTimeProtection(double multiplier)
        {
            // Remove minmax values for Irup and SpecOverdrive
            _minMaxValues.Remove(TestTargetEnum.Irup);
            // The entries are removed first because `Dictionary.Add` below throws on a key that is
            // already present. `Remove` on a missing key just returns false.
            _minMaxValues.Remove(TestTargetEnum.SpecOverdrive);

            // Get data from data manager
            ProductDto product = ConstantsProperties.GetProduct();
            // A protection element whose "active" field matches `ConstantDisplayOff`
            // (case-insensitive, current culture) has its pickup factor forced to 0.0. That turns
            // its pickup current in the calculations below to zero.
            double _isd = Utils.ConvertToDouble(product.Isd);
            if (string.Compare(product.ShortProtectionActive, ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0)
            {
                _isd = 0.0;
            }
            double _ii = Utils.ConvertToDouble(product.Ii);
            if (string.Compare(product.InstantaneousProtectionActive, ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0)
            {
                _ii = 0.0;
            }
            double _in = Utils.ConvertToDouble(product.Rating);
            double _ir = Utils.ConvertToDouble(product.Ir_A);
            double _tr = Utils.ConvertToDouble(product.Tr);
            // Takes the short-delay time from `TsdInSeconds` scaled by `ConstantDoubleThousand`.
            // If that gives 0, it falls back to the `Tsd` field converted to double.
            double _tsd = product.TsdInSeconds * ConstantDoubleThousand;
            if (Utils.IsDoubleEquals(_tsd, 0))
            {
                _tsd = Utils.ConvertToDouble(product.Tsd);
            }

            // `Ii` is scaled by the rating, while `Isd` is scaled by `Ir_A`.
            double _iiPuVal = _ii * _in; // Instantaneous pickup value
            double _isdPuVal = _isd * _ir; // short-delay pickup value
            double _trInMs = _tr * ConstantDoubleThousand;

            double _In_proc = Utils.ConvertToDouble(product.In_proc);

            // testing for "RMS“hi switchgear” overload for MCCB specific rating"
            if (string.Compare(product.NeutralProtectionActive, ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0)
            {
                _In_proc = 0.0;
            }

            // The test current is `Ir_A` times `multiplier`. Min and max come from the same
            // argument set through the paired business-service calls.
            var _minIrupDelayTime = _businessService.CalculatePhaseMinimumValue(_ir * multiplier, _ir, _isdPuVal, _iiPuVal, _trInMs, product.I2tShort, _tsd, _in);
            var _maxIrupDelayTime = _businessService.CalculatePhaseMaximumValue(_ir * multiplier, _ir, _isdPuVal, _iiPuVal, _trInMs, product.I2tShort, _tsd, _in);
            // Each stored pair is rounded inward: the min rounds up and the max rounds down. For
            // example, 123.4 and 456.7 are stored as 124 and 456.
            _minMaxValues.Add(TestTargetEnum.Irup, new KeyValuePair<double, double>(Math.Ceiling(_minIrupDelayTime), Math.Floor(_maxIrupDelayTime)));

            // Scales `Ir` by `In_proc` as a fraction of `ConstantDoubleHoundred`. When neutral
            // protection is off, `_In_proc` is 0, so this current is 0.
            double _irsd = _ir * (_In_proc / ConstantDoubleHoundred); // Value of current for testing _In_proc

            if (_irsd > _in)
            {
                // Caps the scaled current at the rating. For example, with a rating of 400 and a
                // computed 500, 400 is used.
                _irsd = _in; // Current for testing must be at most equal to _in
            }

            double _irdo = _irsd * multiplier;

            // Here the short-delay pickup is rebuilt from the capped current (`_isd * _irsd`),
            // while the instantaneous pickup stays at the phase value.
            var _minIrdoDelayTime = _businessService.CalculatePhaseMinimumValue(_irdo, _irsd, _isd * _irsd, _iiPuVal, _trInMs, product.I2tShort, _tsd, _in);
            var _maxIrdoDelayTime = _businessService.CalculatePhaseMaximumValue(_irdo, _irsd, _isd * _irsd, _iiPuVal, _trInMs, product.I2tShort, _tsd, _in);
            _minMaxValues.Add(TestTargetEnum.SpecOverdrive, new KeyValuePair<double, double>(Math.Ceiling(_minIrdoDelayTime), Math.Floor(_maxIrdoDelayTime)));
        }


        /// <summary>
        /// Rebuilds `_minMaxValues` from scratch for all targets: `Irup`, `Isdup`, `Isddo`,
        /// `Iidup`, `Iiddo`, `Igdo`, `Igup`, the neutral targets and `SpecOverdrive`. The pairs are
        /// in milliseconds and come from the current product settings. It must run before
        /// `TestCommissioningAsync`, which indexes the dictionary directly.
        /// </summary>
        public void InitMinMaxValuesForTesting()
        {
            // Prepare a storage for values
            _minMaxValues = new Dictionary<TestTargetEnum, KeyValuePair<double, double>>();

            // Get data from data manager
            ProductDto product = ConstantsProperties.GetProduct();

            double _isd = Utils.ConvertToDouble(product.Isd);
            if (string.Compare(product.ShortProtectionActive, ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0)
            {
                _isd = 0.0;
            }
            double _ii = Utils.ConvertToDouble(product.Ii);
            if (string.Compare(product.InstantaneousProtectionActive, ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0)
            {
                _ii = 0.0;
            }
            // Ground and neutral are zeroed by their own "active" flags, in the same way as
            // short-delay and instantaneous.
            double _ig = Utils.ConvertToDouble(product.Ig);
            if (string.Compare(product.GroundProtectionActive, ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0)
            {
                _ig = 0.0;
            }
            double _In_proc = Utils.ConvertToDouble(product.In_proc);
            if (string.Compare(product.NeutralProtectionActive, ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0)
            {
                _In_proc = 0.0;
            }
            double _inBreaker = Utils.ConvertToDouble(product.Rating);
            double _ir = Utils.ConvertToDouble(product.Ir_A);
            double _tr = Utils.ConvertToDouble(product.Tr);
            double _tsd = product.TsdInSeconds * ConstantDoubleThousand; 
            if (Utils.IsDoubleEquals(_tsd, 0))
            {
                _tsd = Utils.ConvertToDouble(product.Tsd);
            }

            // The ground time follows the same seconds-first rule as `_tsd`: it uses `TgInSeconds`
            // scaled, or the raw `Tg` value when that product is 0.
            double _ig_sec = product.TgInSeconds * ConstantDoubleThousand;
            if (Utils.IsDoubleEquals(_ig_sec, 0))
            {
                _ig_sec = Utils.ConvertToDouble(product.Tg);
            }

            // In commissioning mode the long-time test uses a fixed 6.0 multiple of `Ir`.
            // Otherwise it takes the `Ir` value of `TestingCurveChoices`, converted from decimal.
            double _irMultiplier = !ConstantsProperties.IsCommissioningSelected ? decimal.ToDouble(Braroren.Selneren.Common.ConstantsProperties.TestingCurveChoices.Ir) : 6.0;

            double _iiPuVal = _ii * _inBreaker; // Instantaneous pickup value
            double _isdPuVal = _isd * _ir; // short-delay pickup value
            double _tr_s = _tr * ConstantDoubleThousand;
            // The ground pickup is scaled by the breaker rating, like the instantaneous pickup.
            double _igPuVal = _ig * _inBreaker; // ground-fault pickup value

            double _irup_val = _ir * _irMultiplier;
            #region _irup
            var _minIrupDelayTime = _businessService.CalculatePhaseMinimumValue(_irup_val, _ir, _isdPuVal, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            var _maxIrupDelayTime = _businessService.CalculatePhaseMaximumValue(_irup_val, _ir, _isdPuVal, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            _minMaxValues.Add(TestTargetEnum.Irup, new KeyValuePair<double, double>(Math.Ceiling(_minIrupDelayTime), Math.Floor(_maxIrupDelayTime)));
            #endregion

            #region _isdup
            // The test current is the short-delay pickup plus
            // `ConstantDoubleFifteen`/`ConstantDoubleHoundred` of itself. The `Isddo` test below
            // subtracts the same share instead.
            double _isdup_val = _isdPuVal + (_isdPuVal * ConstantDoubleFifteen / ConstantDoubleHoundred);
            var _minIsdupDelayTime = _businessService.CalculatePhaseMinimumValue(_isdup_val, _ir, _isdPuVal, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            var _maxIsdupDelayTime = _businessService.CalculatePhaseMaximumValue(_isdup_val, _ir, _isdPuVal, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            _minMaxValues.Add(TestTargetEnum.Isdup, new KeyValuePair<double, double>(Math.Ceiling(_minIsdupDelayTime), Math.Floor(_maxIsdupDelayTime)));
            #endregion

            #region _isddo
            double _isddo_val = _isdPuVal - (_isdPuVal * ConstantDoubleFifteen / ConstantDoubleHoundred);
            var _minIsddoDelayTime = _businessService.CalculatePhaseMinimumValue(_isddo_val, _ir, _isdPuVal, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            var _maxIsddoDelayTime = _businessService.CalculatePhaseMaximumValue(_isddo_val, _ir, _isdPuVal, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);

            // With short-delay I2t on, the window is replaced only when its max exceeds the
            // `Isdup` max times `ConstantDoubleISquareT` and the current is still below the
            // instantaneous pickup. The new window runs from 0 to the `Isdup` max.
            if (product.I2tShort)
            {
                double _maxSDDelayI2t = _maxIsdupDelayTime * ConstantDoubleISquareT;
                if (_maxIsddoDelayTime > _maxSDDelayI2t && _isddo_val < _iiPuVal)
                {
                    _maxIsddoDelayTime = _maxIsdupDelayTime;
                    _minIsddoDelayTime = 0;
                }


            }
            else if (_minIsddoDelayTime > 2000.0)
            {
                // `TestCommissioningAsync` treats a max of exactly 2000 with a nonzero min as a
                // special case. After rounding, the (0, 2000) pair stored here has a zero min
                // instead, so that branch does not match it.
                _maxIsddoDelayTime = 2000.0;
                _minIsddoDelayTime = 0;
            }
            else if (_maxIsddoDelayTime > 2000.0)
            {
                _maxIsddoDelayTime = 2000.0;
            }
            _minMaxValues.Add(TestTargetEnum.Isddo, new KeyValuePair<double, double>(Math.Ceiling(_minIsddoDelayTime), Math.Floor(_maxIsddoDelayTime)));
            #endregion

            #region _iidup
            // The instantaneous tests use the pickup scaled by `ConstantDoubleZeroDotEight` for
            // `Iidup` and by `ConstantDoubleOneDotTwo` for `Iiddo`. Only the `Iidup` window gets
            // the 2000 ms limit.
            double _iidup_val = _iiPuVal * ConstantDoubleZeroDotEight;
            var _minIidupDelayTime = _businessService.CalculatePhaseMinimumValue(_iidup_val, _ir, _isdPuVal, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            var _maxIidupDelayTime = _businessService.CalculatePhaseMaximumValue(_iidup_val, _ir, _isdPuVal, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            if (_minIidupDelayTime > 2000.0)
            {
                _maxIidupDelayTime = 2000.0;
                _minIidupDelayTime = 0;
            }
            else if (_maxIidupDelayTime > 2000.0)
            {
                _maxIidupDelayTime = 2000.0;
            }
            _minMaxValues.Add(TestTargetEnum.Iidup, new KeyValuePair<double, double>(Math.Ceiling(_minIidupDelayTime), Math.Floor(_maxIidupDelayTime)));
            #endregion

            #region _iiddo
            double _iiddo_val = _iiPuVal * ConstantDoubleOneDotTwo;
            var _minIiddoDelayTime = _businessService.CalculatePhaseMinimumValue(_iiddo_val, _ir, _isdPuVal, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            var _maxIiddoDelayTime = _businessService.CalculatePhaseMaximumValue(_iiddo_val, _ir, _isdPuVal, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            _minMaxValues.Add(TestTargetEnum.Iiddo, new KeyValuePair<double, double>(Math.Ceiling(_minIiddoDelayTime), Math.Floor(_maxIiddoDelayTime)));
            #endregion

            #region _Igdo
            double _igdo_val = _igPuVal - (_igPuVal * ConstantDoubleFifteen / ConstantDoubleHoundred);
            // The ground windows depend only on the I2t ground flag, the test current, the ground
            // pickup, the rating and the ground time. They use `_businessService`'s
            // ground-specific calculators.
            var _minIgdoDelayTime = _businessService.CalculateGroundMinimumValue(product.I2tGround, _igdo_val, _igPuVal, _inBreaker, _ig_sec);
            var _maxIgdoDelayTime = _businessService.CalculateGroundMaximumValue(product.I2tGround, _igdo_val, _igPuVal, _inBreaker, _ig_sec);
            _minMaxValues.Add(TestTargetEnum.Igdo, new KeyValuePair<double, double>(Math.Ceiling(_minIgdoDelayTime), Math.Floor(_maxIgdoDelayTime)));
            #endregion

            #region _Igpup
            double _igpup_val = _igPuVal + (_igPuVal * ConstantDoubleFifteen / ConstantDoubleHoundred);
            var _minIgupDelayTime = _businessService.CalculateGroundMinimumValue(product.I2tGround, _igpup_val, _igPuVal, _inBreaker, _ig_sec);
            var _maxIgupDelayTime = _businessService.CalculateGroundMaximumValue(product.I2tGround, _igpup_val, _igPuVal, _inBreaker, _ig_sec);
            _minMaxValues.Add(TestTargetEnum.Igup, new KeyValuePair<double, double>(Math.Ceiling(_minIgupDelayTime), Math.Floor(_maxIgupDelayTime)));
            #endregion

            // The neutral targets use `Ir` scaled by `In_proc`. Their test currents are the phase
            // short-delay test currents scaled by the same percentage.
            double _irN = _ir * (_In_proc / ConstantDoubleHoundred);
            double _irupN_val = _isdup_val * (_In_proc / ConstantDoubleHoundred);
            #region _irupN
            var _minIrupNTime = _businessService.CalculatePhaseMinimumValue(_irupN_val, _irN, _isd * _irN, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            var _maxIrupNTime = _businessService.CalculatePhaseMaximumValue(_irupN_val, _irN, _isd * _irN, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            _minMaxValues.Add(TestTargetEnum.IrupN, new KeyValuePair<double, double>(Math.Ceiling(_minIrupNTime), Math.Floor(_maxIrupNTime)));
            #endregion

            #region _irdoN
            double _irDoN_val = _isddo_val * (_In_proc / ConstantDoubleHoundred); // Value of current for testing _In_proc
            var _minIrdoNTime = _businessService.CalculatePhaseMinimumValue(_irDoN_val, _irN, _isd * _irN, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            var _maxIrdoNTime = _businessService.CalculatePhaseMaximumValue(_irDoN_val, _irN, _isd * _irN, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            // The same I2t and 2000 ms rules as `Isddo` apply here. With I2t on, though, the max
            // is set to the `IrupN` max times `ConstantDoubleISquareT` rather than to the `IrupN`
            // max itself.
            if (product.I2tShort)
            {
                double _maxSDDelayI2t = _maxIrupNTime * ConstantDoubleISquareT;
                if (_maxIrdoNTime > _maxSDDelayI2t && _irDoN_val < _iiPuVal)
                {
                    _maxIrdoNTime = _maxSDDelayI2t;
                    _minIrdoNTime = 0;
                }
            }
            else if (_minIrdoNTime > 2000.0)
            {
                _maxIrdoNTime = 2000.0;
                _minIrdoNTime = 0;
            }
            else if (_maxIrdoNTime > 2000.0)
            {
                _maxIrdoNTime = 2000.0;
            }
            _minMaxValues.Add(TestTargetEnum.IrdoN, new KeyValuePair<double, double>(Math.Ceiling(_minIrdoNTime), Math.Floor(_maxIrdoNTime)));
            #endregion

            #region _iipupN
            double _iipupN_val = _iidup_val * (_In_proc / ConstantDoubleHoundred);
            // This window is computed from `_iidup_val`, with neutral-scaled `Ir` and short-delay
            // pickup, and is held to 2000 ms like `Iidup`.
            var _miniipupNTime = _businessService.CalculatePhaseMinimumValue(_iidup_val, _irN, _isd * _irN, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            var _maxiipupNTime = _businessService.CalculatePhaseMaximumValue(_iidup_val, _irN, _isd * _irN, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            if (_miniipupNTime > 2000.0)
            {
                _maxiipupNTime = 2000.0;
                _miniipupNTime = 0;
            }
            else if (_maxiipupNTime > 2000.0)
            {
                _maxiipupNTime = 2000.0;
            }
            _minMaxValues.Add(TestTargetEnum.IipupN, new KeyValuePair<double, double>(Math.Ceiling(_miniipupNTime), Math.Floor(_maxiipupNTime)));
            #endregion

            #region _iiddoN
            double _iiddoN_val = _iiddo_val * (_In_proc / ConstantDoubleHoundred);
            // Computed from `_iiddo_val` with the neutral-scaled settings. No 2000 ms limit is
            // applied.
            var _minIiddoNTime = _businessService.CalculatePhaseMinimumValue(_iiddo_val, _irN, _isd * _irN, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            var _maxIiddoNTime = _businessService.CalculatePhaseMaximumValue(_iiddo_val, _irN, _isd * _irN, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            _minMaxValues.Add(TestTargetEnum.IiddoN, new KeyValuePair<double, double>(Math.Ceiling(_minIiddoNTime), Math.Floor(_maxIiddoNTime)));
            #endregion

            #region Spec Overdrive
            // Calculation for "Spec Overdrive"
            if (_irN > _inBreaker)
            {
                // `_irN` is capped at the rating only after all the other neutral windows have
                // been stored, so the cap affects `SpecOverdrive` alone.
                _irN = _inBreaker;
            }
            // `SpecOverdrive` uses the same `Ir` multiplier as `Irup`, applied to the capped
            // neutral `Ir`.
            double _ir_spec = _irN * _irMultiplier; // Value of current for testing Ir
            var _minSpecOverdriveTime = _businessService.CalculatePhaseMinimumValue(_ir_spec, _irN, _isd * _irN, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            var _maxSpecOverdriveTime = _businessService.CalculatePhaseMaximumValue(_ir_spec, _irN, _isd * _irN, _iiPuVal, _tr_s, product.I2tShort, _tsd, _inBreaker);
            _minMaxValues.Add(TestTargetEnum.SpecOverdrive, new KeyValuePair<double, double>(Math.Ceiling(_minSpecOverdriveTime), Math.Floor(_maxSpecOverdriveTime)));
            #endregion
        }
        #endregion


        #region TestMethod
        /// <summary>
        /// Runs one test point. It looks up the stored window for `target` (and throws if
        /// `InitMinMaxValuesForTesting` has not added it), writes `setValue` and a delay long
        /// enough to outlast the window, then polls "Tripping time" until it is nonzero or time
        /// runs out. It grades the trip against the window, fills the returned `TestItem`, then
        /// zeroes the test values, thermal image and tripping time before a 200 ms pause. Cleanup
        /// runs only on the success path. Any exception there is traced and rethrown.
        /// </summary>
        public async Task<TestItem> TestCommissioningAsync(string valueAlias, string delayAlias, double setValue, TestTargetEnum target, string deviceType, List<double> productVersion)
        {
            TestItem _testResponse = new TestItem();
            EnableLogImpact(false);

            // Two indexer lookups on the same key. A missing `target` throws
            // `KeyNotFoundException` before anything is written to the device.
            double minValue = _minMaxValues[target].Key;
            double maxValue = _minMaxValues[target].Value;


            _testResponse.MinValue = minValue;
            _testResponse.MaxValue = maxValue;

            // Despite its name, this flag is set when either bound is positive infinity. Each
            // infinite bound is replaced by the value that
            // `GetMinOrMaxValueInsteadOfPositiveInfinite` returns for the target.
            bool isMaxValueInfinity = false;
            // Handling of special cases: IrupN, Ii, IsdoN set to 0 and I2tOn 
            if (double.IsPositiveInfinity(maxValue))
            {
                isMaxValueInfinity = true;
                maxValue = GetMinOrMaxValueInsteadOfPositiveInfinite(target); // Cannot cut values higher than 2000ms, otherwise might have issue for test
            }
            if (double.IsPositiveInfinity(minValue))
            {
                isMaxValueInfinity = true;
                minValue = GetMinOrMaxValueInsteadOfPositiveInfinite(target); // Cannot cut values higher than 2000ms, otherwise might have issue for test
            }
            // The delay written to the device is the max plus `AdditionalTestTime` plus
            // `ConstantDoubleThousand`. It is also the upper limit later used to judge some late
            // trips.
            double delayHhigh = maxValue + AdditionalTestTime + ConstantDoubleThousand;

            List<KeyValuePair<string, object>> _breakerSettings = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>(valueAlias, setValue),
                new KeyValuePair<string, object>(delayAlias, delayHhigh)
            };
            // The test value and its delay are written together in one call.
            _deviceManager.SetData(_breakerSettings);

            bool _deviceStatus = false;


            // The polling time limit extends the written delay by `AdditionalTestTime` once more.
            double cycleDuration = delayHhigh + AdditionalTestTime;
            Stopwatch stopwatch = new Stopwatch();

            List<string> parameters = new List<string> { "Tripping time" };
            double _resultTime = 0;

            stopwatch.Start();

            // Tight polling loop with no sleep between reads. Read errors are ignored, and the
            // loop stops at the first nonzero "Tripping time" or once the stopwatch passes
            // `cycleDuration`.
            do
            {
                try
                {
                    var data = _deviceManager.GetData(parameters);
                    if (data.ContainsKey("Tripping time"))
                    {
                        _resultTime = Utils.ConvertToDouble(data["Tripping time"].ToString());
                    }

                    if (!Utils.IsDoubleEquals(_resultTime, 0))
                    {
                        _deviceStatus = true;
                    }
                }
                catch (Exception)
                { }
            }
            while (stopwatch.ElapsedMilliseconds < cycleDuration && !_deviceStatus); // take to account small delay imposed by usb communication
            stopwatch.Stop();

            try
            {
                // Reads once more after the loop, so a trip time that only appeared at the time
                // limit is still seen. If the key is absent, the last polled value is kept.
                var data = _deviceManager.GetData(parameters);
                if (data.ContainsKey("Tripping time"))
                {
                    _resultTime = Utils.ConvertToDouble(data["Tripping time"].ToString());
                }

                // Evaluate status
                if (Utils.IsDoubleEquals(_resultTime, 0)) // Failed to trip
                {
                    // No trip counts as a pass when a bound was infinite, when the set value is 0,
                    // or for the `Iidup` and `Isddo` targets. Any other target fails.
                    if (isMaxValueInfinity || Utils.IsDoubleEquals(setValue, 0) || target == TestTargetEnum.Iidup || target == TestTargetEnum.Isddo) // test is expected to fail but failed due to I2t On
                    {
                        _testResponse.Status = true;
                    }
                    else
                    {
                        _testResponse.Status = false;
                    }
                }
                else // Tripped
                {
                    // For ACB Basic devices on firmware 1.0 or 1.1 (major 1, minor below 2, at
                    // least three version parts), 1 ms is added to the measured time before
                    // grading.
                    if (productVersion.Count >= 3 && IsProductACBBasic(deviceType) && Utils.IsDoubleEquals(productVersion[0], 1) && productVersion[1] < (double)2) // In the case of ACBBASIC Firmware 1.0 or 1.1
                    {
                        _resultTime++;
                    }

                    // `&&` binds before `||`. This passes, and zeroes the time, when the window
                    // starts at 0 and the trip came after the max, or when a bound was infinite
                    // and the trip came after `delayHhigh`. For example, with a window of (0,
                    // 2000) and a trip at 2300, the status is true and the time becomes 0.
                    if (_resultTime > maxValue && Utils.IsDoubleEquals(minValue, 0) || (isMaxValueInfinity && _resultTime > delayHhigh)) // unexpected tripping when testing without ramp
                    {
                        _testResponse.Status = true;
                        _resultTime = 0;
                    }
                    else if (Utils.IsDoubleEquals(maxValue, 2000.0) && !Utils.IsDoubleEquals(minValue, 0)) // I2t was activated
                    {
                        // A trip after the max passes but rewrites the stored window to (0, max)
                        // in place. So later calls with this target, including
                        // `GetTestTrippingTimeMaxValue`, see the new window. For example, with
                        // (1500, 2000) and a trip at 2100, the stored pair becomes (0, 2000).
                        if (_resultTime > maxValue)
                        {
                            _testResponse.Status = true;
                            _resultTime = 0;
                            _minMaxValues.Remove(target);
                            _minMaxValues.Add(target, new KeyValuePair<double, double>(0, maxValue));
                            _testResponse.MinValue = 0;
                        }
                        else if (_resultTime <= maxValue && _resultTime >= minValue)
                        {
                            _testResponse.Status = true;
                        }
                        else
                        {
                            _testResponse.Status = false;
                        }
                    }
                    else if (_resultTime <= delayHhigh && double.IsInfinity(_testResponse.MinValue) || (_resultTime <= maxValue && _resultTime >= minValue && !Utils.IsDoubleEquals(minValue, 0) || (_resultTime <= delayHhigh && delayHhigh < minValue || Utils.IsDoubleEquals(setValue, 0)))) // tripped inside ranges or correctly above specific value (fail value)
                    {
                        _testResponse.Status = true;
                    }
                    else
                    {
                        _testResponse.Status = false;
                    }
                }

                // Converts milliseconds to seconds using `ConstantDoubleThousand` and rounds to
                // two decimals.
                _testResponse.TargetDelayInSeconds = Math.Round(_resultTime / ConstantDoubleThousand, 2);
                _testResponse.TargetName = target;
                _testResponse.TargetValue = setValue;

                // The infinity flag or a zero min switches the item to the ">" no-trip display.
                // The max shows as infinity with no unit, and the min and displayed delay are both
                // 0. This includes cases where a trip was recorded.
                if (isMaxValueInfinity || Utils.IsDoubleEquals(_testResponse.MinValue, 0))
                {
                    _testResponse.NoTrip = ">";
                    _testResponse.MaxValue = Double.PositiveInfinity;
                    _testResponse.MaxValueUnit = string.Empty;
                    _testResponse.MinValue = 0;
                    _testResponse.TargetDelayInSeconds = 0;

                }
                else
                {
                    _testResponse.MaxValueUnit = "ms";
                }

                // Cleanup writes 0.0 to the same two aliases. It then zeroes the thermal image,
                // resets the tripping time and reads it once more, so the next point does not pick
                // up this point's trip time.
                _breakerSettings.Clear();
                _breakerSettings.Add(new KeyValuePair<string, object>(valueAlias, 0.0));
                _breakerSettings.Add(new KeyValuePair<string, object>(delayAlias, 0.0));
                _deviceManager.SetData(_breakerSettings);
                SetThermalImage();
                ResetTrippingTime();
                _deviceManager.GetData(parameters); // to clear tripping time

                await Task.Delay(200);
                return _testResponse;
            }
            catch (Exception ex)
            {
                // Only the exception message is traced before the exception is rethrown.
                this._logger.Trace("Test point issue : " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the stored max for `target` in milliseconds, or 0 when the dictionary is null or
        /// has no entry. `?.` yields null in the first case, and `!= true` treats null and false
        /// alike.
        /// </summary>
        public double GetTestTrippingTimeMaxValue(TestTargetEnum target)
        {
            if (_minMaxValues?.TryGetValue(target, out var res) != true) return 0;

            double maxValue = res.Value;

            // An infinite max is replaced by the same substitute that `TestCommissioningAsync`
            // uses. A max that a pass rewrote to (0, max) is returned as it stands.
            if (double.IsPositiveInfinity(maxValue))
            {
                maxValue = GetMinOrMaxValueInsteadOfPositiveInfinite(target); // Cannot cut values higher than 2000ms, otherwise might have issue for test
            }

            return maxValue;

        }


        #endregion
    }
}
