/*
 * Runs the online payment of one order inside an Android activity. The caller passes in a
 * serialized order request, and the activity then either asks the payment worker to register the
 * payment or first gets a Google Pay token when a gateway and merchant id are given. Status events
 * from AppDelegate.Sender.OnlinePay drive the screen: they show a wait dialog, load a payment page
 * in the WebView, or finish the form with a result. Page start and finish events from the web view
 * client are turned back into status events, so screen changes pass through UpdateOnlinePayStatus.
 * Events that arrive while the activity is paused are held in fields and replayed on resume. The
 * form ends through PayComplete (Ok plus the updated order request) or PayError (Canceled plus a
 * message and an isCall flag).
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using Android.Webkit;
using Android.Gms.Wallet;
using Newtonsoft.Json;
using Android.Content.PM;
using Android.Runtime;

using System.Text;
using Android.Content.Res;

namespace LanviZa
{
    [Activity(Label = "Онлайн-оплата", ScreenOrientation = ScreenOrientation.Portrait)]
    public class OnlinePayForm : Activity
    {
        /// <summary>
        /// Google Pay is used only when both the gateway and merchant id extras pass
        /// UtilShared.IsNotNull. Otherwise payment goes through the worker's Register call and the
        /// web view.
        /// </summary>
        private bool isPlatformPay => UtilShared.IsNotNull(googlePayGateway) && UtilShared.IsNotNull(googlePayMerchantId);
        private string googlePayGateway;
        private string googlePayMerchantId;

        /// <summary>
        /// Points to the most recently created instance; it is set at the end of OnCreate and never
        /// cleared here.
        /// </summary>
        public static OnlinePayForm self = null;

        private string className;
        private TextView lblCaption;
        private Button btnCancel;
        private RelativeLayout vProcessing;
        private TextView lblProcessingTitle;
        private ImageView pbRefresh;
        private RelativeLayout vWebView;
        private WebView wvPay;
        private CustomWebViewClient wvCustom;
        private PaymentsClient mPaymentsClient;
        /// <summary>
        /// Passed to AutoResolveHelper and checked in OnActivityResult to pick out the Google Pay
        /// result.
        /// </summary>
        private const int REQUESTCODE_GOOGLE_PAY = 1;

        ConfigExternal configExternal;
        OrderRequest orderRequest;
        bool isSaveCard;
        string paymentKey;
        bool isRestoreState;
        /// <summary>
        /// True while a status event that arrived during pause waits in the onlinePay* fields for
        /// replay.
        /// </summary>
        bool isUpdateOnlinePayStatus;
        /// <summary>
        /// Set true by SubscribeEvent and OnResumeForm, false by OnPause; decides whether status
        /// events are applied at once or buffered.
        /// </summary>
        bool isFormVisible;
        ApiOnlinePayWorker.State onlinePayStatus;
        string onlinePayMessage;
        string onlinePayId;
        /// <summary>
        /// onlinePayTstamp is the last stamp applied and is used to drop repeated WebView events;
        /// onlinePayTstampPaused is the stamp of the buffered event.
        /// </summary>
        double? onlinePayTstamp, onlinePayTstampPaused;
        ApiOnlinePayWorker.InfoType onlinePayInfo;
        ApiOnlinePayWorker.ConfigType onlinePayConfig;
        Guid orderId;
        OnlinePaySubtypeEnum paymentSubtype;
        bool onlinePayTest;
        bool isCancelable;
        /// <summary>
        /// WaitDialogShow polls this before showing a new dialog; it starts true.
        /// </summary>
        bool isAnimatingEnded = true;
        PopupWaitDialogHelper waitDialog;

        #region Show

        /// <summary>
        /// Sends every argument as an intent extra; the order request travels as a serialized
        /// string and is read back in OnCreate. The caller gets the outcome in its OnActivityResult
        /// under requestCode.
        /// </summary>
        public static void Show(Activity context, int requestCode, OrderRequest orderRequest, bool isSaveCard, string paymentKey, OnlinePaySubtypeEnum paymentSubtype, string googlePayGateway, string googlePayMerchantId, bool onlinePayTest)
        {
            var intent = new Intent(context, typeof(OnlinePayForm));
            intent.PutExtra("paramOrderRequest", UtilShared.Serialized(orderRequest));
            intent.PutExtra("paramIsSaveCard", isSaveCard);
            intent.PutExtra("paramPaymentKey", paymentKey);
            intent.PutExtra("paramPaymentSubtype", paymentSubtype.ToString());
            intent.PutExtra("paramGooglePayGateway", googlePayGateway);
            intent.PutExtra("paramGooglePayMerchantId", googlePayMerchantId);
            intent.PutExtra("paramOnlinePayTest", onlinePayTest);
            context.StartActivityForResult(intent, requestCode);
            context.OverridePendingTransition(Resource.Animation.form_show, Resource.Animation.form_hide);
        }

        /// <summary>
        /// Passes only the order and the restore flag, so OnCreate asks the worker to RestoreState
        /// instead of registering. The other extras fall back to defaults: BankCard subtype and no
        /// Google Pay.
        /// </summary>
        public static void Restore(Activity context, int requestCode, OrderRequest orderRequest)
        {
            var intent = new Intent(context, typeof(OnlinePayForm));
            intent.PutExtra("paramOrderRequest", UtilShared.Serialized(orderRequest));
            intent.PutExtra("paramIsRestoreState", true);
            context.StartActivityForResult(intent, requestCode);
            context.OverridePendingTransition(Resource.Animation.form_show, Resource.Animation.form_hide);
        }

        #endregion

        #region Activity

        /// <summary>
        /// Order of steps: bind views, read extras, configure the web view, set self, run
        /// OnCreateView (subscribe and start payment), then start Google Pay if configured. If the
        /// order fails to deserialize, the error is reported and PayError closes the form before
        /// any further setup.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            className = GetType().Name + ".";
            Util.UtilContext = this;

            // Create your application here
            SetContentView(Resource.Layout.OnlinePayForm);

            #region StatusBar

            //Status bar
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                // ORs the light-icons flag into the existing bits so the other visibility flags
                // are kept.
                int systemUiVisibility = (int)Window.DecorView.SystemUiVisibility;
                systemUiVisibility |= (int)SystemUiFlags.LightStatusBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)systemUiVisibility;
            }
            // The light navigation bar flag is applied only on API 27 and above.
            if ((int)Build.VERSION.SdkInt >= 27 && Util.IsLight(AppColor.ListItemBottomPanelBG))
            {
                int systemUiVisibility = (int)Window.DecorView.SystemUiVisibility;
                systemUiVisibility |= (int)SystemUiFlags.LightNavigationBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)systemUiVisibility;
            }
            this.SetStatusBarColor(AppColor.StatusBarBG);
            this.Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);

            #endregion

            #region Initialize

            //Declaration
            lblCaption = FindViewById<TextView>(Resource.Id.lblCaption);
            btnCancel = FindViewById<Button>(Resource.Id.btnCancel);

            vProcessing = FindViewById<RelativeLayout>(Resource.Id.vProcessing);
            lblProcessingTitle = FindViewById<TextView>(Resource.Id.lblProcessingTitle);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);

            vWebView = FindViewById<RelativeLayout>(Resource.Id.vWebView);
            wvPay = FindViewById<WebView>(Resource.Id.wvPay);

            pbRefresh.SetColor(AppColor.FormText);

            // Removing before adding keeps the handler from being attached twice.
            btnCancel.Click -= btnCancel_Click;
            btnCancel.Click += btnCancel_Click;

            #endregion

            // Commons
            var orderRequestStr = Intent.GetStringExtra("paramOrderRequest");
            try
            {
                orderRequest = JsonConvert.DeserializeObject<OrderRequest>(orderRequestStr);
            }
            catch (Exception ex)
            {
                ApiDeliveryWorker.SendError("Ошибка десереализации <OrderRequest> при создании заказа", new string[] { className, "OnCreate", "str:" + orderRequestStr, "ex.Message: " + ex.Message });
                PayError("Ошибка проведения платежа", true);
                return;
            }

            paymentKey = Intent.GetStringExtra("paramPaymentKey");
            isSaveCard = Intent.GetBooleanExtra("paramIsSaveCard", false);
            googlePayGateway = Intent.GetStringExtra("paramGooglePayGateway");
            googlePayMerchantId = Intent.GetStringExtra("paramGooglePayMerchantId");

            // A missing subtype, as after Restore, defaults to BankCard; Enum.Parse throws on a
            // name the enum does not contain.
            var paymentSubtypeStr = Intent.GetStringExtra("paramPaymentSubtype") ?? OnlinePaySubtypeEnum.BankCard.ToString();
            paymentSubtype = (OnlinePaySubtypeEnum)Enum.Parse(typeof(OnlinePaySubtypeEnum), paymentSubtypeStr);

            onlinePayTest = Intent.GetBooleanExtra("paramOnlinePayTest", false);
            isRestoreState = Intent.GetBooleanExtra("paramIsRestoreState", false);

            // Precondition: the order must have an ExternalId, because Value throws when it is
            // null. This id keys the worker's RestoreState and Cancel calls.
            orderId = orderRequest.Order.ExternalId.Value;

            // WebView
            wvPay.SetBackgroundResource(Resource.Color.transparent);
            wvPay.Settings.JavaScriptEnabled = true;
            wvPay.Settings.SetSupportMultipleWindows(false);
            wvPay.Settings.CacheMode = CacheModes.NoCache;
            wvPay.Settings.UseWideViewPort = false;
            wvPay.Settings.LoadWithOverviewMode = true;
            // Tracing page start and finish makes the client raise PageStarted and PageFinished,
            // which OnCreateView hooks.
            wvCustom = new CustomWebViewClient(this) { IsTracePageStarted = true, IsTracePageFinished = true };
            wvPay.SetWebViewClient(wvCustom);
            vWebView.BringToFront();

            self = this;

            OnCreateView();

            // Runs after OnCreateView, which skipped Register for platform pay; registration then
            // happens in OnActivityResult once the token arrives.
            if (isPlatformPay)
            {
                GooglePayInit();
            }
        }

        private bool ShowPaymentApplication(string url)
        {
            return false;
        }

        /// <summary>
        /// Marks the order as Google Pay and creates the production payments client once. It then
        /// asks Google Pay for payment data, and the answer comes back to OnActivityResult under
        /// REQUESTCODE_GOOGLE_PAY. With nothing to pay, the form closes without setting a result.
        /// </summary>
        private void GooglePayInit()
        {
            orderRequest.IsGooglePay = true;

            if (mPaymentsClient == null)
            {
                mPaymentsClient = WalletClass.GetPaymentsClient(
                    this,
                    new WalletClass.WalletOptions.Builder().SetEnvironment(WalletConstants.EnvironmentProduction).Build());
            }

            var request = CreatePaymentDataRequest();

            if (request != null)
            {
                AutoResolveHelper.ResolveTask(mPaymentsClient.LoadPaymentData(request), this, REQUESTCODE_GOOGLE_PAY);
            }
            else
            {
                CloseForm();
            }
        }

        private PaymentDataRequest CreatePaymentDataRequest()
        {
            var orderBonus = orderRequest.Bonus;

            // Per item: (Sum - Discount) + modifiers total * Amount; the order bonus is then
            // subtracted. Example: Sum 500, Discount 50, modifiers 30 and 20, Amount 2 gives 450 +
            // 50*2 = 550; a bonus of 100 leaves 450. Only the modifiers total is multiplied by
            // Amount.
            decimal sum = orderRequest.Order.Items.Sum(x => (x.Sum - x.Discount) + (x.Modifiers?.Sum(m => m.Sum) ?? 0) * x.Amount) - orderBonus;           // Общая сумма заказа

            // A zero or negative total yields null, and GooglePayInit closes the form.
            if (sum <= 0) return null;

            // The price string is formatted to two decimals, with commas turned into dots and
            // spaces removed, so 450 becomes "450.00" whatever the culture. Currency is RUB; plain
            // and tokenized cards are allowed on the Mastercard and Visa networks.
            PaymentDataRequest.Builder requestBuilder = PaymentDataRequest.NewBuilder()
                .SetTransactionInfo(
                    TransactionInfo.NewBuilder()
                    .SetTotalPriceStatus(WalletConstants.TotalPriceStatusFinal)
                    .SetTotalPrice(sum.ToString("0.00").Replace(",", ".").Replace(" ", ""))
                    .SetCurrencyCode("RUB")
                    .Build())
                .AddAllowedPaymentMethod(WalletConstants.PaymentMethodCard)
                .AddAllowedPaymentMethod(WalletConstants.PaymentMethodTokenizedCard)
                .SetCardRequirements(
                    CardRequirements.NewBuilder().AddAllowedCardNetworks(
                        new List<Java.Lang.Integer> { Java.Lang.Integer.ValueOf(WalletConstants.CardNetworkMastercard), Java.Lang.Integer.ValueOf(WalletConstants.CardNetworkVisa) }).Build());

            // Gateway tokenization uses the gateway and merchant id extras; the token it produces
            // is later handed to the worker's Register.
            PaymentMethodTokenizationParameters paramGoogle = PaymentMethodTokenizationParameters.NewBuilder()
                    .SetPaymentMethodTokenizationType(WalletConstants.PaymentMethodTokenizationTypePaymentGateway)
                    .AddParameter("gateway", googlePayGateway)
                    .AddParameter("gatewayMerchantId", googlePayMerchantId)
                    .Build();
            requestBuilder.SetPaymentMethodTokenizationParameters(paramGoogle);

            return requestBuilder.Build();
        }

        /// <summary>
        /// Handles only the Google Pay request code. On Ok with a token, it registers the payment
        /// with the GooglePay subtype and waits for status events. Missing data or a missing token,
        /// Canceled and FirstUser close the form with no result set. Other result codes do nothing.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == REQUESTCODE_GOOGLE_PAY)
            {
                switch (resultCode)
                {
                    case Result.Ok:
                        if (data != null)
                        {
                            PaymentData paymentData = PaymentData.GetFromIntent(data);
                            if (paymentData == null || paymentData.PaymentMethodToken == null || paymentData.PaymentMethodToken.Token == null)
                            {
                                CloseForm();
                                return;
                            }
                            // If Sender or OnlinePay is null, nothing is registered and the form
                            // stays in its processing state.
                            AppDelegate.Sender?.OnlinePay?.Register(orderRequest, isSaveCard, paymentKey, OnlinePaySubtypeEnum.GooglePay, paymentData.PaymentMethodToken.Token);
                        }
                        else
                        {
                            CloseForm();
                        }
                        break;
                    case Result.Canceled:
                    case Result.FirstUser:
                        CloseForm();
                        break;
                }
            }
        }

        /// <summary>
        /// Any non-null body, even an empty one, is sent as a POST of its UTF-8 bytes; otherwise
        /// the URL is loaded with a plain GET.
        /// </summary>
        private void wvPay_LoadUrl(string url, string body = null, string contentType = null)
        {
            if (body != null)
            {
                wvPay.PostUrl(url, Encoding.UTF8.GetBytes(body));
            }
            else
            {
                wvPay.LoadUrl(url);
            }
        }

        private void wvPay_StopLoading()
        {
            wvPay.StopLoading();
            wvCustom.IsTracePageStarted = false;
            wvCustom.IsTracePageFinished = false;
        }

        /// <summary>
        /// Shows the web page and hides the processing panel and wait dialog. If the cancel button
        /// is hidden, it reappears only after 5 seconds, so the user cannot cancel at once while
        /// the page settles.
        /// </summary>
        private async void StateToWebView()
        {
            vWebView.SetVisible(true, true);
            vProcessing.SetVisible(false, false);
            pbRefresh.StopProgressBar();
            await WaitDialogHide();
            if (!btnCancel.IsVisible())
            {
                await Task.Delay(5000);
                btnCancel.SetVisible(true, true);
            }
        }

        /// <summary>
        /// Hides the keyboard and the cancel button, then shows the wait dialog with the given
        /// message or the current processing title. The dialog is cancelable only when isCancelable
        /// is set and the provider is Payme or the subtype is Sbp. configExternal must already be
        /// set, which OnCreateView does before its first call.
        /// </summary>
        private void StateToProcess(string message = null)
        {
            Util.HideKeyboard(this);
            btnCancel.SetHidden(true);
            WaitDialogShow(message ?? lblProcessingTitle.GetText(), isCancelable && (configExternal.OnlinePayType == OnlinePayType.Payme || paymentSubtype == OnlinePaySubtypeEnum.Sbp));
        }

        #endregion

        #region Events

        /// <summary>
        /// Resuming may replay a status event buffered while paused.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            OnResumeForm();
        }

        /// <summary>
        /// From here on, status events are buffered rather than applied.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            OnStopForm();
        }

        /// <summary>
        /// Waits for the dialog's hide animation, then finishes. The result must be set before this
        /// call, as PayError and PayComplete do; other callers leave the default result.
        /// </summary>
        private async void CloseForm()
        {
            await WaitDialogHide();
            Finish();
            OverridePendingTransition(0, Resource.Animation.form_max_hide);
        }

        /// <summary>
        /// Back acts only while the cancel button is visible, and then it behaves as Cancel; during
        /// processing it is ignored.
        /// </summary>
        public override void OnBackPressed()
        {
            if (btnCancel.IsVisible())
            {
                btnCancel_Click(btnCancel, null);
            }
        }

        /// <summary>
        /// Unsubscribing stops the worker event from calling into a destroyed activity.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnSubscribeEvent();
        }

        /// <summary>
        /// Returns Canceled with the message and an isCall flag; the deserialization failure in
        /// OnCreate and RefundFail pass true.
        /// </summary>
        private void PayError(string message, bool isCall = false)
        {
            var intent = new Intent();
            intent.PutExtra("paramMessage", message);
            intent.PutExtra("paramIsCall", isCall);
            SetResult(Result.Canceled, intent);
            CloseForm();
        }

        /// <summary>
        /// Stores the payment id on the order and, unless hidden by config, appends it to the
        /// comment, adding ". " first when a comment exists. The serialized order goes back with
        /// Ok.
        /// </summary>
        private void PayComplete(string paymentId)
        {
            var intent = new Intent();
            orderRequest.OnlinePayOrderId = paymentId;
            if (!AppConfig.External.CommentPayOnlineIdHidden)
            {
                orderRequest.Order.Comment += (!UtilShared.IsNull(orderRequest.Order.Comment) ? ". " : string.Empty) + $"Онлайн-платеж {paymentId}";
            }
            intent.PutExtra("paramOrderRequest", UtilShared.Serialized(orderRequest));
            SetResult(Result.Ok, intent);
            CloseForm();
        }
        #region Event OnlinePay

        /// <summary>
        /// Unsubscribes first so repeated calls never leave duplicate handlers, then marks the form
        /// visible.
        /// </summary>
        private void SubscribeEvent()
        {
            UnSubscribeEvent();
            if (AppDelegate.Sender.OnlinePay != null)
            {
                AppDelegate.Sender.OnlinePay.OnOnlinePayStatusChanged += UpdateOnlinePayStatusIfNeeded;
            }
            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            if (AppDelegate.Sender.OnlinePay != null)
            {
                AppDelegate.Sender.OnlinePay.OnOnlinePayStatusChanged -= UpdateOnlinePayStatusIfNeeded;
            }
        }

        /// <summary>
        /// Called by the worker's event, possibly off the UI thread. When visible, it marshals the
        /// update onto the UI thread. When paused, it overwrites the buffered fields, so only the
        /// last event received during pause is kept.
        /// </summary>
        private void UpdateOnlinePayStatusIfNeeded(ApiOnlinePayWorker.State status, string message, string paymentId, double? tstamp, ApiOnlinePayWorker.InfoType info, ApiOnlinePayWorker.ConfigType config)
        {
            if (isFormVisible)
            {
                RunOnUiThread(() => UpdateOnlinePayStatus(status, message, paymentId, tstamp, info, config));
            }
            else
            {
                onlinePayStatus = status;
                onlinePayMessage = message;
                onlinePayId = paymentId;
                onlinePayTstampPaused = tstamp;
                onlinePayInfo = info;
                onlinePayConfig = config;
            }
            // Buffering sets the flag; a delivered event clears it.
            isUpdateOnlinePayStatus = !isFormVisible;
        }

        /// <summary>
        /// Skips the first resume after OnCreate, since SubscribeEvent already marked the form
        /// visible. A buffered event is replayed through the same handler, which now delivers it
        /// and clears the flag.
        /// </summary>
        private void OnResumeForm()
        {
            if (isFormVisible) return;
            isFormVisible = true;

            if (isUpdateOnlinePayStatus)
            {
                UpdateOnlinePayStatusIfNeeded(onlinePayStatus, onlinePayMessage, onlinePayId, onlinePayTstampPaused, onlinePayInfo, onlinePayConfig);
            }
        }

        private void OnStopForm()
        {
            isFormVisible = false;
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Loads config and texts, hooks the web view client events and shows the processing state.
        /// It then restores a saved payment or, when not using Google Pay, registers one; the
        /// Google Pay path registers later with its token. Subscribing to status events comes last.
        /// </summary>
        private void OnCreateView()
        {
            configExternal = AppConfig.External;

            orderId = orderRequest.Order.ExternalId.Value;

            // Fonts
            Util.SetTextFont(AppConfig.FontSizeButtonListCell, new TextView[] { btnCancel });
            Util.SetTextFont(AppConfig.FontSizeLarge, new TextView[] { lblProcessingTitle });

            // Texts
            btnCancel.SetText("Отмена".ToUpper());
            // The request source is compared by enum name, so card linking gets its own caption.
            if (orderRequest.RequestSource == Enum.GetName(typeof(RequestSourceEnum), RequestSourceEnum.AddBankCard))
            {
                lblCaption.SetText("Привязка карты".ToUpper(AppConfig.CaptionTextUpper));
            }
            else
            {
                lblCaption.SetText("Оплата заказа".ToUpper(AppConfig.CaptionTextUpper));
            }
            lblProcessingTitle.SetText("Подождите, обрабатываем платежа...");

            //Colors
            Util.SetTextColor(AppColor.CaptionText, new TextView[] { lblCaption });
            Util.SetTextColor(AppColor.FormText, new TextView[] { lblProcessingTitle });

            // WebView
            vWebView.SetVisible(true, true);

            // Remove-then-add keeps each handler attached once.
            wvCustom.PageStarted -= OnPageStarted;
            wvCustom.PageStarted += OnPageStarted;
            wvCustom.PageFinished -= OnPageFinished;
            wvCustom.PageFinished += OnPageFinished;
            wvCustom.OnAppOpened -= OnAppOpened;
            wvCustom.OnAppOpened += OnAppOpened;

            StateToProcess("Обрабатываем платеж...");
            if (isRestoreState)
            {
                AppDelegate.Sender?.OnlinePay.RestoreState(orderId);
            }
            else if (!isPlatformPay)
            {
                AppDelegate.Sender?.OnlinePay.Register(orderRequest, isSaveCard, paymentKey, paymentSubtype, null);
            }

            // Events
            SubscribeEvent();
        }

        /// <summary>
        /// An open dialog that is not closing is updated in place. Otherwise any previous dialog is
        /// hidden, a new one is built, and it is shown after isAnimatingEnded allows. The
        /// null-conditional Show covers the dialog being hidden and cleared during that wait.
        /// </summary>
        private async void WaitDialogShow(string message, bool isCancelable = false)
        {
            string title;
            if (orderRequest.RequestSource == Enum.GetName(typeof(RequestSourceEnum), RequestSourceEnum.AddBankCard))
            {
                title = "Привязка карты";
            }
            else
            {
                title = "Оплата заказа";
            }

            if (waitDialog != null && !waitDialog.IsClosing)
            {
                waitDialog.SetTitle(title);
                waitDialog.SetMessage(message);
                waitDialog.SetCancelable(isCancelable);
            }
            else
            {
                await WaitDialogHide();
                waitDialog = new PopupWaitDialogHelper(this, title, message, isCancelable);
                waitDialog.OnCancel -= WaitDialog_OnCancel;
                waitDialog.OnCancel += WaitDialog_OnCancel;
                while (!isAnimatingEnded) await Task.Delay(10);
                waitDialog?.Show();
            }
        }

        /// <summary>
        /// Cancelling the dialog has the same effect as tapping Cancel.
        /// </summary>
        private void WaitDialog_OnCancel()
        {
            btnCancel_Click(btnCancel, EventArgs.Empty);
        }

        /// <summary>
        /// Awaits the hide animation before clearing the field, so the next WaitDialogShow builds a
        /// fresh dialog.
        /// </summary>
        private async Task WaitDialogHide()
        {
            if (waitDialog != null)
            {
                await waitDialog.Hide();
                waitDialog = null;
            }
        }

        /// <summary>
        /// Clears isCancelable so the processing dialog cannot be cancelled again, shows the
        /// cancelling state and asks the worker to cancel. The outcome comes back as a status
        /// event.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            isCancelable = false;
            lblCaption.SetText("Отмена оплаты".ToUpper(AppConfig.CaptionTextUpper));
            StateToProcess("Отменяем платеж...");

            AppDelegate.Sender?.OnlinePay?.Cancel(orderId);
        }

        /// <summary>
        /// Raises Processing through the worker, so the wait dialog appears through the normal
        /// status path.
        /// </summary>
        private void OnPageStarted(string url)
        {
            btnCancel.SetHidden(true);
            AppDelegate.Sender?.OnlinePay?.RaiseEventStatusChanged(ApiOnlinePayWorker.State.Processing, null, null, null, null, null);
        }

        /// <summary>
        /// A URL that contains any HiddenUrlList entry keeps the form in processing. Otherwise,
        /// after one second, WebView is raised with no stamp, info or config.
        /// </summary>
        private async void OnPageFinished(string url)
        {
            if (url != null && onlinePayConfig?.HiddenUrlList != null)
            {
                foreach (var hiddenUrl in onlinePayConfig.HiddenUrlList)
                {
                    if (url.Contains(hiddenUrl))
                    {
                        AppDelegate.Sender?.OnlinePay?.RaiseEventStatusChanged(ApiOnlinePayWorker.State.Processing, null, null, null, null, null);
                        return;
                    }
                }
            }
            await Task.Delay(1000);
            AppDelegate.Sender?.OnlinePay?.RaiseEventStatusChanged(ApiOnlinePayWorker.State.WebView, null, null, null, null, null);
        }

        /// <summary>
        /// The web view client reports that an external app was opened. For SBP, the dialog becomes
        /// cancelable and explains how to pick another method; other subtypes just show processing.
        /// </summary>
        void OnAppOpened(string url)
        {
            // Платеж передан на обработку во внешнее СБП-приложение.

            if (paymentSubtype == OnlinePaySubtypeEnum.Sbp)
            {
                isCancelable = true;
                lblProcessingTitle.SetText("Обрабатываем платеж.\nЕсли перевод СБП завершен, заказ будет отправлен автоматически.\n\nЕсли вы хотите выбрать другой способ оплаты, нажмите кнопку \"Отмена\".");
                StateToProcess("Обрабатываем платеж.\nЕсли перевод СБП завершен, заказ будет отправлен автоматически.\n\nЕсли вы хотите выбрать другой способ оплаты, нажмите кнопку \"Отмена\".");
            }
            else
            {
                StateToProcess("Обрабатываем платеж...");
            }
        }

        /// <summary>
        /// A non-null config replaces the hidden and app URL lists used by OnPageFinished and the
        /// web view client. The status then picks the screen state or the final result.
        /// </summary>
        private async void UpdateOnlinePayStatus(ApiOnlinePayWorker.State status, string message, string paymentId, double? tstamp, ApiOnlinePayWorker.InfoType info, ApiOnlinePayWorker.ConfigType config)
        {
            if (config != null)
            {
                onlinePayConfig = config;
                wvCustom.AppUrlList = config.AppUrlList;
            }
            switch (status)
            {
                case ApiOnlinePayWorker.State.Processing:
                    StateToProcess("Обрабатываем платеж...");
                    break;
                case ApiOnlinePayWorker.State.WebView:
                    // Drops repeated WebView events. Double? equality treats two nulls as equal,
                    // so a stampless WebView from OnPageFinished is ignored until some stamped
                    // event has been applied; after that, null differs from the stored stamp and
                    // the event goes through.
                    if (onlinePayTstamp == tstamp) return;
                    // Payme does not use the web view: it shows a cancelable processing dialog and
                    // hands off to the payment app.
                    if (configExternal.OnlinePayType == OnlinePayType.Payme)
                    {
                        lblProcessingTitle.SetText("Обрабатываем платеж.\nЕсли перевод PayMe завершен, заказ будет отправлен автоматически.\n\nЕсли вы хотите выбрать другой способ оплаты, нажмите кнопку \"Отмена\".");
                        isCancelable = true;
                        StateToProcess("Обрабатываем платеж.\nЕсли перевод PayMe завершен, заказ будет отправлен автоматически.\n\nЕсли вы хотите выбрать другой способ оплаты, нажмите кнопку \"Отмена\".");
                        await Util.PaymentApplicationCallAsync(configExternal.OnlinePayType, this);
                    }
                    else
                    {
                        // With no URL in info, as with OnPageFinished events, the current page
                        // stays and only the view state changes.
                        if (!string.IsNullOrEmpty(info?.Url))
                        {
                            wvPay_LoadUrl(info.Url, info.PostData, info.ContentType);
                        }
                        StateToWebView();
                    }
                    break;
                case ApiOnlinePayWorker.State.PaymentSuccess:
                    // Clearing the saved state on any final status means a later Restore has
                    // nothing left to resume.
                    AppSettings.OnlinePaySavedState = null;
                    PayComplete(paymentId);
                    break;
                case ApiOnlinePayWorker.State.PaymentFail:
                case ApiOnlinePayWorker.State.PaymentCanceled:
                case ApiOnlinePayWorker.State.RefundSuccess:
                case ApiOnlinePayWorker.State.RefundFail:
                    AppSettings.OnlinePaySavedState = null;
                    // Only RefundFail sets isCall on the result.
                    PayError(message ?? "Платеж отклонен", status == ApiOnlinePayWorker.State.RefundFail);
                    break;
            }
            // Runs after handling, but is skipped when the WebView branch returns early; a null
            // stamp never overwrites the stored one.
            if (tstamp.HasValue) onlinePayTstamp = tstamp;
        }

        #endregion
    }
}
