/*
 * Forwards both Start overloads, by file name or by start info, to Process.Start and returns its
 * Process, which can be null.
 */
using System.Diagnostics;
using Braroren.Selneren.Common.Interfaces.Wrappers.IO;

namespace Braroren.Selneren.Common.Wrappers.IO
{
    public class ProcessWrapper : IProcessWrapper
    {
        public Process Start(string fileName)
        {
            return Process.Start(fileName);
        }

        public Process Start(ProcessStartInfo processStartInfo)
        {
            return Process.Start(processStartInfo);
        }
    }
}
