/*
 * Stateless page shown in the popup while configuration settings are saved, with empty lifecycle
 * methods. The warning builds it through Activator, which relies on the public parameterless
 * constructor.
 */
using System.ComponentModel;

namespace Braroren.Selneren.UI.ViewModels.Popups.Settings.Configuration
{
    public class SettingConfigurationChangedViewModel:BaseViewModel, INotifyPropertyChanged
    {
        public SettingConfigurationChangedViewModel()
        {
        }

        public override string Name => nameof(SettingConfigurationChangedViewModel);
        public override string Title => nameof(SettingConfigurationChangedViewModel);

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
