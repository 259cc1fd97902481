/*
 * A bindable wrapper that pairs a ProductInformationItem with an IsDeviceLinked flag; the flag's
 * setter raises a change notification.
 */
namespace Braroren.Selneren.UI.DTOs
{
    public class DeviceEnclosureItem : Helpers.NotifyPropertyChanged
    {
        public ProductInformationItem Device { get; set; }
        private bool _IsDeviceLinked;
        public bool IsDeviceLinked
        {
            get { return _IsDeviceLinked; }
            set
            {
                _IsDeviceLinked = value;
                OnPropertyChanged(nameof(IsDeviceLinked));
            }
        }
    }
}
