/*
 * Exposes the list of settings that a view model has changed, typed by settings kind.
 */
using System.Collections.Generic;

namespace Braroren.Selneren.UI.Interfaces.ViewModels
{
    public interface IViewModelWithChangedSettings<TSettingsType>
    {
        IList<TSettingsType> SettingsChanged { get; }
    }
}
