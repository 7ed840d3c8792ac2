// Stand-in for the Android host (Mono.Android): WebView keeps its URL and settings and tells its client a page started and finished; no page is fetched or drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Net.Http;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
	public enum CacheModes
	{
		Default = -1,
		NoCache = 2,
	}

	public abstract class WebSettings : Java.Lang.Object
	{
		public abstract bool JavaScriptEnabled { get; set; }
		public abstract CacheModes CacheMode { get; set; }
		public abstract bool UseWideViewPort { get; set; }
		public abstract bool LoadWithOverviewMode { get; set; }
		public abstract void SetSupportMultipleWindows(bool support);

		internal sealed class Values : WebSettings
		{
			public override bool JavaScriptEnabled { get; set; }
			public override CacheModes CacheMode { get; set; } = CacheModes.Default;
			public override bool UseWideViewPort { get; set; }
			public override bool LoadWithOverviewMode { get; set; }
			bool supportMultipleWindows;
			public override void SetSupportMultipleWindows(bool support) => supportMultipleWindows = support;
		}
	}

	public class WebView : ViewGroup
	{
		WebViewClient client = new WebViewClient();
		int loading;

		public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public WebSettings Settings { get; } = new WebSettings.Values();

		public string Url { get; private set; }

		int initialScale;

		public void SetInitialScale(int scaleInPercent) => initialScale = scaleInPercent;

		public void SetWebViewClient(WebViewClient client) => this.client = client ?? new WebViewClient();

		public void LoadUrl(string url) => Load(url);

		/// <summary>A POST load: kept like LoadUrl (the body goes nowhere).</summary>
		public void PostUrl(string url, byte[] postData) => Load(url);

		void Load(string url)
		{
			Url = url;
			// Both client callbacks come from one posted action, and a later Load or StopLoading
			// bumps the counter so an earlier load raises neither; Android fetches the page
			// between the two.
			int current = ++loading;
			AndroidHost.Post(() =>
			{
				if (current != loading)
					return;
				client.OnPageStarted(this, url, null);
				if (current == loading)
					client.OnPageFinished(this, url);
			});
		}

		public void StopLoading() => loading++;

	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
		{
		}

		public virtual void OnPageFinished(WebView view, string url)
		{
		}

		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) => handler.Cancel();

		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
		{
		}

		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;

		public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm) => handler.Cancel();
	}

	public enum ClientError
	{
	}

	public interface IWebResourceRequest : IJavaObject
	{
	}

	public class WebResourceResponse : Java.Lang.Object
	{
	}

	public class SslErrorHandler : Java.Lang.Object
	{
		/// <summary>
		/// Cancel does nothing in this stub; on Android it cancels the load that met the SSL error.
		/// </summary>
		public void Cancel()
		{
		}

	}

	public class HttpAuthHandler : Java.Lang.Object
	{
		public void Cancel()
		{
		}
	}
}

namespace Android.Net.Http
{
	public class SslError : Java.Lang.Object
	{
	}
}
