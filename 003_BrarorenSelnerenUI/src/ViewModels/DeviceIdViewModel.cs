/*
 * Provides only the name, title and empty lifecycle hooks required by BaseViewModel; it holds no
 * state or commands.
 */
using System.Windows;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DeviceIdViewModel : BaseViewModel
    {
        #region AbstractViewModel Implementation

        public override string Name => "DeviceIdViewModel";
        public override string Title => "DeviceIdViewModel";

        #endregion

        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }
    }
}
