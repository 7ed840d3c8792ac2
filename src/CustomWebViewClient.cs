/*
 * Routes a WebView's navigation. URLs that match configured app patterns, or every URL when
 * external loading is on, are stopped and handed to Util.OpenAppByUrl; the rest load in the same
 * WebView. Page start and finish reach the PageStarted and PageFinished events only while their
 * tracing flags are set. SSL and load errors report a finish with a null URL. The last started URL
 * is kept so that a repeated start for it is not processed twice.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net.Http;
using Android.App;
using Android.Net.Http;
using Android.Webkit;

namespace LanviZa
{
    public class CustomWebViewClient : WebViewClient
    {
        public delegate void ePageStarted(string url);
        public delegate void ePageFinished(string url);
        public delegate void eAppOpened(string url);

        public event ePageStarted PageStarted;

        public event ePageFinished PageFinished;

        public event eAppOpened OnAppOpened;

        private bool isTracePageStarted = false;

        public bool IsTracePageStarted
        {
            get
            {
                return isTracePageStarted;
            }
            set
            {
                isTracePageStarted = value;
            }
        }

        bool isTracePageFinished = false;

        public bool IsTracePageFinished
        {
            get
            {
                return isTracePageFinished;
            }
            set
            {
                isTracePageFinished = value;
            }
        }

        bool isExternalLoad = false;

        public bool IsExternalLoad
        {
            get
            {
                return isExternalLoad;
            }
            set
            {
                isExternalLoad = value;
            }
        }

        /// <summary>
        /// Patterns in which '*' matches any text; a pattern only has to match the start of the
        /// URL, and null skips the check.
        /// </summary>
        List<string> appUrlList;

        public List<string> AppUrlList
        {
            set
            {
                appUrlList = value;
            }
        }

        private string urlStarted = null;

        private readonly Activity context;

        public CustomWebViewClient(Activity context) : base()
        {
            this.context = context;
        }

        /// <summary>
        /// A start for the same URL as the previous start returns at once, so tracing and external
        /// opening happen once per run of identical URLs; OnPageStarted ignores the return value.
        /// </summary>
        private bool ViewPageStarted(WebView view, string url)
        {
            if (url == urlStarted)
            {
                return true;
            }
            urlStarted = url;

            if (isTracePageStarted)
            {
                PageStarted?.Invoke(url);
            }

            // In external mode the page is stopped and the URL is opened outside on the UI thread;
            // exceptions from posting are swallowed.
            if (isExternalLoad)
            {
                view.StopLoading();
                try
                {
                    context.RunOnUiThread(() =>
                    {
                        Util.OpenAppByUrl(url, context);
                    });
                }
                catch
                {
                }
                return false;
            }
            return true;
        }

        private void WebPageFinished(string url)
        {
            if (isTracePageFinished)
            {
                PageFinished?.Invoke(url);
            }
        }

        [System.Obsolete]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (appUrlList != null)
            {
                foreach (string appUrl in appUrlList)
                {
                    // Escaping makes every other character literal, and the escaped star becomes
                    // ".*". For example, "tel:*" gives "^tel:.*.*$", which matches "TEL:123"
                    // because case is ignored.
                    string urlPattern = "^" + Regex.Escape(appUrl).Replace("\\*", ".*") + ".*$";
                    if (Regex.IsMatch(url, urlPattern, RegexOptions.IgnoreCase))
                    {
                        // The first matching pattern wins: OnAppOpened is raised, the app is
                        // opened and loading stops.
                        OnAppOpened?.Invoke(url);
                        Util.OpenAppByUrl(url, context);

                        if (view != null)
                        {
                            view.StopLoading();
                        }

                        return false;
                    }
                }
            }

            // Without a pattern match, external mode still sends the URL out; only when neither
            // applies is the URL loaded into this view.
            if (isExternalLoad)
            {
                view.StopLoading();
                try 
                { 
                    context.RunOnUiThread(() => 
                    {
                        Util.OpenAppByUrl(url, context);
                    });
                }
                catch
                {
                }
                return false;
            }

            view.LoadUrl(url);
            return true;
        }

        public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            ViewPageStarted(view, url);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            WebPageFinished(url);
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            WebPageFinished(null);
            // Cancelling the handler stops the page from loading after a certificate error, and
            // listeners see the finish with a null URL.
            handler.Cancel();
        }
        
        [System.Obsolete]
        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            WebPageFinished(null);
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, Android.Webkit.IWebResourceRequest request)
        {
            return base.ShouldInterceptRequest(view, request);
        }

        public override void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
            base.OnReceivedHttpAuthRequest(view, handler, host, realm);
        }
     
    }
}
