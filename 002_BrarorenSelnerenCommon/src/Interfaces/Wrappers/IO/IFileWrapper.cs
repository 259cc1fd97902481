namespace Braroren.Selneren.Common.Interfaces.Wrappers.IO
{
    /// <summary>
    /// Wraps File.ReadAllText so that callers can supply another implementation.
    /// </summary>
    public interface IFileWrapper
    {
        string ReadAllText(string path);
    }
}
