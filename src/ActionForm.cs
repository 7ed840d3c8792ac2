/*
 * A ViewPager adapter that shows one page per marketing action, read from the launching intent as
 * a JSON list. InstantiateItem builds each page and stores its views in a ViewHolder. UpdateHolder
 * copies that holder into the adapter's shared fields, and OnCreateView then fills the header card
 * from those fields and starts loading the action's products into the page's list. SetPrimaryItem
 * points the shared fields at the page that becomes current, so handlers that read the fields act
 * on the visible action. Tapping a product opens ProductPageForm. The basket button either opens
 * the product card or adds the product to the basket directly.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Android.Views.ViewGroup;
using Uri = Android.Net.Uri;

namespace LanviZa
{
    /// <summary>
    /// The adapter keeps one set of view fields for the whole pager, so at any moment they belong
    /// to a single page: the last one built, or the one chosen by SetPrimaryItem.
    /// </summary>
    public class ActionForm : PagerAdapter
    {
        /// <summary>
        /// Set in OnCreateView, so it refers to the adapter that most recently built a page.
        /// </summary>
        public static ActionForm self;

        /// <summary>
        /// Stored as the page view's Tag, so SetPrimaryItem and UpdateImage can find a page's
        /// action and views by scanning the container's children. It derives from Java.Lang.Object
        /// because View.Tag takes a Java object.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            /// <summary>
            /// Equals the pager index passed to InstantiateItem; SetPrimaryItem matches pages by
            /// this value.
            /// </summary>
            public int Position; // Позиция фрагмента в слайдере

            public ListView listView;
            public MarketingAction action;
            public TextView lblName;
            public TextView lblDescription;
            public TextView lblDate;
            public TextView lblPrice;
            public LinearLayout vPrice;
            public LinearLayout vLink;
            public ImageView imgPhoto;
        }

        /// <summary>
        /// This field and the view fields below are overwritten by UpdateHolder and describe only
        /// the current page.
        /// </summary>
        private MarketingAction action;

        /// <summary>
        /// Cache shared by all pages. It is loaded on the first GetProductListAsync call and stays
        /// null if that load returns null, so the next call tries again.
        /// </summary>
        private List<Product> productAllList;

        /// <summary>
        /// Starts at -1 so that the first SetPrimaryItem call, for index 0, is not skipped as
        /// already selected.
        /// </summary>
        private int position = -1;

        private readonly Activity context;
        /// <summary>
        /// Null when deserialization threw; Count then reports zero pages.
        /// </summary>
        private readonly List<MarketingAction> actionList;

        private TextView lblName;
        private TextView lblDescription;
        private TextView lblDate;
        private TextView lblPrice;
        private LinearLayout vPrice;
        private LinearLayout vLink;
        private ImageView imgPhoto;
        private ListView listView;

        /// <summary>
        /// Признак нажатия на позицию
        /// </summary>
        private bool clickItem;

        #region Methods

        /// <summary>
        /// A missing "paramActionList" extra is passed to the deserializer as an empty string. Any
        /// exception during deserialization closes the hosting form.
        /// </summary>
        public ActionForm(Activity context, Intent intent)
        {
            this.context = context;

            try
            {
                actionList = JsonConvert.DeserializeObject<List<MarketingAction>>(intent.GetStringExtra("paramActionList") ?? string.Empty);
            }
            catch
            {
                // CloseForm casts the context to ActionPageForm, so this path needs the adapter to
                // be hosted by that activity.
                CloseForm();
            }
        }

        public override int Count
        {
            // A null list gives zero pages instead of throwing.
            get { return actionList?.Count ?? 0; }
        }

        // Обязательный метод для PagerAdapter
        // Создает страницу для заданной позиции
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            ViewHolder holder = new ViewHolder();
            // Stored so that SetPrimaryItem can match this page to the index it is given.
            holder.Position = position;

            // Inflate the layout
            View view = LayoutInflater.From(context).Inflate(Resource.Layout.fragmentaction, container, false);

            holder.listView = view.FindViewById<ListView>(Resource.Id.listView);
            ImageButton btnBack = view.FindViewById<ImageButton>(Resource.Id.btnBack);
            // The card is inflated with the list as its parent for layout parameters but is not
            // attached (false); it is attached as a header at the next step.
            ViewGroup headerView = (ViewGroup)LayoutInflater.From(context).Inflate(Resource.Layout.fragmentactioncard, holder.listView, false);
            View vCard = headerView.FindViewById<LinearLayout>(Resource.Id.vCard);

            // The width and height are replaced after inflation, so the card fills the list width
            // and grows with its content. These WindowManager constants have the same values as
            // the ViewGroup match_parent and wrap_content constants.
            var lParam = vCard.LayoutParameters;
            lParam.Width = WindowManagerLayoutParams.MatchParent;
            lParam.Height = WindowManagerLayoutParams.WrapContent;
            vCard.RequestLayout();

            // With a header present, ListView wraps its adapter in a HeaderViewListAdapter. That
            // is why every later cast goes through WrappedAdapter, and why row positions are
            // shifted by one.
            holder.listView.AddHeaderView(headerView);

            holder.imgPhoto = headerView.FindViewById<ImageView>(Resource.Id.imgPhoto);
            holder.lblName = headerView.FindViewById<TextView>(Resource.Id.lblName);
            holder.vPrice = headerView.FindViewById<LinearLayout>(Resource.Id.vPrice);
            holder.lblPrice = headerView.FindViewById<TextView>(Resource.Id.lblPrice);
            holder.lblDate = headerView.FindViewById<TextView>(Resource.Id.lblDate);
            holder.lblDescription = headerView.FindViewById<TextView>(Resource.Id.lblDescription);
            holder.vLink = headerView.FindViewById<LinearLayout>(Resource.Id.vLink);

            // UpdateHolder must run before OnCreateView, because OnCreateView reads the shared
            // fields, not this holder.
            holder.action = actionList[position];
            UpdateHolder(holder);

            // The background image is hidden in the layout and only shown when the config flag is
            // set.
            if (AppConfig.CaptionImageBG)
                view.FindViewById<ImageView>(Resource.Id.imgBG).Visibility = ViewStates.Visible;

            // Removing the handler before adding it keeps a single subscription if this button is
            // ever wired twice.
            btnBack.Click -= btnBack_Click;
            btnBack.Click += btnBack_Click;

            // A transparent configured colour means "keep the layout's tint", so no colour is
            // applied.
            if (!Util.IsTransparent(AppColor.BackButtonProductText))
                btnBack.SetColor(AppColor.BackButtonProductText);

            // The adapter starts with an empty list. LoadProductList later fills that same source
            // list in place and notifies the adapter.
            holder.listView.Adapter = new ProductListAdapter(context, new List<ProductEx>(), false, false, -1, -1);

            // Добавление в корзину
            ((ProductListAdapter)(holder.listView?.Adapter as HeaderViewListAdapter).WrappedAdapter).OnBasketClick += OnBasketClick;
            // Detach-then-attach keeps one ItemClick subscription per list.
            holder.listView.ItemClick -= listView_ItemClick;
            holder.listView.ItemClick += listView_ItemClick;

            // Fills the header of this page and, if the action has product ids, starts the
            // asynchronous product load for this page's list.
            OnCreateView();

            // Each page's image gets a single click subscription.
            holder.imgPhoto.Click -= imgPhoto_Click;
            holder.imgPhoto.Click += imgPhoto_Click;

            // Заполнить изображениями
            // Большое
            string photoFileName = DatabaseHelper.GetPhotoFileName(holder.action.Id, holder.action.ImageId, AppSettings.ImageSizeFull);
            // The file name is stored on the view; imgPhoto_Click reads it back with GetIdentity.
            holder.imgPhoto.SetIdentity(photoFileName);
            LoadImage(holder.imgPhoto, photoFileName);

            // Запомнить в теге информацию о фрагменте (обязательно)
            view.Tag = holder;

            // Обязательно вызвать либо этот метод, либо container.AddView(view)
            (container.JavaCast<ViewPager>()).AddView(view);

            // The page view itself is the key object returned to the pager; IsViewFromObject
            // compares by identity.
            return view;
        }

        /// <summary>
        /// Only the view is removed. The shared fields may still reference this page's views until
        /// SetPrimaryItem switches them.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            (container.JavaCast<ViewPager>()).RemoveView(@object as View);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            // Valid because InstantiateItem returns the page view itself as its key.
            return view == @object;
        }

        /// <summary>
        /// Показать форму карточки после нажатия на элемент
        /// </summary>
        protected async void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Drops taps that arrive while an earlier tap is still being handled or within its
            // cooldown.
            if (clickItem) // Признак, что нажатие на элемент уже обрабатывается
                return;

            clickItem = true;

            try
            {
                // Index 0 of the list is the header card, so row e.Position 1 maps to product 0.
                // Tapping the header gives -1, which ShowProductForm rejects.
                int position = e.Position - 1;

                // Адаптер может меняться динамически
                List<ProductEx> list = ((ProductListAdapter)((sender as ListView)?.Adapter as HeaderViewListAdapter)?.WrappedAdapter)?.GetSource();

                // Returns when position is past the end, for example position 3 with 3 products.
                if (list == null || list.Count - 1 < position)
                    return;

                // Показ карточки товара
                ShowProductForm(list.Select(p => p.Product).ToList(), position);
            }
            finally
            {
                // The delay sits in finally, so even early returns keep the guard set for 1.5
                // seconds, which blocks double taps that would open the card twice.
                await Task.Delay(1500);
                clickItem = false;
            }
        }

        /// <summary>
        /// Показать карточку товара
        /// </summary>
        private void ShowProductForm(List<Product> productList, int position)
        {
            // The keyboard is hidden before the checks, so it is hidden even when nothing opens.
            Util.HideKeyboard(context);

            // Rejects -1 from header taps and any index outside the list.
            if (productList == null || position < 0 || productList.Count - 1 < position)
                return;

            var intent = new Android.Content.Intent(context, typeof(ProductPageForm));
            // The whole list goes through a shared value rather than an intent extra; only small
            // values are sent as extras.
            Util.SetSharedValue("paramProductList", productList.Serialized());
            intent.PutExtra("paramPosition", position);
            intent.PutExtra("paramProductId", productList[position].ToString());
            intent.PutExtra("paramIsFromBasket", false);
            intent.PutExtra("paramCount", 1);
            // Request code 1, with slide-up and slide-down animations.
            context.StartActivityForResult(intent, 1, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.slideup, Resource.Animation.slidedown).ToBundle());
        }

        /// <summary>
        /// Загрузить в список товаров
        /// </summary>
        private async void LoadProductList(ListView listView, List<Guid> productIdList)
        {
            // Actions without product ids leave the list empty.
            if (listView == null || productIdList == null || !productIdList.Any())
                return;

            // Создание списка товаров
            List<Product> productList = await GetProductListAsync(productIdList);

            // Возникла ошибка при загрузке списка
            if (productList == null)
                return;

            // The adapter's own source list is changed in place: it is cleared first, so a reload
            // replaces the rows instead of adding to them.
            List<ProductEx> list = ((ProductListAdapter)((HeaderViewListAdapter)listView.Adapter)?.WrappedAdapter)?.GetSource();
            list.Clear();

            // в Dictionary нельзя добавлять null - проверка
            if (productList != null && productList.Any())
                list.AddRange(productList.Select(p => new ProductEx(p, null)));

            // Сообщить об изменении списка
            ((ProductListAdapter)((HeaderViewListAdapter)listView.Adapter)?.WrappedAdapter)?.NotifyDataSetChanged();
        }

        /// <summary>
        /// Возвращает список карточек товаров в указанной категории с учетом ограничения стоп-листа
        /// </summary>
        private async Task<List<Product>> GetProductListAsync(List<Guid> productIdList)
        {
            // Loads the department's full product list once, using the active region, department
            // and order type.
            if (productAllList == null)
                productAllList = await DatabaseHelper.GetProductListByDepartmentAsync(AppSettings.Region, AppSettings.DepartmentIdActive, AppSettings.OrderTypeActive, false);

            if (productAllList == null)
                return null;

            // The result keeps the order of productIdList. Ids with no matching product are
            // skipped, and a repeated id adds the same product twice.
            List<Product> list = new List<Product>();

            foreach (Guid id in productIdList)
            {
                var product = productAllList.Find(p => p.Id == id);

                if (product != null)
                    list.Add(product);
            }

            // The stop list has one entry per terminal record whose balance is zero or below, so a
            // product can appear once for each active terminal.
            var terminalIdList = AppSettings.TerminalIdActiveList;
            var stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();
            // A product is kept if at least one active terminal is not in its prohibited list, and
            // if its count of zero-balance entries is below the number of active terminals. For
            // example, with 2 terminals and the product out on one of them, the count is 1 < 2 and
            // it is kept; if it is out on both, 2 < 2 fails and it is removed. A null terminal
            // list or an empty stop list skips these checks.
            list = list.Where(p => (terminalIdList == null // Проверка, что товар открыт на продажу на выбранной кассе
                                || p.ProhibitedToSaleOn == null
                                || terminalIdList.Except(p.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any())
                                // Проверка наличия товара в стоп-листе
                                && (terminalIdList == null
                                || stopList == null
                                || stopList.Count == 0
                                || stopList.Count(s => s == p.Id) < terminalIdList.Count)).ToList();

            // Вычисление цены и суммы модификаторов по умолчанию
            list.ForEach(product => { product.PriceByTerminalUpdate(); product.ModifierDefaultSumByTerminalUpdate(); });

            // The prices and default modifier sums have already been recalculated on each kept
            // product.
            return list;
        }

        /// <summary>
        /// Событие для кнопки добавления в корзину
        /// </summary>
        private async void OnBasketClick(Product product, int position)
        {
            // Feedback is given before the slower checks start.
            Util.VibrateLight(context); // Вибрация отклика

            // Показ формы с карточкой товара
            if (await IsShowProductForm(product))
                ShowProductForm(new List<Product>() { product }, 0);
            else
            {
                // Reached only when the product has no modifier switcher, no open-card flag, and
                // valid default modifiers.
                try
                {
                    // Добавление товара в корзину
                    await BasketForm.AddBasketAsync(product, 1);
                }
                catch (System.Exception ex)
                {
                    // Shows the inner exception's message or the fallback text. The return skips
                    // the basket-changed event and the success toast.
                    Util.ToastShow(ex.InnerException?.Message ?? "Не удалось добавить товар в корзину", Util.ToastLength.Short, context);
                    return;
                }

                // Raised only after a successful add, so listeners see the new basket contents.
                Overload.RaiseEventChangeBasket(context);

                Util.ToastShow($"{product.Name} добавлен в корзину", Util.ToastLength.Short, context);
            }
        }

        /// <summary>
        /// Запрос о необходимости показа формы с карточкой товара
        /// </summary>
        public static async Task<bool> IsShowProductForm(Product product)
        {
            // Short-circuits: the asynchronous modifier check only runs when neither flag is set.
            // Invalid default modifiers send the user to the card to choose them.
            return product.WithModifierSwitcher || product.OpenCardBeforeBasket || !await ValidateProduct(product);
        }

        /// <summary>
        /// Проверка на валидность товара
        /// </summary>
        public static async Task<bool> ValidateProduct(Product product)
        {
            // Loads the product's modifiers so their default selection can be checked.
            List<ModifierEx> modifierListEx = await ProductForm.GetModifierExListAsync(product.Id);

            // Only the first element of the validation tuple, the pass or fail result, is used.
            return ProductForm.ValidateModifiers(modifierListEx).Item1;
        }

        /// <summary>
        /// Добавить товар в корзину
        /// </summary>
        private async void AddBasket(Product product, int position)
        {
            // Показ формы с карточкой товара
            if (product.WithModifierSwitcher || product.OpenCardBeforeBasket)
                ShowProductForm(new List<Product>() { product }, position);
            else
                await AddBasketAsync(product); // Добавление товара в корзину
        }

        /// <summary>
        /// Добавление товара в корзину со всеми модификаторами по умолчанию
        /// </summary>
        private async Task AddBasketAsync(Product product)
        {
            // Unlike OnBasketClick, this path does not check the modifiers before adding.
            try
            {
                // Добавление товара в корзину
                await BasketForm.AddBasketAsync(product, 1);
            }
            catch (System.Exception ex)
            {
                // Same failure handling as OnBasketClick: show a message and do not raise the
                // basket event.
                Util.ToastShow(ex.InnerException?.Message ?? "Не удалось добавить товар в корзину", Util.ToastLength.Short, context);
                return;
            }

            Overload.RaiseEventChangeBasket(context);

            // The success toast is suppressed when AppType equals the compared value.
            if (AppConfig.AppType != "befit")
                Util.ToastShow($"{product.Name} добавлен в корзину", Util.ToastLength.Short, context);
        }

        /// <summary>
        /// Works only on the shared fields, so it fills whichever page UpdateHolder selected last;
        /// InstantiateItem relies on calling UpdateHolder first.
        /// </summary>
        private void OnCreateView()
        {
            // Название
            Util.SetTextFont(AppConfig.ProductTextFont, AppConfig.ProductOnCardTextSize, AppConfig.ProductOnCardTextBold, lblName);
            lblName.SetTextColor(AppColor.ProductText);
            // A null name becomes empty; it is trimmed and upper-cased according to the config
            // flag.
            lblName.SetText((action.Name ?? string.Empty).Trim().ToUpper(AppConfig.ProductTextUpper));

            // Цена
            vPrice.SetVisible(action.Price > 0);
            // Visibility is set from Price > 0 just above, so styling runs only for actions with a
            // price.
            if (vPrice.IsVisible())
            {
                Util.SetTextFont(AppConfig.PriceTextBold, lblPrice);
                lblPrice.SetTextColor(AppColor.Price);
                lblPrice.SetText(action.Price.ToCurrencyStr(true));
            }

            // Срок дейстия
            lblDate.SetVisible(action.PeriodFrom.HasValue || action.PeriodTo.HasValue);

            // The date line is shown when at least one end of the period is set.
            if (lblDate.IsVisible())
            {
                Util.SetTextFont(AppConfig.FontSizeSmall, lblDate);
                lblDate.SetTextColor(AppColor.DescriptionOnCardText);

                // Each present end adds its word and a dd.MM.yyyy date. With only PeriodFrom set,
                // the text ends with a trailing space.
                string s = string.Empty;
                if (action.PeriodFrom.HasValue)
                    s += $"{"с"} {action.PeriodFrom.Value.ToString("dd.MM.yyyy")} ";
                if (action.PeriodTo.HasValue)
                    s += $"{"по"} {action.PeriodTo.Value.ToString("dd.MM.yyyy")}";

                // The built period text fills the caption's placeholder.
                lblDate.SetText("Период действия {0}".ToFormat(s));
            }
            else
                lblDate.SetText(string.Empty);

            // Описание
            lblDescription.SetVisible(action.Description.IsNotNull());
            // Text styling is applied only when a description is present; otherwise the label is
            // cleared.
            if (lblDescription.IsVisible())
            {
                Util.SetTextFont(AppConfig.FontSizeSmall, lblDescription);
                lblDescription.SetTextColor(AppColor.DescriptionText);
                lblDescription.SetText(action.Description);
            }
            else
                lblDescription.SetText(string.Empty);

            // Список ссылок
            vLink.SetVisible(action?.LinkList?.Any() == true);
            // The link rows are built only when the action has at least one link.
            if (vLink.IsVisible())
            {
                InitLinkList();
            }

            // The analytics event is sent only when the bonus system is active and the config
            // enables this event.
            if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListActionSelect)
                Metrica.EventActionSelect(AppSettings.OwnerPhone, action.Name);

            // Updated each time a page is built.
            self = this;

            // Маркетинговые действия по акции
            if (action.ProductIdList?.Any() == true)
                LoadProductList(listView, action.ProductIdList);
        }

        /// <summary>
        /// Заполнение списка ссылок
        /// </summary>
        private void InitLinkList()
        {
            // Guard for an action without links.
            if (action?.LinkList == null)
                return;

            // Clearing first keeps repeated calls from stacking duplicate rows.
            vLink.RemoveAllViews();

            // Sizes are in density-independent units converted to pixels. At density 2.0 the icon
            // is 56×56 px, the vertical margins are 6 px, and the padding is 10 px.
            var density = context.Resources.DisplayMetrics.Density;
            var param = new LinearLayout.LayoutParams((int)(28 * density), (int)(28 * density));
            int offsetTop = (int)(3 * density);
            int itemPadding = (int)(5 * density);
            param.SetMargins(0, offsetTop, 0, offsetTop);
            param.Gravity = GravityFlags.Top;

            // One layout parameter object is shared by every label, and another by every icon.
            var paramLink = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            paramLink.SetMargins(itemPadding, 0, 0, 0);
            paramLink.Gravity = GravityFlags.CenterVertical;

            // Each link string gives one row: an icon, then a label that shows the text and also
            // stores it as the address opened on click.
            foreach (string itemText in action.LinkList)
            {
                // Добавление 
                LinearLayout layoutItem = new LinearLayout(context) { Orientation = Orientation.Horizontal };
                layoutItem.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                // The row is attached to vLink before its children are added.
                vLink.AddView(layoutItem);

                // Картинка пятиугольник
                var img = new ImageView(context);
                // The icon is a fixed drawable, the same for every row.
                img.SetImage(Resource.Drawable.penta);
                img.LayoutParameters = param;
                img.RequestLayout();
                layoutItem.AddView(img);

                // Метка
                TextView lblLink = new TextView(context);
                // The shared parameters give the label the full width, a left margin and vertical
                // centring.
                lblLink.LayoutParameters = paramLink;
                lblLink.RequestLayout();
                lblLink.SetPadding(itemPadding, itemPadding, itemPadding, itemPadding);
                Util.SetTextFont(AppConfig.FontSizeMedium, lblLink);
                lblLink.SetTextColor(AppColor.Link);
                lblLink.SetText(itemText);
                lblLink.SetBackgroundResource(Resource.Drawable.backhints);
                lblLink.Gravity = GravityFlags.CenterVertical;
                // Each label has one click subscription.
                lblLink.Click -= btnLink_Click;
                lblLink.Click += btnLink_Click;
                // btnLink_Click reads this identity and passes it to CallUrl.
                lblLink.SetIdentity(itemText);
                layoutItem.AddView(lblLink);
            }
        }

        /// <summary>
        /// Открытие ссылки
        /// </summary>
        private void CallUrl(string url)
        {
            // Returns without starting anything when url.IsNull() holds.
            if (url.IsNull())
                return;

            try
            {
                // An ACTION_VIEW intent for the parsed URI. If no app can handle it, StartActivity
                // throws, and the catch shows a toast instead of crashing.
                context.StartActivity(new Intent(Intent.ActionView, Uri.Parse(url)));
            }
            catch
            { 
                Util.ToastShow("Не удается открыть ссылку", Util.ToastLength.Short, context);
            }
        }
        /// <summary>
        /// Загрузка изображения 
        /// </summary>
        private static void LoadImage(ImageView imageView, string fileName)
        {
            // Image loading is delegated to ProductForm, the same loader used by product cards.
            ProductForm.LoadImage(imageView, fileName);
        }
        /// <summary>
        /// Обновить изображение
        /// </summary>
        public static void UpdateImage(ViewGroup vPager, Guid actionId, string fileName)
        {
            // Finds the first page whose holder's action has the given id and loads the file into
            // its photo. Pages that have not been built are left alone.
            for (int i = 0; i < vPager.ChildCount; i++)
            {
                if (vPager.GetChildAt(i).Tag != null &&
                    vPager.GetChildAt(i).Tag is ViewHolder &&
                    (((ViewHolder)vPager.GetChildAt(i).Tag)).action.Id == actionId)
                {
                    LoadImage(vPager.GetChildAt(i).FindViewById<ImageView>(Resource.Id.imgPhoto), fileName);
                    break;
                }
            }
        }

        /// <summary>
        /// Закрытие формы
        /// </summary>
        private void CloseForm()
        {
            (context as ActionPageForm).CloseForm();
        }

        #endregion

        #region Events

        /// <summary>
        /// Нажатие на кнопку "Назад"
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            // Closes the hosting ActionPageForm.
            CloseForm();
        }

        /// <summary>
        /// Отработать нажатие на картинку
        /// </summary>
        private void imgPhoto_Click(object sender, EventArgs e)
        {
            // Для заполнения в полноэкранном режиме требуется признак включения полноэкранного режима и необходимо наличие изображения
            if (AppConfig.PhotoFullscreenDisable || !action.IsImageExist)
                return;

            // The file name comes from the tapped view's identity, set in InstantiateItem, not
            // from the shared fields.
            string fileName = (sender as ImageView).GetIdentity();

            // Zoom opens only if a full-size photo exists for that file name.
            if (fileName == null || DatabaseHelper.GetPhoto(fileName, AppSettings.ImageSizeFull) == null)
                return;

            Intent intent = new Intent(context, typeof(PhotoZoomActivity));
            intent.PutExtra("paramPhotoFileName", fileName);

            // Opens the zoom screen with zoom-in and slide-down animations.
            context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.zoomin, Resource.Animation.slidedown).ToBundle());
        }

        /// <summary>
        /// Обновить переменные из ссылок в holder
        /// </summary>
        private void UpdateHolder(ViewHolder holder)
        {
            // Points every shared field at this holder's action and views, so later field-based
            // handlers act on this page.
            action = holder.action;
            lblName = holder.lblName;
            vPrice = holder.vPrice;
            lblPrice = holder.lblPrice;
            lblDescription = holder.lblDescription;
            lblDate = holder.lblDate;
            vLink = holder.vLink;
            imgPhoto = holder.imgPhoto;
            listView = holder.listView;
        }

        // Нужен для того, чтобы обновлять элементы управления внутри страницы (вызывается из ViewPager.SetCurrentItem)
        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            // The base call comes first. The method then returns early if the index is already
            // current or lies beyond the action list.
            base.SetPrimaryItem(container, position, @object);

            // Вернуться если вкладка уже выбрана или вкладки больше отображаемого списка
            if (this.position == position || position > actionList.Count)
                return;

            ViewHolder holder = null;

            // Scans the attached pages for the holder with this index. If more than one matches,
            // the last match wins.
            for (int i = 0; i < container.ChildCount; i++)
            {
                if (container.GetChildAt(i).Tag != null &&
                    container.GetChildAt(i).Tag is ViewHolder &&
                    ((ViewHolder)container.GetChildAt(i).Tag).Position == position)
                {
                    holder = (ViewHolder)container.GetChildAt(i).Tag;
                }
            }

            // Returns when the page is not attached yet; this.position stays unchanged, so a later
            // call for the same index is tried again.
            if (holder == null)
                return;

            // The index is recorded only once a holder was found and the fields are about to
            // switch.
            this.position = position;
            UpdateHolder(holder);
        }

        /// <summary>
        /// Нажатие на ссылку
        /// </summary>
        private void btnLink_Click(object sender, EventArgs e)
        {
            // The label's identity holds the link text stored by InitLinkList.
            CallUrl((sender as TextView).GetIdentity());
        }
        #endregion
    }
}
