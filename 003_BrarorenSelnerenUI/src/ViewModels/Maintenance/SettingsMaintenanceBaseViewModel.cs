using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Models.Maintenance;
using Braroren.Selneren.UI.BLL;
using Braroren.Selneren.UI.Configuration.Interface;
using Braroren.Selneren.UI.Events;
using Braroren.Selneren.UI.Events.Profibus;
using Braroren.Selneren.UI.Events.UI;
using Braroren.Selneren.UI.Profibus;
using Braroren.Selneren.UI.Resources;
using Braroren.Selneren.UI.Resources.Localization;
using Braroren.Selneren.UI.ViewModels.Dashboard;
using Braroren.Selneren.UI.ViewModels.Helpers;
using Braroren.Selneren.UI.ViewModels.UserCustomControl;
using NLog;
using System.Windows;
using static Braroren.Selneren.UI.ViewModels.UserCustomControl.TitleAndValueAndInfoAndIconViewModel;

namespace Braroren.Selneren.UI.ViewModels.Maintenance
{
    /// <summary>
    /// Contract for maintenance settings pages: completion callbacks for save-to-breaker and
    /// prealarm reset, and conversions of the selected items.
    /// </summary>
    public abstract class SettingsMaintenanceBaseViewModel : BaseViewModel
    {
        public abstract void CommandSaveToBreakerCompleted();
        public abstract bool IsResetPrealarmButtonEnabled { get; }
        public abstract void CommandResetPrealarmCompleted();
        /// <summary>
        /// Returned as long because a span in seconds passes the int limit of 2,147,483,647 at
        /// about 68 years.
        /// </summary>
        public abstract long ConvertYearsSelectedItemToSeconds();
        public abstract int ConvertOperationCyclesSelectedItemToInt();





    }

}
