/*
 * Adds a log id to DataCalculation; setting LogId to null throws NullReferenceException.
 */
namespace Braroren.Selneren.Common.DTOs.Data
{
    public class EventDataCalculation : DataCalculation
    {
        private string _logId;
        public string LogId
        {
            get { return _logId; }
            set { _logId = value.ToString(); }
        }
    }
}
