/*
 * Carries one custom alarm definition as a set of string properties. Each property reads and
 * writes its own private field with no parsing, trimming or validation. Numeric limits, delays and
 * defaults therefore stay as text, and any conversion falls to callers. Every value starts null
 * until it is set.
 */
namespace Braroren.Selneren.Common.DTOs.Alarms
{
    public class CustomAlarmConfigFileItem
    {
        private string _comId;
        public string ComId
        {
            get => _comId;
            set => _comId = value;
        }

        /// <summary>
        /// These five backing fields are declared apart from their properties, which sit at the end
        /// of the class. Each still maps one-to-one to the property of the same name.
        /// </summary>
        private string _formaThreshold;
        private string _resolutionThreshold;
        private string _minValueThreshold;
        private string _maxValueThreshold;
        private string _formaTimeDelay;

        private string _option1;
        public string Option1
        {
            get => _option1;
            set => _option1 = value;
        }

        private string _label;
        public string Label
        {
            get => _label;
            set => _label = value;
        }

        private string _comment;
        public string Comment
        {
            get => _comment;
            set => _comment = value;
        }

        private string _option2;
        public string Option2
        {
            get => _option2;
            set => _option2 = value;
        }

        /// <summary>
        /// The minimum and maximum arrive as independent strings. Nothing here checks that the
        /// minimum is below the maximum or that either is numeric, so "10" and "abc" are stored
        /// alike.
        /// </summary>
        private string _minValueTimeDelay;
        public string MinValueTimeDelay
        {
            get=> _minValueTimeDelay;
            set=> _minValueTimeDelay = value;
        }

        private string _maxValueTimeDelay;
        public string MaxValueTimeDelay
        {
            get => _maxValueTimeDelay;
            set => _maxValueTimeDelay = value;
        }

        private string _pickUpAndDropOutThresholdDefault;
        public string PickUpAndDropOutThresholdDefault
        {
            get => _pickUpAndDropOutThresholdDefault;
            set => _pickUpAndDropOutThresholdDefault = value;
        }

        /// <summary>
        /// The property names spell "Delayd" as shown. Renaming them changes the public member
        /// names every caller uses.
        /// </summary>
        private string _pickUpDelaydDefault;
        public string PickUpDelaydDefault
        {
            get => _pickUpDelaydDefault;
            set => _pickUpDelaydDefault = value;
        }

        private string _dropOutDelaydDefault;
        public string DropOutDelaydDefault
        {
            get => _dropOutDelaydDefault;
            set => _dropOutDelaydDefault = value;
        }

        private string _typeOfMeasure;
        public string TypeOfMeasure
        {
            get => _typeOfMeasure;
            set => _typeOfMeasure = value;
        }

        private string _resolutionTimeDelay;
        public string ResolutionTimeDelay
        {
            get => _resolutionTimeDelay;
            set => _resolutionTimeDelay = value;
        }

        public string FormaThreshold
        {
            get => _formaThreshold;
            set => _formaThreshold = value;
        }

        public string ResolutionThreshold
        {
            get => _resolutionThreshold;
            set => _resolutionThreshold = value;
        }

        /// <summary>
        /// Because both bounds are strings, comparing them directly is an ordinal text comparison
        /// in which "9" sorts after "10". Convert them to numbers before comparing.
        /// </summary>
        public string MinValueThreshold
        {
            get => _minValueThreshold;
            set => _minValueThreshold = value;
        }

        public string MaxValueThreshold
        {
            get => _maxValueThreshold;
            set => _maxValueThreshold = value;
        }

        public string FormaTimeDelay
        {
            get => _formaTimeDelay;
            set => _formaTimeDelay = value;
        }
    }
}
