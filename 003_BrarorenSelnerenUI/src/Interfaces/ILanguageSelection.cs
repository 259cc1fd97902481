using System;

namespace Braroren.Selneren.UI.Interfaces
{
    /// <summary>
    /// Exposes the language button click to listeners.
    /// </summary>
    public interface ILanguageSelection
    {
        /// <summary>
        /// Event raised by the click of the language button.
        /// </summary>
        event EventHandler ChangeLanguage;
    }
}
