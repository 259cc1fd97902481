using System;

namespace Braroren.Selneren.UI.DTOs
{
    /// <summary>
    /// The event list's filter fields. The diagnose view models key their filters and validation
    /// errors by these property names.
    /// </summary>
    public class EventRowData
    {
        public EventType EventType { get; set; }
    }

    public class DateFilterRowData
    {
        public string DateFilter { get; set; }

        public DateTime? DateFromFilter { get; set; }

        public DateTime? DateToFilter { get; set; }
    }

    public class KeywordFilterRowData
    {
        public string Keyword { get; set; }
    }
}
