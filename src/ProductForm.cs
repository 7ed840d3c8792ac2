/*
 * Shows a swipeable product card for each product in a list handed over through shared storage.
 * The user picks a quantity and modifiers, sees the price, weight and nutrition figures update,
 * and adds the item to the stored basket or saves changes to an existing basket entry. The
 * constructor reads its parameters from shared storage and intent extras. InstantiateItem builds
 * and wires each page, and SetPrimaryItem makes the visible page current: it points the adapter's
 * shared fields (product, count and the view references) at that page, then loads its modifiers.
 * UpdateSumAndCount, the switcher handlers and BtnToBasket_Click all act on those shared fields,
 * so they only ever affect the page that was last made current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.ViewPager.Widget;
using Java.IO;
using Newtonsoft.Json;
using Square.Picasso;
using Exception = System.Exception;
using Math = System.Math;
using Uri = Android.Net.Uri;

namespace LanviZa
{
    /// <summary>
    /// A pager adapter whose pages are inflated product layouts. Each page view carries its
    /// ViewHolder in Tag, and IsViewFromObject relies on InstantiateItem returning that same view.
    /// </summary>
    public class ProductForm : PagerAdapter
    {
        /// <summary>
        /// Keeps one page's position, product and view references together. It derives from
        /// Java.Lang.Object so it can be stored in a view's Tag, which is how SetPrimaryItem and
        /// UpdateImage find a page again.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {

            /// <summary>
            /// The pager index the page was built for. SetPrimaryItem compares it with the
            /// requested position, and LoadModifierAsync compares it with the current position to
            /// drop results that arrive late.
            /// </summary>
            public int Position;

            public Product product;

            public Button btnToBasket;
            public Button btnTemplate;
            public Button btnFoodInfo;
            public TextView lblCount;
            public TextView lblSumDetail;
            public TextView lblSum;
            public TextView lblWeight;
            public TextView lblFoodBelki;
            public TextView lblFoodJiry;
            public TextView lblFoodUglevody;
            public TextView lblFoodKKal;
            public TextView lblFoodBelki100;
            public TextView lblFoodJiry100;
            public TextView lblFoodUglevody100;
            public TextView lblFoodKKal100;
            public ImageView imgPhoto;
            public ImageView imgSticker;
            public Button btnPlus;
            public Button btnMinus;
            public ListView lvModifier;
            public LinearLayout llFood;
            public LinearLayout llModifier;
            public LinearLayout vSwitcherList;
            public NestedScrollView sv;
        }

        /// <summary>
        /// Must be a ProductPageForm, because CloseForm casts it to that type. It also serves as
        /// the Android context for inflating views, showing toasts and starting activities.
        /// </summary>
        private readonly Activity context;

        /// <summary>
        /// Deserialized from the shared "paramProductList" string. If deserialization fails the
        /// field stays null, Count reports zero pages, and the form is asked to close.
        /// </summary>
        private readonly List<Product> productList;
        private readonly bool isFromBasket;
        private readonly Guid basketId;
        private readonly string modifierExListStr;

        /// <summary>
        /// The product of the current primary page, assigned only by UpdateHolder; every handler
        /// that computes sums or builds basket entries reads it.
        /// </summary>
        private Product product;

        /// <summary>
        /// Index of the page last made primary, starting at -1 before any page is shown. It stops
        /// SetPrimaryItem from repeating work for the same page, marks stale modifier loads, and is
        /// passed to ProductPageForm.CloseForm.
        /// </summary>
        int position = -1;

        /// <summary>
        /// The quantity on the current page. One value serves all pages and is reset to initCount
        /// whenever a different page becomes primary.
        /// </summary>
        private int count;
        /// <summary>
        /// Kept apart from count so that swiping back to a page restores the quantity the form was
        /// opened with instead of the last edited value.
        /// </summary>
        private readonly int initCount;

        /// <summary>
        /// Total for the current page: base price times count times WeightScale, plus the charged
        /// modifier quantities. It is recomputed by UpdateSumAndCount and stored in the basket
        /// entry.
        /// </summary>
        private decimal sum;

        /// <summary>
        /// These view fields are copies of the primary page's holder references. UpdateHolder
        /// reassigns them, so they always belong to one page at a time.
        /// </summary>
        private Button btnToBasket, btnTemplate;
        private Button btnFoodInfo;
        private TextView lblCount, lblSumDetail, lblSum, lblWeight;
        private TextView lblFoodBelki, lblFoodJiry, lblFoodUglevody, lblFoodKKal;
        private TextView lblFoodBelki100, lblFoodJiry100, lblFoodUglevody100, lblFoodKKal100;
        private ImageView imgPhoto, imgSticker;
        private Button btnPlus, btnMinus;
        private ListView lvModifier;
        private LinearLayout llFood, llModifier;
        private LinearLayout vSwitcherList;
        private NestedScrollView sv;

        /// <summary>
        /// Modifier state of the basket entry being edited, read from shared "paramModifierExList".
        /// When it is set, LoadModifierAsync assigns this same list to each page's product instead
        /// of reading modifiers from the database.
        /// </summary>
        private List<ModifierEx> basketModifierExList;
        /// <summary>
        /// Lower bound for auto-shrinking switcher text, as a fraction of FontSizeSmall.
        /// BtnSwitch_Click uses the same factor to estimate how wide the shrunk text is.
        /// </summary>
        private readonly float switcherButtonTextMinScaleFactor = 0.8f;
        /// <summary>
        /// Read from intent extras. This class only tests whether both are non-null, to decide if
        /// the basket button is shown when AppType is "befit".
        /// </summary>
        private Product changeBasketProductFirst, changeBasketProductSecond;

        private ConfigExternal configExternal;

        /// <summary>
        /// Reads every parameter up front. Any failure to parse the product list or the basket
        /// modifier list ends in CloseForm, which runs while position is still -1.
        /// </summary>
        public ProductForm(Activity context, Intent intent)
        {
            this.context = context;
            configExternal = AppConfig.External;

            try
            {
                // A parse failure lands in the catch, which closes the form; productList then
                // stays null.
                productList = JsonConvert.DeserializeObject<List<Product>>(Util.GetSharedString("paramProductList"));
            }
            catch { CloseForm(); }
            finally
            {
                // Runs whether or not parsing succeeded, so the product list stored in shared
                // preferences is read only once.
                Util.RemoveKey("paramProductList");
            }

            // A missing extra becomes an empty string, which JsonConvert deserializes to null.
            // That null keeps the befit basket button hidden.
            changeBasketProductFirst = JsonConvert.DeserializeObject<Product>(intent.GetStringExtra("paramChangeBasketProductFirst") ?? string.Empty);
            changeBasketProductSecond = JsonConvert.DeserializeObject<Product>(intent.GetStringExtra("paramChangeBasketProductSecond") ?? string.Empty);

            // A missing basket id becomes Guid.Empty, so lookups by basketId then find no real
            // entry.
            basketId = new Guid(intent.GetStringExtra("paramBasketId") ?? Guid.Empty.ToString());

            // Both count and initCount come from the same extra and default to 0 when it is
            // absent.
            count = intent.GetIntExtra("paramCount", 0);
            initCount = intent.GetIntExtra("paramCount", 0);
            isFromBasket = intent.GetBooleanExtra("paramIsFromBasket", false);

            // Only when editing an existing basket entry is a saved modifier selection loaded. An
            // empty string leaves basketModifierExList null, so modifiers then come from the
            // database.
            if (isFromBasket)
            {
                modifierExListStr = Util.GetSharedString("paramModifierExList");
                if (!string.IsNullOrEmpty(modifierExListStr))
                {
                    try
                    {
                        // Only JsonSerializationException is caught here. It is reported with the
                        // raw string and the message, and then the form closes.
                        basketModifierExList = JsonConvert.DeserializeObject<List<ModifierEx>>(modifierExListStr);
                    }
                    catch (JsonSerializationException exception)
                    {
                        ApiDeliveryWorker.SendError("Ошибка десереализации List<ModifierEx>",
                            new string[] { "OnCreate", modifierExListStr, exception.Message });
                        CloseForm();
                    }
                }
            }
        }


        /// <summary>
        /// Zero pages when the product list could not be read.
        /// </summary>
        public override int Count => productList?.Count ?? 0;

        /// <summary>
        /// Builds one page: it inflates the layout, fills a ViewHolder, wires the handlers, stores
        /// the holder in the view's Tag and attaches the view to the pager. The pager can call this
        /// for neighbouring pages before the user sees them.
        /// </summary>
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            ViewHolder holder = new ViewHolder() { Position = position };

            Product product = productList[position];

            // The view is inflated without attaching to the container, because it is added
            // explicitly near the end of this method.
            View view = LayoutInflater.From(context).Inflate(Resource.Layout.include_product_form, container, false);
            Util.UtilContext = context;

            ImageButton btnBack = view.FindViewById<ImageButton>(Resource.Id.btnBack);

            TextView lblName = view.FindViewById<TextView>(Resource.Id.lblName);
            TextView lblCaption = view.FindViewById<TextView>(Resource.Id.lblCaption);

            holder.lblSumDetail = view.FindViewById<TextView>(Resource.Id.lblSumDetail);

            holder.btnMinus = view.FindViewById<Button>(Resource.Id.btnMinus);
            holder.btnPlus = view.FindViewById<Button>(Resource.Id.btnPlus);

            holder.lblCount = view.FindViewById<TextView>(Resource.Id.lblCount);
            TextView lblPortValueCaption = view.FindViewById<TextView>(Resource.Id.lblPortValueCaption);
            holder.lblSum = view.FindViewById<TextView>(Resource.Id.lblSum);
            TextView lblDescription = view.FindViewById<TextView>(Resource.Id.lblDescription);
            holder.lblWeight = view.FindViewById<TextView>(Resource.Id.lblWeight);

            holder.btnFoodInfo = view.FindViewById<Button>(Resource.Id.btnFoodInfo);
            TextView lblFoodBelkiCaption = view.FindViewById<TextView>(Resource.Id.lblFoodBelkiCaption);
            TextView lblFoodJiryCaption = view.FindViewById<TextView>(Resource.Id.lblFoodJiryCaption);
            TextView lblFoodUglevodyCaption = view.FindViewById<TextView>(Resource.Id.lblFoodUglevodyCaption);
            TextView lblFoodKKALCaption = view.FindViewById<TextView>(Resource.Id.lblFoodKKalCaption);
            holder.lblFoodBelki = view.FindViewById<TextView>(Resource.Id.lblFoodBelki);
            holder.lblFoodJiry = view.FindViewById<TextView>(Resource.Id.lblFoodJiry);
            holder.lblFoodUglevody = view.FindViewById<TextView>(Resource.Id.lblFoodUglevody);
            holder.lblFoodKKal = view.FindViewById<TextView>(Resource.Id.lblFoodKKal);
            TextView lbl100g = view.FindViewById<TextView>(Resource.Id.lbl100g);
            holder.lblFoodBelki100 = view.FindViewById<TextView>(Resource.Id.lblFoodBelki100);
            holder.lblFoodJiry100 = view.FindViewById<TextView>(Resource.Id.lblFoodJiry100);
            holder.lblFoodUglevody100 = view.FindViewById<TextView>(Resource.Id.lblFoodUglevody100);
            holder.lblFoodKKal100 = view.FindViewById<TextView>(Resource.Id.lblFoodKKal100);
            TextView lblPortion = view.FindViewById<TextView>(Resource.Id.lblPortion);

            holder.btnToBasket = view.FindViewById<Button>(Resource.Id.btnToBasket);

            holder.imgPhoto = view.FindViewById<ImageView>(Resource.Id.imgPhoto);
            holder.imgSticker = view.FindViewById<ImageView>(Resource.Id.imgSticker);

            holder.llFood = view.FindViewById<LinearLayout>(Resource.Id.llFood);
            holder.lvModifier = view.FindViewById<ListView>(Resource.Id.lvModifier);

            holder.sv = view.FindViewById<NestedScrollView>(Resource.Id.svProductForm);
            holder.sv.Tag = product.Name;
            holder.llModifier = view.FindViewById<LinearLayout>(Resource.Id.llModifier);
            holder.vSwitcherList = view.FindViewById<LinearLayout>(Resource.Id.vSwitcherList);

            RelativeLayout vSwitcherPlus = view.FindViewById<RelativeLayout>(Resource.Id.vSwitcherPlus);
            // The template toggle in the layout is never filled with data. Its text colours are
            // copied onto the switcher buttons created in LoadModifierAsync.
            holder.btnTemplate = view.FindViewById<ToggleButton>(Resource.Id.btnTemplate);

            Util.SetTextFont(AppConfig.ProductTextFont, AppConfig.ProductOnCardTextBold, new TextView[] { lblName });
            Util.SetTextFont(AppConfig.WeightOnCardTextBold, new TextView[] { holder.lblWeight });
            Util.SetTextFont(new TextView[] {
                holder.lblCount, lblPortValueCaption, lblDescription, lblFoodBelkiCaption, lblFoodJiryCaption, lblFoodUglevodyCaption, lblFoodKKALCaption,
                holder.lblFoodBelki, holder.lblFoodJiry, holder.lblFoodUglevody, holder.lblFoodKKal,
                lblPortion, holder.lblFoodBelki100, holder.lblFoodJiry100, holder.lblFoodUglevody100, holder.lblFoodKKal100, lbl100g, holder.btnToBasket  });
            Util.SetTextFont(new TextView[] { holder.btnFoodInfo });
            Util.SetTextFontBold(new TextView[] { lblCaption });
            Util.SetTextFont(AppConfig.PriceTextFont, AppConfig.PriceTextBold, new TextView[] { holder.lblSum, holder.lblSumDetail });

            // A null entry in the product list closes the form, and the page is not built.
            holder.product = productList[position];
            if (holder.product == null)
            {
                CloseForm();
                return null;
            }
            // Points the adapter fields at this new page so the UpdateSumAndCount call below
            // writes into its labels. Fields may briefly refer to a neighbouring page until
            // SetPrimaryItem reassigns them.
            UpdateHolder(holder);
            if (AppConfig.CaptionImageBG) view.FindViewById<ImageView>(Resource.Id.imgCaptionBG).Visibility = ViewStates.Visible;

            holder.lblWeight.Text = "Вес".ToUpper();
            lblFoodBelkiCaption.Text = "Белки";
            lblFoodJiryCaption.Text = "Жиры";
            lblFoodUglevodyCaption.Text = "Углеводы";
            lblFoodKKALCaption.Text = "кКал";
            lblPortion.Text = "Порция";
            lbl100g.Text = "100г";

            btnBack.Click -= delegate
            {
                CloseForm();
            };
            // The back button closes the whole form through ProductPageForm with the current
            // position.
            btnBack.Click += delegate
            {
                CloseForm();
            };
            if (!Util.IsTransparent(AppColor.BackButtonProductText)) btnBack.SetColor(AppColor.BackButtonProductText);

            holder.btnFoodInfo.Click -= delegate
            {
                holder.btnFoodInfo.SetIdentity(holder.btnFoodInfo.GetIdentity() == "1" ? "0" : "1");
                holder.llFood.SetVisible(holder.btnFoodInfo.GetIdentity() == "0", true);
            };
            // Flips the button's identity between "1" and "0". The nutrition block is visible only
            // while the identity is "0", so each tap toggles the block.
            holder.btnFoodInfo.Click += delegate
            {
                holder.btnFoodInfo.SetIdentity(holder.btnFoodInfo.GetIdentity() == "1" ? "0" : "1");
                holder.llFood.SetVisible(holder.btnFoodInfo.GetIdentity() == "0", true);
            };

            // The toggle button appears only when ViewFoodIsHidden is set. In that case the block
            // starts hidden (identity "1"); otherwise the identity is "0" and UpdateSumAndCount
            // shows the block whenever there is data.
            holder.btnFoodInfo.SetVisible(AppConfig.ViewFoodIsHidden, true);
            holder.btnFoodInfo.SetIdentity(AppConfig.ViewFoodIsHidden ? "1" : "0");

            // && binds tighter than ||. The button shows for non-befit apps that have a "basket"
            // tab, or for befit apps when both change products were passed in.
            holder.btnToBasket.SetVisible(AppConfig.External.TabList.Any(t => t == "basket") && AppConfig.AppType != "befit" || AppConfig.AppType == "befit" && changeBasketProductFirst != null && changeBasketProductSecond != null, true);
            vSwitcherPlus.SetVisible(AppConfig.AppType != "befit", true);
            // The quantity controls need both the counter area, which befit apps hide, and a
            // visible basket button.
            holder.btnMinus.SetVisible(vSwitcherPlus.IsVisible() && holder.btnToBasket.IsVisible(), true);
            holder.btnPlus.SetVisible(vSwitcherPlus.IsVisible() && holder.btnToBasket.IsVisible(), true);
            holder.lblCount.SetVisible(vSwitcherPlus.IsVisible() && holder.btnToBasket.IsVisible(), true);
            // Without the counter the basket button would sit alone at the right edge, so it is
            // centred instead.
            if (vSwitcherPlus.IsVisible() == false)
            {
                RelativeLayout.LayoutParams layoutParams = ((RelativeLayout.LayoutParams)holder.btnToBasket.LayoutParameters);
                layoutParams.RemoveRule(LayoutRules.AlignParentRight);
                layoutParams.AddRule(LayoutRules.CenterHorizontal);
            }
            // The per-100 g column and its captions follow the same rule as the counter, so befit
            // apps show only the portion totals.
            lbl100g.SetVisible(vSwitcherPlus.IsVisible(), true);
            holder.lblFoodJiry100.SetVisible(vSwitcherPlus.IsVisible(), true);
            holder.lblFoodKKal100.SetVisible(vSwitcherPlus.IsVisible(), true);
            holder.lblFoodBelki100.SetVisible(vSwitcherPlus.IsVisible(), true);
            holder.lblFoodUglevody100.SetVisible(vSwitcherPlus.IsVisible(), true);
            lblPortion.SetVisible(vSwitcherPlus.IsVisible(), true);

            holder.imgPhoto.Click -= ImgPhoto_Click;
            // Removing the method group before adding it keeps exactly one subscription. The
            // handler reads the file name from the clicked view, but the availability checks use
            // the adapter's current product.
            holder.imgPhoto.Click += ImgPhoto_Click;

            string photoFileName = DatabaseHelper.GetPhotoFileName(holder.product.Id, holder.product.ImageId, AppSettings.ImageSizeFull);
            // The photo file name is stored on the image view so the click handler can open that
            // exact file.
            holder.imgPhoto.SetIdentity(photoFileName);
            LoadImage(holder.imgPhoto, photoFileName);
            // Without a sticker image, the sticker view is hidden rather than left empty.
            if (holder.product.IsStickerImageExist) LoadSticker(holder.imgSticker, DatabaseHelper.GetPhotoFileName("stickerList", holder.product.StickerImageId, 0));
            else holder.imgSticker.SetHidden(true);

            lblDescription.Text = holder.product.Description;
            lblDescription.SetVisible(UtilShared.IsNotNull(holder.product.Description), true);

            // A null name becomes an empty string, and the trimmed name is upper-cased only when
            // ProductTextUpper says so.
            lblName.Text = UtilShared.ToUpper((holder.product.Name ?? string.Empty).Trim(), AppConfig.ProductTextUpper);

            // The caption shows when any order-type tag is not Undefined. Its text is chosen in
            // order Delivery, then SelfService, then SelfInside, so a product tagged for both
            // delivery and self service shows the delivery text.
            lblCaption.SetVisible(product.OrderTypeTagList?.Any(x => x != OrderTypeEnum.Undefined) == true, true);
            if (lblCaption.IsVisible())
            {
                if (product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.Delivery) == true) lblCaption.SetText("Доставка".ToUpper());
                else if (product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.SelfService) == true) lblCaption.SetText("С собой".ToUpper());
                else if (product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.SelfInside) == true) lblCaption.SetText(configExternal.SelfServiceInsideText.ToUpper());
            }

            // The same button adds a new item, or saves an edited one when the form was opened
            // from the basket.
            if (!isFromBasket) holder.btnToBasket.Text = "В корзину".ToUpper();
            else holder.btnToBasket.Text = "Сохранить".ToUpper();
            // Fills sum, count and nutrition labels using the shared count, which at this point
            // may still hold another page's value.
            UpdateSumAndCount();

            // One flag per page, captured by the basket button closure below to ignore repeated
            // taps.
            bool clickItem = false;
            holder.btnPlus.Click -= delegate
            {
                if (holder.btnPlus.Enabled)
                {
                    count++;
                    UpdateSumAndCount();
                }
            };
            // Plus is disabled by UpdateSumAndCount once count reaches 99, and the Enabled check
            // keeps that limit.
            holder.btnPlus.Click += delegate
            {
                if (holder.btnPlus.Enabled)
                {
                    count++;
                    UpdateSumAndCount();
                }
            };
            holder.btnMinus.Click -= delegate
            {
                if (count > 1)
                {
                    count--;
                    UpdateSumAndCount();
                }
                else if (isFromBasket)
                {
                    List<Basket> basketList = DatabaseHelper.GetBasketList();
                    int i = basketList.FindIndex(x => x.Id == basketId);
                    basketList.RemoveAt(i);

                    DatabaseHelper.SaveBasket(basketList, false);
                    Overload.RaiseEventChangeBasket(context, basketList, false);

                    context.SetResult(Result.Ok, new Intent().PutExtra("ResultFromActivity", "Product"));
                    CloseForm();
                    Util.ToastShow(string.Format("{0} удален из корзины", holder.product.Name), ToastLength.Short, context);
                }
            };
            // Above one, minus just decrements. At one, while editing from the basket, it deletes
            // the edited entry, saves the basket, raises the basket-change event, returns Ok with
            // ResultFromActivity "Product", and closes. At one in add mode, nothing happens.
            holder.btnMinus.Click += delegate
            {
                if (count > 1)
                {
                    count--;
                    UpdateSumAndCount();
                }
                else if (isFromBasket)
                {
                    List<Basket> basketList = DatabaseHelper.GetBasketList();
                    int i = basketList.FindIndex(x => x.Id == basketId);
                    basketList.RemoveAt(i);

                    DatabaseHelper.SaveBasket(basketList, false);
                    Overload.RaiseEventChangeBasket(context, basketList, false);

                    context.SetResult(Result.Ok, new Intent().PutExtra("ResultFromActivity", "Product"));
                    CloseForm();
                    Util.ToastShow(string.Format("{0} удален из корзины", holder.product.Name), ToastLength.Short, context);
                }
            };

            // Reset so the page starts able to accept a tap.
            clickItem = false;
            holder.btnToBasket.Click -= async (sender, e) =>
            {
                if (!clickItem)
                {
                    clickItem = true;
                    Exception exception = null;
                    try { BtnToBasket_Click(sender, e); } catch (Exception ex) { exception = ex; }
                    await Task.Delay(1500);
                    clickItem = false;
                    if (exception != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
                }
            };
            // Runs BtnToBasket_Click once, then ignores further taps for 1.5 seconds. Any
            // exception from the click is held until the delay ends and then rethrown with its
            // original stack trace, so the flag is cleared before the error propagates.
            holder.btnToBasket.Click += async (sender, e) =>
            {
                if (!clickItem)
                {
                    clickItem = true;

                    Exception exception = null;
                    try { BtnToBasket_Click(sender, e); } catch (Exception ex) { exception = ex; }

                    await Task.Delay(1500);
                    clickItem = false;
                    if (exception != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
                }
            };

            // In befit apps with ButtonFullWidth, the basket button is stretched across its
            // parent.
            if (AppConfig.AppType == "befit" && AppConfig.ButtonFullWidth)
            {
                RelativeLayout.LayoutParams btnToBasketLayoutParams = ((RelativeLayout.LayoutParams)holder.btnToBasket.LayoutParameters);
                btnToBasketLayoutParams.Width = ViewGroup.LayoutParams.MatchParent;
                holder.btnToBasket.LayoutParameters = btnToBasketLayoutParams;
                holder.btnToBasket.RequestLayout();
            }

            // Stops children of the scroll view from taking focus.
            holder.sv.DescendantFocusability = DescendantFocusability.BlockDescendants;

            // SetPrimaryItem and UpdateImage locate the page through this Tag.
            view.Tag = holder;
            container.JavaCast<ViewPager>().AddView(view);

            return view;
        }

        /// <summary>
        /// Opens the full-screen photo viewer only when full-screen is enabled and the current
        /// product has an image file that exists on disk. The file name comes from the tapped
        /// view's identity, and a null identity ends the handler.
        /// </summary>
        private void ImgPhoto_Click(object sender, EventArgs e)
        {
            if (AppConfig.PhotoFullscreenDisable || product.IsImageExist == false || DatabaseHelper.CheckPhoto(product.Id.ToString(), product.ImageId) == false) return;

            if (!(sender is ImageView imageView) || imageView.GetIdentity() is not { } photoFileName) return;

            Intent intent = new Intent(context, typeof(PhotoZoomActivity));
            intent.PutExtra("paramPhotoFileName", photoFileName);

            // The viewer slides in from the top and the form slides out to the bottom.
            context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.slide_in_top, Resource.Animation.slide_out_bottom).ToBundle());
        }

        /// <summary>
        /// Copies a page's product and view references into the adapter fields. It has to run
        /// before UpdateSumAndCount, RefreshSwitcherList or BtnToBasket_Click can act on that page.
        /// </summary>
        private void UpdateHolder(ViewHolder holder)
        {
            product = holder.product;

            btnToBasket = holder.btnToBasket;
            btnTemplate = holder.btnTemplate;
            btnFoodInfo = holder.btnFoodInfo;
            lblCount = holder.lblCount;
            lblSumDetail = holder.lblSumDetail;
            lblSum = holder.lblSum;
            lblWeight = holder.lblWeight;
            lblFoodBelki = holder.lblFoodBelki;
            lblFoodJiry = holder.lblFoodJiry;
            lblFoodUglevody = holder.lblFoodUglevody;
            lblFoodKKal = holder.lblFoodKKal;
            lblFoodBelki100 = holder.lblFoodBelki100;
            lblFoodJiry100 = holder.lblFoodJiry100;
            lblFoodUglevody100 = holder.lblFoodUglevody100;
            lblFoodKKal100 = holder.lblFoodKKal100;
            imgPhoto = holder.imgPhoto;
            imgSticker = holder.imgSticker;
            btnPlus = holder.btnPlus;
            btnMinus = holder.btnMinus;
            lvModifier = holder.lvModifier;
            llFood = holder.llFood;
            llModifier = holder.llModifier;
            vSwitcherList = holder.vSwitcherList;
            sv = holder.sv;
        }

        /// <summary>
        /// The pager calls this repeatedly, so the guard skips work while the same page stays
        /// primary. If the page view is not attached yet, position is left unchanged and a later
        /// call retries. When a new page is found, count goes back to initCount and the page's
        /// modifiers are reloaded. Example: swiping from page 0 to 1 sets position to 1, rebinds
        /// the fields and restores the starting quantity.
        /// </summary>
        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            base.SetPrimaryItem(container, position, @object);
            if (this.position == position || position > productList.Count) return;

            ViewHolder holder = null;
            for (int i = 0; i < container.ChildCount; i++)
                if (container.GetChildAt(i).Tag != null && container.GetChildAt(i).Tag is ViewHolder && ((ViewHolder)container.GetChildAt(i).Tag).Position == position)
                    holder = (ViewHolder)container.GetChildAt(i).Tag;
            if (holder == null) return;

            this.position = position;
            UpdateHolder(holder);

            count = initCount;
            LoadModifierAsync(holder);
        }

        /// <summary>
        /// Rebuilds the modifier section of a page. Switcher modifiers become rows of toggle
        /// buttons, one row per group, and the rest go into a ModifierListAdapter list. The method
        /// then recomputes the totals. Because it is async void, its errors do not reach
        /// SetPrimaryItem.
        /// </summary>
        private async void LoadModifierAsync(ViewHolder holder)
        {
            // The old modifier views are cleared before the await so they do not linger while data
            // loads.
            holder.llModifier.SetHidden(true);
            holder.vSwitcherList.RemoveAllViews();

            if (basketModifierExList != null) holder.product.ModifierExList = basketModifierExList;
            else holder.product.ModifierExList = await GetModifierExListAsync(holder.product.Id);
            // If the user swiped to another page during the await, that page's own load owns the
            // fields, so this stale result is dropped.
            if (position != holder.Position) return;
            // Neighbouring pages built during the await may have repointed the adapter fields.
            // Rebinding makes the code below draw into this page again.
            UpdateHolder(holder);
            holder.vSwitcherList.RemoveAllViews();

            if (holder.product.ModifierExList != null && holder.product.ModifierExList.Count > 0)
            {
                holder.product.ModifierExList.ForEach(x => x.Modifier.ModifierDefaultSumByTerminalUpdate());

                // Switchers are drawn as button rows. Groups that contain an unavailable modifier
                // are collected separately so they can be shown as a list instead.
                List<ModifierEx> productListSwitcher = holder.product.ModifierExList.Where(x => x.Type == ModifierType.Switcher).ToList();
                List<Guid> modSwitcherGroupIdUnavailable = new List<Guid>();
                if (productListSwitcher.Count > 0)
                {
                    // Sizes are given in dp and converted to pixels with the display density, so 6
                    // dp at density 3 becomes 18 px.
                    float density = context.ApplicationContext.Resources.DisplayMetrics.Density;
                    LinearLayout rowView = null;
                    LinearLayout.LayoutParams rowViewLayoutParams;
                    Guid lastGroupId = Guid.Empty;

                    // высоту значения кнопки конвертируем
                    short buttonHeight = Convert.ToInt16(AppConfig.ButtonSwitcherHeight * density);

                    // убавим отступы кнопкам, так как в группах отступы должны быть 0 для края строки
                    int paddingContainer = (int)(4 * density);

                    int padding = (int)(6 * density);
                    bool priceHidden = AppConfig.External.SwitcherModifierPriceHidden;
                    // A new row starts whenever the group id differs from the previous switcher.
                    // Members of one group must therefore be adjacent, or the group splits into
                    // several rows.
                    for (int i = 0; i < productListSwitcher.Count; i++)
                    {
                        if (lastGroupId != productListSwitcher[i].GroupId || rowView == null)
                        {
                            // One unavailable modifier removes the whole group from the rows. Each
                            // member of that group fails the same check in turn, since neither
                            // rowView nor lastGroupId moves on to the group, so its id may be
                            // added more than once.
                            if (productListSwitcher.Any(pg => pg.GroupId == productListSwitcher[i].GroupId && pg.Modifier.Unavailable))
                            {
                                modSwitcherGroupIdUnavailable.Add(productListSwitcher[i].GroupId);
                                continue;
                            }

                            int btnRowCount = productListSwitcher.Count(x => x.GroupId == productListSwitcher[i].GroupId);

                            // Each row has the group background, 4 dp of inner padding, and a
                            // bottom margin of ButtonSwitcherHeight.
                            rowView = new LinearLayout(context) { Orientation = Orientation.Horizontal };
                            rowView.Background = context.Resources.GetDrawable(Resource.Drawable.bg_switcher_group, null);
                            rowView.SetPadding(paddingContainer, paddingContainer, paddingContainer, paddingContainer);

                            rowViewLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                            rowViewLayoutParams.SetMargins(0, 0, 0, Convert.ToInt16(AppConfig.ButtonSwitcherHeight));

                            rowView.LayoutParameters = rowViewLayoutParams;
                            rowView.RequestLayout();

                            holder.vSwitcherList.AddView(rowView);
                            lastGroupId = productListSwitcher[i].GroupId;
                        }

                        ToggleButton button = new ToggleButton(context);

                        // With weight 1 for every button, the buttons in a row share its width
                        // equally.
                        LinearLayout.LayoutParams btnLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, buttonHeight);
                        // равенство кнопок по ширине
                        btnLayoutParams.Weight = 1;

                        // отступы только у кнопок (в группе 0)
                        if(rowView.ChildCount > 0) btnLayoutParams.SetMargins(Convert.ToInt16(-density), 0, 0, 0);
 
                        button.LayoutParameters = btnLayoutParams;

                        button.RequestLayout();
                        Util.SetTextFont(new TextView[] { button });

                        // Shrinks the label until it fits the button, within 0.8 to 1 times
                        // FontSizeSmall, each time the button is laid out.
                        button.AddOnLayoutChangeListener(new OnLayoutChangeListener(button.Context, AppConfig.FontSizeSmall * switcherButtonTextMinScaleFactor, AppConfig.FontSizeSmall));

                        button.Background = context.Resources.GetDrawable(Resource.Drawable.bg_switcher, null);
                        // Switcher buttons copy the template toggle's colour states, so checked
                        // and unchecked look like the layout design.
                        button.SetTextColor(holder.btnTemplate.TextColors);
                        button.SetLines(1);
                        button.SetSingleLine();
                        
                        button.SetPadding(padding, 0, padding, 0);
                        
                        // Long labels are cut in the middle, keeping both ends visible.
                        button.Ellipsize = TextUtils.TruncateAt.Middle;

                        button.Click -= BtnSwitch_Click;
                        button.Click += BtnSwitch_Click;
                        // The modifier id string is the link between a button and its ModifierEx,
                        // used by BtnSwitch_Click and RefreshSwitcherList.
                        button.SetIdentity(productListSwitcher[i].Modifier.Id.ToString());

                        string buttonText = productListSwitcher[i].Name ?? string.Empty;
                        if (AppConfig.ModifierSumVisible && priceHidden == false)
                        {
                            // The price shown is the terminal price scaled by the product's
                            // WeightScale. The suffix appears only when this value is positive and
                            // prices are enabled and not hidden, giving "Name - <price> ₽".
                            decimal modifierEx = productListSwitcher[i].Modifier.GetPriceByTerminal() * product.WeightScale;
                            if (modifierEx > 0) buttonText = string.Format("{0} - {1} {2}", buttonText, UtilShared.ToCurrencyStr(modifierEx, false), "₽".ToUpper());
                        }

                        // Both states carry the same label, so checking a button never changes its
                        // text.
                        button.TextOn = buttonText;
                        button.TextOff = buttonText;

                        rowView.AddView(button);
                    }

                    holder.vSwitcherList.RequestLayout();

                    // Sets each button's checked state from the model, which also recomputes the
                    // totals.
                    RefreshSwitcherList();
                    holder.vSwitcherList.SetVisible(true, true);
                }
                else
                    holder.vSwitcherList.SetHidden(true);

                // товар не должен иметь чекбоксы, группы которых полностью из недоступных модификаторов
                // если проверки нет, в корзину будет отправлен заказ с группой чекбоксов состоящей из недоступных модификаторов
                product.ModifierExList
                    .Where(p =>
                        p.Type == ModifierType.Switcher
                                && p.Modifier.GroupId.HasValue
                                    && modSwitcherGroupIdUnavailable.Contains(p.Modifier.GroupId.Value))
                    .ToList()
                    .ForEach(m => m.Type = ModifierType.Radio);

                // Every remaining modifier goes to the list, including switchers just turned into
                // Radio.
                List<ModifierEx> productList = product.ModifierExList.Where(x => x.Type != ModifierType.Switcher).ToList();
                // The adapter raises OnUpdateModifierSum when a modifier changes, and the handler
                // below recalculates the totals.
                holder.lvModifier.Adapter = new ModifierListAdapter(context, productList, holder.product.WeightScale, configExternal.ProductModifierGroupHidden);

                ((ModifierListAdapter)holder.lvModifier.Adapter).OnUpdateModifierSum -= new ModifierListAdapter.vUpdateModifierSum(UpdateSumAndCount);
                ((ModifierListAdapter)holder.lvModifier.Adapter).OnUpdateModifierSum += new ModifierListAdapter.vUpdateModifierSum(UpdateSumAndCount);

                // The list is given the height of all its rows.
                Util.SetListViewHeightBasedOnChildren(holder.lvModifier);

                // The modifier block appears only when the product has at least one modifier.
                holder.llModifier.SetVisible(true, true);
            }

            // Runs even when there are no modifiers, so the labels reflect the count that
            // SetPrimaryItem reset.
            UpdateSumAndCount();
        }

        /// <summary>
        /// Makes the tapped switcher the only checked one in its group. Tapping the checked one
        /// keeps it checked, so a group never ends up empty. Selected still holds the state from
        /// before the tap, so a second tap on an already selected button whose text looks truncated
        /// shows the full text in a toast.
        /// </summary>
        private void BtnSwitch_Click(object sender, EventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            if (btn.Selected)
            {
                Paint paint = new Paint();
                paint.TextSize = btn.TextSize;
                paint.SetTypeface(btn.Typeface);

                // 10 - разница между уменьаемым размером текста и его длинной
                float buttonTextWidth = paint.MeasureText(btn.Text) * switcherButtonTextMinScaleFactor + 10;
                // ширина кнопки не изменится с изменением шрифта, поэтому будет считать и 
                // необязательно обновлять его через btn.Width 
                int buttonWidth = btn.Width - btn.PaddingLeft - btn.PaddingRight;
                if (buttonTextWidth > buttonWidth) Toast.MakeText(context, btn.Text, ToastLength.Short).Show();
            }

            // Looks in the adapter's current product, which is correct because only the primary
            // page's buttons can be tapped.
            List<ModifierEx> productList = product.ModifierExList.Where(x => x.Type == ModifierType.Switcher).ToList();
            ModifierEx prod = productList.Find(x => x.Modifier.Id.ToString() == btn.GetIdentity());

            foreach (ModifierEx item in productList.Where(x => x.GroupId == prod.GroupId))
            {
                // Matching by id leaves exactly the tapped modifier checked with Count 1, and its
                // group mates unchecked with Count 0.
                item.IsChecked = item.Modifier.Id.ToString() == btn.GetIdentity();
                item.Count = item.IsChecked ? 1 : 0;
            }

            // ToggleButton flips its own Checked on a tap. Refreshing from the model overrides
            // that, so the screen matches IsChecked.
            RefreshSwitcherList();
        }

        /// <summary>
        /// Copies IsChecked from the model onto every switcher button of the current page, setting
        /// Checked, Selected and the font weight, then recomputes the totals. Any child that is not
        /// a ToggleButton is skipped.
        /// </summary>
        private void RefreshSwitcherList()
        {
            List<ModifierEx> productList = product.ModifierExList.Where(x => x.Type == ModifierType.Switcher).ToList();

            for (int i = 0; i < vSwitcherList.ChildCount; i++)
            {
                LinearLayout view = (LinearLayout)vSwitcherList.GetChildAt(i);
                for (int iChild = 0; iChild < view.ChildCount; iChild++)
                {
                    if (view.GetChildAt(iChild) is ToggleButton)
                    {
                        ModifierEx toggleModifier = productList.Find(x => x.Modifier.Id.ToString() == ((ToggleButton)view.GetChildAt(iChild)).GetIdentity());
                        ((CompoundButton)(view.GetChildAt(iChild) as ToggleButton)).Checked = toggleModifier.IsChecked;
                        (view.GetChildAt(iChild) as ToggleButton).Selected = toggleModifier.IsChecked;
                        Util.SetTextFont(toggleModifier.IsChecked, new TextView[] { (view.GetChildAt(iChild) as ToggleButton) });
                    }
                }
            }
            UpdateSumAndCount();
        }

        /// <summary>
        /// Sizes the image view to the photo's aspect ratio at the full image width, capped at
        /// heightMax, then loads the file with Picasso. For example, with a full size of 800, a
        /// 1600×1200 bitmap has ratio 1.33 and gets height 600, unless heightMax is lower.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName)
        {
            Bitmap bitmap = DatabaseHelper.GetPhoto(fileName, AppSettings.ImageSizeFull);
            float newHeight = 0;
            float heightMax = AppSettings.ImageSizeFull / AppConfig.ProductFullImageMaxHeightAspect;

            // A missing bitmap or one with zero width or height cannot give a ratio, so the view
            // uses the maximum height.
            if (bitmap != null && bitmap.Width > 0 && bitmap.Height > 0)
            {
                float width = bitmap.Width;
                float height = bitmap.Height;
                float ratio = width / height;

                newHeight = AppSettings.ImageSizeFull / ratio;
                if (newHeight > heightMax) newHeight = heightMax;
            }
            else
                newHeight = heightMax;

            ViewGroup.LayoutParams lp = imageView.LayoutParameters;
            lp.Height = (int)Math.Round(newHeight);
            imageView.LayoutParameters = lp;
            imageView.RequestLayout();

            if (AppConfig.ProductPhotoCenterCrop) imageView.SetScaleType(ImageView.ScaleType.CenterCrop);

            // A missing file skips Picasso and goes straight to the empty-photo look.
            if (DatabaseHelper.CheckPhoto(fileName) == false)
            {
                OnLoadFailed(null);
                return;
            }

            try
            {
                using (Java.IO.File file = new Java.IO.File(fileName))
                {
                    // The file is resized to the view's full width and the computed height,
                    // keeping its aspect ratio inside that box. A successful load clears the
                    // background, and a failed one calls OnLoadFailed.
                    Picasso
                        .Get()
                        .Load(file)
                        .Resize(AppSettings.ImageSizeFull, lp.Height)
                        .CenterInside()
                        .Into(imageView, () => imageView.SetBackgroundResource(Android.Resource.Color.Transparent), OnLoadFailed);
                }
            }
            catch
            {
                OnLoadFailed(null);
            }

            // Shows the empty-photo background at full width and maximum height. It builds layout
            // parameters that match the parent's type, LinearLayout or RelativeLayout.
            void OnLoadFailed(Java.Lang.Exception exception)
            {
                imageView.SetBackgroundColor(AppColor.ProductPhotoEmptyBG);
                if (imageView.Parent is LinearLayout) imageView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)heightMax);
                else imageView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)heightMax);
                imageView.RequestLayout();
            }
        }

        /// <summary>
        /// Draws the sticker cropped to a 60×60 square. A null view is ignored, so callers can pass
        /// the result of a view lookup directly.
        /// </summary>
        static void LoadSticker(ImageView imageView, string fileName)
        {
            if (imageView == null) return;
            using (Java.IO.File file = new Java.IO.File(fileName))
            {
                Picasso.Get()
                       .Load(file)
                       .CenterCrop()
                       .Resize(Convert.ToInt32(60), Convert.ToInt32(60))
                       .Into(imageView);
            }
        }

        /// <summary>
        /// Refreshes the photo or sticker on every attached page whose product has the given id. A
        /// sticker update reloads only the sticker. A photo update first resets the view to wrap
        /// content so LoadImage can size it again, then reloads the sticker if its file exists.
        /// </summary>
        public static void UpdateImage(ViewGroup vPager, Guid productId, string fileName, TabHostForm.UpdateImageProgress.KindImage kind)
        {
            for (int i = 0; i < vPager.ChildCount; i++)
                if (vPager.GetChildAt(i).Tag != null && vPager.GetChildAt(i).Tag is ViewHolder && ((ViewHolder)vPager.GetChildAt(i)?.Tag)?.product?.Id == productId)
                {
                    if (kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
                    {
                        LoadSticker(vPager.GetChildAt(i).FindViewById<ImageView>(Resource.Id.imgSticker), DatabaseHelper.GetPhotoFileName("stickerList", ((ViewHolder)vPager.GetChildAt(i).Tag).product.StickerImageId, 0));
                        continue;
                    }

                    ImageView imgProduct = vPager.GetChildAt(i).FindViewById<ImageView>(Resource.Id.imgPhoto);
                    imgProduct.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    imgProduct.RequestLayout();
                    LoadImage(imgProduct, fileName);
                    if (((ViewHolder)vPager.GetChildAt(i).Tag).product.IsStickerImageExist)
                    {
                        string stickerFileName = DatabaseHelper.GetPhotoFileName("stickerList", ((ViewHolder)vPager.GetChildAt(i).Tag).product.StickerImageId, 0);
                        if (DatabaseHelper.CheckPhoto(stickerFileName))
                        {
                            ProductListAdapter.LoadSticker(vPager.GetChildAt(i).FindViewById<ImageView>(Resource.Id.imgSticker), stickerFileName);
                        }
                    }
                }
        }

        /// <summary>
        /// Closes through the host activity and passes the current page index, which is still -1
        /// before any page has become primary.
        /// </summary>
        void CloseForm() => ((ProductPageForm)context).CloseForm(position);

        /// <summary>
        /// Pages are the views themselves, so destroying one just removes it from the pager.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => container.JavaCast<ViewPager>().RemoveView(@object as View);

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => view == @object;

        /// <summary>
        /// Fits button text to the button's width by lowering the text size in 1 sp steps between
        /// two limits given in dp, which are converted to sp once in the constructor.
        /// </summary>
        private class OnLayoutChangeListener : Java.Lang.Object, Android.Views.View.IOnLayoutChangeListener
        {
            private readonly float minTextSizeSp;
            private readonly float maxTextSizeSp;
            
            public OnLayoutChangeListener(Context context, float minTextSizeDp, float maxTextSizeDp)
            {
                this.minTextSizeSp = Util.ConvertDpToSp(minTextSizeDp, context);
                this.maxTextSizeSp = Util.ConvertDpToSp(maxTextSizeDp, context);
            }
            
            /// <summary>
            /// Each layout pass starts again from the largest size, so short text can grow back
            /// after being shrunk. For example, with limits 11.2 and 14 sp, a label too wide at
            /// every size is tried at 14, 13, 12 and 11, and stops at 11.
            /// </summary>
            public void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                if (v is not Button button) return;

                float textSize = maxTextSizeSp;
                button.SetTextSize(ComplexUnitType.Sp, textSize);

                Paint paint = new Paint()
                {
                    TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, textSize, button.Resources.DisplayMetrics)
                };
                paint.SetTypeface(button.Typeface);

                // Actual button text width
                float buttonWidth = button.Width - button.PaddingLeft - button.PaddingRight;

                // Keep recalculating while font size is bigger then minimal size and the text width
                // is bigger then button actual width
                while (paint.MeasureText(button.Text) > buttonWidth && textSize > minTextSizeSp)
                {
                    textSize = textSize - 1f;
                    paint.TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, textSize, button.Resources.DisplayMetrics);
                } 

                button.SetTextSize(ComplexUnitType.Sp, textSize);
            }
        }

        /// <summary>
        /// Валидирует модификаторы продукта
        /// </summary>
        /// <param name="modifierExList"></param>
        /// <returns></returns>
        public static (bool isValid, string message) ValidateModifiers(List<ModifierEx> modifierExList)
        {
            // A missing or empty modifier list always passes.
            if (modifierExList is null || modifierExList.Any() == false) return (true, string.Empty);

            // Running total of Count over the current group, reset after each group check and
            // after each modifier that is not in a group.
            decimal count = new decimal();
            for (int i = 0; i < modifierExList.Count; i++)
            {
                ModifierEx current = modifierExList[i];
                count += current.Count;

                ModifierEx next = i == modifierExList.Count - 1 ? null : modifierExList[i + 1];
                string message = string.Empty;

                // A group ends when the next item belongs to another group, or at the end of the
                // list. The total is then checked against the group minimum: 1 for Radio and
                // Switcher, otherwise the last item's MinAmount. Example: a Check group with
                // MinAmount 2 and counts 1 and 0 totals 1 and fails.
                if (next == null || (current.IsGroup && current.GroupId != next.GroupId))
                {
                    int minAmount = current.Type == ModifierType.Radio || current.Type == ModifierType.Switcher ? 1 : current.MinAmount;
                    if (count < minAmount)
                    {
                        message = UtilShared.ToFormat("Минимальное количество дополнений в разделе \"{0}\" {1} шт.", UtilShared.ToUpper(current.GroupName, AppConfig.FieldCaptionTextUpper), minAmount);
                        return (false, message);
                    }
                    count = new decimal();
                }

                // A modifier outside any group is checked on its own. A required Check needs at
                // least 1, and anything else needs its MinAmount.
                if (current.IsGroup == false)
                {
                    count = new decimal();
                    if (current.Count < (current.Type == ModifierType.Check && current.Required ? 1 : current.MinAmount))
                        message = UtilShared.ToFormat("Минимальное количество дополнения \"{0}\" в разделе \"{1}\" {2} шт.",
                                                      current.Modifier.Name,
                                                      UtilShared.ToUpper(current.GroupName, AppConfig.FieldCaptionTextUpper),
                                                      current.Type == ModifierType.Check && current.Required ? 1 : current.MinAmount
                                                     );
                }

                // The first failure found is returned, so the user sees one message at a time.
                if (UtilShared.IsNotNull(message)) return (false, message);
            }

            return (true, string.Empty);
        }

        /// <summary>
        /// Shows the first validation message in a dialog and reports whether the product may go to
        /// the basket.
        /// </summary>
        private bool ValidateProductForm(Product product)
        {
            (bool isValid, string message) = ValidateModifiers(product.ModifierExList);
            if (isValid == false)
            {
                new PopupSimpleDialog("Ошибка добавления", message, "OK", null, null).Show(context);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads a product's modifiers and marks the ones that cannot be sold on the active
        /// terminals: they become unavailable, with Count 0 and unchecked. When no terminal is
        /// active, nothing is marked.
        /// </summary>
        public static async Task<List<ModifierEx>> GetModifierExListAsync(Guid productId)
        {
            List<ModifierEx> productModifierList = await DatabaseHelper.GetModifierExListAsync(productId);
            if (productModifierList != null)
            {
                List<Guid> terminalIdList = AppSettings.TerminalIdActiveList;
                // Only stop-list entries with a balance of zero or less count. The list holds
                // product ids, which are matched against modifier ids.
                List<Guid> stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList)
                                                    .Where(s => s.Balance <= 0)
                                                    .Select(s => s.ProductId)
                                                    .ToList();
                if (terminalIdList?.Any() == true)
                {
                    productModifierList.ForEach(modifierEx =>
                    {
                        // A modifier is out when its id appears in the stop list at least as often
                        // as there are active terminals, or when it is prohibited on any active
                        // terminal. With two terminals, one stop entry leaves it available, and
                        // two entries make it unavailable.
                        if (modifierEx?.Modifier is not null &&
                            ((stopList != null && stopList.Count(s => s == modifierEx.Modifier.Id) >= terminalIdList.Count()) ||
                             (modifierEx.Modifier.ProhibitedToSaleOn != null && terminalIdList.Intersect(modifierEx.Modifier.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any())))
                        {
                            modifierEx.Modifier.Unavailable = true;
                            modifierEx.Count = 0;
                            modifierEx.IsChecked = false;
                        }
                    });
                }
            }

            return productModifierList;
        }

        /// <summary>
        /// Turns the current page's choices into a basket entry. It checks the order type and the
        /// modifiers, builds the selected modifier list, merges with an existing matching entry or
        /// adds a new one, checks the per-order maximum, then saves and announces the change.
        /// </summary>
        private void BtnToBasket_Click(object sender, EventArgs e)
        {
            Util.VibrateLight(context);
            string msgOrderTypeError = BasketForm.CheckOrderTypeAvailable(product);
            if(UtilShared.IsNotNull(msgOrderTypeError)) 
            { 
                Util.ToastShow(msgOrderTypeError, ToastLength.Short, context);
                return;
            }

            if (!ValidateProductForm(product)) return;

            // модификатор
            OrderItemModifier newModifierItem;
            List<OrderItemModifier> orderItemModifierList = null;

            // добавить список выбранных модификаторов
            if (product.ModifierExList != null && product.ModifierExList.Count > 0)
            {
                foreach (ModifierEx modifier in product.ModifierExList)
                {
                    if (modifier.IsChecked)
                    {
                        orderItemModifierList ??= new List<OrderItemModifier>();

                        // Each selected modifier gets a new OrderItemId. Group id and name are
                        // copied only for grouped modifiers.
                        newModifierItem = new OrderItemModifier { Id = modifier.Modifier.Id, Name = modifier.Modifier.Name, Code = modifier.Modifier.Code, Category = modifier.Modifier.Category, OrderItemId = Guid.NewGuid() };
                        if (modifier.IsGroup)
                        {
                            newModifierItem.GroupId = new Guid(modifier.Modifier.GroupId.ToString());
                            newModifierItem.GroupName = modifier.GroupName;
                        }

                        decimal modifierPrice = modifier.Modifier.GetPriceByTerminal();
                        newModifierItem.Amount = modifier.Count;
                        // Price fields are filled only for modifiers with a non-zero price, and
                        // the sum covers one product. Example: price 30, Count 3, FreeQuantity 1
                        // gives 30 × 2 = 60. Zero-price modifiers carry only their amount.
                        if (modifierPrice != 0)
                        {
                            newModifierItem.FreeQuantity = modifier.FreeQuantity;
                            newModifierItem.Price = modifierPrice;
                            newModifierItem.Sum = modifierPrice * Math.Max(0, modifier.Count - modifier.FreeQuantity);
                            if (modifier.Modifier?.VatCode is not null) newModifierItem.VatCode = modifier.Modifier.VatCode;
                        }
                        orderItemModifierList.Add(newModifierItem);
                    }
                }
            }

            // давим товар в корзину
            List<Basket> basketList = DatabaseHelper.GetBasketList();
            int findIndex = -1;
            int findIndexFromBasket = -1;

            // When editing, this is the index of the entry being edited. It is used when no other
            // entry matches.
            if (isFromBasket) findIndexFromBasket = basketList.FindIndex(x => x.Id == basketId);

            // Если не подакцизный товар, ищем добавляемый товар в корзине только по идентификатору и модификаторам
            if (product.IsExcise == false)
            {
                // Without modifiers, the match is the same product with no modifier list. Excise
                // products never match, so each one becomes a new entry.
                if (orderItemModifierList == null) findIndex = basketList.FindIndex(x => x.Product != null && x.Product.Id == product.Id && x.ModifierList == null);
                else
                {
                    // Only entries of the same product with the same number of modifiers are
                    // compared. The comparison goes position by position, so the same modifiers in
                    // another order do not match.
                    List<Basket> basketItemList = basketList.FindAll(x => x.Product != null && x.Product.Id == product.Id && x.ModifierList != null && x.ModifierList.Count == orderItemModifierList.Count);
                    foreach (Basket bas in basketItemList)
                    {
                        bool compare = true;
                        for (int i = 0; i <= bas.ModifierList.Count - 1; i++)
                            if (bas.ModifierList[i].Amount != orderItemModifierList[i].Amount ||
                                bas.ModifierList[i].Sum != orderItemModifierList[i].Sum ||
                                bas.ModifierList[i].GroupId != orderItemModifierList[i].GroupId ||
                                bas.ModifierList[i].GroupName != orderItemModifierList[i].GroupName ||
                                bas.ModifierList[i].Id != orderItemModifierList[i].Id ||
                                bas.ModifierList[i].Name != orderItemModifierList[i].Name
                                )
                            {
                                compare = false;
                                break;
                            }
                        if (compare)
                        {
                            findIndex = basketList.FindIndex(x => x.Id == bas.Id);
                            break;
                        }
                    }
                }
            }

            // если в стартовом элементе корзины нажал кнопку добавления товара, который был ранее добавлен в корзину, то обновляем корзину
            if (findIndex >= 0 && isFromBasket && basketList[findIndex].Id != basketId)
            {
                // Editing entry A into something identical to another entry B folds A's count and
                // sum into B and removes A. If B came after A, its index shifts down by one.
                // Example: A at 1 and B at 3 leave B at 2.
                count += basketList[findIndex].Count;
                sum += basketList[findIndex].Sum;

                int findRemovedIndex = basketList.FindIndex(x => x.Id == basketId);
                basketList.RemoveAt(findRemovedIndex);
                if (findIndex > findRemovedIndex) --findIndex;
            }

            // While editing with no other match, the edited entry itself is the target.
            if (findIndex == -1 && findIndexFromBasket >= 0) findIndex = findIndexFromBasket;

            // книда в корзину
            if (findIndex < 0)
            {
                // A new entry is ordered after all the existing ones.
                Basket basketItem = new Basket { Order = basketList.Count, Product = product, Count = count, Sum = sum };
                if (orderItemModifierList != null) basketItem.ModifierList = orderItemModifierList;
                basketList.Add(basketItem);
            }
            else if (count > 0)
            {
                // Adding increases the found entry's count and sum, while editing replaces them
                // with the form's values.
                if (!isFromBasket) { basketList[findIndex].Count += count; basketList[findIndex].Sum += sum; }
                else { basketList[findIndex].Count = count; basketList[findIndex].Sum = sum; }

                // The stored product and modifier list are replaced by the current selection in
                // both modes.
                basketList[findIndex].Product = product;
                basketList[findIndex].ModifierList = orderItemModifierList;
            }
            else
            {
                // A zero count on an existing entry removes it.
                basketList.RemoveAt(findIndex);
            }

            if (count > 0)
            {
                int maxCountInOrder = product.MaxCountInOrder;
                if (maxCountInOrder > 0)
                {
                    // The limit applies to the total count of this product across all entries,
                    // after the change. Exceeding it returns before saving, so the stored basket
                    // stays as it was.
                    if (basketList?.Where(b => b.Product != null && b.Product.Id == product.Id)?.Sum(b => b.Count) > maxCountInOrder)
                    {
                        Util.ToastShow(UtilShared.ToFormat("Максимальное количество {0} шт", maxCountInOrder.ToString()), ToastLength.Short, context);
                        return;
                    }
                }
            }

            // The add-to-basket event is sent only when the bonus system is active and the
            // configuration asks for it.
            if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListAddBasket) Metrica.EventAddBasket(AppSettings.OwnerPhone, product.Name, sum);

            // A failed save stops the flow with a toast, without raising the change event or
            // closing.
            if (DatabaseHelper.SaveBasket(basketList, false) == false)
            {
                Util.ToastShow("Не удалось добавить товар в корзину", ToastLength.Short, context);
                return;
            }

            // Other screens are told about the new basket contents before the confirmation toast.
            Overload.RaiseEventChangeBasket(context, basketList, false);

            if (isFromBasket) Util.ToastShow("Изменения сохранены", ToastLength.Short, context);
            else if (count > 0) Util.ToastShow(string.Format("{0} в корзине", product.Name), ToastLength.Short, context);
            else Util.ToastShow(string.Format("{0} удален из корзины", product.Name), ToastLength.Short, context);

            // Editing always closes the form, while adding closes it only when the configuration
            // asks for it.
            if (AppConfig.ProductFormCloseAfterToBasket || isFromBasket) CloseForm();
        }

        /// <summary>
        /// Recomputes sum, weight and nutrition for the current page from count and the checked
        /// modifiers, and updates the labels and the enabled state of the buttons. Every change to
        /// quantity or modifiers ends up here.
        /// </summary>
        private void UpdateSumAndCount()
        {
            // Example: price 200, count 2 and WeightScale 1 give a base sum of 400.
            sum = product.GetPriceByTerminal() * count * product.WeightScale;

            decimal weight = product.Weight * product.WeightScale * count;
            decimal fiber = product.FiberFullAmount * product.WeightScale * count;
            decimal fat = product.FatFullAmount * product.WeightScale * count;
            decimal carbohydrate = product.CarbohydrateFullAmount * product.WeightScale * count;
            decimal energy = product.EnergyFullAmount * product.WeightScale * count;

            decimal sumbase = sum;
            if (product.ModifierExList != null && product.ModifierExList.Count > 0)
            {
                foreach (ModifierEx modifier in product.ModifierExList)
                {
                    if (modifier.IsChecked)
                    {
                        decimal modifierSum = 0;
                        // Only quantities above FreeQuantity are charged, for each of the count
                        // items. Continuing the example, a checked modifier priced 30 with Count 2
                        // and FreeQuantity 1 adds 30 × 1 × 2 = 60, making the sum 460.
                        if (modifier.Count > modifier.FreeQuantity)
                            modifierSum = (modifier.Count - modifier.FreeQuantity) * modifier.Modifier.GetPriceByTerminal() * product.WeightScale * count;

                        // Modifier weight and nutrition include free units, since they scale with
                        // Count rather than the charged quantity.
                        decimal modifierWeight = modifier.Modifier.Weight * product.WeightScale * modifier.Count * count;

                        sum += modifierSum;
                        weight += modifierWeight;
                        fiber += modifier.Modifier.FiberFullAmount * product.WeightScale * modifier.Count * count;
                        fat += modifier.Modifier.FatFullAmount * product.WeightScale * modifier.Count * count;
                        carbohydrate += modifier.Modifier.CarbohydrateFullAmount * product.WeightScale * modifier.Count * count;
                        energy += modifier.Modifier.EnergyFullAmount * product.WeightScale * modifier.Count * count;
                    }
                }
            }
             
            decimal foodFiber;
            decimal foodFat;
            decimal foodCarbohydrate;
            decimal foodEnergy;
            // Per-100 values depend on the measure. For kilograms, litres or no measure: fat 30
            // over weight 0.3 gives 30 / 0.3 / 10 = 10. For the other measures: fat 30 over weight
            // 300 gives 30 × 100 / 300 = 10. A zero weight or amount gives 0 instead of dividing.
            if (product.MeasureType is null or MeasureTypeEnum.Kilogram or MeasureTypeEnum.Liter)
            {
                foodFiber = fiber == decimal.Zero || weight == decimal.Zero ? 0 : Math.Round(fiber / weight / 10, 1);
                foodFat = fat == decimal.Zero || weight == decimal.Zero ? 0 : Math.Round(fat / weight / 10, 1);
                foodCarbohydrate = carbohydrate == decimal.Zero || weight == decimal.Zero ? 0 : Math.Round(carbohydrate / weight / 10, 1);
                foodEnergy = energy == decimal.Zero || weight == decimal.Zero ? 0 : Math.Round(energy / weight / 10, 1);
            }
            else
            {
                foodFiber = fiber == decimal.Zero || weight == decimal.Zero ? 0 : Math.Round(fiber * 100 / weight, 1);
                foodFat = fat == decimal.Zero || weight == decimal.Zero ? 0 : Math.Round(fat * 100 / weight, 1);
                foodCarbohydrate = carbohydrate == decimal.Zero || weight == decimal.Zero ? 0 : Math.Round(carbohydrate * 100 / weight, 1);
                foodEnergy = energy == decimal.Zero || weight == decimal.Zero ? 0 : Math.Round(energy * 100 / weight, 1);
            }

            fiber = Math.Round(fiber, 1);
            fat = Math.Round(fat, 1);
            carbohydrate = Math.Round(carbohydrate, 1);
            energy = Math.Round(energy, 1);

            // Whole number, with no decimal part.
            lblCount.SetText(count.ToString("0"));

            lblSum.SetText(UtilShared.ToCurrencyStr(sum, true));

            // The modifier part is whatever the sum holds beyond the base price, 60 in the
            // example. With it the detail line reads "400 + 60". The line is hidden when the
            // product is free or no modifier adds cost.
            decimal productModifierSum = sum - product.GetPriceByTerminal() * count * product.WeightScale;
            if (product.GetPriceByTerminal() == 0 || productModifierSum == 0) lblSumDetail.SetHidden(true);
            else
            {
                lblSumDetail.SetVisible(true, true);
                lblSumDetail.SetText(string.Format("{0} + {1}", UtilShared.ToCurrencyStr(sumbase, false), UtilShared.ToCurrencyStr(productModifierSum, false)));
            }

            // Plus stops at 99. Minus stays enabled at 1 only while editing, because a tap then
            // deletes the basket entry.
            btnPlus.SetEnabled(count < 99);
            btnMinus.SetEnabled(count > 1 || isFromBasket);

            // Zero weight hides the label. Otherwise it is shown only when weight display is on
            // and the product does not hide its weight.
            if (weight == 0) lblWeight.SetHidden(true);
            else
            {
                lblWeight.SetVisible(AppConfig.WeightVisible && product.WeightHidden == false, true);
                if (product.MeasureType != null)
                {
                    // Rounds to three decimals, drops trailing zeros and a dangling separator, and
                    // turns a comma into a period. For example, 1.500 becomes "1.5" and 2.000
                    // becomes "2".
                    string weightFormat = Math.Round(weight, 3).ToString("0.000").TrimEnd('0').TrimEnd('0').TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.');
                    switch (product.MeasureType)
                    {
                        case MeasureTypeEnum.Undefined:
                        case MeasureTypeEnum.Gram:
                            lblWeight.SetText(string.Format("{0} {1} {2}", "Вес", weightFormat, "г"));
                            break;
                        case MeasureTypeEnum.Kilogram:
                            lblWeight.SetText(string.Format("{0} {1} {2}", "Вес", weightFormat, "кг"));
                            break;
                        case MeasureTypeEnum.Milliliter:
                            lblWeight.SetText(string.Format("{0} {1} {2}", "Объем", weightFormat, "мл"));
                            break;
                        case MeasureTypeEnum.Liter:
                            lblWeight.SetText(string.Format("{0} {1} {2}", "Объем", weightFormat, "л"));
                            break;
                    }
                }
                else
                {
                    // Without a measure type the weight is treated as kilograms. Values below 1
                    // are shown in grams, so 0.35 reads "350 г" and 1.25 reads "1.25 кг".
                    if (weight >= 1) lblWeight.SetText(string.Format("{0} {1} {2}", "Вес", Math.Round(weight, 3).ToString("0.000").TrimEnd('0').TrimEnd('0').TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'), "кг"));
                    else lblWeight.SetText(string.Format("{0} {1} {2}", "Вес", Math.Round(weight * 1000).ToString("0"), "г"));
                }
            }

            // When all per-100 values are zero, both the nutrition block and its toggle button are
            // hidden.
            if (foodFiber == 0 && foodFat == 0 && foodCarbohydrate == 0 && foodEnergy == 0)
            {
                llFood.SetHidden(true);
                btnFoodInfo.SetHidden(true);
            }
            else
            {
                // The block follows the toggle's identity, so a block the user has hidden stays
                // hidden while values change.
                llFood.SetVisible(btnFoodInfo.GetIdentity() == "0", true);
                btnFoodInfo.SetVisible(AppConfig.ViewFoodIsHidden, true);
                // Per-100 values are written with one decimal, without a trailing zero, and with a
                // period as separator, so 10.0 reads "10".
                lblFoodBelki100.SetText(foodFiber.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                lblFoodJiry100.SetText(foodFat.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                lblFoodUglevody100.SetText(foodCarbohydrate.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                lblFoodKKal100.SetText(foodEnergy.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                // Portion totals are written only when positive, so a zero total leaves the
                // label's previous text in place.
                if (fiber > 0) lblFoodBelki.SetText(fiber.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                if (fat > 0) lblFoodJiry.SetText(fat.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                if (carbohydrate > 0) lblFoodUglevody.SetText(carbohydrate.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                if (energy > 0) lblFoodKKal.SetText(energy.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
            }
        }
    }
}
