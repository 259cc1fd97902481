/*
 * Checks fixed input and output pairs for BusinessService's phase trip-time bounds, the four-digit
 * code derived from a serial number, the StructConverter pack and unpack round trip, and MCCB
 * serial-number validation. Each test builds its own helper, except the shared BusinessService
 * field.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Helpers;
using LibSolviZo.Helpers;
using Xunit;

namespace Braroren.Selneren.Tests
{
    /// <summary>
    /// BusinessService's trip-time limits, Common's service-code and serial-number helpers and the
    /// protocol library's StructConverter.
    /// </summary>
    public class LimitsAndHelpersTests
    {
        private readonly BusinessService _business = new();

        [Fact]
        public void PhaseLimits_AtSixTimesIrFollowTheLongTimeBandAndBelowPickupNeverTrip()
        {
            // Long time only (no short-time or instantaneous pickup): at 6 x Ir the band is
            // 0.8 Tr - 20 ms to Tr + 30 ms.
            Assert.Equal(7980, _business.CalculatePhaseMinimumValue(600, 100, 0, 0, 10000, false, 0, 100), 3);
            // With Tr as 10000 ms, the bounds trace to 0.8 x 10000 - 20 = 7980 and 10000 + 30 =
            // 10030.
            Assert.Equal(10030, _business.CalculatePhaseMaximumValue(600, 100, 0, 0, 10000, false, 0, 100), 3);
            // Ir above In is capped at In.
            Assert.Equal(7980, _business.CalculatePhaseMinimumValue(600, 120, 0, 0, 10000, false, 0, 100), 3);

            // Currents of 1.0 and 1.1 times Ir give positive infinity for the bounds rather than a
            // finite time.
            Assert.Equal(double.PositiveInfinity, _business.CalculatePhaseMinimumValue(100, 100, 0, 0, 10000, false, 0, 100));
            Assert.Equal(double.PositiveInfinity, _business.CalculatePhaseMaximumValue(110, 100, 0, 0, 10000, false, 0, 100));
        }

        [Fact]
        public void MasterHash_IsAFourDigitCodeOfTheSerialAndEmptyWithoutOne()
        {
            var helper = new MasterHashGeneratorHelper();

            // The expected code is fixed, so any change in how it is derived from the serial fails
            // here.
            Assert.Equal("5103", helper.GenerateMasterHash("MC12345678"));
            Assert.NotEqual(helper.GenerateMasterHash("MC12345678"), helper.GenerateMasterHash("MC12345679"));
            // A whitespace-only serial yields an empty string.
            Assert.Equal(string.Empty, helper.GenerateMasterHash(" "));
        }

        [Theory]
        [InlineData("H")]
        [InlineData("<H")]
        [InlineData(">H")]
        public void StructConverter_UnpackReadsBackWhatPackWroteWithTheSameFormat(string format)
        {
            byte[] packed = StructConverter.PackSingle(format, (ushort)0x1234);

            // Only the round trip is compared, not the packed bytes, so the same assertion serves
            // each byte-order prefix.
            Assert.Equal((ushort)0x1234, StructConverter.Unpack(format, packed)[0]);
        }

        [Theory]
        [InlineData("MC12345678", true, SerialNumberValidationReasonEmum.None)]
        [InlineData("", false, SerialNumberValidationReasonEmum.InvalidMinLength)]
        [InlineData("MC-1234", false, SerialNumberValidationReasonEmum.InvalidRegex)]
        public void SerialNumberValidator_AcceptsLettersAndDigitsOnly(string serial, bool valid, SerialNumberValidationReasonEmum reason)
        {
            var result = new SerialNumberValidatorHelper().ValidateSerialNumberForMCCB(serial);

            // Comparing as one tuple reports both the flag and the reason when either differs.
            Assert.Equal((valid, reason), (result.Result, result.Reason));
        }
    }
}
