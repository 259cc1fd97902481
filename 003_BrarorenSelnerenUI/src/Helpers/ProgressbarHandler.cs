/*
 * Plans a test run for a connected breaker and turns it into progress-bar and remaining-time
 * figures. StartTesting builds the ordered TestData list from the device's pole count, type
 * string, "OFF" settings and the global curve choices in ConstantsProperties, then gives each test
 * a duration and a share of the 1000-unit bar. The caller then drives the run by calling
 * TestStarted before each test and TestExecuted after it. Both read the shared counter of started
 * tests, which indexes the list and which only TestStarted advances.
 */
using System;
using System.Collections.Generic;
using Braroren.Selneren.Bll.Interfaces;
using System.Windows;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Constants;
using Enums = Braroren.Selneren.Common.DTOs.Enums;

namespace Braroren.Selneren.UI.Helpers
{
    /// <summary>
    /// Holds the state of one run at a time: a StartTesting call with a device replaces the list
    /// and rewinds the counter.
    /// </summary>
    public class ProgressbarHandler
    {

        #region Fields

        /// <summary>
        /// Device settings are compared to this exact, case-sensitive text; any other value, null
        /// included, counts as enabled and lets the tests be added.
        /// </summary>
        private const string ConstantStringOff = "OFF";
        /// <summary>
        /// Total units of the bar; StartTesting splits exactly this many across the tests of a
        /// built list so that their shares add up to it.
        /// </summary>
        private const int _progressbarMaximum = 1000;
        /// <summary>
        /// Ordered tests of the current run; it starts as an empty list, so the constructor's reset
        /// leaves a usable, zero-length list.
        /// </summary>
        private List<TestData> _testDataList = new List<TestData>();
        /// <summary>
        /// Number of TestStarted calls since the last reset, which is also the index of the next
        /// test to start; it can pass the list length, and readers then return 0.
        /// </summary>
        private int _nNumberOfTestsExecuted = 0;
        /// <summary>
        /// Share of the bar belonging to the test most recently started, not a running total of
        /// finished tests.
        /// </summary>
        private double _dValue = 0;

        /// <summary>
        /// Whole seconds left, computed from the durations at and after the counter; zero until a
        /// list is built.
        /// </summary>
        private TimeSpan _timeEstimationToTestingCompletion;

        #endregion

        #region Properties

        public int NumberOfTests
        {
            get
            {
                return _testDataList?.Count ?? 0;
            }
        }

        public int NumberOfTestsExecuted
        {
            get
            {
                return _nNumberOfTestsExecuted;
            }
        }

        public double Value
        {
            get
            {
                return _dValue;
            }
        }

        public TimeSpan TimeEstimationToTestingCompletion
        {
            get
            {
                return _timeEstimationToTestingCompletion;
            }
        }

        public int ProgressbarMaximum
        {
            get
            {
                return _progressbarMaximum;
            }
        }

        #endregion

        #region Constructors

