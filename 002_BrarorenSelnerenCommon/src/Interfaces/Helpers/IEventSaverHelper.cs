/*
 * Declares event export settings (a timestamp format, a target directory and a file extension) and
 * a Save call that takes one boolean per record category.
 */
namespace Braroren.Selneren.Common.Interfaces.Helpers
{
	public interface IEventSaverHelper
	{
        string DateTimeFormat { get; set; }

        string DirectoryPath { get; set; }

        string FileExtension { get; set; }
        
        void Save(bool trips, bool alarms, bool errors, bool diagnostics,
            bool operations, bool settings, bool customAlarms, bool productTests);
    }
}
