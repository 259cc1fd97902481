/*
 * Forwards ReadAllText to File.ReadAllText unchanged, so callers get the framework's own result
 * and exceptions.
 */
using System.IO;
using Braroren.Selneren.Common.Interfaces.Wrappers.IO;

namespace Braroren.Selneren.Common.Wrappers.IO
{
    public class FileWrapper : IFileWrapper
    {
        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
