/*
 * Runs an online payment flow against the cloud. Register, RestoreState and Cancel each start a
 * flow, and WaitPaymentAsync then polls the payment state through PollPaymentInfoAsync until it is
 * final. The public methods are async void, so results go out only through
 * OnOnlinePayStatusChanged. Starting a flow cancels the previous flow's token, so an older flow
 * resuming after an await returns without raising events. The config and isSaveCard fields are
 * shared by these steps, and the static helpers are also used by OnlinePayHelper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LanviZa
{
    /// <summary>
    /// Онлайн-оплата заказа через облако (регистрация, ожидание статуса, отмена)
    /// </summary>
    public class OnlinePayFlow
    {
        public delegate void EventOnlinePayStatusChanged(ApiOnlinePayWorker.State status, string message, string paymentId, double? tstamp, ApiOnlinePayWorker.InfoType info, ApiOnlinePayWorker.ConfigType config);
        public event EventOnlinePayStatusChanged OnOnlinePayStatusChanged;

        /// <summary>
        /// These fallbacks apply when config is null or its value is zero or less.
        /// </summary>
        private const int DefaultTimeoutOnlinePayFlow = 600; // сек
        private const int DefaultTimeoutRequest = 30;        // сек
        private const int DefaultDelayGetPaymentInfo = 3;    // сек

        private CancellationTokenSource ctsFlow;
        private ApiOnlinePayWorker.ConfigType config;
        private bool isSaveCard;

        public void RaiseEventStatusChanged(ApiOnlinePayWorker.State status, string message, string paymentId, double? tstamp, ApiOnlinePayWorker.InfoType info, ApiOnlinePayWorker.ConfigType config)
        {
            OnOnlinePayStatusChanged?.Invoke(status, message, paymentId, tstamp, info, config);
        }

        // Регистрация платежа и ожидание оплаты
        public async void Register(OrderRequest orderRequest, bool isSaveCard, string paymentKey, OnlinePaySubtypeEnum paymentSubtype, string encryptedPaymentData)
        {
            // Value throws when the order has no ExternalId, so the request must carry one.
            var orderId = orderRequest.Order.ExternalId.Value;
            this.isSaveCard = isSaveCard;
            // Saved before the network call so that RestoreState can find the request after a
            // restart.
            AppSettings.OnlinePaySavedState = new AppSettings.SavedState { OrderRequest = orderRequest };

            var token = StartFlow();
            var response = await ApiOnlinePayWorker.RegisterAsync(orderId, orderRequest, isSaveCard, paymentKey, paymentSubtype, encryptedPaymentData);
            // A newer flow started during the request ends this one silently.
            if (token.IsCancellationRequested)
                return;

            if (response == null || response.ErrorCode != ApiOnlinePayWorker.ErrorCode.Success)
            {
                RaiseEventStatusChanged(ApiOnlinePayWorker.State.PaymentFail, response?.DisplayMessage ?? "Не удалось зарегистрировать платеж", null, null, null, response?.Config);
                return;
            }

            config = response.Config;
            await WaitPaymentAsync(orderId, token);
        }

        // Продолжить ожидание оплаты после перезапуска приложения
        public async void RestoreState(Guid orderId)
        {
            var orderRequest = AppSettings.OnlinePaySavedState?.OrderRequest;
            // Card saving is inferred from the saved request. It is true only when RequestSource
            // equals the name of RequestSourceEnum.AddBankCard, and false when there is no saved
            // state.
            isSaveCard = orderRequest?.RequestSource == Enum.GetName(typeof(RequestSourceEnum), RequestSourceEnum.AddBankCard);

            await WaitPaymentAsync(orderId, StartFlow());
        }

        // Отмена платежа
        public async void Cancel(Guid orderId)
        {
            var token = StartFlow();
            var response = await ApiOnlinePayWorker.CancelAsync(orderId);
            if (token.IsCancellationRequested)
                return;

            if (response == null || response.ErrorCode != ApiOnlinePayWorker.ErrorCode.Success)
            {
                RaiseEventStatusChanged(ApiOnlinePayWorker.State.PaymentFail, response?.DisplayMessage ?? "Не удалось отменить платеж", null, null, null, null);
                return;
            }

            await WaitPaymentAsync(orderId, token);
        }

        private CancellationToken StartFlow()
        {
            ctsFlow?.Cancel();
            ctsFlow = new CancellationTokenSource();
            return ctsFlow.Token;
        }

        private async Task WaitPaymentAsync(Guid orderId, CancellationToken token)
        {
            // Intermediate states are raised as they arrive. When a response has no config, the
            // stored one is used instead.
            var info = await PollPaymentInfoAsync(orderId, config, token, x => RaiseEventStatusChanged(x.State, x.DisplayMessage, x.PaymentId, x.Tstamp, x.Info, x.Config ?? config));
            if (token.IsCancellationRequested)
                return;

            // Reached on timeout, on stop, or on a cloud error returned with a non-final state.
            // The payment is cancelled and its state requested once more, and only a final answer
            // is reported as it is.
            if (info == null || !IsFinalState(info.State))
            {
                // время ожидания оплаты истекло или опрос прерван ошибкой облака: платеж отменяется
                await ApiOnlinePayWorker.CancelAsync(orderId);
                info = await ApiOnlinePayWorker.GetPaymentInfoAync(orderId, GetTimeoutRequest(config), token);
                if (token.IsCancellationRequested)
                    return;

                if (info == null || !IsFinalState(info.State))
                {
                    RaiseEventStatusChanged(ApiOnlinePayWorker.State.PaymentFail, "Время ожидания оплаты истекло", null, null, null, config);
                    return;
                }
            }

            // The card is saved only after success, and only if this flow asked for it.
            if (info.State == ApiOnlinePayWorker.State.PaymentSuccess && isSaveCard)
                SaveBankCard(info.Info);

            RaiseEventStatusChanged(info.State, info.DisplayMessage, info.PaymentId, info.Tstamp, info.Info, info.Config ?? config);
        }

        // Сохранить привязанную карту
        public static void SaveBankCard(ApiOnlinePayWorker.InfoType info)
        {
            // No card is stored without a PaymentKey, which becomes the card's Token.
            if (UtilShared.IsNull(info?.PaymentKey))
                return;

            AppSettings.SaveBankCard(new BankCard
            {
                Id = Guid.NewGuid(),
                Date = DateTime.Now,
                Pan = info.Pan,
                Type = info.CardType,
                BankName = info.BankName,
                Token = info.PaymentKey,
                OnlinePayType = AppConfig.External.OnlinePayType
            });
        }

        /// <summary>
        /// Every state except Processing and WebView counts as final, including PaymentFail and
        /// RefundFail.
        /// </summary>
        public static bool IsFinalState(ApiOnlinePayWorker.State state)
        {
            return state != ApiOnlinePayWorker.State.Processing && state != ApiOnlinePayWorker.State.WebView;
        }

        public static int GetTimeoutRequest(ApiOnlinePayWorker.ConfigType config)
        {
            // Example: a null config, or a TimeoutRequest of 0, gives 30 seconds.
            return config?.TimeoutRequest > 0 ? config.TimeoutRequest : DefaultTimeoutRequest;
        }

        /// <summary>
        /// Опрос состояния платежа до окончательного состояния (или ошибки облака).
        /// Промежуточные состояния передаются в onState; null — вышло время ожидания или опрос остановлен
        /// </summary>
        public static async Task<ApiOnlinePayWorker.GetPaymentInfoResponse> PollPaymentInfoAsync(Guid orderId, ApiOnlinePayWorker.ConfigType config, CancellationToken token, Action<ApiOnlinePayWorker.GetPaymentInfoResponse> onState)
        {
            // The deadline is fixed once at the start. With the defaults it lies 600 s ahead and
            // polls are 3 s apart, so at most about 200 requests are made.
            var timeoutFlow = DateTime.Now.AddSeconds(config?.TimeoutOnlinePayFlow > 0 ? config.TimeoutOnlinePayFlow : DefaultTimeoutOnlinePayFlow);
            var delay = TimeSpan.FromSeconds(config?.DelayGetPaymentInfo > 0 ? config.DelayGetPaymentInfo : DefaultDelayGetPaymentInfo);

            while (!token.IsCancellationRequested && DateTime.Now < timeoutFlow)
            {
                var info = await ApiOnlinePayWorker.GetPaymentInfoAync(orderId, GetTimeoutRequest(config), token);
                if (token.IsCancellationRequested)
                    return null;

                if (info != null)
                {
                    // A cloud error or a final state ends the poll at once. A null response is
                    // treated as a failed request and retried after the delay.
                    if (info.ErrorCode != ApiOnlinePayWorker.ErrorCode.Success || IsFinalState(info.State))
                        return info;

                    onState?.Invoke(info);
                }

                try
                {
                    // Task.Delay throws when the token is cancelled during the wait, and that is
                    // turned into a null result.
                    await Task.Delay(delay, token);
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }
    }
}
