/*
 * Groups EventData entries under a tab name.
 */
using System.Collections.Generic;

namespace Braroren.Selneren.Common.DTOs.Data
{
    public class EventCategory
    {
        private string _tab;
        private List<EventData> _eventDescriptions;

        /// <summary>
        /// EventList starts as an empty list so callers can add without a null check. The setter
        /// can still replace it, including with null.
        /// </summary>
        public EventCategory()
        {
            EventList = new List<EventData>();
        }

        public string TabName 
        {
            get { return _tab; }
            set { _tab = value; }
        }

        public List<EventData> EventList
        {
            get { return _eventDescriptions; }
            set { _eventDescriptions = value; }
        }
    }
}
