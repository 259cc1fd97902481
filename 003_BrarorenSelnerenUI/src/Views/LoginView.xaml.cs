namespace Braroren.Selneren.UI.Views
{
    using System;
    using System.IO;
    using System.Windows;
    using Braroren.Selneren.UI.ViewModels;

    /// <summary>
    /// Interaction logic for LoginView.xaml.
    /// </summary>
    public partial class LoginView : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginView" /> class.
        /// </summary>
        /// <param name="dataContext">The dataContext to use in the window.</param>
        public LoginView(LoginViewModel dataContext)
        {
            // DataContext is set before InitializeComponent so bindings resolve against the view
            // model from the first layout pass.
            this.DataContext = dataContext;
            this.InitializeComponent();
            // Started without awaiting so the window can appear while WebView2 initializes;
            // failures surface only on the dispatcher.
            this.InitializeComponentAsync();
            // Lets the view model close the window without holding a reference to it.
            dataContext.CloseRequest += (s, e) => this.Close();
        }

        /// <summary>
        /// Initialize not mandatory component async.
        /// </summary>
        protected async void InitializeComponentAsync()
        {
            // A fixed user data folder under the temp path keeps browser state in one place across
            // sign-ins instead of next to the executable.
            var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, Path.Combine(Path.GetTempPath(), "BrarorenSelneren"));
            // The control must be bound to this environment before any CoreWebView2 member is
            // used.
            await this.webView.EnsureCoreWebView2Async(env);

            // Handlers are attached only after CoreWebView2 exists; a navigation started earlier
            // is not filtered.
            this.webView.NavigationStarting += this.WebViewEnsureHttps;
            this.webView.NavigationCompleted += this.WebViewNavigationCompleted;
            this.webView.DefaultBackgroundColor = System.Drawing.Color.Transparent;
        }

        /// <summary>
        /// Ensure HTTPS requests, cancel otherwise.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Details about event.</param>
        private void WebViewEnsureHttps(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs args)
        {
            if (!args.Uri.StartsWith("https://"))
            {
                args.Cancel = true;
            }
        }

        /// <summary>
        /// Called when the webView->webViewNavigationCompleted event is released.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Details about event.</param>
        private async void WebViewNavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs args)
        {
            // A failed or cancelled navigation leaves no page to style, so the script is skipped.
            if (!args.IsSuccess)
            {
                return;
            }

            // Adds padding to the sign-in form container after each successful load; if the page
            // has no such element the script throws inside the page only.
            string script = "javascript:document.getElementById('form-container').style.padding=\"40px\";";
            await this.webView.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// Called when the window SizeChanged event is released.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Details about event.</param>
        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the window Loaded event is released.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Details about event.</param>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LoginViewModel)?.Login(this, e);
        }
    }
}
