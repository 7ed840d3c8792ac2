/*
 * Drives online payment for the order form through events: registering in the cloud, polling the
 * payment state, showing the payment page in a WebView, and reporting the outcome through
 * OnComplete or OnError. After a successful registration IsCheckRequired stays true until
 * FinishByState or PaymentFinish clears it. This keeps the outcome from being reported twice when
 * the poll, the WebView callbacks and the form all try to finish. paymentId, tstamp and config are
 * updated from poll responses, and ctsPaymentFlow belongs to the running poll.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LanviZa
{
    /// <summary>
    /// Общая онлайн-оплата для формы отправки заказа (OrderSendForm): платеж регистрируется в облаке,
    /// форма оплаты открывается в WebView, состояние платежа опрашивается до оплаты, отказа или окончания времени
    /// </summary>
    public class OnlinePayHelper : IOnlinePayHelper
    {
        public event OnlinePayHelperEventList.EventOnError OnError;
        public event OnlinePayHelperEventList.EventOnComplete OnComplete;
        public event OnlinePayHelperEventList.EventForceWebViewLoadUrl ForceWebViewLoadUrl;
        public event OnlinePayHelperEventList.EventForceWebViewStopLoading ForceWebViewStopLoading;
        public event OnlinePayHelperEventList.EventForceStateToCard ForceStateToCard;
        public event OnlinePayHelperEventList.EventForceStateToProcess ForceStateToProcess;
        public event OnlinePayHelperEventList.EventForceStateToPayment ForceStateToWebView;

        public bool IsCheckRequired { get; private set; }

        private readonly string cardOnlineRebillId;
        private readonly bool saveCardOnline;
        private readonly OrderRequest orderRequest;

        private readonly Guid orderId;
        private string paymentId;
        private double? tstamp;
        private ApiOnlinePayWorker.ConfigType config;
        private CancellationTokenSource ctsPaymentFlow;

        public OnlinePayHelper(string description, decimal sum, string cardOnlineRebillId, bool saveCardOnline, OrderRequest orderRequest)
        {
            this.cardOnlineRebillId = cardOnlineRebillId;
            this.saveCardOnline = saveCardOnline;
            this.orderRequest = orderRequest;

            // Value throws when the order has no ExternalId.
            orderId = orderRequest.Order.ExternalId.Value;
        }

        /// <summary>
        /// Данные карты вводятся в форме приложения (без них платеж не регистрируется)
        /// </summary>
        protected virtual bool IsCardFormRequired => false;

        public async void Register(string cardHash = null)
        {
            // With no card hash, the card form is requested with a null message instead of
            // registering.
            if (cardHash == null && IsCardFormRequired)
            {
                ForceStateToCard?.Invoke(null);
                return;
            }

            await RegisterAsync(OnlinePaySubtypeEnum.BankCard, cardHash);
        }

        /// <summary>
        /// Google Pay path: the encrypted data goes to the cloud as payment data. True means
        /// registration was accepted and polling has started.
        /// </summary>
        public Task<bool> FinishAuthorize(string encryptedPaymentData)
        {
            return RegisterAsync(OnlinePaySubtypeEnum.GooglePay, encryptedPaymentData);
        }

        private async Task<bool> RegisterAsync(OnlinePaySubtypeEnum paymentSubtype, string encryptedPaymentData)
        {
            ForceStateToProcess?.Invoke();

            var response = await ApiOnlinePayWorker.RegisterAsync(orderId, orderRequest, saveCardOnline, cardOnlineRebillId, paymentSubtype, encryptedPaymentData);
            if (response == null)
            {
                OnError?.Invoke("Платеж банковской картой невозможен", false);
                return false;
            }

            // A rejected card sends the user back to the card form with a message rather than
            // raising OnError.
            if (response.ErrorCode == ApiOnlinePayWorker.ErrorCode.CardBad)
            {
                ForceStateToCard?.Invoke(response.DisplayMessage ?? "Проверьте правильность ввода карточных данных");
                return false;
            }

            if (response.ErrorCode != ApiOnlinePayWorker.ErrorCode.Success)
            {
                OnError?.Invoke(response.DisplayMessage ?? "Платеж банковской картой невозможен", false);
                return false;
            }

            config = response.Config;
            IsCheckRequired = true;
            // Not awaited: polling runs on, and RegisterAsync returns true as soon as it has
            // started.
            WaitPaymentAsync();
            return true;
        }

        private async void WaitPaymentAsync()
        {
            CancelTimerPaymentFlow();
            // The local reference keeps the check below tied to this poll, even after the field is
            // replaced or cleared.
            var cts = ctsPaymentFlow = new CancellationTokenSource();

            var info = await OnlinePayFlow.PollPaymentInfoAsync(orderId, config, cts.Token, ShowPaymentState);
            if (cts.IsCancellationRequested)
                return;

            // A null or error result does not decide the outcome. PaymentFinish(true) asks once
            // more and, if the payment is still unconfirmed, completes the order marked as
            // unconfirmed.
            if (info == null || info.ErrorCode != ApiOnlinePayWorker.ErrorCode.Success)
            {
                // время ожидания оплаты истекло или облако вернуло ошибку: результат проверяется еще раз
                await PaymentFinish(true);
                return;
            }

            FinishByState(info);
        }

        private void ShowPaymentState(ApiOnlinePayWorker.GetPaymentInfoResponse info)
        {
            // A response without an id or config keeps the earlier values.
            paymentId = info.PaymentId ?? paymentId;
            config = info.Config ?? config;

            // Any intermediate state other than WebView shows the progress state.
            if (info.State != ApiOnlinePayWorker.State.WebView)
            {
                ForceStateToProcess?.Invoke();
                return;
            }

            // The page is reloaded only when Tstamp changes, not on every poll that repeats it.
            if (tstamp == info.Tstamp)
                return;
            tstamp = info.Tstamp;

            if (UtilShared.IsNotNull(info.Info?.Url))
                ForceWebViewLoadUrl?.Invoke(info.Info.Url, info.Info.PostData, info.Info.ContentType);
            ForceStateToWebView?.Invoke();
        }

        private void FinishByState(ApiOnlinePayWorker.GetPaymentInfoResponse info)
        {
            // Cleared first so that any later PaymentFinish call returns at once.
            IsCheckRequired = false;
            paymentId = info.PaymentId ?? paymentId;

            if (info.State == ApiOnlinePayWorker.State.PaymentSuccess)
            {
                if (saveCardOnline)
                    OnlinePayFlow.SaveBankCard(info.Info);
                // The id falls back to the order id as text; true marks the payment as confirmed.
                OnComplete?.Invoke(paymentId ?? orderId.ToString(), true);
            }
            else
                OnError?.Invoke(info.DisplayMessage ?? "Платеж отклонен", info.State == ApiOnlinePayWorker.State.RefundFail);
        }

        /// <summary>
        /// Matching is by substring: the URL counts if it contains any HiddenUrlList entry. With no
        /// config or no list, nothing happens.
        /// </summary>
        public void OnPageStarted(string url)
        {
            // возврат со страницы оплаты
            if (url != null && config?.HiddenUrlList?.Any(x => url.Contains(x)) == true)
            {
                // Loading stops and the result is checked as a finished page, without awaiting the
                // task.
                ForceWebViewStopLoading?.Invoke();
                _ = PaymentFinish(true);
            }
        }

        public void OnPageFinished(string url)
        {
            // While a check is pending, a null URL or any finished page outside HiddenUrlList
            // brings back the WebView state.
            if (IsCheckRequired && (url == null || config?.HiddenUrlList?.Any(x => url.Contains(x)) != true))
                ForceStateToWebView?.Invoke();
        }

        /// <summary>
        /// Завершить оплату: result true — страница оплаты закрыта (или вышло время ожидания), иначе оплата прервана пользователем
        /// </summary>
        public async Task PaymentFinish(bool? result = null)
        {
            // Does nothing before registration succeeds or after the outcome has been reported.
            if (!IsCheckRequired)
                return;

            // The poll is stopped first so it cannot finish the payment alongside this check.
            CancelTimerPaymentFlow();
            ForceStateToProcess?.Invoke();

            // CancellationToken.None means this last check is not stopped by
            // CancelTimerPaymentFlow.
            var info = await ApiOnlinePayWorker.GetPaymentInfoAync(orderId, OnlinePayFlow.GetTimeoutRequest(config), CancellationToken.None);
            // Re-checked after the await, because another path may have finished the payment
            // meanwhile.
            if (!IsCheckRequired)
                return;

            if (info != null && info.ErrorCode == ApiOnlinePayWorker.ErrorCode.Success && OnlinePayFlow.IsFinalState(info.State))
            {
                FinishByState(info);
                return;
            }

            IsCheckRequired = false;
            paymentId = info?.PaymentId ?? paymentId;

            // Only result true completes the order unconfirmed. False or the default null cancels
            // the payment in the cloud and raises OnError.
            if (result == true)
            {
                // оплата не подтверждена облаком: заказ отправляется с отметкой о неподтвержденном платеже
                OnComplete?.Invoke(paymentId ?? orderId.ToString(), false);
                return;
            }

            await ApiOnlinePayWorker.CancelAsync(orderId);
            OnError?.Invoke("Оплата отменена", false);
        }

        public async Task<bool> RefundAsync(decimal sum)
        {
            // A refund is the same cancel request for the whole order. The result is false also
            // when there is no response.
            var response = await ApiOnlinePayWorker.CancelAsync(orderId);
            return response?.ErrorCode == ApiOnlinePayWorker.ErrorCode.Success;
        }

        public Task AddOrderNumberAsync(string iikoOrderNum)
        {
            return Task.CompletedTask;
        }

        public void CancelTimerPaymentFlow()
        {
            ctsPaymentFlow?.Cancel();
            // Clearing the field makes a repeated call do nothing.
            ctsPaymentFlow = null;
        }
    }
}
