/*
 * Abstract base for alarm view models, adding data reload and reset hooks.
 */
namespace Braroren.Selneren.UI.ViewModels
{
    public abstract class AlarmBaseViewModel : BaseViewModel
    {
        public abstract void ReloadData();

        public abstract void ResetValues();
    }
}
