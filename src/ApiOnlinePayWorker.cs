/*
 * Calls three signed endpoints of a remote online-payment API: registering a payment for an order,
 * polling its status, and cancelling it. Each call takes a bearer token from ApiDeliveryWorker and
 * signs a canonical string (HTTP method, URL without scheme, SignatureVersion) with
 * UtilShared.SignRequest, adding the JSON body for POST. The same canonical string goes to the
 * response's Create factory, which checks the server's Signature header on successful replies. An
 * AuthError reply fetches a fresh token and retries once. Any other failure returns null to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace LanviZa
{
    /// <summary>
    /// Stateless: each call builds and disposes its own HttpClientCustom, so calls share nothing
    /// but the token source.
    /// </summary>
    public static class ApiOnlinePayWorker
    {
        private const string ClassName = nameof(ApiOnlinePayWorker);

        /// <summary>
        /// Sent in the SignatureVersion header and placed last in every canonical string, so both
        /// sides sign with the same version.
        /// </summary>
        public const string SignatureVersion = "2";

        #region Register

        /// <summary>
        /// Posts a register request and returns the verified response, or null when no token is
        /// available, the attempt times out, or the retry fails. Control flow: first attempt; a
        /// non-null, non-AuthError result returns at once. AuthError refreshes the token. A null
        /// result keeps the old token. Either way a second, re-stamped and re-signed attempt
        /// follows.
        /// </summary>
        public static async Task<RegisterResponse> RegisterAsync(Guid orderId, OrderRequest orderRequest, bool isSaveCard, string paymentKey, OnlinePaySubtypeEnum paymentSubtype, string encryptedPaymentData)
        {
            // No token means the request cannot be authorised, so the method returns null before
            // building anything.
            var token = await ApiDeliveryWorker.GetTokenAsync();
            if (UtilShared.IsNull(token))
                return null;

            var url = "https://api.shopapp.example/api/1/onlinepay/register?login=shopclient";

            var post = new RegisterRequest();
            post.OrderId                = orderId;
            post.OrderRequest           = orderRequest;
            post.isSaveCard             = isSaveCard;
            post.paymentKey             = paymentKey;
            // paymentSubtype must be a defined member of OnlinePaySubtypeEnum, because
            // Enum.GetName returns null for other values and ToLower would then throw. A member
            // named, say, GooglePay is sent as "googlepay".
            post.paymentSubtype         = System.Enum.GetName(typeof(OnlinePaySubtypeEnum), paymentSubtype).ToLower();
            post.encryptedPaymentData   = encryptedPaymentData;
            post.ipAddress              = string.Empty;
            // The Unix timestamp is part of the serialized body, so it is covered by the body
            // signature.
            post.Utstamp                = UtilShared.GetUnixTimeStamp();

            var json      = UtilShared.Serialized(post);
            var content   = new System.Net.Http.StringContent(json, Encoding.UTF8, "application/json");

            // Canonical string signed together with the body. For this URL it is
            // "POST\napi.shopapp.example/api/1/onlinepay/register?login=shopclient\n2". It is
            // passed unchanged to RegisterResponse.Create so the reply is verified against the
            // same request description.
            var headers   = $"{System.Net.WebRequestMethods.Http.Post}\n{url.Replace("http://", "").Replace("https://", "")}\n{SignatureVersion}";
            var signature = UtilShared.SignRequest(headers, json);

            RegisterResponse result = null;
            using (var client = new HttpClientCustom(TimeSpan.FromSeconds(40)))
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                client.DefaultRequestHeaders.Add("SignatureVersion" , SignatureVersion);
                client.DefaultRequestHeaders.Add("Signature"        , signature);
                // The order id is the idempotence key, and both attempts send the same value, so
                // the server can treat the retry as the same registration.
                client.DefaultRequestHeaders.Add("Idempotence-Key"  , orderId.ToString());

                // This 40-second source is only consulted in the catch block below. It decides
                // whether an exception counts as a timeout.
                var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(40));
                try
                {
                    var httpResponse = await client.PostAsync(url, content);
                    result           = RegisterResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                }
                catch
                {
                    // If 40 seconds have already passed when the exception arrives, the method
                    // gives up without the second attempt.
                    if (timeout.IsCancellationRequested)
                        return null;

                    result = null;
                }
                finally
                {
                    timeout?.Dispose();
                }

                // A null result here means the exception was not a timeout, or Create rejected the
                // reply. The code falls through to retry with the same token.
                if (result != null)
                {
                    if (result.ErrorCode != ErrorCode.AuthError)
                        return result;

                    // On AuthError, GetTokenAsync(false) is called for a replacement token. If
                    // none is returned, retrying would fail again, so null is returned.
                    if (result.ErrorCode == ErrorCode.AuthError && UtilShared.IsNull(token = await ApiDeliveryWorker.GetTokenAsync(false)))
                        return null;
                }

                // The body is re-stamped and re-serialized, so the signature must be recomputed.
                // The old Signature header would no longer match the new body.
                post.Utstamp  = UtilShared.GetUnixTimeStamp();

                json          = UtilShared.Serialized(post);
                signature     = UtilShared.SignRequest(headers, json);

                content       = new System.Net.Http.StringContent(json, Encoding.UTF8, "application/json");

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // Default headers reject a second Signature value alongside the first, so the old
                // value is removed before adding the new one. SignatureVersion and Idempotence-Key
                // stay as set.
                client.DefaultRequestHeaders.Remove("Signature");
                client.DefaultRequestHeaders.Add("Signature", signature);
                timeout = new CancellationTokenSource(TimeSpan.FromSeconds(40));
                try
                {
                    var httpResponse = await client.PostAsync(url, content);
                    result           = RegisterResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                }
                catch (Exception ex)
                {
                    // Reports the retry failure through SendError. A failure with the timer
                    // already fired is reported only when full logging is enabled.
                    if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                        ApiDeliveryWorker.SendError("Ошибка при регистрации платежа", new string[] { $"{ClassName}.RegisterAsync", url, $"ex: {ex.Message}" });
                    return null;
                }
                finally
                {
                    timeout?.Dispose();
                }

                // A second AuthError, or a null result from Create, ends the method with null.
                if (result != null && result.ErrorCode != ErrorCode.AuthError)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Body of the register call. Utstamp comes from the base Request type and is refreshed
        /// before each attempt.
        /// </summary>
        public class RegisterRequest : ApiDeliveryWorker.Request
        {
            [JsonProperty("orderId")]
            public Guid OrderId { get; set; }

            [JsonProperty("orderRequest")]
            public OrderRequest OrderRequest { get; set; }

            [JsonProperty("isSaveCard")]
            public bool isSaveCard { get; set; }

            [JsonProperty("paymentKey")]
            public string paymentKey { get; set; }

            [JsonProperty("paymentSubtype")]
            public string paymentSubtype { get; set; }

            [JsonProperty("encryptedPaymentData")]
            public string encryptedPaymentData { get; set; }

            [JsonProperty("ipAddress")]
            public string ipAddress { get; set; }
        }

        /// <summary>
        /// Reply to the register call. It is built only through Create, which verifies the
        /// signature of successful replies.
        /// </summary>
        public class RegisterResponse
        {
            public static RegisterResponse Create(string content, string requestHeaders, System.Net.Http.Headers.HttpResponseHeaders headers)
            {
                // Empty content, an empty canonical string or missing headers yields null, and the
                // caller treats that as a failed attempt.
                if (UtilShared.IsNull(content) || UtilShared.IsNull(requestHeaders) || headers == null)
                    return null;

                try
                {
                    var result = JsonConvert.DeserializeObject<RegisterResponse>(content);

                    // Only Success replies are signature-checked; error replies are returned as
                    // parsed. errorCode is not marked Required here, so a body without it
                    // deserializes as 0 (Success) and therefore goes through the signature check.
                    if (result.ErrorCode == ErrorCode.Success)
                    {
                        // HttpHeaders.GetValues throws when the header is absent. The empty catch
                        // below turns a missing Signature into a null result.
                        var signature = headers?.GetValues("Signature")?.FirstOrDefault();
                        if (!UtilShared.CheckSignature(requestHeaders, content, signature))
                            return null;
                    }

                    return result;
                }
                catch { }

                return null;
            }

            [JsonProperty("errorCode")]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty("errorMessage")]
            public string ErrorMessage { get; set; }

            [JsonProperty("displayMessage")]
            public string DisplayMessage { get; set; }


            /// <summary>
            /// Has no JsonProperty attribute, so Json.NET fills it by matching the property name
            /// "config".
            /// </summary>
            public ConfigType Config { get; set; }
        }

        #endregion

        #region GetPaymentInfo

        /// <summary>
        /// Fetches the payment status for an order, with the same one-retry-on-AuthError flow as
        /// RegisterAsync. Each attempt is bounded by timeoutRequest seconds and by the caller's
        /// flow token. Cancellation of either source, or expiry of the timer, returns null without
        /// retrying.
        /// </summary>
        public static async Task<GetPaymentInfoResponse> GetPaymentInfoAync(Guid orderId, int timeoutRequest, CancellationToken tokenOnlinePayFlow)
        {
            var token = await ApiDeliveryWorker.GetTokenAsync();
            if (UtilShared.IsNull(token))
                return null;

            var url       = $"https://api.shopapp.example/api/1/onlinepay/getPaymentInfo?login=shopclient&orderId={orderId}";
            var headers   = $"{System.Net.WebRequestMethods.Http.Get}\n{url.Replace("http://", "").Replace("https://", "")}\n{ApiOnlinePayWorker.SignatureVersion}";

            // A GET has no body, so only the canonical string is signed. With no timestamp in it,
            // the signature stays valid for the retry and is not recomputed.
            var signature = UtilShared.SignRequest(headers);

            GetPaymentInfoResponse result = null;

            using (var client = new HttpClientCustom(TimeSpan.FromSeconds(timeoutRequest)))
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                client.DefaultRequestHeaders.Add("SignatureVersion", SignatureVersion);
                client.DefaultRequestHeaders.Add("Signature"       , signature);

                // Linking to tokenOnlinePayFlow lets the caller's cancellation abort the request.
                // CancelAfter adds the per-request limit. Example: with timeoutRequest = 15, the
                // GET is cancelled after 15 seconds unless the flow is cancelled first.
                var timeout = CancellationTokenSource.CreateLinkedTokenSource(tokenOnlinePayFlow);
                timeout.CancelAfter(TimeSpan.FromSeconds(timeoutRequest));
                try
                {
                    var httpResponse = await client.GetAsync(url, timeout.Token);
                    result           = GetPaymentInfoResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                }
                catch
                {
                    // IsCancellationRequested is true for both the timer and the caller's token,
                    // so neither leads to a retry.
                    if (timeout.IsCancellationRequested)
                        return null;

                    result = null;
                }
                finally
                {
                    timeout?.Dispose();
                }

                if (result != null)
                {
                    if (result.ErrorCode != ErrorCode.AuthError)
                        return result;

                    if (result.ErrorCode == ErrorCode.AuthError && UtilShared.IsNull(token = await ApiDeliveryWorker.GetTokenAsync(false)))
                        return null;
                }

                // Only the Authorization header changes for the retry. Signature and
                // SignatureVersion headers from the first attempt are reused.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // A fresh linked source is needed because the first one was disposed in the
                // finally block.
                timeout = CancellationTokenSource.CreateLinkedTokenSource(tokenOnlinePayFlow);
                timeout.CancelAfter(TimeSpan.FromSeconds(timeoutRequest));
                try
                {
                    var httpResponse = await client.GetAsync(url, timeout.Token);
                    result           = GetPaymentInfoResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                }
                catch (Exception ex)
                {
                    if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                        ApiDeliveryWorker.SendError("Ошибка при получении статуса платежа", new string[] { $"{ClassName}.GetPaymentInfoAync", url, $"ex: {ex.Message}" });
                    return null;
                }
                finally
                {
                    timeout?.Dispose();
                }

                if (result != null && result.ErrorCode != ErrorCode.AuthError)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Status reply. The raw state string is mapped to the State enum, and the info block
        /// carries payment details such as URL, post data and card data.
        /// </summary>
        public class GetPaymentInfoResponse
        {
            public static GetPaymentInfoResponse Create(string content, string requestHeaders, System.Net.Http.Headers.HttpResponseHeaders headers)
            {
                if (UtilShared.IsNull(content) || UtilShared.IsNull(requestHeaders) || headers == null)
                    return null;

                try
                {
                    var result = JsonConvert.DeserializeObject<GetPaymentInfoResponse>(content);

                    if (result.ErrorCode == ErrorCode.Success)
                    {
                        var signature = headers?.GetValues("Signature")?.FirstOrDefault();
                         if (!UtilShared.CheckSignature(requestHeaders, content, signature))
                            return null;
                    }

                    return result;
                }
                catch { }

                return null;
            }


            /// <summary>
            /// Required.Always makes Json.NET throw on a body without errorCode. Create catches
            /// that and returns null.
            /// </summary>
            [JsonProperty("errorCode", Required = Required.Always)]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty("errorMessage")]
            public string ErrorMessage { get; set; }

            [JsonProperty("displayMessage")]
            public string DisplayMessage { get; set; }

            /// <summary>
            /// Private, but Json.NET still fills it because it carries JsonProperty. Callers read
            /// it only through State.
            /// </summary>
            [JsonProperty("state")]
            private string status { get; set; }

            public State State
            {
                get
                {
                    // Matching is case-insensitive through ToLower. Example: "Payment.Succeeded"
                    // becomes "payment.succeeded" and maps to PaymentSuccess.
                    switch (status?.ToLower())
                    {
                        case "payment.new"    : return State.Processing;
                        case "payment.register" : return State.Processing;

                        case "payment.webview": return State.WebView;
                        case "payment.pending": return State.Processing;

                        // A held payment counts as a success, just like a completed one.
                        case "payment.holded"   : return State.PaymentSuccess;
                        case "payment.succeeded": return State.PaymentSuccess;

                        case "payment.canceled": return State.PaymentCanceled;

                        case "refund.new"     : return State.Processing;
                        case "refund.register"  : return State.Processing;
                        case "refund.pending" : return State.Processing;

                        case "refund.succeeded": return State.RefundSuccess;
                        case "refund.fail"     : return State.RefundFail;

                        // A null, missing or unrecognised state maps to PaymentFail, not
                        // Processing.
                        default: return State.PaymentFail;
                    }
                }
            }

            /// <summary>
            /// Unix timestamp sent by the server, read as a double so fractional seconds are kept.
            /// </summary>
            [JsonProperty("utstamp")]
            public double Tstamp { get; set; }

            [JsonProperty("paymentId")]
            public string PaymentId { get; set; }

            [JsonProperty("info")]
            public InfoType Info { get; set; }


            public ConfigType Config { get; set; }
        }

        /// <summary>
        /// Client-side view of a payment: in-progress server states collapse into Processing, and
        /// WebView marks the state in which Info carries a page to open.
        /// </summary>
        public enum State
        {
            Processing,
            WebView,
            PaymentSuccess,
            PaymentFail,
            PaymentCanceled,
            RefundSuccess,
            RefundFail
        }

        #endregion

        /// <summary>
        /// Numeric values must match the server's errorCode integers. 9999 is the value that
        /// triggers a token refresh and retry.
        /// </summary>
        public enum ErrorCode
        {
            Success       = 0,

            Error         = 1,
            CardBad       = 2,

            AuthError     = 9999
        }

        public enum ActionCode
        {
            None               =  0,

            Error              =  1,
            CardNoMoney        =  2,
            CardExpiried       =  3,
            CardNumberBad      =  4
        }

        /// <summary>
        /// Settings the server can return with register and status replies; the shown code only
        /// carries them.
        /// </summary>
        public class ConfigType
        {
            [JsonProperty("timeoutOnlinePayFlow")]
            public int TimeoutOnlinePayFlow { get; set; }

            [JsonProperty("timeoutRequest")]
            public int TimeoutRequest { get; set; }

            [JsonProperty("delayGetPaymentInfo")]
            public int DelayGetPaymentInfo { get; set; }

            [JsonProperty("hiddenUrlList")]
            public List<string> HiddenUrlList { get; set; }

            [JsonProperty("appUrlList")]
            public List<string> AppUrlList { get; set; }
        }

        /// <summary>
        /// Payment details inside a status reply. The card type arrives as a string and is exposed
        /// through the CardType enum.
        /// </summary>
        public class InfoType
        {
            [JsonProperty("url")]
            public string Url { get; set; }

            [JsonProperty("contentType")]
            public string ContentType { get; set; }

            [JsonProperty("postData")]
            public string PostData { get; set; }

            [JsonProperty("paymentKey")]
            public string PaymentKey { get; set; }

            [JsonProperty("pan")]
            public string Pan { get; set; }

            /// <summary>
            /// Private, but filled by Json.NET through its JsonProperty attribute; read only
            /// through CardType.
            /// </summary>
            [JsonProperty("cardType")]
            private string cardType { get; set; }

            public BankCardTypeEnum CardType
            {
                get
                {
                    // Compared against lowercased enum member names, so "VISA", "visa" and "Visa"
                    // all map to BankCardTypeEnum.VISA. Null becomes an empty string and falls
                    // through to Undefined.
                    var result = cardType?.ToLower() ?? string.Empty;

                    if (result == System.Enum.GetName(typeof(BankCardTypeEnum), BankCardTypeEnum.MasterCard).ToLower())
                        return BankCardTypeEnum.MasterCard;

                    if (result == System.Enum.GetName(typeof(BankCardTypeEnum), BankCardTypeEnum.VISA).ToLower())
                        return BankCardTypeEnum.VISA;

                    if (result == System.Enum.GetName(typeof(BankCardTypeEnum), BankCardTypeEnum.Mir).ToLower())
                        return BankCardTypeEnum.Mir;

                    return BankCardTypeEnum.Undefined;
                }
            }

            [JsonProperty("bankName")]
            public string BankName { get; set; }
        }

        #region Cancel

        /// <summary>
        /// Cancels the payment for an order, with the same two-attempt, refresh-on-AuthError flow
        /// as RegisterAsync. The body holds only the order id and a timestamp.
        /// </summary>
        public static async Task<CancelResponse> CancelAsync(Guid orderId)
        {
            var token = await ApiDeliveryWorker.GetTokenAsync();
            if (UtilShared.IsNull(token))
                return null;

            var url = "https://api.shopapp.example/api/1/onlinepay/cancel?login=shopclient";

            var post = new CancelRequest();
            post.OrderId    = orderId;
            post.Utstamp    = UtilShared.GetUnixTimeStamp();

            var json      = UtilShared.Serialized(post);
            var content   = new System.Net.Http.StringContent(json, Encoding.UTF8, "application/json");

            var headers   = $"{System.Net.WebRequestMethods.Http.Post}\n{url.Replace("http://", "").Replace("https://", "")}\n{SignatureVersion}";
            var signature = UtilShared.SignRequest(headers, json);

            CancelResponse result = null;
            using (var client = new HttpClientCustom(TimeSpan.FromSeconds(40)))
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                client.DefaultRequestHeaders.Add("SignatureVersion" , SignatureVersion);
                client.DefaultRequestHeaders.Add("Signature"        , signature);
                // Same idempotence key as RegisterAsync, so for a given order the register and
                // cancel calls send the same key value, each to its own URL.
                client.DefaultRequestHeaders.Add("Idempotence-Key"  , orderId.ToString());

                var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(40));
                try
                {
                    var httpResponse = await client.PostAsync(url, content);
                    result           = CancelResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                }
                catch
                {
                    if (timeout.IsCancellationRequested)
                        return null;

                    result = null;
                }
                finally
                {
                    timeout?.Dispose();
                }

                if (result != null)
                {
                    if (result.ErrorCode != ErrorCode.AuthError)
                        return result;

                    if (result.ErrorCode == ErrorCode.AuthError && UtilShared.IsNull(token = await ApiDeliveryWorker.GetTokenAsync(false)))
                        return null;
                }

                // Re-stamping changes the body, so the signature and the Signature header are
                // rebuilt before the retry.
                post.Utstamp  = UtilShared.GetUnixTimeStamp();

                json          = UtilShared.Serialized(post);
                signature     = UtilShared.SignRequest(headers, json);

                content       = new System.Net.Http.StringContent(json, Encoding.UTF8, "application/json");

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                client.DefaultRequestHeaders.Remove("Signature");
                client.DefaultRequestHeaders.Add("Signature", signature);
                timeout = new CancellationTokenSource(TimeSpan.FromSeconds(40));
                try
                {
                    var httpResponse = await client.PostAsync(url, content);
                    result           = CancelResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                }
                catch (Exception ex)
                {
                    // The logged details include the request body, read back from the content that
                    // was sent.
                    if (!timeout.IsCancellationRequested || AppConfig.External.LoggingFullEnable)
                        ApiDeliveryWorker.SendError("Ошибка при получении отмене платежа", new string[] { $"{ClassName}.CancelAsync", url, await content.ReadAsStringAsync(), $"ex: {ex.Message}" });
                    return null;
                }
                finally
                {
                    timeout?.Dispose();
                }


                if (result != null && result.ErrorCode != ErrorCode.AuthError)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Cancel body. Utstamp comes from the base Request type.
        /// </summary>
        public class CancelRequest : ApiDeliveryWorker.Request
        {
            [JsonProperty("orderId")]
            public Guid OrderId { get; set; }
        }

        /// <summary>
        /// Reply to the cancel call. Unlike RegisterResponse it has no Config.
        /// </summary>
        public class CancelResponse
        {
            [JsonProperty("errorCode", Required = Required.Always)]
            public ErrorCode ErrorCode { get; set; }

            [JsonProperty("errorMessage")]
            public string ErrorMessage { get; set; }

            [JsonProperty("displayMessage")]
            public string DisplayMessage { get; set; }

            /// <summary>
            /// Same checks as the other Create factories: null on missing input, on unparseable
            /// JSON, or on a Success reply whose Signature header is absent or does not verify
            /// against the request description and raw body.
            /// </summary>
            public static CancelResponse Create(string content, string requestHeaders, System.Net.Http.Headers.HttpResponseHeaders headers)
            {
                if (UtilShared.IsNull(content) || UtilShared.IsNull(requestHeaders) || headers == null)
                    return null;

                try
                {
                    var result = JsonConvert.DeserializeObject<CancelResponse>(content);

                    if (result.ErrorCode == ErrorCode.Success)
                    {
                        var signature = headers?.GetValues("Signature")?.FirstOrDefault();
                        if (!UtilShared.CheckSignature(requestHeaders, content, signature))
                            return null;
                    }

                    return result;
                }
                catch { }

                return null;
            }
        }

        #endregion
    }
}
