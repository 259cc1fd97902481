/*
 * Page view model contract; InitializeAsync returns void, so callers cannot await it.
 */
namespace Braroren.Selneren.UI.Helpers
{
    public interface IPageViewModel
    {
        string Name { get; }
        string Title { get; }
        void Initialize();

        void Awake();
        void InitializeAsync();
        void OnExit();
        bool ShowExitConfirmation(System.Action changeViewAfterConfirmation);
    }
}
