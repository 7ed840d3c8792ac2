/*
 * Shows, loads and saves a bonus-program customer profile for one phone number in an Android
 * activity. OnCreate reads an optional phone extra, binds the views and their handlers, then calls
 * OnCreateView. OnCreateView styles the form, settles customerId and phone, and calls LoadProfile
 * to fill the fields and private state from the server. SetLoadSuccess then decides which controls
 * are shown and what the save button says. btnSave_Click picks between reloading, a loyalty-card
 * search or new-customer step, and SaveProfile, which validates, sends the update, publishes the
 * result to app settings and events, and closes the form.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Graphics;

namespace LanviZa
{
    /// <summary>
    /// Portrait-only activity. It serves both the current owner's profile and the login flow, where
    /// a phone passed in the intent is confirmed and registered only after a successful save.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Label = "Профиль")]
    public class ProfileForm : Activity
    {
        /// <summary>
        /// Created once per activity instance and passed to every CustomersUpdate call from this
        /// form, so repeated save attempts from one form share the same key.
        /// </summary>
        Guid idempotenceKey = Guid.NewGuid();

        /// <summary>
        /// Профиль для номера телефона, не зависимо от его подтвержденности
        /// </summary>
        string userPhone;
        /// <summary>
        /// Пользователь выполняет вход (в процесе авторизации - подтверждения телефона по коду)
        /// </summary>
        bool isLogin;

        /// <summary>
        /// The order must match Customer.SexType: the sex picker casts the selected index straight
        /// to that enum, and LoadProfile maps Male and Women back to these same strings.
        /// </summary>
        readonly List<string> sexList = new List<string>
        {
            "Не определен",
            "Мужской",
            "Женский",
        };
        /// <summary>
        /// Доступна ли возможность ввода реферального кода?
        /// </summary>
        bool isReferralAvailable;

        /// <summary>
        /// Assigned from AppConfig.External in OnCreate before OnCreateView runs; its Required
        /// flags drive the asterisks, the validation in SaveProfile and the card-number step.
        /// </summary>
        ConfigExternal configExternal;

        /// <summary>
        /// False until LoadProfile gets a response. While false, the save button reloads instead of
        /// saving, and the card-number step in SetLoadSuccess stays off.
        /// </summary>
        bool IsProfileLoaded;

        /// <summary>
        /// Taken from the server for known customers and from the config default for new ones; it
        /// only seeds the checkbox, and SaveProfile sends the checkbox state.
        /// </summary>
        bool shouldReceivePromoActionsInfo;

        /// <summary>
        /// Set to true only in CutomerCardSearch after a card match; SaveProfile then forwards
        /// cardNumber and cardTrack to TabHostForm.
        /// </summary>
        bool isCustomerByCard; // Поиск клиента происходил по карте лояльности

        /// <summary>
        /// Set by Customer_Create; once true, SetLoadSuccess no longer shows the card-number step.
        /// </summary>
        bool isNewCustomer; // Создается новый клиент по карте лояльности

        /// <summary>
        /// Null means no birthday is known; in that case the change button is offered, and once a
        /// date is stored it hides after reload.
        /// </summary>
        DateTime? dtmBirthday;

        /// <summary>
        /// The number used for both lookup and update: userPhone in the login flow, otherwise
        /// AppSettings.OwnerPhone.
        /// </summary>
        string phone;
        string name;
        string cardNumber;
        string cardTrack;
        string email;
        string bonusRankName;
        Guid? referrerId;
        Customer.SexType sex;

        /// <summary>
        /// Null while no customer is known; a stored Guid.Empty is turned into null, and each
        /// server response overwrites it.
        /// </summary>
        Guid? customerId;

        /// <summary>
        /// Kept from the load only to be handed back to TabHostForm.SaveProfile after a save; it is
        /// never shown on this form.
        /// </summary>
        decimal bonusSum;
        decimal bonusRankPercent;

        /// <summary>
        /// True while the update request runs; CloseForm ignores close and back requests in that
        /// time.
        /// </summary>
        bool isProfileSaving;

        TextView lblTitle;

        TextView lblPhone;
        TextView lblName;
        TextView lblCardNumber;
        TextView lblCardNumberDescription;
        TextView lblSex;
        TextView lblEmail;
        TextView lblBirthday;
        TextView lblPush;
        TextView lblReferrerCode;
        ImageButton btnClose;
        Button btnBirthdayChange;
        Button btnSave;

        RelativeLayout vBusy;
        ImageView pbBusy;

        EditText ePhone;
        EditText eName;
        EditText eCardNumber;
        EditText eSex;
        EditText eEmail;
        EditText eBirthday;
        EditText eReferrerCode;
        ImageView chkPush;

        /// <summary>
        /// Current state of the image-based push checkbox; change it only through SetCheckPush so
        /// the image stays in step.
        /// </summary>
        bool isCheckPush;

        /// <summary>
        /// Styles the title, labels and inputs, and adds " *" to the email, sex and birthday labels
        /// only when configExternal marks them required. It then settles isReferralAvailable,
        /// customerId and phone, and awaits LoadProfile. It relies on OnCreate having bound the
        /// views and set configExternal first.
        /// </summary>
        async Task OnCreateView()
        {
            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, lblTitle);
            Util.SetTextColor(AppColor.CaptionText, lblTitle);
            Overload.SetText(lblTitle, UtilShared.ToUpper("Профиль", AppConfig.CaptionTextUpper));

            Util.SetTextFont(AppConfig.FontSizeMedium, lblPhone, lblName, lblCardNumber, lblCardNumberDescription, lblEmail, lblSex, lblBirthday, lblPush, lblReferrerCode);
            Util.SetTextColor(AppColor.FormText, lblPhone, lblName, lblCardNumber, lblCardNumberDescription, lblEmail, lblSex, lblBirthday, lblPush, lblReferrerCode);
            Util.SetTextColor(AppColor.Link, btnBirthdayChange);
            Overload.SetText(lblPhone, "Телефон");
            Overload.SetText(lblName, $"{"Имя"} *");
            Overload.SetText(lblCardNumber, $"{"№ карты"} *");
            Overload.SetText(lblCardNumberDescription, $"Если у вас есть карта лояльности, введите ее номер и нажмите {"Далее".ToUpper()}");
            Overload.SetText(lblEmail, $"Эл. адрес{(configExternal.UserPartsRequiredEmail ? " *" : "")}");
            Overload.SetText(lblSex, $"Пол{(configExternal.UserPartsRequiredSex ? " *" : "")}");
            Overload.SetText(lblBirthday, $"День рожд.{(configExternal.UserPartsRequiredBirthday ? " *" : "")}");
            Overload.SetText(lblPush, "Получать PUSH-уведомления");
            Overload.SetText(btnBirthdayChange, "Изменить");
            Overload.SetText(lblReferrerCode, "Реф. код");

            Util.SetTextFont(AppConfig.FontSizeLarge, ePhone);
            Util.SetTextFont(AppConfig.FontSizeMedium, eName, eCardNumber, eEmail, eSex, eBirthday, eReferrerCode);
            Util.SetTextColor(AppColor.FormText, ePhone, eName, eCardNumber, eEmail, eSex, eBirthday, eReferrerCode);
            Util.SetTextFont(AppConfig.FontSizeSmall, btnBirthdayChange);
            Util.SetTextFont(AppConfig.FontSizeSmall, btnSave);
            Util.SetTextColor(AppColor.ButtonText, btnSave);
            Overload.SetHint(ePhone, "Телефон");
            Overload.SetHint(eName, "Имя");
            Overload.SetHint(eSex, "Пол");
            Overload.SetHint(eEmail, "Эл. адрес");
            Overload.SetHint(eBirthday, "День рожд.");
            Overload.SetHint(eReferrerCode, "Реферальный код");

            Overload.SetText(btnSave, "Сохранить".ToUpper());

            // Дополнительные параметры
            isReferralAvailable = AppConfig.External?.UserPartsList?.Any(x => x == "referral") ?? false;

            // Фильтр идет по номеру телефона и customerId
            customerId = AppSettings.BonusSystem.CustomerId;
            // Guid.Empty in settings means no customer is stored. Turning it into null lets
            // GetCustomer search by phone alone and lets SetLoadSuccess offer the card step.
            if (customerId == Guid.Empty) customerId = null;

            // Обработка сложной логики проверки локальных признаков и загрузки профиля из сервера занимает
            // продолжительное время
            if (UtilShared.IsNull(userPhone)) // Профиль текущего клиента
                phone = AppSettings.OwnerPhone;
            else // Профиль нового или существующего клиента (требуется его авторизация)
                phone = userPhone;

            // Must come last, because it reads phone and customerId set just above.
            await LoadProfile();
        }

        /// <summary>
        /// Загрузка профиля пользователя
        /// </summary>
        async Task LoadProfile()
        {
            // Paired with HideBusy in finally, so the overlay also clears on the early return or
            // on an exception.
            ShowBusy();
            try
            {
                // The flag is cleared before SetLoadSuccess(false). That call hides every profile
                // field and captions the button "ОБНОВИТЬ" until a load succeeds.
                IsProfileLoaded = false;
                SetLoadSuccess(false);

                // Имя пользователя
                Overload.SetText(eName, string.Empty);

                // email
                Overload.SetText(eEmail, string.Empty);

                // Дата рождения
                Overload.SetText(eBirthday, string.Empty);
                // The birthday change button stays hidden until the response shows whether a date
                // exists.
                Overload.SetHidden(btnBirthdayChange, true);
                SetBirthdayState(Overload.IsVisible(btnBirthdayChange));

                Overload.SetText(ePhone, phone);

                // Shows the locally stored push preference until the server value replaces it.
                SetCheckPush(AppSettings.BonusSystem.ShouldReceivePromoActionsInfo);

                // A null response counts as a failed request: a toast appears and the form stays
                // in the failed state, so the next save tap reloads.
                var getCustomerResponse = await ApiDeliveryWorker.Bonus.GetCustomer(phone, customerId);
                if (getCustomerResponse == null)
                {
                    Util.ToastShow("Не удалось загрузить личные данные", ToastLength.Short, this);
                    SetLoadSuccess(false);
                    return;
                }

                // The server id replaces any local one; no id means the phone (or card) is not yet
                // a customer.
                if (getCustomerResponse.Id != null)
                    // Получен удаленный customerId
                    customerId = getCustomerResponse.Id.Value;
                else
                    customerId = null;

                name = getCustomerResponse.Name?.Trim();

                // Card fields change only when the response has a card. Otherwise a number typed
                // earlier in the card step stays in cardNumber.
                if (getCustomerResponse?.Card != null)
                {
                    cardNumber = getCustomerResponse.Card?.Number;
                    cardTrack = getCustomerResponse.Card?.Track;
                }

                email = getCustomerResponse.Email?.Trim();

                // Пол
                sex = getCustomerResponse.Sex;

                dtmBirthday = getCustomerResponse.Birthday;

                // Подписка на push-рассылку и акции
                shouldReceivePromoActionsInfo = getCustomerResponse.Id != null
                    ? getCustomerResponse.ShouldReceivePromoActionsInfo
                    : AppConfig.External.UserPushNotificationDefault; // На случай новых клиентов

                // Rounded with UtilShared.RoundFloor to configExternal.BonusDecimalPlaces before
                // being stored.
                bonusSum = UtilShared.RoundFloor(getCustomerResponse.Balance, configExternal.BonusDecimalPlaces);
                bonusRankName = getCustomerResponse.BonusRankName;
                bonusRankPercent = getCustomerResponse.BonusRankPercent;
                // Корректируем 
                if (name == phone) name = string.Empty;
                referrerId = getCustomerResponse.ReferrerId;

                Overload.SetText(ePhone, phone);
                Overload.SetText(eName, name);
                Overload.SetText(eCardNumber, cardNumber);
                Overload.SetText(eEmail, email);
                // Any value other than Male or Women, including Unspecified, is shown as "Не
                // определен".
                Overload.SetText(eSex, sex == Customer.SexType.Male ? "Мужской" : sex == Customer.SexType.Women ? "Женский" : "Не определен");
                // The "dd MMMM yyyy" pattern uses the current culture's full month name;
                // eBirthday_Change uses the same pattern, so both paths look alike.
                if (dtmBirthday != null) Overload.SetText(eBirthday, ((DateTime)dtmBirthday).ToString("dd MMMM yyyy"));
                else Overload.SetText(eBirthday, string.Empty);
                // The change button is offered only when no birthday is known, so a stored date
                // cannot be edited from this form.
                Overload.SetVisible(btnBirthdayChange, dtmBirthday == null, true);
                SetBirthdayState(Overload.IsVisible(btnBirthdayChange));

                SetCheckPush(shouldReceivePromoActionsInfo);

                Overload.SetText(btnSave, "Сохранить".ToUpper());

                // Must be set before SetLoadSuccess, whose card-step condition requires
                // IsProfileLoaded.
                IsProfileLoaded = true;

                SetLoadSuccess();
            }
            finally
            {
                HideBusy();
            }
        }

        /// <summary>
        /// Sets field visibility and the button caption. Example: loaded, not a new customer, empty
        /// cardNumber, null customerId and a required card number together show only the card
        /// label, description and field, with "ДАЛЕЕ". Otherwise a successful load shows the
        /// profile fields with "СОХРАНИТЬ", and a failure hides them with "ОБНОВИТЬ". The referral
        /// field appears only when no referrer is set and referral is enabled.
        /// </summary>
        void SetLoadSuccess(bool isSuccess = true)
        {
            bool isCustomerOrganization = IsProfileLoaded && !isNewCustomer && UtilShared.IsNull(cardNumber)
                                          && customerId == null && configExternal.UserPartsRequiredCardNumber;

            Overload.SetVisible(lblCardNumber, isCustomerOrganization, true);
            Overload.SetVisible(lblCardNumberDescription, Overload.IsVisible(lblCardNumber), true);
            Overload.SetVisible(eCardNumber, isCustomerOrganization, true);

            Overload.SetText(btnSave, (isCustomerOrganization
                ? "Далее"
                : isSuccess
                    ? "Сохранить"
                    : "Обновить").ToUpper());

            Overload.SetVisible(lblName, isSuccess && !isCustomerOrganization, true);
            Overload.SetVisible(lblEmail, isSuccess && !isCustomerOrganization, true);
            Overload.SetVisible(lblSex, isSuccess && !isCustomerOrganization, true);
            Overload.SetVisible(lblBirthday, isSuccess && !isCustomerOrganization, true);
            Overload.SetVisible(lblName, isSuccess && !isCustomerOrganization, true);
            Overload.SetVisible(eName, isSuccess && !isCustomerOrganization, true);
            Overload.SetVisible(eEmail, isSuccess && !isCustomerOrganization, true);
            Overload.SetVisible(eSex, isSuccess && !isCustomerOrganization, true);
            Overload.SetVisible(eBirthday, isSuccess && !isCustomerOrganization, true);
            Overload.SetVisible(btnBirthdayChange, isSuccess && !isCustomerOrganization && dtmBirthday == null, true);
            SetBirthdayState(Overload.IsVisible(btnBirthdayChange));

            Overload.SetVisible(chkPush, isSuccess && !isCustomerOrganization, true);
            Overload.SetVisible(lblPush, isSuccess && !isCustomerOrganization, true);

            Overload.SetVisible(eReferrerCode, isSuccess && !isCustomerOrganization && referrerId == null && isReferralAvailable, true);
            Overload.SetVisible(lblReferrerCode, Overload.IsVisible(eReferrerCode), true);
        }

        /// <summary>
        /// Checks only the visible fields, in the order name, sex, email, birthday, and stops at
        /// the first failure with a toast. It then sends the update and, on success, publishes the
        /// profile, registers the login if needed, raises change events, refreshes the push token
        /// and closes.
        /// </summary>
        async Task SaveProfile()
        {
            if (Overload.IsVisible(eName) && UtilShared.IsNull(eName.Text.Trim()))
            {
                Util.ToastShow("Введите имя", ToastLength.Short, this);
                return;
            }

            if (Overload.IsVisible(eSex) && configExternal.UserPartsRequiredSex && sex == Customer.SexType.Unspecified)
            {
                Util.ToastShow("Укажите пол", ToastLength.Short, this);
                return;
            }

            if (Overload.IsVisible(eEmail))
            {
                if (configExternal.UserPartsRequiredEmail && UtilShared.IsNull(eEmail.Text.Trim()))
                {
                    Util.ToastShow("Введите email", ToastLength.Short, this);
                    return;
                }
                else if (eEmail.Text.Trim().Length > 0)
                {
                    var indexOfAt = eEmail.Text.IndexOf("@");
                    var indexOfDot = eEmail.Text.IndexOf(".");
                    if (indexOfAt <= 0 || indexOfAt == eEmail.Text.Length - 1 ||
                        indexOfDot <= 0 || indexOfDot == eEmail.Text.Length - 1)
                    {
                        Util.ToastShow("Введите email", ToastLength.Short, this);
                        return;
                    }
                }
            }

            if (Overload.IsVisible(eBirthday) && configExternal.UserPartsRequiredBirthday && UtilShared.IsNull(eBirthday.Text.Trim()))
            {
                Util.ToastShow("Укажите дату рождения", ToastLength.Short, this);
                return;
            }

            ShowBusy();
            try
            {
                // The checkbox state is read here, so the sent flag is whatever the user left
                // ticked, whatever value was loaded.
                var isPush = GetCheckPush();

                // Set before the await, so back or close taps during the request are ignored.
                isProfileSaving = true;

                // When a non-empty email was loaded and the field is now empty, a single space is
                // sent instead of the field text; otherwise the trimmed field is sent.
                var customersUpdateResponse = await ApiDeliveryWorker.Bonus.CustomersUpdate(idempotenceKey,
                    customerId,
                    phone,
                    eName.Text.Trim(),
                    UtilShared.IsNotNull(email) && UtilShared.IsNull(eEmail.Text)
                        ? " " : eEmail.Text.Trim(),
                    dtmBirthday,
                    sex,
                    isPush,
                    cardNumber,
                    false,
                    isLogin,
                    null,
                    eReferrerCode.Text.Trim());

                // Cleared before the success branch so the CloseForm call below is not blocked.
                isProfileSaving = false;

                // Success requires a response with a non-empty CustomerId. Any other result shows
                // the server's DisplayMessage or a default text and leaves the form open.
                if (customersUpdateResponse != null &&
                    customersUpdateResponse.CustomerId != Guid.Empty)
                {
                    if (dtmBirthday == null)
                        Overload.SetText(eBirthday, string.Empty);

                    Overload.SetVisible(btnBirthdayChange, dtmBirthday == null, true);
                    SetBirthdayState(Overload.IsVisible(btnBirthdayChange));

                    // A card is forwarded only when the customer was found by card number.
                    var card = isCustomerByCard ? new GuestCardInfo
                    {
                        Number = cardNumber,
                        Track = cardTrack
                    } : null;
                    // Combines the entered fields, the balance and rank kept from the load, and
                    // the wallet balances from the update response.
                    TabHostForm.SaveProfile(new ApiDeliveryWorker.Bonus.GetCustomerResponse
                    {
                        Name = eName.Text,
                        Email = eEmail.Text.Trim(),
                        Birthday = dtmBirthday,
                        ShouldReceivePromoActionsInfo = isPush,
                        Card = card,
                        Balance = bonusSum,
                        BonusRankName = bonusRankName,
                        BonusRankPercent = bonusRankPercent,
                        WalletBalanceList = customersUpdateResponse.WalletBalanceList
                    });

                    // Ранее профиль нового клиента не сохранялся
                    // Регистрируем его, только после сохранения личных данных пользователя, как подтвержденного
                    if (UtilShared.IsNotNull(userPhone))
                    {
                        // Only in the login flow: stores the new customer id and makes this phone
                        // the owner before the login metric and the archive download.
                        AppSettings.BonusSystem.CustomerId = customersUpdateResponse.CustomerId;
                        AppSettings.OwnerPhone = userPhone;
                        if (configExternal.MetricaEventListLoginUser) Metrica.EventLoginUser(AppSettings.OwnerPhone);
                        AppDelegate.Sender?.DownloadArchiveAsync();
                    }
                    // These events are raised after every successful save, in the login flow or
                    // not.
                    AppDelegate.Sender?.RaiseEventChangeAuth();
                    AppDelegate.Sender?.RaiseEventChangeProfile();
                    AppDelegate.Sender?.RaiseEventChangeBasket();

                    // Awaited so the push token is updated before the toast and the close.
                    await FirebaseShared.UpdatePushToken(this);

                    Util.ToastShow("Личные данные сохранены", ToastLength.Short, this);
                    // isSave keeps CloseForm from clearing the cached access token.
                    CloseForm(isSave: true);
                }
                else Util.ToastShow(customersUpdateResponse?.DisplayMessage ?? "Не удалось сохранить личные данные", ToastLength.Short, this);
            }
            finally
            {
                HideBusy();
                // Cleared again here so that an exception during the request still leaves the form
                // closable.
                isProfileSaving = false;
            }
        }

        /// <summary>
        /// Three routes: no loaded profile reloads; a visible card field with no customerId goes to
        /// the card step; anything else saves.
        /// </summary>
        async void btnSave_Click(object sender, EventArgs e)
        {
            if (!IsProfileLoaded)
            {
                await LoadProfile();
                return;
            }

            // The card step: the typed number is copied untrimmed into cardNumber, and
            // isCustomerByCard is reset until a search confirms a match.
            if (Overload.IsVisible(eCardNumber) && customerId == null)
            {
                // Поиск или ввод карты клиента - необходимо определиться (или карта есть и есть доступ или ввести новую карту)
                cardNumber = eCardNumber.Text;
                isCustomerByCard = false;
                // A blank field switches straight to new-customer entry; any text starts a server
                // search by that card.
                if (UtilShared.IsNull(eCardNumber.Text.Trim())) // Будет введен номер карты нового клиента
                    Customer_Create(isCard: true);
                else CutomerCardSearch();
                return;
            }

            await SaveProfile();
        }


        /// <summary>
        /// Called from the date dialog's OK; it stores the date for the next save and shows it in
        /// the same format LoadProfile uses.
        /// </summary>
        void eBirthday_Change(DateTime newDate)
        {
            dtmBirthday = newDate;
            Overload.SetText(eBirthday, newDate.ToString("dd MMMM yyyy"));
        }

        /// <summary>
        /// Reads the phone extra, sets the system bar look, binds the views, wires the handlers,
        /// and finally awaits OnCreateView. The handlers can fire only after OnCreate returns
        /// control to the UI loop.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing extra becomes an empty string; any non-empty phone marks a login flow.
            userPhone = Intent.GetStringExtra("paramUserPhone") ?? string.Empty;
            isLogin = UtilShared.IsNotNull(userPhone);
            SetContentView(Resource.Layout.profile_form);

            // Для корректного отоббразления
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                // Turns on dark status-bar icons when the status bar background is light.
                var flags = (int)Window.DecorView.SystemUiVisibility;
                flags |= (int)SystemUiFlags.LightStatusBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }
            // The light navigation-bar flag is applied only on SDK level 27 or higher.
            if ((int)Build.VERSION.SdkInt >= 27)
            {
                if (Util.IsLight(AppColor.ListItemBottomPanelBG))
                {
                    var flags = (int)Window.DecorView.SystemUiVisibility;
                    flags |= (int)SystemUiFlags.LightNavigationBar;
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
                }
            }
            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);

            // Points the shared Util context at this activity.
            Util.UtilContext = this;

            // Must be set before OnCreateView, which reads the required-field flags.
            configExternal = AppConfig.External;

            btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);
            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);

            // Список профиля
            var svMain = FindViewById<ScrollView>(Resource.Id.svMain);

            // Панель ожидания
            pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);


            lblPhone = FindViewById<TextView>(Resource.Id.lblPhone);
            ePhone = FindViewById<EditText>(Resource.Id.ePhone);

            lblName = FindViewById<TextView>(Resource.Id.lblName);
            eName = FindViewById<EditText>(Resource.Id.eName);

            lblCardNumber = FindViewById<TextView>(Resource.Id.lblCardNumber);
            lblCardNumberDescription = FindViewById<TextView>(Resource.Id.lblCardNumberDescription);
            eCardNumber = FindViewById<EditText>(Resource.Id.eCardNumber);

            lblSex = FindViewById<TextView>(Resource.Id.lblSex);
            eSex = FindViewById<EditText>(Resource.Id.eSex);

            lblEmail = FindViewById<TextView>(Resource.Id.lblEmail);
            eEmail = FindViewById<EditText>(Resource.Id.eEmail);

            lblBirthday = FindViewById<TextView>(Resource.Id.lblBirthday);
            eBirthday = FindViewById<EditText>(Resource.Id.eBirthday);
            btnBirthdayChange = FindViewById<Button>(Resource.Id.btnBirthdayChange);

            lblPush = FindViewById<TextView>(Resource.Id.lblPush);
            chkPush = FindViewById<ImageView>(Resource.Id.chkPush);

            lblReferrerCode = FindViewById<TextView>(Resource.Id.lblReferrerCode);
            eReferrerCode = FindViewById<EditText>(Resource.Id.eReferrerCode);

            btnSave = FindViewById<Button>(Resource.Id.btnSave);

            vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);

            // Окончательный цвет для ProgressBar определится тут
            Overload.SetColor(pbBusy, AppColor.FormText);

            if (AppConfig.CaptionImageBG) FindViewById<ImageView>(Resource.Id.captionImageBG).Visibility = ViewStates.Visible;

            var svMainContent = FindViewById<LinearLayout>(Resource.Id.svMainContent);
            // Tapping empty content hides the keyboard and drops focus from whichever field holds
            // it.
            svMainContent.Click += delegate
            {
                Util.HideKeyboard(this);
                var currentFocus = svMainContent.FindFocus();
                currentFocus?.ClearFocus();
            };

            // Панель профиля
            btnClose.Click += delegate
            { 
                CloseForm();
            };

            // Focusing any of these four fields scrolls to the bottom 300 ms later. The 10000
            // offset is only a large target, and the scroll view stops at its end.
            ePhone.FocusChange += (sender, e) =>
            {
                if ((sender as EditText).HasFocus)
                {
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, 10000); }, 300);
                }
            };
            eName.FocusChange += (sender, e) =>
            {
                if ((sender as EditText).HasFocus)
                {
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, 10000); }, 300);
                }
            };
            eCardNumber.FocusChange += (sender, e) =>
            {
                if ((sender as EditText).HasFocus)
                {
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, 10000); }, 300);
                }
            };
            eEmail.FocusChange += (sender, e) =>
            {
                if ((sender as EditText).HasFocus)
                {
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, 10000); }, 300);
                }
            };
            eCardNumber.Hint = "№ карты";
            eSex.Click += delegate
            {
                // Selecting an entry sets both the shown text and sex, using the list index as the
                // enum value.
                var dialog = new PopupPickerViewDialog("Пол", sexList) { Cancelable = true };
                dialog.OnSelect += (index) =>
                {
                    Overload.SetText(eSex, sexList[index]);
                    sex = (Customer.SexType)index;
                };
                dialog.Show(this);
            };

            // Изменение даты рождения
            btnBirthdayChange.Click += delegate
            {
                // The latest allowed birthday is four years before today; the dialog opens on the
                // known birthday or that limit and accepts nothing before 1 Jan 1900.
                var maxDate = DateTime.Now.Date.AddYears(-4);
                var dialog = new PopupOrderDateDialog("Отмена", "Сейчас", dtmBirthday ?? maxDate)
                {
                    MinDate = new DateTime(1900, 1, 1),
                    MaxDate = maxDate
                };
                dialog.OnOk += eBirthday_Change;
                dialog.Show(this);
            };

            // Toggles through SetCheckPush, so the flag and the image change together.
            chkPush.Click += delegate
            {
                SetCheckPush(!isCheckPush);
            };

            // Сохранение профиля
            btnSave.Click += btnSave_Click;

            await OnCreateView();
        }

        void SetBirthdayState(bool isReadOnly)
        {
        }

        /// <summary>
        /// Starts the spinner and shows the overlay that covers the form during server calls.
        /// </summary>
        void ShowBusy()
        {
            Overload.StartProgressBar(pbBusy);
            Overload.SetVisible(vBusy, true);
        }

        /// <summary>
        /// Reverses ShowBusy: hides the overlay, then stops the spinner.
        /// </summary>
        void HideBusy()
        {
            Overload.SetHidden(vBusy);
            Overload.StopProgressBar(pbBusy);
        }

        /// <summary>
        /// Ignored while a save is running. In the login flow, closing without a save clears the
        /// cached access token. Every path that gets past the saving check returns Result.Ok,
        /// finishes and plays the fade-out animation.
        /// </summary>
        void CloseForm(bool isSave = false)
        {
            if (isProfileSaving) return;

            // При закрытии без авторизации воспользуем кэш обращения к серверу
            // Соответственно обнуляем его.
            if (isLogin && !isSave)
                AppSettings.Delivery.UpdateCashAccessToken(null, null);

            SetResult(Result.Ok);
            Finish();
            OverridePendingTransition(0, Resource.Animation.delivery_fade_out_scale_down);
        }

        /// <summary>
        /// The single place that changes the push flag, so it keeps the field and the checkbox
        /// image in step.
        /// </summary>
        void SetCheckPush(bool isCheck)
        {
            isCheckPush = isCheck;
            Overload.SetImage(chkPush, isCheck ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
        }

        bool GetCheckPush()
        {
            return (isCheckPush);
        }

        /// <summary>
        /// Sends back presses through CloseForm, so the saving guard and token clearing also apply.
        /// </summary>
        public override void OnBackPressed()
        {
            CloseForm();
        }

        /// <summary>
        /// Hides the card field and marks a new customer, so SetLoadSuccess leaves the card step
        /// and shows the profile fields with "СОХРАНИТЬ". With isCard true, the typed cardNumber is
        /// kept for the save; otherwise it is cleared.
        /// </summary>
        void Customer_Create(bool isCard = false)
        {
            Overload.SetHidden(eCardNumber, true);
            if (!isCard) cardNumber = string.Empty;
            isNewCustomer = true;
            SetLoadSuccess();
        }

        /// <summary>
        /// Searches by phone, customerId and the typed card text. The busy overlay covers only the
        /// request, so the dialogs below appear after it is gone.
        /// </summary>
        async void CutomerCardSearch()
        {
            ShowBusy();
            LanviZa.ApiDeliveryWorker.Bonus.GetCustomerResponse getCustomerResponse;
            try
            {
                getCustomerResponse = await ApiDeliveryWorker.Bonus.GetCustomer(phone, customerId, eCardNumber.Text);
            }
            finally
            {
                HideBusy();
            }

            // A failed request puts the form into the failed state, so the next tap reloads the
            // profile.
            if (getCustomerResponse == null)
            {
                Util.ToastShow("Не удалось загрузить личные данные", ToastLength.Short, this);
                SetLoadSuccess(false);
                return;
            }

            // No match: on "Да" a new customer is created, keeping the typed card number for the
            // save.
            if (getCustomerResponse.Id == null) // Ответ на запрос пустой
            {
                var dialog = new PopupSimpleDialog("Профиль",
                    "Пользователь с таким № карты не найден. Создать нового пользователя?", "Да", "Нет");
                dialog.OkClick += () => Customer_Create(isCard: true);
                dialog.Show(this);
                return;
            }

            // The card belongs to another non-empty phone: on "Да" a new customer is created and
            // the card number is cleared.
            if (getCustomerResponse.Phone != phone && UtilShared.IsNotNull(getCustomerResponse.Phone))
            {
                var dialog = new PopupSimpleDialog("Профиль",
                    "Пользователь с таким № карты уже есть. Создать нового пользователя?", "Да", "Нет");
                dialog.OkClick += () => Customer_Create();
                dialog.Show(this);
                return;
            }

            // Match: the found id is adopted and the profile reloaded. Since customerId is no
            // longer null, the next tap skips the card step and saves.
            customerId = getCustomerResponse.Id;
            isCustomerByCard = true;
            await LoadProfile();
        }
    }
}
