namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Represents the view model for the reset view.
    /// </summary>
    public class ResetViewModel : BaseViewModel
    {
        public override string Name => "ResetViewModel";

        public override string Title => "ResetViewModel";

        public override void Awake()
        {
            return;
        }

        public override void Initialize()
        {
            return;
        }

        public override void OnExit()
        {
            return;
        }
    }
}
