/*
 * Implements the OidcClient browser contract on a WebView2 supplied through WebView. InvokeAsync
 * starts navigation on the UI dispatcher, then waits on a semaphore that starts at zero, and Close
 * releases it. A NavigationStarting handler watches for the end URL, cancels that navigation,
 * records a Success result and calls Close. Any other Close leaves the UnknownError result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IdentityModel.OidcClient.Browser;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Braroren.Selneren.UI.Auth
{
    public class WpfEmbeddedBrowser : IBrowser, IDisposable
    {
        private BrowserOptions _options;
        private SemaphoreSlim _semaphoreSlim;

        public WebView2 WebView
        {
            get; set;
        }

        public WpfEmbeddedBrowser()
        {
            _semaphoreSlim = null;
            WebView = null;
        }

        public void Dispose()
        {
            _semaphoreSlim?.Dispose();
        }

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options,
                CancellationToken cancellationToken = new CancellationToken())
        {
            _options = options;
            _semaphoreSlim = new SemaphoreSlim(0, 1);

            var result = new BrowserResult { ResultType = BrowserResultType.UnknownError };
            
            // Matching is a prefix test of the absolute URI against options.EndUrl, so any query
            // string carrying the response is kept in Response.
            WebView.NavigationStarting += (s, e) =>
            {
                if (BrowserIsNavigatingToRedirectUri(new Uri(e.Uri)))
                {
                    e.Cancel = true;
                    result = new BrowserResult
                    {
                        ResultType = BrowserResultType.Success,
                        Response = new Uri(e.Uri).AbsoluteUri,
                    };
                    Close();
                }
            };

            // The outer await waits for the dispatcher operation and the inner one for its task,
            // so cookies are cleared and navigation is started before the wait begins.
            await await Application.Current.Dispatcher.InvokeAsync(async ()=>
            {
                await WebView.EnsureCoreWebView2Async();
                WebView.CoreWebView2.CookieManager.DeleteAllCookies();
                WebView.CoreWebView2.Navigate(options.StartUrl);
                return 0;
            });

            await _semaphoreSlim.WaitAsync();

            return result;
        }

        /// <summary>
        /// The field is set to null after release, so a second call does nothing.
        /// </summary>
        public void Close()
        {
            _semaphoreSlim?.Release();
            _semaphoreSlim = null;
        }

        private bool BrowserIsNavigatingToRedirectUri(Uri uri)
        {
            return uri.AbsoluteUri.StartsWith(_options.EndUrl);
        }

    }
}
