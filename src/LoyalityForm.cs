/*
 * Runs the loyalty home screen. A header is inflated into the list view and holds the logo, a
 * login prompt or the wallet balances, the card barcode or QR code, and the receipt check-in code
 * entry; marketing actions are listed below it. App-wide events from AppDelegate.Sender go through
 * the *IfNeeded handlers. While the form is visible they run on the UI thread; otherwise they set
 * pending flags that OnResumeForm replays. Two cancellable delay timers run here: one re-fetches
 * the customer profile every minute, the other regenerates the dynamic QR code after
 * CustomerCardTimeout seconds. OnCreate binds the views and calls OnCreateView, which runs again
 * when app initialisation finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace LanviZa
{
    /// <summary>
    /// Portrait-locked activity that is also its own touch listener, so image buttons get a
    /// pressed-alpha effect and fire their click on release.
    /// </summary>
    [Activity(Label = "Домой", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LoyalityForm : Activity, View.IOnTouchListener
    {
        private ConfigExternal configExternal;
        private OrganizationInfo organization;
        private float viewWidth;
        private bool isAppInitStart;
        private bool isAppInitFinish;
        private bool isUpdateAuth;
        private bool isUpdateRegion;
        private bool isUpdateDepartment;
        private bool isFormVisible;
        private bool isUpdateImage;
        /// <summary>
        /// Holds the last image update that arrived while the form was hidden. Only the most recent
        /// one is kept and replayed on resume.
        /// </summary>
        private TabHostForm.UpdateImageProgress updateImage;
        /// <summary>
        /// Starts at MinValue, so the elapsed-minutes check in OnResumeForm is true until a first
        /// profile fetch or bonus-active AuthUpdate stamps it.
        /// </summary>
        private DateTime lastFormActive = DateTime.MinValue;
        /// <summary>
        /// Set while BarCodeForm.UpdateCardNumber is in flight, so a second BarcodeUpdate returns
        /// at once instead of issuing another request.
        /// </summary>
        private bool isUpdatingCardNumber;
        /// <summary>
        /// Non-null only while the barcode timer is pending. OnStopForm reads this to decide
        /// whether the code must be regenerated on resume.
        /// </summary>
        private CancellationTokenSource tBarcode;
        private bool isBarcodeTimer;
        /// <summary>
        /// True only while the camera result is written into both code fields, so the TextChanged
        /// handlers do not auto-submit part-way through.
        /// </summary>
        private bool shortCodeIsCamera;
        private List<MarketingAction> actionList;
        /// <summary>
        /// Created once per form instance and passed to every UpdateCardNumber call, so repeated
        /// card-number requests from this form share one key.
        /// </summary>
        private Guid idempotenceKey = Guid.NewGuid();
        /// <summary>
        /// Cancellation source of the one-minute profile refresh timer; null when no timer is
        /// pending.
        /// </summary>
        private CancellationTokenSource ctsUpdate;
        private RelativeLayout vMain;
        private RelativeLayout vBusy;
        private RelativeLayout vWallet;
        private RelativeLayout vBarCode;
        private LinearLayout vNoAuth;
        private LinearLayout vAuth;
        private LinearLayout vBonus;
        private LinearLayout vCheckin;
        private Button btnLogin;
        private Button btnBonusSum;
        private Button btnCheckinOrder;
        private Button btnDownload;
        private ImageView imgLogo;
        private ImageView imgBarCode;
        private ImageView imgCode128;
        private ImageView imgQR;
        private TextView lblNoAuth;
        private TextView lblBarCode;
        private TextView lblBarcodeExpires;
        private TextView lblCheckinOrder;
        private TextView lblActionCaption;
        private TextView lblStatus;
        private TextView lblDownload;
        private ImageView pbDownload;
        private ImageView pbBusy;
        private ImageView btnBonusRefresh;
        private ImageView pbBonusRefresh;
        private EditText eCheckinCode1;
        private EditText eCheckinCode2;
        private ImageButton btnCheckinCodeClear;
        private ImageButton btnCheckinCamera;
        private ImageButton btnRefresh;
        private ListView lvMain;
        private LinearLayout vDownload;
        /// <summary>
        /// Set to Parent in OnCreate and used to start child screens and their transition
        /// animations.
        /// </summary>
        private Activity context;
        private LoyalityForm self;
        /// <summary>
        /// Blocks further action-list taps once a child page is launched, until OnResume clears it.
        /// </summary>
        private bool isChildFormVisible;

        /// <summary>
        /// Removes the handlers before adding them, so repeated calls (OnCreateView also runs on
        /// app-init finish) leave one subscription each. It then marks the form visible.
        /// </summary>
        private void SubscribeEvent()
        {
            UnSubscribeEvent();
            AppDelegate.Sender.OnAppInitStart += AppInitStartIfNeeded;
            AppDelegate.Sender.OnAppInitFinish += AppInitFinishIfNeeded;
            AppDelegate.Sender.OnChangeProfile += UpdateAuthIfNeeded;
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
            AppDelegate.Sender.OnRegionChanged += ChangeRegionIfNeeded;
            AppDelegate.Sender.OnChangeDepartment += ChangeDepartmentIfNeeded;
            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnAppInitStart -= AppInitStartIfNeeded;
            AppDelegate.Sender.OnAppInitFinish -= AppInitFinishIfNeeded;
            AppDelegate.Sender.OnChangeProfile -= UpdateAuthIfNeeded;
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
            AppDelegate.Sender.OnRegionChanged -= ChangeRegionIfNeeded;
            AppDelegate.Sender.OnChangeDepartment -= ChangeDepartmentIfNeeded;
        }

        /// <summary>
        /// Each *IfNeeded handler follows one pattern: run now on the UI thread if visible,
        /// otherwise remember it. Assigning !isFormVisible sets the flag when deferred and clears
        /// it when handled.
        /// </summary>
        private void AppInitStartIfNeeded()
        {
            if (isFormVisible)
            {
                RunOnUiThread(AppInitStart);
            }
            // Example: an event arrives while paused, so the flag becomes true. On resume
            // isFormVisible is true, the handler runs and the flag is reset to false.
            isAppInitStart = !isFormVisible;
        }

        private void AppInitFinishIfNeeded()
        {
            if (isFormVisible)
            {
                RunOnUiThread(AppInitFinish);
            }
            isAppInitFinish = !isFormVisible;
        }

        private void UpdateAuthIfNeeded()
        {
            if (isFormVisible)
            {
                RunOnUiThread(AuthUpdate);
            }
            isUpdateAuth = !isFormVisible;
        }

        private void ChangeRegionIfNeeded()
        {
            if (isFormVisible)
            {
                RunOnUiThread(ChangeRegionOrDepartment);
            }
            isUpdateRegion = !isFormVisible;
        }

        /// <summary>
        /// The department id is ignored; any department change reloads the action list the same way
        /// a region change does.
        /// </summary>
        private void ChangeDepartmentIfNeeded(Guid departmentId)
        {
            if (isFormVisible)
            {
                RunOnUiThread(ChangeRegionOrDepartment);
            }
            isUpdateDepartment = !isFormVisible;
        }

        /// <summary>
        /// Only organisation logos and small action images concern this screen; updates of any
        /// other kind are dropped here.
        /// </summary>
        private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            if (kind == TabHostForm.UpdateImageProgress.KindImage.OrganizationLogo ||
                kind == TabHostForm.UpdateImageProgress.KindImage.MarketingActionSmall)
            {
                if (isFormVisible)
                {
                    RunOnUiThread(() => { UpdateImage(kind, id, fileName); });
                }
                else
                {
                    // Overwrites any earlier deferred update, so only the last image change while
                    // hidden is replayed.
                    updateImage = new TabHostForm.UpdateImageProgress(kind, id, fileName);
                }
                isUpdateImage = !isFormVisible;
            }
        }

        /// <summary>
        /// Called from OnResume without awaiting. The profile timer is restarted on every resume
        /// because OnStopForm cancelled it.
        /// </summary>
        private async void OnResumeForm()
        {
            if (AppSettings.BonusSystem.IsActive)
            {
                RunTimerUpdate();
            }
            // After creation SubscribeEvent has already set isFormVisible, so the first resume
            // stops here and skips the replays and the stale-profile fetch below.
            if (isFormVisible) return;
            isFormVisible = true;
            // isBarcodeTimer was captured at pause. The dynamic code is rebuilt immediately
            // because the one shown may have expired while hidden.
            if (isBarcodeTimer)
            {
                await BarCodeDynamicUpdate();
            }
            if (isAppInitStart)
            {
                AppInitStartIfNeeded();
            }
            if (isAppInitFinish)
            {
                AppInitFinishIfNeeded();
            }
            if (isUpdateAuth)
            {
                UpdateAuthIfNeeded();
            }
            if (isUpdateRegion)
            {
                ChangeRegionIfNeeded();
            }

            if (isUpdateDepartment)
            {
                // Guid.Empty is enough here because ChangeDepartmentIfNeeded does not use the id.
                ChangeDepartmentIfNeeded(Guid.Empty);
            }
            if (isUpdateImage && updateImage != null)
            {
                UpdateImageIfNeeded(updateImage.Kind, updateImage.ItemId, updateImage.FileName);
            }
            // Fetches the profile only if the last refresh is over a minute old. Example: last
            // refresh 3 minutes ago gives 3 > 1, so it fetches.
            if ((DateTime.Now - lastFormActive).TotalMinutes > 1)
            {
                await GetCustomerAsync();
            }
        }

        /// <summary>
        /// Called from OnPause. After this, incoming events are queued as flags instead of touching
        /// the UI.
        /// </summary>
        private void OnStopForm()
        {
            isFormVisible = false;
            updateImage = null;
            CancelTimerUpdate();
            // Must be read before CancelTimerBarcode, because that call sets tBarcode to null.
            isBarcodeTimer = tBarcode != null;
            CancelTimerBarcode();
        }

        /// <summary>
        /// Shown while the app initialises: the download button and label are hidden and the
        /// progress spinner runs.
        /// </summary>
        private void AppInitStart()
        {
            if (btnDownload != null) Overload.SetHidden(btnDownload, true);
            if (lblDownload != null) Overload.SetHidden(lblDownload, true);
            if (pbDownload != null) Overload.StartProgressBar(pbDownload);
        }

        private void AppInitFinish()
        {
            OnCreateView();
        }

        /// <summary>
        /// Builds the screen contents; it runs from OnCreate and again from AppInitFinish. With no
        /// organisation stored it returns early, leaving the auth blocks as they are and the
        /// actions unloaded.
        /// </summary>
        private async void OnCreateView()
        {
            configExternal = AppConfig.External;
            StopRefresh();
            SubscribeEvent();
            WalletInit();
            Overload.SetText(btnLogin, "Войти".ToUpper());
            Util.SetTextFont(AppConfig.FontSizeMedium, lblNoAuth);
            lblNoAuth.SetTextColor(AppColor.FormText);
            lblStatus.SetTextColor(AppColor.FormText);
            Util.SetTextFontBold(AppConfig.FontSizeSmall, lblStatus);
            Overload.SetText(lblCheckinOrder, "Введите код с вашего чека");
            Overload.SetText(btnCheckinOrder, "Открыть заказ".ToUpper());
            Overload.SetText(lblActionCaption, "Акции");
            lblActionCaption.SetTextColor(AppColor.FormTextListView);
            Overload.SetHidden(vBarCode, true);
            organization = DatabaseHelper.GetOrganization();
            if (organization == null) return;
            Overload.SetHidden(vAuth, true);
            Overload.SetHidden(vNoAuth, true);
            AuthUpdate();
            // The logo file key is "loyalityLogo" when the organisation has a loyalty logo URL,
            // otherwise the organisation id.
            LoadImage(DatabaseHelper.GetPhotoFileName(
                UtilShared.IsNotNull(organization.LoyalityLogoUrl) ? "loyalityLogo" : organization.Id.ToString(), 
                organization.Id, 
                0));
            Overload.SetHidden(vDownload, true);
            await ActionUpdate();
        }

        /// <summary>
        /// Shows the login prompt or the authorised block depending on whether the bonus system is
        /// active, then refreshes wallet, check-in and barcode for the active case.
        /// </summary>
        private void AuthUpdate()
        {
            bool isActiveBonus = AppSettings.BonusSystem.IsActive;
            Overload.SetVisible(vNoAuth, !isActiveBonus);
            Overload.SetVisible(vAuth, isActiveBonus);
            AuthInit();
            if (isActiveBonus)
            {
                UpdateWalletBalanceList();
                if (AppSettings.BonusSystem.IsActive)
                {
                    lastFormActive = DateTime.Now;
                }
                CheckinUpdate();
                BarcodeUpdate();
            }
            else
            {
                Util.SetTextFont(AppConfig.FontSizeSmall, btnLogin);
                Util.SetTextFont(AppConfig.FontSizeMedium, lblNoAuth);
                Overload.SetText(lblNoAuth, "Для доступа к профилю и бонусам необходима авторизация. Нажмите кнопку \"ВОЙТИ\".");
                // With no active bonus system there is no card to show, so any running
                // dynamic-code timer is stopped.
                CancelTimerBarcode();
            }
            ActionUIUpdate();
        }

        /// <summary>
        /// Draws the customer card code. It chooses the QR or Code128 image view from configuration
        /// and, if no card number is stored yet, first asks the server for one.
        /// </summary>
        private async void BarcodeUpdate()
        {
            if (isUpdatingCardNumber) return;
            if (!configExternal.BarcodeCardAvailable) return;
            BarCodeInit();
            imgBarCode = configExternal.BarCodeType == BarCodeTypeEnum.QR ? imgQR : imgCode128;
            StopRefresh();
            string cardNumber = AppSettings.BonusSystem.UserCardNumber;
            string cardTrack = AppSettings.BonusSystem.UserCardTrack;
            // If the chosen image view carries no identity yet, both code views are hidden until a
            // code is drawn.
            if (Overload.GetIdentity(imgBarCode) == null)
            {
                Overload.SetHidden(imgCode128, true);
                Overload.SetHidden(imgQR, true);
            }
            // No stored card number: a busy overlay is shown while it is requested. The finally
            // block clears the overlay and the re-entry flag even if the call throws.
            if (UtilShared.IsNull(cardNumber))
            {
                StartRefresh();
                isUpdatingCardNumber = true;
                try
                {
                    // Number and track are re-read from settings only when the update reports
                    // success; otherwise they stay empty and the code block is hidden.
                    if (await BarCodeForm.UpdateCardNumber(this, idempotenceKey))
                    {
                        cardNumber = AppSettings.BonusSystem.UserCardNumber;
                        cardTrack = AppSettings.BonusSystem.UserCardTrack;
                    }
                }
                finally
                {
                    StopRefresh();
                    isUpdatingCardNumber = false;
                }
            }
            // The number label appears only with a number present and both show-number and
            // card-available enabled in configuration.
            Overload.SetVisible(lblBarCode, UtilShared.IsNotNull(cardNumber) && configExternal.BarcodeCardShowNumber && configExternal.BarcodeCardAvailable);
            Overload.SetHidden(lblBarcodeExpires, true);
            Overload.SetHidden(btnRefresh, true);
            if (UtilShared.IsNotNull(cardNumber))
            {
                // A dynamic, time-limited code is used only when the type is QR, dynamic cards are
                // enabled and an encryption key is set; otherwise the static track is drawn.
                if (configExternal.BarCodeType == BarCodeTypeEnum.QR &&
                    configExternal.CustomerCardDynamic &&
                    UtilShared.IsNotNull(configExternal.CustomerCardEncryptKey))
                {
                    await BarCodeDynamicUpdate();
                }
                else
                {
                    Overload.SetVisible(
                        vBarCode,
                        await BarCodeForm.ShowBarCode(imgBarCode, viewWidth, cardTrack));
                }
                Overload.SetText(lblBarCode, cardNumber);
                Overload.SetVisible(imgBarCode);
            }
            else
            {
                Overload.SetHidden(vBarCode);
            }
            ActionUIUpdate();
        }

        /// <summary>
        /// Builds an expiring QR payload. The expiry is now plus CustomerCardTimeout seconds, as
        /// Unix seconds. Example: timeout 60 with a current Unix time of 1,700,000,000 gives
        /// qrExpires 1,700,000,060.
        /// </summary>
        private async Task BarCodeDynamicUpdate()
        {
            var dateExp = DateTime.Now.AddSeconds(configExternal.CustomerCardTimeout);
            int qrExpires = (int)dateExp.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            string cardNumberDynamic = GetDynamicCardNumber(
                AppSettings.BonusSystem.UserCardTrack, 
                qrExpires, 
                configExternal.CustomerCardEncryptKey);
            Overload.SetVisible(
                vBarCode,
                UtilShared.IsNotNull(cardNumberDynamic) &&
                    await BarCodeForm.ShowBarCode(
                        imgBarCode,
                        viewWidth,
                        cardNumberDynamic));
            if (Overload.IsVisible(vBarCode))
            {
                // Shows the expiry time, and adds the date only when expiry falls on a later day.
                // Example: 23:59:30 plus 60 s ends on the next day, so the date is appended.
                Overload.SetText(
                    lblBarcodeExpires,
                    string.Format("{0} {1}{2}", 
                        "Действует до".ToLower(), 
                        dateExp.ToString("HH:mm:ss"), 
                        dateExp.Date > DateTime.Now.Date ? " " + dateExp.ToString("dd.MM.yyyy") : ""));
                Overload.SetVisible(lblBarcodeExpires);
                Overload.SetVisible(btnRefresh);
            }
            // Rescheduling on every call makes the code regenerate every CustomerCardTimeout
            // seconds while the timer chain runs.
            RunTimerBarcode();
        }

        /// <summary>
        /// Serialises the track and expiry to JSON and encrypts it with the key. The result is
        /// "track:cipher", with the plain track first.
        /// </summary>
        private static string GetDynamicCardNumber(string cardTrack, int qrExpires, string key)
        {
            string json = JsonConvert.SerializeObject(new { cardTrack, qrExpires });
            return string.Format("{0}:{1}", cardTrack, AesCrypt.EncryptString(json, key));
        }

        /// <summary>
        /// Cancels any previous timer so only one chain exists. A cancelled delay throws and
        /// returns without regenerating.
        /// </summary>
        private async void RunTimerBarcode()
        {
            CancelTimerBarcode();
            using (tBarcode = new CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(configExternal.CustomerCardTimeout), tBarcode.Token);
                }
                catch
                {
                    return;
                }
            }
            await BarCodeDynamicUpdate();
        }

        /// <summary>
        /// Whatever Cancel or Dispose do, tBarcode always ends up null, which is how other code
        /// tells that no timer is pending.
        /// </summary>
        private void CancelTimerBarcode()
        {
            try
            {
                if (tBarcode != null) tBarcode.Cancel();
                if (tBarcode != null) tBarcode.Dispose();
            }
            catch { tBarcode = null; }
            tBarcode = null;
        }

        /// <summary>
        /// Scans an order code with the camera, splits it into the two fields and submits it
        /// directly.
        /// </summary>
        private async void btnCheckinCamera_Click(object sender, EventArgs e)
        {
            StartRefresh();
            try
            {
                string shortCode = await BarCodeForm.GetCodeByCamera(this);
                if (UtilShared.IsNull(shortCode)) return;
                // Accepts exactly 9 characters with a hyphen at index 4. Example: "1234-5678"
                // fills "1234" and "5678"; anything else shows an error dialog.
                if (shortCode.Length != 9 || shortCode.IndexOf('-') != 4)
                {
                    new PopupSimpleDialog("Заказ", "Ваш код неверный", "OK").Show(this);
                    return;
                }
                shortCodeIsCamera = true;
                Overload.SetText(eCheckinCode1, shortCode.Substring(0, 4));
                Overload.SetText(eCheckinCode2, shortCode.Substring(5, 4));
                shortCodeIsCamera = false;
                Overload.SetVisible(
                    btnCheckinCodeClear,
                    UtilShared.IsNotNull(eCheckinCode1.Text) ||
                    UtilShared.IsNotNull(eCheckinCode2.Text),
                    false);
                // Submits explicitly, because the TextChanged auto-submit was suppressed while the
                // fields were filled.
                btnCheckinOrder_Click(btnCheckinOrder, null);
            }
            finally
            {
                StopRefresh();
            }
        }

        /// <summary>
        /// Joins the two fields as "part1-part2". Null text becomes empty, so the hyphen is always
        /// present, e.g. "12-" for partial input.
        /// </summary>
        private async void btnCheckinOrder_Click(object sender, EventArgs e)
        {
            eCheckinCode1.ClearFocus();
            eCheckinCode2.ClearFocus();
            StartRefresh();
            try
            {
                await BarCodeForm.CheckinOrder((eCheckinCode1.Text ?? string.Empty) + "-" + (eCheckinCode2.Text ?? string.Empty), this);
            }
            finally
            {
                StopRefresh();
            }
        }

        /// <summary>
        /// Shows the check-in block only when enabled in external configuration. It wires its
        /// handlers and resets both code fields to empty.
        /// </summary>
        private void CheckinUpdate()
        {
            bool isActive = AppConfig.External.CheckinOrderAvailable;
            Overload.SetVisible(vCheckin, isActive);
            if (!isActive) return;
            CheckinInit();
            Util.SetTextFont(AppConfig.FontSizeSmall, btnCheckinOrder);
            Overload.SetVisible(btnCheckinCamera, false, false);
            Overload.SetText(eCheckinCode1, string.Empty);
            Overload.SetText(eCheckinCode2, string.Empty);
        }

        /// <summary>
        /// Loads actions for the current region only, or, when filtering is enabled, for region,
        /// active department and terminals. It then keeps those active at the current time. A
        /// hidden section gives an empty list.
        /// </summary>
        private async Task ActionUpdate()
        {
            bool isVisiblePage = !configExternal.MarketingActionLoylityHidden;
            Overload.SetVisible(lblActionCaption, isVisiblePage);
            if (isVisiblePage)
            {
                if (configExternal.MarketingActionLoylityFilterDisable)
                {
                    // The ?. keeps actionList null if the database returns null; ActionInit then
                    // hides the caption.
                    actionList = (await DatabaseHelper.GetActionListAsync(AppSettings.Region))?.Where(x => x.IsActive(DateTime.Now)).ToList();
                }
                else
                {
                    actionList = (await DatabaseHelper.GetActionListAsync(AppSettings.Region, AppSettings.DepartmentIdActive, AppSettings.TerminalIdActiveList))?.Where(x => x.IsActive(DateTime.Now)).ToList();
                }
            }
            else
            {
                actionList = new List<MarketingAction>();
            }
            ActionInit();
        }

        private async void ChangeRegionOrDepartment()
        {
            await ActionUpdate();
        }

        #region NoAuth

        /// <summary>
        /// The login handler is a local function. Removing it before adding keeps a single
        /// registration across repeated AuthUpdate calls.
        /// </summary>
        private void AuthInit()
        {
            void btnLogin_Click(object sender, EventArgs e)
            {
                Intent intent;
                // A known customer id without an active bonus system goes to the confirm screen
                // with push activation; otherwise the full login screen opens.
                if (!AppSettings.BonusSystem.IsActive && AppSettings.BonusSystem.CustomerId != Guid.Empty)
                {
                    intent = new Intent(context, typeof(ProfileLoginConfirmForm));
                    intent.PutExtra("paramUserPhone", AppSettings.OwnerPhone);
                    intent.PutExtra("paramActivationType", (int)ApiDeliveryWorker.Bonus.ActivationType.Push);
                    intent.PutExtra("paramIsActivationSend", true);
                    context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.slide_left_in, Resource.Animation.slide_right_out).ToBundle());
                    OverridePendingTransition(Resource.Animation.slide_left_in, 0);
                }
                else
                {
                    intent = new Intent(context, typeof(ProfileLoginForm));
                    context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.slide_left_in, Resource.Animation.slide_right_out).ToBundle());
                }
            }
            btnLogin.Click -= btnLogin_Click;
            btnLogin.Click += btnLogin_Click;
        }

        #endregion
        #region Auth

        /// <summary>
        /// Wires the wallet refresh button (remove then add, so one handler), tints the refresh
        /// icons and hides the refresh spinner.
        /// </summary>
        private void WalletInit()
        {
            btnBonusRefresh.Click -= btnBonusRefresh_Click;
            btnBonusRefresh.Click += btnBonusRefresh_Click;
            Overload.SetColor(pbBonusRefresh, AppColor.ProductText);
            Overload.SetColor(btnBonusRefresh, AppColor.ProductText);
            Overload.SetHidden(pbBonusRefresh, true);
        }

        /// <summary>
        /// A manual refresh cancels the pending timer first; GetCustomerAsync reschedules it when
        /// done.
        /// </summary>
        private async void btnBonusRefresh_Click(object sender, EventArgs e)
        {
            CancelTimerUpdate();
            await GetCustomerAsync();
        }

        /// <summary>
        /// Fetches the customer profile with a spinner in place of the refresh button. A null
        /// response just ends, but the finally block still restores the UI and reschedules.
        /// </summary>
        private async Task GetCustomerAsync()
        {
            Overload.SetVisible(pbBonusRefresh);
            Overload.StartProgressBar(pbBonusRefresh);
            Overload.SetHidden(btnBonusRefresh, false);
            try
            {
                var response = await ApiDeliveryWorker.Bonus.GetCustomer(AppSettings.OwnerPhone, AppSettings.BonusSystem.CustomerId);
                if (response == null) return;
                // A not-authorised reply logs the profile out. Otherwise the profile is saved only
                // when there is no error and at least one compared field differs from stored
                // settings.
                if (response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.NotAuthorization)
                {
                    TabHostForm.ProfileLogout();
                }
                else if (response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.None &&
                    !(response.Name == AppSettings.OwnerName &&
                      response.Phone == AppSettings.OwnerPhone &&
                      response.Email == AppSettings.BonusSystem.Email &&
                      response.Birthday == AppSettings.BonusSystem.Birthday &&
                      response.ShouldReceivePromoActionsInfo == AppSettings.BonusSystem.ShouldReceivePromoActionsInfo &&
                      (response.Card?.Number ?? string.Empty) == AppSettings.BonusSystem.UserCardNumber &&
                      (response.Card?.Track ?? string.Empty) == AppSettings.BonusSystem.UserCardTrack &&
                      (response.BonusRankName ?? string.Empty) == AppSettings.BonusSystem.BonusRankName &&
                      response.BonusRankPercent == AppSettings.BonusSystem.BonusRankPercent &&
                      JsonConvert.SerializeObject(response.WalletBalanceList) == AppSettings.BonusSystem.WalletBalanceList))
                {
                    // The wallet list is compared as serialised JSON text, so the same balances in
                    // a different order count as a change and trigger a save.
                    TabHostForm.SaveProfile(response);
                    // These events return through OnChangeProfile to UpdateAuthIfNeeded, which
                    // redraws this form.
                    AppDelegate.Sender?.RaiseEventChangeAuth();
                    AppDelegate.Sender?.RaiseEventChangeProfile();
                    AppDelegate.Sender?.RaiseEventChangeBasket(null, false);
                }
            }
            finally
            {
                // The refresh button is shown again only if the wallet row is visible. The
                // timestamp feeds OnResumeForm's one-minute check, and rescheduling here forms the
                // polling loop with RunTimerUpdate.
                Overload.StopProgressBar(pbBonusRefresh);
                Overload.SetHidden(pbBonusRefresh);
                Overload.SetVisible(btnBonusRefresh, Overload.IsVisible(vBonus));
                lastFormActive = DateTime.Now;
                if (isFormVisible)
                {
                    RunTimerUpdate();
                }
            }
        }

        /// <summary>
        /// Waits one minute, then fetches the profile, which schedules the next wait. Cancellation
        /// ends the chain without fetching.
        /// </summary>
        private async void RunTimerUpdate()
        {
            CancelTimerUpdate();
            using (ctsUpdate = new CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(TimeSpan.FromMinutes(1), ctsUpdate.Token);
                }
                catch
                {
                    return;
                }
            }
            await GetCustomerAsync();
        }

        /// <summary>
        /// Always leaves ctsUpdate null, so a later RunTimerUpdate starts from a clean state.
        /// </summary>
        private void CancelTimerUpdate()
        {
            try
            {
                if (ctsUpdate != null) ctsUpdate.Cancel();
                if (ctsUpdate != null) ctsUpdate.Dispose();
            }
            catch { ctsUpdate = null; }
            ctsUpdate = null;
        }

        /// <summary>
        /// Applies fonts to the card number and expiry labels and hides the number until
        /// BarcodeUpdate decides to show it.
        /// </summary>
        private void BarCodeInit()
        {
            Util.SetTextFont(lblBarCode, lblBarcodeExpires);
            Overload.SetHidden(lblBarCode);
        }

        #endregion

        #region Checkin

        /// <summary>
        /// Wires the two four-character code fields: filling one moves focus to the other, and
        /// filling both hides the keyboard and submits.
        /// </summary>
        private void CheckinInit()
        {
            void eCheckinCode1_TextChanged(object sender, TextChangedEventArgs e)
            {
                if (shortCodeIsCamera) return;
                Overload.SetVisible(
                    btnCheckinCodeClear,
                    UtilShared.IsNotNull(eCheckinCode1.Text) ||
                    UtilShared.IsNotNull(eCheckinCode2.Text),
                    false);
                // Example: the 4th character typed into field 1 while field 2 holds "12" moves
                // focus to field 2 with the caret at its end.
                if (eCheckinCode1.Text.Length == 4)
                {
                    if (eCheckinCode2.Text.Length == 4)
                    {
                        Util.HideKeyboard(this);
                        btnCheckinOrder_Click(btnCheckinOrder, null);
                    }
                    else
                    {
                        Overload.SetFocus(eCheckinCode2);
                        eCheckinCode2.SetSelection(eCheckinCode2.Text.Length);
                    }
                }
            }
            void eCheckinCode2_TextChanged(object sender, TextChangedEventArgs e)
            {
                if (shortCodeIsCamera) return;
                Overload.SetVisible(
                    btnCheckinCodeClear,
                    UtilShared.IsNotNull(eCheckinCode1.Text) ||
                    UtilShared.IsNotNull(eCheckinCode2.Text),
                    false);
                if (eCheckinCode2.Text.Length == 4)
                {
                    if (eCheckinCode1.Text.Length == 4)
                    {
                        Util.HideKeyboard(this);
                        btnCheckinOrder_Click(btnCheckinOrder, null);
                    }
                    else
                    {
                        Overload.SetFocus(eCheckinCode1);
                        eCheckinCode1.SetSelection(eCheckinCode1.Text.Length);
                    }
                }
            }
            // Clearing empties both fields, returns focus to the first one and reopens the
            // keyboard for new input.
            void btnCheckinCodeClear_Click(object sender, EventArgs e)
            {
                Overload.SetText(eCheckinCode1, string.Empty);
                Overload.SetText(eCheckinCode2, string.Empty);
                Overload.SetFocus(eCheckinCode1);
                Overload.SetHidden(btnCheckinCodeClear, false);
                Util.ShowKeyboard(this);
            }
            btnCheckinOrder.Click -= btnCheckinOrder_Click;
            btnCheckinOrder.Click += btnCheckinOrder_Click;
            eCheckinCode1.TextChanged -= eCheckinCode1_TextChanged;
            eCheckinCode1.TextChanged += eCheckinCode1_TextChanged;
            eCheckinCode2.TextChanged -= eCheckinCode2_TextChanged;
            eCheckinCode2.TextChanged += eCheckinCode2_TextChanged;
            btnCheckinCodeClear.Click -= btnCheckinCodeClear_Click;
            btnCheckinCodeClear.Click += btnCheckinCodeClear_Click;
            // The touch listener routes these buttons through OnTouch, which fires the click on
            // finger release.
            btnCheckinCodeClear.SetOnTouchListener(this);
            Overload.SetHidden(btnCheckinCodeClear);
            btnCheckinCamera.Click -= btnCheckinCamera_Click;
            btnCheckinCamera.Click += btnCheckinCamera_Click;
            btnCheckinCamera.SetOnTouchListener(this);
        }

        #endregion
        #region Action

        /// <summary>
        /// Rebuilds the list adapter from actionList and shows the caption only when there is at
        /// least one action.
        /// </summary>
        private void ActionInit()
        {
            Overload.SetVisible(lblActionCaption, actionList != null && actionList.Count > 0);
            lvMain.Adapter = new ActionListAdapter(this, actionList);
            lvMain.ItemClick -= ActionOnItemClick;
            lvMain.ItemClick += ActionOnItemClick;
        }

        private void ActionUIUpdate()
        {
        }

        /// <summary>
        /// List positions include the header, so it is subtracted; a tap on the header gives a
        /// negative index and is ignored. The whole list and the index are passed on to the child
        /// page.
        /// </summary>
        private void ActionOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (isChildFormVisible) return;
            int index = e.Position - lvMain.HeaderViewsCount;
            if (index < 0) return;
            isChildFormVisible = true;
            Intent intent = new Intent(context, typeof(ActionPageForm));
            intent.PutExtra("paramActionList", UtilShared.Serialized(actionList));
            intent.PutExtra("paramPosition", index);
            context.StartActivityForResult(intent, 0, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.slide_left_in, Resource.Animation.slide_right_out).ToBundle());
        }

        #endregion

        /// <summary>
        /// Shows the full-screen busy overlay with its spinner; StopRefresh reverses it.
        /// </summary>
        private void StartRefresh()
        {
            Overload.SetVisible(vBusy);
            Overload.StartProgressBar(pbBusy);
        }

        private void StopRefresh()
        {
            Overload.SetHidden(vBusy);
            Overload.StopProgressBar(pbBusy);
        }

        private void LoadImage(string fileName)
        {
            if (UtilShared.IsNotNull(fileName))
            {
                AboutForm.LoadImage(imgLogo, fileName);
            }
        }

        /// <summary>
        /// Applies a downloaded image to the logo or to a visible action row. The row's child index
        /// is i - FirstVisiblePosition + HeaderViewsCount. Example: action 5, first visible 3, one
        /// header gives child 3. Rows not on screen give null and are skipped.
        /// </summary>
        private void UpdateImage(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            if (kind == TabHostForm.UpdateImageProgress.KindImage.OrganizationLogo)
            {
                LoadImage(fileName);
            }
            else if (kind == TabHostForm.UpdateImageProgress.KindImage.MarketingActionSmall)
            {
                if (actionList != null && actionList.Count > 0)
                {
                    int i = actionList.FindIndex(x => x.Id == id);
                    if (i >= 0)
                    {
                        View convertView = lvMain.GetChildAt(i - lvMain.FirstVisiblePosition + lvMain.HeaderViewsCount);
                        if (convertView == null) return;
                        ImageView imgView = convertView.FindViewById<ImageView>(Resource.Id.imgPhoto);
                        int dpWidth = -1;
                        int dpHeight = -1;
                        ProductListAdapter.LoadImage(imgView, fileName, dpWidth, dpHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the wallet balance row from the JSON list stored in settings. Each wallet is a
        /// column of sum over name, with thin dividers between columns.
        /// </summary>
        private void UpdateWalletBalanceList()
        {
            vBonus.RemoveAllViews();
            List<ApiDeliveryWorker.Bonus.WalletCodeInfo> list;
            try
            {
                // Unreadable JSON is treated as no list, which hides the wallet row.
                list = JsonConvert.DeserializeObject<List<ApiDeliveryWorker.Bonus.WalletCodeInfo>>(AppSettings.BonusSystem.WalletBalanceList);
            }
            catch
            {
                list = null;
            }
            // Pixel sizes below are dp values times display density, e.g. 30 dp at density 2 is 60
            // px.
            Overload.SetVisible(vBonus, AppSettings.BonusSystem.IsBonusWalletAvailable && list != null && list.Any());
            if (Overload.IsVisible(vBonus))
            {
                int i = 0;
                float scale = Resources.DisplayMetrics.Density;
                int w1 = (int)(1 * scale);
                int w30 = (int)(30 * scale);
                int w5 = (int)(5 * scale);
                int w_2 = (int)(-2 * scale);
                int wMax = (int)(180 * scale);
                foreach (var item in list)
                {
                    // Negative balances are skipped, and at most three wallets are shown. A
                    // divider is added before every column except the first.
                    if (item.Sum < 0) continue;
                    if (i == 3) break;
                    i++;
                    if (vBonus.ChildCount > 0)
                    {
                        TextView vDivider = new TextView(this) { Alpha = 0.5f };
                        vDivider.SetBackgroundColor(AppColor.CaptionText);
                        LinearLayout.LayoutParams p = new LinearLayout.LayoutParams(w1, w30);
                        p.SetMargins(w5, 0, w5, 0);
                        p.Gravity = GravityFlags.CenterVertical;
                        vDivider.LayoutParameters = p;
                        vDivider.RequestLayout();
                        vBonus.AddView(vDivider);
                    }
                    LinearLayout vLayout = new LinearLayout(this) { Orientation = Orientation.Vertical };
                    LinearLayout.LayoutParams l = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    l.SetMargins(w5, 0, w5, 0);
                    l.Gravity = GravityFlags.CenterHorizontal;
                    vLayout.LayoutParameters = l;
                    vLayout.RequestLayout();
                    vBonus.AddView(vLayout);
                    TextView vSum = new TextView(this) { Gravity = GravityFlags.CenterHorizontal };
                    vSum.SetLines(1);
                    // Program type 2 shows a whole count with a unit suffix; other types are
                    // formatted as currency.
                    if (item.ProgramType == 2)
                    {
                        Overload.SetText(vSum, string.Format("{0} {1}", item.Sum.ToString("0"), "шт"));
                    }
                    else
                    {
                        Overload.SetText(vSum, UtilShared.ToCurrencyStr(item.Sum, false));
                    }
                    Overload.SetIdentity(vSum, item.Code);
                    l = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    l.Gravity = GravityFlags.CenterHorizontal;
                    vSum.LayoutParameters = l;
                    vSum.RequestLayout();
                    vLayout.AddView(vSum);
                    Util.SetTextFontBold(AppConfig.FontSizeMedium, vSum);
                    string walletName = item.Name;
                    // Wraps the name: after each non-last word its length is added to a counter;
                    // over 5 starts a new line, otherwise a space is added and the counter grows
                    // by one. Example: "Bonus points extra" becomes "Bonus points\nextra".
                    string[] words = walletName?.Split(' ');
                    if (UtilShared.IsNotNull(walletName) && words.Any())
                    {
                        walletName = string.Empty;
                        int wSum = 0;
                        for (int j = 0; j < words.Length; j++)
                        {
                            walletName += words[j];
                            if (j < words.Length - 1)
                            {
                                wSum += words[j].Length;
                                if (wSum > 5)
                                {
                                    walletName += "\n";
                                    wSum = 0;
                                }
                                else
                                {
                                    walletName += " ";
                                    wSum++;
                                }
                            }
                        }
                    }
                    TextView vName = new TextView(this)
                    {
                        Text = walletName,
                        Gravity = GravityFlags.CenterHorizontal
                    };
                    // The name is limited to two lines and 180 dp wide, so long names are cut
                    // rather than widening the column.
                    vName.SetMaxLines(2);
                    vName.SetMaxWidth(wMax);
                    l = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                    l.SetMargins(0, w_2, 0, 0);
                    l.Gravity = GravityFlags.CenterHorizontal;
                    vName.LayoutParameters = l;
                    vName.RequestLayout();
                    Util.SetTextFont(AppConfig.FontSizeListItemMod, vName);
                    Util.SetTextColor(AppColor.FormText, vName);
                    Util.SetTextColor(AppColor.Price, vSum);
                    vLayout.AddView(vName);
                }
            }
            Overload.SetVisible(btnBonusSum, Overload.IsVisible(vBonus));
            Overload.SetVisible(btnBonusRefresh, Overload.IsVisible(vBonus));
            Overload.SetVisible(
                lblStatus,
                AppSettings.BonusSystem.IsBonusWalletAvailable && UtilShared.IsNotNull(AppSettings.BonusSystem.BonusRankName));
            // Multi-line rank names are joined with ", " and upper-cased; a missing rank gives
            // empty text.
            Overload.SetText(lblStatus, AppSettings.BonusSystem.BonusRankName?.Replace("\n", ", ")?.ToUpper() ?? string.Empty);
            // The wallet container stays visible if either the balances or the rank label is
            // shown.
            Overload.SetVisible(vWallet, Overload.IsVisible(vBonus) || Overload.IsVisible(lblStatus));
        }

        /// <summary>
        /// Binds all views. The status header is inflated into the list as a header view, so it
        /// scrolls together with the actions. Content is then built through OnCreateView.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.LoyalityMainForm);
            Util.UtilContext = this;
            vMain = FindViewById<RelativeLayout>(Resource.Id.loyalityMainForm);
            lvMain = FindViewById<ListView>(Resource.Id.loyalityMainList);
            vBusy = FindViewById<RelativeLayout>(Resource.Id.loyalityVLoaderBusy);
            pbBusy = FindViewById<ImageView>(Resource.Id.loyalityProgressBarBusy);
            vDownload = FindViewById<LinearLayout>(Resource.Id.loyalityInfoDownload);
            lblDownload = FindViewById<TextView>(Resource.Id.loyalityLabelDownload);
            btnDownload = FindViewById<Button>(Resource.Id.loyalityButtonDownload);
            pbDownload = FindViewById<ImageView>(Resource.Id.loyalityprogressBarDownload);
            // Parent is the hosting activity; child screens are launched through it.
            context = Parent;
            Overload.SetColor(pbBusy, AppColor.FormText);
            Overload.SetColor(pbDownload, AppColor.FormText);
            viewWidth = 0;
            ViewGroup vHeader = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.LoyalityStatusForm, lvMain, false);
            LinearLayout vScrollContent = vHeader.FindViewById<LinearLayout>(Resource.Id.loyalityContentLayout);
            imgLogo = vHeader.FindViewById<ImageView>(Resource.Id.loyalityImageLogo);
            vNoAuth = vHeader.FindViewById<LinearLayout>(Resource.Id.loyalityNoAuth);
            lblNoAuth = vHeader.FindViewById<TextView>(Resource.Id.loyalityNoAuthText);
            btnLogin = vHeader.FindViewById<Button>(Resource.Id.loyalityButtonLogin);
            vAuth = vHeader.FindViewById<LinearLayout>(Resource.Id.loyalityAuth);
            vWallet = vHeader.FindViewById<RelativeLayout>(Resource.Id.loyalityWallet);
            vBonus = vHeader.FindViewById<LinearLayout>(Resource.Id.loyalityWalletBonusList);
            btnBonusSum = vHeader.FindViewById<Button>(Resource.Id.loyaltyButtonWalletBonusInfo);
            btnBonusRefresh = vHeader.FindViewById<ImageView>(Resource.Id.loyaltyButtonWalletBonusRefresh);
            pbBonusRefresh = vHeader.FindViewById<ImageView>(Resource.Id.loyaltyProgressBarWalletBonusRefresh);
            lblStatus = vHeader.FindViewById<TextView>(Resource.Id.loyaltyWalletBonusRankName);
            vBarCode = vHeader.FindViewById<RelativeLayout>(Resource.Id.loyalityBarCode);
            lblBarCode = vHeader.FindViewById<TextView>(Resource.Id.loyalityLabelBarCode);
            lblBarcodeExpires = vHeader.FindViewById<TextView>(Resource.Id.loyalityLabelBarcodeExpires);
            btnRefresh = vHeader.FindViewById<ImageButton>(Resource.Id.loyalityBarCodeRefresh);
            imgCode128 = vHeader.FindViewById<ImageView>(Resource.Id.loyalityBarcode128);
            imgQR = vHeader.FindViewById<ImageView>(Resource.Id.loyalityBarcodeQR);
            vCheckin = vHeader.FindViewById<LinearLayout>(Resource.Id.loyalityCheckin);
            lblCheckinOrder = vHeader.FindViewById<TextView>(Resource.Id.loyalityLabelCheckinOrder);
            btnCheckinCamera = vHeader.FindViewById<ImageButton>(Resource.Id.loyalityCheckinCamera);
            eCheckinCode1 = vHeader.FindViewById<EditText>(Resource.Id.loyalityCheckinCode1);
            eCheckinCode2 = vHeader.FindViewById<EditText>(Resource.Id.loyalityCheckinCode2);
            btnCheckinCodeClear = vHeader.FindViewById<ImageButton>(Resource.Id.loyalityCheckinClear);
            btnCheckinOrder = vHeader.FindViewById<Button>(Resource.Id.loyalityCheckinButton);
            lblActionCaption = vHeader.FindViewById<TextView>(Resource.Id.loyalityLabelActionCaption);
            lvMain.AddHeaderView(vHeader);
            // Tapping blank header space hides the keyboard and clears focus from the code fields.
            vScrollContent.Click -= delegate
            {
                Util.HideKeyboard(this);
                vScrollContent.FindFocus()?.ClearFocus();
            };
            vScrollContent.Click += delegate
            {
                Util.HideKeyboard(this);
                vScrollContent.FindFocus()?.ClearFocus();
            };
            btnBonusSum.Click -= delegate
            {
                Intent intent = new Intent(context, typeof(BonusInfoForm));
                context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.slide_left_in, Resource.Animation.slide_right_out).ToBundle());
            };
            btnBonusSum.Click += delegate
            {
                Intent intent = new Intent(context, typeof(BonusInfoForm));
                context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.slide_left_in, Resource.Animation.slide_right_out).ToBundle());
            };
            // Before the database is initialised, the download button opens the download
            // notification.
            if (!AppSettings.DbIsInit)
            {
                Util.SetTextFont(AppConfig.FontSizeSmall, btnDownload);
                btnDownload.Click -= delegate { TabHostForm.ShowDownloadNotification(this); };
                btnDownload.Click += delegate { TabHostForm.ShowDownloadNotification(this); };
                Overload.SetHidden(btnDownload);
                Overload.SetHidden(lblDownload);
            }
            btnRefresh.Click -= async delegate
            {
                CancelTimerBarcode();
                await BarCodeDynamicUpdate();
            };
            btnRefresh.Click += async delegate
            {
                CancelTimerBarcode();
                await BarCodeDynamicUpdate();
            };
            btnRefresh.SetOnTouchListener(this);
            Overload.SetColor(btnRefresh, AppColor.ProductText);
            // Scaling is posted so it runs after layout, when the inflated size is known. Example:
            // 200 px with scale 1.2 gives 240 px.
            if (!AppConfig.BarcodeQRSizeScale.Equals(1f))
            {
                imgQR.Post(() =>
                {
                    ViewGroup.LayoutParams layoutParams = imgQR.LayoutParameters;
                    layoutParams.Width = (int)(layoutParams.Width * AppConfig.BarcodeQRSizeScale);
                    layoutParams.Height = (int)(layoutParams.Height * AppConfig.BarcodeQRSizeScale);
                    imgQR.LayoutParameters = layoutParams;
                    imgQR.RequestLayout();
                });
            }
            imgQR.OutlineProvider = new RoundedOutlineProvider(AppConfig.ListItemRound * Resources.DisplayMetrics.Density);
            imgCode128.OutlineProvider = new RoundedOutlineProvider(AppConfig.ListItemRound * Resources.DisplayMetrics.Density);
            // After 100 ms the linear barcode height is set to its measured width divided by 2.6.
            // Example: 520 px wide gives 200 px high.
            imgCode128.PostDelayed(() =>
            {
                int w = imgCode128.MeasuredWidth;
                RelativeLayout.LayoutParams layoutParams = (RelativeLayout.LayoutParams)imgCode128.LayoutParameters;
                layoutParams.Height = (int)(w / 2.6f);
                imgCode128.LayoutParameters = layoutParams;
                imgCode128.RequestLayout();
            }, 100);
            StopRefresh();
            OnCreateView();
            self = this;
        }

        /// <summary>
        /// Dims an image button to half alpha on press, restores it, and clicks on release or
        /// restores it on cancel. Returning true consumes every event, so clicks on these views
        /// only happen through PerformClick.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (v is ImageButton)
            {
                switch (e.Action)
                {
                    case MotionEventActions.Down:
                        v.Alpha = 0.5f;
                        break;
                    case MotionEventActions.Up:
                        v.Alpha = 1.0f;
                        v.PerformClick();
                        break;
                    case MotionEventActions.Cancel:
                        v.Alpha = 1.0f;
                        break;
                }
            }
            return true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Returning from a child page re-enables action-list taps before the resume logic
            // runs.
            isChildFormVisible = false;
            OnResumeForm();
        }

        protected override void OnPause()
        {
            base.OnPause();
            OnStopForm();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The sender's events are app-wide, so handlers are removed to stop a destroyed form
            // from receiving them.
            UnSubscribeEvent();
        }

        /// <summary>
        /// Clears the self reference and plays the slide-out animation when leaving.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            self = null;
            OverridePendingTransition(0, Resource.Animation.slide_right_out);
        }
    }
}
