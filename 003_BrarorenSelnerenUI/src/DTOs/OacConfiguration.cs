using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Helpers;
using System.Collections.Generic;

namespace Braroren.Selneren.UI.DTOs
{
    public class OacConfiguration : NotifyPropertyChanged
    {
        private List<string> _ContactBehaviourOptions;

        /// <summary>
        /// These auto-properties raise no change notification, so the view only sees what was set
        /// before it bound.
        /// </summary>
        public OacEnum OacType { get; set; }

        /// <summary>
        /// List of Contact behaviour for OAC card
        /// </summary>
        public List<string> ContactBehaviourOptions
        {
            get { return _ContactBehaviourOptions; }
            set
            {
                // Only replacing the list notifies the view. Adding to or removing from the
                // existing List raises no event, so assign a new list to refresh the options.
                _ContactBehaviourOptions = value;
                OnPropertyChanged("ContactBehaviourOptions");
            }
        }

        /// <summary>
        /// Signal source Open/Close
        /// </summary>
        public ConfigurationDeviceSetting SignalSource { get; set; }

        /// <summary>
        /// Signal behaviour Latched/Pulsed
        /// </summary>
        public ConfigurationDeviceSetting ContactBehaviour { get; set; }

        /// <summary>
        /// Duration of the pulse signal
        /// </summary>
        public ConfigurationDeviceSetting PulseDuration { get; set; }


    }
}
