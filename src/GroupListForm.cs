/*
 * Runs the main menu screen: a title bar with region and order-type buttons, a horizontal strip of
 * departments, a paged strip of marketing actions, and then either a grid of group cells or a flat
 * product list with a floating row of category tabs. OnCreate binds the views and calls
 * OnCreateActivity, which subscribes to AppDelegate.Sender events and calls LoadFormAsync.
 * LoadFormAsync loads and filters departments, builds the strip and picks the active department
 * through ChangeDepartmentAsync; that call reloads data through LoadDataSourceAsync, which ends in
 * SetAdapter to rebuild the views. Events that arrive while the form is stopped are kept as flags,
 * and image updates are queued; OnResumeForm replays them. Three CancellationTokenSource fields
 * drive the action auto-slide, the delayed re-centring of the department strip, and the short lock
 * that follows a category tab tap.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Views.Animations;
using Android.Graphics.Drawables;
using Android.Content.PM;
using AndroidX.ViewPager.Widget;
using Square.Picasso;
using Java.IO;
using Android.Net;

namespace LanviZa
{
 /// <summary>
 /// SingleTop makes a relaunch reuse an instance that is already on top of the task instead of
 /// creating a new one. The activity can run on its own or inside a GroupListActivityGroup tab.
 /// </summary>
 [Activity(Name = "com.melvanor.dm.gallator.GroupListForm"
,Label = "Меню"
    ,LaunchMode = LaunchMode.SingleTop
    ,ScreenOrientation = ScreenOrientation.Portrait
)]
 public class GroupListForm : Activity
   {
       /// <summary>
       /// Holds the 500 ms window that follows a category tab tap. StartTimer creates it and
       /// CancelTimer cancels it and sets it to null. While the window is open, isManualScroll
       /// stays true, so scroll events do not move the tab highlight.
       /// </summary>
       private CancellationTokenSource timer;

        /// <summary>
        /// A Space inside the list header view. Its Top plus the first row's offset gives the Y
        /// position of the floating category tabs while the list header is still on screen.
        /// </summary>
        Android.Widget.Space stickyViewSpace;

       /// <summary>
       /// Text and background colours of the selected category tab. SetGroupProductAdapter sets
       /// them, either from the configured tab colours or by shading the header background.
       /// </summary>
       Android.Graphics.Color productListHeaderButtonSelectBG;
       Android.Graphics.Color productListHeaderButtonSelectText;
       /// <summary>
       /// Set when the matching AppDelegate event arrives while isFormVisible is false. The
       /// IsNeeded handlers set each flag to !isFormVisible, and OnResumeForm replays every flag
       /// that is still set.
       /// </summary>
       public bool isUpdateAuth = false;

       /// <summary>
       /// True from SubscribeEvent or OnResumeForm until OnStopForm runs. The event handlers read
       /// it to choose between running the update on the UI thread now and deferring it.
       /// </summary>
       bool isFormVisible = false;
       bool isAppInitFinish = false;
       bool isUpdateImage = false;
       bool isChangeOrderType = false;
       bool isChangeDepartment = false;
       bool isUpdateRegion = false;

       /// <summary>
       /// Image updates received while the form is stopped. OnResumeForm applies them through
       /// UpdateResumeImageList, and OnStopForm empties the list when the form stops.
       /// </summary>
       readonly List<TabHostForm.UpdateImageProgress> updateImageList = new List<TabHostForm.UpdateImageProgress>();

       /// <summary>
       /// Pixels per dp, used to turn AppConfig dp sizes into pixels. screenWidth is the display
       /// width in pixels.
       /// </summary>
       float density;
       float screenWidth;

       /// <summary>
       /// Blocks a second child screen from opening on repeated taps. Each opener sets it before
       /// starting the child, and OnResume clears it when the user comes back.
       /// </summary>
       bool isChildFormVisible = false;

       ConfigExternal configExternal;
       /// <summary>
       /// Data for the current department. regionList is filled on the first ShowRegion call and
       /// reused afterwards.
       /// </summary>
       List<Group> groupList = null;
       List<ProductEx> productExList = null;
       List<MarketingAction> actionList = null;
       List<Group> departmentList = null;
       List<string> regionList = null;

       TextView lblDepartment;
       TextView lblDepartmentMarginTop;
       /// <summary>
       /// These three margins start in dp. The one-time block in SetDepartmentAdapter multiplies
       /// them by density, so they hold pixels after that. Running that block again would scale
       /// them twice.
       /// </summary>
       float departmentHMargin = 16;
       float departmentVMargin = 10;
       float departmentItemMargin = 16;
       /// <summary>
       /// The active department's image is drawn 1.2 times wider and taller than the others. The
       /// item width sum in SetDepartmentAdapter allows for this.
       /// </summary>
       float departmentItemSelectScale = 1.2f;
       float departmentItemCount = 0;
       float departmentItemWidth = 0;
       float departmentItemHeightAspect = 0;
       int widthImage = 0;
       int heightImage = 0;
       int widthSelectImage = 0;
       int heightSelectImage = 0;
       /// <summary>
       /// The base height is built once from the title label, the spacer, the vertical margin and
       /// the selected image height. Each rebuild copies it into vDepartmentViewHeight and then
       /// adds the first item's label height.
       /// </summary>
       float vDepartmentViewBaseHeight = 0;
       float vDepartmentViewHeight = 0;
       LinearLayout svDepartmentContent = null;
       /// <summary>
       /// While true, lvProduct_Scroll does not change the selected category tab.
       /// </summary>
       bool isManualScroll = false;

       /// <summary>
       /// Ratio of the action photo width (with the larger right margin) to the width with
       /// symmetric margins. It is passed to ActionPageAdapter.
       /// </summary>
       float scale = 0.9f;
       int groupViewCount = 0;
       int actionPhotoWidth = 0;
       int actionPhotoHeight = 0;
       int actionViewHeight = 0;
       int actionViewIndicatorHeight = 0;
       int actionMarginRight = 0;
       int vActionViewHeight = 0;
       /// <summary>
       /// List index targeted by the last category tab tap, or -1 after lvProduct_Scroll has synced
       /// the tabs.
       /// </summary>
       int newPosition = -1;

       /// <summary>
       /// Corner radius used for the selected category tab background shape.
       /// </summary>
       int productListHeaderButtonRadius = 100;

       TextView vBusyShadow;
       Button btnRegion;
       Button btnOrderType;

       Button btnDepartment;
       ImageView imgLogo;
       LinearLayout vGroup;
       LinearLayout vHeader;
       LinearLayout vActionView;
       LinearLayout vActionIndicator;
       LinearLayout svContentView;

       LinearLayout vProductHeaderContent;
       LinearLayout vOrderTypeContent;
       LinearLayout vDepartmentContainer;

       CustomViewPager vpAction;

       RelativeLayout vTitle;
       RelativeLayout vDepartment;
       RelativeLayout vBusy;
       RelativeLayout btnSearch;
       RelativeLayout vOrderType;

       ImageView pbBusy;

       ScrollView svBase;
       ListView lvProduct;
       HorizontalScrollView vProductHeader;
       CustomHorizontalScrollView svDepartment;

       /// <summary>
       /// The hosting activity group, or null when the activity runs on its own.
       /// </summary>
       GroupListActivityGroup parent;
       Activity context;

       protected override void OnCreate(Bundle savedInstanceState)
      {
          base.OnCreate (savedInstanceState);

           // When embedded, context becomes the group's parent (the tab host activity). Dialogs,
           // toasts, intents and Util.UtilContext then use that activity rather than this embedded
           // one.
           if (this.Parent != null)
           {
               parent = this.Parent as GroupListActivityGroup;
               context = parent.Parent;
           }
           else
           {
               context = this;
           }

           SetContentView (Resource.Layout.GroupListForm);

           Util.UtilContext = context;
           configExternal = AppConfig.External;

           vTitle = FindViewById<RelativeLayout>(Resource.Id.vTitle);
           svBase = FindViewById<ScrollView> (Resource.Id.svBase);
           svContentView = FindViewById<LinearLayout> (Resource.Id.svContentView);
           vOrderType = FindViewById<RelativeLayout> (Resource.Id.vOrderType);
           vOrderTypeContent = FindViewById<LinearLayout> (Resource.Id.vOrderTypeContent);
           vpAction = (CustomViewPager)FindViewById (Resource.Id.vpAction);
           vHeader = FindViewById<LinearLayout> (Resource.Id.vHeader);
           vActionView =  FindViewById<LinearLayout> (Resource.Id.vActionView);
           vProductHeader = FindViewById<HorizontalScrollView> (Resource.Id.vProductHeader);
           vProductHeaderContent = FindViewById<LinearLayout> (Resource.Id.vProductHeaderContent);
           vActionIndicator = FindViewById<LinearLayout> (Resource.Id.vActionIndicator);
           vGroup = FindViewById<LinearLayout> (Resource.Id.vGroup);
           lvProduct = FindViewById<ListView> (Resource.Id.lvProduct);
           imgLogo = FindViewById<ImageView> (Resource.Id.imgLogo);
           btnRegion = FindViewById<Button> (Resource.Id.btnRegion);
           btnOrderType = FindViewById<Button> (Resource.Id.btnOrderType);
           vDepartment = FindViewById<RelativeLayout> (Resource.Id.vDepartment);
           lblDepartment = FindViewById<TextView> (Resource.Id.lblDepartment);
           lblDepartmentMarginTop = FindViewById<TextView> (Resource.Id.lblDepartmentMarginTop);
           btnDepartment = FindViewById<Button> (Resource.Id.btnDepartment);
           vDepartmentContainer = FindViewById<LinearLayout> (Resource.Id.vDepartmentContainer);
           vBusy = FindViewById<RelativeLayout> (Resource.Id.vBusy);
           vBusyShadow = FindViewById<TextView> (Resource.Id.vBusyShadow);
           pbBusy = FindViewById<ImageView> (Resource.Id.pbBusy);
           btnSearch = FindViewById<RelativeLayout>(Resource.Id.btnSearch);
           ImageView btnSearchIcon = FindViewById<ImageView> (Resource.Id.btnSearchIcon);

           Overload.SetColor (pbBusy, AppColor.FormText);

           // Post defers the code until after layout, so the tab widget's MeasuredHeight is known.
           // The search button's bottom margin grows by that height so the button sits above the
           // tab bar. The height is 0 when no tab host is found.
           btnSearch.Post(() =>
           {
               int height = Parent?.Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;

               RelativeLayout.LayoutParams lparams = (RelativeLayout.LayoutParams)btnSearch.LayoutParameters;
               lparams.BottomMargin += height;
               btnSearch.LayoutParameters = lparams;
           });

            // Local functions serve as click handlers. Removing each one before adding it keeps a
            // single subscription if this code runs again.
            void btnOrderType_Click(object sender, EventArgs e)
           {
               ShowOrderTypeForm();
           };

            // The flag is set before the child activity starts, so a second tap is ignored until
            // OnResume clears it.
            void vSearch_Click(object sender, EventArgs e)
           {
               if(isChildFormVisible)
               {
                   return;
               }

               isChildFormVisible = true;

               var newIntent = new Intent(context, typeof(ProductSearchForm));
               parent.StartChildActivity(typeof(ProductSearchForm).Name, newIntent);
           };

           Util.SetTextFont(btnRegion);

           // GetCompoundDrawables returns left, top, right and bottom. Index 2 is the region
           // button's trailing arrow and index 0 is the order-type button's leading icon. Both are
           // tinted to the title button text colour and set back on the button.
           Drawable dDownArrow = btnRegion.GetCompoundDrawables()[2];
           Overload.SetColor(dDownArrow, AppColor.ButtonOnTitleText);
           btnRegion.SetCompoundDrawables(null, null, dDownArrow, null);

           Drawable dVendor = btnOrderType.GetCompoundDrawables()[0];
           Overload.SetColor(dVendor, AppColor.ButtonOnTitleText);
           btnOrderType.SetCompoundDrawables(dVendor, null, null, null);

           if (AppConfig.CaptionImageBG)
           {
               FindViewById<ImageView>(Resource.Id.imgCaptionImageBG).Visibility = ViewStates.Visible;
           }

           density = ApplicationContext.Resources.DisplayMetrics.Density;
           screenWidth = ApplicationContext.Resources.DisplayMetrics.WidthPixels;

           vProductHeader.SetBackgroundColor(Android.Graphics.Color.Rgb(AppColor.ListItemBG.R, AppColor.ListItemBG.G, AppColor.ListItemBG.B));

           // The logo shows only when the config enables it, when the region and order-type
           // buttons are not both present, and when there is no department strip. It is then
           // placed left if the order-type button is used, right if the region button is used, and
           // centred otherwise.
           imgLogo.SetVisible(AppConfig.LogoVisible && (!AppSettings.IsRegionMulty || !configExternal.OrderTypeRequired) && !AppSettings.IsDepartmentMulty);
           if (imgLogo.IsVisible())
           {
               var logoParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
               logoParams.RemoveRule(LayoutRules.AlignParentLeft);
               logoParams.RemoveRule(LayoutRules.AlignParentRight);
               if (configExternal.OrderTypeRequired)
               {
                   logoParams.AddRule(LayoutRules.AlignParentLeft);
               }
               else
               if (AppSettings.IsRegionMulty)
               {
                   logoParams.AddRule(LayoutRules.AlignParentRight);
               }
               else
               {
                   logoParams.AddRule(LayoutRules.CenterHorizontal);
               }
               imgLogo.LayoutParameters = logoParams;
               imgLogo.RequestLayout();
           }

           // The title bar is hidden when its only possible content would be missing: a single
           // region, no order type, and the department strip carrying its own title.
           if (!AppSettings.IsRegionMulty && AppSettings.IsDepartmentMulty && !configExternal.OrderTypeRequired)
           {
               vTitle.SetHidden(true);
           }

           btnOrderType.Click -= btnOrderType_Click;
           btnOrderType.Click += btnOrderType_Click;
           // The order-type overlay and the search button start hidden. StopProgress shows search
           // after the first data load unless SearchButtonHidden is set.
           vOrderType.SetHidden(true);

           btnRegion.Click -= ShowRegion;
           btnRegion.Click += ShowRegion;

           // The search icon uses the floating button text colour, or the selected button text
           // colour when that first colour is transparent.
           btnSearchIcon.SetColor( Util.IsTransparent(AppColor.FloatingButtonText)? AppColor.ButtonSelectText : AppColor.FloatingButtonText);
           btnSearch.Click -= vSearch_Click;
           btnSearch.Click += vSearch_Click;
           btnSearch.SetHidden(true);

           OnCreateActivity();
       }

       void RegionSetVisible(bool isVisible = true)
       {
           btnRegion.SetVisible(isVisible);
       }

       void OrderTypeSetVisible(bool isVisible = true)
       {
           btnOrderType.SetVisible(isVisible);
       }

       /// <summary>
       /// Puts a new OrderTypeForm in the overlay container and shows the overlay. The container is
       /// cleared before the new form is added, so AddressListFormCallback and
       /// TerminalListFormCallback can read the form at child 0. Closing the form empties the
       /// container and hides the overlay again.
       /// </summary>
       public void ShowOrderTypeForm()
       {
           vOrderType.BringToFront();
           vOrderType.SetVisible();

           var newView = new OrderTypeForm(parent);
           newView.InitView();

            void delWorkForm()
           {
               vOrderTypeContent.RemoveAllViews();
               newView?.Dispose();
               newView = null;
               vOrderType.SetHidden();
           };
            newView.OnClose -= delWorkForm;
            newView.OnClose += delWorkForm;

           // Selection clears the form view's own children and disposes it. Emptying the container
           // and hiding the overlay are left to delWorkForm when the form closes.
           Action<OrderTypeEnum> orderTypeSelected = (orderType) =>
           {
               newView.RemoveAllViews();
               newView.Dispose();
               newView = null;
           };
           newView.OnSelect -= orderTypeSelected;
           newView.OnSelect += orderTypeSelected;

           if(vOrderTypeContent.ChildCount > 0)
           {
               for(int i = 0; i < vOrderTypeContent.ChildCount; i++)
               {
                   OrderTypeForm oldView = vOrderTypeContent.GetChildAt(i) as OrderTypeForm;
                   if (oldView.OnClose != null)
                   {
                       oldView.OnClose -= delWorkForm;
                   }

                   if (oldView.OnSelect != null)
                   {
                       oldView.OnSelect -= orderTypeSelected;
                   }
               }

               vOrderTypeContent.RemoveAllViews();
           }

           vOrderTypeContent.AddView(newView);
       }

       /// <summary>
       /// Passes the result of the address list activity to the order-type form in the overlay.
       /// Nothing happens when no form is shown or child 0 is not an OrderTypeForm.
       /// </summary>
       public void AddressListFormCallback(Intent data)
       {
           if(vOrderTypeContent.ChildCount > 0)
           {
               OrderTypeForm formView = vOrderTypeContent.GetChildAt(0) as OrderTypeForm;
               if (formView != null)
               {
                   formView?.AddressListFormCallback(data);
               }
           }
       }

       public void TerminalListFormCallback(Intent data)
       {
           if(vOrderTypeContent.ChildCount > 0)
           {
               OrderTypeForm formView = vOrderTypeContent.GetChildAt(0) as OrderTypeForm;
               if (formView != null)
               {
                   formView?.TerminalListFormCallback(data);
               }
           }
       }

       /// <summary>
       /// Builds the distinct region list from the city list once and caches it. Nothing is shown
       /// when there are no regions. The current region is preselected, and FindIndex gives -1 when
       /// the current region is missing from the list.
       /// </summary>
       private async void ShowRegion(object sender, EventArgs e)
       {
           if(regionList == null)
           {
               regionList = (await DatabaseHelper.GetCityListAsync())?.Select(x => x.Region)?.Distinct()?.ToList();
           }

           if(regionList == null || regionList.Count == 0)
           {
               return;
           }

           int regionIndex = regionList.FindIndex(x => x == AppSettings.Region);

           PopupMenuListDialog popup = new PopupMenuListDialog(
               "Выберите регион",
               regionList,
               regionIndex)
           { ShowCancel = true };

            // Closes the activities open in every tab, shows the new region on the button, and
            // calls ChangeRegionAsync. That call saves the region, clears the basket and raises
            // the region event, which ChangeRegionIfNeeded answers by reloading the form.
            async void region_OnClickItem(string region)
           {
               (parent.Parent as TabHostForm).FinishAllActivityByTabs(null);
               Overload.SetText( btnRegion, region);
               await ChangeRegionAsync(region);
           }

           // Ignores an out-of-range index and a pick of the current region. When a basket tab
           // exists and the basket has items, a confirm dialog comes first, because the change
           // clears the basket.
           void region_OnButtonClick(int index)
           {
               if (regionList == null || index > regionList.Count - 1)
               {
                   return;
               }

               if (regionList[index] == AppSettings.Region)
               {
                   return;
               }

               if (AppConfig.External.TabList.Any(x => x == "basket") && DatabaseHelper.GetBasketCount() > 0)
               {
                   PopupSimpleDialog alert = new PopupSimpleDialog("Выберите регион", "При смене региона корзина будет очищена. Вы хотите продолжить?", "OK", "Отмена");
                   alert.OkClick += () => region_OnClickItem(regionList[index]);
                   context.RunOnUiThread(() => alert.Show(context));
                   return;
               }

               region_OnClickItem(regionList[index]);
           }

           popup.OnButtonClick -= region_OnButtonClick;
           popup.OnButtonClick += region_OnButtonClick;

           context.RunOnUiThread(() => popup.Show(context));
       }

       /// <summary>
       /// Scrolls the product list so that productExList[position] sits just below the floating
       /// tabs. A target more than 10 rows from the first visible row is first reached with an
       /// instant jump to 10 rows short of it. For example, first visible 3 and target 40 jump to
       /// 30, and then the smooth scroll covers the last 10 rows.
       /// </summary>
       public void ScrollToProductPosition(int position)
       {
           if (lvProduct == null || lvProduct.Adapter == null || productExList == null || position < 0 || productExList.Count < position)
           {
               return;
           }

            isManualScroll = true;

            // This local newPosition hides the field of the same name, so a call from here leaves
            // the field that lvProduct_Scroll checks unchanged.
            int newPosition = position;
            int setIndex = -1;

            if (( newPosition - lvProduct.FirstVisiblePosition) > 10)
            {
                setIndex = newPosition - 10;
            }
            else if((lvProduct.FirstVisiblePosition - newPosition) > 10)
            {
                setIndex = newPosition + 10;
            }

            if (setIndex >= 0)
            {
                lvProduct.SetSelection ( setIndex);
            }

            DeterminedScrollTo(lvProduct, newPosition, vProductHeader.Height);

            // isManualScroll is cleared as soon as the smooth scroll starts. Later scroll events
            // can therefore re-sync the tabs, unlike a tab tap, which holds the flag for 500 ms.
            isManualScroll = false;

       }

       /// <summary>
       /// Returns the visible content to the top: the product list in list mode, or the scroll view
       /// of the group grid otherwise.
       /// </summary>
       public void ScrollToTop()
       {
            if (lvProduct.IsVisible())
            {
               ScrollToProductPosition (0);
            }
            else
            {
               svBase.SmoothScrollTo (0, 0);
            }
       }

       /// <summary>
       /// Repeats SmoothScrollToPositionFromTop every 100 ms until the first visible position
       /// equals index, for at most 10 attempts. The target is index + 1 because position 0 of the
       /// list is the header view, so productExList[5] is at list position 6. The offset keeps the
       /// row below the floating tabs.
       /// </summary>
       public static void DeterminedScrollTo(ListView listView, int index, int offset, int attempts = 0)
        {
            if(listView.FirstVisiblePosition != index && attempts < 10)
            {
                attempts++;

                // Run the scroll
                listView.SmoothScrollToPositionFromTop(index + 1, offset, 150);

                // Verify our work after enough time to scroll
                listView.PostDelayed(() => DeterminedScrollTo(listView, index, offset, attempts), 100);
                return;
            }
            else
            if(index == 0)
            {
                listView.SetSelection (0);
            }
        }

       /// <summary>
       /// Standalone, the activity finishes itself. Embedded, it finishes the whole tab host
       /// activity. LoadFormAsync calls this when the region has no departments.
       /// </summary>
       void CloseForm()
       {
           if(parent == null)
           {
               Finish ();
           }
           else
           {
               TabHostForm tf = parent.Parent as TabHostForm;
               if(tf != null)
               {
                   tf.Finish ();
               }
           }
       }

       /// <summary>
       /// Brings the busy overlay to the front. The spinner is hidden while the order-type overlay
       /// is open, so only the optional shadow shows then. Search stays hidden until StopProgress.
       /// </summary>
       void StartProgress(bool isShadow = true)
       {
          vBusy.BringToFront ();
          pbBusy.SetVisible( !vOrderType.IsVisible());
          if(pbBusy.IsVisible())
           {
               Overload.StartProgressBar (pbBusy);
           }

          vBusyShadow.SetVisible (isShadow);
          vBusy.SetVisible ();
          btnSearch.SetHidden(true);
       }

       /// <summary>
       /// Hides the busy overlay, stops the spinner if it was running, and shows search unless the
       /// config hides it.
       /// </summary>
       void StopProgress()
       {
           vBusy.SetHidden ();
           if(pbBusy.IsVisible())
           {
               Overload.StopProgressBar (pbBusy);
           }
           btnSearch.SetVisible(!configExternal.SearchButtonHidden);
       }

       protected override void OnResume()
       {
           base.OnResume ();

           if(AppConfig.LogoVisible && imgLogo.IsVisible())
           {
               imgLogo.StartAnimation(AnimationUtils.LoadAnimation(context, Resource.Animation.anim_fade_in));
           }

           // Coming back from any child screen clears the guard set when that screen was opened.
           isChildFormVisible = false;

           OnResumeForm();
       }

       protected override void OnStop()
       {
           base.OnStop ();

           OnStopForm ();
       }

       /// <summary>
       /// Applies a freshly downloaded image to the view that shows item id, chosen by image kind.
       /// Department and action images go to their own helpers. Group and product images are only
       /// updated when the item is in the current list.
       /// </summary>
       public void UpdateImage(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
       {
           if(kind == TabHostForm.UpdateImageProgress.KindImage.Department)
           {
               SetDepartmentImage(id, fileName);
           }
           else
           if(kind == TabHostForm.UpdateImageProgress.KindImage.MarketingActionSmall)
           {
               SetActionImage(id, fileName);
           }
           else
           if(kind == TabHostForm.UpdateImageProgress.KindImage.Group)
           {
               if(groupList != null && groupList.Count > 0)
               {
                   if(groupList.FindIndex(x => x.Id == id) >= 0)
                   {
                       // Walks each row of the grid and each cell in it. A cell matches on the Tag
                       // that AddGroupView set to the group id string.
                       if(vGroup.IsVisible() && vGroup.ChildCount > 0)
                       {
                           for(int i = 0; i < vGroup.ChildCount; i ++)
                           {
                               for(int j = 0; j < (vGroup.GetChildAt(i) as ViewGroup).ChildCount; j++)
                               {
                                   if((vGroup.GetChildAt(i) as ViewGroup).GetChildAt(j).Tag != null && (vGroup.GetChildAt(i) as ViewGroup).GetChildAt(j).Tag.ToString() == id.ToString())
                                   {
                                       ((vGroup.GetChildAt(i) as ViewGroup).GetChildAt(j) as GroupListCell).ReloadImage(fileName);
                                   }
                               }
                           }
                       }
                   }
               }
           }
           else
           if(kind == TabHostForm.UpdateImageProgress.KindImage.Product || kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
           {
               if(productExList != null && productExList.Count > 0)
               {
                   int row = productExList.FindIndex(x => x.Product != null && x.Product.Id == id);
                   if(row >= 0)
                   {
                       // ListView children cover only the visible rows and the header takes list
                       // position 0. Data row 12 with first visible position 10 is therefore child
                       // 3. Rows that are off screen give null and are skipped.
                       View vformRow = lvProduct.GetChildAt (row - lvProduct.FirstVisiblePosition + 1);
                       if(vformRow == null)
                       {
                           return;
                       }

                       // Only entries with no Group are handled here. A sticker update reloads
                       // just the sticker, while a photo update reloads the photo and, when
                       // present, the sticker.
                       if (productExList[row].Group == null)
                       {
                           if(kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
                           {
                               ProductListAdapter.LoadSticker(vformRow.FindViewById<ImageView>(Resource.Id.imgSticker), DatabaseHelper.GetPhotoFileName("stickerList", productExList[row].Product.StickerImageId, 0));
                           }
                           else
                           {
                               int setWidth = -1;
                               int setHeight = -1;
                               if(AppConfig.ListItemPhotoWidthFullScreen)
                               {
                                   // Full-width photos are sized from the screen width minus the
                                   // left and right margins, with the height taken from the aspect
                                   // ratio. For example, 1080 px, margins of 16 + 16 dp and
                                   // density 3 give 984 px, and an aspect of 1.5 gives a height of
                                   // 656. Otherwise -1 is passed for both sizes.
                                   setWidth = (int)(screenWidth - (AppConfig.ListItemMarginLeft + AppConfig.ListItemMarginRight) * density);
                                   setHeight = (int)(setWidth / AppConfig.ListItemPhotoAspect);
                               }
                               ProductListAdapter.LoadImage(vformRow.FindViewById<ImageView>(Resource.Id.imgPhoto), fileName, setWidth, setHeight);

                               if(productExList[row].Product.IsStickerImageExist)
                               {
                                   string stickerFileName = DatabaseHelper.GetPhotoFileName("stickerList", productExList[row].Product.StickerImageId, 0);
                                   if(DatabaseHelper.CheckPhoto(stickerFileName))
                                   {
                                       ProductListAdapter.LoadSticker(vformRow.FindViewById<ImageView>(Resource.Id.imgSticker), stickerFileName);
                                   }
                               }
                           }
                       }
                   }
               }
           }
       }

       protected override void OnDestroy()
       {
            // Removes the handlers from the static AppDelegate.Sender events so the destroyed
            // activity is no longer referenced or called. It then cancels both timers.
            UnSubscribeEvent();

            StopMarketingActionSlider();
            CancelTimerDepartmentSlide();

            base.OnDestroy();
       }

       /// <summary>
       /// Opens ActionPageForm with the whole action list serialized and the tapped action's index,
       /// using request code 0. An id not found in actionList is ignored.
       /// </summary>
       void OnActionItemClick(Guid actionId)
       {
            if (isChildFormVisible)
            {
                return;
            }

            int position = actionList.FindIndex(x => x.Id == actionId);
            if (position < 0)
            {
                return;
            }

            isChildFormVisible = true;
            var newIntent = new Intent(context, typeof(ActionPageForm));
            newIntent.PutExtra("paramActionList", UtilShared.Serialized(actionList));
            newIntent.PutExtra("paramPosition", position);
            context.StartActivityForResult(newIntent, 0, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.abc_slide_in_right, Resource.Animation.abc_slide_out_left).ToBundle());
       }

       /// <summary>
       /// A group with links opens them instead of a product list. Any other group is passed as
       /// JSON to ProductListForm, which starts as a child of the activity group.
       /// </summary>
       void OnGroupItemClick (Guid groupId)
       {
            if (isChildFormVisible)
            {
                return;
            }

            Group group = groupList.Find(x => x.Id == groupId);
            if (group == null)
            {
                return;
            }

            if(group.LinkList != null && group.LinkList.Any ())
            {
                OpenLink(group.LinkList);
                return;
            }

            isChildFormVisible = true;

            var newIntent = new Intent(context, typeof(ProductListForm));
            newIntent.PutExtra("paramGroup", Newtonsoft.Json.JsonConvert.SerializeObject(group));
            parent.StartChildActivity(typeof(ProductListForm).Name, newIntent);
        }

        /// <summary>
        /// A single link opens at once. Several links show a chooser whose labels drop the http and
        /// https prefixes, and a picked index beyond the list is ignored.
        /// </summary>
        void OpenLink(List<string> linkList)
        {
           if(linkList == null || linkList.Count == 0)
           {
               return;
           }
           else
            if(linkList.Count == 1)
            {
                CallUrl (linkList.First ());
                return;
            }

           PopupMenuListDialog popup = new PopupMenuListDialog(
               "Открыть ссылку?", 
               linkList.Select(x => x?.Replace("https://", "")?.Replace("http://", "") ?? string.Empty).ToList(), 
               -1);
           popup.OnButtonClick += (index) =>
           {
               if(index < linkList.Count)
               {
                  CallUrl (linkList [index]);
               }
           };
           popup.Show (context);
        }

        /// <summary>
        /// Opens the URL with a VIEW intent. Any exception, such as having no app to handle the
        /// link, only shows a short toast.
        /// </summary>
        void CallUrl(string url)
        {
            if (url.IsNull ())
            {
                return;
            }
            try
            {
                context.StartActivity (new Intent (Intent.ActionView, Android.Net.Uri.Parse (url)));
            }
            catch
            {
                Util.ToastShow ("Не удается открыть ссылку", ToastLength.Short, context);
            }
        }

        void ShowProductActivity(object sender, AdapterView.ItemClickEventArgs e)
       {
            // e.Position counts the header view as 0, so subtracting 1 gives the data index. A tap
            // on position 1 opens productExList[0], and a tap on the header maps to 0.
            int position = e.Position - 1;
            if (position < 0)
            {
                position = 0;
            }

           ProductEx productEx = productExList [position];
           if (productEx.Product != null)
           {
               ShowProductForm(productEx.Product, position);
           }
       }

       /// <summary>
       /// The full product list goes through Util.SetSharedValue, and only the index and a few
       /// display fields go in the intent. The request code is 1, the same code
       /// ShowDepartmentFullList uses.
       /// </summary>
       void ShowProductForm(Product product, int position)
       {
           if (isChildFormVisible || product == null)
           {
               return;
           }

           isChildFormVisible = true;
           var newIntent = new Intent(context, typeof(ProductPageForm));
           Util.SetSharedValue("paramProductList", UtilShared.Serialized(productExList.Select(x => x.Product)));
           newIntent.PutExtra("paramPosition", position);
           newIntent.PutExtra("paramName", product.Name);
           newIntent.PutExtra("paramCode", product.Code);
           newIntent.PutExtra("paramChangeBasketProductFirst", string.Empty);
           newIntent.PutExtra("paramChangeBasketProductSecond", string.Empty);
           newIntent.PutExtra("paramIsFromBasket", false);
           newIntent.PutExtra("paramCount", 1);
            context.StartActivityForResult(newIntent, 1, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.abc_slide_in_right, Resource.Animation.abc_slide_out_left).ToBundle());
       }

       /// <summary>
       /// Runs once, through isInitHeader. In grid mode the header moves to the top of the
       /// scrolling content and scrolls with the groups. In list mode it stays as an overlay
       /// brought to the front, and lvProduct_Scroll moves it.
       /// </summary>
       void InitHeader()
       {
           if (AppColor.ActionViewBG.A > 0)
           {
               vHeader.SetBackgroundColor(AppColor.ActionViewBG);
           }

           vDepartment.SetHidden();
           vActionView.SetHidden();

           if(!AppConfig.External.GroupListHidden)
           {
               (vHeader.Parent as ViewGroup).RemoveView(vHeader);
               svContentView.AddView (vHeader, 0);
           }
           else
           {
               vHeader.BringToFront ();
           }
       }

       /// <summary>
       /// Builds the department strip. The sizing and view setup run only while isInitDepartment is
       /// false, and LoadFormAsync sets that flag after its first call here. Every call rebuilds
       /// the items and resizes vDepartment to the computed height.
       /// </summary>
       void SetDepartmentAdapter()
       {
            void btnDepartment_Click(object sender, EventArgs e)
           {
               if(Overload.GetText(btnDepartment).IsNotNull())
               {
                   ShowDepartmentFullList ();
               }
           };

           vDepartment.SetVisible (AppSettings.IsDepartmentMulty);
           if(!vDepartment.IsVisible ())
           {
               return;
           }

           if(!isInitDepartment)
           {
               btnDepartment.Click -= btnDepartment_Click;
               btnDepartment.Click += btnDepartment_Click;

               vDepartment.LayoutParameters = new LinearLayout.LayoutParams(vDepartment.LayoutParameters) { Height = ViewGroup.LayoutParams.WrapContent };
               vDepartment.RequestLayout ();

               Util.SetTextFontBold(AppConfig.FontSizeLarge, lblDepartment);
               Util.SetTextColor(AppColor.CaptionText, lblDepartment, btnDepartment);
               Overload.SetText(lblDepartment, "Рестораны");
               Overload.SetText(btnDepartment, "все >");

               departmentHMargin = departmentHMargin * density;
               departmentVMargin = departmentVMargin * density;
               departmentItemMargin = departmentItemMargin * density;
               departmentItemCount = configExternal.DepartmentItemCount;
               departmentItemHeightAspect = configExternal.DepartmentItemWidthToHeightAspect;

               // With N items, the width is shared by N-1 normal items plus one item scaled by
               // 1.2. For example, 1080 px, density 3 and N = 3 leave 1080 - 96 - 96 = 888 px, and
               // 888 / 3.2 = 277.5.
               var screenWidthMinusMargin = screenWidth - 2 * departmentHMargin - (departmentItemMargin * (departmentItemCount - 1));
               departmentItemWidth = screenWidthMinusMargin / (departmentItemSelectScale + departmentItemCount - 1);

               if(svDepartment == null)
               {
                   svDepartment = new CustomHorizontalScrollView(context);
                   svDepartment.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                   svDepartment.RequestLayout ();
                   svDepartment.HorizontalScrollBarEnabled = false;
                   svDepartment.VerticalScrollBarEnabled = false;
                   svDepartment.OnCustomScrollChanged -= OnScrollChanged;
                   svDepartment.OnCustomScrollChanged += OnScrollChanged;
                   vDepartmentContainer.AddView (svDepartment);
               }

               // The loop repeats RemoveAllViews until no child is left before a fresh content row
               // is added.
               while(svDepartment.ChildCount > 0)
               {
                   svDepartment.RemoveAllViews();
               }

               svDepartmentContent = new LinearLayout(svDepartment.Context);
               svDepartmentContent.Orientation = Orientation.Horizontal;
               svDepartment.AddView(svDepartmentContent);
               svDepartmentContent.SetGravity (GravityFlags.CenterVertical);

               // Continuing the example, an aspect of 1.5 gives normal images of 277 by 184 px and
               // the selected image 332 by 221 px.
               widthImage = (int)departmentItemWidth;
               heightImage = (int)(widthImage / departmentItemHeightAspect);

               widthSelectImage = (int)(widthImage * departmentItemSelectScale);
               heightSelectImage = (int)(widthSelectImage / departmentItemHeightAspect);

               // Save initial height
               lblDepartment.Measure(0, 0);
               // The base height is the title label plus the margin spacer plus the vertical
               // margin plus the selected image height. The spacer is only shown when the title
               // bar is hidden, and its measured height is then added.
               vDepartmentViewBaseHeight = vDepartmentViewBaseHeight + lblDepartment.MeasuredHeight + lblDepartmentMarginTop.MeasuredHeight + departmentVMargin + heightSelectImage;

               lblDepartmentMarginTop.SetVisible (!vTitle.IsVisible ());
               if (lblDepartmentMarginTop.IsVisible ())
               {
                   lblDepartmentMarginTop.Measure(0, 0);
                   vDepartmentViewBaseHeight = vDepartmentViewBaseHeight + lblDepartmentMarginTop.MeasuredHeight;
               }
           }

           // Nothing is built when the one-time setup never ran, for example when the strip was
           // hidden on the first call.
           if (svDepartmentContent == null)
           {
               return;
           }

           vDepartmentViewHeight = vDepartmentViewBaseHeight;

           while (svDepartmentContent.ChildCount > 0)
           {
               svDepartmentContent.RemoveAllViews();
           }

           // Each department gets one item. The first is sized as selected, and
           // UpdateDepartmentView later resizes items to match the active department.
           for (var index = 0; index < departmentList.Count; index++)
           {
               AddDepartmentItemView(svDepartmentContent, index == 0, index == (departmentList.Count - 1), departmentList [index]);
           }

           vDepartment.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)vDepartmentViewHeight);
           vDepartment.RequestLayout ();
       }

       /// <summary>
       /// Each scroll of the strip restarts the 2 s timer. When the timer fires,
       /// UpdateDepartmentView scrolls the strip back to the active item.
       /// </summary>
       public void OnScrollChanged()
       {
           RunTimerDepartmentSlide ();
       }

       void svDepartment_ScrollChange(object sender, View.ScrollChangeEventArgs e)
       {
           RunTimerDepartmentSlide ();
       }

       /// <summary>
       /// Builds one strip item in a RelativeLayout: a top spacer, a left spacer, the image, a
       /// right spacer, the name label below the image, and a transparent button over the whole
       /// item. The item, the label and the button carry the department id as identity, which
       /// UpdateDepartmentView, SetDepartmentImage and the click handler use for lookups.
       /// </summary>
       View AddDepartmentItemView(ViewGroup parent, bool isFirst, bool isLast, Group department)
       {
           var vItem = new RelativeLayout(parent.Context);
           vItem.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
           parent.AddView(vItem);
           vItem.SetIdentity(department.Id);

           TextView paddingTop = new TextView(vItem.Context);
           paddingTop.Id = View.GenerateViewId();
           paddingTop.LayoutParameters = new RelativeLayout.LayoutParams(1, (int)departmentVMargin);
           vItem.AddView(paddingTop);
           paddingTop.SetHidden(false);

           TextView paddingLeft = new TextView(vItem.Context);
           paddingLeft.Id = View.GenerateViewId();
           // Outer items get the full side margin. Inner edges get half the item margin, so two
           // neighbours add up to one full gap.
           paddingLeft.LayoutParameters = new RelativeLayout.LayoutParams(isFirst? (int)departmentHMargin : (int)(departmentItemMargin / 2), 1);
           vItem.AddView(paddingLeft);
           paddingLeft.SetHidden(false);

           ImageView imgItem = new ImageView(vItem.Context);
           imgItem.Id = View.GenerateViewId();
           vItem.AddView(imgItem);
           imgItem.SetBackgroundResource(Resource.Drawable.bg_product_header_button);
           imgItem.SetIdentity(department.ImageId);

           var lparams = new RelativeLayout.LayoutParams(isFirst ? widthSelectImage : widthImage, isFirst ? heightSelectImage : heightImage );
           lparams.AddRule(LayoutRules.Below, paddingTop.Id);
           lparams.AddRule(LayoutRules.RightOf, paddingLeft.Id);
           imgItem.LayoutParameters = lparams;
           imgItem.RequestLayout();

           // The image is always requested at the selected size, whatever size the item view has.
           LoadDepartmentImage(imgItem, DatabaseHelper.GetPhotoFileName(department.Id, department.ImageId, AppSettings.ImageSizeFull), widthSelectImage, heightSelectImage);

           TextView paddingRight = new TextView(vItem.Context);
           paddingRight.Id = View.GenerateViewId();
           paddingRight.LayoutParameters = new RelativeLayout.LayoutParams(isLast ? (int)departmentHMargin : (int)(departmentItemMargin / 2), 1);
           vItem.AddView(paddingRight);

           lparams = new RelativeLayout.LayoutParams(isLast ? (int)departmentHMargin : (int)(departmentItemMargin / 2), 1);
           lparams.AddRule(LayoutRules.RightOf, imgItem.Id);
           paddingRight.LayoutParameters = lparams;
           paddingRight.RequestLayout();
           paddingRight.SetHidden(false);

           var lblItem = new TextView(vItem.Context);
           lblItem.Id = View.GenerateViewId();
           vItem.AddView(lblItem);
           lblItem.SetIdentity(department.Id);
           float vTextMarginTop = 5 * density;
           lblItem.Gravity = GravityFlags.CenterHorizontal;

           // Set Maximal lines count
           lblItem.SetMaxLines(1);
           lblItem.SetSingleLine(true);
           Util.SetTextFont(AppConfig.FontSizeButtonListCell + (isFirst? 1 : 0), isFirst, lblItem);
           Util.SetTextColor(AppColor.CaptionText, lblItem);
           lblItem.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
           Overload.SetText(lblItem, department.Name);
           lblItem.SetPadding(0, (int)vTextMarginTop, 0, (int)departmentVMargin);

           lparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
           lparams.AddRule(LayoutRules.Below, imgItem.Id);
           lparams.AddRule(LayoutRules.AlignLeft, imgItem.Id);
           lparams.AddRule(LayoutRules.AlignRight, imgItem.Id);
           lblItem.LayoutParameters = lparams;
           lblItem.RequestLayout();

           // Only the first label is measured. It uses the larger bold font of the active style,
           // and its height is added to the strip height.
           if(isFirst)
           {
               lblItem.Measure(0, 0);
               vDepartmentViewHeight = vDepartmentViewHeight + lblItem.MeasuredHeight;
           }

           // The transparent button spans from the item top to the label bottom and from the left
           // edge to the right spacer. It routes taps to departmentItem_OnClick.
           Button btnItem = new Button(vItem.Context);
           btnItem.Background = null;
           vItem.AddView(btnItem);
           btnItem.SetIdentity(department.Id);

           lparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
           lparams.AddRule(LayoutRules.AlignParentTop);
           lparams.AddRule(LayoutRules.AlignBottom, lblItem.Id);
           lparams.AddRule(LayoutRules.AlignParentLeft);
           lparams.AddRule(LayoutRules.AlignRight, paddingRight.Id);
           lparams.TopMargin = (int)(5 * density);
           btnItem.LayoutParameters = lparams;
           btnItem.RequestLayout ();

           btnItem.Click -= departmentItem_OnClick;
           btnItem.Click += departmentItem_OnClick;

           return vItem;
       }

       /// <summary>
       /// Reads the department id from the tapped view's identity. A click on the already active
       /// department does nothing, and a call with null EventArgs skips that check.
       /// </summary>
       async void departmentItem_OnClick (object sender, EventArgs e)
       {
           var departmentId = (sender as View).GetIdentity();
           if (e != null && AppSettings.DepartmentIdActive.ToString() == departmentId)
           {
               return;
           }

           // Confirm change department
           if(AppConfig.External.ClearBasketAfterChangeDepartment && DatabaseHelper.GetBasketCount() > 0)
           {
               var cityList = await DatabaseHelper.GetDepartmentListAsync();
               string region = cityList?.Find(x => x.Id.ToString() == departmentId)?.Name?.ToUpper();
               var alert = new PopupSimpleDialog(region, "При смене заведения корзина будет очищена. Вы хотите продолжить?", "Да", "Нет");
               alert.OkClick += async () =>
               {
                   DatabaseHelper.ClearBasket();
                   await ChangeDepartmentAsync(new Guid(departmentId));
               };
               alert.Cancelable = true;
               alert.Show(context);
               return;
           }
           
           await ChangeDepartmentAsync(new Guid(departmentId));
       }

       /// <summary>
       /// Restyles the strip for the active department: alpha 1 against 0.7 for the others, a
       /// larger bold label, a selected-size image with elevation, and normal size otherwise. It
       /// then scrolls so the active item is fully in view.
       /// </summary>
       void UpdateDepartmentView()
       {
           if(!vDepartment.IsVisible ())
           {
               return;
           }

           Guid activeId = AppSettings.DepartmentIdActive;
           int curX = svDepartment.ScrollX;
           int offsetMoveLeft = 0, offsetMoveRight = 0;

           for(int i = 0; i < svDepartment.ChildCount; i ++)
           {
               LinearLayout vItems = svDepartment.GetChildAt(i) as LinearLayout;
               if(vItems != null)
               {
                   for(int j = 0; j < vItems.ChildCount; j++)
                   {
                       RelativeLayout vItem = vItems.GetChildAt(j) as RelativeLayout;
                       if(vItem != null)
                       {
                            bool isActive = vItem.GetIdentity() == activeId.ToString();
                            vItem.Alpha = isActive? 1 : 0.7f;

                            for(int k = 0; k < vItem.ChildCount; k ++)
                            {
                                View vc = vItem.GetChildAt(k);
                                if(vc.IsVisible())
                                {
                                    TextView lbl = vc as TextView;
                                    // Spacers and the overlay button are TextViews with no text.
                                    // They fall through to the ImageView check and are left
                                    // unchanged.
                                    if(lbl != null && lbl.Text.IsNotNull())
                                    {
                                        Util.SetTextFont(AppConfig.FontSizeButtonListCell + (isActive? 1 : 0), isActive, lbl);
                                    }
                                    else
                                    {
                                        ImageView img = vc as ImageView;
                                        if(img != null)
                                        {
                                            RelativeLayout.LayoutParams llParams = (RelativeLayout.LayoutParams)img.LayoutParameters;
                                            llParams.Width = isActive? widthSelectImage : widthImage;
                                            llParams.Height = isActive? heightSelectImage : heightImage;
                                            img.LayoutParameters = llParams;
                                            img.RequestLayout ();

                                            if(isActive)
                                            {
                                                // offsetMoveLeft is the active item's left edge and
                                                // offsetMoveRight is the scroll needed to show its
                                                // right edge plus a gap. For example, j = 2 with a
                                                // 48 px margin, 277 px items and 48 px gaps gives 48
                                                // + 650 - 48 = 650 for the left edge. For the last
                                                // item the strip scrolls to its end.
                                                offsetMoveLeft = (int)(j == 0? 0 : departmentHMargin + ((widthImage + departmentItemMargin) * j) - departmentItemMargin);
                                                offsetMoveRight = (int)(j == vItems.ChildCount - 1? vItems.Width : departmentHMargin + ((widthImage + departmentItemMargin) * j) + widthSelectImage + departmentItemMargin - screenWidth);
                                            }

                                            img.Elevation = isActive ? 7 * density : 0;
                                        }
                                    }
                                }
                            }
                       }
                   }

                   // Only the first LinearLayout child is processed, which is the single content
                   // row.
                   break;
               }
           }

           // The strip scrolls left when the active item starts left of the view, and right when
           // its end is past the right edge. The scroll waits 500 ms when the strip has not been
           // laid out yet (Width 0).
           if(offsetMoveLeft < curX)
           {
               svDepartment.PostDelayed(() => svDepartment.SmoothScrollTo (offsetMoveLeft, 0), svDepartment.Width > 0? 0 : 500);
           }
           else
           if(offsetMoveRight > curX)
           {
               svDepartment.PostDelayed(() => svDepartment.SmoothScrollTo (offsetMoveRight, 0), svDepartment.Width > 0? 0 : 500);
           }
       }

       /// <summary>
       /// Finds the strip item whose identity is departmentId and reloads its first visible
       /// ImageView at the selected size.
       /// </summary>
       void SetDepartmentImage(Guid departmentId, string fileName)
       {
           if (svDepartment == null)
           {
               return;
           }

           for (int i = 0; i < svDepartment.ChildCount; i++)
           {
               LinearLayout vItems = svDepartment.GetChildAt(i) as LinearLayout;
               if (vItems != null && vItems!= null)
               {
                   for (int j = 0; j < vItems.ChildCount; j++)
                   {
                       RelativeLayout vItem = vItems.GetChildAt(j) as RelativeLayout;
                       if (vItem != null && vItem != null)
                        {
                           if ( vItem?.GetIdentity() == departmentId.ToString())
                            {
                                for (int k = 0; k < vItem.ChildCount; k++)
                                {
                                    ImageView img = vItem.GetChildAt(k) as ImageView;
                                    if (img != null && img!=null && img.IsVisible())
                                    {
                                        LoadDepartmentImage(img, fileName, widthSelectImage, heightSelectImage);
                                        return;
                                    }
                                }
                            }
                        }
                    }
               }
           }
       }

       /// <summary>
       /// A missing file shows the empty placeholder, centred. An existing file is loaded with
       /// Picasso and resized to width by height. It is centre-cropped with rounded corners when
       /// ActionCellRound is positive, and centred inside the bounds otherwise.
       /// </summary>
       public void LoadDepartmentImage(ImageView imageView, string fileName, int width, int height)
       {
           if(imageView == null || fileName.IsNull())
           {
               return;
           }

           if (!DatabaseHelper.CheckPhoto(fileName ))
           {
               imageView.SetScaleType(ImageView.ScaleType.CenterInside);
               imageView.SetImageResource(Resource.Drawable.ic_empty_medium);
           }
           else
           {
               imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
               if (AppConfig.ActionCellRound > 0)
               {
                   Picasso.Get().Load(new File(fileName )).Resize(width, height)
                         .Transform(new RoundTransform(AppConfig.ActionCellRound, "all"))
                           .CenterCrop()
                           .Into(imageView);
               }
               else
               {
                  Picasso.Get().Load(new File(fileName )).Resize(width, height)
                       .CenterInside()
                       .Into(imageView);
               }
           }
       }

       /// <summary>
       /// Starts the full department list screen with the ids of the departments in the strip,
       /// using request code 1.
       /// </summary>
       void ShowDepartmentFullList()
       {
           var newIntent = new Intent(context, typeof(DepartmentListForm));
           newIntent.PutExtra("paramDepartmentIdList", UtilShared.Serialized(departmentList.Select(d => d.Id)));
           context.StartActivityForResult(newIntent, 1, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.abc_slide_in_right, Resource.Animation.abc_slide_out_left).ToBundle());
       }

       /// <summary>
       /// The action pager is sized the first time, while actionViewHeight is still 0. After that
       /// it is only rebound to the current list.
       /// </summary>
       void SetAdapter()
       {
            SetGroupProductAdapter();

            if(!configExternal.MarketingActionMainHidden)
            {
                if (actionViewHeight == 0)
                {
                   SetActionAdapter ();
                }
                else
                {
                   UpdateActionAdapter ();
                }
            }
       }

       /// <summary>
       /// Sizes the action pager. The right margin is at least ActionCellMarginRight, so the next
       /// page peeks in at the edge. For example, 1080 px, density 3, a left margin of 16 and a
       /// right margin of 32 give 984 px and 936 px, so scale is about 0.95.
       /// </summary>
       void SetActionAdapter()
       {
           if(actionList == null)
           {
               return;
           }

            actionMarginRight = (int)AppConfig.ActionMarginRight;
            if(actionMarginRight < AppConfig.ActionCellMarginRight)
           {
               actionMarginRight = (int)AppConfig.ActionCellMarginRight;
           }

            float screenWidthMinusMargin = screenWidth - (AppConfig.ActionCellMarginLeft + AppConfig.ActionCellMarginLeft) * density;
            float viewPhotoWidthMinusMargin = screenWidth - (AppConfig.ActionCellMarginLeft + actionMarginRight) * density;
            scale = viewPhotoWidthMinusMargin / screenWidthMinusMargin;

           actionPhotoWidth = Convert.ToInt16 (viewPhotoWidthMinusMargin);
           actionPhotoHeight = Convert.ToInt16 (actionPhotoWidth / AppConfig.ActionPhotoHeightAspect);
           // The pager height is the photo height from the aspect ratio plus the caption band,
           // which is the name height and the top and bottom cell margins converted to pixels.
           int actionCaptionHeight = Convert.ToInt16((AppConfig.ActionNameHeight + AppConfig.ActionCellMarginTop + AppConfig.ActionCellMarginBottom) * density);

           actionViewHeight = actionPhotoHeight + actionCaptionHeight;

           actionViewIndicatorHeight = (int)(AppConfig.ActionIndicatorViewHeight * density);
           vpAction.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, actionViewHeight);
           vpAction.RequestLayout ();

            vpAction.PageMargin = Convert.ToInt16(AppConfig.ActionCellMarginLeft * density);

           UpdateActionAdapter();
       }

       /// <summary>
       /// Rebinds the pager and rebuilds the page indicators. With several actions, paging and
       /// indicators are on and the height includes the indicator row. With one action, paging is
       /// off and a small bottom gap is added. With none, the view height becomes 0 and the view is
       /// hidden.
       /// </summary>
       void UpdateActionAdapter()
       {
           if(actionList == null)
           {
               return;
           }

           vActionIndicator.RemoveAllViews();

           if(actionList.Count > 0)
           {
               vActionViewHeight = actionViewHeight;

               // Add adapter
               var adapter = new ActionPageAdapter (context, actionList, actionPhotoWidth, actionPhotoHeight, scale);
               adapter.OnItemClick -= OnActionItemClick;
               adapter.OnItemClick += OnActionItemClick;

               vpAction.Adapter = adapter;

               // vAction_PageScrolled is subscribed only when there is more than one page, and the
               // single-page branch removes it.
               if (actionList.Count > 1)
               {
                   vpAction.PageScrolled -= vAction_PageScrolled;
                    vpAction.PageScrolled += vAction_PageScrolled;

                    // Add action indicator
                    float indicatorSize = AppConfig.ActionIndicatorSize * density;
                    float indicatorMargin = 8 * density;

                    for (int i = 0; i < actionList.Count; i++)
                    {
                        if(AppConfig.ActionIndicatorViewHeight > 0)
                        {
                            AddActionIndicatorView((int)indicatorSize, i == 0? 0 : (int)indicatorMargin);
                        }
                    }

                   if(AppConfig.ActionIndicatorViewHeight > 0)
                   {
                       ActionIndicatorSelect (0);
                   }

                   vActionViewHeight = vActionViewHeight + actionViewIndicatorHeight;

                   vActionIndicator.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, actionViewIndicatorHeight);

                   vpAction.SetPagingEnabled (true);
               }
               else
               {
                   vpAction.PageScrolled -= vAction_PageScrolled;
                    vActionViewHeight += (int)(AppConfig.ActionCellMarginRight * density);

                   vActionIndicator.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                   vpAction.SetPagingEnabled (false);
               }

               vActionIndicator.RequestLayout ();

               vActionView.SetVisible(true);
               vHeader.SetVisible(true);
           }
           else
           {
               vActionViewHeight = 0;
               vActionView.SetHidden ();
               vActionView.Parent.RequestLayout ();
           }

           vActionView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, vActionViewHeight);
           vActionView.RequestLayout ();

           // In list mode, the header spacer grows to the combined department and action height,
           // so the first product rows start below the overlaid header. For example, 400 + 700
           // gives a 1100 px spacer.
           var vSpace = lvProduct?.FindViewWithTag("header");
           if(vSpace != null && configExternal.GroupListHidden)
           {
               View space = vSpace.FindViewById<Android.Widget.Space>(Resource.Id.vSpace) as View;
               space.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)vDepartmentViewHeight + vActionViewHeight);
               space.RequestLayout ();
           }

           // Restarts the auto-slide countdown for the rebound list.
           RunMarketingActionSlider ();
       }

       /// <summary>
       /// While the list header is still the first visible row, the overlay header follows that
       /// row's top, and the category tabs follow the sticky space but never go above 0. For
       /// example, a sticky top of 1100 with a row top of -300 puts the tabs at 800, and a row top
       /// of -1200 pins them at 0.
       /// </summary>
       void lvProduct_Scroll(object sender, AbsListView.ScrollEventArgs e)
       {
           System.Console.WriteLine(DateTime.Now.ToLongTimeString());

           if(lvProduct.FirstVisiblePosition == 0)
           {
               vHeader.SetVisible(vDepartmentViewHeight + vActionViewHeight > 0);

               View c = lvProduct.GetChildAt(0); //this is the first visible row				  
               int scrollY = 0;
               if(c != null)
               {
                  scrollY = c.Top;
               }

               int tabTop = stickyViewSpace.Top;
               vProductHeader.SetY ( Math.Max(0, tabTop + scrollY));
               if(vDepartmentViewHeight + vActionViewHeight > 0)
               {
                   vHeader.SetY (scrollY);
               }
           }
           else
           {
               // Once the header row has left the screen, the overlay header is hidden and the
               // tabs stay pinned at the top.
               if(vActionView.IsVisible() || vDepartment.IsVisible())
               {
                   vHeader.SetHidden ();
               }

               vProductHeader.SetY (0);
           }

           // Switch the selected button to match the position of the (possibly scrolling) browser.
           // Only do this if we are not reacting to a manual scroll (where the scroll destination is currently changing)
           // Use a timer to prevent any active isManualScroll tasks from finishing too soon.
           if (isManualScroll == false && newPosition != 1)
           {
               // ListView wraps the adapter in a HeaderViewListAdapter because a header view was
               // added, so the product adapter is taken from WrappedAdapter. The tab whose
               // identity matches the group key at the first visible position is highlighted and
               // scrolled into view.
               var adapter = (lvProduct.Adapter as HeaderViewListAdapter).WrappedAdapter as ProductListAdapter;
               if (adapter != null && adapter.Count >  lvProduct.FirstVisiblePosition)
               {
                   if (adapter[lvProduct.FirstVisiblePosition]?.Product?.Key != null)
                  {
                      string groupIdStr = adapter[lvProduct.FirstVisiblePosition].Product.Key.ToString();

                      for (int i = 0; i <= vProductHeaderContent.ChildCount; i++)
                       {
                           if(vProductHeaderContent?.GetChildAt(i) != null)
                           {
                               System.Console.WriteLine(DateTime.Now);

                               var btn = (Button)vProductHeaderContent.GetChildAt(i);
                               var isSelect = (groupIdStr == btn.GetIdentity());
                               btn.Selected = isSelect;
                               if(isSelect)
                               {
                                   btn.SetTextColor(productListHeaderButtonSelectText);
                                   btn.Background = Util.GetCornerRadiusShape(productListHeaderButtonSelectBG, productListHeaderButtonRadius);
                                   SelectHeaderButton(btn);
                               }
                               else
                               {
                                   btn.SetTextColor(AppColor.ListItemCaptionText);
                                   btn.Background = null;
                               }
                           }
                       }

                      newPosition = -1;
                   }
               }
           }
       }

       /// <summary>
       /// Scrolls the tab row so the button is visible with 30 dp of context. For example, at
       /// density 3 a button at 900 that is 200 wide with 42 px side padding ends at 1184; with the
       /// row at 0 and 1080 wide, it scrolls to 1184 - 1080 + 90 = 194, capped at the content
       /// width. A button left of the view scrolls to 30 dp before it, but not below 0.
       /// </summary>
       void SelectHeaderButton(View btn)
       {
           HorizontalScrollView svProductHeader = vProductHeaderContent.Parent as HorizontalScrollView;

           int addWidth = btn.Left + btn.Width + btn.PaddingLeft + btn.PaddingRight;
           if(addWidth > svProductHeader.ScrollX + svProductHeader.Width)
           {
               int setX = addWidth - svProductHeader.Width + (int)(30 * density);
               svProductHeader.SmoothScrollTo(setX > vProductHeaderContent.Width ? vProductHeaderContent.Width : setX, 0);
           }
           else
           if(btn.Left < svProductHeader.ScrollX)
           {
               int setX = btn.Left - (int)(30 * density);
               svProductHeader.SmoothScrollTo(setX > 0 ? setX : 0, 0);
           }
       }

       /// <summary>
       /// Highlights the tapped tab and scrolls the list to the first product whose group key
       /// matches that tab. This uses the same jump-then-smooth scroll as ScrollToProductPosition.
       /// </summary>
       void pageHeaderItem_Click(object sender, EventArgs e)
       {
           Button tapped = sender as Button;

           for (int i = 0; i < vProductHeaderContent.ChildCount; i++)
           {
               var btn = vProductHeaderContent.GetChildAt(i) as Button;
               btn.Selected = (btn.GetIdentity() == tapped.GetIdentity());
               btn.SetTextColor(btn.Selected ? productListHeaderButtonSelectText : AppColor.ListItemCaptionText);
               btn.Background = btn.Selected ? Util.GetCornerRadiusShape(productListHeaderButtonSelectBG, productListHeaderButtonRadius) : null;
           }

           string groupIdStr = tapped.GetIdentity();
           int position = productExList.FindIndex(x => x.Product.Key.ToString() == groupIdStr
           );

           // Record the selection to override the browser selection reporting (which will fire calls to this method itself)
           if (position >= 0)
           {
               isManualScroll = true;
               newPosition = position;

               int setIndex = -1;

               if (( newPosition - lvProduct.FirstVisiblePosition) > 10)
               {
                   setIndex = newPosition - 10;
               }
               else if((lvProduct.FirstVisiblePosition - newPosition) > 10)
               {
                   setIndex = newPosition + 10;
               }

               if (setIndex >= 0)
               {
                  lvProduct.SetSelection ( setIndex);
               }

               DeterminedScrollTo(lvProduct, newPosition, vProductHeader.Height);

               SelectHeaderButton (tapped);

               // Keeps isManualScroll true for 500 ms after the last tap, so the scroll events
               // caused by this jump cannot move the highlight to another tab.
               StartTimer();
           }
       }

       /// <summary>
       /// Each call cancels the previous window. A cancelled wait returns without touching
       /// isManualScroll, so only the most recent tap clears it.
       /// </summary>
       async void StartTimer()
       {
            CancelTimer();

           using (timer = new System.Threading.CancellationTokenSource())
           {
              try
              {
                    await Task.Delay(500, timer.Token);
              }
              catch
              {
                  return;
              }
           }

           isManualScroll = false;
       }

       /// <summary>
       /// The using block in StartTimer may already have disposed the source. Any exception from
       /// Cancel or Dispose is ignored, and the field is always reset to null.
       /// </summary>
       void CancelTimer()
       {
           try
           {
               timer?.Cancel ();
               timer?.Dispose ();
           }
           catch
           {
           }
           finally
           {
               timer = null;
           }
       }

       /// <summary>
       /// Grid mode: every cell is the screen width minus one left margin per column and one right
       /// margin, divided by the column count. For example, 1080 px, margins of 24 px and 2 columns
       /// give (1080 - 48 - 24) / 2 = 504 px. The height comes from the item aspect ratio.
       /// </summary>
       void SetGroupProductAdapter()
       {
           if(!configExternal.GroupListHidden)
           {
               vProductHeader.SetHidden ();
               lvProduct.SetHidden ();

               int marginBottom = (int) (AppConfig.ListItemGroupMarginBottom * density);
               int marginLeft = (int) (AppConfig.ListItemGroupMarginLeft * density);
               int marginRight = (int) (AppConfig.ListItemGroupMarginRight * density);

               float viewWidth = ( screenWidth - marginLeft * configExternal.GroupListColumnCount - marginRight ) / configExternal.GroupListColumnCount;
               float viewHeight = viewWidth / configExternal.GroupListItemHeightAspect;

               // Existing cells are unsubscribed and disposed before they are removed, so rebuilt
               // grids do not keep old click handlers.
               while(vGroup.ChildCount > 0)
               {
                   LinearLayout rowView = (LinearLayout) vGroup.GetChildAt(0);
                   while(rowView.ChildCount > 0)
                   {
                       GroupListCell cell = (GroupListCell) rowView.GetChildAt(0);
                       cell.OnItemClick -= OnGroupItemClick;
                       cell.Dispose();

                       rowView.RemoveViewAt(0);
                   }
                   rowView.Dispose();
                   vGroup.RemoveViewAt(0);
               }
               vGroup.RemoveAllViews();

               LinearLayout newParentView = null;
               groupViewCount = 0;

               foreach(Group group in groupList)
               {
                   // A new horizontal row starts every GroupListColumnCount cells. The first cell
                   // in a row gets the full left margin and the others half. The last cell gets
                   // the full right margin and the others half.
                   if(newParentView == null || groupViewCount % configExternal.GroupListColumnCount == 0)
                   {
                       newParentView = new LinearLayout(this);
                       newParentView.Orientation = Orientation.Horizontal;
                       var lparams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                       lparams.SetMargins(0, 0, 0, marginBottom);
                       newParentView.LayoutParameters = lparams;
                       newParentView.RequestLayout ();

                       vGroup.AddView(newParentView);
                   }

                   bool isFirstInRow = groupViewCount % configExternal.GroupListColumnCount == 0;
                   bool isLastInRow = (groupViewCount + 1) % configExternal.GroupListColumnCount == 0;

                   newParentView.AddView(AddGroupView (group, (int) viewWidth, (int) viewHeight, (int)(isFirstInRow ? marginLeft : marginLeft / 2f), (int)(isLastInRow ? marginRight : marginRight / 2f)));
                   groupViewCount ++;
               }

               int tabBarHeight = 0;
               if (context != null)
               {
                   tabBarHeight = context.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;
               }
               // Bottom padding equal to the tab bar height keeps the last grid row from sitting
               // under the tabs.
               svContentView.SetPadding (0, 0, 0, tabBarHeight);

               svContentView.RequestLayout ();
               vGroup.RequestLayout ();

               svBase.SetVisible (true);
           }
           else
           {
               svBase.SetHidden ();
               vProductHeader.SetVisible ();
               vProductHeader.BringToFront ();
               // List mode: a new header view with the spacer and the sticky space is inflated
               // each time. Older header views tagged "header" are removed first, so only one
               // header view remains.
               View vHeaderProduct = LayoutInflater.Inflate(Resource.Layout.ProductListHeader,lvProduct, false);

               var vSpace = vHeaderProduct.FindViewById<Android.Widget.Space>(Resource.Id.vSpace);

               stickyViewSpace = vHeaderProduct.FindViewById<Android.Widget.Space>(Resource.Id.stickyViewSpace);
               vSpace.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)vDepartmentViewHeight + vActionViewHeight);
               vSpace.RequestLayout();

               while (lvProduct.HeaderViewsCount > 0)
               {
                   var vheaderProduct = lvProduct.FindViewWithTag("header");
                   if (vheaderProduct != null)
                   {
                       lvProduct.RemoveHeaderView(vheaderProduct);
                   }
                   else
                   {
                       break;
                   }
               }

               vHeaderProduct.Tag = "header";
               lvProduct.AddHeaderView(vHeaderProduct); // Important!

               // Init default color, change header button selected
               if (!Util.IsTransparent(AppColor.ProductTabHeaderSelectBG))
               {
                   productListHeaderButtonSelectBG = AppColor.ProductTabHeaderSelectBG;
                   productListHeaderButtonSelectText = AppColor.ProductTabHeaderSelectText;
               }
               else
               {
                   productListHeaderButtonSelectText = AppColor.ListItemCaptionText;
                   // With no configured tab colour, the selected background is the header
                   // background darkened by 10 on a light list background, or lightened by 30 on a
                   // dark one.
                   if(Util.IsLight(AppColor.ListViewBG))
                   {
                       productListHeaderButtonSelectBG = Util.DarkenColor( ((vProductHeader.Background as ColorDrawable).Color), 10);
                   }
                   else
                   {
                       productListHeaderButtonSelectBG = Util.LightenColor (((vProductHeader.Background as ColorDrawable).Color), 30);
                   }
               }

               vSpace.SetBGColor( Android.Graphics.Color.Red);

               lvProduct.Adapter = new ProductListAdapter (this, productExList, true );
               ((lvProduct.Adapter as HeaderViewListAdapter).WrappedAdapter as ProductListAdapter).OnBasketClick -= OnBasketClick;
               ((lvProduct.Adapter as HeaderViewListAdapter).WrappedAdapter as ProductListAdapter).OnBasketClick += OnBasketClick;
               lvProduct.ItemClick -= ShowProductActivity;
               lvProduct.ItemClick += ShowProductActivity;

               lvProduct.SetVisible (true);

               Guid groupBegin = Guid.Empty;
               var llParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);

               int textPadding = (int)(14 * density);

               vProductHeaderContent.RemoveAllViews();
               // One tab is added for each run of consecutive products sharing a group key
               // (Product.Key). The first tab starts selected. A key that appears in two separate
               // runs gets two tabs.
               foreach(ProductEx productEx in productExList)
               {
                   if(groupBegin != productEx.Product.Key)
                   {
                       Button pageItem = new Button(this);

                       Util.SetTextFont(AppConfig.ListItemCaptionTextFont, AppConfig.FontSizeListItemCaptionText, AppConfig.ListItemCaptionTextBold, pageItem);

                        Overload.SetText( pageItem, productEx.Product.KeyName?.ToUpper(AppConfig.CategoryTextUpper));
                       pageItem.Click -= pageHeaderItem_Click;
                       pageItem.Click += pageHeaderItem_Click;
                       pageItem.SetIdentity(productEx.Product.Key);
                       pageItem.SetMinWidth(1);
                       pageItem.SetMinimumWidth(1);
                       pageItem.SetPadding(textPadding, 0, textPadding, 0);
                       pageItem.LayoutParameters = llParams;
                       pageItem.RequestLayout ();
                       pageItem.Selected = (vProductHeaderContent.ChildCount == 0);
                       pageItem.SetTextColor(pageItem.Selected ? productListHeaderButtonSelectText : AppColor.ListItemCaptionText);
                       pageItem.Background = pageItem.Selected ? Util.GetCornerRadiusShape(productListHeaderButtonSelectBG, productListHeaderButtonRadius) : null;

                       vProductHeaderContent.AddView(pageItem);

                       groupBegin = productEx.Product.Key;
                   }
               }

               lvProduct.Scroll -= lvProduct_Scroll;
               lvProduct.Scroll += lvProduct_Scroll;
           }
       }

        /// <summary>
        /// Creates one grid cell. Its Tag holds the group id string, which UpdateImage uses to find
        /// it.
        /// </summary>
        View AddGroupView(
            Group group,
            int viewPhotoWidth,
            int viewPhotoHeight,
            int marginLeft,
            int marginRight)
        {
            GroupListCell vItem = new GroupListCell(this);
            vItem.UpdateCell(group, viewPhotoWidth, viewPhotoHeight, marginLeft, marginRight);
            vItem.OnItemClick -= OnGroupItemClick;
            vItem.OnItemClick += OnGroupItemClick;
            vItem.Tag = group.Id.ToString();
            return vItem;
        }

       /// <summary>
       /// Products that ProductListForm.IsShowProductForm says need a product page open that page.
       /// Other products are added to the basket as one item, and a failure shows the inner
       /// exception message or a default text and stops there.
       /// </summary>
       async void OnBasketClick (Product product, int position)
       {
           Util.VibrateLight(this);

           if (await ProductListForm.IsShowProductForm(product))
           {
               ShowProductForm(product, position);
           }
           else
           {
               try
               {
                   await BasketForm.AddBasketAsync(product, 1);
               }
               catch (Exception ex)
               {
                   Util.ToastShow((ex?.InnerException?.Message ?? "Не удалось добавить товар в корзину"), ToastLength.Long, this);
                   return;
               }

               Overload.RaiseEventChangeBasket(this);
               Util.ToastShow($"{product.Name} добавлен в корзину", ToastLength.Short, this);
           }
       }

       /// <summary>
       /// Adds one round toggle button as a page dot. Only the first dot has no left margin.
       /// </summary>
       void AddActionIndicatorView(int size, int marginLeft)
       {
           var toggleButton = new ToggleButton(this);
           toggleButton.Text = string.Empty;
           toggleButton.Background = Resources.GetDrawable(Resource.Drawable.bg_actionview_toggle_button, null);

           var llParams = new LinearLayout.LayoutParams(size, size);
           llParams.SetMargins(marginLeft, 0, 0, 0);
           toggleButton.LayoutParameters = llParams;
           toggleButton.RequestLayout ();

           vActionIndicator.AddView(toggleButton);
       }
    
       /// <summary>
       /// An out-of-range position falls back to 0. Exactly one dot is checked afterwards.
       /// </summary>
       void ActionIndicatorSelect(int position)
       {
           if (position < 0 || position >= vActionIndicator.ChildCount)
            {
               position = 0;
           }

           for (int i = 0; i < vActionIndicator.ChildCount; i++)
           {
               var toggleButton = vActionIndicator.GetChildAt(i) as ToggleButton;
               toggleButton.Checked = (i == position);
           }
       }

       /// <summary>
       /// Moves to the next action and wraps to the first after the last. For example, with 3
       /// actions, page 2 goes to 0.
       /// </summary>
       void ActionViewSelectGoToNext()
       {
           if (vpAction == null)
           {
               return;
           }

           if (vpAction.CurrentItem < (actionList.Count - 1))
           {
               vpAction.SetCurrentItem (vpAction.CurrentItem + 1, true);
           }
           else
           {
               vpAction.SetCurrentItem (0, true);
           }
       }

       /// <summary>
       /// Fires for every scroll step. It resyncs the dots and restarts the auto-slide countdown,
       /// so a manual swipe delays the next automatic advance.
       /// </summary>
       void vAction_PageScrolled(object sender, ViewPager.PageScrolledEventArgs e)
       {
           ActionIndicatorSelect(vpAction.CurrentItem);

           RunMarketingActionSlider ();
       }

       /// <summary>
       /// Only pages the pager currently holds are checked. A page is a LinearLayout tagged with
       /// its action id, and its image is the first child of its first child.
       /// </summary>
       void SetActionImage(Guid actionId, string fileName)
       {
           if (actionList == null || actionList.Count == 0 || vpAction == null)
           {
               return;
           }

           ActionPageAdapter adapter = vpAction.Adapter as ActionPageAdapter;

           for (int i = 0; i < vpAction.ChildCount; i++)
           {
               if (vpAction.GetChildAt(i) is LinearLayout && (vpAction.GetChildAt(i) as ViewGroup).Tag.ToString() == actionId.ToString()
                   && (vpAction.GetChildAt(i) as ViewGroup).GetChildAt(0) is RelativeLayout
                   && ((vpAction.GetChildAt(i) as ViewGroup).GetChildAt(0) as ViewGroup).GetChildAt(0) is ImageView)
               {
                    var imgView = ((vpAction.GetChildAt(i) as ViewGroup).GetChildAt(0) as ViewGroup).GetChildAt(0) as ImageView;
                   if(imgView != null)
                   {
                        ActionPageAdapter.ReloadImage(imgView, fileName, adapter.ViewPhotoWidth, adapter.ViewPhotoHeight);
                   }
               }
           }
       }

       /// <summary>
       /// Back is handled by the tab host activity, not by this embedded screen.
       /// </summary>
       public override void OnBackPressed()
       {
           ((parent.Parent as TabHostForm) as Activity)?.OnBackPressed ();
       }

       /// <summary>
       /// Removing the handlers first prevents double subscription, and the form is marked visible.
       /// </summary>
       void SubscribeEvent()
       {
           UnSubscribeEvent();
           AppDelegate.Sender.OnAppInitFinish += AppInitFinishIfNeeded;
           AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
           AppDelegate.Sender.OnChangeAuth += UpdateAuthIfNeeded;
           AppDelegate.Sender.OnChangeOrderType += ChangeOrderTypeIfNeeded;
           AppDelegate.Sender.OnChangeDepartment += ChangeDepartmentIfNeeded;
           AppDelegate.Sender.OnRegionChanged += ChangeRegionIfNeeded;
           isFormVisible = true;
       }

       void UnSubscribeEvent()
       {
           AppDelegate.Sender.OnAppInitFinish -= AppInitFinishIfNeeded;
           AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
           AppDelegate.Sender.OnChangeAuth -= UpdateAuthIfNeeded;
           AppDelegate.Sender.OnChangeOrderType -= ChangeOrderTypeIfNeeded;
           AppDelegate.Sender.OnChangeDepartment -= ChangeDepartmentIfNeeded;
           AppDelegate.Sender.OnRegionChanged -= ChangeRegionIfNeeded;
       }

       /// <summary>
       /// Runs the handler on the UI thread when the form is visible. Otherwise the flag is left
       /// set for OnResumeForm, because the flag always becomes !isFormVisible. The other IsNeeded
       /// handlers follow the same pattern.
       /// </summary>
       void AppInitFinishIfNeeded()
       {
           if (isFormVisible)
           {
               RunOnUiThread(() => AppInitFinish());
           }
           isAppInitFinish = !isFormVisible;
       }

       void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
       {
           if (isFormVisible)
           {
               RunOnUiThread(() => UpdateImage(kind, id, fileName));
           }
           else
           {
               updateImageList.Add(new TabHostForm.UpdateImageProgress(kind, id, fileName));
           }
           isUpdateImage= !isFormVisible;
       }

       void UpdateAuthIfNeeded()
       {
           if (isFormVisible)
           {
               RunOnUiThread(() =>  UpdateAuth ());
           }

           isUpdateAuth = !isFormVisible;
       }

       void ChangeOrderTypeIfNeeded()
       {
           if (isFormVisible)
           {
               RunOnUiThread(() => ChangeOrderType());
           }

           isChangeOrderType = !isFormVisible;
       }

       /// <summary>
       /// A deferred change is replayed with AppSettings.DepartmentIdActive at resume time, not
       /// with the id carried by the event.
       /// </summary>
       void ChangeDepartmentIfNeeded(Guid departmentId)
       {
           if (isFormVisible)
           {
               RunOnUiThread(async () => await ChangeDepartmentAsync(departmentId));
           }
           isChangeDepartment = !isFormVisible;
       }

       void ChangeRegionIfNeeded()
       {
           if (isFormVisible)
           {
               RunOnUiThread(async () => await LoadFormAsync());
           }
           isUpdateRegion = !isFormVisible;
       }

       /// <summary>
       /// The action slider restarts on every resume. The first resume after creation returns early
       /// because SubscribeEvent already set isFormVisible. Later resumes replay the deferred
       /// events in a fixed order.
       /// </summary>
       void OnResumeForm()
       {
           if(actionList != null)
           {
               RunMarketingActionSlider ();
           }

           if (isFormVisible)
           {
               return;
           }

           isFormVisible = true;

           if (isAppInitFinish)
           {
               AppInitFinishIfNeeded();
           }

           if (isUpdateAuth)
           {
               UpdateAuthIfNeeded();
           }

           if (isUpdateImage)
           {
               UpdateResumeImageList();
           }

           if (isChangeOrderType)
           {
               ChangeOrderTypeIfNeeded();
           }

           if (isChangeDepartment)
           {
               ChangeDepartmentIfNeeded(AppSettings.DepartmentIdActive);
           }

           if (isUpdateRegion)
           {
               ChangeRegionIfNeeded();
           }
       }

       /// <summary>
       /// Marks the form hidden so events are deferred. It also drops queued images and cancels and
       /// disposes the action slider.
       /// </summary>
       void OnStopForm()
       {
           isFormVisible = false;
           updateImageList.Clear();

           if(ctsMarketingAction != null)
           {
               ctsMarketingAction.Cancel();
               ctsMarketingAction?.Dispose();
               ctsMarketingAction = null;
           }
       }

       void AppInitFinish()
       {
           if (AppSettings.Region.IsNull())
           {
               return;
           }

           Overload.SetText( btnRegion, AppSettings.Region);
       }

       /// <summary>
       /// Applies the queued image updates from newest to oldest and removes each one after use.
       /// </summary>
       void UpdateResumeImageList()
       {
           if(updateImageList == null)
           {
               return;
           }

           int i = updateImageList.Count - 1;
           while (updateImageList.Count > 0)
           {
               UpdateImage(updateImageList[i].Kind, updateImageList[i].ItemId, updateImageList[i].FileName);
               updateImageList.RemoveAt(i);
               i --;
           }
       }

       /// <summary>
       /// Group queries depend on PrivateMenuEnabled together with the bonus system state, so data
       /// is reloaded only when private menus are enabled.
       /// </summary>
       void UpdateAuth()
       {
            if (configExternal.PrivateMenuEnabled)
           {
               LoadDataSource ();
           }
       }

       /// <summary>
       /// isInitHeader makes InitHeader run once. isInitDepartment guards the one-time setup in
       /// SetDepartmentAdapter and the optional full department list at start.
       /// </summary>
       bool isInitHeader = false;
       bool isInitDepartment = false;
       
       /// <summary>
       /// Sets the order-type caption and the region caption, subscribes to events, raises the
       /// basket change so badges refresh, and starts the first load.
       /// </summary>
       async void OnCreateActivity()
       {
           Util.SetTextFont(AppConfig.FontSizeSmall, btnOrderType);

           if(configExternal.OrderTypeRequired)
           {
               OrderTypeSetVisible(AppSettings.OrderTypeActive != OrderTypeEnum.Unknow);

               if(AppSettings.OrderTypeActive == OrderTypeEnum.SelfService)
               {
                   Overload.SetText( btnOrderType, "С собой");
               }
               else
               if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside)
               {
                    Overload.SetText( btnOrderType, configExternal.SelfServiceInsideText);

               }
               else
               {
                   Overload.SetText( btnOrderType, "Доставка");
               }
           }
           else
           {
               OrderTypeSetVisible(false);
           }

           Overload.SetText(btnRegion, AppSettings.Region);
           RegionSetVisible(AppSettings.IsRegionMulty);

           SubscribeEvent();

           Overload.RaiseEventChangeBasket (this);
           await LoadFormAsync();
       }

       /// <summary>
       /// Choosing the current region does nothing. Otherwise the region is saved, the basket is
       /// cleared and basket badges refresh, and the region event is raised.
       /// </summary>
       async Task ChangeRegionAsync(string region)
       {
           if (region == AppSettings.Region)
           {
               return;
           }

           await AppSettings.UpdateRegion(region);
           DatabaseHelper.ClearBasket();
           Overload.RaiseEventChangeBasket(this);
           AppDelegate.Sender?.RaiseEventRegionChanged();
       }

       /// <summary>
       /// When an order type is chosen and terminal checks exist, the first entry that applies to
       /// every department (no DepartmentId) or to this department becomes the single active
       /// terminal. With no match the list becomes null, and ShowPopupDialog then opens the
       /// order-type form.
       /// </summary>
       async Task ChangeDepartmentAsync(Guid departmentId)
       {
           if (AppSettings.OrderTypeActive != OrderTypeEnum.Unknow && (AppSettings.ChkTerminalIdByDepartment?.Any() ?? false))
           {
               Guid? terminalId = AppSettings.ChkTerminalIdByDepartment?.FirstOrDefault(c => !c.DepartmentId.HasValue || c.DepartmentId == departmentId)?.TerminalId;
               AppSettings.TerminalIdActiveList = terminalId.HasValue ? new List<Guid> { terminalId.Value } : null;
           }

           // The department is saved and the event is raised only on an actual change. If the
           // event reaches ChangeDepartmentIfNeeded, the repeated call finds equal ids and does
           // not raise it again.
           if (AppSettings.DepartmentIdActive != departmentId)
           {
               await AppSettings.UpdateDepartmentAsync(departmentId);
               AppDelegate.Sender?.RaiseEventChangeDepartment(departmentId);
           }

           UpdateDepartmentView();
           DatabaseHelper.UpdateBasketSum();
           Overload.RaiseEventChangeBasket(this);
           LoadDataSource();
           ShowPopupDialog();
       }

       /// <summary>
       /// With no order type or no terminal checks, the button is hidden and the order-type popup
       /// rules are applied. Otherwise the caption is updated and the form is reloaded.
       /// </summary>
       async void ChangeOrderType()
       {
           if (AppSettings.OrderTypeActive == OrderTypeEnum.Unknow || AppSettings.ChkTerminalIdByDepartment == null || !AppSettings.ChkTerminalIdByDepartment.Any())
           {
               OrderTypeSetVisible(false);
               ShowPopupDialog();
               return;
           }

           if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfService)
           {
               Overload.SetText( btnOrderType, "С собой");
           }
           else
           if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside)
           {
               Overload.SetText( btnOrderType, configExternal.SelfServiceInsideText);
           }
           else
           {
               Overload.SetText( btnOrderType, "Доставка");
           }

           OrderTypeSetVisible(true);
           await LoadFormAsync();
       }

       /// <summary>
       /// Loads the departments of the current region. An empty result closes the form.
       /// </summary>
       async Task LoadFormAsync()
       {
           if(!isInitHeader)
           {
               InitHeader ();
               isInitHeader = true;
           }

           departmentList = await DatabaseHelper.GetDepartmentListAsync(AppSettings.Region);
           if(departmentList == null || departmentList.Count == 0)
           {
               CloseForm();
               return;
           }

           // Delete department without groups
            if((departmentList?.Count ?? 1) > 1 && configExternal.OrderTypeRequired && AppSettings.OrderTypeActive != OrderTypeEnum.Unknow)
           {
               List<Guid> departmentIdGroupIsEmpty = new List<Guid>();
                if (configExternal.OrderTypeRequired)
                {
                    List<Group> groupList = null;

                    foreach(Group department in departmentList)
                   {
                        groupList = await DatabaseHelper.GetGroupListByDepartmentAsync(AppSettings.Region, department.Id, AppSettings.OrderTypeActive, configExternal.PrivateMenuEnabled && !AppSettings.BonusSystem.IsActive);
                       
                        // Check stopList
                        List<Guid> terminalIdList = AppSettings.ChkTerminalIdByDepartment.Select(c => c.TerminalId).ToList();
                        List<Guid> stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();
                        groupList = groupList.Where(g => g.IsIncludedInMenu && !g.IsActionList && ((g.LinkList?.Any() ?? false) || IsProductAvailable(g.Id, stopList, terminalIdList))).ToList();

                        if (groupList != null && groupList.Any())
                        {
                            continue;
                        }
                       else
                       {
                           departmentIdGroupIsEmpty.Add(department.Id);
                       }
                   }
                }

               // The filter is applied only if at least one department survives it, so the strip
               // never becomes empty here.
               if(departmentList.Any(d => !departmentIdGroupIsEmpty.Contains(d.Id) && AppSettings.ChkTerminalIdByDepartment.Any(c => c.DepartmentId == null || c.DepartmentId == d.Id)))
               {
                   departmentList = departmentList.Where(d => !departmentIdGroupIsEmpty.Contains(d.Id) && AppSettings.ChkTerminalIdByDepartment.Any(c => c.DepartmentId == null || c.DepartmentId == d.Id)).ToList();
               }
           }

           SetDepartmentAdapter ();

           if(!isInitDepartment)
           {
               if(configExternal.DepartmentFullShowAtStart)
               {
                   if(departmentList.Count > 1)
                   {
                       ShowDepartmentFullList();
                   }
               }
               isInitDepartment = true;
           }

            // The current department is kept when it is still listed. Otherwise the first
            // department becomes active.
            if(departmentList.Count > 1)
           {
               await ChangeDepartmentAsync(departmentList.Any(x => x.Id == AppSettings.DepartmentIdActive) ? AppSettings.DepartmentIdActive : departmentList.First().Id);
           }
           else
           {
               await ChangeDepartmentAsync(departmentList.First().Id);
           }

           ShowPopupDialog();
       }

       /// <summary>
       /// When an order type is required but none is chosen, or there is not exactly one active
       /// terminal, the basket is cleared and the order-type form opens. Otherwise the button shows
       /// when any order type other than Unknow is available.
       /// </summary>
       void ShowPopupDialog()
       {
            if(configExternal.OrderTypeRequired)
            {
                if(AppSettings.OrderTypeActive == OrderTypeEnum.Unknow || AppSettings.TerminalIdActiveList == null || AppSettings.TerminalIdActiveList.Count != 1)
                {
                    OrderTypeSetVisible(false);
                    DatabaseHelper.ClearBasket();
                    Overload.RaiseEventChangeBasket (this);

                    ShowOrderTypeForm();
                    return;
                }
            }

            OrderTypeSetVisible(configExternal.OrderTypeRequired && configExternal.OrderTypeListAvailable.Any(x => x != OrderTypeEnum.Unknow));
       }

       /// <summary>
       /// Starts LoadDataSourceAsync without awaiting it, for callers that are not async.
       /// </summary>
       async void LoadDataSource()
       {
           await LoadDataSourceAsync ();
       }

        /// <summary>
        /// Reloads actions, and then groups or products depending on the mode, for the active
        /// department. The busy shadow is used only on the first load, while actionList is still
        /// null. StopProgress runs in finally, and SetAdapter follows only when the load completes.
        /// </summary>
        async Task LoadDataSourceAsync()
        {
            StartProgress(actionList == null);
            try
            {
                if (configExternal.MarketingActionAvailable && !configExternal.MarketingActionMainHidden)
                {
                    // Only actions active at the current time are kept.
                    actionList = (await DatabaseHelper.GetActionListAsync(AppSettings.Region, AppSettings.DepartmentIdActive, AppSettings.TerminalIdActiveList))?.Where(x => x.IsActive(DateTime.Now)).ToList();
                }

                if (!configExternal.GroupListHidden)
                {
                    groupList = await DatabaseHelper.GetGroupListByDepartmentAsync(AppSettings.Region, AppSettings.DepartmentIdActive, AppSettings.OrderTypeActive, configExternal.PrivateMenuEnabled && !AppSettings.BonusSystem.IsActive);
                    List<Guid> stopList = DatabaseHelper.GetStopListByTerminal(AppSettings.TerminalIdActiveList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();
                    groupList = groupList.Where(g => g.IsIncludedInMenu && !g.IsActionList && ( g.LinkList != null || IsProductAvailable(g.Id, stopList, AppSettings.TerminalIdActiveList) ) ).ToList();
                }
                else
                {
                    List<ProductEx> productExListAll = await DatabaseHelper.GetProductExListByDepatmentAsync(AppSettings.Region, AppSettings.DepartmentIdActive, AppSettings.OrderTypeActive);
                    // Only products with a parent group are kept. A null list returns early, which
                    // skips SetAdapter.
                    productExList = productExListAll?.Where(x => x.Product.ParentGroup != null && x.Product.ParentGroup != Guid.Empty).ToList();

                    if (productExList == null)
                    {
                        return;
                    }

                    List<Guid> terminalIdList = AppSettings.TerminalIdActiveList;
                    List<Guid> stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();

                    // A product is kept unless every active terminal appears in its
                    // ProhibitedToSaleOn list. A null terminal list or a null prohibition list
                    // keeps it.
                    productExList = productExList.Where(p => p.Product.IsIncludedInMenu && (terminalIdList == null || p.Product.ProhibitedToSaleOn == null || terminalIdList.Except(p.Product.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any())).ToList();

                    if (stopList != null && stopList.Any() && terminalIdList != null && terminalIdList.Any())
                    {
                        if (AppConfig.External.ProductInStopListVisible)
                        {
                            productExList.ForEach(productEx =>
                           {   // Show product but not available
                               // A product counts as stopped when its id appears at least as often
                               // as there are active terminals. With 2 terminals and stops on
                               // both, it is marked unavailable or removed; a stop on only one
                               // terminal leaves it as it is.
                               if (productEx?.Product != null && stopList.Count(s => s == productEx.Product.Id) >= terminalIdList.Count)
                               {
                                   productEx.Product.Unavailable = true;
                               }
                           });
                        }
                        else
                        {
                            productExList = productExList.Where(p => stopList.Count(s => s == p.Product.Id) < terminalIdList.Count).ToList();
                        }
                    }
                    // Prices and default modifier sums are recomputed for the active terminals.
                    productExList.ForEach(productEx =>
                   {
                       productEx?.Product?.PriceByTerminalUpdate();
                       productEx?.Product?.ModifierDefaultSumByTerminalUpdate();
                   });
                }
            }
            finally
            {
                StopProgress();
            }

           SetAdapter();
       }

       /// <summary>
       /// Source for the pending auto-slide wait. RunMarketingActionSlider replaces it, and
       /// StopMarketingActionSlider and OnStopForm cancel it.
       /// </summary>
       CancellationTokenSource ctsMarketingAction = null;

       /// <summary>
       /// Waits MarketingActionSlideInterval seconds and then advances. An interval of 0 disables
       /// auto-slide. Each call cancels the previous wait, so only the latest call advances.
       /// </summary>
       async void RunMarketingActionSlider()
       {
           if(actionList == null || !actionList.Any() || configExternal.MarketingActionSlideInterval == 0)
           {
               return;
           }

            StopMarketingActionSlider();

           ctsMarketingAction = new CancellationTokenSource ();
           try
           {
                await Task.Delay(TimeSpan.FromSeconds(configExternal.MarketingActionSlideInterval), ctsMarketingAction.Token);
           }
           catch
           {
               return;
           }

           await MarketingActionGoToNext ();
       }

       void StopMarketingActionSlider()
       {
           if(ctsMarketingAction != null)
           {
               ctsMarketingAction.Cancel ();
           }
       }

       /// <summary>
       /// Reloads the active actions first. If their count or id order changed, the list is
       /// replaced and the pager rebound, which restarts the slider. A single unchanged action only
       /// rearms the timer. Otherwise the pager moves to the next page, and the page scroll
       /// restarts the timer.
       /// </summary>
       async Task MarketingActionGoToNext()
       {
           if(actionList == null || !actionList.Any ())
           {
               return;
           }

           List<MarketingAction> newActionList = (await DatabaseHelper.GetActionListAsync(AppSettings.Region, AppSettings.DepartmentIdActive)).Where( x => x.IsActive(DateTime.Now)).ToList();

           bool isChanged = false;
           if(actionList.Count != newActionList.Count)
           {
               isChanged = true;
           }
           else
           {
               int i = 0;
               while(i < actionList.Count)
               {
                   if(actionList [i].Id != newActionList [i].Id)
                   {
                       isChanged = true;
                       break;
                   }
                   i++;
               }
           }

           if(isChanged )
           {
               actionList = newActionList;

                UpdateActionAdapter();
                return;
           }

           if(actionList.Count <= 1 && !isChanged)
           {
                RunMarketingActionSlider ();
               return;
           }


               ActionViewSelectGoToNext ();
       }

       /// <summary>
       /// Returns true when some product in the group is sellable on at least one active terminal
       /// and is not stopped on all of them. The stop list is ignored when products in the stop
       /// list stay visible. A null product list returns false.
       /// </summary>
       bool IsProductAvailable(Guid groupId, List<Guid> stopList, List<Guid> terminalIdList)
       {
           var productList = DatabaseHelper.GetProductListByGroup(groupId);
           if(productList == null)
           {
               return false;
           }

           bool isShowStopList = configExternal.ProductInStopListVisible;

           return productList.Where(p => (terminalIdList == null || p.ProhibitedToSaleOn == null || terminalIdList.Except(p.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any())
                                         && ( stopList == null || isShowStopList || terminalIdList == null || stopList.Count == 0 || stopList.Count(s => s == p.Id) < terminalIdList.Count )).ToList().Any();
       }

       /// <summary>
       /// Seconds the department strip stays where the user scrolled it before UpdateDepartmentView
       /// recentres the active item.
       /// </summary>
       const int departmentSlideTimeout = 2;
       CancellationTokenSource ctsDepartmentSlide;
       /// <summary>
       /// Restarts the wait on each call, so only the scroll that comes last, followed by 2 s of
       /// quiet, triggers UpdateDepartmentView on the UI thread.
       /// </summary>
       async void RunTimerDepartmentSlide()
       {
           CancelTimerDepartmentSlide ();

           using (ctsDepartmentSlide = new System.Threading.CancellationTokenSource())
           {
               try
               {
                   await Task.Delay(TimeSpan.FromSeconds(departmentSlideTimeout), ctsDepartmentSlide.Token);
               }
               catch
               {
                   return;
               }
           }

           RunOnUiThread (UpdateDepartmentView);

           CancelTimerDepartmentSlide();
       }

        /// <summary>
        /// Cancels and disposes any pending wait. Exceptions from a source that is already disposed
        /// are ignored, and the field ends up null in every case.
        /// </summary>
        void CancelTimerDepartmentSlide()
        {
            try
            {
                if (ctsDepartmentSlide != null)
                {
                    ctsDepartmentSlide.Cancel();
                }

                if (ctsDepartmentSlide != null)
                {
                    ctsDepartmentSlide.Dispose();
                }
            }
            catch
            {
                ctsDepartmentSlide = null;
            }

            ctsDepartmentSlide = null;
        }
   }
}
