/*
 * A pop-up model that only shows a title text chosen by the caller after creation:
 * SetTitleForMaintenance uses the "MaintenancePerformingSynchronisationTitle" resource and
 * SetTitleForResetPassword uses the "DeleteAnimationForResetPassword" resource. The title setter
 * raises change notification, so calling either after the pop-up is displayed still updates the
 * shown text.
 */
using System.Windows;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsMaintenancePerformingSynchronisationViewModel : BaseViewModel
    {
        private string _titleText;

        public SettingsMaintenancePerformingSynchronisationViewModel()
        {
        }

        public string TitleText
        {
            get => _titleText;
            set
            {
                _titleText = value;
                OnPropertyChanged("TitleText");
            }
        }

        public override string Name { get => "SettingsMaintenancePerformingSynchronisationViewModel"; }
        public override string Title { get => "SettingsMaintenancePerformingSynchronisationViewModel"; }

        public override void Awake()
        {
            
        }

        public override void Initialize()
        {
            
        }

        public override void OnExit()
        {
            
        }

        /// <summary>
        /// Until one of the two setters is called, TitleText stays null.
        /// </summary>
        public void SetTitleForResetPassword()
        {
            TitleText = Application.Current.FindResource("DeleteAnimationForResetPassword").ToString();
        }

        public void SetTitleForMaintenance()
        {
            TitleText = Application.Current.FindResource("MaintenancePerformingSynchronisationTitle").ToString();
        }
    }
}
