/*
 * Turns in-memory product and news lists into Android list rows. ProductListAdapter inflates each
 * ProductListItem row once, caches its child views in a ViewHolder kept in the row's Tag, then on
 * every bind fills it either as a per-category nutrition footer or as a product card. The card's
 * price button and feedback icon store the row position in their Tag, and the click handlers turn
 * that position back into a product before raising OnBasketClick or OnFeedbackClick. Sizes are
 * worked out once in the constructor from AppConfig, screen density and the enclosing tab bar.
 * Static helpers load local photo files through Picasso, and NewsListAdapter reuses them for its
 * simpler rows, which it rebinds without a holder.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Linq;
using Android.Database;
using Android.Text;
using Android.Graphics.Drawables;
using Square.Picasso;
using Android.Media;
using Java.IO;
using Android.Animation;
using ZXing.Mobile;
using Color = Android.Graphics.Color;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using ImageView = Android.Widget.ImageView;

namespace LanviZa
{
    /// <summary>
    /// Each row is one of two kinds, chosen by ProductEx.Kind: a category footer or a product card.
    /// ListView reuses row views, so a view bound as one kind can come back as the other, and the
    /// bind code must set again every property the other kind may have changed.
    /// </summary>
    public class ProductListAdapter : BaseAdapter<ProductEx>
    {
        public delegate void vBasketClick(Product product, Int32 position);

        /// <summary>
        /// Raised with the tapped row's product and position after BasketClick reads the position
        /// back from the price button's Tag.
        /// </summary>
        public event vBasketClick OnBasketClick;

        public delegate void vnFeedbackClick(Product product, Int32 position);

        /// <summary>
        /// Can only fire when the adapter was built with isShowFeedback true, because only then is
        /// FeedbackClick attached to the icon.
        /// </summary>
        public event vnFeedbackClick OnFeedbackClick;

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag in Xamarin.Android holds Java objects.
        /// Storing it there lets a recycled row skip every FindViewById lookup.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public RelativeLayout vCard;
            public TextView lblCategory;
            public ImageView imgPhoto;
            public LinearLayout vSticker;
            public ImageView imgSticker;
            public TextView lblName;
            public TextView lblDescription;
            public TextView lblWeight;
            public TextView lblOrderTypeTag;
            public Button btnPrice;
            public TextView lblUnavailable;
            public ImageView imgFeedback;
            public LinearLayout vCardFooterByCategory;
            public TextView lblFooterTitle;
            public TextView lblFooterKkalTitle;
            public TextView lblFooterKkal;
            public TextView lblFooterBelkiTitle;
            public TextView lblFooterBelki;
            public TextView lblFooterJiryTitle;
            public TextView lblFooterJiry;
            public TextView lblFooterUglevodyTitle;
            public TextView lblFooterUglevody;
            public TextView lblSelector;
            public TextView vPaddingBottom;
            public TextView separator;
        }

        /// <summary>
        /// Holds the caller's list by reference, not a copy. Changes made through GetSource or the
        /// original list appear after NotifyDataSetChanged, and list indexes are the row positions
        /// used everywhere below.
        /// </summary>
        private readonly List<ProductEx> items;
        /// <summary>
        /// A value of -1 means no size was given. LoadImage then falls back to the dimension
        /// resources, and as a layout size -1 equals MATCH_PARENT.
        /// </summary>
        private readonly Int32 imageWidth;
        private readonly Int32 imageHeight;
        /// <summary>
        /// Pixel height given to both the card and the selector overlay, so the overlay covers the
        /// whole card.
        /// </summary>
        private readonly Int32 cardHeight;
        private readonly Boolean isPageGroupVisible;
        /// <summary>
        /// True when the configuration hides the list basket button or the tab list has no "menu"
        /// tab. The price button is then disabled and shown as a plain price.
        /// </summary>
        private readonly Boolean isHideBasketButton;
        private readonly Boolean isShowFeedback;
        private readonly float density;
        private readonly String selfServiceInsideText;
        /// <summary>
        /// Measured height in pixels of the enclosing tab bar, or 0 if none is found. It becomes
        /// the bottom margin under the last row.
        /// </summary>
        private readonly Int32 tabWidgetHeight;

        public ProductListAdapter(Activity context, List<ProductEx> items, Boolean isPageGroupVisible = false, Boolean isShowFeedback = false, Int32 imageWidth = -1, Int32 imageHeight = -1)
        {
            this.items = items;
            this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;
            this.isPageGroupVisible = isPageGroupVisible;
            this.isShowFeedback = isShowFeedback;

            // Scale factor that turns the dp values from AppConfig into pixels, for example 10 dp
            // at density 2 gives 20 px.
            density = context.Resources.DisplayMetrics.Density;
            // With no explicit image height, the card is photo height plus both margins in dp,
            // scaled. For example (100 + 8 + 8) * 2 = 232 px. An explicit height is already in
            // pixels, so only the margins are scaled: 300 + (8 + 8) * 2 = 332 px.
            if (imageHeight == -1)
                cardHeight = (Int32)((AppConfig.ListItemPhotoHeight + AppConfig.ListItemPhotoMarginTop + AppConfig.ListItemPhotoMarginBottom) * density);
            else
                cardHeight = imageHeight + (Int32)((AppConfig.ListItemPhotoMarginTop + AppConfig.ListItemPhotoMarginBottom) * density);

            var config = AppConfig.External;
            isHideBasketButton = config.ButtonProductListToBasketHidden || !config.TabList.Any(t => t == "menu");

            selfServiceInsideText = AppConfig.External.SelfServiceInsideText;

            tabWidgetHeight = 0;
            // Walks up the chain of parent activities until it reaches the TabHostForm that owns
            // the tab bar.
            if (context.Parent != null)
            {
                var parent = context.Parent;
                while (!(parent is TabHostForm))
                {
                    parent = parent.Parent;
                    // Leaving the constructor here keeps tabWidgetHeight at 0. All other fields
                    // are already assigned by this point.
                    if (parent == null)
                        return;
                }

                var tabHost = (TabHost)((TabHostForm)parent).FindViewById(Android.Resource.Id.TabHost);
                // Reads whatever height the tab widget had measured at construction time. A
                // missing tab host or widget gives 0.
                tabWidgetHeight = tabHost?.TabWidget?.MeasuredHeight ?? 0;
            }
        }

        /// <summary>
        /// The id is just the position, so ids do not stay tied to a product when the list changes.
        /// </summary>
        public override long GetItemId(Int32 position)
        {
            return position;
        }

        public override ProductEx this[Int32 position]
        {
            get { return items[position]; }
        }
        public override Int32 Count
        {
            get { return items.Count; }
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns the live backing list, not a copy.
        /// </summary>
        public List<ProductEx> GetSource()
        {
            return items;
        }

        /// <summary>
        /// Works in two phases. A new row is inflated and gets all the setup that depends only on
        /// configuration. Then every call, fresh or recycled, binds the data for this position.
        /// </summary>
        public override View GetView(Int32 position, View convertView, ViewGroup parent)
        {
            ViewHolder holder = null;

            if (convertView == null)
            {
                holder = new ViewHolder();

                // Inflating with a null root drops the layout params of the XML root, and the
                // card's params are set explicitly further down.
                convertView = ((LayoutInflater)parent.Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.ProductListItem, null);
                holder.vCard = convertView.FindViewById<RelativeLayout>(Resource.Id.vCard);
                holder.lblCategory = convertView.FindViewById<TextView>(Resource.Id.lblCategory);
                holder.imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.imgPhoto);
                holder.vSticker = convertView.FindViewById<LinearLayout>(Resource.Id.vSticker);
                holder.imgSticker = convertView.FindViewById<ImageView>(Resource.Id.imgSticker);
                holder.lblName = convertView.FindViewById<TextView>(Resource.Id.lblCaption);
                Util.SetTextFont(AppConfig.ProductTextBold, AppConfig.ProductTextFont, holder.lblName);
                // Caps the name at two lines: a setting of 3 gives 2, 1 stays 1, and 0 or less
                // keeps the layout's own limit.
                if (AppConfig.ProductTextMaxLines > 0)
                    holder.lblName.SetMaxLines(AppConfig.ProductTextMaxLines > 2 ? 2 : AppConfig.ProductTextMaxLines);
                holder.lblDescription = convertView.FindViewById<TextView>(Resource.Id.lblDescription);
                holder.lblDescription.SetTextColor(AppColor.DescriptionText);
                holder.lblWeight = convertView.FindViewById<TextView>(Resource.Id.lblWeight);
                holder.lblOrderTypeTag = convertView.FindViewById<TextView>(Resource.Id.lblOrderTypeTag);
                Util.SetTextFontBold(holder.lblOrderTypeTag);
                holder.btnPrice = convertView.FindViewById<Button>(Resource.Id.btnPrice);
                // Removing the handler before adding it keeps the button at one subscription, so
                // one tap raises one event.
                holder.btnPrice.Click -= BasketClick;
                holder.btnPrice.Click += BasketClick;
                holder.lblUnavailable = convertView.FindViewById<TextView>(Resource.Id.lblUnavailable);
                // Fixed at creation, since this text never depends on the product.
                holder.lblUnavailable.SetText("Нет в наличии".ToUpper());
                Util.SetTextFontBold(holder.lblUnavailable);

                holder.imgFeedback = convertView.FindViewById<ImageView>(Resource.Id.imgFeedback);
                // The icon's visibility and its handler are set once per row view, from a flag
                // that does not change for the adapter's lifetime.
                holder.imgFeedback.SetVisible(isShowFeedback, true);
                if (isShowFeedback)
                {
                    holder.imgFeedback.Click -= FeedbackClick;
                    holder.imgFeedback.Click += FeedbackClick;
                }

                holder.lblSelector = convertView.FindViewById<TextView>(Resource.Id.lblSelector);
                holder.vCardFooterByCategory = convertView.FindViewById<LinearLayout>(Resource.Id.vCardFooterByCategory);
                holder.lblFooterTitle = convertView.FindViewById<TextView>(Resource.Id.lblFooterTitle);
                holder.lblFooterKkalTitle = convertView.FindViewById<TextView>(Resource.Id.lblFooterKkalTitle);
                holder.lblFooterKkal = convertView.FindViewById<TextView>(Resource.Id.lblFooterKkal);
                holder.lblFooterBelkiTitle = convertView.FindViewById<TextView>(Resource.Id.lblFooterBelkiTitle);
                holder.lblFooterBelki = convertView.FindViewById<TextView>(Resource.Id.lblFooterBelki);
                holder.lblFooterJiryTitle = convertView.FindViewById<TextView>(Resource.Id.lblFooterJiryTitle);
                holder.lblFooterJiry = convertView.FindViewById<TextView>(Resource.Id.lblFooterJiry);
                holder.lblFooterUglevodyTitle = convertView.FindViewById<TextView>(Resource.Id.lblFooterUglevodyTitle);
                holder.lblFooterUglevody = convertView.FindViewById<TextView>(Resource.Id.lblFooterUglevody);
                holder.vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.vPaddingBottom);

                holder.separator = convertView.FindViewById<TextView>(Resource.Id.separator);

                Util.SetTextFont(AppConfig.ProductTextFont, AppConfig.ProductCategoryTextBold, holder.lblCategory);
                Util.SetTextFont(AppConfig.PriceTextBold, holder.btnPrice);
                Util.SetTextFont(AppConfig.WeightTextBold, holder.lblWeight);
                Util.SetTextFont(holder.lblDescription);
                Util.SetTextFont(holder.lblFooterTitle, holder.lblFooterKkalTitle, holder.lblFooterKkal, holder.lblFooterBelkiTitle, holder.lblFooterBelki, holder.lblFooterJiryTitle, holder.lblFooterJiry, holder.lblFooterUglevodyTitle, holder.lblFooterUglevody);

                // In full-width photo mode the image fills the card. Every text view and the
                // feedback icon are hidden, and only the price button stays visible.
                if (AppConfig.ListItemPhotoWidthFullScreen)
                {
                    // With the default -1 sizes these params mean MATCH_PARENT in both directions.
                    // Margins are zeroed so the photo reaches the card's edges.
                    RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(imageWidth, imageHeight);
                    layoutParams.SetMargins(0, 0, 0, 0);
                    holder.imgPhoto.LayoutParameters = layoutParams;

                    holder.lblName.SetHidden(true);
                    holder.lblDescription.SetHidden(true);
                    holder.btnPrice.SetHidden(false);
                    holder.lblUnavailable.SetHidden(true);
                    holder.lblWeight.SetHidden(true);
                    holder.lblOrderTypeTag.SetHidden(true);
                    holder.imgFeedback.SetHidden(true);
                }
                else
                {
                    holder.btnPrice.SetVisible(true, false);
                    if (holder.btnPrice.IsVisible())
                    {
                        holder.btnPrice.SetEnabled(!isHideBasketButton);
                        if (isHideBasketButton)
                            holder.btnPrice.SetTextColor(AppColor.Price);
                        // An enabled button gets the configured padding plus 5 dp. For example,
                        // horizontal 10 at density 2 gives 30 px. A disabled one gets no
                        // horizontal padding and 10 dp vertical, so it reads as a plain label.
                        var paddingX = (Int32)((holder.btnPrice.IsEnabled() ? AppConfig.ButtonListCellHorizontalPadding + 5 : 0) * density);
                        var paddingY = (Int32)((holder.btnPrice.IsEnabled() ? AppConfig.ButtonListCellVerticalPadding + 5 : 10) * density);
                        if (!holder.btnPrice.IsEnabled())
                        {
                            // The disabled button's minimum width shrinks by the same horizontal
                            // amount that was removed from its padding, for example 30 px at the
                            // settings above.
                            Int32 minWidth = (Int32)(holder.btnPrice.MinWidth - (AppConfig.ButtonListCellHorizontalPadding + 5) * density);
                            holder.btnPrice.SetMinWidth(minWidth);
                            holder.btnPrice.SetMinimumWidth(minWidth);
                        }
                        holder.btnPrice.SetPadding(paddingX, paddingY, paddingX, paddingY);
                        holder.lblWeight.SetVisible(AppConfig.WeightVisible, true);
                    }
                    else
                    {
                        holder.lblUnavailable.SetHidden(true);
                        holder.lblWeight.SetHidden(true);
                        holder.lblOrderTypeTag.SetHidden(true);
                    }
                }

                // "right" aligns the sticker's right edge with the photo's right edge. Any other
                // value removes that rule, which matters because the params object is shared with
                // the inflated layout.
                var layoutParamsSticker = (RelativeLayout.LayoutParams)holder.vSticker.LayoutParameters;
                if (AppConfig.ListItemStickerHorizontalAlign == "right")
                    layoutParamsSticker.AddRule(LayoutRules.AlignRight, holder.imgPhoto.Id);
                else
                    layoutParamsSticker.RemoveRule(LayoutRules.AlignRight);
                holder.vSticker.LayoutParameters = layoutParamsSticker;

                // -1 is MATCH_PARENT, so the card takes the full row width and the computed
                // cardHeight.
                holder.vCard.LayoutParameters = new LinearLayout.LayoutParams(-1, cardHeight);
                holder.lblSelector.LayoutParameters = new RelativeLayout.LayoutParams(-1, cardHeight);
                holder.lblSelector.RequestLayout();
                holder.imgPhoto.RequestLayout();
                holder.vCard.RequestLayout();
                holder.lblSelector.RequestLayout();

                convertView.Tag = holder;
            }
            else
                holder = (ViewHolder)convertView.Tag;

            // Bind phase. It runs for every call, so each property set in one branch has to be
            // reset in the other.
            var entry = items[position];

            // Footer rows hide the product card and the category header and show the daily
            // nutrition totals carried in the entry's Product.
            if (entry.Kind == ProductEx.ItemType.FooterByCategory)
            {
                holder.vCard.SetHidden(true);
                holder.lblCategory.SetHidden(true);

                holder.vCardFooterByCategory.SetVisible(true, true);

                Util.SetTextFontBold(AppConfig.FontSizeSmall, holder.lblFooterTitle);
                Util.SetTextFont(AppConfig.FontSizeMedium, holder.lblFooterKkal, holder.lblFooterBelki, holder.lblFooterJiry, holder.lblFooterUglevody);
                Util.SetTextFont(AppConfig.FontSizeButtonListCell, holder.lblFooterKkalTitle, holder.lblFooterBelkiTitle, holder.lblFooterJiryTitle, holder.lblFooterUglevodyTitle);

                Util.SetTextColor(AppColor.ProductListFooterByCategoryFoodText, holder.lblFooterTitle, holder.lblFooterKkal, holder.lblFooterKkalTitle, holder.lblFooterBelki,
                    holder.lblFooterBelkiTitle, holder.lblFooterJiry, holder.lblFooterJiryTitle, holder.lblFooterUglevody, holder.lblFooterUglevodyTitle);

                holder.lblFooterTitle.SetText("За день");
                holder.lblFooterKkalTitle.SetText("кКал");
                holder.lblFooterBelkiTitle.SetText("Белки");
                holder.lblFooterJiryTitle.SetText("Жиры");
                holder.lblFooterUglevodyTitle.SetText("Углеводы");
                // Zero shows as "-". Otherwise one decimal is kept and a trailing zero and
                // separator are stripped, so 12.0 becomes "12" and 12.5 stays "12.5". A comma
                // decimal from the current culture, as in "12,5", becomes "12.5".
                holder.lblFooterKkal.SetText(entry.Product.EnergyFullAmount.Equals(0) ? "-" : entry.Product.EnergyFullAmount.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',','.'));
                holder.lblFooterBelki.SetText(entry.Product.FiberFullAmount.Equals(0) ? "-" : entry.Product.FiberFullAmount.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                holder.lblFooterJiry.SetText(entry.Product.FatFullAmount.Equals(0) ? "-" : entry.Product.FatFullAmount.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                holder.lblFooterUglevody.SetText(entry.Product.CarbohydrateFullAmount.Equals(0) ? "-" : entry.Product.CarbohydrateFullAmount.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                holder.separator.SetHidden(true);
            }
            else
            {
                // Undoes what a footer bind may have left on this recycled view.
                holder.vCard.Visibility = ViewStates.Visible;
                holder.vCardFooterByCategory.Visibility = ViewStates.Gone;

                holder.vCard.SetIdentity(entry.Product.Key);

                // BasketClick reads this position back, so the Tag has to be refreshed on every
                // bind of a reused button.
                holder.btnPrice.Tag = position;

                holder.btnPrice.SetText((entry.Product.WithModifierSwitcher || entry.Product.OpenCardBeforeBasket ? "Выбрать" : "В корзину").ToUpper());
                // Unavailable products are dimmed to 70% opacity, and the unavailable label is
                // shown for them.
                holder.vCard.Alpha = entry.Product.Unavailable ? 0.7f : 1;
                holder.lblUnavailable.SetVisible(entry.Product.Unavailable, true);
                if (isShowFeedback)
                {
                    holder.imgFeedback.SetVisible(!entry.Product.Unavailable, false);
                    holder.imgFeedback.Tag = position;
                }
                // The selector overlay is shown only on available products, because it follows the
                // unavailable label's visibility.
                holder.lblSelector.SetVisible(!holder.lblUnavailable.IsVisible(), true);

                holder = (ViewHolder)convertView.Tag;

                holder.imgPhoto.Tag = entry.Product.Name;

                // Cancels any load still pending for this recycled ImageView, so a photo from an
                // earlier row cannot land on this one.
                Picasso.Get().CancelRequest(holder.imgPhoto);
                if (entry.Product.IsImageExist)
                {
                    // A product flagged as having an image can still lack the local file. In that
                    // case it gets the default list photo.
                    string filename = DatabaseHelper.GetPhotoFileName(entry.Product.Id, entry.Product.ImageId, 0);
                    if (DatabaseHelper.CheckPhoto(filename))
                        LoadImage(holder.imgPhoto, filename, imageWidth, imageHeight);
                    else
                    {
                        // Resets the scale type, because a LoadImage call on an earlier bind may
                        // have left CenterCrop on this reused view.
                        if (AppConfig.ListItemPhotoCenterCrop)
                            holder.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                        holder.imgPhoto.SetImageResource(Resource.Mipmap.DefaultPhotoList);
                    }
                }
                else
                {
                    holder.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                    holder.imgPhoto.SetImageResource(Resource.Mipmap.DefaultPhotoList);
                }

                holder.imgSticker.SetVisible(entry.Product.IsStickerImageExist, true);
                if (entry.Product.IsStickerImageExist)
                {
                    // Sticker files are looked up under the "stickerList" name with the sticker
                    // image id, and a sticker loads only if its file is on disk.
                    string filename = DatabaseHelper.GetPhotoFileName("stickerList", entry.Product.StickerImageId, 0);
                    if (DatabaseHelper.CheckPhoto(filename))
                        LoadSticker(holder.imgSticker, filename);
                }

                // A null name stays null whether or not upper case is configured.
                holder.lblName.Text = AppConfig.ProductTextUpper ? entry.Product.Name?.ToUpper() : entry.Product.Name;

                if (!string.IsNullOrEmpty(entry.Product.Description))
                {
                    holder.lblDescription.Visibility = ViewStates.Visible;
                    holder.lblDescription.EllipsizedText(entry.Product.Description);
                }
                else
                    holder.lblDescription.Visibility = ViewStates.Gone;

                // Only the first product of each group shows the group name as a header. Center
                // alignment is checked against ProductCategoryAlignHorizontal, while right
                // alignment is checked against ListItemCaptionTextAlign.
                if (entry.IsFirstInGroup)
                {
                    holder.lblCategory.Visibility = ViewStates.Visible;
                    holder.lblCategory.Text = entry.Product.ParentGroupName;
                    if (AppConfig.CategoryTextUpper)
                        holder.lblCategory.Text = holder.lblCategory.Text?.ToUpper();
                    if (AppConfig.ProductCategoryAlignHorizontal.ToLower() == "center")
                        holder.lblCategory.Gravity = GravityFlags.CenterHorizontal;
                    else if (AppConfig.ListItemCaptionTextAlign.ToLower() == "right")
                        holder.lblCategory.Gravity = GravityFlags.Right;
                    else
                        holder.lblCategory.Gravity = GravityFlags.Left;
                }
                else
                {
                    holder.lblCategory.Visibility = ViewStates.Gone;
                }

                holder.btnPrice.SetVisible(!entry.Product.Unavailable, false);
                // The shown price is base price plus the default modifier sum, times the weight
                // scale. For example (200 + 50) * 1 = 250, and with "от " added when the price
                // depends on modifiers and the prefix is not hidden.
                string price = UtilShared.ToCurrencyStr((entry.Product.PriceByTerminalCalc + entry.Product.ModifierDefaultSumByTerminalCalc) * entry.Product.WeightScale, true);
                holder.btnPrice.SetText((entry.Product.IsPriceModifier && !AppConfig.ProductPricePrefixHidden ? "от " : String.Empty) + price);
                // A tag shows only when some order type other than All is listed. If several are
                // listed, Delivery wins over SelfService, which wins over SelfInside.
                if (entry.Product.OrderTypeTagList?.Any(x => x != OrderTypeEnum.All) == true)
                {
                    if (entry.Product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.Delivery) == true)
                        holder.lblOrderTypeTag.SetText("Доставка".ToUpper());
                    else if (entry.Product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.SelfService) == true)
                        holder.lblOrderTypeTag.SetText("С собой".ToUpper());
                    else if (entry.Product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.SelfInside) == true)
                        holder.lblOrderTypeTag.SetText(selfServiceInsideText.ToUpper());
                    holder.lblOrderTypeTag.SetVisible(true, true);
                }
                else
                    holder.lblOrderTypeTag.SetHidden(true);
                // Weight is hidden when an order-type tag is showing, when it is empty, or when it
                // starts with "0 ". Otherwise its visibility follows the global and per-product
                // settings.
                if (holder.lblOrderTypeTag.IsVisible() || string.IsNullOrEmpty(entry.Product.WeightWithModifier) || entry.Product.WeightWithModifier.Length < 1 || (entry.Product.WeightWithModifier[0] == '0' && entry.Product.WeightWithModifier[1] == ' '))
                    holder.lblWeight.SetHidden(true);
                else
                {
                    holder.lblWeight.SetVisible(AppConfig.WeightVisible && !entry.Product.WeightHidden, true);
                    holder.lblWeight.Text = entry.Product.WeightWithModifier;
                }

                // Separators go only between products of the same group, never above the first row
                // or a group header.
                holder.separator.SetVisible(AppConfig.ListItemSeparatorShow && !entry.IsFirstInGroup && position > 0, true);
            }

            // Only the last row shows the bottom padding view, with a margin equal to the tab bar
            // height. Every other row hides it, which also clears it from a recycled last row.
            if (position == items.Count - 1)
            {
                LinearLayout.LayoutParams layoutParams = (LinearLayout.LayoutParams)holder.vPaddingBottom.LayoutParameters;
                layoutParams.BottomMargin = tabWidgetHeight;
                holder.vPaddingBottom.LayoutParameters = layoutParams;
                holder.vPaddingBottom.SetVisible(true, true);
            }
            else
                holder.vPaddingBottom.SetHidden(true);

            return convertView;
        }

        /// <summary>
        /// Maps ListItemPhotoRoundType to a placeholder rounded on the matching side. Any unknown
        /// value, including an empty one, gets the fully rounded placeholder.
        /// </summary>
        public static Int32 GetListPhotoEmptyDrawable()
        {
            switch (AppConfig.ListItemPhotoRoundType)
            {
                case "left": return Resource.Drawable.DefaultPhotoListRoundLeft;
                case "right": return Resource.Drawable.DefaultPhotoListRoundRight;
                case "top": return Resource.Drawable.DefaultPhotoListRoundTop;
                case "bottom": return Resource.Drawable.DefaultPhotoListRoundBottom;
                default: return Resource.Drawable.DefaultPhotoListRound;
            }
        }


        /// <summary>
        /// Decodes a local file through Picasso, resized to the given pixel size, and loads it into
        /// the view asynchronously. A null view is ignored.
        /// </summary>
        public static void LoadImage(ImageView imageView, String fileName, Int32 width = -1, Int32 height = -1)
        {
            if (imageView == null)
                return;
            // A size of -1 falls back to the ListItemPhotoWidth and ListItemPhotoHeight dimension
            // resources, which is how NewsListAdapter calls it.
            if (width == -1)
                width = (Int32)(imageView.Context.Resources.GetDimension(Resource.Dimension.ListItemPhotoWidth));
            if (height == -1)
                height = (Int32)(imageView.Context.Resources.GetDimension(Resource.Dimension.ListItemPhotoHeight));

            // Sets the view's scale type only when cropping is configured. Callers reset it for
            // placeholders.
            if (AppConfig.ListItemPhotoCenterCrop)
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);

            // A positive corner radius adds a RoundTransform with the configured radius and side.
            // Crop or inside fitting is chosen the same way with or without rounding.
            if (AppConfig.ListItemPhotoRound > 0)
            {
                if (AppConfig.ListItemPhotoCenterCrop)
                    Picasso.Get().Load(new Java.IO.File(fileName))
                        .CenterCrop()
                        .Resize(width, height)
                        .Transform(new RoundTransform(AppConfig.ListItemPhotoRound, AppConfig.ListItemPhotoRoundType))
                        .Into(imageView);
                else
                    Picasso.Get().Load(new Java.IO.File(fileName))
                        .CenterInside()
                        .Resize(width, height)
                        .Transform(new RoundTransform(AppConfig.ListItemPhotoRound, AppConfig.ListItemPhotoRoundType))
                        .Into(imageView);
            }
            else
            {
                if (AppConfig.ListItemPhotoCenterCrop)
                    Picasso.Get().Load(new Java.IO.File(fileName))
                        .CenterCrop()
                        .Resize(width, height)
                        .Into(imageView);
                else
                    Picasso.Get().Load(new Java.IO.File(fileName))
                        .CenterInside()
                        .Resize(width, height)
                        .Into(imageView);
            }
        }

        /// <summary>
        /// Skips views with no parent, then loads the sticker file at a fixed 60 by 60 pixels,
        /// center-cropped.
        /// </summary>
        public static void LoadSticker(ImageView imageView, String fileName)
        {
            if (imageView?.Parent == null)
                return;

            Picasso.Get().Load(new Java.IO.File(fileName))
                .CenterCrop()
                .Resize(60, 60)
                .Into(imageView);
        }

        /// <summary>
        /// Resolves the row from the sender's Tag, accepting a Button or a LinearLayout. If neither
        /// is the sender, position stays -1 and no event is raised.
        /// </summary>
        private void BasketClick(object sender, EventArgs e)
        {
            int position = -1;
            if (sender is Button button)
                position = Convert.ToInt16(button.Tag);
            else if (sender is LinearLayout layout)
                position = Convert.ToInt16(layout.Tag);
            if (position == -1)
                return;
            ProductEx productEx = items[position];
            OnBasketClick?.Invoke(productEx.Product, position);
        }

        void end(Button button)
        {
            button.LayoutParameters.Width = Convert.ToInt32(button.Width * 0.5f);
            button.RequestLayout();
            button.Text = "+1";
        }

        /// <summary>
        /// The sender is the feedback ImageView, whose Tag was set to the row position during
        /// binding.
        /// </summary>
        private void FeedbackClick(object sender, EventArgs e)
        {
            int position = -1;
            var imageView = (ImageView)sender;
            position = Convert.ToInt16(imageView.Tag);
            if (position == -1)
                return;
            ProductEx productEx = items[position];
            OnFeedbackClick?.Invoke(productEx.Product, position);
        }
    }


    /// <summary>
    /// Binds news items to NewsListItem rows. It looks up child views on every call instead of
    /// caching them, and it uses ProductListAdapter's photo helpers.
    /// </summary>
    public class NewsListAdapter : BaseAdapter<News>
    {
        private readonly List<News> items;
        /// <summary>
        /// Kept so rows can be inflated with this activity's LayoutInflater.
        /// </summary>
        private Activity context;

        public NewsListAdapter(Activity context, List<News> items)
        {
            this.context = context;
            this.items = items;
        }

        public override long GetItemId(Int32 position)
        {
            return position;
        }

        public override News this[Int32 position]
        {
            get { return items[position]; }
        }
        public override Int32 Count
        {
            get { return items.Count; }
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// Recycles convertView when one is given. Every field is set again on each call, so no
        /// state from the previous item remains.
        /// </summary>
        public override View GetView(Int32 position, View convertView, ViewGroup parent)
        {
            News item = items[position];
            var view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.NewsListItem, null);

            TextView lblName = view.FindViewById<TextView>(Resource.Id.lblCaption);
            TextView lblDate = view.FindViewById<TextView>(Resource.Id.lblDate);
            TextView lblDescription = view.FindViewById<TextView>(Resource.Id.lblDescription);
            ImageView imgPhoto = view.FindViewById<ImageView>(Resource.Id.imgPhoto);

            // Clears the old bitmap and shows the rounded placeholder before any load starts, so a
            // reused row never shows another item's photo while it waits.
            imgPhoto.SetImageBitmap(null);
            imgPhoto.SetBackgroundResource(ProductListAdapter.GetListPhotoEmptyDrawable());

            // Cancels a load still pending for this reused view before maybe starting a new one.
            Picasso.Get().CancelRequest(imgPhoto);
            if (item.IsImageExist)
                ProductListAdapter.LoadImage(imgPhoto, DatabaseHelper.GetPhotoFileName("news", item.ImageId.Value, AppSettings.ImageSizeSmall));
            else
                imgPhoto.SetBackgroundResource(ProductListAdapter.GetListPhotoEmptyDrawable());

            Util.SetTextFont(false, AppConfig.ProductTextFont, lblName);
            Util.SetTextFont(lblDate, lblDescription);

            lblName.Text = item.Name;
            lblDate.Text = item.Date;
            lblDescription.Text = item.Description;

            // The bottom padding shows only on the last row, and separators appear on every row
            // after the first when configured.
            view.FindViewById<TextView>(Resource.Id.vPaddingBottom).SetVisible(position == items.Count - 1, true);
            view.FindViewById<TextView>(Resource.Id.separator).SetVisible(AppConfig.ListItemSeparatorShow && position > 0, true);

            return view;
        }
    }
}
