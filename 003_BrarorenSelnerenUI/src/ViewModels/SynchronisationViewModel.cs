/*
 * Holds two tab flags, IsAlarmTab and IsConfigurationTab, for binding; each raises a property
 * change on every assignment. Initialize clears both flags, and the other lifecycle hooks do
 * nothing.
 */
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SynchronisationViewModel : BaseViewModel
    {
        private bool _isAlarmTab;
        private bool _isConfigurationTab;

        public bool IsAlarmTab
        {
            get => _isAlarmTab;
            set
            {
                _isAlarmTab = value;
                OnPropertyChanged(nameof(IsAlarmTab));
            }
        }

        public bool IsConfigurationTab
        {
            get => _isConfigurationTab;
            set
            {
                _isConfigurationTab = value;
                OnPropertyChanged(nameof(IsConfigurationTab));
            }
        }

        public override string Name => nameof(SynchronisationViewModel);
        public override string Title => nameof(SynchronisationViewModel);

        public override void Awake()
        {
        }

        /// <summary>
        /// Both flags go back to false on every initialization, so neither tab is flagged until
        /// something sets one afterwards.
        /// </summary>
        public override void Initialize()
        {
            IsConfigurationTab = false;
            IsAlarmTab = false;
        }

        public override void OnExit()
        {
        }
    }
}
