/*
 * Declares what a maintenance settings page must supply: handlers for save-to-breaker and
 * prealarm-reset completion, whether the prealarm reset button is enabled, and conversions of the
 * selected years and operation cycles into numbers.
 */
using Braroren.Selneren.Common;
using NLog;
using System.Windows;

namespace Braroren.Selneren.UI.ViewModels.Maintenance
{
    public abstract class SettingsMaintenanceBaseViewModel : BaseViewModel
    {
        public abstract void CommandSaveToBreakerCompleted();
        public abstract bool IsResetPrealarmButtonEnabled { get; }
        public abstract void CommandResetPrealarmCompleted();
        public abstract long ConvertYearsSelectedItemToSeconds();
        public abstract int ConvertOperationCyclesSelectedItemToInt();





    }

}
