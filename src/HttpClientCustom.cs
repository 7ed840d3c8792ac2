using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LanviZa
{
	/// <summary>
	/// HTTP-клиент приложения. Если задана переменная окружения LANVIZA_API_URL, каждый запрос уходит на этот адрес
	/// (схема, хост и порт заменяются, путь и параметры сохраняются, заголовок Host - исходный).
	/// </summary>
	public class HttpClientCustom : HttpClient
	{
		/// <summary>
		/// Every request passes through RedirectHandler before the platform handler.
		/// </summary>
		public HttpClientCustom(TimeSpan timeout) : base(new RedirectHandler(new HttpClientHandler()))
		{
			Timeout = timeout;
		}

		public HttpClientCustom(int timeoutMilliseconds) : this(TimeSpan.FromMilliseconds(timeoutMilliseconds))
		{
		}

		class RedirectHandler : DelegatingHandler
		{
			readonly Uri apiUrl;

			public RedirectHandler(HttpMessageHandler innerHandler) : base(innerHandler)
			{
				// Read once, when the handler is built; later changes to the variable do not
				// affect this client.
				string url = Environment.GetEnvironmentVariable("LANVIZA_API_URL");
				if (UtilShared.IsNotNull(url))
				{
					// A value that is not an absolute URI makes this constructor throw.
					apiUrl = new Uri(url);
				}
			}

			protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
			{
				// Relative or missing request URIs are sent unchanged.
				if (apiUrl != null && request.RequestUri != null && request.RequestUri.IsAbsoluteUri)
				{
					// Host is taken from the original URI before it is replaced, so the target
					// receives the original authority, including a non-default port.
					request.Headers.Host = request.RequestUri.Authority;
					request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = apiUrl.Scheme, Host = apiUrl.Host, Port = apiUrl.Port }.Uri;
				}
				return base.SendAsync(request, cancellationToken);
			}
		}
	}
}
