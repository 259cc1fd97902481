/*
 * Abstract base that makes home-page view models implement data reloading and value resetting.
 */
namespace Braroren.Selneren.UI.ViewModels
{
    public abstract class HomePageBaseViewModel : BaseViewModel
    {
        public abstract void ReloadData();
        public abstract void ResetValues();
    }
}
