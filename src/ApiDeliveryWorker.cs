/*
 * Calls a delivery HTTP API with signed requests: it reads order info, order lists and review
 * questions, and it posts order reviews, general reviews, push-token changes and error reports.
 * Every request method gets a token with GetTokenAsync(true) and builds a URL on a fixed host with
 * API version 1 and a fixed login. It signs the method, the URL without its scheme and
 * SignatureVersion, joined by newlines, with UtilShared.SignRequest; POST requests also sign the
 * JSON body. It then sends Bearer, SignatureVersion and Signature headers through one
 * HttpClientCustom. After a failed first attempt one more is made, with a token from
 * GetTokenAsync(false) after an AuthError reply, though some methods stop at once on an Error
 * code. Results come back as null or false, and second-attempt exceptions go to SendError, which
 * posts through DoSendErrorAsync and falls back to email via ApiEmailWorker.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Reflection;
using Android.OS;
using System.Net.Http.Headers;

namespace LanviZa
{
    public static partial class ApiDeliveryWorker
    {
        #region Запись с информацией по счету и по оплатам

        /// <summary>
        /// Получить с API запись с информацией по заказу
        /// </summary>
        /// <param name="orderId">ID заказа</param>
        /// <param name="timeoutRequest">Время действия запроса, в секундах</param>
        /// <param name="tokenOrderCreateFlow">Токен отмены выполнения запроса облака</param>
        /// <returns>Ответ от сервера</returns>
        public static async Task<GetOrderInfoResponse> GetOrderInfo2Async(Guid orderId, int timeoutRequest = 0, CancellationToken tokenOrderCreateFlow = default)
        {
            // получить токен
            string token = await GetTokenAsync(true);
            // GetOrderInfo2Async makes at most two GET calls for one order and returns the parsed
            // reply or null. A missing token ends the call before any URL is built or any request
            // is sent. timeoutRequest is counted in seconds; a value of 0 is replaced by
            // RequestTimeout / 1000, an integer division, so 2500 becomes 2 seconds and 15000
            // becomes 15.
            if (UtilShared.IsNull(token))
                return null;

            // подготовить параметры запроса
            string url = string.Format("{0}/api/{1}/getOrderInfo2?login={2}&orderId={3}", "https://api.lanviza.example", "1", "gallator", orderId);

            // заголовок
            string headers = string.Format("{0}\n{1}\n{2}", "GET", url.Replace("http://", "").Replace("https://", ""), SignatureVersion);

            // подпись запроса
            string signature = UtilShared.SignRequest(headers);

            // получить таймаут ответа сервера
            if (timeoutRequest == 0) timeoutRequest = AppSettings.Delivery.RequestTimeout / 1000;


            // отправить запрос
            GetOrderInfoResponse result = null;
            {
                // One client serves both attempts, so the headers added below are sent twice. The
                // signed string here is "GET", the scheme-less URL with its query and
                // SignatureVersion, joined by newlines. It does not depend on the token, so the
                // signature computed above stays valid for the retry and is never recomputed in
                // this method.
                using (HttpClientCustom client = new HttpClientCustom(TimeSpan.FromSeconds(timeoutRequest)))
                {
                    // Only Authorization is replaced before the second attempt; SignatureVersion
                    // and Signature keep the values added here.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    client.DefaultRequestHeaders.Add("SignatureVersion", SignatureVersion);
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutRequest));

                    // отправить запрос
                    HttpResponseMessage httpResponse;
                    // The token of this CancellationTokenSource is not passed to GetAsync. The
                    // source works as a clock: the catch block reads IsCancellationRequested,
                    // which turns true once the same number of seconds has elapsed since it was
                    // created.
                    string httpResult;
                    // Any exception from sending, reading the body or GetOrderInfoResponse.Create
                    // lands in the catch. If the clock has run out the method returns null at
                    // once. Otherwise result is left null and control goes on to the second
                    // attempt with the same token.
                    try
                    {
                        httpResponse = await client.GetAsync(url);
                        httpResult = await httpResponse.Content.ReadAsStringAsync();
                        // Create gets the raw body, the signed string and the response headers;
                        // its ErrorCode decides every branch that follows.
                        result = GetOrderInfoResponse.Create(httpResult, headers, httpResponse.Headers);
                    }
                    catch
                    {
                        // если не вышел таймаут, то может быть ошибка сервера
                        if (timeout.IsCancellationRequested == false)
                            result = null;
                        else
                            return null;
                    }
                    finally
                    {
                        // The clock is disposed on every path; a new one is created for the second
                        // attempt.
                        timeout?.Dispose();
                    }

                    // A null result means the first attempt threw before the clock ran out, or
                    // Create returned null. Either way no branch below returns, and the retry uses
                    // the unchanged token.
                    if (result != null)
                    {
                        // Any code but AuthError, Error included, is handed back to the caller as
                        // is. So here, unlike GetOrderListAsync, an Error reply is never retried.
                        if (result.ErrorCode != ErrorCode.AuthError)
                            return result;

                        // An AuthError reply fetches a token with false; an empty value ends the
                        // call with null.
                        if (result.ErrorCode == ErrorCode.AuthError)
                        {
                            token = await GetTokenAsync(false);
                            if (UtilShared.IsNull(token))
                                return null;
                        }
                    }

                    // This is the same test as the block above, so after AuthError
                    // GetTokenAsync(false) runs a second time, and the token from this call is the
                    // one set on the client.
                    if (result != null && result.ErrorCode == ErrorCode.AuthError)
                    {
                        // второй раз получить токен
                        token = await GetTokenAsync(false);
                        if (UtilShared.IsNull(token))
                            return null;
                    }

                    // установить токен для запроса
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    // создать таймаут
                    timeout = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutRequest));

                    // отправить запрос
                    try
                    {
                        // This is the last attempt, with the same URL and signature and a new
                        // token only after AuthError.
                        httpResponse = await client.GetAsync(url);
                        string httpResult2 = await httpResponse.Content.ReadAsStringAsync();
                        result = GetOrderInfoResponse.Create(httpResult2, headers, httpResponse.Headers);
                    }
                    catch (Exception exh2)
                    {
                        // прочее
                        if (timeout.IsCancellationRequested == false || AppConfig.External.LoggingFullEnable)
                            SendError("Ошибка при получении информации о заказе", string.Format("{0}.GetOrderInfoAsync", ClassName), url, $"ex: {exh2.Message}");
                        // A failure is reported when the clock had not run out or full logging is
                        // on. Those calls bind to SendError(subject, params values), because a
                        // string cannot fill the private overload's int httpStatusCode. So the
                        // method label, URL and message become report lines and the report's Code
                        // stays null.
                        return null;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }
                    // After the retry, any non-null reply other than AuthError is returned,
                    // including Error.
                    if (result != null && result.ErrorCode != ErrorCode.AuthError)
                        return result;
                }
            }
            // A second AuthError and a null parsed reply both end here, so callers cannot tell
            // them apart from a timeout.
            return null;
        }


        /// <summary>
        /// Получить список заказов на приготовление
        /// </summary>
        /// <param name="customerId">ID гостя, может быть null</param>
        /// <param name="phone">Телефон гостя, может быть null</param>
        /// <returns>Ответ</returns>
        public static async Task<GetOrderListResponse> GetOrderListAsync(Guid customerId, string phone)
        {
            // получить токен
            string token = await GetTokenAsync(true);
            // GetOrderListAsync fetches the orders of a guest by ID and phone in up to two GET
            // attempts and returns the reply only when its ErrorCode is Ok. The phone is
            // URL-encoded into the query, so "a b+c" becomes "a+b%2bc". A null phone gives an
            // empty phone= value, since UrlEncode returns null and string.Format writes null as
            // empty.
            if (UtilShared.IsNull(token))
                return null;

            // подготовить параметры запроса
            string url = string.Format("{0}/api/{1}/getOrderList?login={2}&customerId={3}&phone={4}", "https://api.lanviza.example", "1", "gallator", customerId, HttpUtility.UrlEncode(phone));

            // заголовок
            string headers = string.Format("{0}\n{1}\n{2}", "GET", url.Replace("http://", "").Replace("https://", ""), SignatureVersion);

            // подпись запроса
            string signature = UtilShared.SignRequest(headers);

            // отправить запрос
            GetOrderListResponse result = null;
            {
                // RequestTimeout is passed here as is, without the division by 1000 done in
                // GetOrderInfo2Async; the CancellationTokenSource below reads that int as
                // milliseconds.
                using (HttpClientCustom client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
                {
                    // These headers are set once and apply to both GETs; only Authorization
                    // changes before the retry.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    client.DefaultRequestHeaders.Add("SignatureVersion", SignatureVersion);
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    var timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    HttpResponseMessage httpResponse;
                    string httpResult;
                    // As in GetOrderInfo2Async, a past-deadline exception returns null at once,
                    // and an earlier one leaves result null and leads to the retry.
                    try
                    {
                        httpResponse = await client.GetAsync(url);
                        httpResult = await httpResponse.Content.ReadAsStringAsync();
                        result = GetOrderListResponse.Create(httpResult, headers, httpResponse.Headers);
                    }
                    catch
                    {
                        // если не вышел таймаут, то может быть ошибка сервера
                        if (timeout.IsCancellationRequested == false)
                            result = null;
                        else
                            return null;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }

                    // ошибка сервера, нет смысла делать запрос еще раз
                    if (result != null && result.ErrorCode == ErrorCode.Error)
                        return null;

                    // есть ответ
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return result;

                    // Only codes other than Ok and Error get this far. AuthError fetches a token
                    // with false, and a null result or any other code retries with the current
                    // token.
                    if (result != null && result.ErrorCode == ErrorCode.AuthError)
                    {
                        token = await GetTokenAsync(false);
                        if (UtilShared.IsNull(token))
                            return null;
                    }

                    // установить токен для запроса
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    // создать таймаут
                    timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    try
                    {
                        // The retry reuses the signed string and the Signature header from the
                        // first GET, since neither depends on the token.
                        httpResponse = await client.GetAsync(url);
                        result = GetOrderListResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                    }
                    catch (Exception exh2)
                    {
                        // прочее
                        if (timeout.IsCancellationRequested == false || AppConfig.External.LoggingFullEnable)
                            SendError("Ошибка при получении списка заказов гостя", string.Format("{0}.GetOrderListAsync", ClassName), url, $"ex: {exh2.Message}");
                        // The report is skipped only when the clock had already run out and full
                        // logging is off; null is returned either way.
                        return null;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }
                    // After the retry only Ok is success; a second AuthError, Error or a null
                    // parse ends in null.
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return result;
                }
            }
            return null;
        }



        /// <summary>
        /// Сделать запрос на список вопросов для отзывов о сделанной пользователем доставке
        /// </summary>
        /// <returns>Список вопросов для отзыва</returns>
        public static async Task<List<ReviewQuestionItem>> GetReviewQuestionListAsync()
        {
            // получить токен
            string token = await GetTokenAsync(true);
            // GetReviewQuestionListAsync loads the review questions with the same two-attempt GET
            // pattern as GetOrderListAsync. It returns the ReviewQuestionList taken from an Ok
            // reply, not the reply itself, or null on every other outcome, a missing token
            // included.
            if (UtilShared.IsNull(token))
                return null;

            // подготовить параметры запроса
            string url = string.Format("{0}/api/{1}/getReviewQuestionList?login={2}", "https://api.lanviza.example", "1", "gallator");

            // заголовок
            string headers = string.Format("{0}\n{1}\n{2}", "GET", url.Replace("http://", "").Replace("https://", ""), SignatureVersion);

            // подпись запроса
            string signature = UtilShared.SignRequest(headers);

            // отправить запрос
            GetReviewListResponse result = null;
            {
                using (HttpClientCustom client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    client.DefaultRequestHeaders.Add("SignatureVersion", SignatureVersion);
                    // The Signature header holds the signature of the fixed GET string and stays
                    // valid for both attempts.
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    var timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    HttpResponseMessage httpResponse;
                    string httpResult;
                    // An exception before the deadline leaves result null so that the retry below
                    // runs; one after the deadline ends the call with null.
                    try
                    {
                        httpResponse = await client.GetAsync(url);
                        httpResult = await httpResponse.Content.ReadAsStringAsync();
                        // GetReviewListResponse wraps the question list; each Ok exit returns only
                        // its ReviewQuestionList.
                        result = GetReviewListResponse.Create(httpResult, headers, httpResponse.Headers);
                    }
                    catch
                    {
                        // если не вышел таймаут, то может быть ошибка сервера
                        if (timeout.IsCancellationRequested == false)
                            result = null;
                        else
                            return null;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }

                    // ошибка сервера, нет смысла делать запрос еще раз
                    if (result != null && result.ErrorCode == ErrorCode.Error)
                        return null;

                    // есть ответ
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return result.ReviewQuestionList;

                    // AuthError swaps in a token fetched with false; a null result or an unlisted
                    // code retries with the old token.
                    if (result != null && result.ErrorCode == ErrorCode.AuthError)
                    {
                        token = await GetTokenAsync(false);
                        if (UtilShared.IsNull(token))
                            return null;
                    }

                    // установить токен для запроса
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    // создать таймаут
                    timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    try
                    {
                        httpResponse = await client.GetAsync(url);
                        // Any exception here, from the POST-less GET, from reading the body or
                        // from Create, is caught and reported below.
                        result = GetReviewListResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                    }
                    catch (Exception exh2)
                    {
                        // прочее
                        if (timeout.IsCancellationRequested == false || AppConfig.External.LoggingFullEnable)
                            SendError("Ошибка при получении вопросов для отзыва клиента о сделанной доставке", string.Format("{0}.GetReviewListAsync", ClassName), url, $"ex: {exh2.Message}");
                        // The report label names GetReviewListAsync; the label text is passed
                        // through as a report line.
                        return null;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }
                    // Only an Ok reply on the retry yields the list.
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return result.ReviewQuestionList;
                }
            }
            return null;
        }


        /// <summary>
        /// Оставить отзыв клиента о сделанной доставке
        /// </summary>
        /// <param name="reviewOrderOpinion">Состояние отзыва</param>
        /// <returns>Ответ</returns>
        public static async Task<bool> SendReviewOrderAsync(ReviewOrderOpinion reviewOrderOpinion)
        {
            // получить токен
            string token = await GetTokenAsync(true);
            // SendReviewOrderAsync posts a delivery review and returns true only for an Ok reply.
            // The caller's reviewOrderOpinion is changed: its Utstamp is set here and again before
            // the retry, so the object keeps the last timestamp sent.
            if (UtilShared.IsNull(token))
                return false;

            // ссылка
            string url = string.Format("{0}/api/{1}/sendReviewOrder?login={2}", "https://api.lanviza.example", "1", "gallator");

            // отправляемые данные
            reviewOrderOpinion.Utstamp = UtilShared.GetUnixTimeStamp();
            // The signature covers the signed string plus this exact JSON, so the body must not
            // change between signing and sending.
            string json = UtilShared.Serialized(reviewOrderOpinion);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            // заголовок
            string headers = string.Format("{0}\n{1}\n{2}", "POST", url.Replace("http://", "").Replace("https://", ""), SignatureVersion);

            // подпись запроса
            string signature = UtilShared.SignRequest(headers, json);

            // отправить запрос
            DeliveryResponse result = null;
            {
                using (HttpClientCustom client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    client.DefaultRequestHeaders.Add("SignatureVersion", SignatureVersion);
                    // For POST the Signature header depends on the body, which is why it is
                    // replaced before the retry below, unlike in the GET methods.
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    var timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    try
                    {
                        // A null result after this call means an exception before the deadline or
                        // a null from DeliveryResponse.Create.
                        HttpResponseMessage httpResponse = await client.PostAsync(url, content);
                        result = DeliveryResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                    }
                    catch
                    {
                        // если не вышел таймаут, то может быть ошибка сервера
                        if (timeout.IsCancellationRequested == false)
                            result = null;
                        else
                            return false;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }

                    // ошибка сервера, нет смысла делать запрос еще раз
                    if (result != null && result.ErrorCode == ErrorCode.Error)
                        return false;

                    // есть ответ
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return true;

                    // AuthError requests a token with false; other non-Ok, non-Error codes and a
                    // null result retry with the old token.
                    if (result != null && result.ErrorCode == ErrorCode.AuthError)
                    {
                        token = await GetTokenAsync(false);
                        if (UtilShared.IsNull(token))
                            return false;
                    }

                    // A fresh Unix timestamp changes the JSON. So the body is serialized again,
                    // signed again and wrapped in a new StringContent in that order, since each
                    // step uses the previous one's output.
                    reviewOrderOpinion.Utstamp = UtilShared.GetUnixTimeStamp();
                    json = UtilShared.Serialized(reviewOrderOpinion);
                    signature = UtilShared.SignRequest(headers, json);
                    content = new StringContent(json, Encoding.UTF8, "application/json");

                    // установить токен для запроса
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // HttpHeaders.Add appends a value to an existing header, so the old Signature
                    // is removed first; the header then holds only the value that matches the new
                    // body.
                    client.DefaultRequestHeaders.Remove("Signature");
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    try
                    {
                        HttpResponseMessage httpResponse = await client.PostAsync(url, content);
                        result = DeliveryResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                    }
                    catch (Exception exh2)
                    {
                        // прочее
                        if (timeout.IsCancellationRequested == false || AppConfig.External.LoggingFullEnable)
                            SendError("Не удалось оставить отзыв клиента доставки", string.Format("{0}.SendDeliveryOpinionAsync", ClassName), url, $"{content.ReadAsStringAsync().Result}", $"ex: {exh2.Message}");
                        // The report includes the JSON body, read back from content, before false
                        // is returned.
                        return false;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }
                    // Only Ok on the retry gives true; false covers a missing token, a timeout,
                    // Error and a second failed reply.
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region Прочее

        /// <summary>
        /// Выполнить отправку ошибки в API доставки
        /// </summary>
        /// <param name="errorApp">Описание ошибки</param>
        private static async Task<bool> DoSendErrorAsync(ErrorApp errorApp)
        {
            // получить токен
            string token = await GetTokenAsync(true);
            // DoSendErrorAsync posts an ErrorApp to the sendError endpoint and returns true only
            // for an Ok reply. SendError calls it as the first channel, and its own failures are
            // never passed to SendError, which would call this method again.
            if (UtilShared.IsNull(token))
                return false;

            // ссылка
            string url = string.Format("{0}/api/{1}/sendError?login={2}", "https://api.lanviza.example", "1", "gallator");

            // отправляемые данные
            errorApp.Utstamp = UtilShared.GetUnixTimeStamp();
            // Utstamp is written into the caller's ErrorApp before serializing, so the email
            // fallback in SendError lists the value that was sent.
            string json = UtilShared.Serialized(errorApp);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            // заголовок
            string headers = string.Format("{0}\n{1}\n{2}", "POST", url.Replace("http://", "").Replace("https://", ""), SignatureVersion);

            // подпись запроса
            string signature = UtilShared.SignRequest(headers, json);

            // отправить запрос
            DeliveryResponse result = null;
            {
                using (HttpClientCustom client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    client.DefaultRequestHeaders.Add("SignatureVersion", SignatureVersion);
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    var timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    HttpResponseMessage httpResponse;
                    string httpResult;
                    // Before the deadline an exception leaves result null and leads to the retry;
                    // after it, false is returned at once.
                    try
                    {
                        httpResponse = await client.PostAsync(url, content);
                        httpResult = await httpResponse.Content.ReadAsStringAsync();
                        result = DeliveryResponse.Create(httpResult, headers, httpResponse.Headers);
                    }
                    catch
                    {
                        // если не вышел таймаут, то может быть ошибка сервера
                        if (timeout.IsCancellationRequested == false)
                            result = null;
                        else
                            return false;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }
                    // There is no early exit on Error here: any reply but Ok, including Error and
                    // null, gets one retry.
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return true;

                    // AuthError fetches a token with false, and an empty one gives false.
                    if (result != null && result.ErrorCode == ErrorCode.AuthError)
                    {
                        // второй раз получить токен
                        token = await GetTokenAsync(false);
                        if (UtilShared.IsNull(token))
                            return false;
                    }

                    // каждый раз заново делать подпись
                    errorApp.Utstamp = UtilShared.GetUnixTimeStamp();
                    // The order is re-stamp, re-serialize, then re-sign, because the timestamp
                    // changes the JSON and the JSON changes the signature.
                    json = UtilShared.Serialized(errorApp);
                    content = new StringContent(json, Encoding.UTF8, "application/json");
                    signature = UtilShared.SignRequest(headers, json);

                    // установить токен для отправки
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // Remove comes first so that the header carries only the new signature.
                    client.DefaultRequestHeaders.Remove("Signature");
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    try
                    {
                        httpResponse = await client.PostAsync(url, content);
                        httpResult = await httpResponse.Content.ReadAsStringAsync();
                        result = DeliveryResponse.Create(httpResult, headers, httpResponse.Headers);
                    }
                    catch
                    {
                        // вернуть необработанный код ошибки
                        if (timeout.IsCancellationRequested == false || AppConfig.External.LoggingFullEnable)
                            return false;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }

                    // If the retry threw after the deadline with full logging off, the catch does
                    // not return. result then keeps the first attempt's non-Ok value or null, this
                    // check fails and false is returned.
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Отправить email при ошибке или отсутствии соединения в фоне
        /// </summary>
        /// <param name="subject">Тема</param>
        /// <param name="code">Код ошибки</param>
        /// <param name="httpStatusCode">HTTP-код</param>
        /// <param name="values">Значения, которые попадают в email</param>
        private static async void SendError(string subject, string code = null, int httpStatusCode = 0, params string[] values)
        {
            // получить описание ошибки
            string valueDescription = string.Empty;
            // Each value becomes one line: Windows line breaks turn into <br>, and a <br> ends
            // every item, so values ["a\r\nb", "c"] give "a<br>b<br>c<br>". A null item makes
            // Replace throw.
            foreach (string item in values)
                valueDescription += $"{item.Replace("\r\n", "<br>")}<br>";

            // подготовить данные для API
            ErrorApp errorApp = new ErrorApp
            {
                Subject = subject,
                Message = valueDescription,
                Code = code,
                HttpStatusCode = httpStatusCode,
                AppName = AppConfigMain.ApplicationName,
                AppVersion = AppSettings.Version,
                AppPlatform = AppConstant.PlatformName,
                Region = AppSettings.Region,
                CityId = AppSettings.CityId,
                CityName = AppSettings.CityName,
                DbIsInit = AppSettings.DbIsInit,
                Login = "gallator",
                OwnerName = AppSettings.OwnerName,
                OwnerPhone = AppSettings.OwnerPhone,
                PackageName = "com.melvanor.dm.gallator",
            };

            // отправить в api доставки
            string deliveryException = null;
            // The API channel is tried only when AppConfig.External is set. True ends the method.
            // False or an exception goes on to the email path, and the exception message is kept
            // for the email body.
            if (AppConfig.External != null)
            {
                try
                {
                    // SendError is async void, so its callers return at this first await and never
                    // see the outcome.
                    bool res = await DoSendErrorAsync(errorApp);
                    if (res == true)
                        return;
                }
                catch (Exception exh)
                {
                    deliveryException = exh.Message;
                }
            }

            // предусловия
            if (code == "FromEmailHelper")
                return;

            // отправить через сторонний сервис
            valueDescription = string.Empty;
            // Calls tagged "FromEmailHelper" stop before this point and never produce an email.
            // The email body lists every public ErrorApp property except Message as "Name:
            // value<br>", writing "null" for null values.
            foreach (PropertyInfo p in errorApp.GetType().GetProperties())
                if (p != null && string.IsNullOrEmpty(p.Name) == false && p.Name != "Message")
                    valueDescription += $"{p.Name}: {p.GetValue(errorApp) ?? "null"}<br>";
            // The message lines come last, after a blank line, instead of inside the property
            // list.
            valueDescription += $"<br>{errorApp.Message}";
            // The delievryEx line is added only when DoSendErrorAsync threw; a plain false leaves
            // no trace. The email goes through the configured EmailServiceExternal, or the default
            // one when AppConfig.External is null.
            if (UtilShared.IsNotNull(deliveryException))
                valueDescription += $"<br><br>delieveryEx: {deliveryException}";

            // отправить
            ApiEmailWorker.Send(AppConfig.External == null ? AppConstant.Email.ConfigExternalDefault.EmailServiceExternal : AppConfig.External.EmailServiceExternal, errorApp.Subject, valueDescription);
        }

        /// <summary>
        /// Отправить email при ошибке
        /// </summary>
        /// <param name="subject">Тема</param>
        /// <param name="values">Просто строки</param>
        public static void SendErrorNoThrowEmail(string subject, params string[] values)
        {
            // Code "FromEmailHelper" makes SendError use the API channel only, so if
            // DoSendErrorAsync fails nothing is emailed. The call returns without waiting for the
            // send.
            SendError(subject, "FromEmailHelper", 0, values);
        }

        /// <summary>
        /// Отправить email при ошибке
        /// </summary>
        /// <param name="subject">Тема</param>
        /// <param name="values">Просто строки</param>
        public static void SendError(string subject, params string[] values)
        {
            // Code is null and the HTTP status is 0, so a failed API send falls back to email. The
            // call returns as soon as the async void target first awaits.
            SendError(subject, null, 0, values);
        }
        #endregion

        #region Работа с registrationId пользователя

        /// <summary>
        /// Обновить информацию о токенах PUSH-уведомлений
        /// </summary>
        /// <param name="phone">Телефон, обязательный параметр</param>
        /// <param name="addToken">Токен, который надо добавить, может быть null</param>
        /// <param name="removeToken">Токен, который надо удалить, может быть null</param>
        /// <returns>Ответ</returns>
        public static async Task<bool> UpdatePushTokenAsync(string phone, string addToken, string removeToken = null)
        {
            // получить токен
            string token = await GetTokenAsync(true);
            // UpdatePushTokenAsync adds and/or removes a push token for a phone through one signed
            // POST with up to two attempts and returns true only for an Ok reply. Like
            // DoSendErrorAsync, it retries on any non-Ok reply, Error included.
            if (UtilShared.IsNull(token))
                return false;

            // подготовить параметры запроса
            string url = string.Format("{0}/api/{1}/updatePushToken?login={2}", "https://api.lanviza.example", "1", "gallator");

            // отправляемые данные
            UpdatePushTokenRequest post = new UpdatePushTokenRequest
            {
                Phone = phone,
                AddToken = addToken,
                RemoveToken = removeToken,
                Utstamp = UtilShared.GetUnixTimeStamp()
            };
            // The request object is kept so its Utstamp can be renewed for the retry without
            // building it again.
            string json = UtilShared.Serialized(post);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            // заголовок
            string headers = string.Format("{0}\n{1}\n{2}", "POST", url.Replace("http://", "").Replace("https://", ""), SignatureVersion);

            // подпись запроса
            string signature = UtilShared.SignRequest(headers, json);

            // отправить запрос
            DeliveryResponse result = null;
            {
                using (HttpClientCustom client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    client.DefaultRequestHeaders.Add("SignatureVersion", SignatureVersion);
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    var timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    try
                    {
                        HttpResponseMessage httpResponse = await client.PostAsync(url, content);
                        // A null result here leads to the retry, unless the deadline had passed,
                        // in which case false is returned.
                        result = DeliveryResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                    }
                    catch
                    {
                        // если не вышел таймаут, то может быть ошибка сервера
                        if (timeout.IsCancellationRequested == false)
                            result = null;
                        else
                            return false;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return true;

                    // AuthError fetches a token with false, and an empty one ends with false.
                    if (result != null && result.ErrorCode == ErrorCode.AuthError)
                    {
                        // второй раз получить токен
                        token = await GetTokenAsync(false);
                        if (UtilShared.IsNull(token))
                            return false;
                    }

                    // каждый раз заново делать подпись
                    post.Utstamp = UtilShared.GetUnixTimeStamp();
                    // A new timestamp means new JSON and a new signature, so the signed data
                    // matches the body actually sent.
                    json = UtilShared.Serialized(post);
                    signature = UtilShared.SignRequest(headers, json);
                    content = new StringContent(json, Encoding.UTF8, "application/json");

                    // установить токен для запроса
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // Remove, then Add, so that Signature holds a single value.
                    client.DefaultRequestHeaders.Remove("Signature");
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    try
                    {
                        HttpResponseMessage httpResponse = await client.PostAsync(url, content);
                        result = DeliveryResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                    }
                    catch (Exception exh2)
                    {
                        // прочее
                        if (timeout.IsCancellationRequested == false || AppConfig.External.LoggingFullEnable)
                            SendError("Ошибка при обновлении PUSH-токена", string.Format("{0}.UpdatePushTokenAsync", ClassName), url, $"{content.ReadAsStringAsync().Result}", $"ex: {exh2.Message}");
                        // The report carries the request body, read back from content, and false
                        // follows.
                        return false;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }
                    // True only for Ok on the retry; a second failure falls through to false.
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return true;
                }
            }
            return false;
        }
        #endregion
        #region Работа с отзывами

        /// <summary>
        /// Отправить отзыв
        /// </summary>
        /// <param name="phone">Телефон, может быть null</param>
        /// <param name="name">Имя отзывающегося, может быть null</param>
        /// <param name="rate">Оценка отзыва от 1 до 5</param>
        /// <param name="text">Текст отзыва</param>
        /// <param name="image64List">Список отзывов, может быть null</param>
        /// <returns>Ответ от сервера API</returns>
        public static async Task<bool> SendReviewAsync(string phone, string name, int rate, string text, List<string> image64List)
        {
            // получить токен
            string token = await GetTokenAsync(true);
            // SendReviewAsync posts a review with rate, text, optional phone and name, and a list
            // of base64 strings. It returns true only for an Ok reply, and like
            // SendReviewOrderAsync it gives up without retry on Error. rate is sent as given, with
            // no range check here.
            if (UtilShared.IsNull(token))
                return false;

            // подготовить параметры запроса
            string url = string.Format("{0}/api/{1}/sendReview?login={2}", "https://api.lanviza.example", "1", "gallator");

            // запрос
            SendReviewRequest post = new SendReviewRequest { Phone = phone, Name = name, Rate = rate, Text = text, Image64List = image64List, Utstamp = UtilShared.GetUnixTimeStamp() };
            // All fields, the base64 list included, go into the signed JSON; Utstamp is the only
            // field that changes between attempts.
            string json = UtilShared.Serialized(post);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            // заголовок
            string headers = string.Format("{0}\n{1}\n{2}", "POST", url.Replace("http://", "").Replace("https://", ""), SignatureVersion);

            // подпись запроса
            string signature = UtilShared.SignRequest(headers, json);

            // отправить запрос
            DeliveryResponse result = null;
            {
                using (HttpClientCustom client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    client.DefaultRequestHeaders.Add("SignatureVersion", SignatureVersion);
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    var timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос
                    try
                    {
                        HttpResponseMessage httpResponse = await client.PostAsync(url, content);
                        // DeliveryResponse.Create reads the raw body; its ErrorCode picks among
                        // the exits below.
                        result = DeliveryResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                    }
                    catch
                    {
                        // если не вышел таймаут, то может быть ошибка сервера
                        if (timeout.IsCancellationRequested == false)
                            result = null;
                        else
                            return false;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }

                    // ошибка сервера, нет смысла делать запрос еще раз
                    if (result != null && result.ErrorCode == ErrorCode.Error)
                        return false;

                    // есть ответ
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return true;

                    // AuthError fetches a token with false; any other non-Ok, non-Error reply, or
                    // null, retries with the current token.
                    if (result != null && result.ErrorCode == ErrorCode.AuthError)
                    {
                        token = await GetTokenAsync(false);
                        if (UtilShared.IsNull(token))
                            return false;
                    }

                    // каждый раз заново делать подпись
                    post.Utstamp = UtilShared.GetUnixTimeStamp();
                    // The timestamp is renewed, then the JSON and the signature follow from it,
                    // and the new content carries that JSON.
                    json = UtilShared.Serialized(post);
                    signature = UtilShared.SignRequest(headers, json);
                    content = new StringContent(json, Encoding.UTF8, "application/json");

                    // установить токен для запроса
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // Remove before Add keeps exactly one Signature value, which matches the new
                    // body.
                    client.DefaultRequestHeaders.Remove("Signature");
                    client.DefaultRequestHeaders.Add("Signature", signature);

                    // создать таймаут
                    timeout = new CancellationTokenSource(AppSettings.Delivery.RequestTimeout);

                    // отправить запрос                            
                    try
                    {
                        HttpResponseMessage httpResponse = await client.PostAsync(url, content);
                        result = DeliveryResponse.Create(await httpResponse.Content.ReadAsStringAsync(), headers, httpResponse.Headers);
                    }
                    catch (Exception exh2)
                    {
                        // прочее
                        if (timeout.IsCancellationRequested == false || AppConfig.External.LoggingFullEnable)
                            SendError("Ошибка при отправке отзыва", string.Format("{0}.SendReviewAsync", ClassName), url, $"ex: {exh2.Message}");
                        // Unlike SendReviewOrderAsync, the report here leaves out the request
                        // body.
                        return false;
                    }
                    finally
                    {
                        timeout?.Dispose();
                    }
                    // Only Ok on the retry returns true; everything else reaches the final false.
                    if (result != null && result.ErrorCode == ErrorCode.Ok)
                        return true;
                }
            }
            return false;
        }

        #endregion
    }
}
