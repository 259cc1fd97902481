/*
 * Base class for the editable setting rows. It stores the change callback and rejects a null one
 * with ArgumentNullException. It asks the color provider for the edited and unedited brushes once,
 * at construction, so each subclass can pick a row background without querying the provider again.
 */
using System;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Interfaces.Providers;

namespace Braroren.Selneren.UI.ViewModels
{
    public class BasePropertyViewModel<T> : NotifyPropertyChanged
    {
        #region Private fields

        protected readonly System.Windows.Media.Brush IsValueEditedBrush;
        protected readonly System.Windows.Media.Brush IsValueNotEditedBrush;
        protected readonly Action<T, object,object,bool> OnPropertyChange;
        #endregion

        #region Constructor
        protected BasePropertyViewModel(IColorProvider colorProvider, Action<T, object,object, bool> onPropertyChange)
        {
            OnPropertyChange = onPropertyChange ?? throw new ArgumentNullException(nameof(onPropertyChange));
            IsValueEditedBrush = colorProvider.GetBrushForValueEdited();
            IsValueNotEditedBrush = colorProvider.GetBrushForValueNotEdited();
        }
        #endregion
    }
}
