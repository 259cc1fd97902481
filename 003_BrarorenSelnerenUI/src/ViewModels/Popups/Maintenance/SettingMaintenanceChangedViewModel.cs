/*
 * Page shown in the popup while maintenance settings are saved; it holds no state and its
 * lifecycle methods do nothing. Its parameterless constructor is what the warning's Activator call
 * needs.
 */
namespace Braroren.Selneren.UI.ViewModels.Popups.Maintenance
{
    public class SettingMaintenanceChangedViewModel:BaseViewModel
    {
        public SettingMaintenanceChangedViewModel()
        {
        }

        public override string Name => nameof(SettingMaintenanceChangedViewModel);
        public override string Title => nameof(SettingMaintenanceChangedViewModel);
        #region PublicMethods

        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }

        #endregion
    }
}
