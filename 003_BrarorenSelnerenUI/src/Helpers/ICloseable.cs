/*
 * Exposes a CloseRequest event; its subscribers decide how closing is handled.
 */
using System;

namespace Braroren.Selneren.UI.Helpers
{
    public interface ICloseable
    {
        event EventHandler CloseRequest;
    }
}
