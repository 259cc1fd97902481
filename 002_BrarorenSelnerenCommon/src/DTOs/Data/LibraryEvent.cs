/*
 * Plain holder for one event record: nine string properties, each backed by its own field, with no
 * validation, so any of them can be null.
 */
namespace Braroren.Selneren.Common.DTOs.Data
{
    public class LibraryEvent
    {
        private string _name;
        /// <summary>
        /// The three timestamps are kept as text. Nothing here parses them or checks their format,
        /// so their form depends on whoever fills the object.
        /// </summary>
        private string _timestampMachine;
        private string _timestampUser;
        private string _logData;
        private string _details;
        private string _logStatus;
        private string _sectionName;
        private string _timestampFine;
        private string _tag;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string TimestampMachine
        {
            get { return _timestampMachine; }
            set { _timestampMachine = value; }
        }

        public string TimestampUser
        {
            get { return _timestampUser; }
            set { _timestampUser = value; }
        }

        public string LogData
        {
            get { return _logData; }
            set { _logData = value; }
        }

        public string Details
        {
            get { return _details; }
            set { _details = value; }
        }

        /// <summary>
        /// LogStatus is free text, not an enum, so any value is accepted.
        /// </summary>
        public string LogStatus
        {
            get { return _logStatus; }
            set { _logStatus = value; }
        }

        public string SectionName
        {
            get { return _sectionName; }
            set { _sectionName = value; }
        }

        /// <summary>
        /// Stored independently of the other two timestamps; setting one does not update the
        /// others.
        /// </summary>
        public string TimestampFine
        {
            get { return _timestampFine; }
            set { _timestampFine = value; }
        }

        public string Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
    }
}
