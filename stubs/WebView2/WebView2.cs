// Stand-in for Microsoft.Web.WebView2 (the WinForms WebView2 control and the Core types it hands out).
// No browser engine: the control draws nothing and runs no script. Initialization completes with
// success once the control has a window handle; a navigation raises NavigationStarting (Cancel is
// honoured), fetches the page over HTTP without following redirects, raises NavigationStarting again
// for each redirect target, then NavigationCompleted. Requests matching a WebResourceRequested filter
// raise WebResourceRequested. Cookies set by the pages are kept for the cookie manager.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties { }

    public class WebView2 : Control, ISupportInitialize
    {
        private bool initPending;
        private readonly TaskCompletionSource<bool> initTask = new TaskCompletionSource<bool>();

        public bool AllowExternalDrop { get; set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; }
        public double ZoomFactor { get; set; } = 1D;
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// The environment argument is ignored here; the real control builds its browser from the
        /// environment it is given.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2(this);
                if (IsHandleCreated) RaiseInitialized(); else initPending = true;
            }
            return initTask.Task;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (initPending)
            {
                initPending = false;
                RaiseInitialized();
            }
        }

        // Completes later on the UI thread, as the real control does once its browser is ready.
        private void RaiseInitialized()
        {
            BeginInvoke((Action)(() =>
            {
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(true, null));
                initTask.TrySetResult(true);
            }));
        }

        internal void OnNavigationStarting(CoreWebView2NavigationStartingEventArgs e) => NavigationStarting?.Invoke(this, e);
        internal void OnNavigationCompleted(CoreWebView2NavigationCompletedEventArgs e) => NavigationCompleted?.Invoke(this, e);

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment { }

    /// <summary>
    /// Only All is defined in this stub; the real enum also lists single resource kinds such as
    /// Document and Image.
    /// </summary>
    public enum CoreWebView2WebResourceContext { All }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        public CoreWebView2InitializationCompletedEventArgs(bool isSuccess, Exception ex) { IsSuccess = isSuccess; InitializationException = ex; }
        public bool IsSuccess { get; }
        public Exception InitializationException { get; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public CoreWebView2NavigationStartingEventArgs(string uri) { Uri = uri; }
        public string Uri { get; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public CoreWebView2NavigationCompletedEventArgs(bool isSuccess, int status) { IsSuccess = isSuccess; HttpStatusCode = status; }
        public bool IsSuccess { get; }
        public int HttpStatusCode { get; }
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; internal set; }
        public string Method { get; internal set; }
        public Stream Content { get; internal set; }
    }

    /// <summary>
    /// Unlike the real event arguments, there is no Response to set and no deferral, so a handler
    /// can only read the request.
    /// </summary>
    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; internal set; }
    }

    public class CoreWebView2Cookie
    {
        public string Name { get; internal set; }
        public string Value { get; internal set; }
        public string Domain { get; internal set; }
        public string Path { get; internal set; }
    }

    public class CoreWebView2CookieManager
    {
        internal readonly CookieContainer Container = new CookieContainer();
        internal readonly List<Uri> Visited = new List<Uri>();

        /// <summary>The cookies sent to uri, or every cookie kept when uri is null or empty.</summary>
        public Task<List<CoreWebView2Cookie>> GetCookiesAsync(string uri)
        {
            List<Uri> uris;
            lock (Visited)
                uris = string.IsNullOrEmpty(uri) ? Visited.ToList() : new List<Uri> { new Uri(uri) };
            var list = new List<CoreWebView2Cookie>();
            foreach (Cookie c in uris.SelectMany(u => Container.GetCookies(u).Cast<Cookie>()))
                if (!list.Exists(x => x.Name == c.Name && x.Domain == c.Domain && x.Path == c.Path))
                    list.Add(new CoreWebView2Cookie { Name = c.Name, Value = c.Value, Domain = c.Domain, Path = c.Path });
            return Task.FromResult(list);
        }
    }

    public class CoreWebView2
    {
        private readonly WinForms.WebView2 owner;
        private readonly List<Regex> filters = new List<Regex>();

        internal CoreWebView2(WinForms.WebView2 owner) { this.owner = owner; }

        public CoreWebView2CookieManager CookieManager { get; } = new CoreWebView2CookieManager();

        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        /// <summary>uriPattern uses * and ? wildcards, as in the real control.</summary>
        public void AddWebResourceRequestedFilter(string uriPattern, CoreWebView2WebResourceContext context)
        {
            // The context argument is ignored, so a filter matches whatever the kind of request;
            // the real control also matches on the given resource context.
            filters.Add(new Regex("^" + Regex.Escape(uriPattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase));
        }

        public void Navigate(string uri) => Step(new Uri(uri), 0);

        // One hop on the UI thread: NavigationStarting, then the fetch on a worker, then either the
        // next hop (a redirect) or NavigationCompleted, back on the UI thread.
        private void Step(Uri target, int hop)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(target.AbsoluteUri);
            owner.OnNavigationStarting(starting);
            if (starting.Cancel || owner.IsDisposed)
                return;
            if (filters.Exists(f => f.IsMatch(target.AbsoluteUri)))
                WebResourceRequested?.Invoke(this, new CoreWebView2WebResourceRequestedEventArgs { Request = new CoreWebView2WebResourceRequest { Uri = target.AbsoluteUri, Method = "GET" } });

            Task.Run(() => Fetch(target)).ContinueWith(t =>
            {
                if (owner.IsDisposed || !owner.IsHandleCreated)
                    return;
                owner.BeginInvoke((Action)(() =>
                {
                    if (owner.IsDisposed)
                        return;
                    var (status, location) = t.Result;
                    if (status >= 300 && status < 400 && !string.IsNullOrEmpty(location) && hop < 20)
                        Step(new Uri(target, location), hop + 1);
                    else
                        owner.OnNavigationCompleted(new CoreWebView2NavigationCompletedEventArgs(status >= 200 && status < 300, status));
                }));
            });
        }

        private (int, string) Fetch(Uri target)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(target);
                req.AllowAutoRedirect = false;
                req.CookieContainer = CookieManager.Container;
                req.Timeout = 30000;
                lock (CookieManager.Visited)
                    if (!CookieManager.Visited.Contains(target)) CookieManager.Visited.Add(target);
                using (var resp = (HttpWebResponse)req.GetResponse())
                    return ((int)resp.StatusCode, resp.Headers["Location"]);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse r)
            {
                using (r)
                    return ((int)r.StatusCode, r.Headers["Location"]);
            }
            catch (Exception)
            {
                return (0, null);
            }
        }
    }
}
