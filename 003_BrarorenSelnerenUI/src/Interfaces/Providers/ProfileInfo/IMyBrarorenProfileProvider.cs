/*
 * Fetches a MyBrarorenProfile asynchronously for a user ID and access token.
 */
using System.Threading.Tasks;

namespace Braroren.Selneren.UI.Interfaces.Providers.ProfileInfo
{
    public interface IMyBrarorenProfileProvider
    {
        Task<MyBrarorenProfile> GetProfileAsync(string userId, string accessToken);
    }
}
