namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// General ViewModel class to manage the data regarding a protection.
    /// </summary>
    public abstract class ProtectionBaseViewModel : BaseViewModel
    {
        #region Interface implementation
        /// <summary>
        /// Method to reload the data of a protection.
        /// </summary>
        public abstract void ReloadData();

        /// <summary>
        /// Method to reset the values of after canceling changes from the view.
        /// </summary>
        public abstract void ResetValues();
        #endregion
    }
}
