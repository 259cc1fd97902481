/*
 * Signs a user in through an OpenID Connect provider shown in an embedded WebView2, or reuses user
 * data stored by an earlier sign-in. Login first asks the data service for stored user data. Only
 * when none is read does it call InitializeClient, which loads the provider's signing keys and
 * builds an OidcClient wired to a WpfEmbeddedBrowser. Login then runs the browser login, fetches
 * the userinfo claims and the profile, merges them and writes the result. A failure in any sign-in
 * step ends in an eInvalid result rather than an exception. Close releases a pending browser
 * login, and Dispose frees the browser's wait handle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.Interfaces.Providers.ProfileInfo;
using IdentityModel.Client;
using IdentityModel.Jwk;
using IdentityModel.OidcClient;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NLog;

namespace Braroren.Selneren.UI.Auth
{
    public class BrarorenJanRainAuthService : IDisposable
    {
        /// <summary>
        /// Login reads stored user data through this before the sign-in, and writes the merged data
        /// through it after a successful one.
        /// </summary>
        private readonly IDataService _dataService;
        private readonly IMyBrarorenProfileProvider _profileProvider;
        
        /// <summary>
        /// Used as the discovery address, the issuer name, the authority and the base of every
        /// endpoint in ProviderInformation.
        /// </summary>
        private const string ConstantWebApiBaseUri = "https://login.vendor.example";
        private const string ConstantLoginCallback = "com.example.setuptool:/oidc/login";
        private const string ConstantLogoutCallback = "com.example.setuptool:/oidc/logout";
        /// <summary>
        /// Extra front-channel parameters: origin is ConstantOriginValue, then the two-letter
        /// region, then ConstantOriginB2B, and ui_locales carries the system culture name.
        /// </summary>
        private const string ConstantOrigin = "origin";
        private const string ConstantOriginValue = "WEB_HAG-";
        private const string ConstantOriginB2B = "_B2B";
        private const string ConstantUILocales = "ui_locales";

        private const string ConstantAuth = "/auth";
        private const string ConstantToken = "/token";
        private const string ConstantUserinfo = "/userinfo";
        private const string ConstantSessionEnd = "/session/end";

        /// <summary>
        /// Both stay null until the first sign-in attempt, and InitializeClient replaces both on
        /// every attempt.
        /// </summary>
        private OidcClient _oidcClient;
        private WpfEmbeddedBrowser _wpfEmbeddedBrowser;
        private const string _janRainAuthClientId = "CLIENT_ID_PLACEHOLDER";
        private const string _janRainAuthClientSecret = "CLIENT_SECRET_PLACEHOLDER";

        /// <summary>
        /// Frees the current browser's semaphore; with no sign-in attempt yet the browser is null
        /// and nothing happens.
        /// </summary>
        public void Dispose()
        {
            _wpfEmbeddedBrowser?.Dispose();
        }

        /// <summary>
        /// dataService is stored without a null check, while a null profileProvider throws at once.
        /// </summary>
        public BrarorenJanRainAuthService(IDataService dataService, IMyBrarorenProfileProvider profileProvider)
        {
            _dataService = dataService;
            _profileProvider = profileProvider ?? throw new ArgumentNullException(nameof(profileProvider));
        }

        /// <summary>
        /// Joins status, headers and body into one line, for example Status: NotFound;Headers:
        /// ...;Body: ...;, used for both the log entry and the exception message.
        /// </summary>
        private static async Task<string> FormatErrorAsync(HttpResponseMessage response)
        {
            var output = new StringBuilder();
            output.Append($"Status: {response.StatusCode};");
            output.Append($"Headers: {response.Headers};");
            output.Append($"Body: {await response.Content.ReadAsStringAsync().ConfigureAwait(false)};");
            return output.ToString();
        }

        /// <summary>
        /// Login calls this on every sign-in attempt, so discovery and keys are fetched again and a
        /// new client and browser replace the old ones; it returns true or throws
        /// InvalidOperationException when either request fails.
        /// </summary>
        private async Task<bool> InitializeClient()
        {
            var httpClientHandler = new HttpClientHandler();
            var discoAddress = ConstantWebApiBaseUri +
                               "/.well-known/openid-configuration";

            using (var httpClient = new HttpClient(httpClientHandler))
            {
                // The 30-second timeout covers both the discovery request and the key-set request
                // made with this client.
                httpClient.Timeout = TimeSpan.FromSeconds(30);
                var httpResponse = await httpClient.GetAsync(
                        discoAddress)
                    .ConfigureAwait(false);

                if (!httpResponse.IsSuccessStatusCode)
                {
                    var errorMessage = $"an error occurred while retrieving the discovery document ({discoAddress}): {await FormatErrorAsync(httpResponse).ConfigureAwait(false)}";
                    LogManager.GetCurrentClassLogger().Error(errorMessage); 
                    throw new InvalidOperationException(errorMessage);
                }

                var strDiscoveryDoc = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Only jwks_uri is read from the discovery document; the endpoints below are built
                // from the base address instead.
                var discoveryDoc = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(strDiscoveryDoc);

                JsonWebKeySet jwks = null;

                // Without jwks_uri the key set stays null and ProviderInformation gets no keys.
                if (discoveryDoc.ContainsKey("jwks_uri"))
                {
                    var jwksAddress = discoveryDoc["jwks_uri"].ToString();
                    httpResponse = await httpClient.GetAsync(jwksAddress)
                        .ConfigureAwait(false);
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        var errorMessage = $"an error occurred while retrieving the JWKS document ({jwksAddress}) : {await FormatErrorAsync(httpResponse).ConfigureAwait(false)}";
                        LogManager.GetCurrentClassLogger().Error(errorMessage); 
                        throw new InvalidOperationException(errorMessage);
                    }
                    jwks = new JsonWebKeySet(await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
                
                var providerInformation = new ProviderInformation
                {
                    IssuerName = ConstantWebApiBaseUri,

                    AuthorizeEndpoint =
                        ConstantWebApiBaseUri + ConstantAuth,

                    TokenEndpoint =
                        ConstantWebApiBaseUri + ConstantToken,

                    UserInfoEndpoint =
                        ConstantWebApiBaseUri + ConstantUserinfo,

                    EndSessionEndpoint =
                        ConstantWebApiBaseUri + ConstantSessionEnd,

                    KeySet = jwks
                };

                _wpfEmbeddedBrowser = new WpfEmbeddedBrowser();

                // The browser drives the WebView2 of the LoginView taken from the application's
                // service provider; GetRequiredService throws when none is registered.
                var loginView = DependencyInjection.ServiceProvider.GetRequiredService<Views.LoginView>();
                _wpfEmbeddedBrowser.WebView = loginView.webView;

                
                // Identity tokens must be signed; since ProviderInformation is filled in, the
                // client takes endpoints and keys from it.
                var options = new OidcClientOptions
                {
                    Authority = ConstantWebApiBaseUri,
                    ClientId = _janRainAuthClientId,
                    ClientSecret = _janRainAuthClientSecret,
                    Scope = "openid profile email myhagerdata myhager_uid primaryAddress profile",
                    RedirectUri = ConstantLoginCallback,
                    PostLogoutRedirectUri = ConstantLogoutCallback,
                    Browser = _wpfEmbeddedBrowser,
                    ProviderInformation = providerInformation,
                    Policy = new Policy() { RequireIdentityTokenSignature = true }
                };
                _oidcClient = new OidcClient(options);

                return true;
            }
        }

        /// <summary>
        /// AuthResult tells which path succeeded: eAuthenticateByRememberMe when stored data was
        /// read, eAuthenticateBySignIn after browser login and userinfo both succeed, otherwise
        /// eInvalid with empty text and null UserData.
        /// </summary>
        public async Task<BrarorenJanRainAuthResult> Login()
        {
            var authenticationResult = new BrarorenJanRainAuthResult();
            // The data service fills this when stored data exists; the sign-in path replaces it
            // with a new instance.
            var userData = new BrarorenUserData2();
            // Test si la demande de demeurer connecté a déjà été faite
            if (_dataService.ReadBrarorenUserDataFromFile(userData))
            {
                // Authentification OK via la méthode Se souvernir de moi
                authenticationResult.TextResult = "Authentication OK";
                authenticationResult.AuthResult = EBrarorenJanRainAuthResult.eAuthenticateByRememberMe;
                authenticationResult.UserData = userData;
            }
            else
            {
                // Accès à la récupération des informations utilisateur
                try
                {
                    var loginRequest = new LoginRequest();

                    // A neutral system culture makes RegionInfo throw ArgumentException, which the
                    // catch below turns into an eInvalid result.
                    var culture = new RegionInfo(ConstantsProperties.SystemsCulture.LCID);
                    // Params pour le login, WEB_<pays>_B2B
                    var frontChannelParameters = new Dictionary<string, string>();
                    // Example: a system culture whose region is FR gives an origin of
                    // ConstantOriginValue followed by FR and _B2B.
                    frontChannelParameters.Add(ConstantOrigin, ConstantOriginValue + culture.TwoLetterISORegionName + ConstantOriginB2B);
                    frontChannelParameters.Add(ConstantUILocales, ConstantsProperties.SystemsCulture.Name);
                    loginRequest.FrontChannelExtraParameters = frontChannelParameters;

                    // Test de la connection à Jain Rain
                    await InitializeClient();
                    // InitializeClient either sets _oidcClient or throws, so the client exists
                    // here; a login result with IsError leaves the result at eInvalid.
                    var loginResult = await _oidcClient?.LoginAsync(loginRequest);

                    // Has login been successful ?
                    if (loginResult != null && loginResult.IsError == false)
                    {
                        // The access token from the login serves both the userinfo request and the
                        // profile request.
                        var userInfoResult = await _oidcClient.GetUserInfoAsync(loginResult.AccessToken);
                        if (userInfoResult != null && userInfoResult.IsError == false)
                        {
                            userData = new BrarorenUserData2();
                            userData.initFromUserInfoResult(userInfoResult);
                            // After ConfigureAwait(false) the rest of the method, including the
                            // file write, may run off the calling thread. A null profile still
                            // completes the sign-in with claims only. An empty Sub makes
                            // GetProfileAsync throw, which ends in eInvalid.
                            var profileInformation = await _profileProvider.GetProfileAsync(userData.Sub, loginResult.AccessToken)
                                .ConfigureAwait(false);
                            UpdateUserDataWithProfileInfo(userData, profileInformation);
                            // Written before the result is filled, so an exception here leaves the
                            // result at eInvalid.
                            _dataService.WriteBrarorenUserDataToFile(userData);
                            authenticationResult.TextResult = "Authentication OK";
                            authenticationResult.AuthResult = EBrarorenJanRainAuthResult.eAuthenticateBySignIn;
                            authenticationResult.UserData = userData;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // On the sign-in path the empty catch swallows every exception, so callers see it only
            // as the default eInvalid result.
            return authenticationResult;
        }

        /// <summary>
        /// Copies the professional address and the status of the "Selneren" application entry. Fields
        /// keep their values when the profile, its data or the address is missing.
        /// </summary>
        private void UpdateUserDataWithProfileInfo(BrarorenUserData2 userData, MyBrarorenProfile profileInformation)
        {
            // GetProfileAsync returns null on any failure; userData then keeps its userinfo claims
            // and its earlier address and right values.
            if (profileInformation?.data != null)
            {
                if (profileInformation.data.professional_address != null)
                {
                    var professionalAddress = profileInformation.data.professional_address;
                    userData.CompanyName = professionalAddress.company;
                    userData.Address = professionalAddress.street_address;
                    userData.City = professionalAddress.locality;
                    userData.Postcode = professionalAddress.postal_code;
                    userData.Country = professionalAddress.country;
                }

                // applications must be non-null whenever data is. Only the first entry named
                // exactly "Selneren" is used.
                var applicationInfo = profileInformation.data.applications.FirstOrDefault(a => a.resourceName == "Selneren");
                if (applicationInfo != null)
                {
                    // status is copied unchanged; when there is no Selneren entry,
                    // MaintenanceRight keeps its previous value.
                    userData.MaintenanceRight = applicationInfo.status;
                }
            }
        }

        /// <summary>
        /// Releases a login waiting in the embedded browser, whose result then stays UnknownError;
        /// before the first sign-in attempt the browser is null and nothing happens.
        /// </summary>
        public void Close()
        {
            _wpfEmbeddedBrowser?.Close();
        }
    }
}
