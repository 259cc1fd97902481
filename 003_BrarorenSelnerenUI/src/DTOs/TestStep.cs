/*
 * Holds a test step's name, status and error text. Each setter stores the value and then calls
 * OnPropertyChanged with the property's name, with no equality check, so every assignment raises a
 * notification even when the value is unchanged.
 */
using Braroren.Selneren.UI.Helpers;

namespace Braroren.Selneren.UI.DTOs
{
    /// <summary>
    /// One step of the commissioning test run, shown in the step list while the test runs.
    /// </summary>
    public class TestStep : NotifyPropertyChanged
    {
        private TestStepNameEnum _name;
        private TestStepStatusEnum _status;
        /// <summary>
        /// Stays null until ErrorMessage is assigned; no setter validates or trims its value.
        /// </summary>
        private string _errorMessage;

        public TestStepNameEnum Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public TestStepStatusEnum Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }
    }
}
