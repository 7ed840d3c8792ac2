/*
 * Drives the profile tab screen. When a customer is signed in it shows the name, phone, rank, up
 * to three wallet balances and a config-driven menu list; otherwise it shows a sign-in prompt.
 * OnCreate binds and styles the views, then OnCreateView builds the menu once and subscribes to
 * app-wide events on AppDelegate.Sender. While the form is visible, those events run their
 * handlers on the UI thread; while it is hidden they set flags, and OnResumeForm replays those
 * flags on the next resume. While the form is visible, two cancellable delay loops run: one
 * refetches the customer every minute and one requests order updates at a configured interval.
 * OnPause stops both loops and OnDestroy unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Android.Graphics;

namespace LanviZa
{
    /// <summary>
    /// Runs as a child activity inside a MenuActivityGroup. OnCreate casts Parent to that group and
    /// takes the group's own Parent as the outer activity, which is used to open full-screen forms.
    /// </summary>
    [Android.App.Activity(Label = "Профиль", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MenuForm : Activity
    {
        // Блок для отображения отсутствия профиля
        RelativeLayout vNoProfile;
        // Блок заголовка формы
        RelativeLayout vTitle;
        // Заголовок формы
        TextView lblTitle;
        // Надпись про отсутствие профиля
        TextView lblNoProfile;
        // Кнопка запроса смс
        Button btnLogin;
        // Надпись с версией бренда
        TextView lblVersion;

        // Блок с профилем клиента
        RelativeLayout vProfile;

        // Вертикальный блок навигации
        RelativeLayout vTop;
        // Имя клиента
        TextView lblName;
        // Телефон клиента
        TextView lblPhone;
        // Статус скидки
        TextView lblRank;

        // Блок кнопки обновления бонусного баланса
        RelativeLayout vBonusRefresh;
        // Кнопка обновления бонусного баланса
        Button btnBonusRefresh;
        // Кнопка Изменения информаион о клиенте
        Button btnProfileEdit;
        // Кнопка Показать QR-код
        Button btnQR;

        // Блок для скругления логотипа в NavigationBar
        LinearLayout vLogo;
        // Изображение QR-кода 
        ImageView imgQR;
        // Изображение Изменения 
        ImageView imgProfileEdit;
        // Изображение обновления бонусного баланса
        ImageView imgBonusRefresh;


        // Панели
        ListView lvMenu;
        /// <summary>
        /// Row that holds the wallet balance blocks. UpdateWalletBalanceList clears and refills it,
        /// and hides it when there is no usable balance to show.
        /// </summary>
        LinearLayout vBonus;

        // Родительская активность
        Activity context;
        // Родительская группа
        MenuActivityGroup parent;
        // Высота статус бара
        int statusBarHeight;
        // Соотношение физических пикселей устройства к виртуальным пикселям
        float density;
        // Форма видима
        bool isFormVisible = false;
        // Приложение запустилось
        bool isAppInitStart = false;
        // Приложение инициализировалось
        bool isAppInitFinish = false;
        // Обновилась авторизация
        bool isUpdateAuth = false;
        // Обновился профиль
        bool isUpdateProfile = false;
        // История изменена
        bool isChangeHistory = false;
        // Архив загружен полностью
        bool isArchiveLoadingComplete = false;
        // Дата активности формы
        DateTime lastFormActive = DateTime.MinValue;
        // Организация
        OrganizationInfo organization;

        /// <summary>
        /// Menu entries that SetItemVisible builds from the external config only once, while the
        /// field is still null. The list adapter gets this list, and UpdateOrderActive sets the
        /// History of the "history" entry in place before it asks the adapter to refresh.
        /// </summary>
        List<ProfileItem> menuList;
        /// <summary>
        /// One guard shared by menu item taps and active-order taps. It stays true for about a
        /// second after a tap, so a quick double tap opens at most one form.
        /// </summary>
        bool isItemDisable = false;
        /// <summary>
        /// Snapshot of AppConfig.External. It is taken in OnCreate and again in every
        /// UpdateProfile, and is read through GetConfigExternal, which falls back to the live
        /// config while the snapshot is null.
        /// </summary>
        private ConfigExternal _configExternal;
        /// <summary>
        /// Source that cancels the pending order-list delay. Each restart replaces it, and
        /// CancelTimerDownloadOrderList cancels it and sets it back to null.
        /// </summary>
        System.Threading.CancellationTokenSource ctsDownloadOrderList;
        /// <summary>
        /// Source that cancels the pending one-minute customer refresh delay. It is handled the
        /// same way as ctsDownloadOrderList, through RunTimerUpdateCustomer and
        /// CancelTimerUpdateCustomer.
        /// </summary>
        System.Threading.CancellationTokenSource ctsUpdateCustomer;
        /// <summary>
        /// Set when OnHistoryUpdatingComplete arrives while the form is hidden, so that
        /// OnResumeForm can restart the order-list timer once the form is shown again.
        /// </summary>
        bool isDownloadOrderListComplete = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

		    // The layout must be inflated before the FindViewById calls below, because they look
		    // views up in this content view.
		    SetContentView(Resource.Layout.MenuForm);

            // Takes the config snapshot first, because the QR visibility check further down and
            // SubscribeEvent both read it through GetConfigExternal.
            UpdateConfigExternal();

            // Density converts dp values to pixels for every size set in code here. For example,
            // the header radius 20f * density is 40 px on a density-2 screen.
            density = Resources.DisplayMetrics.Density;

            // Блок для отображения отсутствия профиля
            vNoProfile = FindViewById<RelativeLayout>(Resource.Id.vNoProfile);
            // Блок заголовка формы
            vTitle = FindViewById<RelativeLayout>(Resource.Id.vTitle);
            // Заголовок формы
            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            // Надпись про отсутствие профиля
            lblNoProfile = FindViewById<TextView>(Resource.Id.lblNoProfile);
            // Кнопка запроса смс
            btnLogin = FindViewById<Button>(Resource.Id.btnLogin);
            // Надпись с версией бренда
            lblVersion = FindViewById<TextView>(Resource.Id.lblVersion);

            // Блок с профилем клиента
            vProfile = FindViewById<RelativeLayout>(Resource.Id.vProfile);

            // Вертикальный блок навигации
            vTop = FindViewById<RelativeLayout>(Resource.Id.vTop);

            // Блок для скругления логотипа в NavigationBar
            vLogo = FindViewById<LinearLayout>(Resource.Id.vLogo);

            // Имя клиента
            lblName = FindViewById<TextView>(Resource.Id.lblName);
            // Телефон клиента
            lblPhone = FindViewById<TextView>(Resource.Id.lblPhone);
            // Статус скидки
            lblRank = FindViewById<TextView>(Resource.Id.lblRank);

            // Изображение QR-кода 
            imgQR = FindViewById<ImageView>(Resource.Id.imgQR);
            // Кнопка QR-кода 
            btnQR = FindViewById<Button>(Resource.Id.btnQR);
            // Кнопка Изменения информаион о клиенте
            btnProfileEdit = FindViewById<Button>(Resource.Id.btnProfileEdit);
            // Изображение Изменения 
            imgProfileEdit = FindViewById<ImageView>(Resource.Id.imgProfileEdit);

            // Блок с бонусным счетом
            vBonus = FindViewById<LinearLayout>(Resource.Id.vBonus);
            // Блок кнопки обновления бонусного баланса
            vBonusRefresh = FindViewById<RelativeLayout>(Resource.Id.vBonusRefresh);
            // Кнопка обновления бонусного баланса
            btnBonusRefresh = FindViewById<Button>(Resource.Id.btnBonusRefresh);
            // Изображение обновления бонусного баланса
            imgBonusRefresh = FindViewById<ImageView>(Resource.Id.imgBonusRefresh);

            // Список для отображения меню основного профиля
            lvMenu = FindViewById<ListView>(Resource.Id.lvMenu);

            // Родительская группа
            parent = Parent as MenuActivityGroup;
            // Родительская активность
            context = parent.Parent;

            // Получить высоту статус бара
            statusBarHeight = Overload.GetStatusBarHeight(this);

            // Покрасить текст в соответствии с цветом темы
            Util.SetTextColor(AppColorMain.MenuCardText,
                lblName,
                lblPhone,
                lblRank);

            // Обработка событий формы
            btnLogin.Click += btnLogin_Click;

            // Изменения информаион о клиенте
            {
                // The touch listener is attached to the invisible-sized button but is given
                // imgProfileEdit as its target. Its Completed event opens ProfileForm on the outer
                // activity.
                var touchListener = new AlphaTouchListener(imgProfileEdit, 50);
                touchListener.Completed += btnProfileEdit_Click;
                btnProfileEdit.SetOnTouchListener(touchListener);
                // Покрасить изображение
                Overload.SetColor(imgProfileEdit, AppColorMain.MenuCardText);
            }

            // QR-code
            {
                // Same pattern for the QR button. The listener targets imgQR and raises OnClick,
                // which goes through ShowBarCodeForm and its config guard.
                var touchListener = new ScaleTouchListener(imgQR, 90);
                touchListener.OnClick += btnQR_Click;
                btnQR.SetOnTouchListener(touchListener);
                // Покрасить изображение
                Overload.SetColor(imgQR, AppColorMain.MenuCardText);
                // Показать/скрыть QR-код
                Overload.SetVisible(imgQR, GetConfigExternal().BonusAvailable == true && GetConfigExternal().BarcodeCardAvailable == true && GetConfigExternal().CustomerCardDynamic != true, true);
                // The button's visibility follows the image, so the QR entry shows only when
                // bonuses and barcode cards are both enabled and the customer card is not dynamic.
                // ShowBarCodeForm checks the same three conditions again.
                Overload.SetVisible(btnQR, Overload.IsVisible(imgQR), true);
            }

            // Кнопка обновления бонусного баланса
            {
                // Manual refresh of the customer profile and bonus balances. The listener is
                // attached to btnBonusRefresh while its target is the surrounding vBonusRefresh
                // block.
                var touchListener = new ScaleTouchListener(vBonusRefresh, 90);
                touchListener.OnClick += async (sender, e) =>
                {
                    // Enabled serves as a busy flag, so a tap while a refresh is still running is
                    // ignored until the finally block turns the button back on.
                    if (!btnBonusRefresh.Enabled)
                        return;
                    btnBonusRefresh.Enabled = false;

                    // Отменим таймер обновления клиента если он уже запущен
                    CancelTimerUpdateCustomer();

                    // The refresh icon keeps spinning while GetCustomerAsync runs. The finally
                    // block waits for the animation to stop before it re-enables the button, and
                    // it does so even when the request throws.
                    var rotationAnimator = new RotationAnimator(imgBonusRefresh);
                    rotationAnimator.StartAnimation();
                    // GetCustomerAsync restarts the one-minute timer in its own finally block
                    // while the form is visible. Cancelling the timer above therefore only resets
                    // the countdown, so an automatic refresh does not follow right after this
                    // manual one.
                    try { await GetCustomerAsync(); }
                    finally
                    {
                        await rotationAnimator.StopAnimationAsync();
                        btnBonusRefresh.Enabled = true;
                    }
                };
                btnBonusRefresh.SetOnTouchListener(touchListener);
                // Покрасить изображение
                Overload.SetColor(imgBonusRefresh, AppColorMain.MenuWalletText);
            }
            
            // Покрасить фон шапки
            vTop.Background = Util.GetCornerRadiusShapeGradient(AppColorMain.MenuCardBG, Util.IsLight(AppColorMain.MenuCardBG) ? Util.DarkenColor(AppColorMain.MenuCardBG, 20) : Util.LightenColor(AppColorMain.MenuCardBG, 20), 90, 20f * density);

            // Скругление логотипа в NavigationBar
            Overload.SetCornerRadius(vLogo, AppConfig.ListItemRound * density);

            // Отступ под системной панелью, если таб БЕЗ нижней панели
            int tabPaddingBottom = Overload.TabHostActivity(context)?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;
            // The version label takes the measured height of the tab widget as its bottom padding,
            // replacing any existing bottom padding. When the tab host chain is null the value is
            // 0.
            lblVersion.SetPadding(
                lblVersion.PaddingLeft
                , lblVersion.PaddingTop
                , lblVersion.PaddingRight
                , tabPaddingBottom);
            // The list keeps its own bottom padding and adds the tab height plus 50. The 50 is raw
            // pixels and is not scaled by density.
            lvMenu.SetPadding(
                lvMenu.PaddingLeft
                , lvMenu.PaddingTop
                , lvMenu.PaddingRight
                , lvMenu.PaddingBottom + tabPaddingBottom + 50); // Отступ под системной панелью, если таб БЕЗ нижней панели + на отступ логотипа авторизации

            // Must run after every view field above is assigned, because it styles those views,
            // builds the menu and subscribes to app events.
            OnCreateView();
        }

        // Нажата кнопка входа
        void btnLogin_Click(object sender, EventArgs e)
        {
            Intent intent;
            // A stored customer id while the bonus session is inactive sends the user to
            // ProfileLoginConfirmForm with the saved phone and activation type 4. In every other
            // case the plain ProfileLoginForm opens.
            if (!AppSettings.BonusSystem.IsActive && AppSettings.BonusSystem.CustomerId != Guid.Empty)
            {
                intent = new Intent(context, typeof(ProfileLoginConfirmForm));
                intent.PutExtra("paramUserPhone", AppSettings.OwnerPhone);
                intent.PutExtra("paramActivationType", 4);
                context.StartActivity(intent, Android.App.ActivityOptions.MakeCustomAnimation(context, Resource.Animation.fade_in, Resource.Animation.hold).ToBundle());
                OverridePendingTransition(Resource.Animation.fade_in, 0);
                return;
            }
            // Reached when the session is active or no customer id is stored. Both branches start
            // the form on the outer activity with the same fade animation.
            intent = new Intent(context, typeof(ProfileLoginForm));
            context.StartActivity(intent, Android.App.ActivityOptions.MakeCustomAnimation(context, Resource.Animation.fade_in, Resource.Animation.hold).ToBundle());
        }

        // Нажата кнопка изменения информации о клиенте
        void btnProfileEdit_Click(object sender, EventArgs e)
        {
            // Forms started on context open as separate screens on top of the tab host, instead of
            // being shown inside the menu group.
            Intent intent = new Intent(context, typeof(ProfileForm));
            context.StartActivity(intent, Android.App.ActivityOptions.MakeCustomAnimation(context, Resource.Animation.fade_in, Resource.Animation.hold).ToBundle());
        }

        // Нажата кнопка QR-кода
        void btnQR_Click(object sender, EventArgs e)
        {
            ShowBarCodeForm();
        }

        /// <summary>
        /// Only the active-order line depends on the auth change here. Name, phone and balances are
        /// refreshed by UpdateProfile when OnChangeProfile fires.
        /// </summary>
        private void UpdateAuth()
        {
            // Активные заказы по таймеру
            UpdateOrderActive();
        }

        private void ShareReferralCodeDialog(string referralCode)
        {
            // Builds a plain-text send intent that carries only the referral code. The chooser
            // around it has an empty title and lists the apps that can take shared text.
            var sendIntent = new Intent();
            sendIntent.SetAction(Intent.ActionSend);
            sendIntent.PutExtra(Intent.ExtraText, referralCode);
            sendIntent.SetType("text/plain");

            var shareIntent = Intent.CreateChooser(sendIntent, string.Empty);
            StartActivity(shareIntent);
        }

        private void ShowHistoryListForm()
        {
            // History, bank cards, messages, news and reviews open inside the group through
            // StartChildActivity, keyed by the form type name, so they replace this view within
            // the tab. Login, profile, barcode and booking forms open on the outer activity
            // instead.
            Intent intent = new Intent(parent, typeof(HistoryListForm));
            parent.StartChildActivity(typeof(HistoryListForm).Name, intent);
        }

        private void ShowBankCardListForm()
        {
            Intent intent = new Intent(parent, typeof(BankCardListForm));
            parent.StartChildActivity(typeof(BankCardListForm).Name, intent);
        }

        private void ShowMessageListForm()
        {
            Intent intent = new Intent(parent, typeof(MessageListForm));
            parent.StartChildActivity(typeof(MessageListForm).Name, intent);
        }

        private void ShowBarCodeForm()
        {
            // Same condition that decides QR visibility in OnCreate. It is repeated here because
            // the "bonuscard" menu code also calls this method.
            if (GetConfigExternal().BonusAvailable != true || GetConfigExternal().BarcodeCardAvailable != true || GetConfigExternal().CustomerCardDynamic == true)
                return;

            Intent intent = new Intent(context, typeof(BarCodeForm));
            context.StartActivity(intent, Android.App.ActivityOptions.MakeCustomAnimation(context, Resource.Animation.fade_in, Resource.Animation.hold).ToBundle());
        }

        private void ShowBookTableForm()
        {
            Intent intent = new Intent(context, typeof(BookTableForm));
            context.StartActivity(intent, Android.App.ActivityOptions.MakeCustomAnimation(context, Resource.Animation.fade_in, Resource.Animation.hold).ToBundle());
        }

        private void ShowFreeProductForm()
        {
            Intent intent = new Intent(parent, typeof(ProductListForm));
            // Passes the flag paramIsMenuFormFrom = true to ProductListForm.
            intent.PutExtra("paramIsMenuFormFrom", true);
            parent.StartChildActivity(typeof(HistoryListForm).Name, intent);
        }

        private void ShowFeedbackForm()
        {
            Intent intent = new Intent(parent, typeof(ReviewForm));
            context.StartActivity(intent, Android.App.ActivityOptions.MakeCustomAnimation(context, Resource.Animation.fade_in, Resource.Animation.hold).ToBundle());
        }

        bool OpenUrl(string url)
        {
            // Returns false when parsing or starting the view intent throws, for example when no
            // installed app can handle the URI. Returns true once the activity has been started.
            try {
                Android.Net.Uri uri = Android.Net.Uri.Parse(url);
                Intent intent = new Intent(Intent.ActionView, uri);
                context.StartActivity(intent);
            }
            catch {
                return false;
            }
            return true;
        }

        // Обновить список меню
        void UpdateMenuList()
        {
            // The adapter is created and wired only on the first call. Later calls just notify it,
            // so changes made to menuList entries, such as the History set by UpdateOrderActive,
            // show through the same adapter.
            if (lvMenu.Adapter == null)
            {
                MenuListAdapter adapter = new MenuListAdapter(context, menuList);
                adapter.OnLogoutClick += btnLogout_Click; // Добавим обработчик кнопки разавторизации
                adapter.OnDeleteAccountClick += btnDeleteAccount_Click; // Добавим обработчик кнопки удаления аккаунта
                adapter.OnItemClick += list_OnItemClick;
                adapter.OnOrderClick += OnOrderClick;
                lvMenu.Adapter = adapter;
            }
            else
            {
                (lvMenu.Adapter as MenuListAdapter)?.NotifyDataSetChanged();
            }
        }

        // Перевести список на верх
        void ScrollToTop()
        {
            // Selecting position 0 scrolls the list back to its first row. UpdateProfile calls
            // this after each refresh.
            lvMenu.SetSelection(0);
        }

        // Нажата кнопки в списке меню
        private async void list_OnItemClick(string code)
        {
            // Ignores taps while a previous tap is still inside its one-second window. The flag is
            // shared with OnOrderClick.
            if (isItemDisable)
                return;
            isItemDisable = true;

            // The adapter reports only the item code, so the entry is looked up again in menuList
            // by that code before it is dispatched.
            OnItemClick(menuList.Find(x => x.Code == code));
            await Task.Delay(1000);

            isItemDisable = false;
        }

        // Открыть заказ
        private void ShowHistoryForm(History history)
        {
            ((MenuActivityGroup)Parent).ShowHistory(history, null);
        }

        // Перейти на форму просмотра профиля клиента
        public static void ShowBonusInfo(Context context)
        {
            // Static so that other code can open the bonus info screen with any context. It uses
            // the same fade-in and hold animation as the forms above.
            Intent intent = new Intent(context, typeof(BonusInfoForm));
            context.StartActivity(intent, Android.App.ActivityOptions.MakeCustomAnimation(context, Resource.Animation.fade_in, Resource.Animation.hold).ToBundle());
        }

        // Обновить список кобальных счетов
        private void UpdateWalletBalanceList()
        {
            // Clears the old blocks first, so each call rebuilds the row from the JSON currently
            // stored in AppSettings instead of adding to it.
            vBonus.RemoveAllViews();

            List<ApiDeliveryWorker.Bonus.WalletCodeInfo> mRawList;
            // Malformed or empty JSON gives null. Together with the availability flag and the
            // empty-list check, null hides the whole row.
            try { mRawList = JsonConvert.DeserializeObject<List<ApiDeliveryWorker.Bonus.WalletCodeInfo>>(AppSettings.BonusSystem.WalletBalanceList); }
            catch { mRawList = null; }
            // The row is visible only when the bonus wallet is available and the list has at least
            // one entry. The refresh button at the end follows this result.
            Overload.SetVisible(vBonus, AppSettings.BonusSystem.IsBonusWalletAvailable == true && mRawList != null && mRawList.Any(), true);
            if (Overload.IsVisible(vBonus))
            {
                int iCount = 0;
                // Fixed sizes converted to pixels. On a density-2 screen that is a 20 px gap
                // between blocks, 24 px inner padding, and a block width between 120 and 200 px.
                int vw_PaddingLeft = (int)(10 * density);
                int vw_Padding = (int)(12 * density);
                int tw_MinWidth = (int)(60 * density);
                int tw_MaxWidth2 = (int)(100 * density);
                int cornerRadiusItem = (int)(AppConfig.ListItemRound * density);
                foreach (ApiDeliveryWorker.Bonus.WalletCodeInfo mItem in mRawList)
                {
                    // Negative sums are skipped before counting, and the loop stops after three
                    // shown blocks. For example, sums 5, -1, 10, 3, 7 show 5, 10 and 3.
                    if (mItem.Sum < 0) continue;
                    if (iCount == 3) break;
                    iCount++;

                    // Добавить блок
                    LinearLayoutWithMaxWidth vwNew = new LinearLayoutWithMaxWidth(this)
                    {
                        Orientation = Android.Widget.Orientation.Vertical,
                    };
                    LinearLayout.LayoutParams vwNewParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    // The left margin goes only to the second and later blocks, so the first block
                    // lines up with the row edge.
                    if (vBonus.ChildCount > 0)
                    {
                        vwNewParams.SetMargins(vw_PaddingLeft, 0, 0, 0);
                    }
                    vwNew.LayoutParameters = vwNewParams;
                    vwNew.SetPadding(vw_Padding, vw_Padding, vw_Padding, vw_Padding);
                    // Установит минимальную ширину
                    vwNew.SetMinimumWidth(tw_MinWidth);
                    // Установит максимальную ширину
                    vwNew.SetMaximumWidth(tw_MaxWidth2);
                    vwNew.RequestLayout();
                    // Покрасить фон блока
                    vwNew.Background = Util.GetCornerRadiusShape(AppColorMain.MenuWalletBG, cornerRadiusItem);
                    // Команду на откртие всплывающего окна с информацией и действиями по таблам (кнопка Подробнее)
                    vwNew.Clickable = true;
                    // Tags the block with its wallet code. The click handler itself opens the
                    // general bonus info screen whichever block was tapped.
                    Overload.SetIdentity(vwNew, mItem.Code);
                    var touchListener = new ScaleTouchListener(vwNew, 90);
                    touchListener.OnClick += btnBonusInfo_Click;
                    vwNew.SetOnTouchListener(touchListener);
                    // Добавим блок в список
                    vBonus.AddView(vwNew);

                    // Название счета
                    TextView lblWalletName = new TextView(this)
                    {
                        Text = mItem.Name,
                    };
                    lblWalletName.SetMaxLines(1);
                    vwNewParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    lblWalletName.LayoutParameters = vwNewParams;
                    lblWalletName.RequestLayout();
                    Util.SetTextFont(AppConfig.FontSizeListItemMod, lblWalletName);
                    Util.SetTextColor(AppColorMain.MenuWalletText, lblWalletName);
                    // Добавим элемент в список
                    vwNew.AddView(lblWalletName);

                    // Сумма по счету
                    TextView lblWalletSum = new TextView(this) { };
                    lblWalletSum.SetLines(1);
                    // Program type 2 shows a whole count followed by "шт". Any other type is
                    // formatted as currency through UtilShared.ToCurrencyStr.
                    if (mItem.ProgramType == 2)
                    {
                        Overload.SetText(lblWalletSum, string.Format("{0} {1}", mItem.Sum.ToString("0"), "шт")); // для бонусных купонов выводим количество штук
                    }
                    else
                    {
                        Overload.SetText(lblWalletSum, UtilShared.ToCurrencyStr(mItem.Sum));
                    }
                    Overload.SetIdentity(lblWalletSum, mItem.Code);
                    vwNewParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    lblWalletSum.LayoutParameters = vwNewParams;
                    lblWalletSum.RequestLayout();
                    Util.SetTextFontBold(AppConfig.FontSizeMedium, lblWalletSum);
                    // Colours both labels of the block with the wallet text colour after the sum's
                    // font is set.
                    Util.SetTextColor(AppColorMain.MenuWalletText, lblWalletSum, lblWalletName);
                    vwNew.AddView(lblWalletSum);
                }

                // Posted so that it runs after the current UI pass, when vBonusRefresh has a
                // measured height. Half that height as the radius gives fully rounded ends; for
                // example, a 48 px height gives a 24 px radius.
                vBonusRefresh.Post(() => {
                    // Скругление кнопки обновления
                    float cornerRadiusRefresh = vBonusRefresh.MeasuredHeight / 2f;
                    vBonusRefresh.Background = Util.GetCornerRadiusShape(AppColorMain.MenuWalletBG, (int)cornerRadiusRefresh);
                });
            }
            // The refresh button is shown only together with the balances row.
            Overload.SetVisible(vBonusRefresh, Overload.IsVisible(vBonus), true);
        }

        private void btnBonusInfo_Click(object sender, EventArgs e)
        {
            // Skips opening the bonus info screen when it would have nothing to show: no
            // description, no info URL, and bonus history turned off.
            if (UtilShared.IsNull(GetConfigExternal().BonusDescription)
                && UtilShared.IsNull(GetConfigExternal().BonusInfoUrl)
                && GetConfigExternal().BonusHistoryDisable == true)
                return;

            // Перейти на форму просмотра информации о бонусах
            ShowBonusInfo(context);
        }

        protected override void OnResume()
        {
            base.OnResume();

            {// Обновить цвет статус бар
                Color mStatusBarBGColor;
                bool? isDarkApp;
                // While signed in, the status bar is transparent over the profile header, and its
                // icon style comes from how light the list background is. While signed out, the
                // app's fixed status bar colour is used.
                if (AppSettings.BonusSystem.IsActive)
                {
                    mStatusBarBGColor = Color.Transparent;
                    isDarkApp = ListViewBGIsLight();
                }
                else
                {
                    mStatusBarBGColor = AppColor.StatusBarBG;
                    isDarkApp = null;
                }
                Overload.TabHostActivity(this)?.SetStatusBarColor(mStatusBarBGColor, true, isDarkApp);
            }

            OnResumeForm();
        }

        public bool ListViewBGIsLight()
        {
            // An opaque list background colour decides the answer directly.
            if (!Util.IsTransparent(AppColor.ListViewBG))
                return Util.IsLight(AppColor.ListViewBG);

            // With a transparent background, the background drawable is checked instead, and if it
            // cannot be decoded the answer is light. Otherwise only the strip under the status bar
            // is tested: the screen width in pixels by statusBarHeight.
            Bitmap bitmapBackground = BitmapFactory.DecodeResource(Resources, Resource.Drawable.background);
            if (bitmapBackground == null)
                return true;

            return !Util.IsDarkArea(bitmapBackground,
                new Rect(0, 0, context.Resources.DisplayMetrics.WidthPixels, statusBarHeight));
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Pausing marks the form hidden and stops both timers. Event subscriptions remain
            // active, so events that arrive while paused are stored in the replay flags.
            OnStopForm();
        }

        protected override void OnDestroy()
        {
            // Unsubscribing only here, and not in OnPause, lets hidden-form events keep setting
            // the replay flags until the activity is destroyed.
            base.OnDestroy();

            // Отписаться от событий формы
            UnSubscribeEvent();
        }

        /// <summary>
        /// Back presses are handled by the parent group, which manages the stack of child
        /// activities.
        /// </summary>
        public override void OnBackPressed()
        {
            (Parent as MenuActivityGroup)?.OnBackPressed();
        }

        #region Кэшный конфиг
        private ConfigExternal GetConfigExternal()
        {
            // Until UpdateConfigExternal has run, the live AppConfig.External is used.
            return _configExternal ?? AppConfig.External;
        }

        private void UpdateConfigExternal()
        {
            _configExternal = AppConfig.External;
        }
        #endregion

        #region События формы

        private void SubscribeEvent()
        {
            // Unsubscribing first makes repeated calls safe, because removing a handler that was
            // never added does nothing, so no handler is attached twice.
            UnSubscribeEvent();

            AppDelegate.Sender.OnAppInitStart += AppInitStartIfNeeded;
            AppDelegate.Sender.OnAppInitFinish += AppInitFinishIfNeeded;
            AppDelegate.Sender.OnChangeAuth += UpdateAuthIfNeeded;
            AppDelegate.Sender.OnChangeProfile += UpdateProfileIfNeeded;
            AppDelegate.Sender.OnChangeOrder += ChangeOrderIfNeeded;
            AppDelegate.Sender.OnArchiveLoadingComplete += OnArchiveLoadingComplete;
            // The history-update event is used only when automatic order refresh has a positive
            // interval. UnSubscribeEvent checks the same condition.
            if (GetConfigExternal().OrderListStatusAutoUpdateInterval > 0)
                AppDelegate.Sender.OnHistoryUpdatingComplete += DownloadOrderListCompleteIfNeeded;

            // Marks the form visible from creation. Because of this, the first OnResumeForm starts
            // the timers but returns before the replay and customer fetch steps.
            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnAppInitStart -= AppInitStartIfNeeded;
            AppDelegate.Sender.OnAppInitFinish -= AppInitFinishIfNeeded;
            AppDelegate.Sender.OnChangeAuth -= UpdateAuthIfNeeded;
            AppDelegate.Sender.OnChangeProfile -= UpdateProfileIfNeeded;
            AppDelegate.Sender.OnChangeOrder -= ChangeOrderIfNeeded;
            AppDelegate.Sender.OnArchiveLoadingComplete -= OnArchiveLoadingComplete;
            if (GetConfigExternal().OrderListStatusAutoUpdateInterval > 0)
                AppDelegate.Sender.OnHistoryUpdatingComplete -= DownloadOrderListCompleteIfNeeded;
        }

        /// <summary>
        /// Each IfNeeded handler follows the same rule. While the form is visible it runs the real
        /// handler on the UI thread and clears its flag; while hidden it only sets the flag. For
        /// example, an auth change during pause sets isUpdateAuth, and the next resume calls
        /// UpdateAuthIfNeeded again.
        /// </summary>
        private void AppInitStartIfNeeded()
        {
            if (isFormVisible)
                RunOnUiThread(AppInitStart);
            isAppInitStart = !isFormVisible;
        }

        private void AppInitFinishIfNeeded()
        {
            if (isFormVisible)
                RunOnUiThread(AppInitFinish);
            isAppInitFinish = !isFormVisible;
        }

        private void UpdateAuthIfNeeded()
        {
            if (isFormVisible)
                RunOnUiThread(UpdateAuth);
            isUpdateAuth = !isFormVisible;
        }

        private void UpdateProfileIfNeeded()
        {
            if (isFormVisible)
                RunOnUiThread(UpdateProfile);
            isUpdateProfile = !isFormVisible;
        }

        private void ChangeOrderIfNeeded(History newHistory, AppProcessStatusType newHistoryStatus)
        {
            // Orders still in Processing status do not change the active-order line, so those
            // notifications are dropped before the visibility check.
            if (newHistoryStatus == AppProcessStatusType.Processing)
                return;

            if (isFormVisible)
                RunOnUiThread(UpdateOrderActive);
            isChangeHistory = !isFormVisible;
        }

        private void OnArchiveLoadingComplete()
        {
            if (isFormVisible)
                RunOnUiThread(UpdateOrderActive);
            isArchiveLoadingComplete = !isFormVisible;
        }

        private void DownloadOrderListCompleteIfNeeded()
        {
            // Restarts the order-list delay, so that each completed history update starts the next
            // countdown.
            if (isFormVisible)
                RunTimerdDownloadOrderList();
            isDownloadOrderListComplete = !isFormVisible;
        }

        private async void OnResumeForm()
        {
            // Если пользователь авторизован, то запускаем таймер
            if (AppSettings.BonusSystem.IsActive)
                RunTimerUpdateCustomer();

            // Timers restart on every resume, including the first one, because OnPause cancels
            // them each time.
            if (GetConfigExternal().OrderListStatusAutoUpdateInterval > 0)
                RunTimerdDownloadOrderList();

            // Still true from SubscribeEvent on the first resume, so nothing is replayed then.
            // After a pause the flag is false, and every pending flag below is handled once.
            if (isFormVisible)
                return;
            isFormVisible = true;

            if (isAppInitStart)
                AppInitStartIfNeeded();
            if (isAppInitFinish)
                AppInitFinish();
            if (isUpdateAuth)
                UpdateAuthIfNeeded();
            if (isUpdateProfile)
                UpdateProfileIfNeeded();
            // Replays with a null order and Success status, which passes the Processing filter in
            // ChangeOrderIfNeeded.
            if (isChangeHistory)
                ChangeOrderIfNeeded(null, AppProcessStatusType.Success);
            if (isArchiveLoadingComplete)
                OnArchiveLoadingComplete();
            if (GetConfigExternal().OrderListStatusAutoUpdateInterval > 0 && isDownloadOrderListComplete)
                DownloadOrderListCompleteIfNeeded();

            // Refetches the customer when more than a minute has passed since the last profile
            // refresh or fetch. For example, returning after 90 seconds away triggers a fetch, and
            // returning after 30 seconds does not.
            if ((DateTime.Now - lastFormActive).TotalMinutes > 1)
                await GetCustomerAsync(false); // Получить профиль если больше 1 минуты не было
        }

        /// <summary>
        /// One countdown at a time: any earlier delay is cancelled before the new one starts.
        /// </summary>
        private async void RunTimerdDownloadOrderList()
        {
            // Отменим таймер загрузки историй заказов
            CancelTimerDownloadOrderList();

            // Создаем CancellationTokenSource
            using (ctsDownloadOrderList = new System.Threading.CancellationTokenSource())
            {
                // The interval is in seconds, so a value of 30 waits 30 s. Cancelling during the
                // wait throws, and the catch returns without requesting an update.
                try { await Task.Delay(TimeSpan.FromSeconds(GetConfigExternal().OrderListStatusAutoUpdateInterval), ctsDownloadOrderList.Token); }
                catch { return; }
            }

            // Asks AppDelegate to refresh every order. When OnHistoryUpdatingComplete then fires,
            // the handler above starts the next delay.
            AppDelegate.Sender?.UpdateAllOrderAsync(false, this);
        }

        /// <summary>
        /// Отменим таймер загрузки историй заказов
        /// </summary>
        private void CancelTimerDownloadOrderList()
        {
            // Cancel and Dispose can throw when the source was already disposed, for example by
            // the using block after its delay ended. In every case the field ends up null.
            try
            {
                ctsDownloadOrderList?.Cancel();
                ctsDownloadOrderList?.Dispose();
            }
            catch { ctsDownloadOrderList = null; }
            ctsDownloadOrderList = null;
        }

        private void OnStopForm()
        {
            // Cleared first so that events arriving from now on are stored in the replay flags
            // instead of touching the views.
            isFormVisible = false;

            // Отменим таймер обновления клиента
            CancelTimerUpdateCustomer();

            if (GetConfigExternal().OrderListStatusAutoUpdateInterval > 0)
                CancelTimerDownloadOrderList();
        }

        void AppInitStart()
        {
        }

        void AppInitFinish()
        {
            // After app initialisation the menu, active order, profile and wallet row are
            // refreshed. The menu entries themselves are not rebuilt, because menuList already
            // exists.
            SetItemVisible();
        }
        #endregion

        // Создание основного представления
        void OnCreateView()
        {
            // Покрасить Шрифт
            Util.SetTextFont(AppConfig.FontSizeSmall, btnLogin);
            Util.SetTextFontBold(AppConfig.FontSizeLarge, lblPhone);
            Util.SetTextFontBold(lblName);
            Util.SetTextFont(lblVersion);

            // Покрасить Размер Шрифта
            Util.SetTextFont(AppConfig.FontSizeMedium, lblNoProfile, lblPhone);
            Util.SetTextFont(AppConfig.FontSizeMedium - 3, AppConfig.PriceTextBold, Array.Empty<TextView>());
            Util.SetTextFont(AppConfig.FontSizeSmall, btnLogin);
            Util.SetTextFontBold(AppConfig.FontSizeButtonListCell, lblRank);

            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, lblTitle);

            // Покрасить цвет текста версии бренда
            Util.SetTextColor(AppColor.FormTextListView, lblVersion);

            // Верхняя шапка - Заголовок
            lblTitle.Text = UtilShared.ToUpper("Профиль", AppConfig.CaptionTextUpper);

            // Надпись про отсутствие профиля
            Overload.SetText(lblNoProfile, "Для доступа к профилю и бонусам необходима авторизация. Нажмите кнопку \"ВОЙТИ\".");

            // Кнопка запроса смс
            Overload.SetText(btnLogin, "Войти".ToUpper());

            // Надпись с версией бренда
            lblVersion.Text = string.Format("Версия {0}", AppSettings.Version);

            // Присваивание пунктов меню
            SetItemVisible();

            // Обработка событий формы
            SubscribeEvent();
        }

        // Есть ли способ оплаты "Банковская карта"
        bool IsOnlinePayAvailable()
        {
            // Saved cards are offered only when an online pay type code is configured, saving
            // cards is not hidden, and the local payment type list contains that code.
            if (UtilShared.IsNull(GetConfigExternal().OnlinePayTypeCode) || GetConfigExternal().OnlinePaySaveCardHidden == true)
                return false;

            var paymentTypeList = DatabaseHelper.GetPaymentTypeList();
            var cardCode = GetConfigExternal().OnlinePayTypeCode;
            if (paymentTypeList?.Any(y => y.Code == cardCode) != true)
                return false;
            return true;
        }

        // Список с кнопками
        void SetItemVisible()
        {
            // Built only once. Config changes after the first build refresh the snapshot but do
            // not add or remove entries. Their order follows GetProfileList, with unknown codes
            // skipped.
            if (menuList == null)
            {
                int iUrlCount = 0;
                menuList = new List<ProfileItem>();
                foreach (var eProfileList in GetConfigExternal().GetProfileList())
                {
                    switch (eProfileList)
                    {
                        case "history":
                            // Order history is listed only when the tab list contains both "menu"
                            // and "basket".
                            if (GetConfigExternal().TabList.Any(t => t == "menu") != true)
                                continue;
                            if (GetConfigExternal().TabList.Any(t => t == "basket") != true)
                                continue;
                            menuList.Add(new ProfileItem { Code = eProfileList, Title = "Мои заказы", Description = "Информация и статус заказов, оформленных ранее" });
                            break;
                        case "bankcard":
                            if (!IsOnlinePayAvailable())
                                continue;
                            menuList.Add(new ProfileItem { Code = eProfileList, Title = "Мои карты", Description = "Сохраненные банковские карты" });
                            break;
                        case "referral":
                            menuList.Add(new ProfileItem { Code = eProfileList, Title = "Пригласить друга", Description = "Делитесь реферальным кодом со своими друзьями" });
                            break;
                        case "message":
                            menuList.Add(new ProfileItem { Code = eProfileList, Title = "Уведомления", Description = "Новости, акции, информация об изменении статуса заказов в виде push-уведомлений" });
                            break;
                        case "booktable":
                            menuList.Add(new ProfileItem { Code = eProfileList, Title = "Забронировать стол", Description = "Бесплатный и быстрый способ зарезервировать стол в нашем заведении" });
                            break;
                        case "freeproduct":
                            menuList.Add(new ProfileItem { Code = eProfileList, Title = "Мои подарки", Description = "Информация о подарочных блюдах, которые доступны для заказа" });
                            break;
                        case "feedback":
                            menuList.Add(new ProfileItem { Code = eProfileList, Title = "Оставить отзыв", Description = "Оставьте свой отзыв о нашей работе" });
                            break;
                        case "reviews":
                            menuList.Add(new ProfileItem { Code = eProfileList, Title = "Отзывы", Description = "Отзывы о нашей работе" });
                            break;
                        case "contacts":
                            menuList.Add(new ProfileItem { Code = eProfileList, Title = "Контакты", Description = "Адреса и телефоны" });
                            break;
                        case "news":
                            menuList.Add(new ProfileItem { Code = eProfileList, Title = "Новости", Description = "Новости и акции" });
                            break;
                        case "url":
                            // Each "url" code takes the next ProfileUrlList entry and gets a
                            // numbered code. For example, codes url, news, url with two configured
                            // links give url0, news and url1; with one link the second "url" is
                            // skipped. Null entries still advance the counter.
                            if (iUrlCount < (GetConfigExternal().ProfileUrlList?.Count ?? 0))
                            {
                                var mProfileUrl = GetConfigExternal().ProfileUrlList?[iUrlCount];
                                if (mProfileUrl != null)
                                {
                                    menuList.Add(new ProfileItem
                                    {
                                        Code = eProfileList + iUrlCount,
                                        Title = mProfileUrl.Title,
                                        Description = mProfileUrl.Description,
                                        Url = mProfileUrl.Url,
                                        UrlList = mProfileUrl.UrlList
                                    });
                                }
                                iUrlCount++;
                            }
                            break;
                    }
                }

                // Добавим блок для футера
                menuList.Add(new ProfileItem { Code = "footer" });
            }

            // Attaches or refreshes the adapter before the active order is looked up, because
            // UpdateOrderActive reads menuList and notifies the adapter.
            UpdateMenuList();

            UpdateOrderActive();

            UpdateProfile();

            // Обновить список кобальных счетов
            UpdateWalletBalanceList();
        }

        // Нажата кнопка на форме
        async void OnItemClick(ProfileItem menu)
        {
            // Вызвать обработку события нажатия кнопки на форме
            switch (menu.Code)
            {
                case "referral":
                    ShareReferralCode();
                    break;
                case "history":
                    ShowHistoryListForm();
                    break;
                case "bankcard":
                    ShowBankCardListForm();
                    break;
                case "message":
                    ShowMessageListForm();
                    break;
                case "bonuscard":
                    ShowBarCodeForm();
                    break;
                case "booktable":
                    ShowBookTableForm();
                    break;
                case "freeproduct":
                    ShowFreeProductForm();
                    break;
                case "feedback":
                    ShowFeedbackForm();
                    break;
                case "reviews":
                    // Reviews and news open inside the group. Contacts opens on the outer activity
                    // without a custom animation.
                    parent.StartChildActivity(typeof(ReviewListForm).Name, new Intent(parent, typeof(ReviewListForm)));
                    break;
                case "contacts":
                    context.StartActivity(new Intent(context, typeof(ContactListForm)));
                    break;
                case "news":
                    parent.StartChildActivity(typeof(NewsListForm).Name, new Intent(parent, typeof(NewsListForm)));
                    break;
                default:
                    // Config-driven link entries, such as url0: a list of links opens a chooser
                    // dialog, otherwise the single Url is opened. An entry with neither does
                    // nothing.
                    if (menu.UrlList?.Any() == true)
                        ShowUrlList(menu.UrlList);
                    else if (UtilShared.IsNotNull(menu.Url)) await Util.OpenAppByUrlAsync(menu.Url, context);
                    break;
            }
        }

        // Нажата кнопка активного заказа
        private async void OnOrderClick(Guid localId)
        {
            // Игнорируем повторное нажатие
            if (isItemDisable)
                return;
            // Shares the guard with menu item taps. If the order is no longer in the local
            // history, the guard is released at once instead of after the delay.
            isItemDisable = true;

            History history = (await DatabaseHelper.GetHistoryListAsync())?.Find(x => x.LocalId == localId);
            if (history == null)
            {
                isItemDisable = false;
                return;
            }

            ShowHistoryForm(history);
            await Task.Delay(1000);

            isItemDisable = false;
        }

        // Обновить фразу о заказах отониканых в доставке
        private async void UpdateOrderActive()
        {
            // Without a "history" entry there is no active-order line, so the method returns
            // before querying the database.
            int index = menuList.FindIndex(delegate (ProfileItem item) { return item.Code == "history"; });
            if (index < 0)
                return;

            // Takes the first stored order that is neither completed nor cancelled. Later active
            // orders are not shown.
            History history = (await DatabaseHelper.GetHistoryListAsync())?.Where(x => x.State != ApiDeliveryWorker.State.Completed && x.State != ApiDeliveryWorker.State.Canceled).FirstOrDefault();
            if (history != null)
            {
                // Активный заказ не изменился
                if (menuList[index].History != null
                    && menuList[index].History.Number == history.Number
                    && menuList[index].History.State == history.State
                    && menuList[index].History.DateDelivery == history.DateDelivery
                    && menuList[index].History.SumWithDiscount == history.SumWithDiscount
                    && UtilShared.Serialized(menuList[index].History.PaymentItemList) == UtilShared.Serialized(history.PaymentItemList)
                    )
                {
                    // Number, state, delivery date, discounted sum and the serialized payment list
                    // all match the shown order, so the list is not redrawn.
                    return;
                }

                menuList[index].History = history;
            }
            else
            {
                // With no active order left the line is cleared, and the adapter is notified
                // below.
                menuList[index].History = null;
            }

            UpdateMenuList();
        }

        // Нажата кнопка "Реферальная программа"
        async void ShareReferralCode()
        {
            try
            {
                // Referral codes need a signed-in customer. Any exception along the way is only
                // logged.
                if (!AppSettings.BonusSystem.IsActive)
                    return;

                string mReferralCode;
                // Получим реферальную ссылку от api2
                var mCustomer = await ApiDeliveryWorker.Bonus.GetCustomer(AppSettings.OwnerPhone, AppSettings.BonusSystem.CustomerId);
                // A missing customer or customer id means no code can be issued, so only a short
                // toast is shown.
                if (mCustomer == null || mCustomer.Id == null)
                {
                    Util.ToastShow($"Не удалось сгенерировать реферальный код. Попробуйте повторить позже", ToastLength.Short, context);
                    return;
                }
                mReferralCode = mCustomer.ReferralCode;
                if (UtilShared.IsNull(mReferralCode))
                {
                    // Добавим генерацию реферального кода клиента в БД
                    mReferralCode = UtilShared.GetUUID();
                    // When the server has no referral code yet, a new UUID is generated and sent
                    // in a customer update. It is shared only if the response returns a non-empty
                    // customer id.
                    var mCustomerUpdateResponse = await ApiDeliveryWorker.Bonus.CustomersUpdate(AppSettings.BonusSystem.CustomerId, AppSettings.BonusSystem.CustomerId, AppSettings.OwnerPhone, AppSettings.OwnerName, null, null, Customer.SexType.NotSpecified, AppSettings.BonusSystem.ShouldReceivePromoActionsInfo, null, false, true, mReferralCode, null);
                    if (mCustomerUpdateResponse == null || mCustomerUpdateResponse.CustomerId == Guid.Empty)
                    {
                        Util.ToastShow($"Не удалось сгенерировать реферальный код. Попробуйте повторить позже", ToastLength.Short, context);
                        return;
                    }
                }

                // Диалог выбора способа отправки реферального кода
                ShareReferralCodeDialog(mReferralCode);
            }
            catch (Exception ex)
            {
                UtilLogger.WriteException(GetType().Name + "." + new System.Diagnostics.StackFrame(0, true).GetMethod().Name, ex);
            }
        }

        // Показать список пользователей для связи
        void ShowUrlList(List<ConfigExternal.ProfileUrl> urlList)
        {
            // проверяем есть ли элементы, иначе окно не имеет смысла
            if (urlList?.Any() != true)
                return;
            // Кастомное диалоговое окно
            PopupMenuListDialog dialog = new PopupMenuListDialog("Связаться с нами", urlList.Select(x => x.Title).ToList(), -1);
            dialog.OnButtonClick += async (index) =>
            {
                // The dialog index maps to urlList positions, and indexes outside the list are
                // ignored. The App link is tried first, then Url, and a toast appears only when
                // neither one opened.
                if (index < urlList.Count)
                {
                    bool mOpenRes = false;
                    if (UtilShared.IsNotNull(urlList[index].App))
                    {
                        // Переправим на приложение
                        mOpenRes = await Util.OpenAppByUrlAsync(urlList[index].App, context);
                    }
                    if (!mOpenRes && UtilShared.IsNotNull(urlList[index].Url))
                    {
                        // Откроем ссылку в браузере
                        mOpenRes = await Util.OpenAppByUrlAsync(urlList[index].Url, context);
                    }
                    if (!mOpenRes)
                    {
                        Util.ToastShow(@"Не удается открыть ссылку", ToastLength.Short, context);
                    }
                }
            };
            dialog.Show(context);
        }

        // Обновить Профиль
        void UpdateProfile()
        {
            // Refreshes the config snapshot on every profile update, so later GetConfigExternal
            // calls see the current external config.
            UpdateConfigExternal();

            // Показать/скрыть описание профиля
            Overload.SetVisible(vProfile, AppSettings.BonusSystem.IsActive, true);
            // Exactly one of the two blocks is visible. Signed-out users see only the prompt and
            // the method stops here.
            Overload.SetVisible(vNoProfile, !Overload.IsVisible(vProfile), true);

            if (Overload.IsVisible(vNoProfile))
                return;

            // Имя клиента
            Overload.SetText(lblName, AppSettings.OwnerName);
            // Телефон клиента
            Overload.SetText(lblPhone, AppSettings.OwnerPhone);

            // Статус
            Overload.SetVisible(lblRank, UtilShared.IsNotNull(AppSettings.BonusSystem.BonusRankName), true);
            // Newlines in the rank name become comma separators and the result is upper-cased. For
            // example, two lines "Gold" and "VIP" show as "GOLD, VIP". A null name gives an empty
            // label that is also hidden.
            Overload.SetText(lblRank, AppSettings.BonusSystem.BonusRankName?.Replace("\n", ", ")?.ToUpper() ?? string.Empty);

            // Обновить список кобальных счетов
            UpdateWalletBalanceList();

            // Records when the profile was last shown, so OnResumeForm can skip a refetch within
            // one minute.
            if (AppSettings.BonusSystem.IsActive)
                lastFormActive = DateTime.Now;

            // Перевести список на верх
            ScrollToTop();
        }

        // Запрос данных о профиле
        async Task GetCustomerAsync(bool isVisual = true)
        {
            try
            {
                // Signed-out users trigger no request, and the timer is not restarted either,
                // because the return happens before the inner try.
                if (!AppSettings.BonusSystem.IsActive)
                    return;

                try
                {
                    // Получить информацию по клиенту
                    var response = await ApiDeliveryWorker.Bonus.GetCustomer(AppSettings.OwnerPhone, AppSettings.BonusSystem.CustomerId);
                    if (response != null)
                    {
                        // The server reports the session as invalid, so the app logs out.
                        if (response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.NotAuthorization)
                        {
                            // Пользователь не авторизован
                            TabHostForm.ProfileLogout();
                        }
                        else if (response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.NoError)
                        {
                            // Если данные не совпадают, то запишем в профиль
                            if (response.Name != AppSettings.OwnerName
                                || response.Phone != AppSettings.OwnerPhone
                                || response.Email != AppSettings.BonusSystem.Email
                                || response.Birthday != AppSettings.BonusSystem.Birthday
                                || response.ShouldReceivePromoActionsInfo != AppSettings.BonusSystem.ShouldReceivePromoActionsInfo
                                || (response.Card?.Number ?? string.Empty) != AppSettings.BonusSystem.UserCardNumber
                                || (response.Card?.Track ?? string.Empty) != AppSettings.BonusSystem.UserCardTrack
                                || (response.BonusRankName ?? string.Empty) != AppSettings.BonusSystem.BonusRankName
                                || response.BonusRankPercent != AppSettings.BonusSystem.BonusRankPercent
                                || JsonConvert.SerializeObject(response.WalletBalanceList) != AppSettings.BonusSystem.WalletBalanceList)
                            {
                                // After saving, the auth and profile events come back to this
                                // form's own handlers, which refresh the active-order line and the
                                // profile views.
                                TabHostForm.SaveProfile(response);

                                // Профиль обновили
                                AppDelegate.Sender?.RaiseEventChangeAuth();
                                AppDelegate.Sender?.RaiseEventChangeProfile();

                                // Необходима актуализация гео-положения для формирования способа получения и динамического расчета суммы доставки
                                AppDelegate.Sender?.RaiseEventChangeBasket(null, false);
                            }
                        }
                    }
                }
                finally
                {
                    // Runs whether the request succeeded, failed or was skipped by a null
                    // response. It stamps the fetch time and, while the form is visible, starts
                    // the next one-minute wait, which keeps the refresh loop going.
                    lastFormActive = DateTime.Now;
                    if (isFormVisible)
                        RunTimerUpdateCustomer();
                }
            }
            catch (Exception ex)
            {
                UtilLogger.WriteException(GetType().Name + "." + new System.Diagnostics.StackFrame(0, true).GetMethod().Name, ex);
            }
        }

        /// <summary>
        /// A new call always cancels the previous wait, so at most one pending refresh exists. When
        /// the minute passes, GetCustomerAsync runs and schedules the next call itself.
        /// </summary>
        private async void RunTimerUpdateCustomer()
        {
            // Отменим таймер обновления клиента если он уже запущен
            CancelTimerUpdateCustomer();

            // Создаем CancellationTokenSource
            using (ctsUpdateCustomer = new System.Threading.CancellationTokenSource())
            {
                // Cancellation during the wait throws, and the catch ends this run without
                // fetching.
                try { await Task.Delay(TimeSpan.FromMinutes(1), ctsUpdateCustomer.Token); }
                catch { return; }
            }

            // Обновляем данные о клиенте
            await GetCustomerAsync(false);
        }

        /// <summary>
        /// Отменим обновление клиента
        /// </summary>
        private void CancelTimerUpdateCustomer()
        {
            // Same disposal pattern as CancelTimerDownloadOrderList: exceptions from an already
            // disposed source are caught and the field is always cleared.
            try
            {
                ctsUpdateCustomer?.Cancel();
                ctsUpdateCustomer?.Dispose();
            }
            catch { ctsUpdateCustomer = null; }
            ctsUpdateCustomer = null;
        }

        // Позвонить в ресторан
        void CallPhone(object sender, EventArgs e)
        {
            // The organization is read from the database on first use and cached in the field for
            // later calls.
            if (organization == null)
                organization = DatabaseHelper.GetOrganization();
            Util.OpenPhoneList(organization?.PhoneList, organization?.PhoneOriginalList, context);
        }

        // Выход из профиля
        void btnLogout_Click(object sender, EventArgs e)
        {
            // Кастомное диалоговое окно с выбором варианта...
            PopupMenuListDialog dialog =
                new PopupMenuListDialog("Вы действительно хотите выйти из личного кабинета?", new List<string>() { "Да", "Нет" }, -1);
            // Option 0 is "Да"; any other choice only closes the dialog. ShowCancel is turned off
            // because "Нет" already covers that choice.
            dialog.OnButtonClick += (index) =>
            {
                if (index == 0)
                    TabHostForm.ProfileLogout();
            };
            dialog.ShowCancel = false;
            dialog.Show(context);
        }

        // Удалить учетную запись
        void btnDeleteAccount_Click(object sender, EventArgs e)
        {
            // Кастомное диалоговое окно с выбором варианта...
            PopupMenuListDialog dialog =
                new PopupMenuListDialog("Вы действительно хотите удалить аккаунт?", new List<string>() { "Да", "Нет" }, -1);
            // Account deletion starts only when the first option, "Да", is chosen.
            dialog.OnButtonClick += (index) =>
            {
                if (index == 0)
                    ProfileDelete();
            };
            dialog.ShowCancel = false;
            dialog.Show(context);
        }

        //Удаление аккаунта
        private async void ProfileDelete()
        {
            // Reads the current customer id and phone before the dialog appears, so the request
            // uses the values that were current at the moment of the tap.
            Guid mCustomerId = AppSettings.BonusSystem.CustomerId;
            string mPhone = AppSettings.OwnerPhone;
            var onlinePayWaitDialog = new PopupWaitDialogHelper(context, "Ожидайте");
            onlinePayWaitDialog.Show(); // Покажем диалоговое окно
            try
            {
                // Sends a customer update with a new request id and fixed name, text and birth
                // date values for this customer. The push setting comes from the config default,
                // and the boolean arguments are reversed compared with the referral update.
                var mResponse = await ApiDeliveryWorker.Bonus.CustomersUpdate(
                    Guid.NewGuid(),
                    mCustomerId,
                    mPhone,
                    "-",
                    " ",
                    new DateTime(1900, 1, 1),
                    Customer.SexType.NotSpecified,
                    GetConfigExternal().UserPushNotificationDefault,
                    string.Empty,
                    true,
                    false,
                    null,
                    null);

                // Logs out only when the server confirms with a non-empty customer id. Otherwise
                // the user stays signed in, with no message.
                if (mResponse != null && mResponse.CustomerId != Guid.Empty)
                    TabHostForm.ProfileLogout();
            }
            finally
            {
                // The wait dialog is hidden in finally, so it also closes when the request throws.
                await onlinePayWaitDialog.Hide();
            }
        }
    }
}
