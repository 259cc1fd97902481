/*
 * Mirrors two Process.Start overloads, one taking a file name and one taking a ProcessStartInfo,
 * and each returns the started Process.
 */
using System.Diagnostics;

namespace Braroren.Selneren.Common.Interfaces.Wrappers.IO
{
    public interface IProcessWrapper
    {
        Process Start(string fileName);

        Process Start(ProcessStartInfo processStartInfo);
    }
}
