/*
 * Declares one operation that derives a hash string from a serial number string.
 */
namespace Braroren.Selneren.Common.Interfaces.Helpers
{
    public interface IMasterHashGeneratorHelper
    {
        string GenerateMasterHash(string serialNumber);
    }
}
