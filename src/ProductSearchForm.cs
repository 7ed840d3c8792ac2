/*
 * Searches the active department's menu by product name and description, and shows the matches in
 * a list whose rows open a product page or add the product to the basket. When the form opens,
 * LoadProductListAsync loads the products from the database and filters them by the active
 * terminals and the stop list. Each text change then rebuilds searchList from that loaded list and
 * gives it a new adapter, and ListAnalise switches between the list and the empty label.
 * Image-download events from AppDelegate.Sender update visible rows at once while the form is
 * visible, and are queued while it is paused. The static self field exposes the live instance
 * until the form closes.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanviZa
{
    [Activity(Label = "Поиск блюд", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProductSearchForm : Activity
    {
        /// <summary>
        /// This is the hosting parent activity when the form runs inside an activity group, and the
        /// form itself otherwise. It is used for intents, animations and hiding the keyboard.
        /// </summary>
        private Android.App.Activity context;
        private List<ProductEx> productExList;
        private List<ProductEx> searchList;

        /// <summary>
        /// Set when a product page is launched and cleared in OnResume, so a double tap cannot open
        /// two pages.
        /// </summary>
        private bool isChildFormVisible = false;

        public static ProductSearchForm self = null;
        private bool isFormVisible = false;
        private List<TabHostForm.UpdateImageProgress> updateImageList = new List<TabHostForm.UpdateImageProgress>();
        private bool isUpdateImage = false;

        private ListView lvProduct;
        private TextView lblEmptyList;
        private EditText eSearch;
        private ImageView pbRefresh;
        private ImageView btnClear;
        private EventHandler btnBack_Click, btnClear_Click;

        private ConfigExternal configExternal;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ProductSearchForm);

            // The light-status-bar flag makes the system draw dark icons, so they stay readable on
            // a light status bar colour.
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                // Обеспечить светлый цвет иконок на верхней панели при светлом фоне
                var uiFlags = (int)Window.DecorView.SystemUiVisibility;
                uiFlags |= (int)SystemUiFlags.LightStatusBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiFlags;
            }

            // The light-navigation-bar flag exists only from API 27, so it is set only on those
            // versions and when the bottom panel colour is light.
            if ((int)Build.VERSION.SdkInt >= 27 && Util.IsLight(AppColor.ListViewBottomPanelBG))
            {
                var uiFlags = (int)Window.DecorView.SystemUiVisibility;
                uiFlags |= (int)SystemUiFlags.LightNavigationBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiFlags;
            }

            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(AppColor.ListViewBottomPanelBG);

            context = this.Parent is null ? this : this.Parent;
            Util.UtilContext = this;
            configExternal = AppConfig.External;

            ImageView btnBack = FindViewById<ImageView>(Resource.Id.btnBack);
            RelativeLayout mainView = FindViewById<RelativeLayout>(Resource.Id.mainView);
            eSearch = FindViewById<EditText>(Resource.Id.eSearch);
            lvProduct = FindViewById<ListView>(Resource.Id.lvProduct);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);
            btnClear = FindViewById<ImageView>(Resource.Id.btnClear);

            Overload.SetColor(pbRefresh, AppColor.FormTextListView);
            Util.SetTextFont(eSearch, lblEmptyList);

            if (AppConfig.CaptionImageBG)
            {
                // Показать декор фона в верхней лавке
                FindViewById<ImageView>(Resource.Id.ivSearchBG).Visibility = ViewStates.Visible;
            }

            mainView.Click -= hideKeyboard;
            mainView.Click += hideKeyboard;

            eSearch.Hint = "Поиск...";
            lblEmptyList.Text = "Список блюд пуст";
            float disc = this.ApplicationContext.Resources.DisplayMetrics.Density;

            LoadProductListAsync();
            // The handler delegates are created once and kept in fields, so the -= that follows
            // removes the same instance that an earlier += added.
            if (btnBack_Click == null)
            {
                btnBack_Click = new EventHandler((sender, e) => { CloseForm(); });
            }
            btnBack.Click -= btnBack_Click;
            btnBack.Click += btnBack_Click;
            eSearch.TextChanged -= eSearch_TextChanged;
            eSearch.TextChanged += eSearch_TextChanged;

            if (this.btnClear_Click == null)
            {
                this.btnClear_Click = new EventHandler((sender, e) => 
                {
                    this.eSearch.Text = String.Empty;
                });
            }
            this.btnClear.Click -= this.btnClear_Click;
            this.btnClear.Click += this.btnClear_Click;

            SubscribeEvent();
            self = this;
        }

        void hideKeyboard(object sender, EventArgs e)
        {
            Util.HideKeyboard(this);
        }

        /// <summary>
        /// Queries shorter than two characters clear the results, so a single letter shows the
        /// prompt instead of a near-complete list. Nothing is searched until LoadProductListAsync
        /// has filled productExList.
        /// </summary>
        private void eSearch_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(eSearch.Text) || eSearch.Text.Length < 2)
            {
                searchList = null;
                ListAnalise();
                return;
            }

            if (productExList == null)
            {
                return;
            }
            
            // Name matches come first and description matches follow. Union drops items already
            // present, so a product matching in both fields appears once, at its name-match
            // position.
            searchList = productExList
                .Where(x => UtilShared.IsNotNull(x.Product.Name) && x.Product.Name.ToLower().Contains(eSearch.Text.ToLower()))
                .Union(productExList.Where(x => UtilShared.IsNotNull(x.Product.Description) && x.Product.Description.ToLower().Contains(eSearch.Text.ToLower())))
                .ToList();

            // Each item is marked first in its group when its parent group name differs from the
            // previous item's, starting from a fixed literal. For example, groups A, A, B give
            // true, false, true.
            string ParentGroupNameOld = "string.Empty";
            foreach (ProductEx productEx in searchList)
            {
                if (productEx.Product.ParentGroupName != ParentGroupNameOld)
                {
                    productEx.IsFirstInGroup = true;
                }
                else
                {
                    productEx.IsFirstInGroup = false;
                }
                ParentGroupNameOld = productEx.Product.ParentGroupName;
            }

            // The basket handler is detached from the old adapter before it is replaced, so the
            // discarded adapter no longer calls back into this form.
            if (lvProduct.Adapter != null)
            {
                ((ProductListAdapter)lvProduct.Adapter).OnBasketClick -= OnBasketClick;

                lvProduct.Adapter = null;
            }

            int ivWidthQuest = -1;
            int ivHeightQuest = -1;

            // Negative sizes are passed to the adapter unless full-width photos are on. In that
            // case, for example, a 1080 px wide screen with 16+16 dp margins at density 3 gives a
            // width of 1080 − 96 = 984 px, and with an aspect of 16/9 a height of 553 px.
            if (AppConfig.ListItemPhotoWidthFullScreen)
            {
                // Во всю ширину экрана с соотношением сторон 16:9
                float dipWidth = this.Resources.DisplayMetrics.Density;
                ivWidthQuest = (int)(this.Resources.DisplayMetrics.WidthPixels - (AppConfig.ListItemMarginLeft + AppConfig.ListItemMarginRight) * dipWidth);
                ivHeightQuest = (int)(ivWidthQuest / AppConfig.ListItemPhotoAspect);
            }

            lvProduct.Adapter = new ProductListAdapter(this, searchList, false, false, ivWidthQuest, ivHeightQuest);

            ((ProductListAdapter)lvProduct.Adapter).OnBasketClick += OnBasketClick;

            ListAnalise();

            // Focus is taken back because rebuilding the adapter can move it away from the search
            // field.
            eSearch.RequestFocus();
        }

        /// <summary>
        /// Runs once from OnCreate and hides the list, the empty label and the clear button while
        /// the products load. Clearing eSearch here fires eSearch_TextChanged, which returns early
        /// or clears the results.
        /// </summary>
        private async void LoadProductListAsync()
        {
            Overload.StartProgressBar(pbRefresh);
            lblEmptyList.Visibility = ViewStates.Gone;
            lvProduct.Visibility = ViewStates.Gone;
            eSearch.Text = string.Empty;
            btnClear.Visibility = ViewStates.Gone;

            productExList = await DatabaseHelper.GetProductExListByDepatmentAsync(AppSettings.Region, AppSettings.DepartmentIdActive, AppSettings.OrderTypeActive, false);

            var terminalIdList = AppSettings.TerminalIdActiveList;
            // Collects the product ids whose balance is zero or below at the active terminals. An
            // id appears once per stock record, so a product stopped at two terminals can appear
            // twice.
            var stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();
            // A product is kept only if it is on the menu and at least one active terminal is
            // missing from its prohibited list. For example, with active terminals T1 and T2 and a
            // prohibition on T1 only, the product stays.
            productExList = productExList?.Where(p => p.Product.IsIncludedInMenu && (terminalIdList == null || p.Product.ProhibitedToSaleOn == null || terminalIdList.Except(p.Product.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any())).ToList();

            // A product counts as out of stock when its stop entries number at least the active
            // terminals. With two terminals it must be stopped at both: it is then marked
            // unavailable if the config shows such products, and removed otherwise.
            if (stopList != null && stopList.Any() && terminalIdList != null && terminalIdList.Any())
            {
                //стоп-лист не равняется количеству выбранных терминалов
                if (AppConfig.External.ProductInStopListVisible)
                {
                    productExList.ForEach(productEx =>
                    {
                        if (productEx?.Product != null && stopList.Count(s => s == productEx.Product.Id) >= terminalIdList.Count())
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
            
            // Prices and default modifier sums are refreshed for the active terminals before any
            // search result can show them.
            productExList.ForEach(productEx =>
            {
                if (productEx?.Product != null)
                {
                    productEx.Product.PriceByTerminalUpdate();
                    productEx.Product.ModifierDefaultSumByTerminalUpdate();
                }
            });
            
            // Removing the item-click handler first keeps a single subscription.
            lvProduct.ItemClick -= listView_ItemClick;
            lvProduct.ItemClick += listView_ItemClick;

            Overload.StopProgressBar(pbRefresh);
            eSearch.RequestFocus();

            Util.ShowKeyboard(this);
            ListAnalise();
        }

        /// <summary>
        /// Shows the list only when the query has at least two characters and there are results.
        /// The clear button follows the same two-character rule, and the empty label shows a prompt
        /// when the button is hidden and the empty-list text otherwise.
        /// </summary>
        private void ListAnalise()
        {
            if (searchList == null || searchList.Count == 0 || UtilShared.IsNull(eSearch.Text) || eSearch.Text.Length < 2)
            {
                lblEmptyList.Visibility = ViewStates.Visible;
                lvProduct.Visibility = ViewStates.Gone;
            }
            else
            {
                lblEmptyList.Visibility = ViewStates.Gone;
                lvProduct.Visibility = ViewStates.Visible;
            }

            this.btnClear.Visibility = String.IsNullOrEmpty(this.eSearch.Text) || this.eSearch.Text.Length < 2
                ? ViewStates.Gone
                : ViewStates.Visible;

            this.lblEmptyList.Text = this.btnClear.Visibility == ViewStates.Gone
                ? "Определите условия поиска"
                : "Список блюд пуст";
        }

        protected void listView_ItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            if (((ProductListAdapter)lvProduct.Adapter) is null || ((ProductListAdapter)lvProduct.Adapter).Count == 0)
            {
                return;
            }

            ShowProductForm(e.Position);
        }

        /// <summary>
        /// Passes the whole result list through a shared value and sends the tapped position and
        /// product id with the intent. Request code 1 ties the page's reply to OnActivityResult.
        /// </summary>
        private void ShowProductForm(int position)
        {
            Util.HideKeyboard(this);

            if (this.isChildFormVisible || searchList == null || searchList.Count == 0 || position >= searchList.Count)
            {
                return;
            }

            this.isChildFormVisible = true;

            var intent = new Intent(this.context, typeof(ProductPageForm));
            Util.SetSharedValue("paramProductList", UtilShared.Serialized(searchList.Select(x => x.Product)));
            intent.PutExtra("paramPosition", position);
            intent.PutExtra("paramProductId", searchList[position].Product.Id.ToString());
            intent.PutExtra("paramIsFromBasket", false);
            intent.PutExtra("paramCount", 1);

            this.StartActivityForResult(intent, 1, Android.App.ActivityOptions.MakeCustomAnimation(this.context, Resource.Animation.mod_in_up, Resource.Animation.mod_out_up).ToBundle());
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // When the product page returns a position, the list scrolls to it. If the target is
            // more than ten rows from the first visible row, SetSelection first jumps to within
            // ten rows, and DeterminedScrollTo finishes the move. For example, first visible 3 and
            // target 40 gives a jump to 30.
            if (requestCode == 1)
            {
                if (data == null)
                {
                    return;
                }

                var position = data.GetIntExtra("paramPosition", -1);

                if (position < 0)
                {
                    return;
                }
                if (lvProduct == null || lvProduct.Adapter == null || searchList == null || position < 0 || searchList.Count < position)
                {
                    return;
                }

                int positionToScroll = position;

                int goToPosition = -1;
                if (positionToScroll - lvProduct.FirstVisiblePosition > 10)
                {
                    goToPosition = positionToScroll - 10;
                }
                else if ((lvProduct.FirstVisiblePosition - positionToScroll) > 10)
                {
                    goToPosition = positionToScroll + 10;
                }
                if (goToPosition >= 0)
                {
                    lvProduct.SetSelection(goToPosition);
                }
                var density = this.ApplicationContext.Resources.DisplayMetrics.Density;
                // The offset is the top margin in pixels, truncated, minus one. For example, a
                // margin of 8 at density 2.5 gives 20 − 1 = 19.
                int top = Convert.ToInt16(Math.Truncate(AppConfig.ListItemMarginTop * density)) - 1;
                ProductListForm.DeterminedScrollTo(lvProduct, positionToScroll, top);
            }
        }

        /// <summary>
        /// Used from the basket button. Unlike the position-based overload, it has no double-open
        /// guard and starts the page through context, which is the parent when the form is hosted.
        /// </summary>
        private void ShowProductForm(Product product, int position)
        {
            Intent intent;

            if (product != null)
            {
                intent = new Intent(this.context, typeof(ProductPageForm));

                Util.SetSharedValue("paramProductList", UtilShared.Serialized(searchList.Select(x => x.Product)));
                intent.PutExtra("paramPosition", position);
                intent.PutExtra("paramProductId", product.Id.ToString());
                intent.PutExtra("paramIsFromBasket", false);
                intent.PutExtra("paramCount", 1);
            }
            else
            {
                return;
            }

            this.context.StartActivityForResult(intent, 1, Android.App.ActivityOptions.MakeCustomAnimation(this.context, Resource.Animation.mod_in_up, Resource.Animation.mod_out_up).ToBundle());
        }

        public void UpdateImage(Guid productId, string fileName, TabHostForm.UpdateImageProgress.KindImage kind)
        {
            if (searchList != null && searchList.Count > 0)
            {
                int indexId = searchList.FindIndex(x => x.Product != null && x.Product.Id == productId);
                if (indexId >= 0)
                {
                    // A ListView keeps child views only for visible rows, so the adapter index is
                    // shifted by the first visible position. For example, index 7 with first
                    // visible 5 is child 2, and rows outside the visible range give null and are
                    // skipped.
                    View v = lvProduct.GetChildAt(indexId - lvProduct.FirstVisiblePosition);
                    if (v == null)
                    {
                        return;
                    }

                    if (kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
                    {
                        ImageView iv = v.FindViewById<ImageView>(Resource.Id.imgSticker);
                        ProductListAdapter.LoadSticker(iv, DatabaseHelper.GetPhotoFileName("stickerList", searchList[indexId].Product.StickerImageId, 0));
                    }
                    else
                    {
                        ImageView iv = v.FindViewById<ImageView>(Resource.Id.imgPhoto);
                        ProductListAdapter.LoadImage(iv, fileName);

                        // After a new product photo is loaded, the sticker is loaded again when
                        // the product has one.
                        if (searchList[indexId].Product.IsStickerImageExist)
                        {
                            ImageView ivSticker = v.FindViewById<ImageView>(Resource.Id.imgSticker);
                            ProductListAdapter.LoadSticker(ivSticker, DatabaseHelper.GetPhotoFileName("stickerList", searchList[indexId].Product.StickerImageId, 0));
                        }
                    }
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            isChildFormVisible = false;
            OnResumeForm();
        }

        void ShowGroupListForm()
        {
            Intent intent = new Intent(this, typeof(TabHostForm));
            intent.PutExtra("paramShowActivity", typeof(GroupListActivityGroup).Name);
            // ClearTop closes every activity above an existing TabHostForm in the task instead of
            // stacking a new copy on top.
            intent.AddFlags(ActivityFlags.ClearTop);

            this.StartActivity(intent);
        }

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

        // При нажатии клавиши Back
        public override void OnBackPressed()
        {
            CloseForm();
        }

        /// <summary>
        /// Clears the static instance and forwards Back to the hosting activity group if there is
        /// one. The finish animation is set here for the closing transition.
        /// </summary>
        void CloseForm()
        {
            Util.HideKeyboard(context);
            eSearch.ClearFocus();
            self = null;
            (Parent as GroupListActivityGroup)?.OnBackPressed();
            OverridePendingTransition(0, Resource.Animation.mod_group_out);
        }



        /// <summary>
        /// Unsubscribes first, so the image handler is never attached twice. Marking the form
        /// visible here makes the first OnResume return early in OnResumeForm.
        /// </summary>
        private void SubscribeEvent()
        {
            UnSubscribeEvent();
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
        }

        /// <summary>
        /// Only product-photo events are handled. While the form is paused they are queued and
        /// isUpdateImage is set, and while it is visible they are applied on the UI thread, because
        /// the event may arrive on another thread.
        /// </summary>
        void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            if (kind == TabHostForm.UpdateImageProgress.KindImage.Product)
            {
                if (isFormVisible)
                {
                    RunOnUiThread(() => UpdateImage(id, fileName, kind));
                }
                else
                {
                    updateImageList.Add(new TabHostForm.UpdateImageProgress(kind, id, fileName));
                }

                isUpdateImage = !isFormVisible;
            }
        }

        /// <summary>
        /// Replays queued images only after a pause, when isFormVisible was cleared. Back-to-back
        /// resumes do nothing.
        /// </summary>
        void OnResumeForm()
        {
            //запустить прерваные загрузки при необходимости
            if (isFormVisible)
            {
                return;
            }

            isFormVisible = true;
            if (isUpdateImage)
            {
                UpdateResumeImageList();
            }
        }

        /// <summary>
        /// Queued images are dropped at each pause, so only downloads that finish during this pause
        /// are replayed on resume.
        /// </summary>
        void OnStopForm()
        {
            isFormVisible = false;
            //очистить список незагруженных интерфейсов
            updateImageList.Clear();
        }

        /// <summary>
        /// Applies the queued images from newest to oldest and removes each one after applying it,
        /// until the queue is empty.
        /// </summary>
        void UpdateResumeImageList()
        {
            if (updateImageList == null)
            {
                return;
            }

            int i = updateImageList.Count - 1;
            while (updateImageList.Count > 0)
            {
                UpdateImage(updateImageList[i].ItemId, updateImageList[i].FileName, updateImageList[i].Kind);

                updateImageList.RemoveAt(i);
                i--;
            }
        }

        /// <summary>
        /// Opens the product page when the product has a modifier switcher, must open its card
        /// before going into the basket, or fails modifier validation. Otherwise one unit is added
        /// straight to the basket.
        /// </summary>
        private async void OnBasketClick(Product product, int position)
        {
            Util.VibrateLight(this);

            bool VisibleProductPage = product.WithModifierSwitcher || product.OpenCardBeforeBasket;

            if (!VisibleProductPage)
            {
                //ищем модификаторы а не товары, проверяем есть ли валидные модификаторы или нет, если есть,переходим на товар
                VisibleProductPage = !await ValidateProduct(product);
            }

            if (VisibleProductPage)
            {
                ShowProductForm(product, position);
            }
            else//прям в корзину добавляем
            {
                try
                {
                    await BasketForm.AddBasketAsync(product, 1);
                }
                catch (Exception er)
                {
                    // On failure, it shows the inner exception message or a default text and
                    // returns, so the basket-change event and the success toast are skipped.
                    Util.ToastShow(er.InnerException?.Message ?? "Не удалось добавить товар в корзину", ToastLength.Short, this);
                    return;
                }

                Overload.RaiseEventChangeBasket(this, null);
                Util.ToastShow($"{product.Name} добавлен в корзину", ToastLength.Short, this);
            }
        }

        /// <summary>
        /// Makes the same page-or-basket decision as OnBasketClick, for callers outside this form.
        /// </summary>
        public static async Task<bool> IsShowProductForm(Product product)
        {
            bool VisibleProductPage = product.WithModifierSwitcher || product.OpenCardBeforeBasket;
            if (!VisibleProductPage)
            {
                //ищем модификаторы а не товары, проверяем есть ли валидные модификаторы или нет, если есть,переходим на товар
                VisibleProductPage = !await ValidateProduct(product);
            }

            return VisibleProductPage;
        }

        /// <summary>
        /// Loads the product's modifier list and returns the validity that ValidateModifiers
        /// reports for it.
        /// </summary>
        public async static Task<bool> ValidateProduct(Product product)
        {
            var list = await ProductForm.GetModifierExListAsync(product.Id);
            return ProductForm.ValidateModifiers(list).isValid;
        }
    }
}
