/*
 * Maps a key to display text through GetText.
 */
namespace Braroren.Selneren.UI.Interfaces.Providers
{
    public interface ITextProvider
    {
        string GetText(string key);
    }
}
