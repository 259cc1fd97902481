/*
 * Base class for bindable objects; OnPropertyChanged raises PropertyChanged only when there are
 * subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Braroren.Selneren.UI.Helpers
{
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when a setter calls this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                System.ComponentModel.PropertyChangedEventArgs changed = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, changed);
            }
        }
    }
}
