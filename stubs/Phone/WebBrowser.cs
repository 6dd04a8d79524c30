// Stand-in for the phone's embedded browser control (Microsoft.Phone.Controls.WebBrowser).
// Navigate really fetches the page through the loopback internet, following redirects itself so
// that the URI it reports is the final one (fragment included). Navigated and LoadCompleted are
// raised for every page it loads, whatever its HTTP status, and NavigationFailed only when no
// answer comes; all of them asynchronously on the UI thread.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
}

namespace Microsoft.Phone.Controls
{
    public class WebBrowser : System.Windows.Controls.Control
    {
        private static CookieContainer cookies = new CookieContainer();

        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// Pages are fetched as text only: no script runs and no images or frames load here,
        /// whatever this flag says.
        /// </summary>
        public bool IsScriptEnabled { get; set; }

        /// <summary>The isolated-store folder that relative URIs are read from, joined with a slash.</summary>
        public string Base { get; set; }

        /// <summary>The URI of the page shown (stand-in's own, for the host).</summary>
        public Uri Source { get; private set; }

        /// <summary>The text of the page shown (stand-in's own, for the host).</summary>
        public string PageText { get; private set; }

        public double ActualWidth
        {
            // With no Width set the browser is taken to fill the screen width, as this stub has no
            // layout pass.
            get { return double.IsNaN(Width) ? System.Windows.Application.Current.Host.Content.ActualWidth : Width; }
        }

        public double ActualHeight
        {
            // With no Height set this stub reports 0, having no layout pass; on the phone it is
            // the laid-out height.
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        public Task ClearCookiesAsync()
        {
            cookies = new CookieContainer();
            return Task.CompletedTask;
        }

        public void NavigateToString(string html)
        {
            Show(new Uri("about:blank"), html);
        }

        public void Navigate(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var reader = new StreamReader(store.OpenFile((Base ?? "") + "/" + uri.OriginalString.TrimStart('\\', '/'), FileMode.Open)))
                {
                    Show(uri, reader.ReadToEnd());
                }
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies }))
                    {
                        Uri current = uri;
                        for (int hops = 0; ; hops++)
                        {
                            HttpResponseMessage response = await client.GetAsync(current);
                            Uri location = response.Headers.Location;
                            if ((int)response.StatusCode / 100 == 3 && location != null && hops < 20)
                            {
                                current = location.IsAbsoluteUri ? location : new Uri(current, location);
                                continue;
                            }
                            Show(current, await response.Content.ReadAsStringAsync());
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        EventHandler<NavigationFailedEventArgs> failed = NavigationFailed;
                        if (failed != null)
                        {
                            failed(this, new NavigationFailedEventArgs(uri, e));
                        }
                    });
                }
            });
        }

        private void Show(Uri uri, string text)
        {
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                Source = uri;
                PageText = text;
                var args = new NavigationEventArgs(uri);
                EventHandler<NavigationEventArgs> navigated = Navigated;
                if (navigated != null)
                {
                    navigated(this, args);
                }
                LoadCompletedEventHandler loaded = LoadCompleted;
                if (loaded != null)
                {
                    loaded(this, args);
                }
            });
        }
    }
}
