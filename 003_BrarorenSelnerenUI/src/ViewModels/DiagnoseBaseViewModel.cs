/*
 * Adds reload, reset and busy-check members that every concrete diagnose view model must
 * implement.
 */
namespace Braroren.Selneren.UI.ViewModels
{
    public abstract class DiagnoseBaseViewModel : BaseViewModel
    {
        public abstract void ReloadData();
        public abstract void ResetValues();
        public abstract bool IsBusyLoadingData();
    }
}
