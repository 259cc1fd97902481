/*
 * Page view model with no state and empty lifecycle hooks, shown as a pop-up while
 * CommissioningCompletedViewModel generates its PDF report.
 */
namespace Braroren.Selneren.UI.ViewModels
{
    public class ChargeAnimationViewModel : BaseViewModel
    {
        public override string Name => nameof(ChargeAnimationViewModel);

        public override string Title => nameof(ChargeAnimationViewModel);

        public ChargeAnimationViewModel()
        {
        }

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
