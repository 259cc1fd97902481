/*
 * Describes one test step: target, value, delay, phase, limits and a nullable Status, which stays
 * null until set.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;

namespace Braroren.Selneren.Common.DTOs.Testing
{
    public class TestItem 
    {
        public bool? Status { get; set; }

        public TestTargetEnum TargetName { get; set; }

        public double TargetValue { get; set; }

        private double _targetDelayInSeconds;

        public double TargetDelayInSeconds 
        {
            get
            {
                return _targetDelayInSeconds;
            }
            set
            {
                // Every assigned delay passes through
                // Utils.RoundDoubleValueWithSixDigitsTolerance, so the getter returns that result
                // rather than the raw value.
                _targetDelayInSeconds = Utils.RoundDoubleValueWithSixDigitsTolerance(value);
            }
        }

        public PhaseEnum Phase { get; set; }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public string MaxValueUnit { get; set; }

        public string NoTrip { get; set; }

        public TestItem()
        {
            // NoTrip starts as an empty string rather than null.
            NoTrip = String.Empty;
        }
    }
}
