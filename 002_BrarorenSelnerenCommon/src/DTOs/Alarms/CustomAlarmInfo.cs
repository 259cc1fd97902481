/*
 * Holds one custom alarm's enable state, identifier, priority, index and pickup/dropout thresholds
 * and delays as plain strings. Each property reads and writes its own private field with no
 * conversion or checks.
 */
namespace Braroren.Selneren.Common.DTOs.Alarms
{
    public class CustomAlarmInfo
    {
        private string _pickupThreshold;
        private string _pickupDelayThreshold;
        private string _dropoutThreshold;
        private string _dropoutDelayThreshold;
        private string _customAlarmEnable;
        private string _customAlarmIdentifier;
        private string _priority;
        private string _index;

        /// <summary>
        /// The enable state is a string, not a bool, so "true", "1" and an empty string are all
        /// accepted unchanged. Interpreting it is left to callers.
        /// </summary>
        public string CustomAlarmEnable
        {
            get => _customAlarmEnable;
            set => _customAlarmEnable = value;
        }

        /// <summary>
        /// Index is text as well, so ordering by it compares characters: "10" sorts before "2".
        /// </summary>
        public string Index
        {
            get => _index;
            set => _index = value;
        }

        public string CustomAlarmIdentifier
        {
            get => _customAlarmIdentifier;
            set => _customAlarmIdentifier = value;
        }

        public string PickupThreshold
        {
            get => _pickupThreshold;
            set => _pickupThreshold = value;
        }

        public string PickupDelayThreshold
        {
            get => _pickupDelayThreshold;
            set => _pickupDelayThreshold = value;
        }

        public string DropoutThreshold
        {
            get => _dropoutThreshold;
            set => _dropoutThreshold = value;
        }

        public string DropoutDelayThreshold
        {
            get => _dropoutDelayThreshold;
            set => _dropoutDelayThreshold = value;
        }

        public string Priority
        {
            get => _priority;
            set => _priority = value;
        }
    }
}
