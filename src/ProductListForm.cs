/*
 * Shows a scrollable list of products in one of three modes: a loyalty free-product list, the
 * first group flagged as an action list, or a single group passed in as JSON. OnCreate binds the
 * views and calls OnCreateActivity, which picks the mode, sets the caption, loads the list and
 * subscribes to AppDelegate.Sender events. LoadProductList builds productExList on a worker task
 * (source, menu and terminal filtering, stop list, tag filters, price updates, optional category
 * footers), then binds a new adapter on the UI thread. Events that arrive while the form is paused
 * are recorded in flags and a queue and replayed in OnResumeForm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using static LanviZa.TabHostForm;
using static LanviZa.TabHostForm.UpdateImageProgress;
using static LanviZa.AppDelegate;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace LanviZa
{
    /// <summary>
    /// Runs either standalone or inside a parent activity group; both the launch context and Back
    /// navigation go through Parent when it is set.
    /// </summary>
    [Activity(Label = "Раздел", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProductListForm : Activity
    {
        private ListView lvProduct;
        private TextView lblMessage, lblEmptyList;
        private LinearLayout vToast, vFilter;
        private Button btnBack, btnCancel, btnFilter, btnOrder;
        /// <summary>
        /// Public static, so code outside the class can reach the open instance; it is null until
        /// OnCreate finishes and again after CloseForm.
        /// </summary>
        public static ProductListForm self;
        private ImageView pbRefresh;
        /// <summary>
        /// Parent when hosted in an activity group, otherwise this; child activities are started
        /// from it and the adapter is built with it.
        /// </summary>
        private Activity context;
        
        /// <summary>
        /// isChildFormVisible blocks a second ProductPageForm launch until OnResume clears it;
        /// isFormVisible is true between resume and pause; the two isUpdate flags record events
        /// that came in while the form was hidden.
        /// </summary>
        private bool isChildFormVisible = false, isFreeProductList, isFormVisible = false,
            isUpdateFreeProduct = false, isUpdateImage = false, isActionList;
        private Group group;
        /// <summary>
        /// Image updates received while the form is not visible, replayed by UpdateResumeImageList
        /// and emptied at every pause.
        /// </summary>
        private readonly List<UpdateImageProgress> updateImageList = new List<UpdateImageProgress>();

        /// <summary>
        /// Replaced on every LoadProductList run; when category footers are enabled it also holds
        /// footer rows after each category.
        /// </summary>
        private List<ProductEx> productExList;
        /// <summary>
        /// Tag filters rebuilt on each load; a tag keeps its IsChecked state by name across
        /// reloads.
        /// </summary>
        private List<DmCloud.ProductFilter> filterList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Android_ProductListForm);

            // Resolved once here and also handed to Util, so later dialogs and activities use the
            // hosting group when there is one.
            context = Parent == null ? this : Parent;
            Util.UtilContext = context;
            // The group is parsed only for non-free lists; a missing or malformed JSON leaves
            // group null, which OnCreateActivity then treats as an action list.
            isFreeProductList = Intent.GetBooleanExtra("paramIsMenuFormFrom", false);
            if (!isFreeProductList)
            {
                string groupJson = Intent.GetStringExtra("paramGroup");
                if (UtilShared.IsNotNull(groupJson))
                {
                    try { group = JsonConvert.DeserializeObject<Group>(groupJson); } catch { group = null; }
                }
            }
            var formOverload = Overload.TabHostActivity(this);
            formOverload?.SetStatusBarColor(AppColor.StatusBarBG, isFreeProductList);

            btnBack = FindViewById<Button>(Resource.Id.btnBack);
            lvProduct = FindViewById<ListView>(Resource.Id.lvProduct);
            vToast = FindViewById<LinearLayout>(Resource.Id.vToast);
            btnCancel = FindViewById<Button>(Resource.Id.btnCancel);
            lblMessage = FindViewById<TextView>(Resource.Id.lblMessage);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);
            vFilter = FindViewById<LinearLayout>(Resource.Id.vFilter);
            btnFilter = FindViewById<Button>(Resource.Id.btnFilter);
            btnOrder = FindViewById<Button>(Resource.Id.btnOrder);
            
            pbRefresh.SetColor(AppColor.FormTextListView);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(lblMessage, btnCancel);

            if (AppConfig.CaptionImageBG)
            {
                FindViewById<ImageView>(Resource.Id.vCaptionImageBG).Visibility = ViewStates.Visible;
            }

            // Removing before adding keeps a single subscription per event, even when this code
            // runs again on the same view.
            btnBack.Click -= btnBack_Click;
            btnBack.Click += btnBack_Click;

            btnFilter.Click -= ShowFilterDialog;
            btnFilter.Click += ShowFilterDialog;

            lvProduct.ItemClick -= lvProduct_ItemClick;
            lvProduct.ItemClick += lvProduct_ItemClick;

            vToast.Visibility = ViewStates.Invisible;
            vFilter.Visibility = ViewStates.Gone;

            // Runs before self is assigned, so the first load and the event subscription start
            // while self still holds any earlier value.
            OnCreateActivity();

            self = this;

            void btnBack_Click(object sender, EventArgs b)
            {
                CloseForm();
            }
        }

        /// <summary>
        /// Detaches the adapter's events before dropping the adapter, so the old adapter can no
        /// longer call back into this form during a reload.
        /// </summary>
        private void ShowBusy()
        {
            if (lvProduct.Adapter is ProductListAdapter adapter)
            {
                adapter.OnBasketClick -= OnBasketClick;
                adapter.OnFeedbackClick -= ShowFeedbackForm;
            }
            lvProduct.Adapter = null;
            lblEmptyList.SetHidden(true);
            pbRefresh.StartProgressBar();
        }

        private void HideBusy()
        {
            pbRefresh.StopProgressBar();
            // The empty-list label is shown only when the load produced no rows at all.
            lblEmptyList.SetVisible(productExList == null || productExList.Count == 0, true);
        }

        /// <summary>
        /// With full-screen photos, width = screen pixels minus the dp margins scaled by density;
        /// e.g. 1080 px, margins 8+8 dp, density 3 gives 1080 - 48 = 1032, and aspect 1.5 gives
        /// height 688. Otherwise both stay -1.
        /// </summary>
        private void SetAdapter()
        {
            int menuImageWidth = -1, menuImageHeight = -1;
            if (AppConfig.ListItemPhotoWidthFullScreen)
            {
                float density = this.Resources.DisplayMetrics.Density;
                menuImageWidth = (int)(this.Resources.DisplayMetrics.WidthPixels - ((AppConfig.ListItemMarginLeft + AppConfig.ListItemMarginRight) * density));
                menuImageHeight = (int)(menuImageWidth / AppConfig.ListItemPhotoAspect);
            }
            lvProduct.Adapter = new ProductListAdapter(context, productExList, false, false, menuImageWidth, menuImageHeight);
            if (lvProduct.Adapter is ProductListAdapter adapter)
            {
                adapter.OnBasketClick -= OnBasketClick;
                adapter.OnBasketClick += OnBasketClick;

                adapter.OnFeedbackClick -= ShowFeedbackForm;
                adapter.OnFeedbackClick += ShowFeedbackForm;
            }
        }

        private void lvProduct_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Rows without a Product and rows marked Unavailable by the stop-list pass do not open
            // the product page.
            if (productExList?[e.Position]?.Product == null || productExList[e.Position].Product.Unavailable) return;

            ShowProductForm(productExList[e.Position].Product, e.Position);
        }

        /// <summary>
        /// Passes the Product of every row through a shared value, plus the tapped position and id,
        /// and starts the page with request code 1; the flag blocks repeat taps until OnResume.
        /// </summary>
        private void ShowProductForm(Product product, int position)
        {
            if (isChildFormVisible || (product == null)) return;
            isChildFormVisible = true;

            Intent intent = new Intent(context, typeof(ProductPageForm));
            Util.SetSharedValue("paramProductList", UtilShared.Serialized(productExList.Select(x => x.Product)));
            intent.PutExtra("paramPosition", position);
            intent.PutExtra("paramProductId", product.Id.ToString());
            intent.PutExtra("paramIsFromBasket", false);
            intent.PutExtra("paramCount", 1);
            context.StartActivityForResult(intent, 1, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.slide_bottom_up, Resource.Animation.slide_bottom_down).ToBundle());
        }
        /// <summary>
        /// Opens the review screen without waiting for a result, passing only a caption and the
        /// product name.
        /// </summary>
        private void ShowFeedbackForm(Product product, int position)
        {
            if (product == null) return;
            var intent = new Intent(context, typeof(ReviewForm));

            intent.PutExtra("paramTitle", UtilShared.ToUpper("Оценить блюдо", AppConfig.CaptionTextUpper));
            intent.PutExtra("paramDescription", product.Name);
            context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.slide_bottom_up, Resource.Animation.slide_bottom_down).ToBundle());
        }

        /// <summary>
        /// Maps the product's list index to an on-screen child through FirstVisiblePosition; e.g.
        /// index 12 with first visible 10 gives child 2. Rows that are off screen return here
        /// because GetChildAt gives null. Rows whose ProductEx has a Group are left alone. Sticker
        /// events reload only the sticker; product events reload the photo and then the sticker
        /// when the product has one and its file is present.
        /// </summary>
        public void UpdateImage(Guid productId, string fileName, KindImage kind)
        {
            if ((productExList != null) && (productExList.Count > 0))
            {
                int productIndex = productExList.FindIndex(x => (x.Product != null) && (x.Product.Id == productId));

                if (productIndex >= 0)
                {
                    var vItem = lvProduct.GetChildAt(productIndex - lvProduct.FirstVisiblePosition);
                    if (vItem == null) return;

                    if (productExList[productIndex].Group == null)
                    {
                        if (kind == KindImage.Sticker)
                        {
                            ProductListAdapter.LoadSticker(vItem.FindViewById<ImageView>(Resource.Id.imgSticker), DatabaseHelper.GetPhotoFileName("stickerList", productExList[productIndex].Product.StickerImageId));
                            return;
                        }
                        int menuImageWidth = -1, menuImageHeight = -1;
                        if (AppConfig.ListItemPhotoWidthFullScreen)
                        {
                            float density = this.Resources.DisplayMetrics.Density;
                            menuImageWidth = (int)(this.Resources.DisplayMetrics.WidthPixels - ((AppConfig.ListItemMarginLeft + AppConfig.ListItemMarginRight) * density));
                            menuImageHeight = (int)(menuImageWidth / AppConfig.ListItemPhotoAspect);
                        }
                        ProductListAdapter.LoadImage(vItem.FindViewById<ImageView>(Resource.Id.imgPhoto), fileName, menuImageWidth, menuImageHeight);

                        if (productExList[productIndex].Product.IsStickerImageExist)
                        {
                            var stickerFileName = DatabaseHelper.GetPhotoFileName("stickerList", productExList[productIndex].Product.StickerImageId);
                            if (DatabaseHelper.CheckPhoto(stickerFileName))
                            {
                                ProductListAdapter.LoadSticker(vItem.FindViewById<ImageView>(Resource.Id.imgSticker), stickerFileName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the child-form guard so the product page can open again after returning from it.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            isChildFormVisible = false;
            OnResumeForm();
        }

        /// <summary>
        /// Marks the form hidden so later events are deferred rather than applied to the views.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            OnStopForm();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnSubscribeEvent();
        }

        public override void OnBackPressed()
        {
            CloseForm();
        }

        /// <summary>
        /// Drops the event subscriptions and self, then asks the parent group that matches the list
        /// mode to go back; with any other Parent no back navigation is started here.
        /// </summary>
        private void CloseForm()
        {
            UnSubscribeEvent();
            self = null;
            if (isFreeProductList)
            {
                if (Parent is MenuActivityGroup parent) parent.OnBackPressed();
            }
            else
            {
                if (Parent is GroupListActivityGroup parent) parent.OnBackPressed();
            }
            OverridePendingTransition(0, Resource.Animation.slide_bottom_up);
        }

        private void FilerLayoutVisible(bool isVisible)
        {
            vFilter.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Does nothing when the list has no tags. OK reloads with the current check states; Clear
        /// unchecks every tag first, so the reload shows the full list.
        /// </summary>
        private void ShowFilterDialog(object sender, EventArgs e)
        {
            if (filterList == null || filterList.Count == 0) return;
            var dialog = new PopupProductFilterDialog(filterList);
            dialog.OnOk += () => LoadProductList();
            dialog.OnClear += () =>
            {
                filterList.ForEach(f => f.IsChecked = false);
                LoadProductList();
            };
            dialog.Show(FragmentManager.BeginTransaction(), "dialog fragment");
        }

        /// <summary>
        /// Repeats a 100 ms smooth scroll every 100 ms, up to 10 attempts, until the target row is
        /// the first visible one. Once it arrives or gives up it snaps with SetSelection, but only
        /// for index 0.
        /// </summary>
        public static void DeterminedScrollTo(ListView listView, int index, int offset, int attempts = 0)
        {
            if ((listView.FirstVisiblePosition != index) && (attempts < 10))
            {
                attempts++;
                listView.SmoothScrollToPositionFromTop(index, offset, 100);
                listView.PostDelayed(() => DeterminedScrollTo(listView, index, offset, attempts), 100);
            }
            else
            {
                if (index == 0) listView.SetSelection(0);
            }
            return;
        }


        /// <summary>
        /// When the target is more than 10 rows away, first jumps to within 10 rows so the smooth
        /// scroll stays short; e.g. first visible 3 and position 40 jump to 30, first visible 50
        /// and position 20 jump to 30. The offset is the top margin in pixels minus 1, e.g. 8 dp at
        /// density 2.75 gives 22 - 1 = 21.
        /// </summary>
        public void ScrollToProductPosition(int position)
        {
            if ((lvProduct == null) || (lvProduct.Adapter == null) || (productExList == null)) return;
            if ((position < 0) || (productExList.Count < position)) return;
            int index = position;
            int difference = -1;
            if ((index - lvProduct.FirstVisiblePosition) > 10)
            {
                difference = index - 10;
            }
            else if ((lvProduct.FirstVisiblePosition - index) > 10)
            {
                difference = index + 10;
            }
            if (difference >= 0) lvProduct.SetSelection(difference);
            int offset = Convert.ToInt16(Math.Truncate(AppConfig.ListItemMarginTop * this.ApplicationContext.Resources.DisplayMetrics.Density)) - 1;
            DeterminedScrollTo(lvProduct, index, offset);
        }
        /// <summary>
        /// True when the form was opened neither as a free-product list nor with a group.
        /// </summary>
        public bool IsActionList { get => isActionList; }
        /// <summary>
        /// Removes any existing handlers first so a second call cannot double them. Setting
        /// isFormVisible here makes the first OnResumeForm after creation return at once.
        /// </summary>
        private void SubscribeEvent()
        {
            UnSubscribeEvent();
            AppDelegate.Sender.OnChangeOrderLoyality += UpdateFreeProductIfNeeded;
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnChangeOrderLoyality -= UpdateFreeProductIfNeeded;
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
        }

        /// <summary>
        /// Applies only to free-product lists. When visible it reloads with the new loyalty result
        /// on the UI thread; otherwise it sets the flag, and the replay on resume passes null so
        /// the stored result is read from the database.
        /// </summary>
        private void UpdateFreeProductIfNeeded(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality)
        {
            if (!isFreeProductList) return;
            if (isFormVisible)
            {
                RunOnUiThread(() => LoadProductList(loyality));
            }
            isUpdateFreeProduct = !isFormVisible;
        }

        /// <summary>
        /// Only product and sticker images concern this list; other kinds are ignored without
        /// touching the flag.
        /// </summary>
        private void UpdateImageIfNeeded(KindImage kind, Guid id, string fileName)
        {
            if ((kind == KindImage.Product) || (kind == KindImage.Sticker))
            {
                if (isFormVisible)
                {
                    RunOnUiThread(() => UpdateImage(id, fileName, kind));
                }
                else
                {
                    updateImageList.Add(new UpdateImageProgress(kind, id, fileName));
                }
                isUpdateImage = !isFormVisible;
            }
        }

        /// <summary>
        /// Drains the queue from the last entry to the first, so the newest update is applied
        /// first.
        /// </summary>
        private void UpdateResumeImageList()
        {
            if (updateImageList == null) return;
            int i = updateImageList.Count - 1;
            while (updateImageList.Count > 0)
            {
                UpdateImage(updateImageList[i].ItemId, updateImageList[i].FileName, updateImageList[i].Kind);
                updateImageList.RemoveAt(i);
                i--;
            }
        }
        /// <summary>
        /// Called with isFormVisible already true, UpdateFreeProductIfNeeded reloads at once and
        /// resets isUpdateFreeProduct to false.
        /// </summary>
        private void OnResumeForm()
        {
            if (isFormVisible) return;
            isFormVisible = true;
            if (isUpdateFreeProduct) UpdateFreeProductIfNeeded(null);
            if (isUpdateImage) UpdateResumeImageList();
        }

        /// <summary>
        /// The queue is emptied at pause time, so only image events that arrive while paused are
        /// replayed on the next resume.
        /// </summary>
        private void OnStopForm()
        {
            isFormVisible = false;
            updateImageList.Clear();
        }

        /// <summary>
        /// The caption comes from the mode: the action caption, the free-list caption, or the group
        /// name, which is upper-cased per config. The Metrica event is sent only when the bonus
        /// system is active and the config flag is on.
        /// </summary>
        private void OnCreateActivity()
        {
            Overload.SetText(lblEmptyList, isFreeProductList ? "Список подарков пуст" : "Список блюд пуст");
            btnOrder.SetHidden(true);

            isActionList = ((!isFreeProductList) && (group == null));
            if (isActionList)
            {
                Overload.SetText(btnBack, UtilShared.ToUpper("Акции", AppConfig.CaptionTextUpper));
            }
            if (isFreeProductList)
            {
                Overload.SetText(btnBack, UtilShared.ToUpper("Мои подарки", AppConfig.CaptionTextUpper));
            }
            else if (group != null)
            {
                Overload.SetText(btnBack, group.Name == null ? null : UtilShared.ToUpper(group.Name, AppConfig.CaptionTextUpper));
            }
            LoadProductList();
            SubscribeEvent();
            if ((AppSettings.BonusSystem.IsActive) && (AppConfig.External.MetricaEventListGroupSelect))
            {
                Metrica.EventGroupSelect(AppSettings.OwnerPhone, group?.Name, group?.Code);
            }
        }

        /// <summary>
        /// ShowBusy detaches the adapter first. A free list returns here while the loyalty
        /// calculation is still processing, and the later loyalty-change event starts a new load.
        /// </summary>
        private async void LoadProductList(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality = null)
        {
            ShowBusy();
            if (isFreeProductList && AppDelegate.Sender.CalculateOrderLoyalityStatus == AppProcessStatusType.Processing)
            {
                return;
            }
            try
            {
                await Task.Run(new Action(() =>
                {
                    if (isActionList)
                    {
                        // An action list always shows the first group flagged IsActionList; with
                        // none, the form closes on the UI thread and nothing is loaded.
                        var actionGroupList = DatabaseHelper.GetGroupList().Where(x => x.IsActionList).ToList();
                        if ((actionGroupList == null) || (actionGroupList.Count == 0))
                        {
                            RunOnUiThread(() => CloseForm());
                            return;
                        }
                        group = actionGroupList.First();
                    }
                    if (isFreeProductList)
                    {
                        productExList = GetFreeProductExList(loyality);
                    }
                    else
                    {
                        productExList = DatabaseHelper.GetProductExListByGroup(group.Id, AppSettings.OrderTypeActive);
                    }

                    // Keeps menu products that can be sold on at least one active terminal: e.g.
                    // active {A,B} with prohibited {A} leaves {B} and is kept, while prohibited
                    // {A,B} leaves nothing and is dropped. A null terminal list keeps every menu
                    // product.
                    var terminalIdList = AppSettings.TerminalIdActiveList;
                    var stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();

                    productExList = productExList?.Where(p => ((p.Product.IsIncludedInMenu)
                       && ((terminalIdList == null)
                          || (p.Product.ProhibitedToSaleOn == null)
                          || (terminalIdList.Except(p.Product.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any()))
                       )).ToList();

                    // The stop list holds one id per terminal record with balance at or below
                    // zero. A product counts as stopped only when its count reaches the number of
                    // active terminals; e.g. with 2 terminals, zero on both gives 2 >= 2, zero on
                    // one only does not. Stopped products are either marked Unavailable or
                    // removed, per config.
                    if ((stopList != null) && (stopList.Any()) && (terminalIdList != null) && (terminalIdList.Any()))
                    {
                        if (AppConfig.External.ProductInStopListVisible)
                        {
                            productExList.ForEach(productEx =>
                            {
                                if ((productEx?.Product != null) && (stopList.Count(s => s == productEx.Product.Id) >= terminalIdList.Count()))
                                {
                                    productEx.Product.Unavailable = true;
                                }
                            });
                        }
                        else
                        {
                            productExList = productExList?.Where(p => stopList.Count(s => s == p.Product.Id) < terminalIdList.Count()).ToList();
                        }
                    }

                    // фильтры - метки блюд списка; остаются блюда со всеми отмеченными метками
                    filterList = productExList.Where(p => p.Product.TagList != null).SelectMany(p => p.Product.TagList).Distinct()
                        .Select(name => new DmCloud.ProductFilter { Name = name, IsChecked = filterList?.Any(f => f.Name == name && f.IsChecked) == true }).ToList();
                    // With no tag checked, All over an empty list is true, so every product stays.
                    List<string> checkedList = filterList.Where(f => f.IsChecked).Select(f => f.Name).ToList();
                    productExList = productExList.Where(p => checkedList.All(name => p.Product.TagList?.Contains(name) == true)).ToList();
                    // Refreshes each product's price and default modifier sum for the active
                    // terminals before binding.
                    productExList.ForEach(productEx =>
                    {
                        if (productEx?.Product != null)
                        {
                            productEx.Product.PriceByTerminalUpdate();
                            productEx.Product.ModifierDefaultSumByTerminalUpdate();
                        }
                    });

                    // Sums nutrients per category, each item scaled by WeightScale and rounded to
                    // one decimal, and inserts a footer after the last item before the next
                    // IsFirstInGroup row or the list end. Raising count and i steps over the
                    // inserted row; e.g. A(first), B, C(first) becomes A, B, footer, C, footer.
                    if (AppConfig.ProductListFooterByCategoryFoodVisible)
                    {
                        decimal totalEnergy = 0, totalFiber = 0, totalFat = 0, totalCarbohydrate = 0;
                        for (int i = 0, count = productExList.Count; i < count; i++)
                        {
                            totalEnergy += Math.Round(productExList[i].Product.EnergyFullAmount * productExList[i].Product.WeightScale, 1);
                            totalFiber += Math.Round(productExList[i].Product.FiberFullAmount * productExList[i].Product.WeightScale, 1);
                            totalFat += Math.Round(productExList[i].Product.FatFullAmount * productExList[i].Product.WeightScale, 1);
                            totalCarbohydrate += Math.Round(productExList[i].Product.CarbohydrateFullAmount * productExList[i].Product.WeightScale, 1);
                            if ((i == count - 1) || productExList[i + 1].IsFirstInGroup)
                            {
                                var productInner = new Product
                                {
                                    EnergyFullAmount = totalEnergy,
                                    FiberFullAmount = totalFiber,
                                    FatFullAmount = totalFat,
                                    CarbohydrateFullAmount = totalCarbohydrate
                                };
                                productExList.Insert(i + 1, new ProductEx(productInner)
                                {
                                    Kind = ProductEx.ItemType.FooterByCategory
                                });
                                count++;
                                i++;
                                totalEnergy = 0;
                                totalFiber = 0;
                                totalFat = 0;
                                totalCarbohydrate = 0;
                            }
                        }
                    }
                }));
            }
            finally
            {
                // HideBusy runs whether the worker completes or throws; the adapter below is bound
                // only after a successful run, back on the UI thread.
                HideBusy();
            }

            SetAdapter();
            btnOrder.SetHidden(true);
            // The filter bar is shown only when the loaded products carry at least one tag.
            FilerLayoutVisible(filterList?.Any() == true);
        }

        /// <summary>
        /// Without a passed result, the stored loyalty result is used. Products are flattened in
        /// program order; codes with no local product are skipped. The program name is set on the
        /// first product found for each program, which is marked IsFirstInGroup, so each program
        /// heads its own section.
        /// </summary>
        private List<ProductEx> GetFreeProductExList(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality)
        {
            var productExList = new List<ProductEx>();
            if (loyality == null) loyality = DatabaseHelper.GetOrderLoyality(true)?.Response;

            if (loyality?.CheckinResult?.LoyaltyResult?.ProgramResults != null)
            {
                foreach (var programResult in loyality.CheckinResult.LoyaltyResult.ProgramResults)
                {
                    if ((programResult.FreeProducts != null) && (programResult.FreeProducts.Count > 0))
                    {
                        string groupName = programResult.Name;
                        foreach (var freeProductGroup in programResult.FreeProducts)
                        {
                            if (freeProductGroup.ProductCodes != null)
                            {
                                foreach (var productCode in freeProductGroup.ProductCodes)
                                {
                                    var productEx = new ProductEx(DatabaseHelper.GetProduct(productCode));
                                    if (productEx?.Product != null)
                                    {
                                        if (UtilShared.IsNotNull(groupName))
                                        {
                                            productEx.Product.ParentGroupName = groupName;
                                            productEx.IsFirstInGroup = true;
                                            groupName = null;
                                        }
                                        productExList.Add(productEx);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return productExList;
        }

        /// <summary>
        /// Products that need modifiers or must open first go to the product page instead. An add
        /// failure shows the inner exception message or a default text and skips the basket-change
        /// event; success raises it and confirms by name.
        /// </summary>
        private async void OnBasketClick(Product product, int position)
        {
            Util.VibrateLight(context);
            if (await IsShowProductForm(product))
            {
                ShowProductForm(product, position);
                return;
            }

            try
            {
                await BasketForm.AddBasketAsync(product);
            }
            catch (Exception ex)
            {
                Util.ToastShow((ex?.InnerException?.Message) ?? "Не удалось добавить товар в корзину", 0, this);
                return;
            }
            Overload.RaiseEventChangeBasket(this, null, false);
            Util.ToastShow(string.Format("{0} добавлен в корзину", product.Name), 0, this);
        }
        /// <summary>
        /// Modifier validation runs only when neither flag already requires the product page;
        /// failed validation also leads to the page.
        /// </summary>
        public static async Task<bool> IsShowProductForm(Product product)
        {
            var isShow = (product.WithModifierSwitcher || product.OpenCardBeforeBasket);
            if (!isShow) isShow = !await ValidateProduct(product);
            return isShow;
        }
        /// <summary>
        /// Loads the product's modifiers and returns the first element of the validation result,
        /// true meaning they are valid.
        /// </summary>
        public static async Task<bool> ValidateProduct(Product product)
        {
            var modifierList = await ProductForm.GetModifierExListAsync(product.Id);
            return ProductForm.ValidateModifiers(modifierList).Item1;
        }
    }
}
