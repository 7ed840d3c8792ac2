/*
 * Runs the phone sign-in screen: the user enters a number and picks a sign-in method, the number
 * is checked for length and against a stored request rate limit, and the activation request goes
 * to ApiDeliveryWorker.Bonus.Activation. The buttons shown, and the method the main button uses,
 * come from the external config's authorization type list. A successful activation opens
 * ProfileLoginConfirmForm for a result, and an Ok result from that form is passed back to this
 * activity's caller before it finishes. A busy overlay covers the form while the request is in
 * flight.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using static LanviZa.ApiDeliveryWorker.Bonus;
using AndroidUri = Android.Net.Uri;

namespace LanviZa
{
    [Activity(Label = "Авторизация",
            ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProfileLoginForm : Activity
    {
        private RelativeLayout vBusy;
        private ImageView pbBusy;
        private EditText ePhone;
        private TextView lblPhoneCaption;
        private TextView btnHaveCode;
        private Button btnTelegram;
        private Button btnNext;

        /// <summary>
        /// Request code that OnActivityResult matches to tell the confirm form's result apart from
        /// others.
        /// </summary>
        private const int REQUESTCODE_PROFILE_LOGIN_CONFIRM = 1;

        /// <summary>
        /// Set by the first back press and cleared by RunTimerCloaseApp after 3 seconds; read only
        /// by OnBackPressed.
        /// </summary>
        private bool isCloseable;
        private CancellationTokenSource timerCloseApp;

        private ConfigExternal configExternal;
        /// <summary>
        /// Set by InitAuthorizationType; when true the main button requests an incoming-call
        /// activation instead of SMS.
        /// </summary>
        private bool isCall;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            void btnCaptionClose_Click(object sender, EventArgs e)
            {
                CloseForm();
            }

            void btnNext_Click(object sender, EventArgs e)
            {
                // Every handler trims the phone text and passes a different activation type to the
                // same Activation path.
                Activation(ePhone.Text.Trim(), isCall ? ActivationType.IncomingCall : ActivationType.Sms);
            }

            void btnTelegram_Click(object sender, EventArgs e)
            {
                Activation(ePhone.Text.Trim(), ActivationType.Telegram);
            }

            void btnHaveCode_Click(object sender, EventArgs e)
            {
                Activation(ePhone.Text.Trim(), ActivationType.HaveCode);
            }

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.profile_login_layout);

            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);

            // Points Util's shared context at this activity before the Util calls below use it.
            Util.UtilContext = this;

            configExternal = AppConfig.External;

            vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);
            pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);
            ePhone = FindViewById<EditText>(Resource.Id.ePhone);
            lblPhoneCaption = FindViewById<TextView>(Resource.Id.lblPhoneCaption);
            btnHaveCode = FindViewById<TextView>(Resource.Id.btnHaveCode);
            btnTelegram = FindViewById<Button>(Resource.Id.btnTelegram);
            btnNext = FindViewById<Button>(Resource.Id.btnNext);

            var lblCaptionText = FindViewById<TextView>(Resource.Id.lblCaptionText);
            var btnCaptionClose = FindViewById<ImageButton>(Resource.Id.btnCaptionClose);
            var lblAgreement = FindViewById<TextView>(Resource.Id.lblAgreement);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, lblCaptionText);
            Util.SetTextFont(lblPhoneCaption, ePhone, btnNext, btnTelegram, btnHaveCode, lblAgreement);
            Overload.SetColor(pbBusy, AppColor.FormText);

            Overload.SetText(lblCaptionText, "Авторизация".ToUpper(AppConfig.CaptionTextUpper));
            Overload.SetHint(ePhone, "+7***********");
            // Prefills the saved owner phone, or just the "+7" country code if none is stored.
            Overload.SetText(ePhone, UtilShared.IsNotNull(AppSettings.OwnerPhone) ? AppSettings.OwnerPhone : "+7");
            Overload.SetText(btnTelegram, "Войти через Telegram");
            Overload.SetText(btnHaveCode, "У меня уже есть код");
            Overload.SetText(lblAgreement, "Нажимая на кнопку, Вы принимаете\nусловия предоставления услуги");
            // The agreement link is shown only when an agreement URL is configured, matching the
            // check in ShowAgreementActivity.
            Overload.SetVisible(lblAgreement, UtilShared.IsNotNull(configExternal.PlatiusAgreementUrl), true);
            Overload.SetHidden(vBusy, true);

            // Must run after the views are found, since it sets their visibility and texts and
            // fills isCall.
            InitAuthorizationType();

            btnCaptionClose.Click -= btnCaptionClose_Click;
            btnCaptionClose.Click += btnCaptionClose_Click;

            btnNext.Click -= btnNext_Click;
            btnNext.Click += btnNext_Click;

            btnTelegram.Click -= btnTelegram_Click;
            btnTelegram.Click += btnTelegram_Click;

            btnHaveCode.Click -= btnHaveCode_Click;
            btnHaveCode.Click += btnHaveCode_Click;

            lblAgreement.Click -= ShowAgreementActivity;
            lblAgreement.Click += ShowAgreementActivity;
        }

        /// <summary>
        /// Opens the configured agreement URL in whatever app handles ACTION_VIEW; a parse or start
        /// failure becomes a toast instead of an exception.
        /// </summary>
        private void ShowAgreementActivity(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(AppConfig.External.PlatiusAgreementUrl))
            {
                try
                {
                    AndroidUri daUrl = AndroidUri.Parse(AppConfig.External.PlatiusAgreementUrl);
                    Intent dlUrl = new Intent(Intent.ActionView, daUrl);
                    StartActivity(dlUrl);
                }
                catch
                {
                    Util.ToastShow("Не удается открыть ссылку", ToastLength.Short, this);
                }
            }
        }

        /// <summary>
        /// Hands the phone, activation type, the number the server waits a call on, and its timeout
        /// in seconds to the confirm form under the extra names it reads; a null phone or zero
        /// timeout is passed as is.
        /// </summary>
        private void ShowLoginConfirmActivity(ActivationType type, string phoneOutgoingCall = null, int timeoutFlowSec = 0)
        {
            Intent intentProfileLoginConfirmForm = new Intent(this, typeof(ProfileLoginConfirmForm));
            intentProfileLoginConfirmForm.PutExtra("paramUserPhone", ePhone.Text);
            intentProfileLoginConfirmForm.PutExtra("paramActivationType", (int)type);
            intentProfileLoginConfirmForm.PutExtra("paramPhoneOutgoingCall", phoneOutgoingCall);
            intentProfileLoginConfirmForm.PutExtra("paramTimeoutFlowSec", timeoutFlowSec);
            StartActivityForResult(intentProfileLoginConfirmForm, REQUESTCODE_PROFILE_LOGIN_CONFIRM);
            OverridePendingTransition(Resource.Animation.popup_show, Resource.Animation.hold);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Вход по коду подтверждения произведен успешно
            if (requestCode == REQUESTCODE_PROFILE_LOGIN_CONFIRM && (int)resultCode == (int)Result.Ok)
            {
                SetResult((Result)Result.Ok);
                this.Finish();
                return;
            }

            // Пришло какое-то сообщение
            if (data != null)
            {
                var message = data.GetStringExtra("paramMessage"); 
                RunOnUiThread(delegate
                {
                    PopupSimpleDialog popupError = new PopupSimpleDialog("Далее", message ?? "Произошла ошибка на сервере", "OK", null, null);
                    popupError.Cancelable = false;
                    popupError.Show(this);
                });
            }
        }

        /// <summary>
        /// Returns false, which makes OnBackPressed take its first branch and close the form on a
        /// single press.
        /// </summary>
        private bool CheckRequiredForm()
        {
            return false;
        }

        /// <summary>
        /// Waits 3 seconds and then clears isCloseable; a cancelled token returns early and leaves
        /// the flag as it is.
        /// </summary>
        private async void RunTimerCloaseApp()
        {
            if (timerCloseApp == null)
            {
                timerCloseApp = new CancellationTokenSource();
            }
            try
            {
                await Task.Delay(3000, timerCloseApp.Token);
            }
            catch
            {
                return;
            }
           
            isCloseable = false;
        }

        /// <summary>
        /// A second press within 3 seconds of the first sets Canceled and closes; the first press
        /// only shows a hint and starts the timer.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!CheckRequiredForm())
            {
                base.OnBackPressed();
                OverridePendingTransition(0, Resource.Animation.popup_hide);
                return;
            }

            if (!isCloseable)
            {
                isCloseable = true;
                Util.ToastShow("Нажмите ещё раз для выхода", ToastLength.Short, this);
                RunTimerCloaseApp();
            }
            else
            {
                SetResult((Result)Result.Canceled);
                base.OnBackPressed();
                OverridePendingTransition(0, Resource.Animation.popup_hide);
            }
        }

        /// <summary>
        /// ShowBusy and HideBusy toggle the overlay and its spinner together; ActivationAction
        /// pairs them with try/finally.
        /// </summary>
        private void ShowBusy()
        {
            Overload.SetVisible(vBusy, true, true);
            Overload.StartProgressBar(pbBusy);
        }

        private void HideBusy()
        {
            Overload.SetHidden(vBusy, true);
            Overload.StopProgressBar(pbBusy);
        }

        private void CloseForm()
        {
            this.Finish();
            OverridePendingTransition(0, Resource.Animation.popup_hide);
        }

        /// <summary>
        /// Length counts the "+" and country code, so "+7" followed by 10 digits is 12 characters
        /// and passes; anything from 12 to 16 characters is accepted without checking the
        /// characters themselves.
        /// </summary>
        private bool CheckForm(string phone)
        {
            // Телефон пустой, или телефон меньше минимальной длины + код страны, или телефон больше максимальной длины + код страны
            if (String.IsNullOrEmpty(phone) ||
                phone.Length < Convert.ToInt16("12") ||
                phone.Length > Convert.ToInt16("16"))
            {
                Util.ToastShow("Неверный формат телефонного номера", ToastLength.Short, this);
                Overload.SetFocus(ePhone);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in order: format, rate limit, connectivity. The rate limit records the
        /// attempt as soon as it passes, so an attempt that then fails the connectivity check still
        /// counts toward the limit.
        /// </summary>
        private void Activation(string phone, ActivationType activationType)
        {
            Util.HideKeyboard(this);
            if (!CheckForm(phone))
            {
                return;
            }

            if (!CheckActivationAllow())
            {
                Util.ToastShow(UtilShared.ToFormat("Превышено количество запросов. Попробуйте повторить через {0} минут", 5), ToastLength.Short, this);
                return;
            }

            if (!Util.IsOnline(this))
            {
                Util.ToastShow("Отсутствует подключение", ToastLength.Short, this);
                return;
            }

            // Telegram asks for confirmation first; the request starts only from the dialog's OK,
            // and cancelling sends nothing.
            if (activationType == ActivationType.Telegram)
            {
                PopupSimpleDialog dialog = new PopupSimpleDialog(
                    "Войти через Telegram",
                    "Вы будете перенапревлены в безопасный Telegram-чат \"LanviZa Bot\".\n" +
                    "После открытия чата, нажмите кнопку \"Старт\" и следуйте инструкциям.",
                    "OK", "Отмена", null);
                dialog.OkClick -= ActivationAction;
                dialog.OkClick += ActivationAction;
                dialog.Show(this);
                return;
            }

            ActivationAction();
            return;

            // Local function so it captures phone and activationType for both the direct call and
            // the dialog callback.
            async void ActivationAction()
            {
                ShowBusy();
                try
                {
                    var resultActivationing = await ApiDeliveryWorker.Bonus.Activation(phone, activationType);

                    // A null result or any error code other than Empty is a failure; the server's
                    // display message is shown when present, otherwise a generic error.
                    if (resultActivationing == null || resultActivationing.ErrorCode != ActivationError.Empty)
                    {
                        if (resultActivationing != null && UtilShared.IsNotNull(resultActivationing.DisplayMessage))
                        {
                            Util.ToastShow(resultActivationing.DisplayMessage, ToastLength.Short, this);
                        }

                        else
                        {
                            Util.ToastShow("Произошла ошибка на сервере", ToastLength.Short, this);
                        }
                    }
                    else
                    {
                        // The confirm form gets the type returned by the server, which can differ
                        // from the one requested.
                        ShowLoginConfirmActivity(resultActivationing.Type, resultActivationing?.PhoneWaitCall, resultActivationing?.TimeoutFlowSec ?? 0);
                    }
                }
                finally
                {
                    // Runs on success, failure and exception alike, so the overlay never stays up
                    // after the request ends.
                    HideBusy();
                }
            }
        }

        private void InitAuthorizationType()
        {
            // The list depends on whether Telegram is available on the device, so the Telegram
            // button can be hidden even if the config allows it.
            var authorizationTypeList = configExternal.GetAuthorizationTypeList(Util.AppExternalTelegramAvailable(this));
            var isTelegram = authorizationTypeList.Any(x => x == AuthorizationTypeEnum.Telegram);
            var isSms = authorizationTypeList.Any(x => x == AuthorizationTypeEnum.Sms);
            isCall = authorizationTypeList.Any(x => x == AuthorizationTypeEnum.Call);

            Overload.SetVisible(btnTelegram, isTelegram, true);
            // One button serves both call and SMS; isCall decides which type it sends.
            Overload.SetVisible(btnNext, isCall | isSms, true);
            Overload.SetVisible(btnHaveCode, Overload.IsVisible(btnNext), true);

            // Three layouts: Telegram plus code sign-in relabels the main button for SMS, Telegram
            // alone needs only its own button, and everything else uses the "NEXT" label.
            if (Overload.IsVisible(btnTelegram) && Overload.IsVisible(btnNext))
            {
                lblPhoneCaption.Text = "Укажите телефон и выберите один\nиз способов входа";
                Overload.SetText(btnNext, "Войти по СМС");
            }
            else if (Overload.IsVisible(btnTelegram) && !Overload.IsVisible(btnNext))
            {
                lblPhoneCaption.Text = "Укажите телефон и нажмите кнопку \"Войти через Telegram\"";
            }
            else
            {
                lblPhoneCaption.Text = "Укажите телефон и нажмите \"ДАЛЕЕ\", затем введите полученный код";
                Overload.SetText(btnNext, "Далее".ToUpper());
            }
        }

        /// <summary>
        /// Keeps a persisted list of request times: entries older than 60 seconds are dropped, then
        /// 10 or more left means refuse. On refusal the list becomes 10 entries stamped 540 seconds
        /// ahead; set at time t, they survive pruning until t+600 s, and each refused call before
        /// then writes new stamps from its own time. The finally block saves the list on every
        /// path, including refusal.
        /// </summary>
        private bool CheckActivationAllow()
        {
            var timeCurr = DateTime.Now;
            var actList = GetActivationList() ?? new System.Collections.Generic.List<DateTime>();

            try
            {
                // Пройдемся по времени запроса активаций и удалим все, что было раньше минуты
                for (int i = actList.Count - 1; i >= 0; i--)
                {
                    if (actList[i].AddSeconds(60) < timeCurr)
                    {
                        actList.RemoveAt(i);
                    }
                }

                // Если таких запросов 10 или больше, то ставим лок
                if (actList.Count >= 10)
                {
                    actList.Clear();
                    for (int i = 0; i < 10; i++)
                    {
                        actList.Add(timeCurr.AddSeconds(60 * 9));
                    }

                    return false;
                }

                // Only an allowed request adds its own timestamp.
                actList.Add(timeCurr);
            }
            finally
            {
                SetActivationList(actList);
            }

            return true;
        }

        /// <summary>
        /// Returns null when nothing is stored, decryption yields nothing, or the JSON does not
        /// parse; CheckActivationAllow treats null as an empty list.
        /// </summary>
        private System.Collections.Generic.List<DateTime> GetActivationList()
        {
            var actStr = Util.GetSharedString("al", null);
            if (UtilShared.IsNull(actStr))
            {
                return null;
            }

            // The same reversed key string is used in SetActivationList, so the two must stay
            // identical for the stored list to read back.
            actStr = AesCrypt.DecryptString(actStr, UtilShared.ReverseString("YOUR_ACTIVATION_LIST_KEY"));
            if (UtilShared.IsNull(actStr))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<System.Collections.Generic.List<DateTime>>(actStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Serializes the list to JSON, encrypts it and stores it under the same "al" key that
        /// GetActivationList reads.
        /// </summary>
        private void SetActivationList(System.Collections.Generic.List<DateTime> list)
        {
            Util.SetSharedValue("al", AesCrypt.EncryptString(JsonConvert.SerializeObject(list), UtilShared.ReverseString("YOUR_ACTIVATION_LIST_KEY")));
        }
    }
}