        public ProgressbarHandler()
        {
            // Passing nulls only zeroes the counters and returns, so a new handler keeps the empty
            // list and zero progress until StartTesting is called with a device.
            StartTesting(null, null);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the stored share of the test at the given index. An empty list gives 0, and an
        /// index past the end throws inside the try and also gives 0, so callers can run past the
        /// last test without an exception.
        /// </summary>
        private double getProgressValue(int nNumberOfTestsExecuted)
        {
            try
            {
                if (_testDataList == null || _testDataList?.Count == 0)
                {
                    return 0;
                }
                else
                {
                    return Convert.ToDouble(_testDataList[nNumberOfTestsExecuted].ProgressValue);
                }
            }
            catch (Exception)
            {
                return 0;
            }  
        }

        /// <summary>
        /// Appends to the end of the list, so the order of the calls fixes the order of the run.
        /// </summary>
        private void AddTest(Enums.TestTargetEnum testTarget)
        {
            _testDataList?.Add(new TestData(testTarget));
        }

        /// <summary>
        /// Adds one phase's tests in a fixed order: Ir_LTD, then IsdLow and Isd_STD, then Ii_INST
        /// and IiLow. Commissioning mode passes every curve check. With bAddIsd false the Isd pair
        /// is left out, and isLtdTestPointSkipped drops only Ir_LTD. Example: with LTD and INST
        /// selected and Ii set to "OFF", only Ir_LTD is added.
        /// </summary>
        private void AddTestSequence_Ir_Isd_Ii(bool bAddIsd, ProductDto connectedDevice, bool isLtdTestPointSkipped)
        {
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.LtdSelected)
            {
                if (!isLtdTestPointSkipped)
                {
                    AddTest(Enums.TestTargetEnum.Ir_LTD);
                }
            }
            if (bAddIsd)
            {
                if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.StdSelected)
                {
                    if (connectedDevice.Isd != ConstantStringOff)
                    {
                        AddTest(Enums.TestTargetEnum.IsdLow);
                        AddTest(Enums.TestTargetEnum.Isd_STD);
                    }
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.InstSelected)
            {
                if (connectedDevice.Ii != ConstantStringOff)
                {
                    AddTest(Enums.TestTargetEnum.Ii_INST);
                    AddTest(Enums.TestTargetEnum.IiLow);
                }
            }
        }

        /// <summary>
        /// Adds IgHigh, then Ig, when commissioning or the ground-fault curve is chosen and the
        /// device's Ig is not "OFF".
        /// </summary>
        private void AddTestSequence_Ig(ProductDto connectedDevice)
        {
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.GfSelected)
            {
                if (connectedDevice.Ig != ConstantStringOff)
                {
                    AddTest(Enums.TestTargetEnum.IgHigh);
                    AddTest(Enums.TestTargetEnum.Ig);
                }
            }
        }

