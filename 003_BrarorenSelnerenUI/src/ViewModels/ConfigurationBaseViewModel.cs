/*
 * Abstract base that requires configuration view models to implement data reload and value reset.
 */
namespace Braroren.Selneren.UI.ViewModels
{
    public abstract class ConfigurationBaseViewModel : BaseViewModel
    {
        public abstract void ReloadData();
        public abstract void ResetValues();
    }
}
