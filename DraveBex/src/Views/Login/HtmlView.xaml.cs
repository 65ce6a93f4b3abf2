/*
 * Keeps the login page's web view on local file content: it hands links aimed at localhost to the
 * view model as in-app routes and opens other links in the system browser.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HtmlView : ContentPage
    {
        public HtmlView()
        {
            InitializeComponent();
        }

        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            var uri = new Uri(e.Url);

            // Only file-scheme pages load inside the web view; any other navigation is cancelled
            // here.
            if (uri.Scheme != "file")
            {
                e.Cancel = true;

                if (uri.Host == "localhost")
                {
                    await ((ViewModels.Login.HtmlViewModel)BindingContext).GoToAsync(uri.AbsolutePath.TrimStart('/'));
                }
                else
                {
                    await Browser.OpenAsync(uri);
                }
            }
        }
    }
}