        /// <summary>
        /// Neutral counterpart of AddTestSequence_Ir_Isd_Ii, with the same order and checks, but
        /// nothing at all is added when the device's In_proc is "OFF".
        /// </summary>
        private void AddTestSequence_IrN_IsdN_IiN(bool bAddIsd, ProductDto connectedDevice, bool isLtdTestPointSkipped)
        {
            if (connectedDevice.In_proc != ConstantStringOff)
            {
                if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.LtdSelected)
                {
                    if (!isLtdTestPointSkipped)
                    {
                        AddTest(Enums.TestTargetEnum.Ir_N);
                    }
                }
                if (bAddIsd)
                {
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.StdSelected)
                    {
                        if (connectedDevice.Isd != ConstantStringOff)
                        {
                            AddTest(Enums.TestTargetEnum.IIsdLow);
                            AddTest(Enums.TestTargetEnum.Isd_N);
                        }
                    }
                }
                if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.InstSelected)
                {
                    if (connectedDevice.Ii != ConstantStringOff)
                    {
                        AddTest(Enums.TestTargetEnum.Ii_N);
                        AddTest(Enums.TestTargetEnum.IiLow_N);
                    }
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the test list for a new run and resets progress. When deviceHandler or
        /// connectedDevice is null, the previous list is kept and only the counters are cleared.
        /// </summary>
        public void StartTesting(IDeviceHandler deviceHandler, ProductDto connectedDevice, bool isLtdTestPointSkipped = false, bool isIntegrityTest = false)
        {
            // The counters are reset before the null check, so a call with nulls still rewinds the
            // run while keeping the old list.
            _dValue = 0;
            _nNumberOfTestsExecuted = 0;
            
            if (deviceHandler == null || connectedDevice == null)
            {
                return;
            }
            // The list is replaced rather than cleared, so a device type that matches no branch
            // leaves the run empty.
            _testDataList = new List<TestData>();

            // Three- and four-pole devices go through identical checks; any other pole value only
            // logs and leaves the list empty.
            if (connectedDevice.Poles == Enums.DevicePolesNoEnum.Three)
            {
                // Type strings are compared exactly. LI types pass bAddIsd false, so no Isd tests
                // are added; LSI and LSIG types pass true, and LSIG also adds the ground-fault
                // pair. Each selected phase L1, L2 and L3 appends its own copy of the same
                // sequence, so three selected phases give three identical runs of targets.
                if (connectedDevice.DeviceType == "ACB Sentinel LI")
                {
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L1IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(false, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L2IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(false, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L3IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(false, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.NIsSelected)
                    {
                        // The neutral sequence is appended after all line phases.
                        AddTestSequence_IrN_IsdN_IiN(false, connectedDevice, isLtdTestPointSkipped);
                    }
                }
                else if (connectedDevice.DeviceType == "ACB Sentinel LSI" || connectedDevice.DeviceType == "ACB Sentinel Energy LSI")
                {
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L1IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L2IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L3IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.NIsSelected)
                    {
                        AddTestSequence_IrN_IsdN_IiN(true, connectedDevice, isLtdTestPointSkipped);
                    }
                }
                else if (connectedDevice.DeviceType == "ACB Sentinel LSIG" || connectedDevice.DeviceType == "ACB Sentinel Energy LSIG")
                {
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L1IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L2IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L3IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.NIsSelected)
                    {
                        AddTestSequence_IrN_IsdN_IiN(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.GfSelected)
                    {
                        // Ground-fault tests come last, after the neutral ones.
                        AddTestSequence_Ig(connectedDevice);
                    }
                }
                else
                {
                    NLog.LogManager.GetCurrentClassLogger().Info("This case should never happen (TestData - StartTesting)");
                }
            }
            else if(connectedDevice.Poles == Enums.DevicePolesNoEnum.Four)
            {
                if (connectedDevice.DeviceType == "ACB Sentinel LI")
                {
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L1IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(false, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L2IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(false, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L3IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(false, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.NIsSelected)
                    {
                        AddTestSequence_IrN_IsdN_IiN(false, connectedDevice, isLtdTestPointSkipped);
                    }
                }
                else if (connectedDevice.DeviceType == "ACB Sentinel LSI" || connectedDevice.DeviceType == "ACB Sentinel Energy LSI")
                {
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L1IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L2IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L3IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.NIsSelected)
                    {
                        AddTestSequence_IrN_IsdN_IiN(true, connectedDevice, isLtdTestPointSkipped);
                    }
                }
                else if (connectedDevice.DeviceType == "ACB Sentinel LSIG" || connectedDevice.DeviceType == "ACB Sentinel Energy LSIG")
                {
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L1IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L2IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.L3IsSelected)
                    {
                        AddTestSequence_Ir_Isd_Ii(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.NIsSelected)
                    {
                        AddTestSequence_IrN_IsdN_IiN(true, connectedDevice, isLtdTestPointSkipped);
                    }
                    if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.GfSelected)
                    {
                        AddTestSequence_Ig(connectedDevice);
                    }
                }
                else
                {
                    NLog.LogManager.GetCurrentClassLogger().Info("This case should never happen (TestData - StartTesting)");
                }
            }
            else
            {
                NLog.LogManager.GetCurrentClassLogger().Info("This case should never happen (TestData - StartTesting)");
            }

            // Three fixed IiLow entries with durations 20000, 10000 and 10000 are appended after
            // whatever the device branches added.
            if (isIntegrityTest)
            {
                _testDataList?.Add(new TestData(Enums.TestTargetEnum.IiLow) { Duration = 20000 });
                _testDataList?.Add(new TestData(Enums.TestTargetEnum.IiLow) { Duration = 10000 });
                _testDataList?.Add(new TestData(Enums.TestTargetEnum.IiLow) { Duration = 10000 });
            }

            if (_testDataList == null)
            {
                return;
            }
            double dProgressValue;
            double dAllTestDurationMs = 0;
            TestData testData;
            int nSum = 0;
            // First pass: GetTestTrippingTimeMaxValue is called for every test. Normal runs set
            // Duration to that value plus AdditionalTestTime plus 600, while integrity runs keep
            // each test's existing Duration. The total is needed before any share can be computed.
            // Example: a tripping maximum of 1000 with an additional time of 0 gives 1600.
            for (int i = 0; i < (_testDataList?.Count ?? 0); i++)
            {
                testData = _testDataList[i];
                // Set duration value
                dProgressValue = deviceHandler.GetTestTrippingTimeMaxValue(testData.TestTarget);
                testData.Duration = (isIntegrityTest == false) ? dProgressValue + deviceHandler.AdditionalTestTime + 600 : testData.Duration;
                dAllTestDurationMs += testData.Duration;
            }
            // Second pass: the bar is split in proportion to duration. Every test but the last
            // gets the floor of its share, and the last gets the remainder, so the rounding loss
            // lands on it and the total is exactly 1000. Example: durations 1600, 2600 and 1800
            // (total 6000) give 266, 433 and 1000 - 699 = 301. A single test gets all 1000; an
            // empty list skips both loops.
            for (int i = 0; i < (_testDataList?.Count ?? 0); i++)
            {
                testData = _testDataList[i];
                //// Set progress test value
                if (i < (_testDataList?.Count ?? 0) - 1)
                {
                    dProgressValue = (testData.Duration * Convert.ToDouble(_progressbarMaximum)) / dAllTestDurationMs;
                    testData.ProgressValue = Convert.ToInt32(Math.Floor(dProgressValue));
                    nSum += testData.ProgressValue;
                }
                else
                {
                    testData.ProgressValue = _progressbarMaximum - nSum;
                }
            }
            
            // The first estimate covers the whole run, because the counter is still 0.
            UpdateTimeEstimationToTestingCompletion();
        }

        /// <summary>
        /// Sums Duration / 1000 over the tests from the counter to the end and rounds up to whole
        /// seconds. Example: remaining durations 1600 and 2600 give 1.6 + 2.6 = 4.2, stored as 5 s.
        /// Past the end of the list the sum is 0.
        /// </summary>
        private void UpdateTimeEstimationToTestingCompletion()
        {
            double dTimeToTestingCompletion = 0;
            if (_testDataList == null)
            {
                return;
            }
            TestData testData;
            for (int i = _nNumberOfTestsExecuted; i < (_testDataList?.Count ?? 0); i++)
            {
                testData = _testDataList[i];
                dTimeToTestingCompletion += (testData.Duration / 1000);
            }
            _timeEstimationToTestingCompletion = new TimeSpan(0, 0, Convert.ToInt32(Math.Ceiling(dTimeToTestingCompletion)));
        }

        /// <summary>
        /// Call before each test. The order matters: the duration, the estimate and Value are all
        /// read at the current counter, so they describe the test about to run, and the estimate
        /// still includes it. Only then is the counter advanced. Calls beyond the last test give 0
        /// for the time and for Value but still advance the counter.
        /// </summary>
        public void TestStarted(out double dTestTime)
        {
            dTestTime = getCurrentTestTime();
            UpdateTimeEstimationToTestingCompletion();
            _dValue = getProgressValue(_nNumberOfTestsExecuted);
            _nNumberOfTestsExecuted++;
        }

        /// <summary>
        /// Call after a test ends. Because TestStarted has already advanced the counter, the new
        /// estimate leaves out the finished test.
        /// </summary>
        public void TestExecuted()
        {
            UpdateTimeEstimationToTestingCompletion();
        }

        /// <summary>
        /// Returns the Duration of the test at the counter, which is the next one TestStarted will
        /// begin, or 0 once the counter reaches the end of the list.
        /// </summary>
        public double getCurrentTestTime()
        {
            if (_testDataList != null && _nNumberOfTestsExecuted >= 0)
            {
                if (_testDataList?.Count > _nNumberOfTestsExecuted)
                {
                    return _testDataList[_nNumberOfTestsExecuted].Duration;
                }
            }
            return 0;
        }

        #endregion
    }
}
