/*
 * Wraps a DeviceEnclosureItem for report selection and adds a bindable IsIncludedInReport flag.
 */
using Braroren.Selneren.Common.DTOs.Enums;

namespace Braroren.Selneren.UI.DTOs
{
    public class DeviceReportItem : Helpers.NotifyPropertyChanged
    {
        public DeviceEnclosureItem DeviceEnclosureItem { get; set; }
        private bool _isIncludedInReport;
        public bool IsIncludedInReport
        {
            get { return _isIncludedInReport; }
            set
            {
                _isIncludedInReport = value;
                OnPropertyChanged(nameof(IsIncludedInReport));
            }
        }

        /// <summary>
        /// True once the device's commissioning status is anything other than Pending;
        /// DeviceEnclosureItem and its Device must be set.
        /// </summary>
        public bool HasCommissioningStarted { get => DeviceEnclosureItem.Device.CommissionedStatus.Status != CommissioningStatusEnum.Pending; }
    }
}
