/*
 * Replaces a SecureString's contents one character at a time with the given string. A null target
 * or null value leaves everything unchanged.
 */
namespace Braroren.Selneren.Bll
{
    using System.Security;

    public static class SecureStringExtensions
    {
        public static void Set(this SecureString str, string sValue)
        {
            if (str == null || sValue == null)
            {
                return;
            }
            str.Clear();
            foreach (var cc in sValue)
            {
                str.AppendChar(cc);
            }
        }
    }
}
