/*
 * Holds the shared plumbing of the delivery API client: getting and caching a bearer token,
 * sending signed GET and POST requests with a timeout and one retry, and checking each response's
 * signature before deserializing it. SendAsync first calls GetTokenAsync. It then builds a
 * canonical string of method, scheme-less URL and signature version, signs it (with the JSON body
 * for POST), and passes the reply to DeliveryResponse.Create, which returns null unless the
 * Signature header verifies. The token lives in AppSettings.Delivery, so calls reuse a cached
 * token while one is present, and a 401 forces a fresh one. The file also declares the common
 * request base, error codes, order states and order, review, push and error-report types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LanviZa
{
	public static partial class ApiDeliveryWorker
	{
		/// <summary>
		/// Prefixes the caller name in error reports, giving for example
		/// "ApiDeliveryWorker.GetConfigAsync".
		/// </summary>
		private const string ClassName = nameof(ApiDeliveryWorker);

		/// <summary>
		/// Sent as a header and also embedded in every signed canonical string, so both sides must
		/// use the same value.
		/// </summary>
		public const string SignatureVersion = "2";

		#region Токен доступа

		/// <summary>
		/// Получить токен доступа к API доставки
		/// </summary>
		/// <param name="IsPushRegistration">true - можно взять токен из кэша, false - получить новый токен</param>
		/// <returns>Токен, null - не удалось получить</returns>
		public static async Task<string> GetTokenAsync(bool IsPushRegistration = true)
		{
			// токен из кэша
			string token = AppSettings.Delivery.AccessTokenCash;
			// When IsPushRegistration is true, any non-empty cached token is returned without a
			// request. When it is false, a new token is always requested, which SendAsync does
			// after a 401.
			if (IsPushRegistration && UtilShared.IsNotNull(token))
				return token;

			// подготовить параметры запроса
			string url = string.Format("{0}/api/{1}/getToken?login={2}", "https://api.lanviza.example", "1", "gallator");
			// The timestamp is set just before serializing, so the signature covers it.
			TokenRequest post = new TokenRequest { Sign = Secret.Sign, Utstamp = UtilShared.GetUnixTimeStamp() };
			string json = UtilShared.Serialized(post);

			// заголовок и подпись запроса
			string headers = string.Format("{0}\n{1}\n{2}", "POST", url.Replace("http://", "").Replace("https://", ""), SignatureVersion);
			// The token request is signed over the canonical string plus the JSON body, the same
			// scheme as the POST path of SendAsync. Dropping the scheme from the URL means only
			// the host and path are signed.
			string signature = UtilShared.SignRequest(headers, json);

			using (HttpClientCustom client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
			{
				client.DefaultRequestHeaders.Add("SignatureVersion", SignatureVersion);
				client.DefaultRequestHeaders.Add("Signature", signature);
				try
				{
					HttpResponseMessage httpResponse = await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
					// The same canonical string is passed in, so the reply is verified against
					// this exact request.
					TokenResponse result = DeliveryResponse.Create<TokenResponse>(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
					// A null result, a non-Ok code or an empty token all return null and leave the
					// cache unchanged.
					if (result == null || result.ErrorCode != ErrorCode.Ok || UtilShared.IsNull(result.AccessToken))
						return null;

					// Expiry is computed on the local clock. For example, ExpiresIn 3600 stores a
					// time one hour from now.
					AppSettings.Delivery.UpdateCashAccessToken(result.AccessToken, DateTime.Now.AddSeconds(result.ExpiresIn));
					return result.AccessToken;
				}
				catch
				{
					// Any failure, including the client timing out, becomes null. SendAsync treats
					// that as no token and sends nothing.
					return null;
				}
			}
		}

		public class TokenRequest : Request
		{
			public string Sign { get; set; }
		}

		public class TokenResponse : DeliveryResponse
		{
			public string AccessToken { get; set; }

			/// <summary>Время жизни токена, в секундах</summary>
			public int ExpiresIn { get; set; }
		}

		#endregion

		#region Запрос к API

		/// <summary>
		/// Выполнить подписанный запрос к API доставки с токеном; если ответа нет, один раз повторить (при отказе в доступе (401) - с новым токеном)
		/// </summary>
		/// <param name="httpMethod">"GET" или "POST"</param>
		/// <param name="apiMethod">Метод API</param>
		/// <param name="args">Параметры запроса после login, начиная с "&amp;", может быть null</param>
		/// <param name="post">Отправляемые данные для POST, Utstamp ставится при каждой отправке</param>
		/// <param name="errorSubject">Тема письма об ошибке</param>
		/// <param name="cancellationToken">Токен отмены</param>
		/// <returns>Ответ с проверенной подписью, null - нет ответа</returns>
		internal static async Task<T> SendAsync<T>(string httpMethod, string apiMethod, string args, Request post, string errorSubject, CancellationToken cancellationToken = default, [CallerMemberName] string caller = null) where T : class
		{
			// получить токен
			string token = await GetTokenAsync(true);
			// Without a token, no request is made and the caller gets null.
			if (UtilShared.IsNull(token))
				return null;

			// подготовить параметры запроса
			string url = string.Format("{0}/api/{1}/{2}?login={3}{4}", "https://api.lanviza.example", "1", apiMethod, "gallator", args);

			// заголовок
			string headers = string.Format("{0}\n{1}\n{2}", httpMethod, url.Replace("http://", "").Replace("https://", ""), SignatureVersion);

			// The client gets the request timeout, and each attempt also gets its own linked
			// timeout below.
			using (HttpClientCustom client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
			{
				client.DefaultRequestHeaders.Add("SignatureVersion", SignatureVersion);
				// The second attempt runs when the first yields no usable response. That covers a
				// 401 (retried with a fresh token), a reply that fails the signature check or
				// parsing, or a non-timeout exception.
				for (int attempt = 1; attempt <= 2; attempt++)
				{
					// каждый раз заново делать подпись
					string json = null;
					if (post != null)
					{
						// The timestamp and JSON are renewed on every attempt, so the retry
						// carries a new timestamp and a signature over its own body.
						post.Utstamp = UtilShared.GetUnixTimeStamp();
						json = UtilShared.Serialized(post);
					}

					// установить токен и подпись для запроса
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
					// Remove comes before Add because Add would otherwise append a second
					// Signature value on the retry.
					client.DefaultRequestHeaders.Remove("Signature");
					// GET requests sign the canonical string alone, while POST requests sign it
					// together with the body.
					client.DefaultRequestHeaders.Add("Signature", json == null ? UtilShared.SignRequest(headers) : UtilShared.SignRequest(headers, json));

					// создать таймаут
					using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
					{
						// The linked source fires on caller cancellation or after RequestTimeout,
						// whichever comes first.
						timeout.CancelAfter(AppSettings.Delivery.RequestTimeout);
						try
						{
							HttpResponseMessage httpResponse = json == null
								? await client.GetAsync(url, timeout.Token)
								: await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"), timeout.Token);
							string content = await httpResponse.Content.ReadAsStringAsync();

							// Any status other than 401 goes to the signature check, so a validly
							// signed error body is returned as a result. A 401 on the second
							// attempt falls through to the final null.
							if (httpResponse.StatusCode != HttpStatusCode.Unauthorized)
							{
								// A null here (bad signature, empty or unparseable body) leads to
								// a second attempt with the same token.
								T result = DeliveryResponse.Create<T>(content, headers, httpResponse.Headers);
								if (result != null)
									return result;
							}
							else if (attempt == 1)
							{
								// токен устарел - второй раз получить токен
								token = await GetTokenAsync(false);
								// If no fresh token can be obtained, the call ends without a
								// second request.
								if (UtilShared.IsNull(token))
									return null;
							}
						}
						catch (Exception exh)
						{
							// таймаут или отмена - нет смысла повторять
							if (timeout.IsCancellationRequested && (attempt == 1 || cancellationToken.IsCancellationRequested))
								return null;

							// Only second-attempt failures are reported. A non-timeout exception
							// is always reported, and a timeout only when full logging is enabled.
							// A first-attempt timeout and caller cancellation on either attempt
							// have already returned null above.
							if (attempt == 2 && (timeout.IsCancellationRequested == false || AppConfig.External?.LoggingFullEnable == true))
								SendError(errorSubject, string.Format("{0}.{1}", ClassName, caller), url, json ?? string.Empty, $"ex: {exh.Message}");
						}
					}
				}
			}
			// Reached only after both attempts fail to return a verified response.
			return null;
		}

		/// <summary>
		/// Ответ, если он успешный, иначе null
		/// </summary>
		internal static T Ok<T>(T result) where T : DeliveryResponse
		{
			// Callers therefore see the same null for no response and for an API-reported error.
			return result?.ErrorCode == ErrorCode.Ok ? result : null;
		}

		#endregion

		#region Общие типы

		public class Request
		{
			/// <summary>
			/// SendAsync overwrites this with the current Unix timestamp before every send.
			/// </summary>
			public double Utstamp { get; set; }
		}

		public enum ErrorCode
		{
			Ok = 0,
			/// <summary>
			/// Ok and Success share the value 0, so a comparison with either name matches.
			/// </summary>
			Success = Ok,
			Error = 1,
			AuthError = 9999
		}

		/// <summary>
		/// Состояние заказа (число передается в push-уведомлениях и параметрах форм)
		/// </summary>
		public enum State
		{
			New = 0,
			Register = 1,
			Cooking = 2,
			OnWay = 3,
			Completed = 4,
			Canceled = 5,
			Fail = 6
		}

		public class DeliveryResponse
		{
			public ErrorCode ErrorCode { get; set; }

			public string DisplayMessage { get; set; }

			public static DeliveryResponse Create(string content, string requestHeaders, HttpResponseHeaders headers)
			{
				// Parses only ErrorCode and DisplayMessage, because the base type is used as the
				// target.
				return Create<DeliveryResponse>(content, requestHeaders, headers);
			}

			/// <summary>
			/// Разобрать ответ API, проверив его подпись
			/// </summary>
			/// <param name="content">Тело ответа</param>
			/// <param name="requestHeaders">Заголовок (каноническая строка) запроса</param>
			/// <param name="headers">Заголовки ответа</param>
			/// <returns>Ответ, null - пустой ответ или неверная подпись</returns>
			public static T Create<T>(string content, string requestHeaders, HttpResponseHeaders headers) where T : class
			{
				try
				{
					// Only the first Signature header value is checked. A missing header gives
					// null.
					string signature = headers.TryGetValues("Signature", out IEnumerable<string> values) ? values.FirstOrDefault() : null;
					// Verification covers the request's canonical string and the raw body before
					// any parsing, so an unverified body is never deserialized.
					if (!UtilShared.CheckSignature(requestHeaders, content, signature))
						return null;

					return JsonConvert.DeserializeObject<T>(content);
				}
				catch { }

				// Any exception during the check or deserialization, such as malformed JSON, also
				// yields null.
				return null;
			}
		}

		#endregion

		#region Заказы, отзывы, ошибки

		public class GetOrderInfoResponse : DeliveryResponse
		{
			/// <summary>
			/// Hides the base non-generic Create, so callers of this type get the typed response
			/// instead of a bare DeliveryResponse.
			/// </summary>
			public static new GetOrderInfoResponse Create(string content, string requestHeaders, HttpResponseHeaders headers) => Create<GetOrderInfoResponse>(content, requestHeaders, headers);

			public OrderInfo OrderInfo { get; set; }
			public State State { get; set; }
			public string Status { get; set; }
		}

		/// <summary>
		/// Заказ гостя в списке заказов
		/// </summary>
		public class OrderListItem
		{
			public Guid OrderId { get; set; }
			/// <summary>
			/// Each list entry pairs the order as it was requested with the server's order info and
			/// state.
			/// </summary>
			public OrderRequest OrderRequest { get; set; }
			public OrderInfo OrderInfo { get; set; }
			public State State { get; set; }
			public string Status { get; set; }
		}

		public class GetOrderListResponse : DeliveryResponse
		{
			public static new GetOrderListResponse Create(string content, string requestHeaders, HttpResponseHeaders headers) => Create<GetOrderListResponse>(content, requestHeaders, headers);

			public List<OrderListItem> OrderList { get; set; }
		}

		public class GetReviewListResponse : DeliveryResponse
		{
			public static new GetReviewListResponse Create(string content, string requestHeaders, HttpResponseHeaders headers) => Create<GetReviewListResponse>(content, requestHeaders, headers);

			public List<ReviewQuestionItem> ReviewQuestionList { get; set; }
		}

		public class SendReviewRequest : Request
		{
			public string Phone { get; set; }
			public string Name { get; set; }
			public int Rate { get; set; }
			public string Text { get; set; }
			public List<string> Image64List { get; set; }
		}

		public class UpdatePushTokenRequest : Request
		{
			public string Phone { get; set; }
			public string AddToken { get; set; }
			public string RemoveToken { get; set; }
		}

		public class ErrorApp : Request
		{
			public string Subject { get; set; }
			public string Message { get; set; }
			public string Code { get; set; }
			public int HttpStatusCode { get; set; }
			public string AppName { get; set; }
			public string AppVersion { get; set; }
			public string AppPlatform { get; set; }
			public string Region { get; set; }
			public Guid CityId { get; set; }
			public string CityName { get; set; }
			public bool DbIsInit { get; set; }
			public string Login { get; set; }
			public string OwnerName { get; set; }
			public string OwnerPhone { get; set; }
			public string PackageName { get; set; }
		}

		#endregion
	}
}
