/*
 * Shows the details of one earlier order inside a tab host: the order arrives as JSON in the
 * "paramHistory" intent extra, is kept in history, and is drawn by RefreshOrderInfo, while
 * RefreshButton decides which actions are offered. Later versions of the same order come through
 * AppDelegate.Sender's OnChangeOrder event into ChangeOrderIfNeeded, which redraws at once when
 * the form is visible or sets isChangeHistory so OnResumeForm redraws on return. When a positive
 * interval is configured, each redraw arms RunTimerUpdate, which asks for a status update after
 * that delay. RepeatOrder rebuilds a fresh basket from the order's items through AddBasket, saves
 * it and opens the basket screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.Views;

using Newtonsoft.Json;
    
namespace LanviZa
{
    /// <summary>
    /// Portrait-only activity that runs inside a MenuActivityGroup; the group's parent activity is
    /// used as the context for starting other screens.
    /// </summary>
    [Activity(Label = "Заказ", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class HistoryForm : Activity
    {
        /// <summary>
        /// Static link to the live instance: set in OnResume and cleared in CloseForm and
        /// OnDestroy, so it is null once the form closes.
        /// </summary>
        public static HistoryForm self;

        /// <summary>
        /// Order-list caption as first built in OnCreate; RefreshOrderInfo puts it back on every
        /// redraw.
        /// </summary>
        string lblOrderCaptionHint = string.Empty;

        //состояние активности
        private bool isFormVisible = false;

        //id текущей истории
        public Guid historyID;
        //контейнер для выбранных товаров
        private List<Basket> basketList;

        /// <summary>
        /// Type name sent as the source when a deserialization error is reported.
        /// </summary>
        private string className;
        /// <summary>
        /// The order being shown; ChangeOrderIfNeeded replaces the whole object when an event
        /// carries the same LocalId.
        /// </summary>
        private History history;

        /// <summary>
        /// Order items list; UpdateProductListSource stretches it to full height so it scrolls with
        /// svClient rather than by itself.
        /// </summary>
        private ListView lvOrder;
        private TextView lblNumber;
        private TextView lblStatusCaption;
        private TextView lblStatus;
        private TextView lblDateDelivery;
        private TextView lblAddress;
        private TextView lblAddressCaption;
        private TextView lblPay;
        private TextView lblPayCaption;
        private TextView lblDeliverySum;
        private TextView lblSumWithoutDiscount;
        private TextView lblSumCaption;
        private TextView lblSum;
        private TextView lblReciepient;
        private TextView lblComm;
        private TextView lblOrderCaption;
        private TextView lblDurationCaption;
        private TextView lblDuration;

        /// <summary>
        /// ImageView used as the refresh button; it stays hidden while pbStatus is shown.
        /// </summary>
        private ImageView btnRefresh;
        private Button btnBack;
        private Button btnRepeat;
        private Button btnFeedback;
        private Button btnCall;
        private Button btnLocationCourier;
        /// <summary>
        /// ImageView used as a progress indicator through StartProgressBar and StopProgressBar.
        /// </summary>
        private ImageView pbStatus;

        private LinearLayout vCall;
        private LinearLayout vRepeat;
        /// <summary>
        /// Bottom action bar; OnCreate adds the tab widget height to its bottom margin.
        /// </summary>
        private LinearLayout llBottom;
        private LinearLayout vComment;
        private RelativeLayout vDeliverySum;
        private RelativeLayout vSumWithoutDiscount;

        private ScrollView svClient;

        /// <summary>
        /// Grandparent activity (the parent of the hosting MenuActivityGroup) used to start
        /// activities, open maps and show dialogs.
        /// </summary>
        private Activity context;
        /// <summary>
        /// Set when an order change arrived while the form was hidden, so the next OnResumeForm
        /// redraws.
        /// </summary>
        private bool isChangeHistory;
        /// <summary>
        /// Progress of the current order update; Processing shows the status animation, anything
        /// else stops it.
        /// </summary>
        private AppProcessStatusType historyStatus;
        /// <summary>
        /// Optional message from the "paramMessage" extra; null when the extra is missing or cannot
        /// be read.
        /// </summary>
        private Message message;
        private ConfigExternal configExternal;
        /// <summary>
        /// Organization record, loaded from the database on the first call-button click and kept
        /// afterwards.
        /// </summary>
        private OrganizationInfo organization;
        /// <summary>
        /// Cancels the pending auto-update delay; null when no delay is armed.
        /// </summary>
        private CancellationTokenSource ctsUpdate;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            className = this.GetType().Name;

            // The form is hosted by a MenuActivityGroup, whose own parent becomes the context for
            // navigation.
            this.context = ((Activity)(this.Parent as MenuActivityGroup)).Parent;

            // Makes this activity the shared context used by Util helpers.
            Util.UtilContext = this;

            Overload.TabHostActivity(this)?.SetStatusBarColor(AppColor.StatusBarBG);

            SetContentView(Resource.Layout.form_history);

            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);

            configExternal = AppConfig.External;

            btnBack = (Button)FindViewById(Resource.Id.btnBack);
            lblNumber = (TextView)FindViewById(Resource.Id.lblNumber);
            lblStatusCaption = (TextView)FindViewById(Resource.Id.lblStatusCaption);
            lblStatus = (TextView)FindViewById(Resource.Id.lblStatus);
            lblDateDelivery = (TextView)FindViewById(Resource.Id.lblDateDelivery);
            lblAddressCaption = (TextView)FindViewById(Resource.Id.lblAddressCaption);
            lblAddress = (TextView)FindViewById(Resource.Id.lblAddress);
            lblPayCaption = (TextView)FindViewById(Resource.Id.lblPayCaption);
            lblPay = (TextView)FindViewById(Resource.Id.lblPay);
            
            lblDurationCaption = (TextView)FindViewById(Resource.Id.lblDurationCaption);
            lblDuration = (TextView)FindViewById(Resource.Id.lblDuration);

            vDeliverySum = (RelativeLayout)FindViewById(Resource.Id.vDeliverySum);
            TextView lblDeliverySumCaption = (TextView)FindViewById(Resource.Id.lblDeliverySumCaption);
            lblDeliverySum = (TextView)FindViewById(Resource.Id.lblDeliverySum);

            vSumWithoutDiscount = (RelativeLayout)FindViewById(Resource.Id.vSumWithoutDiscount);
            TextView lblSumWithoutDiscountCaption = (TextView)FindViewById(Resource.Id.lblSumWithoutDiscountCaption);
            lblSumWithoutDiscount = (TextView)FindViewById(Resource.Id.lblSumWithoutDiscount);

            // Lookup result is discarded.
            FindViewById<TextView>(Resource.Id.lblDiscountCaption);
            lblSumCaption = (TextView)FindViewById(Resource.Id.lblSumCaption);
            lblSum = (TextView)FindViewById(Resource.Id.lblSum);

            btnLocationCourier = (Button)FindViewById(Resource.Id.btnLocationCourier);

            //
            // vClient
            //
            var lblReciepientCaption = (TextView) FindViewById(Resource.Id.lblReciepientCaption);
            lblReciepient = (TextView)FindViewById(Resource.Id.lblReciepient);

            //
            // vComment
            //
            var lblCommCaption = (TextView) FindViewById(Resource.Id.lblCommCaption);
            lblComm = (TextView)FindViewById(Resource.Id.lblComm);

            //
            // lblOrderCaption
            //
            lblOrderCaption = (TextView)FindViewById(Resource.Id.lblOrderCaption);


            //
            // btnCall
            //
            btnCall = (Button)FindViewById(Resource.Id.btnCall);

            //
            // btnRepeat
            //
            btnRepeat = (Button)FindViewById(Resource.Id.btnRepeat);

            //
            // btnFeedback
            //
            btnFeedback = (Button)FindViewById(Resource.Id.btnFeedback);

            //
            // btnRefresh
            //
            btnRefresh = (ImageView)FindViewById(Resource.Id.btnRefresh);

            //
            // lvOrder
            //
            lvOrder = (ListView)FindViewById(Resource.Id.lvOrder);
            llBottom = (LinearLayout)FindViewById(Resource.Id.llBottom);

            vCall = (LinearLayout)FindViewById(Resource.Id.vCall);
            vRepeat = (LinearLayout)FindViewById(Resource.Id.vRepeat);
            svClient = (ScrollView)FindViewById(Resource.Id.svClient);
            vComment = (LinearLayout)FindViewById(Resource.Id.vComment);

            pbStatus = (ImageView)FindViewById(Resource.Id.pbStatus);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(AppConfig.FieldCaptionTextBold, lblReciepientCaption, lblCommCaption, lblOrderCaption);
            Util.SetTextFontBold(lblNumber, lblStatus);
            Util.SetTextFont(lblStatusCaption, lblAddress, lblAddressCaption, lblPayCaption, lblPay, lblDeliverySumCaption, lblDeliverySum, lblSumCaption, lblSum, lblSumWithoutDiscountCaption, lblSumWithoutDiscount, btnLocationCourier, lblReciepient, lblComm, btnCall, btnRepeat, btnFeedback);
            
            // The status background image is shown only when the configuration asks for it.
            if (AppConfig.CaptionImageBG)
                FindViewById<ImageView>(Resource.Id.pbStatusBG).Visibility = ViewStates.Visible;

            btnBack.Text = "Заказ".ToUpper(AppConfig.CaptionTextUpper);
            lblStatusCaption.Text = "Статус";
            lblPayCaption.Text = "Способ оплаты";
            lblSumCaption.Text = "Итого (со скидкой)";
            lblSumWithoutDiscountCaption.Text = "Итого";
            lblReciepientCaption.Text = "Получатель".ToUpper(AppConfig.FieldCaptionTextUpper);
            lblCommCaption.Text = "Комментарий".ToUpper(AppConfig.FieldCaptionTextUpper);
            lblOrderCaption.Text = "Блюда в заказе".ToUpper(AppConfig.FieldCaptionTextUpper);
            btnLocationCourier.Text = "Отследить курьера".ToUpper();
            btnCall.Text = "Позвонить".ToUpper();
            btnRepeat.Text = "Повторить".ToUpper();
            btnFeedback.Text = "Оставить отзыв";

            // The delivery-sum row starts hidden, and nothing in this form shows it again.
            vDeliverySum.SetHidden(true);

            // Saved after the caption was set above, so redraws restore the same text.
            lblOrderCaptionHint = lblOrderCaption.Text;
            // The status indicator starts hidden; RefreshOrderInfo shows it only while
            // historyStatus is Processing.
            pbStatus.Visibility = ViewStates.Gone;
            pbStatus.SetColor(AppColor.ButtonOnTitleSelectBG);
            //
            // данные переданные из вызывающего окна
            //
            var historyStr = this.Intent.GetStringExtra("paramHistory") ?? string.Empty;

            // Only JsonSerializationException is handled; on it the error is reported, a toast
            // shown and the form closed before any handler is attached or anything drawn.
            try
            {
                history = JsonConvert.DeserializeObject<History>(historyStr);
            }
            catch (JsonSerializationException ex)
            {
                ApiDeliveryWorker.SendError("Ошибка десереализации List<History>", className, "OnCreate", historyStr, ex.Message);
                Util.ToastShow("Информация о заказе недоступна", UtilShared.ToastLength.Long, this);
                CloseForm();
                return;
            }

            // The message is optional, so any failure here just leaves it null.
            try
            {
                message = JsonConvert.DeserializeObject<Message>(this.Intent.GetStringExtra("paramMessage") ?? string.Empty);
            }
            catch
            {
                message = null;
            }

            // Public copy of the order's local id for code outside this class.
            historyID = history.LocalId;

            //
            // события
            //
            btnBack.Click += delegate
            {
                CloseForm();
            };

            // A manual refresh shows messages to the user, unlike the silent updates that OnCreate
            // triggers.
            btnRefresh.Click += delegate 
            {
                UpdateOrderInfoAsync();
            };

            btnRepeat.Click += delegate
            {
                RepeatOrder();
            };

            // Passes the order id, its number and the serialized opinion; the review form is
            // started from context with request code 0, so any result goes to the host activity.
            btnFeedback.Click += delegate
            {
                Intent intent = new Intent(this, typeof(ReviewOrderForm));
                intent.PutExtra("paramOrderId", history.OrderId.ToString());
                intent.PutExtra("paramOrderNumber", history.Number);
                intent.PutExtra("paramOpinion", JsonConvert.SerializeObject(history.Opinion));

                context.StartActivityForResult(intent, 0, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.enter_right_in, Resource.Animation.fade_out).ToBundle());
            };

            // Alpha below 1 is treated as a disabled button. The order is refreshed silently
            // first, and history is read after the await, so it reflects any replacement
            // ChangeOrderIfNeeded made during the update. Maps open only when both coordinates are
            // strictly positive; for example 55.7 and 37.6 pass, while 0 or a negative value gives
            // the toast.
            btnLocationCourier.Click += async delegate
            {
                if (btnLocationCourier.Alpha < 1)
                    return;

                await UpdateOrderInfoAsync(false);

                if (history.OrderInfo.CourierInfo != null && history.OrderInfo.CourierInfo.Location != null && history.OrderInfo.CourierInfo.Location.Latitude > 0 && history.OrderInfo.CourierInfo.Location.Longitude > 0)
                {
                    CallMaps(history.OrderInfo.CourierInfo.Location.Latitude, history.OrderInfo.CourierInfo.Location.Longitude);
                }
                else
                {
                    Util.ToastShow("Не удается отследить курьера. Попробуйте повторить позднее", UtilShared.ToastLength.Short, this);
                }
            };

            // The call block appears only when an organization phone is configured; the click
            // handler loads the organization once and then reuses the cached record.
            if (!string.IsNullOrEmpty(AppSettings.OrganizationPhone))
            {
                vCall.Visibility = ViewStates.Visible;

                btnCall.Click += delegate
                {
                    if (organization == null)
                    {
                        organization = DatabaseHelper.GetOrganization();
                    }

                    Util.OpenPhoneList(organization?.PhoneList, organization?.PhoneOriginalList, context);
                };
            }
            else
            {
                vCall.Visibility = ViewStates.Gone;
            }

            //
            // контроллы
            //
            historyStatus = (AppDelegate.Sender?.ChangeOrderId == history.LocalId) ? AppDelegate.Sender.ChangeOrderStatus : AppProcessStatusType.Completed;
            // Tab widget height, or 0 when the tab host or widget cannot be found; for example a
            // 120 px widget and a 16 px margin give a 136 px bottom margin.
            var tabHeight = context?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;
            var layout = (LinearLayout.LayoutParams)llBottom.LayoutParameters;
            layout.BottomMargin += tabHeight;
            llBottom.LayoutParameters = layout;

            // The order is drawn before the handler is subscribed, and SubscribeEvent marks the
            // form visible, so the first OnResume does not draw it a second time.
            RefreshOrderInfo();
            SubscribeEvent();

            //
            // Берется статус из истории и накладывается на полученный из общего заказа
            // (информация из общего списка во многом старее и бывает неактуальной)
            //
            var orderState = (ApiDeliveryWorker.State)Intent.Extras.GetInt("orderState", (int)ApiDeliveryWorker.State.New);
            var orderStatus = Intent.Extras.GetString("orderStatus");

            // When a status is given it is written into the order, shown at once, and a silent
            // update is requested.
            if (orderStatus.IsNotNull())
            {
                history.OrderInfo.Status = orderStatus;
                history.State = orderState;
                history.Status = orderStatus;

                SetStatus(orderState, orderStatus);
                UpdateOrderInfo(false);
            }

            // A further silent update can be configured on every open, even if one was already
            // requested above.
            if (AppConfig.External.OrderStatusUpdateAfterOpenForm)
                UpdateOrderInfo(false);

            // A URL attached to the message is shown in a dialog over the host activity.
            if (message?.Url != null && message.Url.IsNotNull())
                MessageListForm.ShowUrlDialog(context, message);
        }

        /// <summary>
        /// Maps an order state to its status color: New and Register share a color, as do Completed
        /// and Canceled; Fail has its own, and any other state gets the normal form text color.
        /// </summary>
        public static Color GetColor(ApiDeliveryWorker.State state)
        {
            switch (state)
            {
                case ApiDeliveryWorker.State.Fail: return AppColor.OrderStatusNotSent;
                case ApiDeliveryWorker.State.New: return AppColor.OrderStatusNew;
                case ApiDeliveryWorker.State.Register: return AppColor.OrderStatusNew;
                case ApiDeliveryWorker.State.Cooking: return AppColor.OrderStatusCook;
                case ApiDeliveryWorker.State.OnWay: return AppColor.OrderStatusTransfered;
                case ApiDeliveryWorker.State.Completed: return AppColor.OrderStatusClosed;
                case ApiDeliveryWorker.State.Canceled: return AppColor.OrderStatusClosed;

                default: return AppColor.FormText;
            }
        }

        private void UpdateProductListSource(List<Basket> productList)
        {
            // A new adapter is created on each call; the list is then sized to all its rows and
            // the outer scroll view returns to the top.
            lvOrder.Adapter = new HistoryProductListAdapter(this, productList);
            Util.SetListViewHeightBasedOnChildren(lvOrder);
            svClient.SmoothScrollTo(0, 0);
        }

        private void RefreshButton()
        {
            // Repeat is offered unless it is hidden by config or an order type is required, and
            // with the only-closed option it needs a Completed order.
            vRepeat.SetVisible((!configExternal.HistoryOrderRepeatButtonHidden && !configExternal.OrderTypeRequired && (!configExternal.HistoryOrderRepeatButtonOnlyClosed || history.State == ApiDeliveryWorker.State.Completed)), true);

            // Refresh is offered only for orders that are still open and have a server OrderId,
            // and never while the progress indicator is visible.
            if (history.State != ApiDeliveryWorker.State.Completed && history.State != ApiDeliveryWorker.State.Canceled && history.OrderId != null && history.OrderId != Guid.Empty)
            {
                btnRefresh.SetVisible(!pbStatus.IsVisible(), true);
            }
            else
            {
                btnRefresh.Visibility = ViewStates.Gone;
            }

            // Feedback is offered only for Completed orders whose opinion is missing or has not
            // been sent.
            btnFeedback.SetVisible((!AppConfig.External.FeedbackButtonHidden && history.State == ApiDeliveryWorker.State.Completed && (history.Opinion == null || !history.Opinion.IsSend)), true);
            // The bottom bar is shown if any of btnCall, vRepeat or vCall is visible; the feedback
            // button does not count here.
            llBottom.SetVisible(btnCall.IsVisible() || vRepeat.IsVisible() || vCall.IsVisible(), true);
            // Courier tracking is offered only for delivery (not self-service) orders that have
            // order info and are in the OnWay state, and only when enabled in config.
            btnLocationCourier.SetVisible((AppConfig.External.CourierLocationButtonVisible && history != null && !history.IsSelfService && history.OrderInfo != null && history.State == ApiDeliveryWorker.State.OnWay), true);

        }

        /// <summary>
        /// Показ карты маршрута
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        private void CallMaps(double latitude, double longitude)
        {
            // Any exception from opening the maps app becomes the same toast the courier button
            // shows.
            try
            {
                Util.OpenMapsApp(latitude, longitude, context);
            }
            catch
            {
                Util.ToastShow("Не удается отследить курьера. Попробуйте повторить позднее", UtilShared.ToastLength.Short, context);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The instance becomes reachable through self each time it is resumed.
            self = this;

            // Redraws only if a change arrived while the form was hidden.
            OnResumeForm();
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Marks the form hidden, so later order changes are stored and redrawn on resume.
            OnStopForm();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribing on destroy stops the event from calling back into a dead activity.
            self = null;

            UnSubscribeEvent();
        }

        /// <summary>
        /// Старт процесса анимации обновления статуса заказа
        /// </summary>
        private void StartUpdateStatusAnimation()
        {
            // Showing the indicator and hiding the refresh button together keeps the user from
            // starting a second refresh during an update.
            pbStatus.Visibility = ViewStates.Visible;
            pbStatus.StartProgressBar();
            btnRefresh.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Остановка процесса анимации обновления статуса заказа
        /// </summary>
        public void StopUpdateStatusAnimation()
        {
            // pbStatus must be hidden before RefreshButton runs, because RefreshButton keeps
            // btnRefresh hidden while the indicator is visible.
            pbStatus.Visibility = ViewStates.Gone;
            pbStatus.StopProgressBar();

            RefreshButton();
        }

        #region Вызывающие события

        //
        // Показать корзину
        //
        private void ShowBasketActivity()
        {
            // Restarts the tab host with ClearTop and names BasketForm as the screen to show.
            Intent intent = new Intent(this, typeof(TabHostForm));
            intent.PutExtra("paramShowActivity", typeof(BasketForm).Name);
            intent.AddFlags(ActivityFlags.ClearTop);

            ((Activity)context).StartActivity(intent);
        }

        #endregion Вызывающие события

        #region Вспомогательные процедуры

        /// <summary>
        /// Closes via back navigation in the hosting group; OnDestroy follows once the form is
        /// gone.
        /// </summary>
        public void CloseForm()
        {
            //
            // Закрытие формы через возвращение обратно и автоматическое закрытие.
            // После того, как форма реально закроется автматически будет вызван OnDestroy
            //
            CancelTimerUpdate();
            // The pending timer is cancelled first so no update fires after the form is closed.
            self = null;
            ((Activity)(this.Parent as MenuActivityGroup))?.OnBackPressed();
        }

        #endregion

        #region Обработки событий для историй

        private void SubscribeEvent()
        {
            // Removing first prevents the same handler from being attached twice.
            UnSubscribeEvent();
            AppDelegate.Sender.OnChangeOrder += new AppDelegate.EventChangeOrder(ChangeOrderIfNeeded);
            this.isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            // Removing a handler that is not attached has no effect, so this is harmless before
            // SubscribeEvent.
            AppDelegate.Sender.OnChangeOrder -= ChangeOrderIfNeeded;
        }
        
        /// <summary>
        /// Handles every order change broadcast by the sender and ignores those for other orders.
        /// The new object replaces history and its status is stored. If visible, Processing starts
        /// the animation and Completed redraws everything; other statuses are only stored. UI work
        /// goes through RunOnUiThread so it runs on the UI thread whatever thread raises the event.
        /// </summary>
        private void ChangeOrderIfNeeded(History newHistory, AppProcessStatusType newHistoryStatus)
        {
            if (newHistory.LocalId != history.LocalId)
                return;

            history = newHistory;
            historyStatus = newHistoryStatus;

            if (isFormVisible && historyStatus == AppProcessStatusType.Processing)
            {
                RunOnUiThread(new Action(StartUpdateStatusAnimation));
            }

            if (isFormVisible && historyStatus == AppProcessStatusType.Completed)
            {
                RunOnUiThread(new Action(RefreshOrderInfo));
            }

            // When visible the change was already shown, so the flag is cleared; when hidden it is
            // set for OnResumeForm.
            isChangeHistory = !isFormVisible;
        }

        private void OnResumeForm()
        {
            // The first resume after OnCreate returns here, because SubscribeEvent already set the
            // form visible.
            if (isFormVisible)
                return;

            this.isFormVisible = true;

            if (isChangeHistory)
                RefreshOrderInfo();
        }

        private void OnStopForm()
        {
            this.isFormVisible = false;
        }

        /// <summary>
        /// Повторить заказ
        /// </summary>
        private async Task RepeatOrder()
        {
            // Starts from an empty basket each time, so repeated taps do not add to an earlier
            // attempt.
            basketList = new List<Basket>();

            bool isNotFind = false;
            var terminalIdList = AppSettings.TerminalIdActiveList;
            
            // Ids of products with no stock left, one entry per terminal stop-list record, so a
            // product out of stock at two terminals appears twice.
            var stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();
            
            // Items not found locally only set isNotFind; items skipped for the reasons below do
            // not.
            foreach (OrderItem item in history.OrderItemList)
            {
                Product product = DatabaseHelper.GetProduct(item.Id);
                if (product != null)
                {
                    //
                    // Доставки и чаевые не добавляются
                    //
                    if (product.IsDeliveryService || product.IsServiceFee || !product.IsIncludedInMenu)
                        continue;

                    //
                    // Блюдо запрещено заказывать в указанном терминале
                    //
                    if (terminalIdList != null && product.ProhibitedToSaleOn != null)
                    {
                        // Terminals left after removing those where the product is prohibited; for
                        // example active {A, B} minus prohibited {A} leaves B, so the item is
                        // kept, while prohibited {A, B} leaves none and it is skipped.
                        var existTerminalForSell = terminalIdList.Except(product.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any();

                        if (!existTerminalForSell)
                            continue;
                    }
                    
                    //
                    // Проверка на наличие в стоп листе всех терминалов
                    //
                    if (stopList == null || !stopList.Any() || terminalIdList == null || !terminalIdList.Any() || stopList.Count(s => s == product.Id) < terminalIdList.Count())
                    {
                        // Runs unless the product is stopped at every active terminal; with two
                        // active terminals, two stop entries skip it and one entry keeps it.
                        int existCount;
                        // Turns the ordered amount into a unit count: scale 1 truncates the
                        // amount, scale 0.5 with amount 1.5 gives 3, and a scale of zero or less
                        // gives 1.
                        if (product.WeightScale == 1)
                            existCount = (int)item.Amount;
                        else if (product.WeightScale > 0)
                            existCount = (int)(item.Amount / product.WeightScale);
                        else
                            existCount = 1;

                        // The count is capped at MaxCountInOrder when a positive limit is set.
                        if (product.MaxCountInOrder > 0 && existCount > product.MaxCountInOrder)
                            existCount = product.MaxCountInOrder;

                        await AddBasket(product, existCount);
                    }
                }
                else
                {
                    isNotFind = true;
                }
            }

            if (basketList.Count > 0)
            {
                //
                // Сохранение накопленной Basket
                //
                var result = DatabaseHelper.SaveBasket(basketList);
                // On a failed save the user is told and nothing is broadcast or opened.
                if (!result)
                {
                    Util.ToastShow("Заказ не может быть продублирован", UtilShared.ToastLength.Long, this);
                    return;
                }

                // Other screens are notified of the new basket before it is shown.
                Overload.RaiseEventChangeBasket(this, basketList);

                if (isNotFind)
                    Util.ToastShow("Заказ изменен, некоторые позиции на данный момент недоступны для заказа", UtilShared.ToastLength.Short, this);

                //
                // Показать корзину
                //
                ShowBasketActivity();
            }
            else
            {
                // Reached when every item was skipped or not found, so nothing is saved.
                Util.ToastShow("Данный заказ не может быть продублирован. Ни один из товаров недоступен для заказа", UtilShared.ToastLength.Short, this);
            }
        }

        /// <summary>
        /// Добавление товара в корзину
        /// </summary>
        /// <param name="product"></param>
        /// <param name="count"></param>
        private async Task AddBasket(Product product, int count)
        {
            // Products that cannot be ordered with the current order type (a non-empty message
            // from the check) are silently left out.
            if (!string.IsNullOrEmpty(BasketForm.CheckOrderTypeAvailable(product)))
                return;

            List<OrderItemModifier> orderItemModifierList = null;

            // Modifiers are loaded into the product itself; only those marked IsChecked become
            // order modifiers.
            product.ModifierExList = await DatabaseHelper.GetModifierExListAsync(product.Id);

            if (product.ModifierExList != null && product.ModifierExList.Count > 0)
            {
                foreach (var modifier in product.ModifierExList)
                {
                    if (modifier.IsChecked)
                    {
                        if (orderItemModifierList == null)
                            orderItemModifierList = new List<OrderItemModifier>();

                        // Each modifier gets a new OrderItemId; this id is not part of the
                        // duplicate comparison below.
                        OrderItemModifier itemModifier = new OrderItemModifier
                        {
                            Id = modifier.Modifier.Id,
                            Name = modifier.Modifier.Name,
                            Code = modifier.Modifier.Code,
                            Category = modifier.Modifier.Category,
                            OrderItemId = Guid.NewGuid()
                        };

                        if (modifier.IsGroup)
                        {
                            itemModifier.GroupId = new Guid(modifier.Modifier.GroupId.ToString());
                            itemModifier.GroupName = modifier.GroupName;
                        }

                        decimal sum = modifier.Modifier.GetPriceByTerminal();

                        itemModifier.Amount = modifier.Count;

                        //
                        // Цена у модификаторов может быть равна нулю, поэтому нельзя ставит сумму этим модификаторам.
                        // На сервере отрабатывает только номенклатура у которой sum=0
                        //
                        if (sum != 0)
                        {
                            // Only priced modifiers carry price and sum; the charged quantity
                            // excludes the free part and never goes below zero, for example price
                            // 50, count 3, free 1 gives 100.
                            itemModifier.FreeQuantity = modifier.FreeQuantity;
                            itemModifier.Price = sum;
                            itemModifier.Sum = sum * Math.Max(0, modifier.Count - modifier.FreeQuantity);
                            if (modifier.Modifier?.VatCode != null)
                                itemModifier.VatCode = modifier.Modifier.VatCode;
                        }

                        orderItemModifierList.Add(itemModifier);
                    }
                }
            }


            int index = -1;

            //
            // Подакцизные не группируются в одну корзину
            //
            if (!product.IsExcise)
            {
                // Excise products skip this search and always get their own basket line. Others
                // merge with a line for the same product that has no modifiers, or with one whose
                // modifier list is equal.
                if (orderItemModifierList == null)
                {
                    //
                    // Поиск позиций в корзине без модификаторов
                    //
                    index = basketList.FindIndex((x) => { return (x.Product.Id == product.Id && x.ModifierList == null); });

                }
                else
                {
                    //
                    // Получаем все дубли и среди них проверяем сигнатуру модификаторов
                    //
                    foreach (Basket bas in basketList.FindAll((x) => { return (x.Product.Id == product.Id && x.ModifierList != null && x.ModifierList.Count == orderItemModifierList.Count); }))
                    {
                        bool isEqual = true;
                        // Lists are compared position by position on Amount, Sum, GroupId,
                        // GroupName, Id and Name, so the same modifiers in a different order count
                        // as different.
                        for (int i = 0; i <= bas.ModifierList.Count - 1; i++)
                        {
                            if (bas.ModifierList[i].Amount != orderItemModifierList[i].Amount ||
                                bas.ModifierList[i].Sum != orderItemModifierList[i].Sum ||
                                bas.ModifierList[i].GroupId != orderItemModifierList[i].GroupId ||
                                bas.ModifierList[i].GroupName != orderItemModifierList[i].GroupName ||
                                bas.ModifierList[i].Id != orderItemModifierList[i].Id ||
                                bas.ModifierList[i].Name != orderItemModifierList[i].Name
                                )
                            {
                                isEqual = false;
                                break;
                            }
                        }

                        if (isEqual)
                        {
                            index = basketList.FindIndex((x) => { return x.Id == bas.Id; });
                            break;
                        }
                    }
                }
            }


            //
            // Цена товара с модификаторами при выборе в качестве цены по умолчанию
            //
            decimal price = (product.GetPriceByTerminal() + (product.IsPriceModifier ? product.GetModifierDefaultSumByTerminal() : 0)) * product.WeightScale;

            //
            // Нет в корзине - добавляем
            //
            if (index < 0)
            {
                // Unit price is (product price plus default modifier sum when IsPriceModifier)
                // times WeightScale; for example (200 + 30) × 1 = 230, and count 2 gives a sum of
                // 460. New lines take Order from the current list size.
                basketList.Add(new Basket()
                {
                    Order = basketList.Count,
                    Product = product,
                    Count = count,
                    Sum = price * count,
                    ModifierList = orderItemModifierList
                });
            }
            else
            {
                //
                // Нашли - редактируем
                //
                basketList[index].Count += count;
                // The sum is recomputed from the merged count rather than added, and the equal
                // modifier list replaces the stored one.
                basketList[index].Sum = price * basketList[index].Count;
                basketList[index].ModifierList = orderItemModifierList;
            }

            //
            // Metrica: Добавление в корзину
            //
            if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListAddBasket)
                Metrica.EventAddBasket(AppSettings.OwnerPhone, product.Name, price);
        }

        /// <summary>
        /// Обновляем информацию по заказу
        /// </summary>
        private void RefreshOrderInfo()
        {
            // Redraws the whole form from history: status animation, header, address, payment,
            // totals, comment, items, status label and buttons, and arms the auto-update timer at
            // the end.
            if (historyStatus == AppProcessStatusType.Processing)
                StartUpdateStatusAnimation();
            else
                StopUpdateStatusAnimation();

            if (AppConfig.AppType == ApiFront.AppType.befit)
            {
                // For this app type the header shows the items string instead of the order number.
                lblNumber.Text = history.OrderItemString;
            }
            else
            {
                lblNumber.Text = history.Number.IsNull() ? "Без номера" : string.Format("{0} {1}", "№", history.Number);
            }
            string btnCaption = "Заказ".ToUpper(AppConfig.CaptionTextUpper);
            // The creation date is added to the title only when it is set.
            if (history.DateCreate > DateTime.MinValue)
                btnCaption = btnCaption + string.Format(" ({0})", history.DateCreateStr);

            btnBack.SetText(btnCaption);

            lblDateDelivery.Text = history.DateDeliveryStr;

            //
            // Адрес
            //
            lblAddressCaption.Text = history.IsSelfService ? "Точка" : "Адрес";
            // Self-service orders show the terminal name with its own caption; delivery orders
            // show the address.
            lblAddress.Text = history.IsSelfService ? history.TerminalName : history.AddressName;

            if (history.PaymentTypeString.IsNotNull())
            {
                lblPay.SetVisible(true, true);
                lblPay.Text = history.PaymentTypeString;
            }
            else
            {
                lblPay.SetHidden(true);
            }
            // The payment caption follows the visibility of its value.
            lblPayCaption.SetVisible(lblPay.IsVisible(), true);

            lblDurationCaption.SetHidden(true);
            lblDuration.SetHidden(true);

            // With a discount, the row without discount shows history.Sum and the total uses the
            // discount colors; without one that row is hidden. The total itself always shows
            // SumWithDiscount.
            if (history.Discount > 0)
            {
                vSumWithoutDiscount.SetVisible(true, true);
                lblSumCaption.SetHidden(false);
                lblSumCaption.SetTextColor(AppColor.Discount);
                lblSum.SetTextColor(AppColor.Discount);
                lblSumCaption.SetText("Итого (со скидкой)");

                lblSumWithoutDiscount.Text = history.Sum.ToCurrencyStr(true);
            }
            else
            {
                lblSumCaption.SetTextColor(AppColor.Price);
                lblSumCaption.SetVisible(true, true);
                lblSum.SetTextColor(AppColor.Price);
                lblSumCaption.SetText("Итого");

                vSumWithoutDiscount.SetHidden(true);
            }

            //
            // ВНИМАНИЕ !!!
            // Расчет скидки перенесен с мобильного приложения на сервер. 
            // ВНИМАНИЕ !!!
            //
            lblSum.Text = history.SumWithDiscount.ToCurrencyStr(true);

            //
            // Клиент
            //
            lblReciepient.Text = history.Reciepient;

            //
            // Комментарий
            //
            lblComm.Text = history.Comment;

            //
            // Кнопки
            //
            vComment.SetVisible(lblComm.Text.IsNotNull(), true);


            List<Basket> orderProductList = new List<Basket>();

            // Items are redrawn as display-only baskets holding just the name, count and sum.
            if (history?.OrderItemList?.Any() == true)
            {
                foreach (OrderItem item in history.OrderItemList)
                {
                    // Count is the amount with its fraction dropped; Weight carries a fractional
                    // amount and is -1 for whole amounts, so 1.5 gives count 1 and weight 1.5, and
                    // 2 gives count 2 and weight -1.
                    Basket orderProduct = new Basket
                    {
                        Count = Decimal.ToInt16(item.Amount),
                        Sum = item.Sum,
                        Product = new Product
                        {
                            Name = item.Name
                        }
                    };

                    // Заменяем поле Weight - если в заказе не целое кол-во - если целое - то минус 1
                    if (item.Amount - Math.Truncate(item.Amount) > 0)
                        orderProduct.Product.Weight = item.Amount;
                    else
                        orderProduct.Product.Weight = -1;

                    orderProductList.Add(orderProduct);
                }
            }

            UpdateProductListSource(orderProductList);
            lblOrderCaption.SetText(lblOrderCaptionHint);

            SetStatus(history.State, history.Status);
            RefreshButton();

            // Each redraw re-arms the timer, so updates repeat as long as redraws follow them.
            if (AppConfig.External.OrderStatusAutoUpdateInterval > 0)
                RunTimerUpdate();
        }

        private void UpdateOrderInfo(bool isShowMessage = true)
        {
            // Starts the update without waiting, for callers that cannot await.
            UpdateOrderInfoAsync(isShowMessage);
        }

        private async Task UpdateOrderInfoAsync(bool isShowMessage = true)
        {
            // No request is made while the archive is loading or an order-change update is
            // running.
            if (AppDelegate.Sender?.ArchiveLoadingStatus == AppProcessStatusType.Processing || AppDelegate.Sender?.ChangeHistoryUpdatingStatus == AppProcessStatusType.Processing)
                return;

            await AppDelegate.Sender?.UpdateOrderInfoAsync(history, isShowMessage, context);
        }

        private void SetStatus(ApiDeliveryWorker.State state, string status)
        {
            // Text and color are set together so the color matches the shown state.
            lblStatus.SetText(status);
            lblStatus.SetTextColor(GetColor(state)); 
        }

        private async void RunTimerUpdate()
        {
            // Any earlier pending delay is cancelled so only one timer is armed.
            CancelTimerUpdate();
            // The source is disposed when the delay ends, but the field keeps its reference until
            // CancelTimerUpdate clears it.
            using (ctsUpdate = new CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(AppConfig.External.OrderStatusAutoUpdateInterval), ctsUpdate.Token);
                }
                catch
                {
                    // Cancellation ends the wait quietly without requesting an update.
                    return;
                }
            }

            // The timed update shows messages like a manual refresh.
            UpdateOrderInfo();
        }

        private void CancelTimerUpdate()
        {
            // The source may already be disposed by RunTimerUpdate's using block, so any exception
            // from Cancel or Dispose is swallowed.
            try
            {
                ctsUpdate?.Cancel();
                ctsUpdate?.Dispose();
            }
            catch
            {
                this.ctsUpdate = null;
            }

            // The field is cleared in every case, marking that no timer is pending.
            this.ctsUpdate = null;
        }
        #endregion
    }
}
