/*
 * Breaks into the debugger only when one is attached. Calls compiled without the DEBUG symbol are
 * removed entirely, and DebuggerHidden keeps the debugger from stepping into this method.
 */
using System.Diagnostics;

namespace Braroren.Selneren.Common.Helpers
{
    public static class DebuggerHelper
    {
        [Conditional("DEBUG")]
        [DebuggerHidden]
        public static void DebugBreak()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }
}
