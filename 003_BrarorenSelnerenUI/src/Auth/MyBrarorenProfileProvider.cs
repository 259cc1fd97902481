/*
 * Fetches a user's profile from a fixed REST endpoint with a bearer access token and deserializes
 * the JSON reply into MyBrarorenProfile. Empty arguments throw, while any request, status or
 * parsing failure yields null instead.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Braroren.Selneren.UI.Interfaces.Providers.ProfileInfo;
using Newtonsoft.Json;

namespace Braroren.Selneren.UI.Auth
{
    public class MyBrarorenProfileProvider : IMyBrarorenProfileProvider
    {
        private const string ProfileEndpoint = "https://api.miaaguard.com/profileconnect/APP_ID_PLACEHOLDER/profile/";

        /// <summary>
        /// The user id is appended directly to ProfileEndpoint, so id abc requests the endpoint
        /// followed by abc. The argument checks sit outside the try: ArgumentNullException reaches
        /// the caller, while any later exception becomes a null return.
        /// </summary>
        public async Task<MyBrarorenProfile> GetProfileAsync(string userId, string accessToken)
        {
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException(nameof(userId));
            }

            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentNullException(nameof(accessToken));
            }

            try
            {
                var httpClientHandler = new HttpClientHandler();
                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, ProfileEndpoint + userId))
                    {
                        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                        var responseMessage = await httpClient.SendAsync(requestMessage).ConfigureAwait(false);
                        if (responseMessage.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<MyBrarorenProfile>(
                                await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing...
            }
            return null;
        }
    }
}
