/*
 * Plain holder for a named log section's integer size and section id. All three properties are
 * simple get/set wrappers around their fields, with no checks.
 */
namespace Braroren.Selneren.Common.DTOs.Data
{
    public class EventSectionSize
    {
        private string _name;
        private int _size;
        private int _logSectionId;

        public string Name 
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public int LogSectionId
        {
            get { return _logSectionId; }
            set { _logSectionId = value; }
        }
    }
}
