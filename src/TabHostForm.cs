/*
 * Runs the app's main tabbed screen and its start-up sequence. It builds the tab bar from the
 * configured tab list and sizes placeholder views behind the transparent status and navigation
 * bars. It routes push messages and incoming intents to a tab, usually the profile group. App-wide
 * events from AppDelegate.Sender are handled on the UI thread while the screen is visible;
 * otherwise they are flagged and replayed from OnResume. Once initialization finishes, a
 * thread-pool task refreshes payment types, stop list, organization info, streets, work breaks,
 * the push token, the profile and images, recording each new revision in AppSettings.
 */
namespace LanviZa
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Android;
    using Android.Animation;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Net;
    using Android.OS;
    using Android.Runtime;
    using Android.Text;
    using Android.Util;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;

    using AndroidX.Core.Content;
    using AndroidX.Core.Graphics;
    using AndroidX.Core.View;

    using Newtonsoft.Json;

    using static LanviZa.StartForm;

    #endregion


    /// <summary>
    /// SingleTop launch mode means an intent sent while this activity is on top is delivered to
    /// OnNewIntent and does not create a second instance; that is how paramShowActivity and push
    /// extras reach an open screen.
    /// </summary>
    [Activity(Name = "com.melvanor.dm.gallator.TabHostForm", Label = "Главный экран", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop, Exported = false)]
    [IntentFilter(new[] { "GroupListForm" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    [Obsolete]
    public class TabHostForm : TabActivity
    {
        #region Variable

        // Placeholder view drawn under the transparent status bar; its ColorDrawable is the
        // "previous color" that SetStatusBarColor compares against before repainting or animating.
        View vStatusBar;

        // Placeholder view under the transparent navigation bar; its height starts at heightNavbar
        // and is only ever enlarged by the inset listener set up in OnCreate.
        View vNavigationBar;

        // Cached once in OnCreate from ListViewBGIsLight; SetStatusBarBackground uses it to choose
        // dark or light status bar icons when the bar is transparent over the profile screen.
        bool listViewBGIsLight;

        // Request code for the order send form; the online pay success path also restarts that
        // form under this code, so its result returns to the first case of OnActivityResult.
        const int REQUESTCODE_ORDER_SEND_NEW = 3;

        // Request code for the online pay form, used by RestoreSavedStateIfNeeded and answered in
        // OnActivityResult.
        const int REQUESTCODE_ONLINE_PAY = 4;

        TabHost host;
        // Set only when the activity was created from a push intent that carried the "reload"
        // extra; RestoreSavedStateIfNeeded then opens the stored message.
        private bool pushForm;
        private Message message;

        // Largest bottom inset seen so far, in pixels; it never shrinks, so the navigation
        // placeholder keeps its largest height across inset updates.
        int heightNavbar = 0;

        // True for two seconds after the first back press; a second press inside that window lets
        // base.OnBackPressed close the screen.
        bool isCloseable;

        // Created lazily by RunTimerCloaseApp and reused for later presses; OnDestroy cancels and
        // disposes it so a pending delay ends in the catch branch.
        CancellationTokenSource timerCloseApp;

        // True between resume and pause (SubscribeEvent also sets it during OnCreate); every
        // *IfNeeded handler checks it to decide between running now and deferring to OnResumeForm.
        bool isFormVisible = false;

        // Deferred-event flags: each is set when its event arrives while the screen is paused and
        // is consumed by OnResumeForm.
        private bool isAppInitStart = false;
        private bool isAppInitFinish = false;
        private bool isUpdateAuth = false;
        private bool isUpdateBasketCount = false;
        private bool isChangeOrderType = false;

        // Snapshot of AppConfig.External taken in OnCreate; RestoreSavedStateIfNeeded and
        // ShowPopupDialog read it, while other methods read AppConfig.External directly.
        private ConfigExternal configExternal = null;
        #endregion


        // Calls base first, then replays any app events that were deferred while the screen was
        // paused.
        protected override void OnResume()
        {
            base.OnResume();
            this.OnResumeForm();
        }


        // Only marks the screen invisible; event subscriptions stay attached until OnDestroy, so
        // events arriving now are flagged for later instead of handled.
        protected override void OnPause()
        {
            base.OnPause();
            this.OnStopForm();
        }


        protected override void OnDestroy()
        {
            // Cancelling makes the awaited Task.Delay in RunTimerCloaseApp throw, so it returns
            // without writing isCloseable on a destroyed activity; the field is nulled so nothing
            // reuses the disposed source.
            if (this.timerCloseApp != null)
            {
                this.timerCloseApp.Cancel();
                this.timerCloseApp.Dispose();
                this.timerCloseApp = null;
            }
            // Detaches from the shared AppDelegate.Sender events so they stop calling back into
            // this destroyed instance.
            this.UnSubscribeEvent();
            base.OnDestroy();
        }


        // Handles results of the order send and online pay forms; both cases read everything from
        // the data extras, so a missing intent ends handling with no message.
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            switch (requestCode)
            {
                case TabHostForm.REQUESTCODE_ORDER_SEND_NEW:
                    {
                        if (data == null)
                        {
                            return;
                        }
                        // A cancelled order send shows the returned message, with the call flag
                        // from the extras passed to the popup; an OK result shows nothing here.
                        if (resultCode == Result.Canceled)
                        {
                            Util.ShowPopupDialog(this, "Отправка заказа", data.GetStringExtra("paramMessage"), data.GetBooleanExtra("paramIsCall", false));
                        }
                    }
                    return;

                case TabHostForm.REQUESTCODE_ONLINE_PAY:
                    {
                        if (data == null)
                        {
                            return;
                        }
                        // After a successful payment the order request comes back as JSON and is
                        // handed to the order send form, chaining pay into send; any other result
                        // shows the returned message.
                        if (resultCode == Result.Ok)
                        {
                            var orderRequest = JsonConvert.DeserializeObject<OrderRequest>(data.GetStringExtra("paramOrderRequest"));
                            if (orderRequest != null)
                            {
                                OrderSendNewForm.Restore(this, TabHostForm.REQUESTCODE_ORDER_SEND_NEW, orderRequest);
                            }
                        }
                        else
                        {
                            Util.ShowPopupDialog(this, "Оплата заказа", data.GetStringExtra("paramMessage"), data.GetBooleanExtra("paramIsCall", false));
                        }
                    }
                    return;
            }
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Inset handler: when the gesture inset is at least the navigation bar inset, its
            // bottom becomes the candidate height, and the placeholder grows only if that is
            // larger than before. Example: bars 48, gestures 63 gives 63; a later update of 48/48
            // is not above 63, so nothing changes. If gestures are smaller than the bars nothing
            // is applied.
            void insetListener_OnUpdate()
            {
                int heightNavbarWindow = 0;
                var insets = ViewCompat.GetRootWindowInsets(this.Window.DecorView);
                if (insets != null)
                {
                    var insetsNavigationBars = insets.GetInsets(WindowInsetsCompat.Type.NavigationBars());
                    var insetsSystemGestures = insets.GetInsets(WindowInsetsCompat.Type.SystemGestures());

                    if (insetsNavigationBars != null && insetsSystemGestures != null && insetsSystemGestures.Bottom >= insetsNavigationBars.Bottom)
                    {
                        heightNavbarWindow = insetsSystemGestures.Bottom;

                        if (heightNavbarWindow > this.heightNavbar)
                        {
                            this.heightNavbar = heightNavbarWindow;

                            this.vNavigationBar.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, this.heightNavbar);
                            this.vNavigationBar.RequestLayout();
                        }
                    }

                }
            }

            base.OnCreate(savedInstanceState);

            // A launch that carries a complete push message (title and body) without the "reload"
            // extra is bounced to StartForm with the same extras and this instance finishes; with
            // "reload" set, pushForm marks the message to be opened after start-up.
            if (this.Intent.Extras != null)
            {
                this.message = MyFirebaseMessagingService.GetMessageExtras(this.Intent.Extras);
                if (this.message != null && this.message.Title.IsNotNull() && this.message.Body.IsNotNull())
                {
                    if (this.Intent.GetBooleanExtra("reload", false) == false)
                    {
                        this.Finish();
                        this.StartActivity(new Intent(this, typeof(StartForm)).AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop).PutExtras(this.Intent.Extras));
                        return;
                    }
                    this.pushForm = true;
                }
            }
            
            this.configExternal = AppConfig.External;

            SetContentView(Resource.Layout.TabHostForm);

            // On API 27 and higher the light-navigation-bar flag is added when the tab bar color
            // is light, so the system draws dark navigation icons over it; existing flags are kept
            // by OR-ing.
            if ((int)Build.VERSION.SdkInt >= 27)
            {
                int controlFlags = (int)this.Window.DecorView.SystemUiVisibility;
                if (Util.IsLight(Util.GetTabBarBGColor()))
                {
                    controlFlags = controlFlags | (int)SystemUiFlags.LightNavigationBar;
                }
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)controlFlags;
            }

            // Edge-to-edge window with transparent system bars: content extends under both bars,
            // and the two placeholder views supply the visible bar colors.
            this.Window.AddFlags(WindowManagerFlags.LayoutNoLimits);
            this.Window.SetStatusBarColor(Color.Transparent);
            this.Window.SetNavigationBarColor(Color.Transparent);
            // The listener is attached to the decor view here, but the handler is only hooked
            // below, and not on every API level.
            var insetListener = new OnApplyWindowInsetsListener();
            ViewCompat.SetOnApplyWindowInsetsListener(this.Window.DecorView, insetListener);


            this.listViewBGIsLight = this.ListViewBGIsLight();
            this.host = this.FindViewById<TabHost>(Android.Resource.Id.TabHost);
            
            this.vStatusBar = FindViewById<View>(Resource.Id.viewStatusBar);
            // Status placeholder height is fixed once to the measured status bar height; it is not
            // updated from insets.
            this.vStatusBar.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Overload.GetStatusBarHeight(this));
            this.vStatusBar.RequestLayout();
            
            this.vNavigationBar = FindViewById<View>(Resource.Id.viewNavigationBar);
            // Starts at heightNavbar, which is 0 for a new instance; the inset handler enlarges it
            // later.
            this.vNavigationBar.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, this.heightNavbar);
            this.vNavigationBar.RequestLayout();

            this.vNavigationBar.SetBackgroundColor(Util.GetTabBarBGColor());

            // On Android 11 (API 30) the inset handler is not hooked, so the navigation
            // placeholder keeps its initial height; elsewhere the -= before += keeps a single
            // subscription.
            if (Build.VERSION.SdkInt != BuildVersionCodes.R)
            {
                insetListener.OnUpdate -= insetListener_OnUpdate;
                insetListener.OnUpdate += insetListener_OnUpdate;
            }

            // Setup with the LocalActivityManager is required before adding tabs whose content is
            // an activity intent; each hosted activity is then reachable by its tab tag through
            // that manager.
            this.host.Setup(this.LocalActivityManager);
            this.host.TabChanged -= this.host_TabChanged;
            this.host.TabChanged += this.host_TabChanged;
            this.host.TabWidget.SetBackgroundColor(Util.GetTabBarBGColor());

            UpdateTabList();

            // Queues a basket badge refresh. The first OnResume after creation returns early from
            // OnResumeForm because SubscribeEvent already marks the screen visible, so this flag
            // is acted on only after a later pause and resume.
            this.isUpdateBasketCount = true;
            this.SubscribeEvent();
            
            // Without an initialized database the download prompt leads to AppInitStart; otherwise
            // initialization is finished directly, the badge is filled, and a saved order or a
            // pending push message is reopened.
            if (AppSettings.DbIsInit==false)
            {
                TabHostForm.ShowDownloadNotification(this);
            }
            else 
            {
                this.AppInitFinish();
                
                this.UpdateBasketCount();
                this.RestoreSavedStateIfNeeded();
            }
        }


        // Sets or clears the light-status-bar flag; textIsDark overrides the color test. Example:
        // white with textIsDark null gives IsLight true, so dark icons; transparent with
        // textIsDark false clears the flag. LayoutStable is added in both branches.
        void setStatusBarColor(Color color, bool? textIsDark = null)
        {
            if (textIsDark ?? Util.IsLight(color))
            {
                int controlFlags = (int)this.Window.DecorView.SystemUiVisibility;
                controlFlags = controlFlags | (int)SystemUiFlags.LightStatusBar | (int)SystemUiFlags.LayoutStable;
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)controlFlags;
            }
            else
            {
                int controlFlags = (int)this.Window.DecorView.SystemUiVisibility;
                controlFlags = controlFlags & ~(int)SystemUiFlags.LightStatusBar;
                controlFlags = controlFlags | (int)SystemUiFlags.LayoutStable;
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)controlFlags;
            }
        }


        // Icon darkness is updated on every call, but the placeholder is repainted only when the
        // color differs from its current ColorDrawable color; any other background counts as
        // transparent. With animation the change runs over 500 ms.
        public void SetStatusBarColor(Color color, bool animation = false, bool? textIsDark = null)
        {
            this.setStatusBarColor(color, textIsDark);

            var previousColor = (this.vStatusBar.Background as ColorDrawable)?.Color ?? Color.Transparent;
            if (previousColor != color)
            {
                if (animation)
                {
                    this.vStatusBar.SetBackgroundColorWithAnimation(color, 500);
                }
                else
                {
                    this.vStatusBar.SetBackgroundColor(color);
                }
            }
        }


        #region Saved State if Need

        // Only when async order sending is enabled: a saved online payment takes precedence over a
        // saved order send, and reopening either returns early, so a pending push message is not
        // opened in the same pass.
        void RestoreSavedStateIfNeeded()
        {
            if (this.configExternal.SendOrderAsync)
            {
                if (this.configExternal.OrderSendCrashRestore && AppSettings.OnlinePaySavedState?.OrderRequest != null)
                {
                    OnlinePayForm.Restore(this, TabHostForm.REQUESTCODE_ONLINE_PAY, AppSettings.OnlinePaySavedState.OrderRequest);
                    return;
                }
                else
                {
                    if (this.configExternal.OrderSendCrashRestore && AppSettings.OrderSendSavedState?.OrderRequest != null)
                    {
                        OrderSendNewForm.Restore(this, TabHostForm.REQUESTCODE_ORDER_SEND_NEW, AppSettings.OrderSendSavedState.OrderRequest);
                        return;
                    }
                }
            }

            // Opens the push message that started this activity with the "reload" extra.
            if (this.pushForm && this.message != null)
            {
                this.PushForm(this.message);
            }
        }

        #endregion


        #region TabHost

        // Recolors every indicator, with only the current tab marked selected; the event args are
        // not read, so other methods call it directly with null.
        void host_TabChanged(object sender, TabHost.TabChangeEventArgs e)
        {
            for (int i = 0; i < this.host.TabWidget.TabCount; i++)
            {
                this.TabIndicatorSelect(this.host.TabWidget.GetChildAt(i), i == this.host.CurrentTab);
            }
        }

        #endregion

        #region Loyalitty

        // A prevIndex equal to the current tab means nothing changed and the call is skipped; -1
        // forces a recompute. The status bar is transparent only on the profile tab (tag
        // MenuActivityGroup) when the bonus system is active and its current screen is MenuForm;
        // otherwise it uses StatusBarBG with icon color chosen from that color.
        void SetStatusBarBackground(int prevIndex = -1)
        {
            if (this.host == null || prevIndex == this.host.CurrentTab)
            {
                return;
            }
            Color color = AppColor.StatusBarBG;
            bool? textIsDark = null;
            string identity = this.host.TabWidget.GetChildAt(this.host.CurrentTab).GetIdentity();
            // The tab tag is the hosted class name, so the same string finds both the indicator
            // and the hosted activity in LocalActivityManager.
            if (identity == typeof(MenuActivityGroup).Name && AppSettings.BonusSystem.IsActive && (this.LocalActivityManager.GetActivity(identity) as MenuActivityGroup).GetCurrentActivityType() == typeof(MenuForm))
            {
                color = Color.Transparent;
                textIsDark = this.listViewBGIsLight;
            }
            this.SetStatusBarColor(color, false, textIsDark);
        }


        // A non-transparent list background is judged by its own color. A transparent one is
        // judged by the top strip of the loyalty background drawable, as tall as the status bar
        // and as wide as the screen, e.g. Rect(0, 0, 1080, 72). A failed decode or a failed area
        // check counts as light.
        public bool ListViewBGIsLight()
        {
            if (!Util.IsTransparent(AppColor.ListViewBG))
            {
                return Util.IsLight(AppColor.ListViewBG);
            }
            Bitmap bitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.loyalitymain_bg);
            if (bitmap == null)
            {
                return true;
            }
            int statusBarHeght = Overload.GetStatusBarHeight(this);
            try
            {
                return !Util.IsDarkArea(bitmap, new Rect(0, 0, Resources.DisplayMetrics.WidthPixels, statusBarHeght));
            }
            catch
            {
                return true;
            }
        }

        #endregion


        #region Auth

        // An auth change only recomputes the status bar, because its transparent variant depends
        // on the bonus system being active.
        void UpdateAuth()
        {
            SetStatusBarBackground(-1);
        }

        #endregion


        #region Menu Onclick

        // Tag comes from the indicator view's identity and is mapped to a tab index; an unknown
        // tag is ignored. prevIndex is taken before switching so SetStatusBarBackground sees a
        // real change. Tapping the tab already shown instead returns that tab's activity group to
        // its root screen.
        void tabIndicator_Click(object sender, EventArgs e)
        {
            Util.VibrateLight(this);
            string tag = (sender as View).GetIdentity();
            int index = this.host.GetTabIndexByTag(tag);
            if (index == -1)
            {
                return;
            }
            if (this.host.CurrentTab != index)
            {
                int prevIndex = this.host.CurrentTab;
                this.host.CurrentTab = index;
                this.SetStatusBarBackground(prevIndex);
                this.host_TabChanged(sender, null);
            }
            else
            {
                this.FinishAllActivityByTabs(tag);
            }
        }


        // Rebuilds all tabs in TabList order; unknown names are skipped. Each tab's tag and its
        // indicator's identity are the hosted class name, which later lookups depend on. "about"
        // and "aboutweb" share a title and icon but host different classes. The -= before += keeps
        // one click handler per indicator. Because this runs from OnCreate and again from
        // AppInitFinish, each rebuild resets selection to the first tab.
        void UpdateTabList()
        {
            this.host.ClearAllTabs();
            foreach (string tab in AppConfig.External.TabList)
            {
                switch (tab)
                {
                    case "loyality":
                        {
                            Type classType = typeof(LoyalityForm);

                            // home
                            TabHost.TabSpec spec = this.host.NewTabSpec(classType.Name);
                            spec.SetIndicator(this.GetTabIndicatorView(this.host.Context, classType.Name, "Домой", Resource.Drawable.menu_footer_icon5));
                            spec.SetContent(new Intent().SetClass(this, classType));
                            this.host.AddTab(spec);
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click -= this.tabIndicator_Click;
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click += this.tabIndicator_Click;
                            break;
                        }
                    case "menu":
                        {
                            Type classType = typeof(GroupListActivityGroup);

                            // menu
                            TabHost.TabSpec spec = this.host.NewTabSpec(classType.Name);
                            spec.SetIndicator(this.GetTabIndicatorView(this.host.Context, classType.Name, "Меню", Resource.Drawable.menu_footer_icon2));
                            spec.SetContent(new Intent().SetClass(this, classType));
                            this.host.AddTab(spec);
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click -= this.tabIndicator_Click;
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click += this.tabIndicator_Click;
                            break;
                        }
                    case "profile":
                        {
                            Type classType = typeof(MenuActivityGroup);

                            // profile
                            TabHost.TabSpec spec = this.host.NewTabSpec(classType.Name);
                            spec.SetIndicator(this.GetTabIndicatorView(this.host.Context, classType.Name, "Профиль", Resource.Drawable.menu_footer_icon4));
                            spec.SetContent(new Intent().SetClass(this, classType));
                            this.host.AddTab(spec);
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click -= this.tabIndicator_Click;
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click += this.tabIndicator_Click;
                            break;
                        }
                    case "basket":
                        {
                            Type classType = typeof(BasketForm);

                            // basket
                            TabHost.TabSpec spec = this.host.NewTabSpec(classType.Name);
                            spec.SetIndicator(this.GetTabIndicatorView(this.host.Context, classType.Name, "Корзина", Resource.Drawable.menu_footer_icon1));
                            spec.SetContent(new Intent().SetClass(this, classType));
                            this.host.AddTab(spec);
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click -= this.tabIndicator_Click;
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click += this.tabIndicator_Click;
                            break;
                        }
                    case "about":
                        {
                            Type classType = typeof(AboutActivityGroup);

                            // about
                            TabHost.TabSpec spec = this.host.NewTabSpec(classType.Name);
                            spec.SetIndicator(this.GetTabIndicatorView(this.host.Context, classType.Name, "Контакты", Resource.Drawable.menu_footer_icon3));
                            spec.SetContent(new Intent().SetClass(this, classType));
                            this.host.AddTab(spec);
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click -= this.tabIndicator_Click;
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click += this.tabIndicator_Click;
                            break;
                        }
                    case "aboutweb":
                        {
                            Type classType = typeof(AboutWebForm);

                            // about
                            TabHost.TabSpec spec = this.host.NewTabSpec(classType.Name);
                            spec.SetIndicator(this.GetTabIndicatorView(this.host.Context, classType.Name, "Контакты", Resource.Drawable.menu_footer_icon3));
                            spec.SetContent(new Intent().SetClass(this, classType));
                            this.host.AddTab(spec);
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click -= this.tabIndicator_Click;
                            this.host.TabWidget.GetChildAt(this.host.TabWidget.TabCount - 1).Click += this.tabIndicator_Click;
                            break;
                        }
                }
            }
            // Selects the first configured tab, then applies indicator colors and the status bar
            // directly, since re-selecting an already current tab does not change it.
            this.host.SetCurrentTabByTag(this.host.TabWidget.GetChildAt(0).GetIdentity());
            this.host_TabChanged(this.host, null);

            this.SetStatusBarBackground(-1);
        }


        // Blocking dialog with only a retry button in the cancel slot; retry raises AppInitStart,
        // which reruns the whole background load. It cannot be dismissed any other way.
        void ForceClose(string message = null)
        {
            void dialog_CancelClick()
            {
                AppDelegate.Sender?.RaiseEventAppInitStart();
            }
            var dialog = new PopupSimpleDialog("Запуск приложения", message, null, "Повторить", null);
            dialog.CancelClick -= dialog_CancelClick;
            dialog.CancelClick += dialog_CancelClick;
            dialog.Cancelable = false;
            dialog.Show(this);
        }


        // Non-cancelable agreement dialog; accepting stores the current agreement text in
        // AppSettings, so ShowPopupDialog stops showing it until the configured text changes.
        void ShowUserAgreement()
        {
            void dialog_OkClick()
            {
                AppSettings.UserAgreement = AppConfig.External.UserAgreement;
            }
            var dialog = new PopupUserAgreementDialog("Соглашение", AppConfig.External.UserAgreement, "Согласен");
            dialog.OnAccept -= dialog_OkClick;
            dialog.OnAccept += dialog_OkClick;
            dialog.Cancelable = false;
            dialog.Show(this);
        }


        // Passed to StartForm.LoadBackgroundDataAsync; declining a recommended update sets it
        // false, so the retried load skips that check for the rest of this activity's life.
        bool IsCheckRecommendedUpdate = true;
        // A recommended update adds a "not now" button that retries start-up without the check; a
        // mandatory one offers only the update button. Update opens the store link and then raises
        // AppInitFinish even if the link could not be launched; an empty link returns without
        // raising it.
        void ShowUpdateNotification(string message, bool isRecommended)
        {
            void dialog_OtherClick()
            {
                this.IsCheckRecommendedUpdate = false;
                AppDelegate.Sender?.RaiseEventAppInitStart();
            }
            void dialog_OkClick()
            {
                string link = UtilShared.GetUpdateLink(Util.GetAppStore(this));
                if (link.IsNotNull() == false)
                {
                    return;
                }
                try
                {
                    this.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(link)));
                }
                catch
                {
                    Util.ToastShow("Не удается обновить приложение. Попробуйте удалить приложение и установить его заново", ToastLength.Short, this);
                }
                AppDelegate.Sender?.RaiseEventAppInitFinish();
            }
            var dialog = new PopupSimpleDialog("Обновление", message, "Обновить", null, isRecommended ? "Не сейчас" : null);
            dialog.OtherClick -= dialog_OtherClick;
            dialog.OtherClick += dialog_OtherClick;
            dialog.OkClick -= dialog_OkClick;
            dialog.OkClick += dialog_OkClick;
            dialog.Show(this);
        }

        // Inflates one footer indicator, stores the tab tag as its identity, sets icon and bold
        // title, and hides the count badge, which only UpdateBasketBadget shows again.
        View GetTabIndicatorView(global::Android.Content.Context context, string tag, string title, int icon)
        {
            View view = View.Inflate(context, Resource.Layout.MenuFooter_View, null);
            view.SetIdentity(tag);

            (view.FindViewById<ImageView>(Resource.Id.imageView1)).SetImageResource(icon);

            TextView textViewTitle = (TextView)view.FindViewById(Resource.Id.textView1);
            textViewTitle.Text = title;
            Util.SetTextFontBold(textViewTitle);

            (view.FindViewById<View>(Resource.Id.textViewCount)).Visibility = ViewStates.Gone;

            return view;
        }

        // Selected: TabBarItemSelect, or ButtonSelectBG when that is transparent, at full alpha.
        // Unselected: TabBarItem, else ListViewBottomPanelText, else FormTextListView, at 0.4
        // alpha for both icon and text.
        void TabIndicatorSelect(View view, bool isSelected)
        {
            var imageView = view.FindViewById<ImageView>(Resource.Id.imageView1);
            var textView = view.FindViewById<TextView>(Resource.Id.textView1);

            if (isSelected)//selected
            {
                var color = Util.IsTransparent(AppColor.TabBarItemSelect) ? AppColor.ButtonSelectBG : AppColor.TabBarItemSelect;
                imageView.SetColorFilter(color);
                imageView.Alpha = 1.0F;
                textView.SetTextColor(color);
                textView.Alpha = 1.0F;
            }
            else//not select
            {
                var color = Util.IsTransparent(AppColor.TabBarItem) ? (Util.IsTransparent(AppColor.ListViewBottomPanelText) ? AppColor.FormTextListView : AppColor.ListViewBottomPanelText) : AppColor.TabBarItem;
                imageView.SetColorFilter(color);
                imageView.Alpha = 0.4F;
                textView.SetTextColor(color);
                textView.Alpha = 0.4F;
            }
        }


        // A null tag resets all three activity groups; a specific tag resets only the matching
        // one; tags of other tabs match no branch and do nothing. A group is skipped when its tab
        // has not been opened yet and GetActivity returns null.
        public void FinishAllActivityByTabs(string tag = null)
        {
            Activity activity;
            if (tag == null || tag == typeof(GroupListActivityGroup).Name)
            {
                activity = this.LocalActivityManager.GetActivity(typeof(GroupListActivityGroup).Name);
                if (activity != null)
                {
                    (activity as GroupListActivityGroup).FinishChildActivity();
                }
            }

            if (tag == null || tag == typeof(MenuActivityGroup).Name)
            {
                activity = this.LocalActivityManager.GetActivity(typeof(MenuActivityGroup).Name);
                if (activity != null)
                {
                    (activity as MenuActivityGroup).FinishChildActivity();
                }
            }

            if (tag == null || tag == typeof(AboutActivityGroup).Name)
            {
                activity = this.LocalActivityManager.GetActivity(typeof(AboutActivityGroup).Name);
                if (activity != null)
                {
                    (activity as AboutActivityGroup).FinishChildActivity();
                }
            }
        }

        #endregion


        #region Basket Badget

        // Reads the basket count from the database and pushes it to the badge; it runs on the UI
        // thread because it touches views.
        void UpdateBasketCount()
        {
            int count = DatabaseHelper.GetBasketCount();
            this.UpdateBasketBadget(count);
        }


        // Finds the basket indicator by its identity; with no basket tab configured it returns.
        // Count 0 hides the badge, any other value shows it, e.g. 3 shows "3".
        void UpdateBasketBadget(int count)
        {
            TabHost host = (TabHost)this.FindViewById(Android.Resource.Id.TabHost);
            View tvChild = null;
            for (int i = 0; i < host.TabWidget.TabCount; i++)
            {
                if (host.TabWidget.GetChildAt(i).GetIdentity() == typeof(BasketForm).Name)
                {
                    tvChild = host.TabWidget.GetChildAt(i);
                }
            }
            
            if (tvChild == null)
            {
                return;
            }

            if (count == 0)
            {
                (tvChild.FindViewById<View>(Resource.Id.textViewCount)).Visibility = ViewStates.Gone;
            }
            else
            {
                (tvChild.FindViewById<View>(Resource.Id.textViewCount)).Visibility = ViewStates.Visible;
                ((TextView)tvChild.FindViewById(Resource.Id.textViewCount)).Text = count.ToString();
            }
        }

        #endregion


        // With SingleTop launch, intents for an open screen arrive here. paramShowActivity selects
        // a tab: menu and basket by their own tag, history list or a single history on the profile
        // tab. A value that matches none of these falls through to the push message check below.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            string paramShowActivity = intent.GetStringExtra("paramShowActivity");
            if (paramShowActivity != null)
            {
                if (paramShowActivity == typeof(GroupListActivityGroup).Name)
                {
                    ((TabHost)this.FindViewById(Android.Resource.Id.TabHost)).SelectTabByTag(paramShowActivity);
                    return;
                }
                else if (paramShowActivity == typeof(HistoryListForm).Name)
                {

                    ((TabHost)this.FindViewById(Android.Resource.Id.TabHost)).SelectTabByTag(typeof(MenuActivityGroup).Name);
                    Activity activity = this.LocalActivityManager.GetActivity(typeof(MenuActivityGroup).Name);
                    if (activity != null)
                    {
                        (activity as MenuActivityGroup).ShowHistoryList(null);
                    }
                    return;
                }
                else if (paramShowActivity == typeof(HistoryForm).Name)
                {
                    ((TabHost)this.FindViewById(Android.Resource.Id.TabHost)).SelectTabByTag(typeof(MenuActivityGroup).Name);
                    Activity activity = this.LocalActivityManager.GetActivity(typeof(MenuActivityGroup).Name);
                    if (activity != null)
                    {
                        // A missing or unparsable history JSON falls back to the history list
                        // instead of failing.
                        History history = null;
                        try
                        {
                            string json = intent.GetStringExtra("paramHistory");
                            if (json.IsNotNull())
                            {
                                history = JsonConvert.DeserializeObject<History>(json);
                            }
                        }
                        catch
                        {
                            history = null;
                        }
                        if (history != null)
                        {
                            (activity as MenuActivityGroup).ShowHistory(history, null);
                        }
                        else
                        {
                            (activity as MenuActivityGroup).ShowHistoryList(null);
                        }
                    }
                    return;
                }
                else if (paramShowActivity == typeof(BasketForm).Name)
                {
                    ((TabHost)this.FindViewById(Android.Resource.Id.TabHost)).SelectTabByTag(paramShowActivity);
                    return;
                }
            }

            // Intents without paramShowActivity, or with an unknown value, open a push message
            // when the extras hold one with both title and body.
            if (intent.Extras != null)
            {
                Message message = MyFirebaseMessagingService.GetMessageExtras(intent.Extras);
                if (message != null && message.Title.IsNotNull() && message.Body.IsNotNull())
                {
                    this.PushForm(message);
                }
            }
        }


        // Async void: exceptions are not returned to a caller. A balance message first refreshes
        // the customer from the server. Every message switches to the profile tab; the group
        // activity may still be null, so each call on it uses ?. and is skipped in that case.
        async void PushForm(Message message)
        {
            if (message.Type == "balance")
            {
                await TabHostForm.UpdateCustomer();
            }

            TabHost host = (TabHost)this.FindViewById(Android.Resource.Id.TabHost);
            host.SelectTabByTag(typeof(MenuActivityGroup).Name);
            MenuActivityGroup activity = this.LocalActivityManager.GetActivity(typeof(MenuActivityGroup).Name) as MenuActivityGroup;
            History history;
            switch (message.Type)
            {
                case "order":
                    history = null;
                    // Looks up the local order history only for a non-empty order id; otherwise
                    // the history list is shown.
                    if (message.OrderId != null && message.OrderId.Value != Guid.Empty)
                    {
                        history = await DatabaseHelper.GetHistoryAsync(message.OrderId.Value);
                    }
                    if (history != null)
                    {
                        message.OrderState = history.State;
                        message.OrderStatus = history.Status;
                        // Example: title "Order", number 125, status "Ready" gives "Order №125 -
                        // Ready"; state and status are copied from the local history into the
                        // message before showing it.
                        message.Title = string.Format("{0} {1}{2} - {3}", message.Title, "№", history.Number, message.OrderStatus);
                        activity?.ShowHistory(history, message);
                    }
                    else
                    {
                        // history is null on this branch, so the message itself is passed to the
                        // history list.
                        activity?.ShowHistoryList(history == null ? message : null);
                    }
                    break;

                case "balance":
                    // Bonus info opens only when bonus history is not disabled in the
                    // configuration.
                    if (!AppConfig.External.BonusHistoryDisable)
                    {
                        activity?.ShowBonusInfo();
                    }
                    break;

                case "news":
                    activity?.ShowMessageList(message);
                    break;
            }
        }


        // Fetches the customer by owner phone and customer id; only a response with a non-empty Id
        // is saved, and then profile and basket listeners are notified.
        private static async Task UpdateCustomer()
        {
            var response = await ApiDeliveryWorker.Bonus.GetCustomer(AppSettings.OwnerPhone, AppSettings.BonusSystem.CustomerId);
            if (response != null)
            {
                if (response.Id != Guid.Empty)
                {
                    TabHostForm.SaveProfile(response);
                    AppDelegate.Sender?.RaiseEventChangeProfile();
                    AppDelegate.Sender?.RaiseEventChangeBasket();
                }
            }
        }


        // Clears isCloseable two seconds after a first back press. When OnDestroy cancels the
        // token, the delay throws and the method returns without touching the field.
        async void RunTimerCloaseApp()
        {
            if (this.timerCloseApp == null)
            {
                this.timerCloseApp = new CancellationTokenSource();
            }
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(2), this.timerCloseApp.Token);
            }
            catch
            {
                return;
            }
            this.isCloseable = false;
        }


        // First press only arms isCloseable, shows a toast and starts the two-second timer; a
        // second press inside the window runs the default back handling.
        public override void OnBackPressed()
        {
            if (this.isCloseable == false)
            {
                this.isCloseable = true;
                Util.ToastShow("Нажмите ещё раз для выхода", ToastLength.Short, this);
                this.RunTimerCloaseApp();
                return;
            }
            base.OnBackPressed();
        }


        // A changed order type resets the menu tab's activity group to its root screen.
        void ChangeOrderType()
        {
            this.FinishAllActivityByTabs(typeof(GroupListActivityGroup).Name);
        }
        // Unsubscribes first so a repeated call cannot attach a handler twice, then marks the
        // screen visible so events are handled at once.
        private void SubscribeEvent()
        {
            this.UnSubscribeEvent();
            AppDelegate.Sender.OnAppInitStart += this.AppInitStartIfNeeded;
            AppDelegate.Sender.OnAppInitFinish += this.AppInitFinishIfNeeded;
            AppDelegate.Sender.OnChangeAuth += this.UpdateAuthIfNeeded;
            AppDelegate.Sender.OnChangeBasket += this.UpdateBasketCountIfNeeded;
            AppDelegate.Sender.OnChangeOrderType += this.ChangeOrderTypeIfNeeded;

            this.isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnAppInitStart -= this.AppInitStartIfNeeded;
            AppDelegate.Sender.OnAppInitFinish -= this.AppInitFinishIfNeeded;
            AppDelegate.Sender.OnChangeAuth -= this.UpdateAuthIfNeeded;
            AppDelegate.Sender.OnChangeBasket -= this.UpdateBasketCountIfNeeded;
            AppDelegate.Sender.OnChangeOrderType -= this.ChangeOrderTypeIfNeeded;
        }

        // Shared pattern of the *IfNeeded handlers: while visible, work is posted to the UI thread
        // and the flag is cleared; while paused, the flag is set. Example: an event during pause
        // sets the flag, and OnResumeForm replays it.
        void AppInitStartIfNeeded()
        {
            if (this.isFormVisible)
            {
                this.RunOnUiThread(this.AppInitStart);
            }
            this.isAppInitStart = !this.isFormVisible;
        }

        void AppInitFinishIfNeeded()
        {
            if (this.isFormVisible)
            {
                this.RunOnUiThread(this.AppInitFinish);
            }
            this.isAppInitFinish = !this.isFormVisible;
        }

        void UpdateAuthIfNeeded()
        {
            if (this.isFormVisible)
            {
                this.RunOnUiThread(this.UpdateAuth);
            }
            this.isUpdateAuth = !this.isFormVisible;
        }

        // Same deferral pattern for basket changes: the badge refresh runs on the UI thread or is
        // flagged for OnResumeForm.
        void UpdateBasketCountIfNeeded(bool isUpdateOnlyFooter = false)                        
        {
            if (this.isFormVisible)
            {
                this.RunOnUiThread(this.UpdateBasketCount);
            }
            this.isUpdateBasketCount = !this.isFormVisible;
        }

        void ChangeOrderTypeIfNeeded()
        {
            if (this.isFormVisible)
            {
                this.RunOnUiThread(this.ChangeOrderType);
            }
            this.isChangeOrderType = !this.isFormVisible;
        }

        // Returns at once when already visible. Replay order is init start, init finish, auth,
        // basket, order type. Init flags are cleared and their methods run directly; the others go
        // through their *IfNeeded handler, which clears the flag now that the screen is visible.
        void OnResumeForm()
        {
            if (this.isFormVisible)
            {
                return;
            }

            this.isFormVisible = true;
            if (this.isAppInitStart)
            {
                this.isAppInitStart = false;
                this.AppInitStart();
            }
            if (this.isAppInitFinish)
            {
                this.isAppInitFinish = false;
                this.AppInitFinish();
            }
            if (this.isUpdateAuth)
            {
                this.UpdateAuthIfNeeded();
            }
            if(this.isUpdateBasketCount)
            {
                this.UpdateBasketCountIfNeeded();
            }
            if (this.isChangeOrderType)
            {
                this.ChangeOrderTypeIfNeeded();
            }
        }

        // Only clears visibility, so events arriving after pause are flagged, not handled.
        void OnStopForm()
        {
            this.isFormVisible = false;
        }

        #region App

        // Loads start-up data on the thread pool and posts the outcome to the UI thread: Error
        // shows the blocking retry dialog, Update shows the update dialog (IsExtended makes it
        // recommended), and Start opens the region picker when no region is set, otherwise raises
        // AppInitFinish.
        void AppInitStart()
        {
            Task.Run(async () =>
            {
                StartForm.LoadResult result = await StartForm.LoadBackgroundDataAsync(this, this.IsCheckRecommendedUpdate);
                switch (result.Status)
                {
                    case LoadStatus.Error:      // force close
                        this.RunOnUiThread(() =>
                        {
                            this.ForceClose(result.Message);
                        });
                        break;

                    case LoadStatus.Update:      // update notifocation
                        this.RunOnUiThread(() =>
                        {
                            this.ShowUpdateNotification(result.Message, result.IsExtended);
                        });
                        break;

                    case LoadStatus.Start:        // start app
                        if (AppSettings.Region.IsNull())
                        {
                            this.RunOnUiThread(this.ShowRegionList);
                        }
                        else
                        {
                            AppDelegate.Sender?.RaiseEventAppInitFinish();
                        }
                        break;
                }
            });
        }


        // Does nothing until the database is initialized. Rebuilds the tabs, stops at the region
        // picker when no region is chosen, records the successful start time, shows the agreement
        // if needed, and starts the background refresh unless one is already running.
        void AppInitFinish()
        {
            if(AppSettings.DbIsInit == false)
            {
                return;
            }

            this.UpdateTabList();

            if (AppSettings.Region.IsNull())
            {
                this.ShowRegionList();
                return;
            }
            AppSettings.StartSuccessLastDateTime = DateTime.Now;

            this.ShowPopupDialog();
            if (!this.isLoadBackgroundProcessing)
            {
                this.LoadBackgroundDataAsync();
            }

        }

        // The agreement is shown only when the configuration has agreement text that differs from
        // the text last accepted.
        public void ShowPopupDialog()
        {
            if (this.configExternal.UserAgreement.IsNotNull() && this.configExternal.UserAgreement != AppSettings.UserAgreement)
            {
                this.ShowUserAgreement();
                return;
            }

        }
        #endregion


        #region Download Data

        // Static so other screens can call it with their own sender. Once accepted,
        // IsDownloadNotification is stored and later calls raise AppInitStart without a prompt;
        // cancelling only closes the dialog and starts nothing.
        public static void ShowDownloadNotification(object sender)
        {
            void alert_OkClick()
            {
                AppSettings.IsDownloadNotification = true;
                AppDelegate.Sender?.RaiseEventAppInitStart();
            }

            if (AppSettings.IsDownloadNotification)
            {
                AppDelegate.Sender?.RaiseEventAppInitStart();
                return;
            }
            var alert = new PopupSimpleDialog("Загрузка", String.Format("Сейчас будут загружены данные \"{0}\" (~10Mb).\nВы согласны?", AppConfigMain.ApplicationName), "OK", "Отмена", null);
            alert.OkClick -= alert_OkClick;
            alert.OkClick += alert_OkClick;
            alert.Show(sender);
        }


        // Region names are the distinct Region values of the city list; a null or empty result
        // leads to the retry dialog. ShowCancel is off, so a region must be picked. The popup is
        // posted to the UI thread because the code after the await may run elsewhere.
        async void ShowRegionList()
        {
            List<string> regionList = (await DatabaseHelper.GetCityListAsync())?.Select(x => x.Region).Distinct().ToList();
            if (regionList == null || regionList.Count == 0)
            {
                this.ForceClose("Ошибка обновления регионов. Проверьте подключение к интернету");
                return;
            }
            var popup = new PopupMenuListDialog("Выберите регион", regionList, -1);
            popup.ShowCancel = false;
            popup.OnButtonClick -= Popup_OnButtonClick;
            popup.OnButtonClick += Popup_OnButtonClick;
            this.RunOnUiThread(() =>
            {
                popup.Show(this);
            });


            // Picking the current region does nothing. When a region was already set, the basket
            // tab is configured and the basket holds items, a confirmation is shown first;
            // otherwise the region changes at once.
            void Popup_OnButtonClick(int index)
            {
                if (regionList[index] == AppSettings.Region)
                {
                    return;
                }

                if (AppSettings.Region.IsNotNull() && AppConfig.External.TabList.Any(x => x == "basket") && DatabaseHelper.GetBasketCount() > 0)
                {
                    var alert = new PopupSimpleDialog("Выберите регион", "При смене региона корзина будет очищена. Вы хотите продолжить?", "OK", "Отмена", null);
                    alert.OkClick -= () => { TabHostForm.ChangeRegion(regionList[index]); };
                    alert.OkClick += () => { TabHostForm.ChangeRegion(regionList[index]); };
                    this.RunOnUiThread(() =>
                    {
                        alert.Show(this);
                    });
                }
                else
                {
                    TabHostForm.ChangeRegion(regionList[index]);
                }
            }
        }


        // Async void: stores the new region, then raises AppInitFinish, which rebuilds tabs and
        // reloads data, and RegionChanged for other listeners.
        internal static async void ChangeRegion(string region)
        {
            await AppSettings.UpdateRegion(region);
            AppDelegate.Sender?.RaiseEventAppInitFinish();
            AppDelegate.Sender?.RaiseEventRegionChanged();
        }


        // Payload that DownloadImageAsync reports through IProgress; DownloadImageProgress
        // forwards it as an UpdateImage event with the item id and stored photo file name.
        public class UpdateImageProgress
        {
            public UpdateImageProgress(KindImage kind, Guid itemId, string fileName)
            {
                this.Kind = kind;
                this.ItemId = itemId;
                this.FileName = fileName;
            }

            public KindImage Kind { get; set; }
            public Guid ItemId { get; set; }
            public string FileName { get; set; }
            public enum KindImage
            {
                Department,
                MarketingActionSmall,
                MarketingAction,
                Group,
                Product,
                OrganizationLogo,
                PaymentPromo,
                Sticker
            }
        }

        // Set at the start of LoadBackgroundData and cleared in its finally; AppInitFinish reads
        // it to avoid starting a second refresh while one runs.
        bool isLoadBackgroundProcessing = false;
        // Nothing is synced when offline. Image downloads start first and run alongside the
        // sequential steps; each sync step runs only when its revision is out of date. The final
        // Wait on the image task keeps isLoadBackgroundProcessing set until images are done.
        async Task LoadBackgroundData(IProgress<UpdateImageProgress> progressUpdateImage, IProgress<bool> progressUpdateProfile)
        {
            this.isLoadBackgroundProcessing = true;

            try
            {
                if (Util.IsOnline(this) == false)
                {
                    return;
                }

                Task tskImage;
                try
                {
                    tskImage = this.DownloadImageAsync(progressUpdateImage);
                }
                catch
                {
                    tskImage = null;
                }

                // Each revision check compares the client revision with the server's; a download
                // that succeeds writes the new revision, and a failed one leaves it, so the next
                // run tries again.
                if (AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.PaymentTypeList))      // Download Payment Type List
                {
                    await TabHostForm.DownloadPaymentTypeListAsync(progressUpdateProfile);
                }

                if (AppSettings.BonusSystem.IsActive)      // Load Profile Info
                {
                    // LoadProfileInfoAsync is async void, so the profile refresh runs on without
                    // this method waiting for it.
                    this.LoadProfileInfoAsync();
                }

                AppDelegate.Sender.CalculateOrderLoyality(RequestSourceEnum.Basket);

                if (AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.StopList))     // Download Stop List
                {
                    await TabHostForm.DownloadStopListAsync();
                }

                if (AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.OrganizationInfo))     // Download Organization Info
                {
                    await StartForm.DownloadOrganizationInfoAsync();
                }
                

                if (AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.StreetList))     // Download Street List
                {
                    await this.DownloadStreetListAsync();
                }

                if (AppConfig.External.WorkBreakPluginEnable)     // Download Work Break List
                {
                    await TabHostForm.DownloadWorkBreakListAsync();
                }

                

                await FirebaseShared.UpdatePushToken(this);
                

                // With the bonus system active, the order archive is downloaded once; after it is
                // loaded, later runs update all orders instead.
                if (AppSettings.BonusSystem.IsActive && AppSettings.ArchiveIsload == false)      // Download Archive
                {
                    AppDelegate.Sender?.DownloadArchiveAsync();
                }


                if (AppSettings.BonusSystem.IsActive && AppSettings.ArchiveIsload == true)
                {
                    AppDelegate.Sender?.UpdateAllOrderAsync(false, this);
                }


                if (tskImage != null)
                {
                    tskImage.Wait();     // Download Image
                }
            }
            finally
            {
                this.isLoadBackgroundProcessing = false;
            }
        }
        // The Progress objects are created on the calling thread, so their callbacks are posted
        // through its captured SynchronizationContext; AppInitFinish calls this on the UI thread.
        // The load itself then runs on the thread pool.
        void LoadBackgroundDataAsync()
        {
            var progressUpdateImage = new Progress<UpdateImageProgress>(this.DownloadImageProgress);
            var progressUpdateProfile = new Progress<bool>(obj =>
            {
                AppDelegate.Sender.RaiseEventChangeProfile();
            });
            Task.Run(() => this.LoadBackgroundData(progressUpdateImage, progressUpdateProfile));
        }


        // NotAuthorization logs the profile out; AuthNeedUpdate with the bonus system active asks
        // the server for a push activation and toasts the outcome; None saves the profile and
        // notifies auth, profile and basket listeners.
        async void LoadProfileInfoAsync()
        {
            var result = await ApiDeliveryWorker.Bonus.GetCustomer(AppSettings.OwnerPhone, AppSettings.BonusSystem.CustomerId);
            if (result != null && result.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.NotAuthorization)
            {
                TabHostForm.ProfileLogout();
            }

            if (result != null && result.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.AuthNeedUpdate && AppSettings.BonusSystem.IsActive)   // AccessToken устарел надо получить заного
            {
                ApiDeliveryWorker.Bonus.ActivationResponse response = await ApiDeliveryWorker.Bonus.Activation(AppSettings.OwnerPhone, ApiDeliveryWorker.Bonus.ActivationType.Push);
                if (response != null && response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.None)
                {
                    Util.ToastShow("push", ToastLength.Short, this);
                }
                else if (response != null && response.DisplayMessage.IsNotNull())
                {
                    Util.ToastShow(response.DisplayMessage, ToastLength.Short, this);
                }
                else
                {
                    Util.ToastShow("Произошла ошибка на сервере", ToastLength.Short, this);
                }
            }

            if (result != null && result.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.None)
            {
                TabHostForm.SaveProfile(result);
                AppDelegate.Sender?.RaiseEventChangeAuth();
                AppDelegate.Sender?.RaiseEventChangeProfile();
                AppDelegate.Sender?.RaiseEventChangeBasket();

                // When promo pushes are wanted and the server's token list does not contain the
                // local push token, the stored server token is cleared and the token update is run
                // again.
                if (result.FcmTokenList != null && AppSettings.BonusSystem.ShouldReceivePromoActionsInfo && AppSettings.PushTokenLocal.IsNotNull())
                {
                    if (result.FcmTokenList.Any(t=> t == AppSettings.PushTokenLocal)==false)
                    {
                        AppSettings.PushTokenServer = String.Empty;
                        await FirebaseShared.UpdatePushToken(this);
                    }
                }
            }
        }


        // Logs out of the bonus system and raises auth, profile and basket changes so open screens
        // refresh.
        public static void ProfileLogout()
        {
            AppSettings.BonusSystem.Logout();

            AppDelegate.Sender?.RaiseEventChangeAuth();
            AppDelegate.Sender?.RaiseEventChangeProfile();
            AppDelegate.Sender?.RaiseEventChangeBasket();
        }


        // Shows a non-cancelable wait dialog while requesting a push activation; returns true only
        // for ErrorCode.None, otherwise toasts the server message or a generic error and returns
        // false. The dialog is hidden in finally, including when the request throws.
        public static async Task<bool> ActivationPush(object context)
        {
            PopupWaitDialogHelper dialog = new PopupWaitDialogHelper(context, "Авторизация", "Подтверждение авторизации", false);
            dialog.Show();
            try
            {
                ApiDeliveryWorker.Bonus.ActivationResponse response = await ApiDeliveryWorker.Bonus.Activation(AppSettings.OwnerPhone, ApiDeliveryWorker.Bonus.ActivationType.Push);
                if (response != null && response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.None)
                {
                    return true;
                }
                if (response != null && response.DisplayMessage.IsNotNull())
                {
                    Util.ToastShow(response.DisplayMessage, ToastLength.Short, context);
                }
                else
                {
                    Util.ToastShow("Произошла ошибка на сервере", ToastLength.Short, context);
                }
            }
            finally
            {
                await dialog.Hide();
            }
            return false;
        }


        // The stop-list revision is taken from the response and written only after the list is
        // saved.
        static async Task<bool> DownloadStopListAsync()
        {
            ApiDeliveryWorker.GetStopListResponse response = await ApiDeliveryWorker.GetStopListAsync();
            if (response == null || DatabaseHelper.SaveStopList(response.StopList) == false)
            {
                return false;
            }
            AppSettings.Update(AppSettings.RevisionClient, RevisionType.StopList, response.Revision);
            return true;
        }


        // After saving the streets, saved addresses are re-matched against the new city and street
        // data, except while the archive is loading; the street revision comes from the response.
        async Task<bool> DownloadStreetListAsync()
        {
            ApiDeliveryWorker.GetStreetListResponse response = await ApiDeliveryWorker.GetStreetListAsync();
            if (response == null || DatabaseHelper.SaveStreetList(response.StreetList) == false)
            {
                return false;
            }

            if (AppDelegate.Sender.ArchiveLoadingStatus != AppProcessStatusType.Processing)
            {
                DatabaseHelper.SaveAddressList(await TabHostForm.CleanAddressListAsync(await DatabaseHelper.GetAddressListAsync()));
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.StreetList, response.Revision);
            return true;
        }

        // Re-matches saved addresses to current cities and streets. A null city list empties the
        // result. The list is walked backwards so RemoveAt does not skip entries. Addresses with
        // no matching city are dropped; city fields are replaced by the canonical ones.
        public async static Task<List<Address>> CleanAddressListAsync(List<Address> addressList)
        {
            // Sorting by CityId groups addresses of one city, so the single cached street list is
            // fetched once per city. Example: cities [A, B, A] become [A, A, B], giving two
            // fetches instead of three.
            addressList = addressList.OrderBy(a => a.CityId).ToList();
            List<City> cityList = await DatabaseHelper.GetCityListAsync();
            if (cityList == null)
            {
                addressList.Clear();
            }

            if (addressList != null && addressList.Any())
            {
                Guid streetListCityId = Guid.Empty;
                List<Street> streetList = null;
                for (int i = addressList.Count - 1; i >= 0; i--)
                {
                    City city = null;
                    if (addressList[i].CityId != null)
                    {
                        // City match is by id first, then by trimmed, case-insensitive name; the
                        // name fallback needs both names non-empty.
                        city = cityList?.Find(c => c.Id == addressList[i].CityId);
                    }
                    if (city == null)
                    {
                        city = cityList?.Find(c => c.Name.IsNotNull() && addressList[i].City.IsNotNull() && c.Name.ToLower().Trim() == addressList[i].City.ToLower().Trim());
                    }
                    if (city == null)
                    {
                        addressList.RemoveAt(i);
                        continue;
                    }
                    addressList[i].CityId = city.Id;
                    addressList[i].City = city.Name;
                    addressList[i].CityAlias = city.Alias;


                    if (streetListCityId != city.Id || streetList == null)
                    {
                        streetList = await DatabaseHelper.GetStreetListByCityAsync(city.Id);
                        streetListCityId = city.Id;
                    }

                    Street street = null;
                    if (addressList[i].StreetId != null)
                    {
                        street = streetList?.Find(s => s.Id == addressList[i].StreetId);

                    }
                    if (street == null)
                    {
                        street = streetList?.Find(s => s.Name.IsNotNull() && addressList[i].Street.IsNotNull() && s.Name.ToLower().Trim() == addressList[i].Street.ToLower().Trim());

                    }
                    // Street matched by id or trimmed name: a match takes the canonical id and
                    // name; no match with a StreetId drops the address; no match without a
                    // StreetId keeps the address with its street text as typed.
                    if (street != null)
                    {
                        addressList[i].StreetId = street.Id;
                        addressList[i].Street = street.Name;
                    }
                    else if (addressList[i].StreetId != null)
                    {
                        addressList.RemoveAt(i);
                        continue;
                    }

                    addressList[i].InitName(true);
                }
            }

            return addressList;
        }


        // After saving the payment types, bonus wallet availability is recomputed from them;
        // progress is reported only when that flag flips, which raises ChangeProfile. The revision
        // written is the server revision from configuration, not from the response.
        static async Task<bool> DownloadPaymentTypeListAsync(IProgress<bool> progress)
        {
            ApiDeliveryWorker.GetPaymentTypeListResponse response = await ApiDeliveryWorker.GetPaymentTypeListAsync();
            if (response == null || DatabaseHelper.SavePaymentTypeList(response.PaymentTypeList) == false)
            {
                return false;
            }
            bool itemBonusPayAvailable = AppSettings.BonusSystem.IsBonusWalletAvailable;
            AppSettings.BonusSystem.IsBonusWalletAvailable = response.PaymentTypeList != null && response.PaymentTypeList.Any(x => x.IsBonusWallet);
            if (AppSettings.BonusSystem.IsBonusWalletAvailable != itemBonusPayAvailable)
            {
                progress.Report(true);
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.PaymentTypeList, AppConfig.External.RevisionServer.PaymentTypeList);
            return true;
        }


        // Converts each terminal's work break into local time. diffServerTime is local now minus
        // server time in minutes. Example: local 12:05, server 12:00 gives 5; break start 11:50
        // server plus 5 is 11:55, plus pause 30 is 12:25 local, still in the future so kept.
        // Terminals with no entry or an already past end get null.
        static async Task<bool> DownloadWorkBreakListAsync()
        {
            ApiDeliveryWorker.GetWorkBreakListResponse response = await ApiDeliveryWorker.GetWorkBreakListAsync();
            if (response == null)
            {
                return false;
            }

            List < DeliveryTerminal> terminalList = DatabaseHelper.GetTerminalList();
            bool isChange = false;
            double diffServerTime = 0;
            if (response != null)
            {
                diffServerTime = (DateTime.Now - response.ServerTime).TotalMinutes;
            }
            foreach (DeliveryTerminal terminal in terminalList)
            {
                int index = -1;
                if (response.WorkBreakList != null && response.WorkBreakList.Count > 0)
                {
                    index = response.WorkBreakList.FindIndex(x => x.TerminalId == terminal.Id);
                }
                DateTime? WorkBreakExpired = index >= 0 ? response.WorkBreakList[index].ServerBreakStart.AddMinutes(diffServerTime).AddMinutes(response.WorkBreakList[index].Pause) : (DateTime?)null;
                if (WorkBreakExpired != null && WorkBreakExpired < DateTime.Now)
                {
                    WorkBreakExpired = null;
                }
                if (terminal.WorkBreakExpired != WorkBreakExpired)
                {
                    terminal.WorkBreakExpired = WorkBreakExpired;
                    isChange = true;
                }
            }
            // The terminal list is saved only when at least one expiry changed; a failed save
            // returns false before the revision is updated.
            if (isChange == true)
            {
                if (DatabaseHelper.SaveTerminalList(terminalList) == false)
                {
                    return false;
                }
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.WorkBreakList, AppConfig.External.RevisionServer.WorkBreakList);
            return true;
        }


        // A null progress item is ignored; otherwise it becomes an UpdateImage event that
        // listeners use to refresh the matching picture.
        public void DownloadImageProgress(UpdateImageProgress progress)
        {
            if (progress == null)
            {
                return;
            }
            AppDelegate.Sender.RaiseEventUpdateImage(progress.Kind, progress.ItemId, progress.FileName);
        }

        // Logos, action images, department and group images download in parallel tasks; product
        // and sticker images then follow in sequence, followed by splash and payment promo images.
        // Every failed download sets isError, which is stored as IsRefreshImage at the end, so a
        // run with failures forces a refresh next time.
        async Task DownloadImageAsync(IProgress<UpdateImageProgress> progress)
        {
            bool isError = false;
            List<Task> tskList = new List<Task>();

            #region Load Organization Logo

            // организация
            OrganizationInfo organization = DatabaseHelper.GetOrganization();
            if (string.IsNullOrEmpty(organization.LogoUrl)==false)
            {
                tskList.Add(
                    Task.Run(async () =>
                    {
                        // A logo is downloaded again when its URL changed or its photo is missing;
                        // the URL is stored only after a successful save, so a failed download is
                        // retried. An empty URL is stored directly.
                        if (organization.LogoUrl != AppSettings.OrganizationLogoUrl || DatabaseHelper.CheckPhoto(organization.Id.ToString(), organization.Id) == false)
                        {
                            byte[] resultImage;
                            try
                            {
                                resultImage = await UtilShared.GetImage(organization.LogoUrl, "Логотип");
                            }
                            catch
                            {
                                resultImage = null;
                            }
                            if (resultImage != null)
                            {
                                DatabaseHelper.AddImage(organization.Id.ToString(), organization.Id, organization.LogoUrl, String.Empty, resultImage, AppSettings.ImageSizeFull, true);
                                string fileName = DatabaseHelper.GetPhotoFileName(organization.Id.ToString(), organization.Id);
                                progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.OrganizationLogo, organization.Id, fileName));
                                AppSettings.OrganizationLogoUrl = organization.LogoUrl;
                            }
                            else
                            {
                                isError = true;
                            }
                        }
                    }));
            }
            else
            {
                AppSettings.OrganizationLogoUrl = organization.LogoUrl;
            }

            if (string.IsNullOrEmpty(organization.LoyalityLogoUrl) == false)
            {
                tskList.Add(
                    Task.Run(async () =>
                    {
                        if (organization.LoyalityLogoUrl != AppSettings.LoyalityLogoUrl || DatabaseHelper.CheckPhoto("loyalityLogo", organization.Id) == false)
                        {
                            byte[] resultImage;
                            try
                            {
                                resultImage = await UtilShared.GetImage(organization.LoyalityLogoUrl, "loyalityLogo");
                            }
                            catch
                            {
                                resultImage = null;
                            }
                            if (resultImage != null)
                            {
                                DatabaseHelper.AddImage("loyalityLogo", organization.Id, organization.LoyalityLogoUrl, String.Empty, resultImage, AppSettings.ImageSizeFull, true);
                                string fileName = DatabaseHelper.GetPhotoFileName("loyalityLogo", organization.Id);
                                progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.OrganizationLogo, organization.Id, fileName));
                                AppSettings.LoyalityLogoUrl = organization.LoyalityLogoUrl;
                            }
                            else
                            {
                                isError = true;
                            }
                        }
                    }));
            }
            else
            {
                AppSettings.LoyalityLogoUrl = organization.LoyalityLogoUrl;
            }
            #endregion

            bool isTabMenuVisible = AppConfig.External.TabList.Any(t => t == "menu");

            #region Marketing Action Image

            List<Group> grList = null;
            // Once IsRefreshImage is set it stays set until the end of this run; otherwise it is
            // set when the database reports bad photos. It gates action, department, group and
            // product downloads.
            if (AppSettings.IsRefreshImage == false)
            {
                AppSettings.IsRefreshImage = DatabaseHelper.IsBadPhotoExist();
            }
            if (AppSettings.IsRefreshImage)
            {
                if (AppConfig.External.MarketingActionAvailable)
                {
                    tskList.Add(
                        Task.Run(async () =>
                        {
                            List<MarketingAction> actionList = DatabaseHelper.GetActionList();
                            foreach (MarketingAction act in actionList)
                            {
                                if (DatabaseHelper.CheckPhoto(act.Id.ToString(), act.SmallImageId) == false)
                                {
                                    byte[] resultImage;
                                    try
                                    {
                                        resultImage = await UtilShared.GetImage(act.SmallImageUrl, act.Name);
                                    }
                                    catch
                                    {
                                        resultImage = null;
                                    }
                                    if (resultImage != null)
                                    {
                                        DatabaseHelper.AddImage(act.Id.ToString(), act.SmallImageId, act.SmallImageUrl, act.UploadDate, resultImage, AppSettings.ImageSizeFull, true);

                                        string fileName = DatabaseHelper.GetPhotoFileName(act.Id, act.SmallImageId);
                                        progress.Report(new TabHostForm.UpdateImageProgress(TabHostForm.UpdateImageProgress.KindImage.MarketingActionSmall, act.Id, fileName));
                                    }
                                    else
                                    {
                                        isError = true;
                                    }
                                }

                                if (DatabaseHelper.CheckPhoto(act.Id.ToString(), act.ImageId) == false)
                                {
                                    byte[] resultImage;
                                    try
                                    {
                                        resultImage = await UtilShared.GetImage(act.ImageUrl, act.Name);
                                    }
                                    catch
                                    {
                                        resultImage = null;
                                    }
                                    if (resultImage != null)
                                    {
                                        DatabaseHelper.AddImage(act.Id.ToString(), act.ImageId, act.ImageUrl, act.UploadDate, resultImage, AppSettings.ImageSizeFull, false);

                                        string fileName = DatabaseHelper.GetPhotoFileName(act.Id, act.ImageId);
                                        progress.Report(new TabHostForm.UpdateImageProgress(TabHostForm.UpdateImageProgress.KindImage.MarketingAction, act.Id, fileName));
                                    }
                                    else
                                    {
                                        isError = true;
                                    }
                                }
                            }
                        }));
                }

                #region Group & Product
                // Department, group and product images are fetched only when the menu tab is
                // configured.
                if (isTabMenuVisible)
                {
                    tskList.Add(Task.Run(async () =>
                    {
                        List<Group> departList = DatabaseHelper.GetDepartmentList();
                        foreach (Group depart in departList)
                        {
                            if (depart.ImageId != Guid.Empty)
                            {
                                if (DatabaseHelper.CheckPhoto(depart.Id.ToString(), depart.ImageId) == false)
                                {
                                    byte[] resultImage;
                                    try
                                    {
                                        resultImage = await UtilShared.GetImage(depart.ImageUrl, depart.Name);
                                    }
                                    catch
                                    {
                                        resultImage = null;
                                    }
                                    if (resultImage != null)
                                    {
                                        DatabaseHelper.AddImage(depart.Id.ToString(), depart.ImageId, depart.ImageUrl, depart.UploadDate, resultImage, AppSettings.ImageSizeFull, true);

                                        string fileName = DatabaseHelper.GetPhotoFileName(depart.Id, depart.ImageId);
                                        progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.Department, depart.Id, fileName));
                                    }
                                    else
                                    {
                                        isError = true;
                                    }
                                }
                            }
                        }
                    }));

                    // группы
                    grList = DatabaseHelper.GetGroupList();
                    // A placeholder group with an empty Id and Order int.MaxValue is added, so the
                    // product loop below also loads products for the empty group id.
                    if (grList != null && grList.Any())
                    {
                        // MenuForm.GroupTopTabAll
                        grList.Add(new Group()
                        {
                            Id = Guid.Empty,
                            Order = int.MaxValue
                        });

                        // Groups whose parent is the active department come first (key -1), the
                        // rest after (key 0), each part ordered by Order. Example: active group at
                        // Order 5 and another at Order 1 gives active 5, then 1.
                        grList = grList.OrderBy(x => x.ParentGroup == AppSettings.DepartmentIdActive ? -1 : 0).ThenBy(x => x.Order).ToList();

                        if (AppConfig.External.GroupListHidden == false)
                        {
                            tskList.Add(Task.Run(async () =>
                        {
                            foreach (Group group in grList)      // ищем группы к указанному разделу, иначе все
                            {
                                if (group.ImageId != Guid.Empty)
                                {
                                    if (DatabaseHelper.CheckPhoto(group.Id.ToString(), group.ImageId) == false)
                                    {
                                        byte[] resultImage;
                                        try
                                        {
                                            resultImage = await UtilShared.GetImage(group.ImageUrl, group.Name);
                                        }
                                        catch
                                        {
                                            resultImage = null;
                                        }
                                        if (resultImage != null)
                                        {
                                            DatabaseHelper.AddImage(group.Id.ToString(), group.ImageId, group.ImageUrl, group.UploadDate, resultImage, AppSettings.ImageSizeFull, true);

                                            string fileName = DatabaseHelper.GetPhotoFileName(group.Id, group.ImageId);

                                            progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.Group, group.Id, fileName));
                                        }
                                        else
                                        {
                                            isError = true;
                                        }
                                    }
                                }
                            }
                            Console.WriteLine("end dwn group");
                        }));
                        }
                    }
                }
                #endregion
            }
            #endregion

            // Failures inside the parallel tasks are swallowed here; they have already set isError
            // or simply end their task.
            try
            {
                await Task.WhenAll(tskList);
            }
            catch
            {
            }


            #region ClearPhoto

            // Products are processed after the parallel tasks. Every product's (id, image id) pair
            // is collected, including products without an image, and handed to DeleteOldPhoto once
            // all groups are done.
            if (AppSettings.IsRefreshImage && isTabMenuVisible && grList != null && grList.Any())
            {
                List<KeyValuePair<Guid, Guid>> productAllList = new List<KeyValuePair<Guid, Guid>>();
                foreach (Group gr in grList)
                {
                    List<Product> productList = DatabaseHelper.GetProductListByGroup(gr.Id);
                    if (productList != null)
                    {
                        foreach (Product product in productList)
                        {
                            if (product.ImageId != Guid.Empty)
                            {
                                if (DatabaseHelper.CheckPhoto(product.Id.ToString(), product.ImageId) == false)
                                {
                                    byte[] resultImage;
                                    try
                                    {
                                        resultImage = await UtilShared.GetImage(product.ImageUrl, product.Name);
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Console.WriteLine(ex.Message);
                                        resultImage = null;
                                    }
                                    if (resultImage != null)
                                    {
                                        DatabaseHelper.AddImage(product.Id.ToString(), product.ImageId, product.ImageUrl, product.UploadDate, resultImage, 0, false);

                                        string fileName = DatabaseHelper.GetPhotoFileName(product.Id, product.ImageId);
                                        progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.Product, product.Id, fileName));
                                    }
                                    else
                                    {
                                        isError = true;
                                    }
                                }
                            }
                            if (product.StickerImageId != Guid.Empty)
                            {
                                if (DatabaseHelper.CheckPhoto("stickerList", product.StickerImageId) == false)
                                {
                                    byte[] resultImage;
                                    try
                                    {
                                        resultImage = await UtilShared.GetImage(product.StickerImageUrl, product.Name);
                                    }
                                    catch
                                    {
                                        resultImage = null;
                                    }
                                    if (resultImage != null)
                                    {
                                        // Stickers are stored under one shared key by sticker
                                        // image id, with the size argument set to three times the
                                        // list sticker size.
                                        DatabaseHelper.AddImage("stickerList", product.StickerImageId, product.StickerImageUrl, product.StickerImageUploadDate, resultImage, 0, false, (int)AppConfig.ListItemStickerSize * 3);

                                        string fileName = DatabaseHelper.GetPhotoFileName("stickerList", product.StickerImageId);
                                        progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.Sticker, product.Id, fileName));
                                    }
                                    else
                                    {
                                        isError = true;
                                    }
                                }
                            }
                            productAllList.Add(new KeyValuePair<Guid, Guid>(product.Id, product.ImageId));
                        }
                    }
                }
                DatabaseHelper.DeleteOldPhoto(productAllList);
            }
            #endregion

            #region Load Splash Screen Image

            // Runs only when the configured splash URL differs from the one remembered. A download
            // that throws sets url to null, so the stored splash is deleted and the remembered URL
            // cleared, and the next run sees a difference again. An empty configured URL also
            // deletes it.
            string url = AppConfig.External.SplashScreenUrl;
            if (url != AppSettings.SplashScreenUrl)
            {
                if (url.IsNotNull())
                {
                    if (organization == null)
                    {
                        organization = DatabaseHelper.GetOrganization();
                    }
                    byte[] resultImage;
                    try
                    {
                        resultImage = await UtilShared.GetImage(url, "splashScreen");
                    }
                    catch
                    {
                        resultImage = null;
                        url = null;
                    }
                    if (resultImage != null)
                    {
                        DatabaseHelper.AddImage("splashScreen", organization.Id, url, DateTime.Now.ToString(), resultImage, AppSettings.ImageSizeFull, true);
                    }
                    else
                    {
                        isError = true;
                    }
                }

                if (url.IsNull())
                {
                    DatabaseHelper.DeletePhoto("splashScreen");
                }
                AppSettings.SplashScreenUrl = url;
            }
            #endregion

            #region Load Payment List Image

            // Same change-detection pattern as the splash image for the three payment promo
            // images; each successful save reports PaymentPromo with the organization id.
            url = AppConfig.External.PaymentCashPromoImageUrl;
            if (url != AppSettings.PaymentCashPromoImageUrl)
            {
                if (url.IsNotNull())
                {
                    if (organization == null)
                    {
                        organization = DatabaseHelper.GetOrganization();
                    }
                    byte[] resultImage;
                    try
                    {
                        resultImage = await UtilShared.GetImage(url, "paymentCashPromoImageUrl");
                    }
                    catch
                    {
                        resultImage = null;
                        url = null;
                    }
                    if (resultImage != null)
                    {
                        DatabaseHelper.AddImage("paymentCashPromoImageUrl", organization.Id, url, DateTime.Now.ToString(), resultImage, AppSettings.ImageSizeFull, true);
                        string fileName = DatabaseHelper.GetPhotoFileName("paymentCashPromoImageUrl", organization.Id);
                        progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.PaymentPromo, organization.Id, fileName));

                    }
                    else
                    {
                        isError = true;
                    }
                }

                if (url.IsNull())
                {
                    DatabaseHelper.DeletePhoto("paymentCashPromoImageUrl");
                }
                AppSettings.PaymentCashPromoImageUrl = url;
            }


            url = AppConfig.External.PaymentCardCourierPromoImageUrl;
            if (url != AppSettings.PaymentCardCourierPromoImageUrl)
            {
                if (url.IsNotNull())
                {
                    if (organization == null)
                    {
                        organization = DatabaseHelper.GetOrganization();
                    }
                    byte[] resultImage;
                    try
                    {
                        resultImage = await UtilShared.GetImage(url, "paymentCardCourierPromoImageUrl");
                    }
                    catch
                    {
                        resultImage = null;
                        url = null;
                    }
                    if (resultImage != null)
                    {
                        DatabaseHelper.AddImage("paymentCardCourierPromoImageUrl", organization.Id, url, DateTime.Now.ToString(), resultImage, AppSettings.ImageSizeFull, true);
                        string fileName = DatabaseHelper.GetPhotoFileName("paymentCardCourierPromoImageUrl", organization.Id);
                        progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.PaymentPromo, organization.Id, fileName));

                    }
                    else
                    {
                        isError = true;
                    }
                }

                if (url.IsNull())
                {
                    DatabaseHelper.DeletePhoto("paymentCardCourierPromoImageUrl");
                }
                AppSettings.PaymentCardCourierPromoImageUrl = url;
            }

            url = AppConfig.External.PaymentCardOnlinePromoImageUrl;
            if (url != AppSettings.PaymentCardOnlinePromoImageUrl)
            {
                if (url.IsNotNull())
                {
                    if (organization == null)
                    {
                        organization = DatabaseHelper.GetOrganization();
                    }
                    byte[] resultImage;
                    try
                    {
                        resultImage = await UtilShared.GetImage(url, "paymentCardOnlinePromoImageUrl");
                    }
                    catch
                    {
                        resultImage = null;
                        url = null;
                    }
                    if (resultImage != null)
                    {
                        DatabaseHelper.AddImage("paymentCardOnlinePromoImageUrl", organization.Id, url, DateTime.Now.ToString(), resultImage, AppSettings.ImageSizeFull, true);
                        string fileName = DatabaseHelper.GetPhotoFileName("paymentCardOnlinePromoImageUrl", organization.Id);
                        progress.Report(new UpdateImageProgress(UpdateImageProgress.KindImage.PaymentPromo, organization.Id, fileName));

                    }
                    else
                    {
                        isError = true;
                    }
                }

                if (url.IsNull())
                {
                    DatabaseHelper.DeletePhoto("paymentCardOnlinePromoImageUrl");
                }
                AppSettings.PaymentCardOnlinePromoImageUrl = url;
            }

            #endregion

            // Stores whether any download in this run failed; a true value makes the next run
            // refresh all images.
            AppSettings.IsRefreshImage = isError;
        }


        // Copies the customer response into AppSettings; a null customer changes nothing. A
        // missing card clears number and track to empty strings. The balance is rounded down to
        // the configured decimals, e.g. 123.456 with 2 gives 123.45. The wallet list is stored as
        // JSON, or null when absent.
        public static void SaveProfile(ApiDeliveryWorker.Bonus.GetCustomerResponse customer)
        {
            if (customer == null)
            {
                return;
            }
            AppSettings.OwnerName = customer.Name;
            AppSettings.BonusSystem.Email = customer.Email;
            AppSettings.BonusSystem.Birthday = customer.Birthday;
            AppSettings.BonusSystem.ShouldReceivePromoActionsInfo = customer.ShouldReceivePromoActionsInfo;
            
            if (customer?.Card != null)
            {
                AppSettings.BonusSystem.UserCardNumber = customer.Card?.Number;
                AppSettings.BonusSystem.UserCardTrack = customer.Card?.Track;
            }
            else
            {
                AppSettings.BonusSystem.UserCardNumber = String.Empty;
                AppSettings.BonusSystem.UserCardTrack = String.Empty;
            }

            AppSettings.BonusSystem.BonusSum = UtilShared.RoundFloor(customer.Balance, AppConfig.External.BonusDecimalPlaces);
            AppSettings.BonusSystem.BonusRankName = customer.BonusRankName;
            AppSettings.BonusSystem.BonusRankPercent = customer.BonusRankPercent;

            if (customer.WalletBalanceList != null)
            {
                AppSettings.BonusSystem.WalletBalanceList = JsonConvert.SerializeObject(customer.WalletBalanceList);
            }
            else
            {
                AppSettings.BonusSystem.WalletBalanceList = null;
            }
        }

        #endregion
    }
}
