/*
 * Declares a one-method logging contract that takes a string and returns bool.
 */
namespace LibSolviZo.Interfaces
{
    public interface ILogger
    {
        bool Log(string data);
    }
}
