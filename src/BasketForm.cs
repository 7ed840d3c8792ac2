/*
 * Shows the shopping basket inside a parent TabHostForm: a list of basket rows, a bottom bar with
 * the checkout and promo code buttons, and an estimated delivery time in the caption. Product rows
 * are read from DatabaseHelper into basketList, and UpdateBasketLoyalty then appends hint, footer,
 * free-product and upsale rows built from the loyalty calculation before BasketListAdapter renders
 * them. Edits made here (count changes, removals, auto-added free products, promo code) are saved
 * and announced through Overload.RaiseEventChangeBasket. The form listens to AppDelegate.Sender
 * events; while paused it records them in flags and an image queue and replays them in
 * OnResumeForm. Static AddBasket/AddBasketAsync let other screens add products with the same
 * modifier matching, maximum-count and order-type checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Context = Android.Content.Context;
using Newtonsoft.Json;

namespace LanviZa
{
    /// <summary>
    /// Locked to portrait orientation, and used as a child activity of the tab host.
    /// </summary>
    [Activity(Label = "Корзина", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BasketForm : Activity
    {
        private ListView lvBasket;
        private Button btnOrder;
        private Button btnPromoCode;
        private LinearLayout llBottom, llBottomBG;
        private ImageView pbRefresh;
        private ImageView imgDeliveryDuration;
        private TextView lblEmptyList, lblDeliveryDuration;
        /// <summary>
        /// Every row the adapter shows, in order: Product rows from the database, then Hint rows,
        /// the single Footer row, and FreeProduct and UpSale rows appended by UpdateBasketLoyalty.
        /// List click positions index straight into this list.
        /// </summary>
        private List<Basket> basketList;

        /// <summary>
        /// Passed to StartActivityForResult for ProfileLoginForm and matched again in
        /// OnActivityResult.
        /// </summary>
        private const int REQUEST_CODE_PROFILELOGINFORM = 1;

        /// <summary>
        /// Assigned the current instance at the end of OnCreateActivity.
        /// </summary>
        public static BasketForm self;

        /// <summary>
        /// Product and sticker image updates that arrive while the form is hidden; drained by
        /// UpdateResumeImageList on resume and emptied by OnStopForm on pause.
        /// </summary>
        private readonly List<TabHostForm.UpdateImageProgress> updateImageList = new List<TabHostForm.UpdateImageProgress>();

        /// <summary>
        /// Set when a basket change event arrives while hidden, so that OnResumeForm replays it;
        /// isUpdateOnlyFooter keeps the footer-only choice of that event.
        /// </summary>
        private bool isUpdateBasket;
        private bool isUpdateOnlyFooter;
        /// <summary>
        /// Set when a loyalty result arrives while hidden; cleared when a full reload or a finished
        /// UpdateBasketLoyalty makes the replay unnecessary.
        /// </summary>
        private bool isUpdateBasketLoyality;
        /// <summary>
        /// True from SubscribeEvent or OnResumeForm until OnStopForm; event handlers act
        /// immediately only while it is set and otherwise defer their work.
        /// </summary>
        private bool isFormVisible;
        /// <summary>
        /// Blocks a second ProductPageForm from opening on repeated taps until OnResume resets it.
        /// </summary>
        private bool isChildFormVisible;
        private bool isPromocodeAvailable;
        private bool isUpdateImage;

        /// <summary>
        /// Current promo code; UpdatePromoCode compares against it to ignore unchanged input, and
        /// an empty value shows the default button caption.
        /// </summary>
        private string promoCode;

        /// <summary>
        /// Assigned in OnCreateActivity; checkout, CheckOrderType, getOrderType and the
        /// free-product auto-add all read it, so they depend on that call having run.
        /// </summary>
        ConfigExternal configExternal;

        private Activity context;

        /// <summary>
        /// Terminal and product catalogs are loaded lazily the first time UpdateBasketLoyalty needs
        /// them and then reused for the life of the activity.
        /// </summary>
        List<DeliveryTerminal> terminalList;
        List<Product> productAllList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The as-cast yields null when the parent is not a TabHostForm; child activities and
            // dialogs below are started through this reference.
            context = Parent as TabHostForm;

            // Points the shared Util context at the host before the Util calls that follow.
            Util.UtilContext = context;

            SetContentView(Resource.Layout.BasketForm);

            TextView lblCaption = FindViewById<TextView>(Resource.Id.lblCaption);

            btnPromoCode = FindViewById<Button>(Resource.Id.btnPromoCode);

            lblDeliveryDuration = FindViewById<TextView>(Resource.Id.lblDeliveryDuration);
            imgDeliveryDuration = FindViewById<ImageView>(Resource.Id.imgDeliveryDuration);

            btnOrder = FindViewById<Button>(Resource.Id.btnOrder);
            lvBasket = FindViewById<ListView>(Resource.Id.lvBasket);
            llBottom = FindViewById<LinearLayout>(Resource.Id.llBottom);
            llBottomBG = FindViewById<LinearLayout>(Resource.Id.llBottomBG);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);

            Overload.SetColor(pbRefresh, AppColor.FormTextListView);
            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, lblCaption);
            Util.SetTextFont(btnOrder, lblEmptyList);

            Util.SetTextFont(AppConfig.CaptionTextFont, true, lblDeliveryDuration);

            Overload.SetColor(imgDeliveryDuration, AppColor.CaptionText);

            if (AppConfig.CaptionImageBG)
                FindViewById<ImageView>(Resource.Id.imgCaption).Visibility = ViewStates.Visible;

            // The bottom bar background is dropped when the list background colour is transparent.
            if (Util.IsTransparent(AppColor.ListViewBG))
                llBottomBG.Background = null;

            lblCaption.Text = "Корзина".ToUpper(AppConfig.CaptionTextUpper);
            (btnOrder as TextView).Text = "Оформить заказ".ToUpper();
            lblEmptyList.Text = "Корзина пуста";

            // The promo code falls back to an empty string, so the comparisons in UpdatePromoCode
            // and SetPromoCodeButton see a non-null value at start.
            isPromocodeAvailable = AppConfig.External.PromoCodeAvailable;
            promoCode = AppSettings.PromoCode ?? string.Empty;

            // Removing a handler before adding it keeps exactly one subscription even if this code
            // runs again on the same views.
            btnPromoCode.Click -= btnPromoCode_Click;
            btnPromoCode.Click += btnPromoCode_Click;
            // The button stays hidden until CheckSource or the loyalty result decides whether it
            // is visible.
            Overload.SetHidden(btnPromoCode, true);

            btnOrder.Click -= ShowOrderCheckoutActivity;
            btnOrder.Click += ShowOrderCheckoutActivity;
            if (AppConfig.ButtonFullWidth)
            {
                LinearLayout.LayoutParams lParam = (LinearLayout.LayoutParams)btnOrder.LayoutParameters;
                lParam.Width = ViewGroup.LayoutParams.MatchParent;
                btnOrder.LayoutParameters = lParam;
                btnOrder.RequestLayout();
            }

            lvBasket.ItemClick -= listView_ItemClick;
            lvBasket.ItemClick += listView_ItemClick;
            lvBasket.ItemLongClick -= listView_ItemLongClick;
            lvBasket.ItemLongClick += listView_ItemLongClick;
            lvBasket.Scroll -= Scroll;
            lvBasket.Scroll += Scroll;

            // Posting defers this until after layout, when the tab widget's MeasuredHeight is
            // known. The bottom margin is set to the tab bar height so the bar sits above the
            // tabs, or 0 if the tab host cannot be found.
            llBottomBG.Post(delegate
            {
                int tabWidgetHeight = Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;
                RelativeLayout.LayoutParams layoutParams = (RelativeLayout.LayoutParams)llBottomBG.LayoutParameters;
                layoutParams.BottomMargin = tabWidgetHeight;
                llBottomBG.LayoutParameters = layoutParams;
            });

            OnCreateActivity();
        }

        /// <summary>
        /// Writes the current time to the console on every list scroll event.
        /// </summary>
        void Scroll(object sender, AbsListView.ScrollEventArgs e)
        {
            Console.WriteLine(DateTime.Now.ToLongTimeString());
        }

        /// <summary>
        /// With isReloadBasket set, re-reads the basket from the database; otherwise it reuses
        /// basketList as it is. It then rebuilds the loyalty rows and replaces the adapter with a
        /// new BasketListAdapter. The spinner starts only when no adapter exists yet, and the
        /// finally block stops it even if loading throws. It is async void, so callers cannot await
        /// it.
        /// </summary>
        private async void LoadBasketAsync(bool isReloadBasket = false)
        {
            Overload.SetHidden(lblEmptyList, true);

            if (lvBasket.Adapter == null)
                Overload.StartProgressBar(pbRefresh);

            try
            {
                if (isReloadBasket)
                {
                    basketList = await DatabaseHelper.GetBasketListAsync();
                }

                // basketList must already be non-null here, because it is assigned only in the
                // reload branch above.
                if (basketList.Count > 0)
                {
                    // UpdateBasketLoyalty is not awaited; it runs synchronously up to its first
                    // await. On the first load the footer and hint rows are therefore already in
                    // basketList when the adapter is built below, and its own ReloadFooter returns
                    // early because no adapter exists yet.
                    UpdateBasketLoyalty(isReload: true);

                    // The -1 sizes are passed on unchanged unless photos span the screen width.
                    // For example, 1080 px wide, left and right margins of 16 dp each, and density
                    // 2.625 give width 1080 − 32·2.625 = 996.
                    int width = -1, height = -1;
                    float density = Resources.DisplayMetrics.Density;
                    if (AppConfig.ListItemPhotoWidthFullScreen)
                    {
                        width = (int)(Resources.DisplayMetrics.WidthPixels - ((AppConfig.ListItemMarginLeft + AppConfig.ListItemMarginRight) * density));
                        height = (int)(AppConfig.ListItemPhotoHeight * density);
                    }

                    // A new adapter is created on every load, so its OnChangeCount and
                    // OnAddBasketClick events are wired up again each time.
                    lvBasket.Adapter = new BasketListAdapter(this, basketList, width, height);
                    (lvBasket.Adapter as BasketListAdapter).OnChangeCount -= OnChangeCount;
                    (lvBasket.Adapter as BasketListAdapter).OnChangeCount += OnChangeCount;
                    (lvBasket.Adapter as BasketListAdapter).OnAddBasketClick -= OnAddBasketClick;
                    (lvBasket.Adapter as BasketListAdapter).OnAddBasketClick += OnAddBasketClick;
                }
                else
                    lvBasket.Adapter = null;

                CheckSource();
            }
            finally
            {
                Overload.StopProgressBar(pbRefresh);
            }
        }

        /// <summary>
        /// The bottom bar is shown whenever basketList has any rows, footer and hint rows included,
        /// and the empty-list label is always its opposite. The promo button additionally needs
        /// promo codes enabled and an active bonus system.
        /// </summary>
        private void CheckSource()
        {
            if (basketList != null && basketList != null && basketList.Count > 0)
                Overload.SetVisible(llBottom, true);
            else
                Overload.SetVisible(llBottom, false);

            Overload.SetVisible(llBottomBG, Overload.GetVisible(llBottom));
            Overload.SetVisible(lblEmptyList, !Overload.GetVisible(llBottom));

            Overload.SetVisible(btnPromoCode, isPromocodeAvailable && AppSettings.BonusSystem.IsActive && Overload.GetVisible(llBottom));
        }

        /// <summary>
        /// Returns here from ProfileLoginForm. The resultCode is not inspected: if authorization is
        /// still required and the bonus system is still inactive, nothing happens; otherwise
        /// checkout is started again.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == REQUEST_CODE_PROFILELOGINFORM)
            {
                if (AppConfig.External.OrderSendAuthorizationRequired && !AppSettings.BonusSystem.IsActive)
                    return;

                ShowOrderCheckoutActivity(null, null);
            }
        }

        /// <summary>
        /// Detaches the AppDelegate.Sender handlers so the sender stops calling into this destroyed
        /// instance.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnSubscribeEvent();
        }

        /// <summary>
        /// The adapter is built from basketList itself, so the clicked position maps directly to a
        /// row.
        /// </summary>
        protected void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            ShowProductForm(basketList[e.Position]);
        }

        /// <summary>
        /// Opens the product page for a Product, UpSale or FreeProduct row that is sold by the
        /// current terminal. The product travels as a one-item serialized list in a shared value,
        /// with position 0. Product rows also pass the basket id, the current count and
        /// paramIsFromBasket so that the page edits that existing row; UpSale and FreeProduct rows
        /// open with count 1.
        /// </summary>
        private void ShowProductForm(Basket basket)
        {
            if (isChildFormVisible || !basket.IsSaleByTerminal)
                return;

            if (basket.ItemType != BasketItemType.Product && basket.ItemType != BasketItemType.UpSale && basket.ItemType != BasketItemType.FreeProduct)
                return;

            isChildFormVisible = true;

            Intent intent = new Intent(context, typeof(ProductPageForm));
            Util.SetSharedValue("paramProductList", UtilShared.Serialized(new List<Product> { basket.Product }));

            intent.PutExtra("paramPosition", 0);

            intent.PutExtra("paramModifierExList", JsonConvert.SerializeObject(basket.Product.ModifierExList));
            intent.PutExtra("paramProductId", basket.Product.Id.ToString());

            if (basket.ItemType == BasketItemType.Product)
            {
                intent.PutExtra("paramBasketId", basket.Id.ToString());
                Util.SetSharedValue("paramModifierExList", JsonConvert.SerializeObject(basket.Product.ModifierExList));
                intent.PutExtra("paramCount", basket.Count);
                intent.PutExtra("paramIsFromBasket", true);
            }
            else
                intent.PutExtra("paramCount", 1);

            context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.activity_anim_slide_up_to, Resource.Animation.activity_anim_slide_up_from).ToBundle());
        }

        /// <summary>
        /// Only Product rows respond. The popup offers removing this item or clearing the whole
        /// basket. The local Remove function captures the row and removes it by Id, so a position
        /// shift before the choice does not hit the wrong row.
        /// </summary>
        protected void listView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            Basket basket = basketList[e.Position];

            if (basket.ItemType != BasketItemType.Product)
                return;

            Util.VibrateHeavy(this);

            PopupMenuDialog popupMenu = new PopupMenuDialog(basket.Product.Name, "Очистить корзину");
            popupMenu.OnRemove -= Remove;
            popupMenu.OnRemove += Remove;
            popupMenu.OnClear -= RemoveAllBasketItem;
            popupMenu.OnClear += RemoveAllBasketItem;
            popupMenu.Cancelable = false;
            popupMenu.Show(context);

            void Remove()
            {
                RemoveBasketItem(basket.Id);
            }
        }

        /// <summary>
        /// Has three paths. When authorization is required and the bonus system is inactive, a
        /// known CustomerId leads to the confirmation form with push activation, and an unknown one
        /// opens ProfileLoginForm for a result. Otherwise the order types are validated with
        /// CheckOrderType and OrderCheckoutForm is opened with the allowed order types and the
        /// basket sum.
        /// </summary>
        private void ShowOrderCheckoutActivity(object sender, EventArgs e)
        {
            Intent intent;

            if (!AppSettings.BonusSystem.IsActive && AppConfig.External.OrderSendAuthorizationRequired)
            {
                if (AppSettings.BonusSystem.CustomerId != Guid.Empty)
                {
                    intent = new Intent(context, typeof(ProfileLoginConfirmForm));
                    intent.PutExtra("paramUserPhone", AppSettings.OwnerPhone);
                    intent.PutExtra("paramActivationType", (int)ApiDeliveryWorker.Bonus.ActivationType.Push);
                    intent.PutExtra("paramIsActivationSend", true);
                    context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.activity_anim_slide_up_to, Resource.Animation.activity_anim_slide_up_from).ToBundle());
                    OverridePendingTransition(Resource.Animation.activity_anim_slide_up_to, 0);
                }
                else
                {
                    intent = new Intent(context, typeof(ProfileLoginForm));
                    StartActivityForResult(intent, REQUEST_CODE_PROFILELOGINFORM, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.activity_anim_slide_up_to, Resource.Animation.activity_anim_slide_up_from).ToBundle());
                }
            }
            else
            {
                if (!CheckOrderType())
                    return;

                intent = new Intent(context, typeof(OrderCheckoutForm));

                // When no order type is forced, the order types allowed for checkout are those
                // common to every product with tags. Example: A {Delivery, SelfService} and B
                // {SelfService, SelfInside} shrink the start set {Delivery, SelfService,
                // SelfInside} to {Delivery, SelfService} and then to {SelfService}. Intersect also
                // drops None and duplicates.
                if (!configExternal.OrderTypeRequired)
                {
                    IEnumerable<Basket> basketOrderTypeList = basketList.Where(x =>
                    {
                        return x.ItemType == BasketItemType.Product && x.Product.OrderTypeTagList?.Any(b => b != OrderTypeEnum.None) == true;
                       
                    });

                    if (basketOrderTypeList.Any())
                    {
                        List<OrderTypeEnum> intersect = new List<OrderTypeEnum> {OrderTypeEnum.Delivery, OrderTypeEnum.SelfService, OrderTypeEnum.SelfInside};

                        foreach (Basket basket in basketOrderTypeList)
                        {
                            intersect = intersect.Intersect(basket.Product.OrderTypeTagList).ToList();
                        }

                        intent.PutExtra("paramOrderTypeTagList", UtilShared.Serialized(intersect));
                    }
                }


                // Only Product rows are summed, because the Footer row's Sum already holds their
                // total and would otherwise count twice.
                intent.PutExtra("paramSum", Convert.ToDouble(basketList.Where(x => x.ItemType == BasketItemType.Product).Sum(x => x.Sum)));
                
                context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.activity_anim_slide_up_to, Resource.Animation.activity_anim_slide_up_from).ToBundle());
            }
        }

        /// <summary>
        /// Refreshes the photo or sticker of the first row whose product matches productId, but
        /// only if that row is on screen. Sticker updates reload just the sticker. Photo updates
        /// reload the photo and then the sticker, if the product has one and its file exists.
        /// </summary>
        private void UpdateImage(Guid productId, string fileName, TabHostForm.UpdateImageProgress.KindImage kind)
        {
            if (basketList != null && basketList.Count > 0)
            {
                int index = basketList.FindIndex(x => x.Product != null && x.Product.Id == productId);

                if (index >= 0)
                {
                    // The list only has child views for visible rows, so the row index is shifted
                    // by the first visible position. For example, row 7 with first visible row 5
                    // gives child 2, and a row off screen gives null.
                    View viewRow = (lvBasket).GetChildAt(index - lvBasket.FirstVisiblePosition);

                    if (viewRow == null)
                        return;

                    if (kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
                    {
                        ProductListAdapter.LoadSticker(viewRow.FindViewById<ImageView>(Resource.Id.imgSticker), DatabaseHelper.GetPhotoFileName("stickerList", basketList[index].Product.StickerImageId));
                        return;
                    }

                    int width = -1, height = -1;
                    if (AppConfig.ListItemPhotoWidthFullScreen)
                    {
                        float density = Resources.DisplayMetrics.Density;
                        width = (int)(Resources.DisplayMetrics.WidthPixels - (AppConfig.ListItemMarginLeft + AppConfig.ListItemMarginRight) * density);
                        // The height here comes from the photo aspect ratio; for example, width
                        // 996 with an aspect of 1.5 gives 664.
                        height = (int)(width / AppConfig.ListItemPhotoAspect);
                    }

                    ProductListAdapter.LoadImage(viewRow.FindViewById<ImageView>(Resource.Id.imgPhoto), fileName, width, height);

                    if (basketList[index].Product.IsStickerImageExist)
                    {
                        string fileNameSticker = DatabaseHelper.GetPhotoFileName("stickerList", basketList[index].Product.StickerImageId);

                        if (DatabaseHelper.CheckPhoto(fileNameSticker))
                            ProductListAdapter.LoadSticker(viewRow.FindViewById<ImageView>(Resource.Id.imgSticker), fileNameSticker);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the double-open guard after returning from the product page, then replays any
        /// events deferred while hidden.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            isChildFormVisible = false;
            OnResumeForm();
        }

        protected override void OnPause()
        {
            base.OnPause();

            OnStopForm();
        }

        /// <summary>
        /// Redraws the rows without losing the scroll position. It saves the first visible index
        /// and the top offset of its view and restores both after NotifyDataSetChanged; for
        /// example, row 3 at −40 px is restored to row 3 at −40 px.
        /// </summary>
        private void ReloadFooter()
        {
            if (lvBasket.Adapter == null)
                return;

            int savedIndex = lvBasket.FirstVisiblePosition;

            int offset;

            View v = lvBasket.GetChildAt(0);
            offset = v == null ? 0 : v.Top;

            (lvBasket.Adapter as BasketListAdapter)?.NotifyDataSetChanged();

            lvBasket.SetSelectionFromTop(savedIndex, offset);
        }

        /// <summary>
        /// The dialog starts with the current code, the entered value is trimmed before
        /// UpdatePromoCode sees it, and cancelling the dialog makes no change.
        /// </summary>
        private void btnPromoCode_Click(object sender, EventArgs e)
        {
            Android.App.FragmentTransaction transaction = FragmentManager.BeginTransaction();
            PopupPromoCodeDialog promocodeDialog = new PopupPromoCodeDialog("Промокод", promoCode, "Отмена");
            promocodeDialog.OnOk += (value) => UpdatePromoCode(value.Trim());
            promocodeDialog.Cancelable = false;
            promocodeDialog.Show(transaction, "dialog fragment");
        }

        /// <summary>
        /// Runs on the UI thread. The button stays hidden unless promo codes are enabled and the
        /// bonus system is active, and an empty code shows the default caption.
        /// </summary>
        private void SetPromoCodeButton(string text)
        {
            RunOnUiThread(() =>
            {
                if (!AppSettings.BonusSystem.IsActive || !isPromocodeAvailable)
                {
                    Overload.SetHidden(btnPromoCode, true);
                    return;
                }

                Overload.SetVisible(btnPromoCode, isPromocodeAvailable && AppSettings.BonusSystem.IsActive);
                Overload.SetText(btnPromoCode, text == string.Empty ? "Промокод".ToUpper() : text);
            });
        }

        /// <summary>
        /// Back presses are handled by the host TabHostForm.
        /// </summary>
        public override void OnBackPressed()
        {
            (Parent as TabHostForm)?.OnBackPressed();
        }

        /// <summary>
        /// Unsubscribing first ensures each handler is attached only once, and the form is marked
        /// visible so that incoming events are applied at once.
        /// </summary>
        private void SubscribeEvent()
        {
            UnSubscribeEvent();
            AppDelegate.Sender.OnChangeBasket += UpdateBasketIfNeeded;
            AppDelegate.Sender.OnChangeOrderLoyality += UpdateBasketLoyalityIfNeeded;
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnChangeBasket -= UpdateBasketIfNeeded;
            AppDelegate.Sender.OnChangeOrderLoyality -= UpdateBasketLoyalityIfNeeded;
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
        }

        /// <summary>
        /// While visible, a footer-only change just redraws the rows, and any other change reloads
        /// the basket; the pending loyalty flag is cleared because the reload runs
        /// UpdateBasketLoyalty anyway. While hidden, the change is remembered for OnResumeForm. The
        /// parameter hides the field of the same name, hence the this. prefix.
        /// </summary>
        private void UpdateBasketIfNeeded(bool isUpdateOnlyFooter)
        {
            if (isFormVisible)
            {
                if (isUpdateOnlyFooter)
                {
                    RunOnUiThread(ReloadFooter);
                    return;
                }

                isUpdateBasketLoyality = false;

                RunOnUiThread(() => LoadBasketAsync(isReloadBasket: true));
            }

            isUpdateBasket = !isFormVisible;

            if (isUpdateBasket)
                this.isUpdateOnlyFooter = isUpdateOnlyFooter;
        }

        /// <summary>
        /// A loyalty result is applied at once while visible; otherwise it is flagged, and the
        /// replay passes null so UpdateBasketLoyalty reads the stored result from DatabaseHelper.
        /// </summary>
        private void UpdateBasketLoyalityIfNeeded(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality)
        {
            if (isFormVisible)
            {
                RunOnUiThread(() => UpdateBasketLoyalty(loyality));
            }

            isUpdateBasketLoyality = !isFormVisible;
        }

        /// <summary>
        /// Only Product and Sticker kinds matter here: they are applied now while visible and
        /// queued while hidden.
        /// </summary>
        private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            if (kind == TabHostForm.UpdateImageProgress.KindImage.Product || kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
            {
                if (isFormVisible)
                    RunOnUiThread(() => UpdateImage(id, fileName, kind));
                else
                    updateImageList.Add(new TabHostForm.UpdateImageProgress(kind, id, fileName));

                isUpdateImage = !isFormVisible;
            }
        }

        /// <summary>
        /// Applies queued image updates from the newest entry back to the oldest, removing each
        /// entry after it is applied; three entries are handled at indexes 2, 1, 0.
        /// </summary>
        private void UpdateResumeImageList()
        {
            if (updateImageList == null)
                return;

            int index = updateImageList.Count - 1;

            while (updateImageList.Count > 0)
            {
                UpdateImage(updateImageList[index].ItemId, updateImageList[index].FileName, updateImageList[index].Kind);

                updateImageList.RemoveAt(index);
                index -= 1;
            }
        }

        /// <summary>
        /// The first OnResume after OnCreate returns here at once, because SubscribeEvent has
        /// already set isFormVisible. Later resumes replay the pending basket change first, then
        /// the loyalty update, then the queued images.
        /// </summary>
        private void OnResumeForm()
        {
            if (isFormVisible)
                return;

            isFormVisible = true;

            if (isUpdateBasket)
                UpdateBasketIfNeeded(isUpdateOnlyFooter);

            if (isUpdateBasketLoyality)
                UpdateBasketLoyalityIfNeeded(null);

            if (isUpdateImage)
                UpdateResumeImageList();
        }

        /// <summary>
        /// Marks the form hidden so that events start being deferred, and empties the image queue
        /// at the start of each hidden period.
        /// </summary>
        private void OnStopForm()
        {
            isFormVisible = false;
            updateImageList.Clear();
        }

        /// <summary>
        /// Order matters: configExternal must be set before anything reads it. CheckSource first
        /// shows the empty state while the asynchronous load is still running, and SubscribeEvent
        /// comes last.
        /// </summary>
        private void OnCreateActivity()
        {
            Util.SetTextFont(AppConfig.FontSizeButtonListCell, btnPromoCode);
            Overload.SetText(btnPromoCode, "Промокод".ToUpper());

            Overload.SetHidden(lblDeliveryDuration, true);
            Overload.SetHidden(imgDeliveryDuration, true);

            configExternal = AppConfig.External;

            CheckSource();

            LoadBasketAsync(isReloadBasket: true);

            SubscribeEvent();

            self = this;
        }

        /// <summary>
        /// Rebuilds every non-product row. It totals the Product rows into a Footer row and fills
        /// in discounts, delivery and service fees, the delivery time and hints from the loyalty
        /// result. It then auto-adds free products or offers them as rows, appends upsales, redraws
        /// the list and updates the promo button.
        /// </summary>
        private async void UpdateBasketLoyalty(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality = null, bool isReload = true)
        {
            Overload.SetHidden(lblDeliveryDuration, true);
            Overload.SetHidden(imgDeliveryDuration, true);

            if (basketList != null && basketList.Count > 0)
            {
                int count = 0;
                decimal sum = 0;

                // Removing every non-product row first stops repeated calls from stacking footers,
                // hints and upsales.
                basketList.RemoveAll(x => x.ItemType != BasketItemType.Product);

                // Example: rows with counts 2 and 1 and sums 300 and 150 give a footer with Count
                // 3 and Sum 450.
                foreach (Basket basket in basketList)
                {
                    count += basket.Count;
                    sum += basket.Sum;
                }

                Basket basketHeader = new Basket(ItemType: BasketItemType.Footer);
                basketHeader.Product = null;
                basketHeader.Count = count;
                basketHeader.Sum = sum;
                basketHeader.BonusAvailableList = null;
                basketHeader.Discount = 0;
                basketHeader.DiscountByPromoCode = 0;
                basketHeader.ServiceFee = 0;
                basketHeader.DeliverySum = 0;
                // Both problem markers start as "error" and are cleared only when the matching
                // part of the loyalty result is present.
                basketHeader.CheckinResultProblem = "error";
                basketHeader.CheckCreateOrderProblem = "error";

                promoCode = AppSettings.PromoCode;
                Overload.SetHidden(btnPromoCode, true);

                // While the calculation is still running, only the footer, with its totals and
                // problem markers, is added.
                if (AppDelegate.Sender.CalculateOrderLoyalityStatus == AppProcessStatusType.Processing)
                {
                    basketList.Add(basketHeader);
                }
                else
                {
                    // A null argument, as passed by the OnResumeForm replay, falls back to the
                    // result stored by DatabaseHelper.
                    if (loyality == null)
                        loyality = DatabaseHelper.GetOrderLoyality(true)?.Response;

                    if (loyality != null && (loyality.CheckinResult != null || loyality.CheckCreateOrderResult != null))
                    {
                        if (loyality.CheckinResult != null)
                        {
                            basketHeader.CheckinResultProblem = null;

                            int decimalPlaces = AppConfig.External.BonusDecimalPlaces;

                            basketHeader.BonusAvailableList = loyality.CheckinResult.AvailablePaymentList;
                            // Discounts go through UtilShared.RoundFloor with the configured
                            // BonusDecimalPlaces.
                            basketHeader.Discount = UtilShared.RoundFloor(loyality.CheckinResult.DiscountSum, decimalPlaces);

                            // The promo discount stays null rather than 0 when the result carries
                            // no promo code.
                            basketHeader.DiscountByPromoCode = UtilShared.IsNotNull(loyality.CheckinResult.PromoCode) ? UtilShared.RoundFloor(loyality.CheckinResult.DiscountSumByPromoCode, decimalPlaces) : (decimal?)null;
                        }

                        // The delivery sum is taken only when it is positive; otherwise
                        // CheckCreateOrderProblem keeps its "error" marker.
                        if (loyality.CheckCreateOrderResult != null && loyality.CheckCreateOrderResult.DeliveryServiceProductInfo != null && loyality.CheckCreateOrderResult.DeliveryServiceProductInfo.ProductSum > 0)
                        {
                            basketHeader.DeliverySum = loyality.CheckCreateOrderResult.DeliveryServiceProductInfo.ProductSum;
                            basketHeader.CheckCreateOrderProblem = null;
                        }

                        if (loyality?.CheckCreateOrderResult?.ServiceFeeProductInfo?.ProductSum > 0)
                        {
                            basketHeader.ServiceFee = loyality.CheckCreateOrderResult.ServiceFeeProductInfo.ProductSum;
                            basketHeader.ServiceFeeName = loyality.CheckCreateOrderResult.ServiceFeeProductInfo.ProductName;
                        }

                        // If the order check gives no positive duration, active terminals are used
                        // instead, and a null active-terminal list counts every terminal.
                        // Self-service uses the smallest self-service time for both ends of the
                        // range. Delivery uses the smallest and largest opening-hour times; for
                        // example, hours of {40, 60} and {50, 90} give "~40-90". Other order types
                        // leave 0, and the label is hidden.
                        int duration = loyality?.CheckCreateOrderResult?.DeliveryRestriction?.DeliveryDurationInMinutes ?? 0;
                        int durationMax = duration;

                        if (duration <= 0)
                        {
                            if (terminalList == null)
                                terminalList = DatabaseHelper.GetTerminalList();

                            List<DeliveryTerminal> terminals = terminalList.Where(t => AppSettings.TerminalIdActiveList?.Contains(t.Id) ?? true).ToList();

                            if (terminals != null && terminals.Any())
                            {
                                if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfService || AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside)
                                    duration = durationMax = terminals.Min(t => t.SelfServiceDurationInMinutes);
                                else if (AppSettings.OrderTypeActive == OrderTypeEnum.Delivery)
                                {
                                    duration = terminals.Min(t => t.OpeningHours.Min(o => o.DeliveryDurationInMinutes));
                                    durationMax = terminals.Max(t => t.OpeningHours.Max(o => o.DeliveryDurationInMinutes));
                                }
                            }
                        }

                        if (duration > 0 || durationMax > 0)
                        {
                            // Equal ends collapse to a single number, such as "~45".
                            string dur = duration != durationMax ? $"{duration}-{durationMax}" : duration.ToString();

                            Overload.SetText(lblDeliveryDuration, $"~{dur} {"мин"}");
                            Overload.SetVisible(lblDeliveryDuration, true);
                        }
                        else
                            Overload.SetHidden(lblDeliveryDuration, true);

                        Overload.SetVisible(imgDeliveryDuration, Overload.IsVisible(lblDeliveryDuration));

                        // Each non-empty hint becomes a Hint row placed before the footer.
                        if (loyality?.CheckinResult?.HintList?.Any() == true)
                        {
                            foreach (string hint in loyality.CheckinResult.HintList)
                            {
                                if (UtilShared.IsNotNull(hint))
                                    basketList.Add(new Basket { ItemType = BasketItemType.Hint, Hint = hint });
                            }
                        }

                        basketList.Add(basketHeader);

                        // Each product code in the free-product groups is looked up in the
                        // catalog. With auto-add enabled and the product not previously rejected,
                        // it is added to the basket; otherwise it becomes a FreeProduct row
                        // offered to the user.
                        if (loyality.CheckinResult?.LoyaltyResult?.ProgramResults != null)
                        {
                            bool added = false;

                            foreach (ApiDeliveryWorker.Bonus.LoyaltyProgramResult programResult in loyality.CheckinResult.LoyaltyResult.ProgramResults)
                            {
                                if (programResult.FreeProducts?.Count > 0)
                                {
                                    foreach (ApiDeliveryWorker.Bonus.FreeProductsGroup freeProductsGroup in programResult.FreeProducts)
                                    {
                                        foreach (string code in freeProductsGroup.ProductCodes)
                                        {
                                            // The catalog is loaded at most once. After this first
                                            // await, the rest of the method runs later, after
                                            // LoadBasketAsync has already built the adapter, so
                                            // the closing ReloadFooter redraws with these rows.
                                            if (productAllList == null)
                                                productAllList = await DatabaseHelper.GetProductListByDepartmentAsync();

                                            int index = productAllList.FindIndex(x => x.Code == code);

                                            if (index >= 0)
                                            {
                                                if (configExternal.FreeProductAddBasketAuto && !DatabaseHelper.GetRejectFreeProduct().Any(p => p == productAllList[index].Id))
                                                {
                                                    try
                                                    {
                                                        // AddBasket works on this same list, and any
                                                        // failure, such as a maximum count or an order-type
                                                        // restriction, skips just this code.
                                                        AddBasket(ref basketList, productAllList[index], 1, true);
                                                    }
                                                    catch { continue; }
                                                    
                                                    added = true;
                                                }
                                                else
                                                {
                                                    basketList.Add(new Basket
                                                    {
                                                        Product = productAllList[index],
                                                        ItemType = BasketItemType.FreeProduct,
                                                        ProgramId = programResult.ProgramId,
                                                        SourceActionId = freeProductsGroup.SourceActionId
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // When anything was auto-added, the changed basket is announced and
                            // the method stops. Upsales, the redraw, clearing the pending flag and
                            // the promo button update are skipped on this pass.
                            if (added)
                            {
                                Overload.RaiseEventChangeBasket(this, basketList, true);
                                return;
                            }

                            // Each upsale code found in the catalog becomes an UpSale row after
                            // the footer.
                            foreach (ApiDeliveryWorker.Bonus.LoyaltyProgramResult programResult in loyality.CheckinResult.LoyaltyResult.ProgramResults)
                            {
                                if (programResult.Upsales?.Count > 0)
                                {
                                    foreach (ApiDeliveryWorker.Bonus.Upsale upsale in programResult.Upsales)
                                    {
                                        foreach (string code in upsale.ProductCodes)
                                        {
                                            if (productAllList == null)
                                                productAllList = await DatabaseHelper.GetProductListByDepartmentAsync();

                                            int index = productAllList.FindIndex(x => x.Code == code);

                                            if (index >= 0)
                                            {
                                                basketList.Add(
                                                    new Basket
                                                    {
                                                        Product = productAllList[index],
                                                        ItemType = BasketItemType.UpSale,
                                                        ProgramId = programResult.ProgramId,
                                                        SourceActionId = upsale.SourceActionId
                                                    });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                        basketList.Add(basketHeader);
                }

                if (isReload)
                    ReloadFooter();

                isUpdateBasketLoyality = false;

                SetPromoCodeButton(promoCode);
            }
        }

        /// <summary>
        /// Only Product rows can be removed. Removing an auto-added free product records it as
        /// rejected, so that the free-product step in UpdateBasketLoyalty does not add it again.
        /// The list is saved and announced before CheckSource updates the bottom bar.
        /// </summary>
        private void RemoveBasketItem(Guid id)
        {
            int index = basketList.FindIndex(x => x.Id == id);

            if (index < 0 || basketList[index].ItemType != BasketItemType.Product)
                return;

            if (basketList[index].IsAutoAdd)
                DatabaseHelper.AddRejectFreeProduct(basketList[index].Product.Id);

            basketList.RemoveAt(index);
            DatabaseHelper.SaveBasket(basketList, false);

            Overload.RaiseEventChangeBasket(this, basketList, true);

            CheckSource();
        }

        /// <summary>
        /// Empties both the in-memory list and the stored basket, then announces the change.
        /// </summary>
        private void RemoveAllBasketItem()
        {
            basketList.Clear();
            DatabaseHelper.ClearBasket();

            Overload.RaiseEventChangeBasket(this, true);

            CheckSource();
        }

        /// <summary>
        /// Raised by the adapter's plus and minus controls. It changes the row's count by one and
        /// keeps the unit price, removing the row when the count reaches zero; RemoveBasketItem
        /// then does the saving and announcing.
        /// </summary>
        public void OnChangeCount(Guid id, bool isMinus)
        {
            int index = basketList.FindIndex(x => x.Id == id);

            if (index < 0)
                return;

            Util.VibrateLight(context);

            int maxCountInOrder;
            decimal priceCount;

            // On increase only: counts are summed across every row of the same product, whatever
            // its modifiers. With a maximum of 3 and rows of 2 and 1, the total 3 ≥ 3 throws, with
            // the message in the InnerException, the same shape AddBasket uses.
            if (!isMinus && (maxCountInOrder = basketList[index].Product.MaxCountInOrder) > 0)
            {
                if (basketList?.Where(b => b.Product != null && b.Product.Id == basketList[index].Product.Id)?.Sum(b => b.Count) >= maxCountInOrder)
                    throw new Exception(null, new Exception(UtilShared.ToFormat("Максимальное количество {0} шт", maxCountInOrder.ToString())));
            }
                

            // The unit price comes from the current row. For example, Sum 450 and Count 3 give
            // 150, so going up to 4 gives Sum 600.
            priceCount = basketList[index].Sum / basketList[index].Count;
            
            basketList[index].Count = basketList[index].Count + (isMinus ? -1 : 1);

            if (basketList[index].Count > 0)
            {
                basketList[index].Count = basketList[index].Count;
                basketList[index].Sum = priceCount * basketList[index].Count;

                DatabaseHelper.SaveBasket(basketList, false);

                Overload.RaiseEventChangeBasket(this, basketList, true);
            }
            else
                RemoveBasketItem(id);
        }

        /// <summary>
        /// Handles the add button on FreeProduct and UpSale rows. Products that need their card
        /// opened go to the product page; the rest are added directly. AddBasket failures appear as
        /// a toast with the inner exception message or a default text, and success announces the
        /// basket change and shows a toast.
        /// </summary>
        private async void OnAddBasketClick(Guid id)
        {
            Util.VibrateLight(context);

            Basket basket = basketList.Find(x => x.Id == id);
            if (basket == null || basket.Product == null || basket.ItemType != BasketItemType.FreeProduct && basket.ItemType != BasketItemType.UpSale)
                return;

            Product product = basket.Product;

            if (await IsShowProductForm(product))
            {
                ShowProductForm(basket);
                return;
            }

            try
            {
                AddBasket(ref basketList, product);
            }
            catch (Exception ex)
            {
                Util.ToastShow(ex?.InnerException?.Message ?? "Не удалось добавить товар в корзину", context: context);
                return;
            }

            Overload.RaiseEventChangeBasket(this, basketList, true);
            Util.ToastShow($"{product.Name} добавлен в корзину", context: this);
        }

        /// <summary>
        /// True when the product card must be shown first: either flag is set, or the stored
        /// modifiers fail validation. Validation is awaited only when both flags are false.
        /// </summary>
        public static async Task<bool> IsShowProductForm(Product product)
        {
            bool result = product.WithModifierSwitcher || product.OpenCardBeforeBasket;

            if (!result)
                result = !await ValidateProduct(product);

            return result;
        }

        /// <summary>
        /// Loads the product's modifier list and returns the first item of the ValidateModifiers
        /// result.
        /// </summary>
        public async static Task<bool> ValidateProduct(Product product)
        {
            return ProductForm.ValidateModifiers(await ProductForm.GetModifierExListAsync(product.Id)).Item1;
        }

        /// <summary>
        /// Returns null when the product may be ordered with the active order type: its tags
        /// include that type, it has no tags, or it has none of the three types. Otherwise the
        /// message names the first restricting type, checked in the order Delivery, SelfService,
        /// SelfInside. Example: tags {Delivery, SelfInside} with SelfService active give the
        /// Delivery message.
        /// </summary>
        public static string CheckOrderTypeAvailable(Product product)
        {
            if (product.OrderTypeTagList?.Contains(AppSettings.OrderTypeActive) == true)
                return null;

            if (product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.Delivery) == true && AppSettings.OrderTypeActive != OrderTypeEnum.Delivery)
                return UtilShared.ToFormat("Только для типа заказа \"{0}\"", "Доставка");

            if (product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.SelfService) == true && AppSettings.OrderTypeActive != OrderTypeEnum.SelfService)
                return UtilShared.ToFormat("Только для типа заказа \"{0}\"", "С собой");

            if (product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.SelfInside) == true && AppSettings.OrderTypeActive != OrderTypeEnum.SelfInside)
                return UtilShared.ToFormat("Только для типа заказа \"{0}\"", AppConfig.External.SelfServiceInsideText);

            return null;
        }

        /// <summary>
        /// Shared by this form and AddBasketAsync. It checks the order type when one is required
        /// and builds the checked modifiers. It either merges into a row with identical modifiers
        /// or appends a new row, enforces the maximum count, and saves. Failures throw an Exception
        /// whose InnerException holds the user-facing message.
        /// </summary>
        private static void AddBasket(ref List<Basket> basketList, Product product, int count = 1, bool isAutoAdd = false)
        {
            if (AppConfig.External.OrderTypeRequired)
            {
                string message = CheckOrderTypeAvailable(product);
                
                if (UtilShared.IsNotNull(message))
                    throw new Exception(null, new Exception(message));
            }

            // A null list, as passed by AddBasketAsync, is read synchronously from the database.
            if (basketList == null)
                basketList = DatabaseHelper.GetBasketList();

            List<OrderItemModifier> orderItemModifierList = GetOrderItemModifierList(product.Id);

            // This assignment changes the caller's Product instance.
            product.ModifierExList = DatabaseHelper.GetModifierExList(product.Id);

            // Excise products always get a new row and are never merged.
            int index = product.IsExcise ? -1 : FindIndexInBasket(basketList, product.Id, orderItemModifierList);

            // Unit price = (price + default modifier sum when IsPriceModifier) × WeightScale. For
            // example, (200 + 30) × 1 = 230, so adding 2 gives Sum 460.
            decimal priceCount = ((product.GetPriceByTerminal() + (product.IsPriceModifier ? product.GetModifierDefaultSumByTerminal() : 0)) * product.WeightScale);

            if (count > 0)
            {
                int maxCountInOrder = product.MaxCountInOrder;
                int? countByBasket;
                // Existing counts of the product plus the new count must not exceed the maximum;
                // for example, maximum 5, existing 4, adding 2 gives 6 > 5 and throws.
                if (maxCountInOrder > 0 && (countByBasket = basketList?.Where(b => b.Product != null && b.Product.Id == product.Id)?.Sum(b => b.Count) + count) > maxCountInOrder)
                    throw new Exception(null, new Exception(UtilShared.ToFormat("Максимальное количество {0} шт", maxCountInOrder.ToString())));
            }

            if (index < 0)
            {
                Basket basket = new Basket
                {
                    Order = basketList.Count,
                    Product = product,
                    Count = count,
                    Sum = priceCount * count,
                    ModifierList = orderItemModifierList
                };

                if(isAutoAdd)
                    basket.IsAutoAdd = true;

                basketList.Add(basket);
            }
            else
            {
                basketList[index].Count += count;
                // On merge, the whole row is repriced at the current unit price, and its modifiers
                // are replaced.
                basketList[index].Sum = priceCount * basketList[index].Count;
                basketList[index].ModifierList = orderItemModifierList;

                if(isAutoAdd)
                    basketList[index].IsAutoAdd = true;
            }

            if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListAddBasket)
                Metrica.EventAddBasket(AppSettings.OwnerPhone, product.Name, priceCount);

            // The item is already in the in-memory list before this save; a failed save only
            // throws.
            if (!DatabaseHelper.SaveBasket(basketList, false))
                throw new Exception(null, new Exception("Не удалось добавить товар в корзину"));
        }

        /// <summary>
        /// Returns the index of the Product row for this product with matching modifiers, or −1. A
        /// null modifier list matches only rows without modifiers. Otherwise the lists must have
        /// the same length and equal Amount, Sum, GroupId, GroupName, Id and Name at each index, so
        /// the same modifiers in a different order do not match.
        /// </summary>
        private static int FindIndexInBasket(List<Basket> basketList, Guid productId, List<OrderItemModifier> orderItemModifierList)
        {
            int basketIndex = -1;

            if (orderItemModifierList == null)
            {
                return basketList.FindIndex(x => x.ItemType == BasketItemType.Product && x.Product.Id == productId && x.ModifierList == null);
            }
            else
            {
                List<Basket> basketListFound = basketList.FindAll(x => x.ItemType == BasketItemType.Product && x.Product.Id == productId && x.ModifierList != null && x.ModifierList.Count == orderItemModifierList.Count);

                foreach (Basket bas in basketListFound)
                {
                    bool isFound = true;
                    for (int i = 0; i <= bas.ModifierList.Count - 1; i++)
                    {
                        if (bas.ModifierList[i].Amount != orderItemModifierList[i].Amount ||
                            bas.ModifierList[i].Sum != orderItemModifierList[i].Sum ||
                            bas.ModifierList[i].GroupId != orderItemModifierList[i].GroupId ||
                            bas.ModifierList[i].GroupName != orderItemModifierList[i].GroupName ||
                            bas.ModifierList[i].Id != orderItemModifierList[i].Id ||
                            bas.ModifierList[i].Name != orderItemModifierList[i].Name)
                        {
                            isFound = false;
                            break;
                        }
                    }

                    if (isFound)
                    {
                        basketIndex = basketList.FindIndex(x => x.Id == bas.Id);
                        break;
                    }
                }
            }

            return basketIndex;
        }

        /// <summary>
        /// Returns null, not an empty list, when no modifier is checked; FindIndexInBasket relies
        /// on that to match plain rows. Each entry gets a new OrderItemId, which the matching does
        /// not compare.
        /// </summary>
        private static List<OrderItemModifier> GetOrderItemModifierList(Guid productId)
        {
            List<OrderItemModifier> orderItemModifierList = null;

            List<ModifierEx> modifierExList = DatabaseHelper.GetModifierExList(productId);
            if (modifierExList != null && modifierExList.Count > 0)
            {
                foreach (ModifierEx modifierEx in modifierExList)
                {
                    if (modifierEx.IsChecked)
                    {
                        if (orderItemModifierList == null)
                            orderItemModifierList = new List<OrderItemModifier>();

                        OrderItemModifier orderItemModifier = new OrderItemModifier
                        {
                            Id = modifierEx.Modifier.Id,
                            Name = modifierEx.Modifier.Name,
                            Code = modifierEx.Modifier.Code,
                            Category = modifierEx.Modifier.Category,
                            OrderItemId = Guid.NewGuid()
                        };

                        // Group fields are filled only for group modifiers and stay at their
                        // defaults otherwise.
                        if (modifierEx.IsGroup)
                        {
                            orderItemModifier.GroupId = new Guid(modifierEx.Modifier.GroupId.ToString());
                            orderItemModifier.GroupName = modifierEx.GroupName;
                        }

                        decimal priceModifier = modifierEx.Modifier.GetPriceByTerminal();

                        orderItemModifier.Amount = modifierEx.Count;

                        // Free modifiers leave Price, Sum and FreeQuantity unset. Paid ones charge
                        // only beyond the free quantity: price 50, count 3, free 1 gives 100, and
                        // count 1 with free 2 gives Math.Max(0, −1) = 0.
                        if (priceModifier != 0)
                        {
                            orderItemModifier.FreeQuantity = modifierEx.FreeQuantity;
                            orderItemModifier.Price = priceModifier;
                            orderItemModifier.Sum = priceModifier * Math.Max(0, modifierEx.Count - modifierEx.FreeQuantity);

                            if (modifierEx.Modifier?.VatCode != null)
                                orderItemModifier.VatCode = modifierEx.Modifier.VatCode;
                        }

                        orderItemModifierList.Add(orderItemModifier);
                    }
                }
            }

            return orderItemModifierList;
        }

        /// <summary>
        /// Runs AddBasket on the thread pool with a null list, so the basket is read from and saved
        /// to the database. Exceptions surface through the awaited Task, and no change event is
        /// raised here.
        /// </summary>
        public static async Task AddBasketAsync(Product product, int count = 1)
        {
            List<Basket> basketList = null;

            await Task.Run(() =>
            {
                AddBasket(ref basketList, product, count);
            });
        }

        /// <summary>
        /// Unchanged input does nothing. A new code updates the button and AppSettings and then
        /// announces a basket change.
        /// </summary>
        private void UpdatePromoCode(string text)
        {
            if (text == promoCode)
                return;

            promoCode = text;

            SetPromoCodeButton(text);

            AppSettings.PromoCode = promoCode;

            Overload.RaiseEventChangeBasket(this, true);
        }

        /// <summary>
        /// Joins the labels of the product's order types with commas in the fixed order Delivery,
        /// SelfService, SelfInside; for example, tags {SelfInside, Delivery} give the delivery
        /// label, a comma, then SelfServiceInsideText.
        /// </summary>
        private string getOrderType(List<OrderTypeEnum> orderTypeTagList)
        {
            string orderType = string.Empty;

            if (orderTypeTagList.Any(x => x == OrderTypeEnum.Delivery))
                orderType = "Доставка";

            if (orderTypeTagList.Any(x => x == OrderTypeEnum.SelfService))
                orderType += (UtilShared.IsNotNull(orderType) ? ", " : "") + "С собой";

            if (orderTypeTagList.Any(x => x == OrderTypeEnum.SelfInside))
                orderType += (UtilShared.IsNotNull(orderType) ? ", " : "") + configExternal.SelfServiceInsideText;

            return orderType;
        }

        /// <summary>
        /// Checks Product rows with real order-type tags. It fails with a popup as soon as one
        /// product carries a type missing from the configured available list, or once no single
        /// type is shared by all products seen so far. Example: A {Delivery} then B {SelfService}
        /// leaves every "all" flag false after B, and the popup lists both products.
        /// </summary>
        private bool CheckOrderType()
        {
            IEnumerable<Basket> basketOrderTypeList = basketList.Where(x =>
            {
                return x.ItemType == BasketItemType.Product && x.Product.OrderTypeTagList?.Any(a => a != OrderTypeEnum.None) == true &&
                    !x.Product.OrderTypeTagList.Any(b => b == OrderTypeEnum.Delivery && b == OrderTypeEnum.SelfService && b == OrderTypeEnum.SelfInside);
            });

            if (basketOrderTypeList.Any())
            {
                List<OrderTypeEnum> orderTypeList = configExternal.OrderTypeListAvailable;

                bool deliveryAll = true;
                bool selfServiceAll = true;
                bool selfServiceInsideAll = true;

                // The message starts with the mixed-order header, and each checked product's line
                // is appended before the shared-type test, so the popup lists every product up to
                // and including the one that broke the match.
                string delivery = string.Format("{0}:", "Совместный заказ позиций для разных типов заказа недоступен");

                foreach (Basket basket in basketOrderTypeList)
                {
                    bool delivery1 = basket.Product.OrderTypeTagList.Exists(x => x == OrderTypeEnum.Delivery);
                    bool selfService1 = basket.Product.OrderTypeTagList.Exists(x => x == OrderTypeEnum.SelfService);
                    bool selfServiceInside1 = basket.Product.OrderTypeTagList.Exists(x => x == OrderTypeEnum.SelfInside);

                    if (delivery1)
                    {
                        if (!orderTypeList.Any(x => x == OrderTypeEnum.Delivery))
                        {
                            delivery = string.Format("{0}:\n- {1} ({2})", "Недоступны к заказу", basket.Product.Name, "Доставка");
                            Util.ShowPopupDialog(this, "Оформление", delivery, false);
                            return false;
                        }
                    }

                    if (selfService1)
                    {
                        if (!orderTypeList.Any(x => x == OrderTypeEnum.SelfService))
                        {
                            delivery = string.Format("{0}:\n- {1} ({2})", "Недоступны к заказу", basket.Product.Name, "С собой");
                            Util.ShowPopupDialog(this, "Оформление", delivery, false);
                            return false;
                        }
                    }

                    if (selfServiceInside1)
                    {
                        if (!orderTypeList.Any(x => x == OrderTypeEnum.SelfInside))
                        {
                            delivery = string.Format("{0}:\n- {1} ({2})", "Недоступны к заказу", basket.Product.Name, configExternal.SelfServiceInsideText);
                            Util.ShowPopupDialog(this, "Оформление", delivery, false);
                            return false;
                        }
                    }

                    deliveryAll &= delivery1;
                    selfServiceAll &= selfService1;
                    selfServiceInsideAll &= selfServiceInside1;

                    delivery += string.Format("\n- {0} ({1})", basket.Product.Name, getOrderType(basket.Product.OrderTypeTagList));

                    if (!deliveryAll && !selfServiceAll && !selfServiceInsideAll)
                    {
                        Util.ShowPopupDialog(this, "Оформление", delivery, false);

                        return false;
                    }
                }
            }

            return true;
        }
    }
}
