/*
 * Shows the stored order history in a list and keeps it in step with the shared
 * AppDelegate.Sender, which loads the order archive and updates order statuses in the background.
 * From the list the user can open an order, delete an entry, or repeat an order into the basket.
 * OnCreate builds the views, loads the list through UpdateListAsync and InitHistoryListAsync, and
 * only then subscribes to the sender's events. Handlers touch the UI only while isFormVisible is
 * true; while the form is hidden they set flags and queue changed order ids, and OnResumeForm
 * replays these when the form is shown again. A cancellable delay held in ctsUpdate periodically
 * asks the sender to refresh all order statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace LanviZa
{
    [Activity(Label = ("Мои заказов"), ScreenOrientation = (global::Android.Content.PM.ScreenOrientation)1)]
    public class HistoryListForm : Activity
    {
        /// <summary>
        /// Set to the current instance in OnResume and cleared in OnDestroy and CloseForm, so it is
        /// null whenever no instance is resumed.
        /// </summary>
        public static HistoryListForm self;
        /// <summary>
        /// Rows shown by the adapter, including any Footer entries inserted by
        /// InitHistoryListAsync, so a ListView position indexes straight into this list.
        /// </summary>
        private List<History> historyList;
        private ListView lvHistory;
        private ImageView pbStatus;
        private ImageView btnRefresh;
        private ImageView pbRefresh;
        private TextView lblEmptyList;
        /// <summary>
        /// The parent activity when this form is hosted inside an activity group, otherwise the
        /// form itself; used for Util, for the sender calls and for the URL dialog.
        /// </summary>
        private Activity context;

        /// <summary>
        /// Debounce flag: after any item click, further clicks are ignored for 1.5 seconds.
        /// </summary>
        private bool clickItem;

        /// <summary>
        /// When true, changeOrderIdList holds ids of orders whose data changed while the form was
        /// hidden; OnResumeForm redraws their rows.
        /// </summary>
        private bool isChangeOrder;
        private List<Guid> changeOrderIdList;
        /// <summary>
        /// The four flags below record that a sender event arrived while the form was hidden, so
        /// OnResumeForm can replay it.
        /// </summary>
        private bool isChangeHistoryUpdatingStart;
        private bool isChangeHistoryUpdatingComplete;
        private bool isChangeArchiveLoadingStart;
        private bool isChangeArchiveLoadingComplete;
        /// <summary>
        /// Set true by SubscribeEvent or OnResumeForm and false by OnStopForm; every animation
        /// method and sender handler checks it before touching views.
        /// </summary>
        private bool isFormVisible;
        /// <summary>
        /// Optional message passed in as JSON; if it carries a URL, a dialog is shown once the list
        /// has loaded.
        /// </summary>
        private Message message;
        /// <summary>
        /// Rebuilt from scratch on each repeat request and filled by AddBasket.
        /// </summary>
        private List<Basket> basketList;
        /// <summary>
        /// The order matters: views are set up first, then the list is loaded, then events are
        /// subscribed, then an optional status refresh runs, and finally the URL dialog is shown.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Parent is non-null when the activity runs inside an activity group, and the group is
            // then used as the context.
            this.context = this.Parent == null ? this : this.Parent;
            Util.UtilContext = this.context;

            Overload.TabHostActivity(this)?.SetStatusBarColor(AppColor.StatusBarBG);
            SetContentView(Resource.Layout.HistoryList);

            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);

            lvHistory = FindViewById<ListView>(Resource.Id.listView);
            Button btnBack = FindViewById<Button>(Resource.Id.btnBack);
            btnRefresh = FindViewById<ImageView>(Resource.Id.btnRefresh);
            pbStatus = FindViewById<ImageView>(Resource.Id.pbStatus);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);
            // A missing extra becomes an empty string, and any deserialization exception leaves
            // message null, so the URL check further down tolerates both cases.
            try
            {
                message = JsonConvert.DeserializeObject<Message>(Intent.GetStringExtra("paramMessage") ?? string.Empty);
            }
            catch
            {
                message = null;
            }

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            if (AppConfig.CaptionImageBG)
            {
                FindViewById<ImageView>(Resource.Id.imageViewBackground).Visibility = ViewStates.Visible;
            }
            btnBack.Text = UtilShared.ToUpper("Мои заказы", AppConfig.CaptionTextUpper);
            Util.SetTextFont(lblEmptyList);
            lblEmptyList.Text = "Список заказов пуст";
            pbStatus.SetColor(AppColor.ButtonOnTitleSelectBG);
            pbRefresh.SetColor(AppColor.FormTextListView);

            // Removing the named handler before adding it keeps a single subscription for each
            // event.
            lvHistory.ItemClick -= listView_ItemClick;
            lvHistory.ItemClick += listView_ItemClick;
            lvHistory.ItemLongClick -= listView_ItemLongClick;
            lvHistory.ItemLongClick += listView_ItemLongClick;

            btnBack.Click -= delegate { CloseForm(); };
            btnBack.Click += delegate { CloseForm(); };

            btnRefresh.Click -= delegate
            {
                // The refresh button clears the list and asks the sender to download the archive;
                // the list is rebuilt when the sender raises its archive-loading events.
                lvHistory.Adapter = null;
                DownloadArchive();
            };
            btnRefresh.Click += delegate
            {
                lvHistory.Adapter = null;
                DownloadArchive();
            };

            pbStatus.SetHidden();
            // isFormVisible is still false during this first load, so the animation helpers it
            // calls return early, and only its direct view changes apply.
            await UpdateListAsync();
            SubscribeEvent();

            // A status refresh on open needs the config option, no archive download in progress,
            // and a last refresh more than a minute ago or in the future.
            if (AppConfig.External.OrderListStatusUpdateAfterOpenForm)
            {
                if (AppDelegate.Sender?.ArchiveLoadingStatus != AppProcessStatusType.Processing && ChechOrderListStatusRefresh())
                {
                    await AppDelegate.Sender.UpdateAllOrderAsync(false, context);
                }
            }

            if ((this.message?.Url != null) && (UtilShared.IsNotNull(this.message.Url)))
            {
                MessageListForm.ShowUrlDialog(context, this.message);
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper that lets synchronous callers, such as event lambdas and the
        /// popup remove action, start a reload without waiting for it.
        /// </summary>
        public void UpdateList()
        {
            UpdateListAsync();
        }

        /// <summary>
        /// Hides the indicators and clears the adapter first. If the sender is loading the archive,
        /// it shows the loading animation and returns with the list left empty, and
        /// OnArchiveLoadingComplete reloads later. Otherwise it loads the rows and binds a new
        /// adapter, and the finally block restores the refresh button, the empty label and the
        /// status spinner. A null Sender counts as not processing.
        /// </summary>
        public async Task UpdateListAsync()
        {
            lblEmptyList.SetHidden();
            btnRefresh.SetHidden();
            pbStatus.SetHidden();
            pbRefresh.StartProgressBar();
            lvHistory.Adapter = null;

            if (AppDelegate.Sender?.ArchiveLoadingStatus != AppProcessStatusType.Processing)
            {
                StopUpdateAnimation();
            }
            else
            {
                StartUpdateAnimation();
                return;
            }

            try
            {
                await InitHistoryListAsync();
                // Each reload creates a new adapter, so the repeat handler is attached to that
                // adapter; it leads to OnRepeatClick.
                lvHistory.Adapter = new HistoryListAdapter(this, historyList);
                ((HistoryListAdapter)lvHistory.Adapter).OnOrderRepeatClick -= OnRepeatClick;
                ((HistoryListAdapter)lvHistory.Adapter).OnOrderRepeatClick += OnRepeatClick;
            }
            finally
            {
                pbRefresh.StopProgressBar();
                btnRefresh.SetVisible();

                // The finally block runs even if loading threw, so the empty label shows whenever
                // historyList is null or has no items.
                lblEmptyList.SetVisible(historyList == null || !historyList.Any());

                // The status spinner reflects whether the sender is still updating order statuses
                // at the moment the load finishes.
                if (AppDelegate.Sender?.ChangeHistoryUpdatingStatus == AppProcessStatusType.Processing)
                {
                    StartUpdateStatusAnimation();
                }
                else
                {
                    StopUpdateStatusAnimation();
                }
            }
        }

        private void ShowBasketActivity()
        {
            // Opens the tab host and passes the BasketForm type name as the paramShowActivity
            // extra.
            Intent intent = new Intent(this, typeof(TabHostForm));
            intent.PutExtra("paramShowActivity", typeof(BasketForm).Name);
            this.StartActivity(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // OnResumeForm then restarts the timer and replays any events that arrived while the
            // form was hidden.
            self = this;
            OnResumeForm();
        }

        /// <summary>
        /// Redraws one row in place. The child index is the list index minus FirstVisiblePosition;
        /// for example, index 7 with first visible position 5 gives child 2. A row that is off
        /// screen has a null view and is skipped. Only entries with a non-empty LocalId and a
        /// non-null status are touched.
        /// </summary>
        private void RefreshOrderInfo(Guid historyId)
        {
            int historyIndex = historyList.FindIndex(x => x.LocalId == historyId);
            if (historyIndex >= 0 && historyList[historyIndex].LocalId != Guid.Empty && UtilShared.IsNotNull(historyList[historyIndex].Status))
            {
                View view = lvHistory.GetChildAt(historyIndex - lvHistory.FirstVisiblePosition);
                if (view is null)
                {
                    return;
                }
                HistoryListAdapter.ChangeStatus(view.FindViewById<TextView>(Resource.Id.lblProductName),
                                                view.FindViewById<TextView>(Resource.Id.lblStatus),
                                                view.FindViewById<TextView>(Resource.Id.lblPrice),
                                                historyList[historyIndex]);
            }
        }

        protected async void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (clickItem)
            {
                return;
            }
            clickItem = true;
            try
            {
                // Only top-level Order rows open details; child orders, footers and null entries
                // are ignored, but the debounce still applies to them.
                if ((historyList[e.Position] != null) && (historyList[e.Position].Kind == History.HistoryKind.Order) &&
                    !historyList[e.Position].IsChildOrder)
                {
                    OnItemClick(historyList[e.Position]);
                }
                else
                {
                    return;
                }
            }
            finally
            {
                // The delay sits in finally, so clickItem stays true for 1.5 seconds after every
                // click, including ignored ones.
                await Task.Delay(1500);
                clickItem = false;
            }
        }

        private void ShowProductListForm(Group group)
        {
            // Starts the product list for a result with request code 0, passing the group as JSON
            // and turning the order button off.
            Intent intent = new Intent(this, typeof(ProductListForm));
            intent.PutExtra("paramGroup", JsonConvert.SerializeObject(group));
            intent.PutExtra("paramIsShowOrderButton", false);
            this.StartActivityForResult(intent, 0);
        }

        protected void listView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // A visible pbStatus means a status sync is running, and deletion is refused for that
            // time.
            if (pbStatus.Visibility == ViewStates.Visible)
            {
                Util.ToastShow("Нельзя удалить заказ пока выполняется синхронизация", ToastLength.Long, this);
                return;
            }

            PopupMenuDialog popupMenuDialog = new PopupMenuDialog("Новый заказ", "Удалить все");
            popupMenuDialog.OnRemove += () =>
            {
                // Removes the entry at the long-clicked position, saves the whole list back, and
                // reloads it.
                historyList.RemoveAt(e.Position);
                DatabaseHelper.SaveHistoryList(historyList);
                UpdateList();
            };
            popupMenuDialog.Show(this);
        }

        /// <summary>
        /// Shows the status spinner in place of the refresh button, like the other three animation
        /// helpers below; each of them does nothing while the form is hidden.
        /// </summary>
        private void StartUpdateStatusAnimation()
        {
            if (!isFormVisible)
            {
                return;
            }

            btnRefresh.SetHidden();
            pbStatus.SetVisible();
            pbStatus.StartProgressBar();
        }

        private void StopUpdateStatusAnimation()
        {
            if (!isFormVisible)
            {
                return;
            }

            pbStatus.StopProgressBar();
            pbStatus.SetHidden();
            btnRefresh.SetVisible();
        }

        private void StartUpdateAnimation()
        {
            if (!isFormVisible)
            {
                return;
            }

            lblEmptyList.SetHidden();
            pbRefresh.StartProgressBar();
            btnRefresh.SetHidden();
            pbStatus.SetHidden();
        }

        private void StopUpdateAnimation()
        {
            if (!isFormVisible)
            {
                return;
            }

            pbRefresh.StopProgressBar();
            lblEmptyList.SetVisible(historyList == null || !historyList.Any());
            // The refresh button returns only if the last status update succeeded; otherwise the
            // status spinner takes its place.
            btnRefresh.SetVisible(AppDelegate.Sender?.ChangeHistoryUpdatingStatus == AppProcessStatusType.Success);
            pbStatus.SetVisible(!btnRefresh.IsVisible());
        }

        private void ShowHistoryForm(History history)
        {
            // The intent is started as a child of the parent MenuActivityGroup, so this path needs
            // Parent to be one. OnStopForm then marks the form hidden, so sender events are
            // deferred until it resumes.
            Intent intent = new Intent(this, typeof(HistoryForm));
            intent.PutExtra("paramHistory", JsonConvert.SerializeObject(history));
            ((MenuActivityGroup)Parent).StartChildActivity(typeof(HistoryForm).Name, intent);
            OnStopForm();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            self = null;
            // Unsubscribing stops the long-lived sender from calling back into a destroyed
            // instance.
            UnSubscribeEvent();
        }

        /// <summary>
        /// Cancels the timer, clears self and asks the parent group to go back; the back call is
        /// skipped when Parent is not a MenuActivityGroup.
        /// </summary>
        public void CloseForm()
        {
            CancelTimerUpdate();
            self = null;
            (Parent as MenuActivityGroup)?.OnBackPressed();
            OverridePendingTransition(0, Resource.Animation.rightout);
        }

        public override void OnBackPressed()
        {
            CloseForm();
            OverridePendingTransition(0, Resource.Animation.rightout);
        }

        /// <summary>
        /// Unsubscribing first keeps each handler attached once. Sender is used here without a null
        /// check, so it must already be set. Marking the form visible enables the deferred-event
        /// logic.
        /// </summary>
        private void SubscribeEvent()
        {
            UnSubscribeEvent();

            AppDelegate.Sender.OnChangeOrder += ChangeOrderIfNeeded;
            AppDelegate.Sender.OnHistoryUpdatingStart += OnHistoryUpdatingStart;
            AppDelegate.Sender.OnHistoryUpdatingComplete += OnHistoryUpdatingComplete;
            AppDelegate.Sender.OnArchiveLoadingStart += OnArchiveLoadingStart;
            AppDelegate.Sender.OnArchiveLoadingComplete += OnArchiveLoadingComplete;

            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnChangeOrder -= ChangeOrderIfNeeded;
            AppDelegate.Sender.OnHistoryUpdatingStart -= OnHistoryUpdatingStart;
            AppDelegate.Sender.OnHistoryUpdatingComplete -= OnHistoryUpdatingComplete;
            AppDelegate.Sender.OnArchiveLoadingStart -= OnArchiveLoadingStart;
            AppDelegate.Sender.OnArchiveLoadingComplete -= OnArchiveLoadingComplete;
        }

        /// <summary>
        /// Ignores in-progress notifications, an empty list and a null order, and also orders whose
        /// LocalId is not in the list. A matching entry is replaced; the row is redrawn on the UI
        /// thread if the form is visible, or its id is queued for OnResumeForm if not.
        /// </summary>
        private void ChangeOrderIfNeeded(History newOrder, AppProcessStatusType newHistoryStatus)
        {
            if (newHistoryStatus == AppProcessStatusType.Processing || historyList?.Any() != true || newOrder == null)
            {
                return;
            }

            int historyIndex = historyList.FindIndex(x => x.LocalId == newOrder.LocalId);
            if (historyIndex >= 0)
            {
                historyList[historyIndex] = newOrder;
            }
            else
            {
                return;
            }

            if (isFormVisible)
            {
                this.RunOnUiThread(() => { RefreshOrderInfo(newOrder.LocalId); });
            }
            else
            {
                if (changeOrderIdList == null)
                {
                    changeOrderIdList = new List<Guid>();
                }
                changeOrderIdList.Add(newOrder.LocalId);
            }
            isChangeOrder = !isFormVisible;
        }

        private bool ChechOrderListStatusRefresh()
        {
            // Returns true when the last refresh time is in the future (the clock moved back) or
            // more than one minute old. For example, a last update at 10:00:00 gives true at
            // 10:01:30 (1.5 minutes) and false at 10:00:50.
            DateTime dtNow = DateTime.Now;
            DateTime orderListStatusLastUpdate = AppSettings.OrderListStatusLastUpdate;
            if (dtNow < orderListStatusLastUpdate)
            {
                return true;
            }
            return (dtNow - orderListStatusLastUpdate).TotalMinutes > 1;
        }

        /// <summary>
        /// Loads the history from the database. For one app type it also fills DeliveryInteval from
        /// the delivery interval table, which is loaded once and only if some entry has an interval
        /// id, and inserts Footer rows that close each group made of a parent order and its child
        /// orders.
        /// </summary>
        private async Task InitHistoryListAsync()
        {
            historyList = await DatabaseHelper.GetHistoryListAsync();
            if ((AppConfig.AppType == "befit") && (historyList != null) && (historyList.Count > 0))
            {
                List<DeliveryInterval> deliveryIntervalList = null;
                OrderRequest nextOrderReauest = historyList[0].OrderRequest;
                // The loop runs up to Count inclusive so that a footer is also appended after the
                // last group. Each footer is built from the previous group's OrderRequest. Trace
                // for [A, a1 (child), B]: at i=2, B starts a new group, F(A) is inserted at 2, and
                // i jumps to 3 (B). At i=4, which equals Count, F(B) is appended, giving [A, a1,
                // F(A), B, F(B)].
                for (int i = 0; i <= historyList.Count; i++)
                {
                    if (i < historyList.Count)
                    {
                        History history = historyList[i];
                        if ((history != null) && (history.DeliveryIntervalId != null))
                        {
                            if (deliveryIntervalList == null)
                            {
                                deliveryIntervalList = await DatabaseHelper.GetDeliveryIntervalListAsync();
                            }
                            if (deliveryIntervalList != null)
                            {
                                int index = deliveryIntervalList.FindIndex(x => (x.Id == history.DeliveryIntervalId));
                                if (index >= 0)
                                {
                                    historyList[i].DeliveryInteval = deliveryIntervalList[index].Value;
                                }
                            }
                        }
                    }
                    if ((i == historyList.Count) || ((historyList[i].IsChildOrder == false) && (i > 0)))
                    {
                        History historyFooter = new History(nextOrderReauest) { Kind = History.HistoryKind.Footer };
                        if (i < historyList.Count)
                        {
                            nextOrderReauest = historyList[i].OrderRequest;
                        }
                        historyList.Insert(i, historyFooter);
                        // Skips past the inserted footer so the shifted current entry is not
                        // processed twice; its interval was already filled before the insert.
                        i += 1;
                    }
                }
            }
        }

        private async void OnRepeatClick(History history)
        {
            basketList = new List<Basket>();
            bool isNotFind = false;
            // Delivery-service products are skipped without flagging. Products missing from the
            // database set isNotFind so the user is told the order changed.
            foreach (OrderItem orderItem in history.OrderItemList)
            {
                Product product = DatabaseHelper.GetProduct(orderItem.Id);
                if (product != null)
                {
                    if (!product.IsDeliveryService)
                    {
                        int count;
                        // Converts the ordered amount into a basket count, truncating. A scale of
                        // 1 uses the amount directly; a scale of 0.5 turns 1.5 into 3 and 0.7 into
                        // 1. A scale of zero or less gives 1. The count is then capped at
                        // MaxCountInOrder when that cap is positive.
                        if (product.WeightScale == 1)
                        {
                            count = (int)orderItem.Amount;
                        }
                        else if (product.WeightScale > 0)
                        {
                            count = (int)(orderItem.Amount / product.WeightScale);
                        }
                        else
                        {
                            count = 1;
                        }
                        if (product.MaxCountInOrder > 0 && count > product.MaxCountInOrder)
                        {
                            count = product.MaxCountInOrder;
                        }
                        await AddBasket(product, count);
                    }
                }
                else
                {
                    isNotFind = true;
                }
            }
            if (basketList.Count > 0)
            {
                // Nothing is announced or shown if saving the basket fails; otherwise listeners
                // are told the basket changed and the basket tab opens.
                if (!DatabaseHelper.SaveBasket(basketList, false))
                {
                    Util.ToastShow("Заказ не может быть продублирован", ToastLength.Long, this);
                    return;
                }

                Overload.RaiseEventChangeBasket(this, basketList, false);

                if (isNotFind)
                {
                    Util.ToastShow("Заказ изменен, некоторые позиции на данный момент недоступны для заказа", ToastLength.Short, this);
                }
                ShowBasketActivity();
            }
            else
            {
                Util.ToastShow("Данный заказ не может быть продублирован. Ни один из товаров недоступен для заказа", ToastLength.Short, this);
            }
        }

        /// <summary>
        /// Adds a product only when CheckOrderTypeAvailable returns null or empty. Checked
        /// modifiers from the database become OrderItemModifier items. A matching basket line is
        /// then found or a new one is added, with its Sum computed from price, count and weight
        /// scale.
        /// </summary>
        private async Task AddBasket(Product product, int count)
        {
            if (String.IsNullOrEmpty(BasketForm.CheckOrderTypeAvailable(product)))
            {
                List<OrderItemModifier> orderItemModifierList = null;
                product.ModifierExList = await DatabaseHelper.GetModifierExListAsync(product.Id);

                if ((product.ModifierExList != null) && (product.ModifierExList.Count > 0))
                {
                    foreach (ModifierEx modifierEx in product.ModifierExList)
                    {
                        if (modifierEx.IsChecked)
                        {
                            if (orderItemModifierList == null)
                            {
                                orderItemModifierList = new List<OrderItemModifier>();
                            }
                            OrderItemModifier item = new OrderItemModifier
                            {
                                Id = modifierEx.Modifier.Id,
                                Name = modifierEx.Modifier.Name,
                                Code = modifierEx.Modifier.Code,
                                OrderItemId = Guid.NewGuid(),
                                Category = modifierEx.Modifier.Category
                            };
                            if (modifierEx.IsGroup)
                            {
                                // The group id goes through its string form, which must parse as a
                                // Guid.
                                item.GroupId = new Guid(modifierEx.Modifier.GroupId.ToString());
                                item.GroupName = modifierEx.GroupName;
                            }
                            decimal price = modifierEx.Modifier.GetPriceByTerminal();
                            item.Amount = modifierEx.Count;
                            if (price != 0)
                            {
                                item.FreeQuantity = modifierEx.FreeQuantity;
                                item.Price = price;
                                // Free units are not charged, and the charged quantity is floored
                                // at zero; for example, price 20, count 3 and 1 free unit give 40.
                                item.Sum = price * Math.Max(0, modifierEx.Count - modifierEx.FreeQuantity);
                                if (modifierEx.Modifier?.VatCode != null)
                                {
                                    item.VatCode = modifierEx.Modifier.VatCode;
                                }
                            }
                            orderItemModifierList.Add(item);
                        }
                    }
                }

                int index = -1;
                // Excise products always get a new basket line. Others merge with a line for the
                // same product that either has no modifiers or has an equal modifier list.
                if (!product.IsExcise)
                {
                    if (orderItemModifierList == null)
                    {
                        index = basketList.FindIndex(x => ((x.Product != null) && (x.Product.Id == product.Id) && (x.ModifierList == null)));
                    }
                    else
                    {
                        List<Basket> findList = basketList.FindAll(x => ((x.Product != null) && (x.Product.Id == product.Id) && (x.ModifierList != null) && (x.ModifierList.Count == orderItemModifierList.Count)));
                        foreach (Basket basket in findList)
                        {
                            bool isEqual = true;
                            // Modifiers are compared position by position, so the same modifiers
                            // in a different order count as different lines.
                            for (int i = 0; i <= basket.ModifierList.Count - 1; i++)
                            {
                                if ((basket.ModifierList[i].Amount != orderItemModifierList[i].Amount) ||
                                    (basket.ModifierList[i].Sum != orderItemModifierList[i].Sum) ||
                                    (basket.ModifierList[i].GroupId != orderItemModifierList[i].GroupId) ||
                                    (basket.ModifierList[i].GroupName != orderItemModifierList[i].GroupName) ||
                                    (basket.ModifierList[i].Id != orderItemModifierList[i].Id) ||
                                    (basket.ModifierList[i].Name != orderItemModifierList[i].Name))
                                {
                                    isEqual = false;
                                    break;
                                }
                            }
                            if (isEqual)
                            {
                                index = basketList.FindIndex(x => x.Id == basket.Id);
                                break;
                            }
                        }
                    }
                }

                if (index < 0)
                {
                    // Sum is (product price plus default modifier sum when IsPriceModifier) times
                    // count times WeightScale; for example, price 100, count 3 and scale 0.5 give
                    // 150.
                    basketList.Add(new Basket { Order = basketList.Count, Product = product, Count = count, Sum = (product.GetPriceByTerminal() + (product.IsPriceModifier ? product.GetModifierDefaultSumByTerminal() : 0)) * count * product.WeightScale, ModifierList = orderItemModifierList });
                }
                else
                {
                    basketList[index].Count += count;
                    // On a merge, the Sum is recomputed from the combined count, and the line's
                    // modifier list is replaced with the new one.
                    basketList[index].Sum = (product.GetPriceByTerminal() + (product.IsPriceModifier ? product.GetModifierDefaultSumByTerminal() : 0)) * basketList[index].Count * product.WeightScale;
                    basketList[index].ModifierList = orderItemModifierList;
                }
            }
        }

        private void OnHistoryUpdatingStart()
        {
            if (isFormVisible)
            {
                this.RunOnUiThread(StartUpdateStatusAnimation);
            }
            // The flag is set only while the form is hidden; a visible call clears it, which is
            // how OnResumeForm's replay resets it.
            isChangeHistoryUpdatingStart = !isFormVisible;
        }

        private void OnHistoryUpdatingComplete()
        {
            if (isFormVisible)
            {
                this.RunOnUiThread(StopUpdateStatusAnimation);
                // A completed status update restarts the auto-update delay when an interval is
                // configured, so each timed refresh can schedule the next one.
                if (AppConfig.External.OrderListStatusAutoUpdateInterval > 0)
                {
                    RunTimerUpdate();
                }
            }
            isChangeHistoryUpdatingComplete = !isFormVisible;
        }

        private void OnArchiveLoadingStart()
        {
            if (isFormVisible)
            {
                this.RunOnUiThread(() =>
                {
                    // While the sender is processing, UpdateListAsync clears the list and returns
                    // early; the animation call then runs with the form visible.
                    UpdateList();
                    StartUpdateAnimation();
                });
            }
            isChangeArchiveLoadingStart = !isFormVisible;
        }

        private void OnArchiveLoadingComplete()
        {
            if (isFormVisible)
            {
                this.RunOnUiThread(() =>
                {
                    // Reloads the now-finished archive into the list and restores the indicators.
                    UpdateList();
                    StopUpdateAnimation();
                });
                if (AppConfig.External.OrderListStatusAutoUpdateInterval > 0)
                {
                    RunTimerUpdate();
                }
            }
            isChangeArchiveLoadingComplete = !isFormVisible;
        }

        /// <summary>
        /// Restarts the timer on every resume. It returns at once if the form is already visible,
        /// as on the first resume after OnCreate. Otherwise it redraws the queued rows and then
        /// replays the deferred events; a completed event wins over a start event, and the
        /// archive-complete replay ends the method.
        /// </summary>
        private void OnResumeForm()
        {
            if (AppConfig.External.OrderListStatusAutoUpdateInterval > 0)
            {
                RunTimerUpdate();
            }
            if (isFormVisible)
            {
                return;
            }
            isFormVisible = true;
            if (isChangeOrder)
            {
                foreach (Guid historyId in changeOrderIdList)
                {
                    RefreshOrderInfo(historyId);
                }
                changeOrderIdList.Clear();
                isChangeOrder = false;
            }
            if (isChangeHistoryUpdatingComplete)
            {
                OnHistoryUpdatingComplete();
            }
            else if (isChangeHistoryUpdatingStart)
            {
                OnHistoryUpdatingStart();
            }
            if (isChangeArchiveLoadingComplete)
            {
                OnArchiveLoadingComplete();
                return;
            }
            if (isChangeArchiveLoadingStart)
            {
                OnArchiveLoadingStart();
            }
        }

        private void OnStopForm()
        {
            isFormVisible = false;
            CancelTimerUpdate();
        }

        private void DownloadArchive()
        {
            // Any pending timed refresh is cancelled; OnArchiveLoadingComplete starts a new one.
            CancelTimerUpdate();
            AppDelegate.Sender?.DownloadArchiveAsync();
        }

        private void OnItemClick(History history)
        {
            if (history == null)
            {
                return;
            }
            ShowHistoryForm(history);
        }

        private CancellationTokenSource ctsUpdate;
        /// <summary>
        /// Cancels any earlier delay and waits the configured number of seconds; for example, an
        /// interval of 30 waits 30 seconds. Cancellation or any other exception ends the method
        /// silently. After the wait, it asks the sender to refresh all orders without awaiting the
        /// result.
        /// </summary>
        private async void RunTimerUpdate()
        {
            CancelTimerUpdate();
            using (ctsUpdate = new CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(AppConfig.External.OrderListStatusAutoUpdateInterval), ctsUpdate.Token);
                }
                catch
                {
                    return;
                }
            }
            AppDelegate.Sender?.UpdateAllOrderAsync(false, context);
        }

        /// <summary>
        /// Cancels and disposes any pending delay and then clears the field. Exceptions, such as
        /// ObjectDisposedException after the using block has already disposed the source, are
        /// swallowed, so the field ends up null either way.
        /// </summary>
        private void CancelTimerUpdate()
        {
            try
            {
                ctsUpdate?.Cancel();
                ctsUpdate?.Dispose();
            }
            catch
            {
                ctsUpdate = null;
            }
            ctsUpdate = null;
        }
    }
}
