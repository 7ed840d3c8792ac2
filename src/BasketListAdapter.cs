/*
 * Binds a caller-owned list of Basket entries to Android list rows. Each row is inflated once from
 * basket_list_row, which holds three sections: a product card, a hint card and an order-summary
 * footer. GetView shows one section per entry according to its ItemType and fills it from the
 * entry and from global settings. Row views are cached in a ViewHolder kept in the row's Tag.
 * Photo margins are captured once from the first inflated row and reused for every later row.
 * Button Tags carry the entry Id as a string; the click handlers parse it back and raise
 * OnChangeCount or OnAddBasketClick, refusing plus and add when a product's MaxCountInOrder would
 * be exceeded.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using static LanviZa.ApiDeliveryWorker.Bonus;
using static LanviZa.ApiDeliveryWorker.Customers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanviZa
{
    /// <summary>
    /// The list is stored by reference, so entries the owner adds or changes appear after the owner
    /// calls NotifyDataSetChanged.
    /// </summary>
    public class BasketListAdapter : BaseAdapter<Basket>
    {
        /// <summary>
        /// Shared with the caller. GetView, the indexer and the click handlers all read this same
        /// list, and the handlers look entries up by Id rather than by position.
        /// </summary>
        readonly List<Basket> items;
        readonly Android.App.Activity context;
        /// <summary>
        /// Forwarded to ProductListAdapter.LoadImage together with imageHeight as the target size
        /// of product photos.
        /// </summary>
        readonly int imageWidth;
        /// <summary>
        /// A value of -1 makes the constructor size the card from AppConfig.ListItemPhotoHeight
        /// instead of from this height.
        /// </summary>
        readonly int imageHeight;
        /// <summary>
        /// Card height in pixels for rows that show a photo, including the photo's top and bottom
        /// margins.
        /// </summary>
        readonly int cardHeight;
        /// <summary>
        /// Card height in pixels used in full-screen photo mode for plain products, whose photo is
        /// collapsed to zero width.
        /// </summary>
        readonly int cardHeightWithoutPhoto;
        readonly float density;
        /// <summary>
        /// Label used for the order-type tag when a product is tagged SelfInside.
        /// </summary>
        readonly string selfServiceInsideText;
        int progressPadding;
        /// <summary>
        /// When true, the footer hides the delivery line and leaves DeliverySum out of the amount
        /// to pay.
        /// </summary>
        readonly bool deliveryServiceOnBasketHidden;
        /// <summary>
        /// Height of the hosting tab widget, added as the bottom margin of the last row so the tabs
        /// do not cover it; 0 when no TabHost is found.
        /// </summary>
        readonly int tabWidgetHeight;
        /// <summary>
        /// Only stores and returns progressPadding; GetView does not read it.
        /// </summary>
        public int PregressPadding
        {
            get
            {
                return this.progressPadding;
            }
            set
            {
                this.progressPadding = value;
            }
        }

        /// <summary>
        /// isMinus is true from the minus button and false from the plus button; id is the Basket
        /// entry Id taken from the button Tag.
        /// </summary>
        public delegate void EventOnChangeCount(Guid id, bool isMinus);
        public event EventOnChangeCount OnChangeCount;

        /// <summary>
        /// Raised only for UpSale or FreeProduct entries that pass the MaxCountInOrder check in
        /// AddBasketClick.
        /// </summary>
        public delegate void EventOnAddBasketClick(Guid id);
        public event EventOnAddBasketClick OnAddBasketClick;

        /// <summary>
        /// -1 means "not captured yet". The first inflated row copies its photo's XML layout
        /// margins and size into these fields, and later rows rebuild their photo layout params
        /// from them.
        /// </summary>
        int marginLeft = -1;
        int marginRight = -1;
        int marginTop = -1;
        int marginBottom = -1;
        int widthPrev = -1;
        int heightPrev = -1;

        System.EventHandler btnMinus_Click;
        System.EventHandler btnPlus_Click;

        /// <summary>
        /// imageWidth and imageHeight are in pixels and are passed to the image loader unchanged;
        /// imageHeight also decides how cardHeight is computed.
        /// </summary>
        public BasketListAdapter(Android.App.Activity context, List<Basket> items, int imageWidth, int imageHeight)
        {
            this.context = context;
            this.items = items;
            this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;
            // Worked example: with photo height 100, top and bottom margins 8 and 8, and density
            // 2, an imageHeight of -1 gives a cardHeight of (100+8+8)*2 = 232. An imageHeight of
            // 180 gives 180 + (8+8)*2 = 212.
            this.density = context.Resources.DisplayMetrics.Density;

            //Размер изображения в карточке
            if (imageHeight == -1)
                this.cardHeight = (int)((AppConfig.ListItemPhotoHeight + AppConfig.ListItemPhotoMarginTop + AppConfig.ListItemPhotoMarginBottom) * this.density);
            else
                this.cardHeight = imageHeight + (int)((AppConfig.ListItemPhotoMarginTop + AppConfig.ListItemPhotoMarginBottom) * this.density);

            //Высота карточки без изображения
            this.cardHeightWithoutPhoto = (int)(AppConfig.ListItemHeight * this.density);

            // Read once here, so a later change to AppConfig.External does not reach an adapter
            // that already exists.
            deliveryServiceOnBasketHidden = AppConfig.External.DeliveryServiceOnBasketHidden;
            // Every step is null-conditional and the cast uses "as", so an activity without a
            // parent or without a TabHost yields 0. MeasuredHeight is read at construction and is
            // 0 if the tab widget has not been measured yet.
            tabWidgetHeight = (((context?.Parent?.FindViewById(Android.Resource.Id.TabHost)) as TabHost)?.TabWidget?.MeasuredHeight).GetValueOrDefault();
            selfServiceInsideText = AppConfig.External.SelfServiceInsideText;
        }

        /// <summary>
        /// The id is the row position, so it changes whenever entries are inserted or removed
        /// before that row.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Indexes the list directly; an out-of-range position throws, unlike GetView, which falls
        /// back to the first entry.
        /// </summary>
        public override Basket this[int position]
        {
            get
            {
                return this.items[position];
            }

        }

        public override int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// Builds the row on first use and rebinds it on reuse. Every view that one entry type
        /// shows and another hides is set explicitly on each call, because a recycled row may last
        /// have shown a different section.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder = null;

            // Only newly inflated rows run this block. Fonts, colors, fixed labels and click
            // subscriptions set here stay with the row through every reuse.
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.basket_list_row, null);

                holder = new ViewHolder();
                holder.vCard = convertView.FindViewById<RelativeLayout>(Resource.Id.vCard);
                // The card gets the list selector background, and the footer gets none.
                holder.vCard.SetBackgroundResource(Resource.Drawable.back_listview_selector);
                holder.vCardFooter = convertView.FindViewById<RelativeLayout>(Resource.Id.vCardFooter);
                holder.vCardFooter.Background = null;
                holder.separator = convertView.FindViewById<TextView>(Resource.Id.separator);

                holder.vInfo = convertView.FindViewById<LinearLayout>(Resource.Id.vInfo);
                holder.lblSelector = convertView.FindViewById<TextView>(Resource.Id.lblSelector);

                holder.imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.imgPhoto);
                // CenterCrop is set only when the row is created. The placeholder branches in the
                // binding code switch to FitCenter.
                if (AppConfig.ListItemPhotoCenterCrop)
                    holder.imgPhoto.SetScaleType(ImageView.ScaleType.CenterCrop);

                holder.vSticker = convertView.FindViewById<LinearLayout>(Resource.Id.vSticker);
                holder.imgSticker = convertView.FindViewById<ImageView>(Resource.Id.imgSticker);

                holder.lblName = convertView.FindViewById<TextView>(Resource.Id.lblName);
                Util.SetTextFont(AppConfig.ProductTextBold, AppConfig.ProductTextFont, holder.lblName);
                holder.lblName.SetTextColor(AppColor.ProductText);
                // Caps the product name at two lines. For example, a configured 5 becomes 2 and a
                // configured 1 stays 1; 0 or less leaves the layout's own limit.
                if (AppConfig.ProductTextMaxLines > 0)
                    holder.lblName.SetMaxLines((AppConfig.ProductTextMaxLines > 2 ? 2 : AppConfig.ProductTextMaxLines));

                holder.lblDescription = convertView.FindViewById<TextView>(Resource.Id.lblDescription);

                holder.lblPrice = convertView.FindViewById<TextView>(Resource.Id.lblPrice);
                holder.lblCurrency = convertView.FindViewById<TextView>(Resource.Id.lblCurrency);
                Util.SetTextFont(AppConfig.PriceTextBold, AppConfig.PriceTextFont, holder.lblPrice);
                Util.SetTextFont(AppConfig.PriceTextFont, holder.lblCurrency);
                holder.lblPrice.SetTextColor(AppColor.Price);
                holder.lblCurrency.SetTextColor(AppColor.Price);
                holder.lblCurrency.Text = "₽".ToUpper();

                holder.lblOrderTypeTag = convertView.FindViewById<TextView>(Resource.Id.lblOrderTypeTag);
                Util.SetTextFontBold(holder.lblOrderTypeTag);

                holder.lblCount = convertView.FindViewById<TextView>(Resource.Id.lblCount);

                holder.lblIsSaleByTerminal = convertView.FindViewById<TextView>(Resource.Id.lblIsSaleByTerminal);

                holder.vMinusPlus = convertView.FindViewById<RelativeLayout>(Resource.Id.vMinusPlus);
                holder.btnMinus = convertView.FindViewById<Button>(Resource.Id.btnMinus);
                // Removing the handler before adding it keeps at most one subscription from this
                // adapter on the button.
                holder.btnMinus.Click -= btnMinus_Click1;
                holder.btnMinus.Click += btnMinus_Click1;
                btnMinus_Click ??= (object sender, EventArgs e) =>
                {
                    if (((Button)sender).Tag == null)
                        return;
                    Guid id;
                    if (Guid.TryParse(((Button)sender).Tag.ToString(), out id))
                        OnChangeCount?.Invoke(id, true);
                };

                holder.btnPlus = convertView.FindViewById<Button>(Resource.Id.btnPlus);
                holder.btnPlus.Click -= btnPlus_Click1;
                holder.btnPlus.Click += btnPlus_Click1;
                btnPlus_Click ??= (object sender, EventArgs e) =>
                {
                    if (((Button)sender).Tag == null)
                        return;
                    Guid id;
                    if (Guid.TryParse(((Button)sender).Tag.ToString(), out id))
                        OnChangeCount?.Invoke(id, false);
                };

                holder.btnAddBasket = convertView.FindViewById<Button>(Resource.Id.btnAddBasket);
                // Same one-subscription pattern for the add-to-basket button, which is shown only
                // on UpSale and FreeProduct rows.
                holder.btnAddBasket.Click -= AddBasketClick;
                holder.btnAddBasket.Click += AddBasketClick;
                holder.btnAddBasket.Text = "В корзину".ToUpper();

                holder.lblWeight = convertView.FindViewById<TextView>(Resource.Id.lblWeight);
                holder.lblCategory = convertView.FindViewById<TextView>(Resource.Id.lblGroupCategory);

                holder.vCardHint = convertView.FindViewById<LinearLayout>(Resource.Id.vCardHint);
                holder.imgHint = convertView.FindViewById<ImageView>(Resource.Id.imgHint);
                holder.lblHint = convertView.FindViewById<TextView>(Resource.Id.lblHint);
                Util.SetTextFont(holder.lblHint);
                holder.imgHint.SetColor(AppColor.FormTextListView);
                holder.lblHint.SetTextColor(AppColor.FormTextListView);

                holder.lblCountFooterTitle = convertView.FindViewById<TextView>(Resource.Id.lblCountFooterTitle);
                holder.lblCountFooter = convertView.FindViewById<TextView>(Resource.Id.lblCountFooter);
                // Whether the item-count footer appears is fixed by configuration when the row is
                // created; its title is set only when it is shown.
                holder.lblCountFooterTitle.SetVisible(AppConfig.BasketCountFooterVisible, true);
                holder.lblCountFooter.SetVisible(AppConfig.BasketCountFooterVisible, true);
                if (AppConfig.BasketCountFooterVisible)
                    holder.lblCountFooterTitle.Text = "Всего позиций".ToUpper();

                holder.lblSumFooterTitle = convertView.FindViewById<TextView>(Resource.Id.lblSumFooterTitle);
                holder.lblSumFooterTitle.SetText("Сумма заказа");
                holder.lblSumFooter = convertView.FindViewById<TextView>(Resource.Id.lblSumFooter);
                holder.lblSumFooterStrike = convertView.FindViewById<TextView>(Resource.Id.lblSumFooterStrike);
                holder.lblSumWithDiscountFooter = convertView.FindViewById<TextView>(Resource.Id.lblSumWithDiscountFooter);

                holder.lblDiscountFooterTitle = convertView.FindViewById<TextView>(Resource.Id.lblDiscountFooterTitle);
                holder.lblDiscountFooterTitle.SetText("Скидка".ToLower());
                holder.lblDiscountFooter = convertView.FindViewById<TextView>(Resource.Id.lblDiscountFooter);
                // Uses the list-specific discount color unless it is transparent, then falls back
                // to the general discount color.
                Util.SetTextColor(Util.IsTransparent(AppColor.DiscountListView) ? AppColor.Discount : AppColor.DiscountListView, holder.lblDiscountFooterTitle, holder.lblDiscountFooter);

                holder.lblDiscountByPromoCodeFooterTitle = convertView.FindViewById<TextView>(Resource.Id.lblDiscountByPromoCodeFooterTitle);
                holder.lblDiscountByPromoCodeFooterTitle.SetText("Промокод".ToLower());
                holder.lblDiscountByPromoCodeFooter = convertView.FindViewById<TextView>(Resource.Id.lblDiscountByPromoCodeFooter);
                // Two-level fallback: the list promo-code color, then the general promo-code
                // color, then the general discount color, each skipped when transparent.
                Util.SetTextColor(Util.IsTransparent(AppColor.DiscountByPromocodeListView) ? (Util.IsTransparent(AppColor.DiscountByPromocode) ? AppColor.Discount : AppColor.DiscountByPromocode) : AppColor.DiscountByPromocodeListView, holder.lblDiscountByPromoCodeFooterTitle, holder.lblDiscountByPromoCodeFooter);

                holder.lblServiceFeeFooterTitle = convertView.FindViewById<TextView>(Resource.Id.lblServiceFeeFooterTitle);
                holder.lblServiceFeeFooter = convertView.FindViewById<TextView>(Resource.Id.lblServiceFeeFooter);

                holder.lblSumDeliveryFooterTitle = convertView.FindViewById<TextView>(Resource.Id.lblSumDeliveryFooterTitle);
                holder.lblSumDeliveryFooterTitle.SetText("Стоимость доставки");
                holder.lblSumDeliveryFooter = convertView.FindViewById<TextView>(Resource.Id.lblSumDeliveryFooter);

                holder.lblPayFooterTitle = convertView.FindViewById<TextView>(Resource.Id.lblPayFooterTitle);
                holder.lblPayFooterTitle.SetText("Итого к оплате".ToUpper());
                holder.lblPayFooter = convertView.FindViewById<TextView>(Resource.Id.lblPayFooter);

                holder.vBonusFooter = convertView.FindViewById<RelativeLayout>(Resource.Id.vBonusFooter);
                holder.lblBonusFooterTitle = convertView.FindViewById<TextView>(Resource.Id.lblBonusFooterTitle);
                holder.lblBonusFooterTitle.SetText("Можно оплатить");
                holder.lblBonusFooterSum = convertView.FindViewById<TextView>(Resource.Id.lblBonusFooterSum);
                holder.lblBonusFooterSumTitle = convertView.FindViewById<TextView>(Resource.Id.lblBonusFooterSumTitle);
                // Same transparency fallback for the bonus title, names and sums.
                Util.SetTextColor(Util.IsTransparent(AppColor.BonusListView) ? AppColor.Bonus : AppColor.BonusListView, holder.lblBonusFooterTitle, holder.lblBonusFooterSumTitle, holder.lblBonusFooterSum);

                holder.btnBonusReg = convertView.FindViewById<Button>(Resource.Id.btnBonusReg);
                holder.btnBonusReg.Text = "Проверить бонусы".ToUpper();
                // BonusRegClick decides what to do from the button's current text, so the texts
                // set in GetView control its behavior.
                holder.btnBonusReg.Click -= BonusRegClick;
                holder.btnBonusReg.Click += BonusRegClick;

                holder.pbBonusFooter = convertView.FindViewById<ImageView>(Resource.Id.pbBonusFooter);
                holder.pbBonusFooter.SetColor(AppColor.FormTextListView);

                // Applies the default font to the remaining labels in bulk. The pay line and bonus
                // lines get bold fonts below, with the pay line at the large size.
                Util.SetTextFont(holder.lblCountFooter, holder.lblCountFooterTitle, holder.lblDescription, holder.lblCount, holder.btnAddBasket, holder.lblWeight, holder.lblIsSaleByTerminal, holder.lblDiscountFooterTitle, holder.lblDiscountFooter, holder.lblDiscountByPromoCodeFooterTitle, holder.lblDiscountByPromoCodeFooter);
                Util.SetTextFont(holder.lblServiceFeeFooterTitle, holder.lblServiceFeeFooter, holder.lblSumFooterTitle, holder.lblSumFooter, holder.lblSumWithDiscountFooter, holder.lblSumDeliveryFooterTitle, holder.lblSumDeliveryFooter);
                Util.SetTextFontBold(AppConfig.FontSizeLarge, holder.lblPayFooterTitle, holder.lblPayFooter);
                Util.SetTextFontBold(holder.lblBonusFooterTitle, holder.lblBonusFooterSum, holder.lblBonusFooterSumTitle);
                Util.SetTextFont(AppConfig.FontSizeButtonListCell, holder.btnBonusReg);
                Util.SetTextFont(AppConfig.ProductCategoryTextFont, AppConfig.ProductCategoryTextBold, holder.lblCategory);

                holder.vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.vPaddingBottom);

                // Stored so that the reuse branch can read the cached views back without calling
                // FindViewById again.
                convertView.Tag = holder;

                //Задаём позиционирование
                if (marginLeft == -1)
                {
                    // Runs once per adapter, on the first inflated row and before any binding
                    // replaces the photo's layout params, so the values are the XML ones.
                    RelativeLayout.LayoutParams lp = (RelativeLayout.LayoutParams)holder.imgPhoto.LayoutParameters;
                    marginLeft = lp.LeftMargin;
                    marginRight = lp.RightMargin;
                    marginTop = lp.TopMargin;
                    marginBottom = lp.BottomMargin;
                    widthPrev = lp.Width;
                    heightPrev = lp.Height;
                }
                // A sticker set to "right" is aligned to the photo's right edge; any other value
                // removes that rule, so the layout's default alignment applies.
                RelativeLayout.LayoutParams lpSticker = (RelativeLayout.LayoutParams)holder.vSticker.LayoutParameters;
                if (AppConfig.ListItemStickerHorizontalAlign == "right")
                    lpSticker.AddRule(LayoutRules.AlignRight, holder.imgPhoto.Id);
                else
                    lpSticker.RemoveRule(LayoutRules.AlignRight);
                holder.vSticker.LayoutParameters = lpSticker;
            }
            else
            {
                // Reused row: the holder cached at inflation is read back from the Tag.
                holder = (ViewHolder)convertView.Tag;
            }

            // A position past the end of the list binds the first entry instead of throwing.
            Basket item = position > items.Count - 1 ? items[0] : items[position];

            // vInfo is hidden only when full-screen photo mode is on and the entry is FreeProduct
            // or UpSale; it is shown in every other case.
            holder.vInfo.SetVisible((AppConfig.ListItemPhotoWidthFullScreen && (item.ItemType != BasketItemType.FreeProduct && item.ItemType != BasketItemType.UpSale)) || !AppConfig.ListItemPhotoWidthFullScreen, true);

            //Блюдо

            if (item.ItemType == BasketItemType.Product || item.ItemType == BasketItemType.UpSale || item.ItemType == BasketItemType.FreeProduct)
            {
                // Records which entry this row shows; the handlers use the button Tags, not this
                // field.
                holder.id = item.Id;

                // Product-type entries show the card and hide the footer and hint sections that a
                // reused row may still show.
                holder.vCard.SetVisible(true, true);
                holder.vCardFooter.SetHidden(true);
                holder.vCardHint.SetHidden(true);
                holder.lblDescription.SetVisible(true, true);

                holder.lblName.Text = AppConfig.ProductTextUpper ? item.Product.Name?.ToUpper() : item.Product.Name;
                // The tag appears only if some value other than None is present. When several
                // values are present, Delivery wins over SelfService, and SelfService wins over
                // SelfInside.
                if (item.Product.OrderTypeTagList is not null && item.Product.OrderTypeTagList.Any(x => x != OrderTypeEnum.None))
                {
                    if (item.Product.OrderTypeTagList is not null && item.Product.OrderTypeTagList.Any(x => x == OrderTypeEnum.Delivery))
                        holder.lblOrderTypeTag.SetText("Доставка".ToUpper());
                    else if (item.Product.OrderTypeTagList is not null && item.Product.OrderTypeTagList.Any(x => x == OrderTypeEnum.SelfService))
                        holder.lblOrderTypeTag.SetText("С собой".ToUpper());
                    else if (item.Product.OrderTypeTagList is not null && item.Product.OrderTypeTagList.Any(x => x == OrderTypeEnum.SelfInside))
                        holder.lblOrderTypeTag.SetText(selfServiceInsideText.ToUpper());

                    holder.lblOrderTypeTag.SetVisible(true, true);
                }
                else
                {
                    holder.lblOrderTypeTag.SetHidden(true);
                }

                //Фото
                if (AppConfig.ListItemPhotoWidthFullScreen)
                {
                    // In full-screen mode, UpSale and FreeProduct rows let the photo fill the
                    // whole card at cardHeight. Plain products get a zero-width photo and the
                    // shorter height without a photo.
                    if (item.ItemType == BasketItemType.FreeProduct || item.ItemType == BasketItemType.UpSale)
                    {
                        RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                        lp.SetMargins(0, 0, 0, 0);
                        holder.imgPhoto.LayoutParameters = lp;

                        holder.vCard.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, cardHeight);

                        holder.lblSelector.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                        holder.lblSelector.RequestLayout();
                    }
                    else
                    {
                        // Width 0 collapses the photo while it keeps the captured margins.
                        RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(0, RelativeLayout.LayoutParams.WrapContent);
                        lp.SetMargins(marginLeft, marginTop, marginRight, marginBottom);
                        holder.imgPhoto.LayoutParameters = lp;

                        holder.vCard.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, cardHeightWithoutPhoto);

                        holder.lblSelector.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, cardHeightWithoutPhoto);
                        holder.lblSelector.RequestLayout();
                    }
                }
                else
                {
                    // Outside full-screen mode, the photo is rebuilt from the captured XML size
                    // and margins, because a recycled row may carry params from a full-screen
                    // branch.
                    RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(widthPrev, heightPrev);
                    lp.SetMargins(marginLeft, marginTop, marginRight, marginBottom);
                    holder.imgPhoto.LayoutParameters = lp;

                    holder.vCard.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, cardHeight);

                    holder.lblSelector.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, cardHeight);
                    holder.lblSelector.RequestLayout();
                }

                // New layout params were assigned above, so the photo, card and selector are asked
                // to lay out again.
                holder.imgPhoto.RequestLayout();
                holder.vCard.RequestLayout();
                holder.lblSelector.RequestLayout();

                // Cancels any pending load for this ImageView before binding. Without it, a slow
                // load started for the row's previous entry could finish and replace the photo
                // just set.
                Picasso.Get().CancelRequest(holder.imgPhoto);
                if (item.Product.IsImageExist)
                {
                    // The photo is loaded only if its cached file exists on the device. Otherwise
                    // the placeholder is shown, switched to FitCenter if center-crop is
                    // configured.
                    string photoName = DatabaseHelper.GetPhotoFileName(item.Product.Id, item.Product.ImageId, 0);
                    if (DatabaseHelper.CheckPhoto(photoName))
                        ProductListAdapter.LoadImage(holder.imgPhoto, photoName, imageWidth, imageHeight);
                    else
                    {
                        if (AppConfig.ListItemPhotoCenterCrop)
                            holder.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                        holder.imgPhoto.SetImageResource(Resource.Drawable.ph_item);
                    }
                }
                else
                {
                    holder.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                    holder.imgPhoto.SetImageResource(Resource.Drawable.ph_item);
                }

                //Стикер
                holder.imgSticker.SetVisible(item.Product.IsStickerImageExist, true);
                // The sticker view's visibility is set from the same flag on the line above. Its
                // image is loaded only when the cached file exists; otherwise nothing is loaded.
                if (item.Product.IsStickerImageExist)
                {
                    // Sticker files are looked up under the fixed "stickerList" key with the
                    // sticker image id, not under the product id.
                    string photoName = DatabaseHelper.GetPhotoFileName("stickerList", item.Product.StickerImageId, 0);
                    if (DatabaseHelper.CheckPhoto(photoName))
                        ProductListAdapter.LoadSticker(holder.imgSticker, photoName);
                }

                // Regular basket lines get quantity controls and the line sum. Upsell and free
                // rows get an add button and the unit price.
                if (item.ItemType == BasketItemType.Product)
                {
                    // Resets the opacity, which a recycled UpSale or FreeProduct row may have left
                    // at 0.8.
                    holder.vCard.Alpha = 1;

                    holder.lblCategory.SetHidden(true);

                    //Цена
                    holder.lblPrice.Text = item.Sum.ToCurrencyStr(false);

                    // The add button and weight are hidden, and the minus and plus controls are
                    // shown instead.
                    holder.btnAddBasket.SetHidden(true);
                    holder.lblWeight.SetHidden(true);
                    holder.vMinusPlus.SetVisible(true, true);

                    //Цифры
                    holder.btnMinus.Tag = item.Id.ToString();
                    // The Id string in each Tag is what btnMinus_Click1 and btnPlus_Click1 parse
                    // back with Guid.TryParse.
                    holder.btnPlus.Tag = item.Id.ToString();

                    holder.lblCount.SetVisible(true, true);
                    // For example, Count 3 shows "3 " followed by the uppercased unit; a count of
                    // 0 or less shows an empty label.
                    holder.lblCount.Text = item.Count > 0 ? "" + item.Count.ToString("0") + " " + "шт".ToUpper() : "";

                    //Модификаторы
                    string modifierStr = string.Empty;
                    // Text priority: the modifier summary in the modifier color first, then the
                    // product description in the description color, otherwise the label is hidden.
                    if (item.ModifierList is not null && item.ModifierList.Count > 0)
                        modifierStr = item.GetModifierStr(AppConfig.BasketModifierGroupNameVisible);
                    if (UtilShared.IsNotNull(modifierStr))
                    {
                        holder.lblDescription.SetVisible(true, true);
                        holder.lblDescription.EllipsizedText(modifierStr);
                        holder.lblDescription.SetTextColor(AppColor.ModifierText);
                    }
                    else if (!string.IsNullOrEmpty(item.Product.Description))
                    {
                        holder.lblDescription.SetVisible(true, true);
                        holder.lblDescription.EllipsizedText(item.Product.Description);
                        holder.lblDescription.SetTextColor(AppColor.DescriptionText);
                    }
                    else
                    {
                        holder.lblDescription.SetHidden(true);
                    }
                }
                else if (item.ItemType == BasketItemType.UpSale || item.ItemType == BasketItemType.FreeProduct)
                {
                    // The header text depends on the type: one text for UpSale and another for
                    // FreeProduct.
                    holder.lblCategory.SetText(UtilShared.ToUpper(item.ItemType == BasketItemType.UpSale ? "Рекомендуем" : "Добавь подарок в корзину", AppConfig.ProductCategoryTextUpper));
                    holder.vCard.Alpha = 0.8f;
                    // The header shows only while no loyalty calculation is running, at positions
                    // above 1, in lists longer than 2, and when the previous entry has a different
                    // type. For example, with [P, P, U, U, F, Footer], position 2 (U after P)
                    // shows it, position 3 (U after U) does not, and position 4 (F after U) does.
                    holder.lblCategory.SetVisible(AppDelegate.Sender.CalculateOrderLoyalityStatus != AppProcessStatusType.Processing && (position > 1 && items.Count > 2 && item.ItemType != BasketItemType.Footer && !(items[position - 1].ItemType == item.ItemType)), true);

                    // Unit price, plus the default modifier sum when IsPriceModifier is set, times
                    // WeightScale. For example, (200 + 50) * 1 = 250, while a WeightScale of 2
                    // gives 500.
                    holder.lblPrice.Text = ((item.Product.GetPriceByTerminal() + (item.Product.IsPriceModifier ? item.Product.GetModifierDefaultSumByTerminal() : 0)) * item.Product.WeightScale).ToCurrencyStr(false);

                    holder.vMinusPlus.SetHidden(true);
                    holder.lblCount.SetHidden(true);

                    holder.btnAddBasket.SetVisible(true, true);

                    // If the weight is empty or starts with "0 ", the label becomes Invisible and
                    // keeps its space. A value such as "250 g" is shown as text.
                    holder.lblWeight.SetVisible(AppConfig.WeightVisible && !item.Product.WeightHidden, true);
                    if (string.IsNullOrEmpty(item.Product.WeightWithModifier) || item.Product.WeightWithModifier.Length < 1 || (item.Product.WeightWithModifier[0] == '0' && item.Product.WeightWithModifier.Length > 1 && item.Product.WeightWithModifier[1] == ' '))
                        holder.lblWeight.Visibility = ViewStates.Invisible;
                    else
                        holder.lblWeight.Text = item.Product.WeightWithModifier;

                    if (!string.IsNullOrEmpty(item.Product.Description))
                    {
                        holder.lblDescription.SetVisible(true, true);
                        holder.lblDescription.EllipsizedText(item.Product.Description);
                        holder.lblDescription.SetTextColor(AppColor.DescriptionText);
                    }
                    else
                    {
                        holder.lblDescription.SetHidden(true);
                    }

                    // The Tag carries the entry Id, which AddBasketClick uses to find the entry
                    // and check its type.
                    holder.btnAddBasket.Tag = item.Id.ToString();
                }

                // Entries that cannot be sold at the current terminal get a warning. Its wording
                // depends on whether several departments are configured.
                if (!item.IsSaleByTerminal)
                {
                    holder.lblIsSaleByTerminal.SetVisible(true, true);
                    if (AppSettings.IsDepartmentMulty)
                        holder.lblIsSaleByTerminal.Text = "Блюдо недоступно для заказа в текущем заведении";
                    else
                        holder.lblIsSaleByTerminal.Text = "Блюдо недоступно для заказа в текущем регионе";
                }
                else
                {
                    holder.lblIsSaleByTerminal.SetHidden(true);
                }

                // The separator is drawn only above rows after the first, and only when
                // configured.
                holder.separator.SetVisible(AppConfig.ListItemSeparatorShow && position > 0, true);
            }
            //Подсказка
            else if (item.ItemType == BasketItemType.Hint)
            {
                // Hint rows show only the hint card, and its text comes from item.Hint.
                holder.vCardFooter.SetHidden(true);
                holder.vCard.SetHidden(true);
                holder.lblCategory.SetHidden(true);
                holder.vCardHint.SetVisible(true, true);
                holder.separator.SetHidden(true);
                holder.lblHint.SetText(item.Hint);
            }
            //Footer
            else if (item.ItemType == BasketItemType.Footer)
            {
                // The footer row shows the order summary. Which lines appear depends on the
                // loyalty calculation status, the bonus system state and the problem fields on the
                // entry.
                holder.vCardFooter.SetVisible(true, true);
                holder.vCard.SetHidden(true);
                holder.lblCategory.SetHidden(true);
                holder.vCardHint.SetHidden(true);

                // The count text uses the footer entry's own Count followed by the uppercased
                // unit.
                if (AppConfig.BasketCountFooterVisible)
                    holder.lblCountFooter.Text = "" + item.Count.ToString("0") + " " + "шт".ToUpper();

                // While the loyalty calculation is running, every breakdown line and the bonus
                // block are hidden. Only the pay line and a running progress indicator stay
                // visible.
                if (AppDelegate.Sender.CalculateOrderLoyalityStatus == AppProcessStatusType.Processing)
                {
                    holder.lblSumWithDiscountFooter.SetHidden(true);
                    holder.lblDiscountFooterTitle.SetHidden(true);
                    holder.lblDiscountFooter.SetHidden(true);
                    holder.lblDiscountByPromoCodeFooterTitle.SetHidden(true);
                    holder.lblDiscountByPromoCodeFooter.SetHidden(true);
                    holder.lblServiceFeeFooterTitle.SetHidden(true);
                    holder.lblServiceFeeFooter.SetHidden(true);
                    holder.lblSumFooterTitle.SetHidden(true);
                    holder.lblSumFooter.SetHidden(true);
                    holder.lblSumFooterStrike.SetHidden(true);
                    holder.lblSumDeliveryFooterTitle.SetHidden(true);
                    holder.lblSumDeliveryFooter.SetHidden(true);
                    holder.btnBonusReg.SetHidden(true);
                    holder.lblPayFooterTitle.SetVisible(true, true);
                    holder.lblPayFooter.SetVisible(true, true);
                    holder.vBonusFooter.SetHidden(true);

                    holder.pbBonusFooter.SetVisible(true, true);
                    holder.pbBonusFooter.StartProgressBar();
                }
                else
                {
                    // The indicator is hidden and stopped as soon as the calculation is no longer
                    // processing.
                    holder.pbBonusFooter.SetHidden(true);
                    holder.pbBonusFooter.StopProgressBar();

                    // There are three states. If the bonus system is inactive, the check-bonuses
                    // button shows only when a bonus wallet is available. If it is active and the
                    // check-in has no problem, discounts and bonuses are listed. Otherwise the
                    // button offers a refresh.
                    if (!AppSettings.BonusSystem.IsActive)
                    {
                        holder.lblDiscountFooterTitle.SetHidden(true);
                        holder.lblDiscountFooter.SetHidden(true);
                        holder.lblDiscountByPromoCodeFooterTitle.SetHidden(true);
                        holder.lblDiscountByPromoCodeFooter.SetHidden(true);
                        holder.lblSumFooter.SetHidden(true);
                        holder.lblSumFooterStrike.SetHidden(true);
                        holder.vBonusFooter.SetHidden(true);
                        holder.btnBonusReg.SetVisible(AppSettings.BonusSystem.IsBonusWalletAvailable, true);
                        holder.btnBonusReg.SetText("Проверить бонусы".ToUpper());
                    }
                    else if (UtilShared.IsNull(item.CheckinResultProblem))
                    {
                        // The discount line shows only for a positive discount, and the amount
                        // gets a leading minus sign.
                        holder.lblDiscountFooterTitle.SetVisible(item.Discount > 0, true);
                        holder.lblDiscountFooter.SetVisible(holder.lblDiscountFooterTitle.IsVisible(), true);
                        holder.lblDiscountFooter.Text = "-" + item.Discount.ToCurrencyStr(true);
                        // With a promo code set, a non-null promo discount is shown, with a minus
                        // sign only when it is above 0. A null promo discount shows the not-found
                        // title and hides the amount.
                        if (UtilShared.IsNotNull(AppSettings.PromoCode))
                        {
                            if (item.DiscountByPromoCode is not null)
                            {
                                holder.lblDiscountByPromoCodeFooterTitle.SetVisible(true, true);
                                holder.lblDiscountByPromoCodeFooterTitle.SetText("Промокод".ToLower());
                                holder.lblDiscountByPromoCodeFooter.SetVisible(holder.lblDiscountByPromoCodeFooterTitle.IsVisible(), true);
                                holder.lblDiscountByPromoCodeFooter.SetText($"{(item.DiscountByPromoCode > 0 ? "-" : "")}{item.DiscountByPromoCode.GetValueOrDefault().ToCurrencyStr(true)}");
                            }
                            else
                            {
                                holder.lblDiscountByPromoCodeFooterTitle.SetVisible(true, true);
                                holder.lblDiscountByPromoCodeFooterTitle.SetText("Промокод не найден".ToLower());
                                holder.lblDiscountByPromoCodeFooter.SetHidden(true);
                            }
                        }
                        else
                        {
                            holder.lblDiscountByPromoCodeFooterTitle.SetHidden(true);
                            holder.lblDiscountByPromoCodeFooter.SetHidden(true);
                        }
                        holder.lblSumFooter.SetVisible(holder.lblDiscountFooter.IsVisible() || holder.lblDiscountByPromoCodeFooter.IsVisible(), true);
                        holder.lblSumFooter.SetText(item.Sum.ToCurrencyStr(true));
                        holder.lblSumFooterStrike.SetVisible(holder.lblSumFooter.IsVisible(), true);

                        // Builds two parallel columns, names and sums, separated by CRLF so that
                        // line N of one matches line N of the other. Both are cleared first
                        // because a reused row keeps its old text. Two wallets A and B give
                        // «A»/«B» beside their two sums.
                        holder.vBonusFooter.SetVisible(item.BonusAvailableList is not null, true);
                        holder.lblBonusFooterSumTitle.Text = string.Empty;
                        holder.lblBonusFooterSum.Text = string.Empty;
                        if (item.BonusAvailableList is not null)
                        {
                            foreach (WalletCodeInfo bonusItem in item.BonusAvailableList)
                            {
                                holder.lblBonusFooterSumTitle.Text += $"{(UtilShared.IsNull(holder.lblBonusFooterSumTitle.Text) ? string.Empty : "\r\n")}«{bonusItem.Name?.ToUpper()}»";
                                holder.lblBonusFooterSum.Text += $"{(UtilShared.IsNull(holder.lblBonusFooterSum.Text) ? string.Empty : "\r\n")}{bonusItem.Sum.ToCurrencyStr(true)}";
                            }
                        }

                        // When the bonus check succeeded, the bonus button is not shown.
                        holder.btnBonusReg.SetHidden(true);
                    }
                    else
                    {
                        holder.lblDiscountFooterTitle.SetHidden(true);
                        holder.lblDiscountFooter.SetHidden(true);
                        holder.lblDiscountByPromoCodeFooterTitle.SetHidden(true);
                        holder.lblDiscountByPromoCodeFooter.SetHidden(true);

                        holder.vBonusFooter.SetHidden(true);

                        // The refresh text set here is the value BonusRegClick compares against to
                        // start a new loyalty calculation.
                        holder.btnBonusReg.SetVisible(true, true);
                        holder.btnBonusReg.SetText("обновить".ToUpper());
                    }

                    // Delivery and service-fee lines show only when creating the order reported no
                    // problem. Delivery also respects deliveryServiceOnBasketHidden, and the
                    // service fee shows only above 0, titled by ServiceFeeName.
                    if (UtilShared.IsNull(item.CheckCreateOrderProblem))
                    {
                        holder.lblSumDeliveryFooterTitle.SetVisible(!deliveryServiceOnBasketHidden, true);
                        holder.lblSumDeliveryFooter.SetVisible(holder.lblSumDeliveryFooterTitle.IsVisible(), true);
                        holder.lblSumDeliveryFooter.SetText(item.DeliverySum.ToCurrencyStr(true));
                        holder.lblServiceFeeFooter.SetVisible(item.ServiceFee > 0, true);
                        holder.lblServiceFeeFooter.SetText(item.ServiceFee.ToCurrencyStr(true));
                        holder.lblServiceFeeFooterTitle.SetVisible(holder.lblServiceFeeFooter.IsVisible(), true);
                        holder.lblServiceFeeFooterTitle.SetText(item.ServiceFeeName);
                    }
                    else
                    {
                        holder.lblSumDeliveryFooterTitle.SetHidden(true);
                        holder.lblSumDeliveryFooter.SetHidden(true);
                        holder.lblServiceFeeFooterTitle.SetHidden(true);
                        holder.lblServiceFeeFooter.SetHidden(true);
                    }

                    // The gray subtotal, and its title on the following lines, appear when the
                    // discount line, the promo-code title or the delivery line is visible.
                    holder.lblSumWithDiscountFooter.SetVisible(holder.lblDiscountFooter.IsVisible() || holder.lblDiscountByPromoCodeFooterTitle.IsVisible() || holder.lblSumDeliveryFooter.IsVisible(), true);
                    holder.lblSumWithDiscountFooter.SetText(item.Sum.ToCurrencyStr(true));
                    holder.lblSumWithDiscountFooter.SetTextColor(AppColor.FormGrayListView);

                    holder.lblSumFooterTitle.SetVisible(holder.lblSumWithDiscountFooter.IsVisible(), true);

                    // Whichever branch ran above, this path ends with the plain and struck sum
                    // lines hidden; the gray subtotal carries the order sum instead.
                    holder.lblSumFooter.SetHidden(true);
                    holder.lblSumFooterStrike.SetHidden(true);
                }

                // Amount to pay = Sum - Discount - promo discount (null counts as 0) +
                // DeliverySum, with the delivery term dropped when it is hidden. For example, 1000
                // - 100 - 50 + 150 = 1000, or 850 without delivery. It is also computed while the
                // calculation is processing.
                holder.lblPayFooter.Text = (item.Sum - item.Discount - (item.DiscountByPromoCode.GetValueOrDefault()) + (deliveryServiceOnBasketHidden ? 0 : item.DeliverySum)).ToCurrencyStr(true);

                holder.separator.SetHidden(true);
            }

            //Отступ снизу для последнего элемента
            if (position == items.Count - 1)
            {
                // Only the last row gets the spacer, with a bottom margin equal to the tab widget
                // height; other rows hide it because a reused row may have been last before.
                LinearLayout.LayoutParams lpPaddingBottom = (LinearLayout.LayoutParams)holder.vPaddingBottom.LayoutParameters;
                lpPaddingBottom.BottomMargin = tabWidgetHeight;
                holder.vPaddingBottom.LayoutParameters = lpPaddingBottom;
                holder.vPaddingBottom.SetVisible(true, true);
            }
            else
            {
                holder.vPaddingBottom.SetHidden(true);
            }

            return convertView;
        }

        /// <summary>
        /// Lowers the quantity without any limit check. It returns silently if the Tag is missing
        /// or is not a Guid.
        /// </summary>
        void btnMinus_Click1(object sender, System.EventArgs e)
        {
            if (((Button)sender).Tag == null)
                return;
            Guid id;
            if (!Guid.TryParse(((Button)sender).Tag.ToString(), out id))
                return;
            OnChangeCount?.Invoke(id, true);
        }

        /// <summary>
        /// Before raising the increase, it finds the tapped entry's product. If MaxCountInOrder is
        /// above 0, it adds up Count over every entry with the same product Id, so several lines of
        /// one product share the limit. For example, with a max of 5 and lines of 3 and 2, 5 + 1
        /// &gt; 5 shows a toast and raises nothing.
        /// </summary>
        void btnPlus_Click1(object sender, System.EventArgs e)
        {
            if (((Button)sender).Tag == null)
                return;
            Guid id;
            if (!Guid.TryParse(((Button)sender).Tag.ToString(), out id))
                return;

            var product = items?.Find(b => b.Id == id)?.Product;
            if (product != null)
            {
                Int32 maxCountInOrder = product.MaxCountInOrder;
                if (maxCountInOrder > 0)
                {
                    // Entries without a Product are skipped. The null-conditional chain makes the
                    // result nullable, so the check below treats null as 0.
                    var orderedProductsCount = items?.Where(b => b.Product != null && b.Product.Id == product.Id)?.Sum(p => p.Count);
                    if ((orderedProductsCount ?? 0) + 1 > maxCountInOrder)
                    {
                        Util.ToastShow(UtilShared.ToFormat("Максимальное количество {0} шт", maxCountInOrder.ToString()), ToastLength.Short, context);
                        return;
                    }
                }
            }

            OnChangeCount?.Invoke(id, false);
        }

        /// <summary>
        /// The action depends on the button text. The refresh label recalculates loyalty for the
        /// basket; any other text opens a login flow.
        /// </summary>
        private void BonusRegClick(object sender, EventArgs e)
        {
            if ((sender as Button).Text?.ToLower() == "обновить".ToLower())
            {
                // The recalculation is requested only when the device is online; otherwise the tap
                // does nothing.
                if (Util.IsOnline(context))
                    AppDelegate.Sender.CalculateOrderLoyality(RequestSourceEnum.Basket, null, OrderTypeEnum.None, null);
            }
            else
            {
                // Выполнение первичного входа по бонус-коду (получение бонусов по куэар-коду бонус-системы)
                if (!AppSettings.BonusSystem.IsActive && AppSettings.BonusSystem.CustomerId != Guid.Empty)
                {
                    // If the bonus system is not active but a customer id is known, the login
                    // confirmation form opens. It receives the owner phone, the NFC-card
                    // activation type and a flag saying activation was sent.
                    Intent intent = new Intent(context, typeof(ProfileLoginConfirmForm));
                    intent.PutExtra("paramUserPhone", AppSettings.OwnerPhone);
                    intent.PutExtra("paramActivationType", (int)CustomerActivationTypeEnum.source_fastlane_nfc_card);
                    intent.PutExtra("paramIsActivationSend", true);
                    // Starts the confirmation form with the connected and disconnected custom
                    // animations and then overrides the pending transition.
                    context.StartActivity(intent, Android.App.ActivityOptions.MakeCustomAnimation(context, Resource.Animation.connected, Resource.Animation.disconnected).ToBundle());
                    context.OverridePendingTransition(Resource.Animation.connected, 0);
                }
                else
                {
                    // Without a known customer id, the regular login form opens with no extras.
                    context.StartActivity(new Intent(context, typeof(ProfileLoginForm)));
                }
            }
        }

        /// <summary>
        /// Adds an upsell or gift entry to the basket. It checks the same per-product
        /// MaxCountInOrder limit as the plus button and then raises OnAddBasketClick with the
        /// entry's Id.
        /// </summary>
        void AddBasketClick(object sender, System.EventArgs e)
        {
            if (((Button)sender).Tag == null)
                return;
            Guid id;
            if (!Guid.TryParse(((Button)sender).Tag.ToString(), out id))
                return;

            // The entry is found by Id, not by row position, so a tap still resolves to the right
            // entry if the list order has changed since binding.
            int basketIndex = items.FindIndex(x => x.Id == id);
            if (basketIndex < 0)
                return;

            // Regular product lines are ignored; only UpSale and FreeProduct entries can be added
            // from their button.
            if (items[basketIndex].ItemType != BasketItemType.UpSale && items[basketIndex].ItemType != BasketItemType.FreeProduct)
                return;

            var product = items[basketIndex]?.Product;
            if (product != null)
            {
                Int32 maxCountInOrder = product.MaxCountInOrder;
                if (maxCountInOrder > 0)
                {
                    // The count covers every entry with this product Id, including the basket
                    // lines already ordered. For example, a max of 1 with one ordered line of 1
                    // blocks the add.
                    var orderedProductsCount = items?.Where(b => b.Product != null && b.Product.Id == product.Id)?.Sum(p => p.Count);
                    if ((orderedProductsCount ?? 0) + 1 > maxCountInOrder)
                    {
                        Util.ToastShow(UtilShared.ToFormat("Максимальное количество {0} шт", maxCountInOrder.ToString()), ToastLength.Short, context);
                        return;
                    }
                }
            }

            OnAddBasketClick?.Invoke(items[basketIndex].Id);
        }

        /// <summary>
        /// Derives from Java.Lang.Object so that it can be stored in the Android View.Tag of the
        /// row.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            /// <summary>
            /// Set only when a product-type entry is bound; hint and footer rows leave the previous
            /// value.
            /// </summary>
            public Guid id;
            public RelativeLayout vCard;
            public RelativeLayout vCardFooter;
            public TextView lblName;
            public TextView lblDescription;
            public TextView lblPrice;
            public TextView lblCurrency;
            public TextView lblCount;
            public TextView lblCategory;
            public ImageView imgPhoto;
            public LinearLayout vSticker;
            public ImageView imgSticker;
            public RelativeLayout vMinusPlus;
            public TextView lblWeight;
            public Button btnAddBasket;
            public LinearLayout llPrice;
            public LinearLayout vInfo;
            public TextView lblOrderTypeTag;
            public Button btnMinus;
            public Button btnPlus;
            public ImageView imgPhotoGroup;
            public TextView lblNameGroup;
            public TextView lblSelector;
            public TextView lblIsSaleByTerminal;
            public TextView separator;
            public LinearLayout vCardHint;
            public ImageView imgHint;
            public TextView lblHint;
            public TextView lblCountFooterTitle;
            public TextView lblCountFooter;
            public TextView lblSumFooterTitle;
            public TextView lblSumFooter;
            public TextView lblSumFooterStrike;
            public TextView lblSumWithDiscountFooter;
            public TextView lblDiscountFooterTitle;
            public TextView lblDiscountFooter;
            public TextView lblDiscountByPromoCodeFooterTitle;
            public TextView lblDiscountByPromoCodeFooter;
            public TextView lblServiceFeeFooterTitle;
            public TextView lblServiceFeeFooter;
            public TextView lblSumDeliveryFooterTitle;
            public TextView lblSumDeliveryFooter;
            public TextView lblPayFooterTitle;
            public TextView lblPayFooter;
            public RelativeLayout vBonusFooter;
            public TextView lblBonusFooterTitle;
            public TextView lblBonusFooterSum;
            public TextView lblBonusFooterSumTitle;
            public Button btnBonusReg;
            public ImageView pbBonusFooter;
            public TextView vPaddingBottom;
        }
    }
}
