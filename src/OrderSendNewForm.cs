/*
 * Drives the screen shown while an order is sent. It takes a serialized order request from the
 * intent, asks the shared AppDelegate.Sender.Order worker to create the order or restore a saved
 * send, and shows a spinner until the worker reports a status. Status and feedback events arrive
 * through two subscribed events; while the activity is paused the latest ones are buffered in
 * fields and replayed on resume, on the UI thread. Canceled or Fail returns a Canceled result with
 * a message to the caller and closes; any other non-Register status fills in a summary of number,
 * date, type, address and payment split. Navigation buttons then lead to the main tab or the order
 * card, and an optional rating flow runs through ReviewForm and a store link.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using System;
using System.Linq;
using System.Threading.Tasks;
using static LanviZa.AppDelegate;
using Config = Android.Content.Res.Configuration;
using Regex = System.Text.RegularExpressions.Regex;

namespace LanviZa
{
    //отправка заказа в кафе
    [Activity(Label = "Отправка заказа", ScreenOrientation = ScreenOrientation.Portrait)]
    public class OrderSendNewForm : Activity
    {
        //определяет создана для/форма
        public static OrderSendNewForm self;

        /// <summary>
        /// Type name plus a dot; passed as the first context string when a deserialization error is
        /// reported in OnCreate.
        /// </summary>
        private string className;

        private ImageView imgCaptionBG; //      imgCaptionBG is Android.Widget.ImageView
        private TextView lblCaption; //             lblCaption is Android.Widget.TextView

        private RelativeLayout vProcessing; //       vProcessing is Android.Widget.RelativeLayout
        private RelativeLayout vFinish; //           vFinish is Android.Widget.RelativeLayout

        private RelativeLayout vBefitProgram; //     vBefitProgram is Android.Widget.RelativeLayout

        private TextView lblProcessingTitle; //      lblProcessingTitle is Android.Widget.TextView
        private ImageView pbSend; //                 pbSend is Android.Widget.ImageView

        private TextView lblFinishTitle; //          lblFinishTitle is Android.Widget.TextView
        private TextView lblNumber; //               lblNumber is Android.Widget.TextView
        private TextView lblDate; //                 lblDate is Android.Widget.TextView
        private TextView lblType; //                 lblType is Android.Widget.TextView
        private TextView lblDateDelivery; //         lblDateDelivery is Android.Widget.TextView
        private TextView lblAddressTitle; //         lblAddressTitle is Android.Widget.TextView
        private TextView lblAddress; //              lblAddress is Android.Widget.TextView
        private TextView lblSumTitle; //             lblSumTitle is Android.Widget.TextView
        private TextView lblSum; //                  lblSum is Android.Widget.TextView
        private TextView lblSumBonusTitle; //        lblSumBonusTitle is Android.Widget.TextView
        private TextView lblSumBonus; //             lblSumBonus is Android.Widget.TextView
        private TextView bonusDivider; //            bonusDivider is Android.Widget.TextView
        private TextView lblSumCardTitle; //         lblSumCardTitle is Android.Widget.TextView
        private TextView lblSumCard; //              lblSumCard is Android.Widget.TextView
        private TextView cardDivider; //             cardDivider is Android.Widget.TextView
        private TextView lblSumCashTitle; //         lblSumCashTitle is Android.Widget.TextView
        private TextView lblSumCash; //              lblSumCash is Android.Widget.TextView
        private TextView lblPayed; //                lblPayed is Android.Widget.TextView

        private TextView lblOrderIsChanged; //        lblOrderIsChanged is Android.Widget.TextView

        private TextView lblComm; //                 lblComm is Android.Widget.TextView

        private TextView lblBefitProgramTitle; //    lblBefitProgramTitle is Android.Widget.TextView
        private TextView lblBefitProgram; //         lblBefitProgram is Android.Widget.TextView

        private LinearLayout llGoOrder; //           llGoOrder is Android.Widget.LinearLayout
        private Button btnMain; //                   btnMain is Android.Widget.Button
        private Button btnGoOrder; //                btnGoOrder is Android.Widget.Button

        /// <summary>
        /// Set once the summary is shown; from then on Back goes to the main tab instead of the
        /// default back behaviour.
        /// </summary>
        private bool isStateComleate = false; //   isStateComleate is a bool

        /// <summary>
        /// Request code for ReviewForm; OnActivityResult ignores results that carry any other code.
        /// </summary>
        private const int REQUESTCODE_FEEDBACK = 2;

        /// <summary>
        /// Deserialized from the intent in OnCreate and read by OnCreateView and
        /// OrderCreateComplete; stays null when the extra is empty.
        /// </summary>
        private OrderRequest orderRequest = null;
        /// <summary>
        /// True when opened through Restore; makes OnCreateView call RestoreState instead of
        /// Create.
        /// </summary>
        private bool isRestoreState = false; //      isRestoreState is a bool

        /// <summary>
        /// Cached AppConfig.External, read for the finish messages, the self-service inside text
        /// and the feedback pause.
        /// </summary>
        private ConfigExternal configExternal = null;

        /// <summary>
        /// Set when a status event arrived while the form was not visible; OnResumeForm replays the
        /// buffered values below once.
        /// </summary>
        private bool isUpdateOrderCreateStatus = false;
        /// <summary>
        /// Same buffering flag for the feedback event, which has no arguments to store.
        /// </summary>
        private bool isOrderShowFeedback = false;
        /// <summary>
        /// True from SubscribeEvent or OnResumeForm until the next OnPause; decides whether worker
        /// events are handled now or buffered.
        /// </summary>
        private bool isFormVisible = false;
        /// <summary>
        /// Buffered copy of the latest status event; a later event while hidden overwrites it, so
        /// only the last status is replayed.
        /// </summary>
        private ApiDeliveryWorker.State orderCreateStatus;
        private string orderCreateMessage = null;
        /// <summary>
        /// Also updated by UpdateOrderStatus whenever a handled status carries a timestamp.
        /// </summary>
        private double? orderCreateTstamp = null;
        private OrderInfo orderCreateOrderInfo = null;

        /// <summary>
        /// Starts the form for a new send; the caller receives SendError's Canceled result through
        /// its own OnActivityResult with requestCode.
        /// </summary>
        public static void Show(Activity context, int requestCode, OrderRequest orderRequest)
        {
            Intent intent = new Intent(context, typeof(OrderSendNewForm));
            intent.PutExtra("paramOrderRequest", UtilShared.Serialized(orderRequest));
            // The slide animation is applied by the calling activity right after it starts this
            // one.
            context.StartActivityForResult(intent, requestCode);
			context.OverridePendingTransition(Resource.Animation.slide_left_r, Resource.Animation.nothing);			
        }

        /// <summary>
        /// Same as Show but adds paramIsRestoreState, so OnCreateView calls RestoreState on the
        /// worker instead of Create.
        /// </summary>
        public static void Restore(Activity context, int requestCode, OrderRequest orderRequest)
        {
            Intent intent = new Intent(context, typeof(OrderSendNewForm));
            intent.PutExtra("paramOrderRequest", UtilShared.Serialized(orderRequest));
            intent.PutExtra("paramIsRestoreState", true);
            context.StartActivityForResult(intent, requestCode);
			context.OverridePendingTransition(Resource.Animation.slide_left_r, Resource.Animation.nothing);			
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Captured before anything else so error reports from this method can name the class.
            className = this.GetType().Name + ".";
            Util.UtilContext = this;
            configExternal = AppConfig.External;

            SetContentView(Resource.Layout.OrderSendNewForm);

            // Dark status bar icons are requested only when the configured status bar colour is
            // light, so the icons stay readable.
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                var flags = (int)Window.DecorView.SystemUiVisibility;
                flags |= (int)SystemUiFlags.LightStatusBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }

            // LightNavigationBar needs API 27; on older versions only the navigation bar colour
            // below is set.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 27) // android 8.1 O_MR1
            {
                if (Util.IsLight(AppColor.ListItemBottomPanelBG))
                {
                    var flags = (int)Window.DecorView.SystemUiVisibility;
                    flags |= (int)SystemUiFlags.LightNavigationBar;
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
                }
            }
            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            this.Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);

            imgCaptionBG = FindViewById<ImageView>(Resource.Id.imgCaptionBG);
            lblCaption = FindViewById<TextView>(Resource.Id.lblCaption);

            vProcessing = FindViewById<RelativeLayout>(Resource.Id.vProcessing);
            lblProcessingTitle = FindViewById<TextView>(Resource.Id.lblProcessingTitle);
            pbSend = FindViewById<ImageView>(Resource.Id.pbSend);

            vFinish = FindViewById<RelativeLayout>(Resource.Id.vFinish);
            lblFinishTitle = FindViewById<TextView>(Resource.Id.lblFinishTitle);
            lblNumber = FindViewById<TextView>(Resource.Id.lblNumber);
            lblDate = FindViewById<TextView>(Resource.Id.lblDate);
            lblType = FindViewById<TextView>(Resource.Id.lblType);
            lblDateDelivery = FindViewById<TextView>(Resource.Id.lblDateDelivery);
            lblAddressTitle = FindViewById<TextView>(Resource.Id.lblAddressTitle);
            lblAddress = FindViewById<TextView>(Resource.Id.lblAddress);
            lblType = FindViewById<TextView>(Resource.Id.lblType);
            lblSumTitle = FindViewById<TextView>(Resource.Id.lblSumTitle);
            lblSum = FindViewById<TextView>(Resource.Id.lblSum);
            lblSumBonusTitle = FindViewById<TextView>(Resource.Id.lblSumBonusTitle);
            lblSumBonus = FindViewById<TextView>(Resource.Id.lblSumBonus);
            bonusDivider = FindViewById<TextView>(Resource.Id.bonusDivider);
            lblSumCardTitle = FindViewById<TextView>(Resource.Id.lblSumCardTitle);
            lblSumCard = FindViewById<TextView>(Resource.Id.lblSumCard);
            cardDivider = FindViewById<TextView>(Resource.Id.cardDivider);
            lblSumCashTitle = FindViewById<TextView>(Resource.Id.lblSumCashTitle);
            lblSumCash = FindViewById<TextView>(Resource.Id.lblSumCash);
            lblPayed = FindViewById<TextView>(Resource.Id.lblPayed);
            lblOrderIsChanged = FindViewById<TextView>(Resource.Id.lblOrderIsChanged);

            vBefitProgram = FindViewById<RelativeLayout>(Resource.Id.vBefitProgram);
            lblBefitProgramTitle = FindViewById<TextView>(Resource.Id.lblBefitProgramTitle);
            lblBefitProgram = FindViewById<TextView>(Resource.Id.lblBefitProgram);

            lblComm = FindViewById<TextView>(Resource.Id.lblComm);

            btnMain = FindViewById<Button>(Resource.Id.btnMain);
            btnGoOrder = FindViewById<Button>(Resource.Id.btnGoOrder);
            llGoOrder = FindViewById<LinearLayout>(Resource.Id.llGoOrder);

            // свойства компонент
            Overload.SetColor(pbSend, AppColor.FormText);
            // Removing before adding keeps a single handler even if this code runs more than once
            // on the same buttons.
            btnMain.Click -= this.ShowMainForm;
            btnMain.Click += this.ShowMainForm;

            btnGoOrder.Click -= this.ShowHistoryForm;
            btnGoOrder.Click += this.ShowHistoryForm;

            //параметры
            string s = Intent.GetStringExtra("paramOrderRequest") ?? string.Empty;
            // An empty extra leaves orderRequest null and goes on to build the view.
            if (UtilShared.IsNotNull(s))
            {
                try
                {
                    // The extra holds the string written by UtilShared.Serialized in Show or
                    // Restore.
                    orderRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderRequest>(s);
                }
                catch (Exception ex)
                {
                    // On a parse failure the error is reported and OnCreate returns before
                    // OnCreateView, so no send is started and the view keeps its layout defaults.
                    ApiDeliveryWorker.SendError("Ошибка десереализации <OrderRequest> при создании заказа", new string[]{ this.className, "OnCreate", "str:" + s, "ex.Message: " + ex.Message });
                    return;
                }
            }

            isRestoreState = Intent.GetBooleanExtra("paramIsRestoreState", false);

            // Static reference to the most recently created instance; each OnCreate overwrites it.
            self = this;

            // Reset so Back does not jump to the main tab until StateToComplete sets it again.
            isStateComleate = false;
            OnCreateView();
        }

        /// <summary>
        /// Spinner state: Back is blocked while the worker sends. Also re-entered when a Register
        /// status arrives.
        /// </summary>
        private void StateToProcess()
        {
            isBackDisabled = true;
            Overload.StartProgressBar(pbSend);
            Overload.SetVisible(vProcessing, true, true);
            Overload.SetVisible(vFinish, false, false);
        }

        /// <summary>
        /// Final state: unblocks Back, swaps the spinner panel for the summary, and shows the
        /// go-to-order buttons only when the bonus system is active.
        /// </summary>
        private void StateToComplete()
        {
            isStateComleate = true;
            Util.HideKeyboard(this);
            isBackDisabled = false;
            Overload.SetVisible(vProcessing, false, false);
            Overload.StopProgressBar(pbSend);
            Overload.SetVisible(vFinish, true, true);

            Overload.SetVisible(llGoOrder, AppSettings.BonusSystem.IsActive, true);
        }

        /// <summary>
        /// Opens the tab host on the history list with ClearTop, so activities above an existing
        /// tab host are removed, then closes this form.
        /// </summary>
        private void ShowHistoryListForm(object sender, EventArgs e)
        {
            Intent a = new Intent(this, typeof(TabHostForm));
            a.PutExtra("paramShowActivity", typeof(HistoryListForm).Name);
            a.AddFlags(ActivityFlags.ClearTop);
            StartActivity(a);

            CloseForm();
        }

        /// <summary>
        /// async void click handler: the history lookup by the order's ExternalId is awaited before
        /// the intent starts, and ExternalId must have a value or .Value throws. Without a stored
        /// record the history form opens without the paramHistory extra.
        /// </summary>
        private async void ShowHistoryForm(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(TabHostForm));
            intent.PutExtra("paramShowActivity", typeof(HistoryForm).Name);
            History history = await DatabaseHelper.GetHistoryAsync(this.orderRequest.Order.ExternalId.Value);
            if (history != null)
                intent.PutExtra("paramHistory", UtilShared.Serialized(history));
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);

            CloseForm();
        }

        /// <summary>
        /// Returns to the tab host showing the group list; used by the Main button and by Back
        /// after completion.
        /// </summary>
        private void ShowMainForm(object sender, EventArgs e)
        {
            Intent a = new Intent(this, typeof(TabHostForm));
            a.PutExtra("paramShowActivity", typeof(GroupListActivityGroup).Name);
            a.AddFlags(ActivityFlags.ClearTop);
            StartActivity(a);

            CloseForm();
        }

        /// <summary>
        /// Reports failure to the caller: the Canceled result carries a fixed marker, the message
        /// (default text when null or empty) and the isCall flag, then the form finishes.
        /// </summary>
        private void SendError(string message = null, bool isCall = false)
        {
            message = string.IsNullOrEmpty(message) ? "Не удалось отправить заказ" : message;

            Intent a = new Intent();
            a.PutExtra("ResultFromActivity", "OrderSend");
            a.PutExtra("paramMessage", message);
            a.PutExtra("paramIsCall", isCall);
            this.SetResult(Result.Canceled, a);

            CloseForm();
        }

        /// <summary>
        /// Opens ReviewForm for a result; the rating comes back through OnActivityResult under
        /// REQUESTCODE_FEEDBACK.
        /// </summary>
        private void ShowFeedbackForm()
        {
            Intent intent = new Intent(this, typeof(ReviewForm));
            StartActivityForResult(intent, REQUESTCODE_FEEDBACK, ActivityOptions.MakeCustomAnimation(this, Resource.Animation.enter_from_right, Resource.Animation.nothing).ToBundle());
        }

        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != REQUESTCODE_FEEDBACK)
                return;

            // Dismissing ReviewForm without an Ok result, or with no data, ends the flow with no
            // store prompt.
            if (resultCode != Result.Ok || data == null)
                return;

            // A rate of 0 is also what GetIntExtra returns when the extra is missing; both stop
            // here.
            var rate = data.GetIntExtra("paramRate", 0);
            if (rate == 0)
                return;

            ShowFeedbackMarket(data.GetIntExtra("paramRate", 0));
        }

        protected override void OnResume()
        {
            base.OnResume();
            // OnResumeForm replays any status or feedback event that arrived while paused.
            OnResumeForm();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Marks the form hidden so later worker events are buffered instead of touching the
            // UI.
            OnStopForm();
        }

        private void CloseForm()
        {
            this.Finish();
            // 0 gives no enter animation to the revealed activity; this one leaves with the hold
            // animation.
            this.OverridePendingTransition(0, Resource.Animation.hold);
        }

        /// <summary>
        /// Starts true so Back does nothing before the send begins; StateToProcess keeps it true
        /// and StateToComplete clears it.
        /// </summary>
        private bool isBackDisabled = true;
        public override void OnBackPressed()
        {
            if (this.isBackDisabled)
                return;

            // After completion Back leads to the main tab rather than to the activity that started
            // the send.
            if (isStateComleate)
            {
                ShowMainForm(null, null);
            }
            else
            {
                base.OnBackPressed();
            }

            this.OverridePendingTransition(0, Resource.Animation.hold);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Detaches from the shared order worker so it stops calling into this destroyed
            // activity.
            UnSubscribeEvent();
        }

        //----------------------------------------------------------------------
        private void SubscribeEvent()
        {
            // Unsubscribing first keeps exactly one handler of each kind even when this is called
            // again.
            this.UnSubscribeEvent();

            if (AppDelegate.Sender?.Order != null)
                AppDelegate.Sender.Order.OnStatusChanged += UpdateOrdersStatusIfNeeded;
            if (AppDelegate.Sender?.Order != null)
                AppDelegate.Sender.Order.OnShowFeedback += ShowFeedbackIfNeeded;

            // Marks the form visible right away, so the OnResume that follows creation returns
            // early in OnResumeForm.
            this.isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            if (AppDelegate.Sender?.Order != null)
                AppDelegate.Sender.Order.OnStatusChanged -= UpdateOrdersStatusIfNeeded;
            if (AppDelegate.Sender?.Order != null)
                AppDelegate.Sender.Order.OnShowFeedback -= ShowFeedbackIfNeeded;
        }

        /// <summary>
        /// Called by the worker, possibly off the UI thread. When visible the update is posted with
        /// RunOnUiThread; otherwise the arguments are stored for OnResumeForm.
        /// </summary>
        private void UpdateOrdersStatusIfNeeded(ApiDeliveryWorker.State status, string message, double? tstamp, OrderInfo orderInfo)
        {
            if (this.isFormVisible)
            {
                RunOnUiThread(() => { UpdateOrderStatus(status, message, tstamp, orderInfo); });
            }
            else
            {
                this.orderCreateStatus = status;
                this.orderCreateMessage = message;
                this.orderCreateTstamp = tstamp;
                this.orderCreateOrderInfo = orderInfo;
            }

            // Example: an event while paused sets the flag; OnResumeForm later calls this method
            // while visible, which dispatches the stored values and clears the flag.
            this.isUpdateOrderCreateStatus = !this.isFormVisible;
        }

        /// <summary>
        /// Same visible-or-buffer pattern as status updates.
        /// </summary>
        private void ShowFeedbackIfNeeded()
        {
            if (this.isFormVisible)
            {
                RunOnUiThread(() => ShowFeedback());
            }

            this.isOrderShowFeedback = !this.isFormVisible;
        }

        private void OnResumeForm()
        {
            // Skips the replay when already visible, which is the case for the first resume after
            // SubscribeEvent.
            if (this.isFormVisible)
                return;

            // Set before the replays so both handlers dispatch to the UI instead of buffering
            // again.
            this.isFormVisible = true;

            if (this.isUpdateOrderCreateStatus)
                UpdateOrdersStatusIfNeeded(this.orderCreateStatus, this.orderCreateMessage, this.orderCreateTstamp, this.orderCreateOrderInfo);

            if (this.isOrderShowFeedback)
                ShowFeedbackIfNeeded();
        }

        private void OnStopForm()
        {

            this.isFormVisible = false;
        }

        private void OnCreateView()
        {
            Overload.SetVisible(imgCaptionBG, AppConfig.CaptionImageBG, true);
            lblCaption.Text = UtilShared.ToUpper("Отправка заказа", AppConfig.CaptionTextUpper);
            lblProcessingTitle.Text = "Подождите, идет отправка заказа…";
            lblFinishTitle.Text = "Ваш заказ успешно принят";
            lblAddressTitle.Text = "Адрес";
            lblSumTitle.Text = "Сумма заказа";
            lblSumBonusTitle.Text = "Оплачено бонусами";
            lblSumCardTitle.Text = "Оплачено картой";
            // A wallet name is appended to the card title when the request flags that payment;
            // with neither flag the title stays as set above.
            if (orderRequest.IsApplePay)
                lblSumCardTitle.Text = lblSumCardTitle.Text + string.Format(" ({0})", "\uf8ff" + "Pay");
            else if (orderRequest.IsGooglePay)
                lblSumCardTitle.Text = lblSumCardTitle.Text + string.Format(" ({0})", "Google Pay");

            lblSumCashTitle.Text = "К оплате";
            lblPayed.Text = "Заказ оплачен";
            lblOrderIsChanged.Text = "В заказе произошли изменения. Для просмотра изменений пройдите в карточку заказа";
            Overload.SetText(btnMain, "На главную".ToUpper());
            Overload.SetText(btnGoOrder, "К заказу".ToUpper());
            Overload.SetText(this.lblBefitProgramTitle, "Состав");

            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, lblCaption);

            Util.SetTextFontBold(lblNumber);
            Util.SetTextFontBold(AppConfig.FontSizeLarge, lblSumCash);
            Util.SetTextFontBold(AppConfig.FontSizeMedium, lblSumCashTitle, lblPayed);

            Util.SetTextFont(AppConfig.FontSizeLarge, lblProcessingTitle, lblFinishTitle, lblSum, lblPayed);
            Util.SetTextFont(AppConfig.FontSizeMedium, lblAddressTitle, lblDateDelivery, lblAddress, lblSumTitle, lblSumBonus, this.lblSumCard, lblType, lblBefitProgramTitle, lblBefitProgram);
            Util.SetTextFont(AppConfig.FontSizeSmall, lblSumBonusTitle, this.lblSumCardTitle, lblComm, btnMain, btnGoOrder);
            Util.SetTextFont(AppConfig.FontSizeListItemDesc, lblDate);
            Util.SetTextFont(AppConfig.FontSizeSmall, lblOrderIsChanged);

            Util.SetTextColor(AppColor.CaptionText, lblCaption);
            Util.SetTextColor(AppColor.FormText, lblProcessingTitle, lblFinishTitle, lblNumber, lblAddressTitle, lblDateDelivery, lblDate, lblType, lblAddress, lblBefitProgramTitle, lblBefitProgram, lblComm, lblSumTitle);
            Util.SetTextColor(AppColor.Price, lblSum);
            Util.SetTextColor(AppColor.Bonus, lblSumBonusTitle, lblSumBonus);
            Util.SetTextColor(AppColor.Card, lblSumCardTitle, lblSumCard);
            Util.SetTextColor(AppColor.Discount, lblSumCashTitle, lblSumCash);
            Util.SetTextColor(AppColor.WarningText, lblOrderIsChanged);

            // создаем заказ
            StateToProcess();

            // Subscribing after the spinner is shown and before the worker is called lets a status
            // raised during Create or RestoreState reach this form.
            SubscribeEvent();

            // When Sender or its Order is null neither call is made, and the spinner stays up with
            // Back blocked.
            if (isRestoreState)
                ((AppDelegate.Sender?.Order != null) ? AppDelegate.Sender?.Order : null)?.RestoreState(orderRequest);
            else
                ((AppDelegate.Sender?.Order != null) ? AppDelegate.Sender?.Order : null)?.Create(orderRequest);
        }

        /// <summary>
        /// Register means the worker is still sending; Canceled and Fail end in SendError; every
        /// other state is treated as success. Both final branches clear the saved send state in
        /// AppSettings.
        /// </summary>
        private void UpdateOrderStatus(ApiDeliveryWorker.State status, string message, double? tstamp, OrderInfo orderInfo)
        {
            if (status == ApiDeliveryWorker.State.Register)
            {
                this.StateToProcess();
            }
            else if (ApiDeliveryWorker.State.Canceled == status || ApiDeliveryWorker.State.Fail == status)
            {
                AppSettings.OrderSendSavedState = null;
                this.SendError(message, false);
            }
            else
            {
                AppSettings.OrderSendSavedState = null;
                OrderCreateComplete(orderInfo);
            }

            // A null timestamp keeps the previously stored value.
            if (tstamp.HasValue)
                this.orderCreateTstamp = tstamp;
        }

        private void OrderCreateComplete(OrderInfo orderInfo)
        {
            // Code of the first payment item, or null when any link in the chain is null; used
            // only for the metrics event.
            var paymentTypeCode = orderRequest?.Order?.PaymentItems?.FirstOrDefault()?.PaymentType?.Code;
            // The send event is reported only when the bonus system is active and the external
            // config enables it.
            if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListOrderSend)
                Metrica.EventSendOrder(AppSettings.OwnerPhone, orderInfo?.Number ?? string.Empty, orderRequest.Order.FullSum, orderRequest.Discount, orderRequest.Bonus, orderRequest.Order.IsSelfService, paymentTypeCode, orderRequest.IsBonus);     

            // Self-service picks a pre-order or an immediate confirmation text, depending on
            // whether the date was chosen manually.
            if (orderRequest.Order.IsSelfService)
            {
                this.lblFinishTitle.Text = this.orderRequest.IsManualDeliveryDate ? AppConfig.External.CreatePrepareOrderResultSelfServiceConfirmedMessage : AppConfig.External.CreateOrderResultSelfServiceConfirmedMessage;
            }
            else
            {
                // A missing orderInfo or duration falls back to 60 minutes, which renders as "1
                // ч".
                int durationInMinutes = orderInfo?.DurationInMinutes ?? 60;
                string waitTimeString = string.Empty;
                // Under an hour, 45 gives "45 мин". Zero or a negative value leaves the wait text
                // empty.
                if (durationInMinutes > 0 && durationInMinutes < 60)
                {
                    waitTimeString = durationInMinutes.ToString() + " " + "мин".ToLower();
                }
                else if (durationInMinutes >= 60)
                {
                    // Minutes are split into hours and minutes by adding them to
                    // DateTime.MinValue: 90 gives 01:30, rendered "1 ч 30 мин"; 120 gives "2 ч"
                    // because zero minutes are omitted.
                    DateTime dt = DateTime.MinValue.AddMinutes(durationInMinutes);
                    waitTimeString = dt.Hour.ToString() + " " + "ч".ToLower();
                    if (dt.Minute > 0)
                    {
                        waitTimeString = waitTimeString + " " + dt.Minute.ToString() + " " + "мин".ToLower();
                    }
                }

                if (!orderRequest.IsManualDeliveryDate)
                {
                    // The {Time} placeholder in the configured message is replaced with the wait
                    // text.
                    this.lblFinishTitle.Text = this.configExternal.CreateOrderResultConfirmedMessage.Replace("{Time}", waitTimeString);
                }
                else
                {
                    // A manual date uses the pre-order message, or the self-service message when
                    // that one is empty.
                    this.lblFinishTitle.Text = UtilShared.IsNull(this.configExternal.CreatePrepareOrderResultConfirmedMessage) ? this.configExternal.CreateOrderResultSelfServiceConfirmedMessage : this.configExternal.CreatePrepareOrderResultConfirmedMessage;
                }
            }

            string s = orderInfo?.Number ?? string.Empty;
            // The number row is hidden when the worker returned no number.
            Overload.SetVisible(this.lblNumber, !UtilShared.IsNull(s), true);
            this.lblNumber.Text = s;
            this.lblDate.Text = this.orderRequest.Order.DateCreate.ToString("dd.MM.yyyy HH:mm");
            this.lblType.Text = !this.orderRequest.Order.IsSelfService ? "Доставка" : (this.orderRequest.IsSelfInside ? this.configExternal.SelfServiceInsideText : "С собой");
            DateTime dateTime = DateTime.MinValue;
            // Delivery time source order: the date returned by the worker, then the request's Date
            // string if it parses, then the creation time.
            if (orderInfo != null && orderInfo.DeliveryDate != null)
            {
                dateTime = orderInfo.DeliveryDate.Value;
            }
            else if (!DateTime.TryParse(this.orderRequest.Order.Date, out dateTime))
            {
                dateTime = this.orderRequest.Order.DateCreate;
            }
            // The time is prefixed with "~" when the config marks it as approximate, otherwise
            // with a space.
            this.lblDateDelivery.Text = string.Format("{0} {1}{2}", dateTime.ToString("dd.MM.yyyy"), AppConfig.OrderSendFormDeliveryTimeApproximately ? "~" : " ", dateTime.ToString("HH:mm"));
            this.lblAddressTitle.Text = (this.orderRequest.Order.IsSelfService ? "Точка" : "Адрес");
            if (this.orderRequest.Order.IsSelfService)
            {
                Overload.SetText(this.lblAddress, this.orderRequest.DeliveryRestaurantName);
            }
            else if (this.orderRequest.Order.Address != null)
            {
                this.lblAddress.Text = this.orderRequest.Order.Address.Name;
            }
            // The address title follows the address label's visibility, so it hides along with an
            // empty address.
            Overload.SetVisible(this.lblAddressTitle, Overload.IsVisible(this.lblAddress), true);
            // Shown total is FullSum minus Discount: 1000 and 100 give 900.
            this.lblSum.Text = UtilShared.ToCurrencyStr(this.orderRequest.Order.FullSum - this.orderRequest.Discount, true);
            // The bonus row appears only when bonuses were used and their amount is positive.
            if (this.orderRequest.IsBonus && this.orderRequest.Bonus > 0m)
            {
                Overload.SetVisible(this.lblSumBonusTitle, true, true);
                Overload.SetVisible(this.lblSumBonus, true, true);
                this.lblSumBonus.Text = UtilShared.ToCurrencyStr(this.orderRequest.Bonus, true);
                Overload.SetVisible(this.bonusDivider, true, true);
            }
            else
            {
                Overload.SetVisible(this.lblSumBonusTitle, false, true);
                Overload.SetVisible(this.lblSumBonus, false, true);
                Overload.SetVisible(this.bonusDivider, false, true);
            }
            // The card row needs at least one payment item with the online pay code and a non-null
            // online pay order id. Its amount is the sum of all such items.
            if (this.orderRequest.Order.PaymentItems != null && this.orderRequest.Order.PaymentItems.Count > 0 && this.orderRequest.Order.PaymentItems.FindIndex((PaymentItem x) => x.PaymentType.Code == AppConfig.External.OnlinePayTypeCode) >= 0 && !UtilShared.IsNull(this.orderRequest.OnlinePayOrderId))
            {
                this.lblSumCard.Text = UtilShared.ToCurrencyStr(this.orderRequest.Order.PaymentItems.Where((PaymentItem x) => x.PaymentType.Code == AppConfig.External.OnlinePayTypeCode).Sum((PaymentItem y) => y.Sum), true);
                Overload.SetVisible(this.lblSumCardTitle, true, true);
                Overload.SetVisible(this.lblSumCard, true, true);
                Overload.SetVisible(this.cardDivider, true, true);
            }
            else
            {
                Overload.SetVisible(this.lblSumCardTitle, false, true);
                Overload.SetVisible(this.lblSumCard, false, true);
                Overload.SetVisible(this.cardDivider, false, true);
            }
            // d totals the CASH and CARD items and only decides whether an amount is still due.
            // The amount shown is FullSum - Discount - Bonus, e.g. 1000 - 100 - 200 = 700.
            decimal d = (this.orderRequest.Order.PaymentItems == null) ? 0m : (from x in this.orderRequest.Order.PaymentItems where x.PaymentType.Code == "CASH" || x.PaymentType.Code == "CARD"
                                                                               select x).Sum(delegate (PaymentItem y)
                                                                               {
                                                                                   return y.Sum;
                                                                               });
            // Local function, so the same delegate can be removed and then added on the popup.
            void popup_OkClick()
            {
                this.ShowHistoryForm(this.btnGoOrder, null);
            }
            if (d > 0m)
            {
                this.lblSumCash.Text = UtilShared.ToCurrencyStr(this.orderRequest.Order.FullSum - this.orderRequest.Discount - this.orderRequest.Bonus, true);
            }
            Overload.SetVisible(this.lblSumCashTitle, d > 0m, true);
            Overload.SetVisible(this.lblSumCash, Overload.GetVisible(this.lblSumCashTitle), true);
            // Exactly one of the to-pay row and the paid label is visible.
            Overload.SetVisible(this.lblPayed, !Overload.GetVisible(this.lblSumCashTitle), true);
            // The composition panel is shown only for the befit app type and shows the first
            // item's name.
            Overload.SetVisible(this.vBefitProgram, AppConfig.AppType == "befit", true);
            this.lblBefitProgram.Text = this.orderRequest?.Order?.Items?.FirstOrDefault()?.Name;
            Overload.SetVisible(this.lblComm, !UtilShared.IsNull(this.orderRequest.Order.CommentOriginal), false);
            this.lblComm.Text = this.orderRequest.Order.CommentOriginal;
            Overload.SetHidden(this.lblOrderIsChanged, true);
            Overload.SetVisible(lblDate, AppConfig.OrderSendFormShowCreateDate, true);

            // Success without orderInfo while the bonus system is active is shown as still
            // processing, with a non-cancelable dialog offering to open the order card.
            if (orderInfo == null && AppSettings.BonusSystem.IsActive)
            {
                Overload.SetHidden(this.lblFinishTitle, true);
                Overload.SetText(this.lblCaption, "Заказ обрабатывается".ToUpper());

                var popup = new PopupSimpleDialog("Отправка заказа", "Мы пытаемся отправить Ваш заказ. Вы можете перейти в карточку заказа для отслеживания актуального статуса.\nПерейти в карточку заказа?", "Да", "Нет", null);
                popup.OkClick -= popup_OkClick;
                popup.OkClick += popup_OkClick;
                popup.Cancelable = false;
                popup.Show(this);
            }
            else
            {
                this.lblCaption.Text = UtilShared.ToUpper("Заказ отправлен", AppConfig.CaptionTextUpper);
            }

            // Runs last, so the summary is filled before it becomes visible and Back is unblocked.
            StateToComplete();
        }

        /// <summary>
        /// Waits FeedbackAfterOrderSendPause seconds before asking. Ok opens ReviewForm and Cancel
        /// turns the after-send prompt off; no handler is attached here for the third button.
        /// </summary>
        private async void ShowFeedback()
        {
            await Task.Delay(TimeSpan.FromSeconds(this.configExternal.FeedbackAfterOrderSendPause));

            var a = new PopupSimpleDialog("Оценить приложение", "Оцените наше приложение. Нам важно ваше мнение", "Оценить", "Нет, спасибо", "Напомнить позже");
            a.OkClick -= this.ShowFeedbackForm;
            a.OkClick += this.ShowFeedbackForm;
            a.CancelClick -= DisableFeedbackAfterOrderSend;
            a.CancelClick += DisableFeedbackAfterOrderSend;
            a.Show(this);
        }

        /// <summary>
        /// Any returned rating sets the after-send feedback setting to true. Only ratings above 3
        /// go on to the store review prompt.
        /// </summary>
        private void ShowFeedbackMarket(int rate)
        {
            AppSettings.IsFeedbackAfterOrderSend = true;
            if (rate <= 3)
            {
                return;
            }
            var a = new PopupSimpleDialog("Оставить отзыв", UtilShared.ToFormat("Благодарим за вашу оценку! Оставьте отзыв в {0}", new object[] { AppConstant.IsOs ? "App Store" : "Google Play" }), "Оставить отзыв", "Нет, спасибо", null);
            a.OkClick -= this.OpenMarket;
            a.OkClick += this.OpenMarket;
            a.Show(this);
        }

        /// <summary>
        /// Cancel handler of the rating dialog; clears the after-send feedback setting.
        /// </summary>
        internal static void DisableFeedbackAfterOrderSend()
        {
            AppSettings.IsFeedbackAfterOrderSend = false;
        }

        private async void OpenMarket()
        {
            // The link is built from the store that Util reports for this app; nothing opens when
            // no link is returned.
            string itemMarket = UtilShared.GetUpdateLink(Util.GetAppStore(this));
            if (UtilShared.IsNull(itemMarket))
            {
                return;
            }
            await Util.OpenAppByUrlAsync(itemMarket, this);
        }
    }
}
