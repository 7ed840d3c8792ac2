/*
 * Runs the checkout screen, where the user enters recipient name and phone, picks an order type
 * (Delivery, SelfService or SelfInside), an address or terminal, a time, a person count and extra
 * options, and sees the order sums. Any change of type, address, terminal or time calls
 * AppDelegate.Sender.CalculateOrderLoyality. Its result comes back through the
 * OnChangeOrderLoyality event into UpdateLoyality, which rebuilds the sum lines and the discount,
 * delivery, fee and Google Pay fields. The flags isSelfService and isSelfInside together encode
 * the type: both false means Delivery, isSelfService alone means SelfService, and both true means
 * SelfInside. On Next, CheckForm validates the input, btnNext_Click builds the comment, and
 * ShowOrderCheckoutPayForm hands the state to the payment screen as intent extras. OnStop and
 * OnResume toggle isFormVisible so that events arriving while the screen is hidden are replayed on
 * return.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Gms.Wallet;

using Android.Provider;

using Newtonsoft.Json;

using static LanviZa.ApiDeliveryWorker;

using Color = Android.Graphics.Color;
using Gravity = Android.Views.GravityFlags;
using Orientation = Android.Widget.Orientation;
using Debug = System.Diagnostics.Debug;

namespace LanviZa
{
    /// <summary>
    /// The activity is locked to portrait orientation.
    /// </summary>
    [Activity(Label = "Оформление заказа", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OrderCheckoutForm : Activity
    {
        /// <summary>
        /// Order types this screen offers. InitDeliveryTypeSwitcher rebuilds the list; the close
        /// handler and the contactless visibility rule read it.
        /// </summary>
        private List<OrderTypeEnum> orderTypeList = new List<OrderTypeEnum>();

        /// <summary>
        /// Number of persons, sent as paramPersonsCount. The minus and plus handlers keep it
        /// between 1 and 30 inclusive.
        /// </summary>
        private int person = 1;

        /// <summary>
        /// Static reference to the screen. CloseForm sets it back to null before finishing.
        /// </summary>
        public static OrderCheckoutForm self;
        public bool isCloseForm;
        private RelativeLayout btnAddress, btnTerminal, vTime, vDeliveryType, vContactless;
        private LinearLayout llPerson, vBookTable, vAddress, vTerminal, vNoCall, vCustomCheckFirst, vCustomCheckSecond;
        private ImageView imgCaptionBG, imgNoCall, imgCustomCheckFirst, imgCustomCheckSecond, imgContactless, imgTime, imgDate, imgAddress, imgTerminal;
        private ImageButton btnClose;
        private TextView lblTitle;
        private Button btnPromoCode, btnProfile, btnUpdateLoyality, btnSendOrder, btnTime, btnDate, btnMinus, btnPlus, btnShowContactList;
        private ToggleButton btnDelivery, btnSelfService, btnSelfInside, btnTimeNow, btnTimeManual;
        private TextView lblIsSelfServiceOnlyMarker, lblRecipientCaption, lblTypeCaption, lblCustomCheckFirst, lblCustomCheckSecond, lblContactless, btnDeliveryInfo, lblPersonCaption, lblBookTableCaption, lblCommentCaption, lblPerson;
        private TextView lblAddressCaption, lblAddressName, lblAddressDetail, lblTerminalCaption, lblTerminalName, lblTerminalDetail, lblNoCall;
        private TextView lblPayDivider, lblSumTitle, lblSum, lblSumWithDiscount, lblSumDiscountTitle, lblSumDiscount, lblSumDiscountPromocodeTitle, lblSumDiscountPromocode, lblServiceFeeTitle, lblServiceFee, lblSumDeliveryTitle, lblSumDelivery, lblSumPayTitle, lblSumPay, lblSumBonusTitle, lblSumBonus, lblCheckCreateMessage;
        private EditText eName, ePhone, eCustomCheckFirst, eContactless, eBookTable, eComm;
        private ScrollView svMain;
        private ImageView pbUpdateLoyality;
        private RelativeLayout vBusy, vCommentCaption;
        private ImageView pbBusy;

        /// <summary>
        /// True on API level 19 (KitKat) and later. OnCreate asks Google Pay for readiness only
        /// when this holds.
        /// </summary>
        private bool IsCardAvailableOs { get { return (int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.Kitkat; } }

        /// <summary>
        /// Set once at the end of OnCreate. It stays false until the asynchronous readiness query
        /// finishes.
        /// </summary>
        private bool isReadyToGooglePay;
        /// <summary>
        /// Google Pay gateway and merchant id come from the latest loyalty result and are cleared
        /// at the start of each UpdateLoyality. ShowOrderCheckoutPayForm passes Google Pay extras
        /// only when both are set and isReadyToGooglePay is true.
        /// </summary>
        private string googlePayGateway;
        private string googlePayMerchantId;
        /// <summary>
        /// Online payment subtypes reported by the loyalty calculation, serialized into the pay
        /// form intent as they are.
        /// </summary>
        private List<OnlinePaySubtypeEnum> onlinePaySubtypeAvailableList;

        /// <summary>
        /// Pending-refresh flags. They are set when a profile or loyalty event arrives while the
        /// screen is not visible, and OnResumeForm replays the matching update.
        /// </summary>
        private bool isUpdateProfile;
        private bool isUpdateLoyality;

        /// <summary>
        /// Форма была закрыта
        /// </summary>
        private bool isFormVisible;

        /// <summary>
        /// Copied from the external config. When it is false, SetPromoCodeButton keeps the promo
        /// code button hidden.
        /// </summary>
        private bool isPromocodeAvailable;

        /// <summary>
        /// Whether the date button is enabled in manual time mode. It comes from config and is
        /// forced to false when no terminal in terminalList allows changing the date.
        /// </summary>
        private bool orderDateIsChange;
        /// <summary>
        /// Terminals from the database restricted to AppSettings.TerminalIdActiveList. It stays
        /// null when that list is null, and every use of it is guarded for null.
        /// </summary>
        private List<DeliveryTerminal> terminalList;
        /// <summary>
        /// Selected delivery address. CheckForm requires it with a non-empty CityId whenever the
        /// order is not SelfService.
        /// </summary>
        private Address address;
        /// <summary>
        /// Terminal the delivery is prepared at. UpdateTerminal sets it, and UpdateLoyality may set
        /// it from the server's DeliveryTerminalId.
        /// </summary>
        private DeliveryTerminal terminal;
        /// <summary>
        /// Terminal chosen for SelfService and SelfInside orders. Under
        /// CheckoutOrderShowAlwaysDeliveryTerminal, UpdateTerminal sets it together with terminal.
        /// </summary>
        private DeliveryTerminal terminalSelfService;
        /// <summary>
        /// Final order comment, rebuilt in btnNext_Click each time the user presses Next.
        /// </summary>
        private string comm;
        /// <summary>
        /// Target order time. While isManualDeliveryDate is false, UpdateLoyality rewrites it as
        /// now plus orderDurationInMinutes after RoundTo5Minute.
        /// </summary>
        private DateTime customOrderTime;
        /// <summary>
        /// Lead time in minutes used to compute the earliest order time. It comes from the loyalty
        /// DeliveryRestriction, or from the AppSettings maximum for the current type.
        /// </summary>
        private int orderDurationInMinutes;
        /// <summary>
        /// True after the user switches to manual time. Loyalty calls then include customOrderTime
        /// as deliveryDate, and CheckForm enforces the minimum time and the maximum preorder day.
        /// </summary>
        private bool isManualDeliveryDate;
        /// <summary>
        /// Optional filter on the configured order types. When it is null, InitDeliveryTypeSwitcher
        /// does not filter.
        /// </summary>
        private List<OrderTypeEnum> orderTypeTagList;
        /// <summary>
        /// Basket total read from the database in UpdateLoyality. Discounts, the delivery price and
        /// the service fee are applied to it when the payable sum is shown.
        /// </summary>
        private decimal sum;
        /// <summary>
        /// Number of decimal places used to round discounts down, taken from config
        /// BonusDecimalPlaces.
        /// </summary>
        private int decimalPlaces;
        private ConfigExternal configExternal;
        private List<PaymentType> paymentTypeList;
        private List<Basket> basketList;
        private bool isSelfService;
        private bool isSelfInside;
        private bool isNoCall;
        private bool isCustomCheckFirst;
        private bool isCustomCheckSecond;
        private bool isContactless;
        private string defTerminalCaption;
        private string defTerminalName;
        private string defTerminalDetail;
        /// <summary>
        /// Check-in part of the latest loyalty result, passed serialized to the pay form.
        /// UpdateLoyality resets it to null before each rebuild.
        /// </summary>
        private ApiDeliveryWorker.Bonus.CheckinResultResponse checkinResult;
        /// <summary>
        /// Discount amounts from the loyalty result. discountPromocode stays null unless the
        /// check-in result carries a promo code, and totals treat null as zero.
        /// </summary>
        private decimal discount;
        private decimal? discountPromocode;
        /// <summary>
        /// Delivery price and service fee items. Each is kept only when its ProductSum is above
        /// zero, otherwise it stays null.
        /// </summary>
        private DeliveryServiceProductInfo deliveryServiceProduct;
        private DeliveryServiceProductInfo serviceFeeProduct;
        private bool onlinePayTest;

        /// <summary>
        /// Binds every view, lets OnCreateView fill texts and run the initial selection, wires the
        /// handlers, then awaits the Google Pay readiness check last.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must be set before any FindViewById call, or the lookups return null.
            SetContentView(Resource.Layout.ContentNewOrderCheckout);

            // Config is read before OnCreateView, which relies on configExternal throughout.
            configExternal = AppConfig.External;
            isPromocodeAvailable = configExternal.PromoCodeAvailable;

            imgCaptionBG = FindViewById<ImageView>(Resource.Id.imgCaptionBG);
            svMain = FindViewById<ScrollView>(Resource.Id.svMain);
            LinearLayout svMainContent = FindViewById<LinearLayout>(Resource.Id.svCoMainContent);
            vBusy = FindViewById<RelativeLayout>(Resource.Id.vCoBusy);
            pbBusy = FindViewById<ImageView>(Resource.Id.pbCoBusy);

            vTime = FindViewById<RelativeLayout>(Resource.Id.vCoTime);
            vDeliveryType = FindViewById<RelativeLayout>(Resource.Id.vCoDeliveryType);
            vContactless = FindViewById<RelativeLayout>(Resource.Id.vCoContactless);

            btnClose = FindViewById<ImageButton>(Resource.Id.btnCoClose);

            lblTitle = FindViewById<TextView>(Resource.Id.lblCoTitle);

            btnDelivery = FindViewById<ToggleButton>(Resource.Id.btnCoDelivery);
            btnSelfService = FindViewById<ToggleButton>(Resource.Id.btnCoSelfService);
            btnSelfInside = FindViewById<ToggleButton>(Resource.Id.btnCoSelfInside);

            btnPromoCode = FindViewById<Button>(Resource.Id.btnCoPromoCode);
            btnProfile = FindViewById<Button>(Resource.Id.btnCoProfile);

            lblIsSelfServiceOnlyMarker = FindViewById<TextView>(Resource.Id.lblCoIsSelfServiceOnlyMarker);

            lblRecipientCaption = FindViewById<TextView>(Resource.Id.lblCoRecipientCaption);
            eName = FindViewById<EditText>(Resource.Id.eCoName);
            ePhone = FindViewById<EditText>(Resource.Id.eCoPhone);

            lblTypeCaption = FindViewById<TextView>(Resource.Id.lblCoTypeCaption);

            btnAddress = FindViewById<RelativeLayout>(Resource.Id.btnCoAddress);
            vAddress = FindViewById<LinearLayout>(Resource.Id.vCoAddress);
            imgAddress = FindViewById<ImageView>(Resource.Id.imgCoAddress);
            lblAddressCaption = FindViewById<TextView>(Resource.Id.lblCoAddressCaption);
            lblAddressName = FindViewById<TextView>(Resource.Id.lblCoAddressName);
            lblAddressDetail = FindViewById<TextView>(Resource.Id.lblCoAddressDetail);
            btnDeliveryInfo = FindViewById<TextView>(Resource.Id.lblDeliveryInfo);

            btnTerminal = FindViewById<RelativeLayout>(Resource.Id.btnCoTerminal);
            vTerminal = FindViewById<LinearLayout>(Resource.Id.vCoTerminal);
            vCustomCheckFirst = FindViewById<LinearLayout>(Resource.Id.vCoCustomCheckFirst);
            vCustomCheckSecond = FindViewById<LinearLayout>(Resource.Id.vCoCustomCheckSecond);
            imgTerminal = FindViewById<ImageView>(Resource.Id.imgCoTerminal);
            imgCustomCheckFirst = FindViewById<ImageView>(Resource.Id.imgCoCustomCheckFirst);
            imgCustomCheckSecond = FindViewById<ImageView>(Resource.Id.imgCoCustomCheckSecond);
            imgContactless = FindViewById<ImageView>(Resource.Id.imgCoContactless);
            lblTerminalCaption = FindViewById<TextView>(Resource.Id.lblCoTerminalCaption);
            lblTerminalName = FindViewById<TextView>(Resource.Id.lblCoTerminalName);
            lblTerminalDetail = FindViewById<TextView>(Resource.Id.lblCoTerminalDetail);
            btnShowContactList = FindViewById<Button>(Resource.Id.btnCoShowContactList);
            lblCustomCheckFirst = FindViewById<TextView>(Resource.Id.lblCoCustomCheckFirst);
            eCustomCheckFirst = FindViewById<EditText>(Resource.Id.eCoCustomCheckFirst);
            lblCustomCheckSecond = FindViewById<TextView>(Resource.Id.lblCoCustomCheckSecond);
            lblContactless = FindViewById<TextView>(Resource.Id.lblCoContactless);
            eContactless = FindViewById<EditText>(Resource.Id.eCoContactless);

            vBookTable = FindViewById<LinearLayout>(Resource.Id.vCoBookTable);
            lblBookTableCaption = FindViewById<TextView>(Resource.Id.lblCoBookTableCaption);
            eBookTable = FindViewById<EditText>(Resource.Id.eCoBookTable);

            vTime = FindViewById<RelativeLayout>(Resource.Id.vCoTime);
            imgTime = FindViewById<ImageView>(Resource.Id.imgCoTime);
            imgDate = FindViewById<ImageView>(Resource.Id.imgCoDate);
            btnTime = FindViewById<Button>(Resource.Id.btnCoTime);
            btnDate = FindViewById<Button>(Resource.Id.btnCoDate);
            btnTimeNow = FindViewById<ToggleButton>(Resource.Id.btnCoTimeNow);
            btnTimeManual = FindViewById<ToggleButton>(Resource.Id.btnCoTimeManual);

            llPerson = FindViewById<LinearLayout>(Resource.Id.llCoPerson);
            lblPersonCaption = FindViewById<TextView>(Resource.Id.lblCoPersonCaption);
            lblPerson = FindViewById<TextView>(Resource.Id.lblCoPerson);
            btnMinus = FindViewById<Button>(Resource.Id.btnCoMinus);
            btnPlus = FindViewById<Button>(Resource.Id.btnCoPlus);

            vCommentCaption = FindViewById<RelativeLayout>(Resource.Id.vCoCommentCaption);
            lblCommentCaption = FindViewById<TextView>(Resource.Id.lblCoCommentCaption);
            eComm = FindViewById<EditText>(Resource.Id.eCoComm);

            vNoCall = FindViewById<LinearLayout>(Resource.Id.vCoNoCall);
            imgNoCall = FindViewById<ImageView>(Resource.Id.imgCoNoCall);
            lblNoCall = FindViewById<TextView>(Resource.Id.lblCoNoCall);

            lblPayDivider = FindViewById<TextView>(Resource.Id.lblCoPayDivider);

            lblSumTitle = FindViewById<TextView>(Resource.Id.lblCoSumTitle);
            lblSum = FindViewById<TextView>(Resource.Id.lblCoSum);
            lblSumWithDiscount = FindViewById<TextView>(Resource.Id.lblCoSumWithDiscount);
            lblSumDiscountTitle = FindViewById<TextView>(Resource.Id.lblCoSumDiscountTitle);
            lblSumDiscount = FindViewById<TextView>(Resource.Id.lblCoSumDiscount);
            lblSumDiscountPromocodeTitle = FindViewById<TextView>(Resource.Id.lblCoSumDiscountPromocodeTitle);
            lblSumDiscountPromocode = FindViewById<TextView>(Resource.Id.lblCoSumDiscountPromocode);
            lblServiceFeeTitle = FindViewById<TextView>(Resource.Id.lblCoServiceFeeTitle);
            lblServiceFee = FindViewById<TextView>(Resource.Id.lblCoServiceFee);
            lblSumDeliveryTitle = FindViewById<TextView>(Resource.Id.lblCoSumDeliveryTitle);
            lblSumDelivery = FindViewById<TextView>(Resource.Id.lblCoSumDelivery);
            lblSumPayTitle = FindViewById<TextView>(Resource.Id.lblCoSumPayTitle);
            lblSumPay = FindViewById<TextView>(Resource.Id.lblCoSumPay);
            lblSumBonusTitle = FindViewById<TextView>(Resource.Id.lblCoSumBonusTitle);
            lblSumBonus = FindViewById<TextView>(Resource.Id.lblCoSumBonus);

            lblCheckCreateMessage = FindViewById<TextView>(Resource.Id.lblCoCheckCreateMessage);
            pbUpdateLoyality = FindViewById<ImageView>(Resource.Id.pbCoUpdateLoyality);
            btnUpdateLoyality = FindViewById<Button>(Resource.Id.btnCoUpdateLoyality);

            btnSendOrder = FindViewById<Button>(Resource.Id.btnCoSendOrder);

            // This runs after every view is bound and before the click handlers are attached. Its
            // calls to the type handlers pass e as null, which suppresses the loyalty
            // recalculation inside btnSelfService_Click and btnSelfInside_Click.
            OnCreateView();

            btnAddress.Click += btnAddress_Click;
            btnTerminal.Click += btnTerminal_Click;
            btnDelivery.Click += btnDelivery_Click;
            btnSelfService.Click += btnSelfService_Click;
            btnSelfInside.Click += btnSelfInside_Click;
            btnTimeNow.Click += btnTimeNow_Click;
            btnTimeManual.Click += btnTimeManual_Click;
            btnTime.Click += btnTime_Click;
            btnDate.Click += btnDate_Click;
            btnDeliveryInfo.Click += btnDeliveryInfo_Click;
            btnPromoCode.Click += ChangePromoCode;
            btnUpdateLoyality.Click += btnUpdateLoyality_Click;
            btnSendOrder.Click += btnNext_Click;
            btnMinus.Click += btnMinus_Click;
            btnPlus.Click += btnPlus_Click;
            vNoCall.Click += vNoCall_Click;
            vCustomCheckFirst.Click += chkCustomCheckFirst_Click;
            vCustomCheckSecond.Click += chkCustomCheckSecond_Click;
            vContactless.Click += chkContactless_Click;
            btnShowContactList.Click += ShowContact;

            ///////////////////////////
            // back event
            ///////////////////////////
            btnClose.Click += (sender, e) =>
            {
                // When the screen closes with SelfService selected and Delivery among the offered
                // types, loyalty is recalculated with order type None before closing.
                if (isSelfService && orderTypeList.Any(x => x == OrderTypeEnum.Delivery))
                    AppDelegate.Sender.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: OrderTypeEnum.None);
                CloseForm();
            };

            btnProfile.Click += (sender, e) =>
            {
                // Opens the profile screen with request code 2 and a flag saying it came from
                // checkout. OnActivityResult routes any code other than 1 by the
                // ResultFromActivity extra.
                Intent intent = new Intent(this, typeof(ProfileForm));
                intent.PutExtra("paramIsFromOrderCheckout", true);
                StartActivityForResult(intent, 2, ActivityOptions.MakeCustomAnimation(this, 2130771981, 2130771980).ToBundle());
            };

            // close keyboard
            svMain.Click += (sender, e) =>
            {
                // Tapping the scroll area hides the keyboard and drops focus from whichever field
                // in the content holds it.
                Util.HideKeyboard(this);
                svMainContent.FindFocus()?.ClearFocus();
            };

            ePhone.BeforeTextChanged += (sender, e) =>
            {
                // Keeps a single leading plus sign. If the text is empty, does not start with '+',
                // or has more than one '+', it becomes '+' followed by the text with every '+'
                // removed, and the cursor goes after the plus. For example, "79" becomes "+79" and
                // "+7+9" becomes "+79".
                if (e.Text.Count() == 0 || e.Text.First() != '+' || e.Text.Count(c => c == '+') > 1)
                {
                    (sender as EditText).Text = "+" + e.Text.ToString().Replace("+", "");
                    (sender as EditText).SetSelection(1);
                }

                // close keyboard after 12 character
                if ((sender as EditText).Text.Length == Convert.ToInt16("12"))
                {
                    Util.HideKeyboard(this);
                }
            };

            // focus event
            eCustomCheckFirst.FocusChange += (sender, e) =>
            {
                if (e.HasFocus)
                {
                    // The 400 ms delay lets the keyboard open first. The target offset adds the
                    // container's Top to the field's Top, because the field's Top is relative to
                    // its container, plus the field's height so its bottom edge scrolls into view.
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, vCustomCheckFirst.Top + eCustomCheckFirst.Top + eCustomCheckFirst.Height); }, 400);
                }
            };

            // focus event
            eBookTable.FocusChange += (sender, e) =>
            {
                if (e.HasFocus)
                {
                    // Same delayed scroll as for the first custom check field, measured inside the
                    // table number block.
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, vBookTable.Top + eBookTable.Top + eBookTable.Height); }, 400);
                }
            };

            // focus event
            eComm.FocusChange += (sender, e) =>
            {
                if (e.HasFocus)
                {
                    // Same delayed scroll, measured inside the comment caption block.
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, vCommentCaption.Top + eComm.Top + eComm.Height); }, 400);
                }
            };

            // focus event
            eContactless.FocusChange += (sender, e) =>
            {
                if (e.HasFocus)
                {
                    // Same delayed scroll, measured inside the contactless block.
                    svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, vContactless.Top + eContactless.Top + eContactless.Height); }, 400);
                }
            };

            // The && short-circuits, so the Google Pay query is skipped below API 19. If Next is
            // pressed before this await completes, the flag is still false and no Google Pay
            // extras are sent.
            isReadyToGooglePay = IsCardAvailableOs && await IsReadyToGooglePay();
        }

        /// <summary>
        /// Returns false when Google Play services are unavailable or the request or client cannot
        /// be built. Otherwise it asks the payments client whether card or tokenized card payment
        /// is possible. The client is built with the Wallet test environment.
        /// </summary>
        private async Task<bool> IsReadyToGooglePay()
        {
            if (!Util.isGooglePlayServiceAvailability(this, -1))
                return false;

            IsReadyToPayRequest request = IsReadyToPayRequest.NewBuilder()
                .AddAllowedPaymentMethod(WalletConstants.PaymentMethodCard)
                .AddAllowedPaymentMethod(WalletConstants.PaymentMethodTokenizedCard)
                .Build();
            if (request == null)
                return false;

            PaymentsClient client = WalletClass.GetPaymentsClient(this, new WalletClass.WalletOptions.Builder().SetEnvironment(WalletConstants.EnvironmentTest).Build());
            if (client == null)
                return false;

            // The awaited Java result is cast straight to bool.
            return (bool)await client.IsReadyToPayAsync(request);
        }

        /// <summary>
        /// Opens the contacts phone picker with request code 1. OnActivityResult then copies the
        /// picked number into the first custom check field.
        /// </summary>
        private void ShowContact(object sender, EventArgs e)
        {
            StartActivityForResult(new Intent(Intent.ActionPick, ContactsContract.CommonDataKinds.Phone.ContentUri), 1);
        }

        /// <summary>
        /// Requires a connection, then CheckForm, then builds comm and opens the pay form, possibly
        /// after a one-time revision warning. CheckForm shows its own messages, so a false result
        /// simply ends here.
        /// </summary>
        private async void btnNext_Click(object sender, EventArgs e)
        {
            if (!Util.IsOnline(this))
            {
                Util.ToastShow("Отсутствует подключение", ToastLength.Short, this);
                return;
            }

            if (!await CheckForm())
                return;

            // The comment starts as the trimmed free text. Each enabled option is appended with ".
            // " as separator when comm is already non-empty, so "ring twice" with no-call on
            // becomes "ring twice. Не перезванивать".
            comm = eComm.Text.Trim();
            if (isNoCall)
                comm = comm + (UtilShared.IsNotNull(comm) ? ". " : "") + Overload.GetText(lblNoCall);

            // For SelfInside orders this appends the configured SelfServiceInsideText.
            if (isSelfService && isSelfInside)
                comm = comm + (UtilShared.IsNotNull(comm) ? ". " : "") + (isSelfInside ? configExternal.SelfServiceInsideText : "С собой");

            // A ticked first custom check adds its label text and the entered phone.
            if (vCustomCheckFirst.Visibility == ViewStates.Visible && isCustomCheckFirst)
                comm = comm + (UtilShared.IsNotNull(comm) ? ". " : "") + Overload.GetText(lblCustomCheckFirst) + " " + eCustomCheckFirst.Text;

            if (vCustomCheckSecond.Visibility == ViewStates.Visible && isCustomCheckSecond)
                comm = comm + (UtilShared.IsNotNull(comm) ? ". " : "") + Overload.GetText(lblCustomCheckSecond);

            // Contactless delivery adds the user's note, or a default phrase when the note is
            // blank.
            if (vContactless.Visibility == ViewStates.Visible && isContactless)
                comm = comm + (UtilShared.IsNotNull(comm) ? ". " : "") + (string.IsNullOrEmpty(Overload.GetText(eContactless)?.Trim()) ? "Бесконтактная доставка" : Overload.GetText(eContactless));

            // A visible, non-empty table number is appended as "№ стола" followed by the trimmed
            // number.
            if (vBookTable.Visibility == ViewStates.Visible && UtilShared.IsNotNull(Overload.GetText(eBookTable)))
                comm = comm + (UtilShared.IsNotNull(comm) ? ". " : "") + string.Format("{0} {1}", "№ стола", Overload.GetText(eBookTable)?.Trim());

            // The warning appears at most once per screen instance, only when config provides its
            // text and the nomenclature revision needs an update. The dialog is not cancelable, so
            // the pay form opens from its OK button.
            if (!isShowNomenclatureRevisionWarning && UtilShared.IsNotNull(configExternal.NomenclatureRevisionWarning) && AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.Nomenclature))
            {
                isShowNomenclatureRevisionWarning = true;
                var dialog = new PopupSimpleDialog("Обновление", configExternal.NomenclatureRevisionWarning, "OK");
                dialog.OkClick -= () => ShowOrderCheckoutPayForm(sender);
                dialog.OkClick += () => ShowOrderCheckoutPayForm(sender);
                dialog.Cancelable = false;
                dialog.Show(this);
            }
            else
            {
                ShowOrderCheckoutPayForm(sender);
            }

        }
        /// <summary>
        /// Validates in a fixed order, and the first failure shows a toast and leaves result false.
        /// result becomes true only after the payment, time, work-hours, custom check, loyalty
        /// problem, product time and optional server address checks all pass.
        /// </summary>
        private async Task<bool> CheckForm()
        {
            bool result = false;
            
            if (String.IsNullOrEmpty(eName.Text))
            {
                Util.ToastShow("Необходимо ввести имя получателя", ToastLength.Short, this);
                Overload.SetFocus(eName);
            }
            else if (eName.Text.Split()[0].Length < 2)
            {
                Util.ToastShow("В имени должно быть больше двух символов", ToastLength.Short, this);
                Overload.SetFocus(eName);
            }
            else if (String.IsNullOrEmpty(ePhone.Text))
            {
                Util.ToastShow("Необходимо ввести телефон получателя", ToastLength.Short, this);
                Overload.SetFocus(ePhone);
            }
            else if (ePhone.Text.Length < Convert.ToInt16("12") || ePhone.Text.Length > Convert.ToInt16("16"))
            {
                Util.ToastShow("Неверно введен номер телефона получателя", ToastLength.Short, this);
                Overload.SetFocus(ePhone);
            }
            else if (!isSelfService && (address == null || address.CityId == null || address.CityId == Guid.Empty))
            {
                Util.ToastShow("Необходимо ввести адрес доставки", ToastLength.Short, this);
            }
            else if (!isSelfService && configExternal.CheckoutOrderShowAlwaysDeliveryTerminal && terminal == null
                || isSelfService && terminalSelfService == null)
            {
                Util.ToastShow(isSelfService ? "Необходимо выбрать точку для самовывоза" : "Необходимо выбрать место приготовления", ToastLength.Short, this);
            }
            else if (vBookTable.Visibility == ViewStates.Visible && string.IsNullOrEmpty(Overload.GetText(eBookTable)))
            {
                Util.ToastShow("Необходимо указать № стола", ToastLength.Short, this);
            }
            else
            {
                // Payment types are loaded from the database on first use and cached in the field
                // for later attempts.
                paymentTypeList = paymentTypeList ?? DatabaseHelper.GetPaymentTypeList();
                if (paymentTypeList == null || paymentTypeList.Count == 0)
                {
                    Util.ToastShow("Отсутствуют доступные типы оплаты. Выберите другой тип заказа", ToastLength.Short, this);
                }
                else
                {
                    bool isAvailable = false;

                    // At least one payment type that is not a bonus wallet must fit the order
                    // type. A null OrderTypeList fits every type; otherwise it must contain the
                    // lower-cased enum name, for example "selfinside" for SelfInside.
                    if (isSelfInside)
                        isAvailable = paymentTypeList.Any(p => !p.IsBonusWallet && (p.OrderTypeList == null || p.OrderTypeList.Any(o => o == OrderTypeEnum.SelfInside.ToString().ToLower())));
                    else if (isSelfService)
                        isAvailable = paymentTypeList.Any(p => !p.IsBonusWallet && (p.OrderTypeList == null || p.OrderTypeList.Any(o => o == OrderTypeEnum.SelfService.ToString().ToLower())));
                    else
                        isAvailable = paymentTypeList.Any(p => !p.IsBonusWallet && (p.OrderTypeList == null || p.OrderTypeList.Any(o => o == OrderTypeEnum.Delivery.ToString().ToLower())));

                    if (isAvailable == false)
                    {
                        Util.ToastShow("Отсутствуют доступные типы оплаты. Выберите другой тип заказа", ToastLength.Short, this);
                    }
                    else
                    {
                        // Earliest allowed time: now plus the lead time, passed through
                        // RoundTo5Minute. A manual time earlier than that opens a dialog offering
                        // to set the minimum.
                        DateTime minDateTimeStart = UtilShared.RoundTo5Minute(DateTime.Now.AddMinutes(orderDurationInMinutes));
                        if (isManualDeliveryDate && customOrderTime < minDateTimeStart)
                        {
                            var format = orderDurationInMinutes.ToString() + " " + "мин";
                            DialogMinTimeShow(isSelfService ? string.Format("Минимальное время приготовления {0}. Установить минимальное время?", format) : string.Format("Минимальное время приготовления и доставки {0}. Установить минимальное время?", format));
                        }

                        //date in future
                        else if (isManualDeliveryDate && customOrderTime.Date > DateTime.Now.Date.AddDays(configExternal.PreorderDeliveryMaxDay + 1))
                        {
                            Util.ToastShow(string.Format("Заказ можно оформить максимум за {0} дн от текущей даты", configExternal.PreorderDeliveryMaxDay), ToastLength.Short, this);
                        }
                        else
                        {
                            result = true;
                        }
                    }

                    //check work time before send
                    if (result && !isManualDeliveryDate && configExternal.CheckWorkTimeBeforeSend)
                    {
                        result = false;
                        // Uses the terminal matching the current mode. When that yields nothing,
                        // it falls back to average hours over terminalList.
                        var dayHour = isSelfService && terminalSelfService != null ? terminalSelfService.OpeningHour(customOrderTime) : (!isSelfService && terminal != null ? terminal.OpeningHour(customOrderTime) : null);

                        if (dayHour == null) //average open hours for all terminal
                            dayHour = DeliveryTerminal.GetOpenHourAverage(terminalList, customOrderTime);

                        if (dayHour != null)
                        {
                            // A Closed day rejects the order and AllDay accepts it; otherwise From
                            // and To are compared as minutes from midnight.
                            if (dayHour.Closed)
                            {
                                Util.ToastShow("К сожалению в указанное время заведение не работает", ToastLength.Short, this);
                            }
                            else if (!dayHour.AllDay)
                            {
                                int time1 = dayHour.From;
                                int time2 = dayHour.To;

                                // Adding 1440 covers intervals that end after midnight. With From
                                // 600 (10:00) and To 1560 (02:00 the next day), an order at 01:00
                                // is 60 minutes: it fails the first test and passes the second as
                                // 1500.
                                double customOrderTimeMin = (customOrderTime - customOrderTime.Date).TotalMinutes;

                                //current
                                bool inIntervalTime = customOrderTimeMin >= time1 && customOrderTimeMin <= time2;

                                //next day
                                inIntervalTime = inIntervalTime || customOrderTimeMin + 1440 >= time1 && customOrderTimeMin + 1440 <= time2;

                                if (!inIntervalTime)
                                    Util.ToastShow("К сожалению в указанное время заведение не работает", ToastLength.Short, this);
                                else
                                    result = true;
                            }
                            else
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            // Without any opening hours data the order passes this check.
                            result = true;
                        }
                    }

                    // check custom check first
                    if (result && vCustomCheckFirst.Visibility == ViewStates.Visible && isCustomCheckFirst && UtilShared.IsNull(eCustomCheckFirst.Text))
                    {
                        result = false;
                        Util.ToastShow("Необходимо заполнить номер телефона друга, порекомендовавшего Вам GreenBowl", ToastLength.Short, this);
                        Overload.SetFocus(eCustomCheckFirst);
                    }
                    else if (result)
                    {
                        result = false;
                        // Reads the stored loyalty result. A non-empty Problem from the
                        // create-order check blocks sending and is shown in a dialog.
                        var loyality = DatabaseHelper.GetOrderLoyality(true)?.Response;
                        if (loyality?.CheckCreateOrderResult?.Problem != null && !string.IsNullOrEmpty(loyality.CheckCreateOrderResult.Problem))
                        {
                            OrderSendMessageShow(loyality?.CheckCreateOrderResult?.Problem);
                        }
                        else
                        {
                            // check select order time api duration
                            //***************************************
                            basketList = basketList ?? DatabaseHelper.GetBasketList();
                            basketList = basketList?.Where(b => (int)b.ItemType == (int)ItemTypeEnum.Product && b.Product?.OrderTimeAvailable?.Any() == true)?.OrderBy(b => b.Product.OrderTimeRejectMessage)?.ToList();
                            if (basketList?.Any() == true)
                            {
                                string message = string.Empty;
                                string messageCurrent = string.Empty;
                                bool isNewReject = false;
                                foreach (Basket basket in basketList)
                                {
                                    if ((int)basket.ItemType == (int)ItemTypeEnum.Product &&
                                        basket.Product?.OrderTimeAvailable?.Any() == true &&
                                        !basket.Product.IsOrderTimeAvailable(customOrderTime))
                                    {
                                        // A message containing {0} is filled with the product's
                                        // available time text, and it falls back to the raw
                                        // message if formatting throws.
                                        var messageVar = basket.Product.OrderTimeRejectMessage;
                                        if (!string.IsNullOrEmpty(basket.Product.OrderTimeRejectMessage) && basket.Product.OrderTimeRejectMessage.Contains("{0}"))
                                        {
                                            try
                                            {
                                                messageVar = UtilShared.ToFormat(basket.Product.OrderTimeRejectMessage, basket.Product.GetOrderTimeAvailableStr(customOrderTime));
                                            }
                                            catch
                                            {
                                                messageVar = basket.Product.OrderTimeRejectMessage;
                                            }
                                        }
                                        isNewReject = messageVar != messageCurrent;
                                        if (isNewReject)
                                        {
                                            message += $"{(!string.IsNullOrEmpty(message) ? ")\n\n" : "")}{messageVar}\n";
                                            messageCurrent = messageVar;
                                        }
                                        message += $"{(isNewReject ? "(" : ", ")}{basket.Product.Name}";
                                    }
                                }
                                if (!string.IsNullOrEmpty(message))
                                {
                                    message = $"{message})";
                                    OrderSendMessageShow(message);
                                }
                                else
                                {
                                    result = true;
                                }
                            }
                            else
                            {
                                result = true;
                            }
                            //***************************************
                            //end check select order time available

                            //check address
                            if (result && configExternal.CheckOrderAddressBeforeSend && !isSelfService && address != null)
                            {
                                ShowBusy();
                                try
                                {
                                    var response = await ApiDeliveryWorker.CheckAddressAsync(address);
                                    if (response != null && response?.ErrorCode > AppProcessErrorType.Success || response?.CheckResult == false)
                                    {
                                        OrderSendMessageShow(!string.IsNullOrEmpty(response.DisplayMessage) ? response.DisplayMessage : "Заказ не может быть доставлен по указанному адресу");
                                        result = false;
                                    }
                                    else
                                    {
                                        result = true;
                                    }
                                }
                                finally
                                {
                                    HideBusy();
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilds orderTypeList, hides the buttons of types not offered, selects a default type,
        /// and disables Next with a marker when no type remains.
        /// </summary>
        private void InitDeliveryTypeSwitcher()
        {
            orderTypeList.Clear();

            if (!configExternal.OrderTypeRequired)
            {
                // A configured type is offered only if orderTypeTagList is null or contains it.
                if (configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.Delivery && (orderTypeTagList == null || orderTypeTagList.Any(b => b == OrderTypeEnum.Delivery))))
                    orderTypeList.Add(OrderTypeEnum.Delivery);

                if (configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.SelfService && (orderTypeTagList == null || orderTypeTagList.Any(b => b == OrderTypeEnum.SelfService))))
                    orderTypeList.Add(OrderTypeEnum.SelfService);

                if (configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.SelfInside && (orderTypeTagList == null || orderTypeTagList.Any(b => b == OrderTypeEnum.SelfInside))))
                    orderTypeList.Add(OrderTypeEnum.SelfInside);


                // Types that no terminal in terminalList supports are removed. A null terminalList
                // skips this filter.
                if (terminalList != null)
                {
                    if (!terminalList.Any(x => x.OrderTypeList.Any(y => y == OrderTypeEnum.Delivery)))
                        orderTypeList.Remove(OrderTypeEnum.Delivery);

                    if (!terminalList.Any(x => x.OrderTypeList.Any(y => y == OrderTypeEnum.SelfService)))
                        orderTypeList.Remove(OrderTypeEnum.SelfService);

                    if (!terminalList.Any(x => x.OrderTypeList.Any(y => y == OrderTypeEnum.SelfInside)))
                        orderTypeList.Remove(OrderTypeEnum.SelfInside);

                }
            }
            else
            {
                // In required mode only the active type from settings is offered.
                orderTypeList.Add(AppSettings.OrderTypeActive);
            }

            if (!orderTypeList.Any(x => x == OrderTypeEnum.SelfInside))
                Overload.SetHidden(btnSelfInside);

            if (!orderTypeList.Any(x => x == OrderTypeEnum.SelfService))
                Overload.SetHidden(btnSelfService);

            if (!orderTypeList.Any(x => x == OrderTypeEnum.Delivery))
                Overload.SetHidden(btnDelivery);

            // Required mode selects the active type programmatically and hides the type switcher.
            if (configExternal.OrderTypeRequired)
            {
                if (AppSettings.OrderTypeActive == OrderTypeEnum.Delivery)
                {
                    btnDelivery_Click(btnDelivery, null);
                }
                else if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfService)
                {
                    btnSelfService_Click(btnSelfService, null);
                }
                else if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside)
                {
                    btnSelfInside_Click(btnSelfInside, null);
                }

                Overload.SetHidden(vDeliveryType);
            }
            else
            {
                // Default choice: SelfInside when it is the only type or config prefers it, then
                // Delivery, then SelfService. The handlers get e as null; btnDelivery_Click still
                // recalculates if it loads a saved address.
                if (orderTypeList.Any(x => x == OrderTypeEnum.SelfInside) && (orderTypeList.Count == 1 || configExternal.SelfServiceInsideDefaultValue))
                {
                    btnSelfInside_Click(btnSelfInside, null);
                }
                else if (orderTypeList.Any(x => x == OrderTypeEnum.Delivery))
                {
                    btnDelivery_Click(btnDelivery, null);
                }
                else if (orderTypeList.Any(x => x == OrderTypeEnum.SelfService))
                {
                    btnSelfService_Click(btnSelfService, null);
                }
                Overload.SetVisible(vDeliveryType);
            }

            // With no types at all, every type button is deselected, the marker is shown and Next
            // is disabled.
            if (!orderTypeList.Any())
            {
                Overload.SetVisible(lblIsSelfServiceOnlyMarker);
                btnDeliverySelected(false);
                btnSelfServiceSelected(false);
                btnSelfInsideSelected(false);
                Overload.SetEnabled(btnSendOrder, false);
            }
            else
            {
                Overload.SetHidden(lblIsSelfServiceOnlyMarker);
            }
        }

        /// <summary>
        /// Selecting delivery deselects the other two types. Hidden buttons are ignored, and the
        /// recursion stops because the deselect calls pass false.
        /// </summary>
        private void btnDeliverySelected(bool isSelected = true)
        {
            if (!Overload.IsVisible(btnDelivery)) return;
            
            btnDelivery.Checked = isSelected;
            Util.SetTextFont(isSelected, btnDelivery);

            if (isSelected)
            {
                btnSelfServiceSelected(false);
                btnSelfInsideSelected(false);
            }
        }

        /// <summary>
        /// Выбор самовывоза
        /// </summary>
        private void btnSelfServiceSelected(bool isSelected = true)
        {
            if (!Overload.IsVisible(btnSelfService)) return;

            btnSelfService.Checked = isSelected;
            Util.SetTextFont(isSelected, btnSelfService);

            if (isSelected)
            {
                btnDeliverySelected(false);
                btnSelfInsideSelected(false);
            }
        }

        /// <summary>
        /// Выбор в заведении
        /// </summary>
        private void btnSelfInsideSelected(bool isSelected = true)
        {
            if (!Overload.IsVisible(btnSelfInside)) return;

            btnSelfInside.Checked = isSelected;
            Util.SetTextFont(isSelected, btnSelfInside);

            if (isSelected)
            {
                btnDeliverySelected(false);
                btnSelfServiceSelected(false);
            }
        }

        /// <summary>
        /// Fixed-time mode: the time and date buttons are shown only as information and are
        /// disabled. OrderDateTimeCalcHidden hides them together with their icons.
        /// </summary>
        private void btnTimeNowSelected(bool isSelected = true)
        {
            if (!Overload.IsVisible(btnTimeNow)) return;
            
            btnTimeNow.Checked = isSelected;

            // Deselecting manual first runs btnTimeManualSelected(false), which enables the
            // buttons. The lines below then disable them again, so this order must stay.
            if (isSelected)
                btnTimeManualSelected(false);

            Util.SetTextFont(isSelected, btnTimeNow);
            Util.SetTextFont(!isSelected, btnTimeManual);

            btnTime.Enabled = btnDate.Enabled = false;
            btnDate.Alpha = 1;

            btnTime.Visibility = !configExternal.OrderDateTimeCalcHidden ? ViewStates.Visible : ViewStates.Gone;
            btnDate.Visibility = imgDate.Visibility = imgTime.Visibility = btnTime.Visibility;
        }

        /// <summary>
        /// Manual mode: time is always editable, but the date only when orderDateIsChange allows
        /// it. btnTimeNowSelected(false) runs first and disables both, then they are enabled here.
        /// </summary>
        private void btnTimeManualSelected(bool isSelected = true)
        {
            if (!Overload.IsVisible(btnTimeManual)) return;
            
            btnTimeManual.Checked = isSelected;

            if (isSelected)
                btnTimeNowSelected(false);

            Util.SetTextFont(isSelected, btnTimeManual);
            Util.SetTextFont(!isSelected, btnTimeNow);

            btnTime.Enabled = true;
            btnDate.Enabled = orderDateIsChange;
            btnTime.Visibility = btnDate.Visibility = imgDate.Visibility = imgTime.Visibility = ViewStates.Visible;
        }

        private void SetFormTitle(string title)
        {
            Overload.SetText(lblTitle, title);
        }

        /// <summary>
        /// Opens the saved address list with the current address serialized, or the street list
        /// when saving addresses is disabled. Both use request code 0 and report back through
        /// ResultFromActivity.
        /// </summary>
        private void btnAddress_Click(object sender, EventArgs e)
        {
            if (!AppConfig.External.SaveAddressDisable)
            {
                Intent intent = new Intent(this, typeof(AddressListForm));
                if (address != null)
                    intent.PutExtra("paramInAddress", UtilShared.Serialized(address));
                
                StartActivityForResult(intent, 0);
                OverridePendingTransition(2130771983, 2130771980);
            }
            else
            {
                StartActivityForResult(typeof(StreetListForm), 0);
            }
            OverridePendingTransition(2130771983, 2130771980);
        }

        /// <summary>
        /// Show terminal selection form
        /// </summary>
        private void btnTerminal_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(TerminalListForm));
            
            if (Overload.IsVisible(vAddress))
            {
                intent.PutExtra("paramCaption", "Откуда привезти");
                intent.PutExtra("paramIsSelfService", false);
            }
            else
            {
                intent.PutExtra("paramCaption", defTerminalCaption);
                intent.PutExtra("paramIsSelfService", true);
            }
            if (isSelfInside)
            {
                intent.PutExtra("paramOrderType", (int)OrderTypeEnum.SelfInside);
            }
            else if (isSelfService)
            {
                intent.PutExtra("paramOrderType", (int)OrderTypeEnum.SelfService);
            }
            else
            {
                intent.PutExtra("paramOrderType", (int)OrderTypeEnum.Delivery);
            }
            intent.PutExtra("paramDepartmentId", AppSettings.DepartmentIdActive.ToString());
            StartActivityForResult(intent, 0);
            
            OverridePendingTransition(2130771983, 2130771980);
        }

        /// <summary>
        /// Does nothing unless manual time is on. OK passes the picked time to btnTime_Change;
        /// clear resets to the default earliest time.
        /// </summary>
        private void btnTime_Click(object sender, EventArgs e)
        {
            if (!isManualDeliveryDate)
                return;

            void dialog_OnClear() => btnTimeOrDate_Clear();

            PopupOrderTimeDialog dialogOrderTime = new PopupOrderTimeDialog("Отмена", "Сейчас", customOrderTime);
            dialogOrderTime.OnOk -= btnTime_Change;
            dialogOrderTime.OnOk += btnTime_Change;
            dialogOrderTime.OnClear -= dialog_OnClear;
            dialogOrderTime.OnClear += dialog_OnClear;
            dialogOrderTime.Show(this);
        }

        /// <summary>
        /// Same as the time dialog, with past dates blocked through MinDate set to today.
        /// </summary>
        private void btnDate_Click(object sender, EventArgs e)
        {
            if (!isManualDeliveryDate)
                return;

            void dialog_OnClear()
            {
                btnTimeOrDate_Clear();
            }
            PopupOrderDateDialog dialogOrderDate = new PopupOrderDateDialog("Отмена", "Сейчас", customOrderTime);
            dialogOrderDate.OnOk -= btnDate_Change;
            dialogOrderDate.OnOk += btnDate_Change;
            dialogOrderDate.OnClear -= dialog_OnClear;
            dialogOrderDate.OnClear += dialog_OnClear;
            dialogOrderDate.MinDate = DateTime.Now.Date;
            dialogOrderDate.Show(this);
        }       

        /// <summary>
        /// "Да" moves the time to the minimum while keeping the current lead time. "Нет" only
        /// closes, and CheckForm has already returned false, so the user presses Next again.
        /// </summary>
        private void DialogMinTimeShow(string message)
        {
            void dialog_OkClick()
            {
                btnTimeOrDate_Clear(orderDurationInMinutes);
            }

            var dialog = new PopupSimpleDialog("Оформление", message, "Да", "Нет");
            dialog.OkClick -= dialog_OkClick;
            dialog.OkClick += dialog_OkClick;
            dialog.Cancelable = false;
            dialog.Show(this);
        }

        /// <summary>
        /// Opens the configured delivery info link in an external viewer, and shows a toast when it
        /// cannot be parsed or opened.
        /// </summary>
        private void btnDeliveryInfo_Click(object sender, EventArgs e)
        {
            if (UtilShared.IsNull(AppConfig.External.DeliveryInfoUrl)) return;

            try
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse(AppConfig.External.DeliveryInfoUrl);
                Intent intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            }
            catch
            {
                Util.ToastShow("Не удается открыть ссылку", ToastLength.Short, this);
            }
        }

        /// <summary>
        /// Packs the checkout state into extras for the pay form and starts it with request code 0.
        /// The terminal extra is written only when one is selected, while paramIsTerminal always
        /// says whether it exists.
        /// </summary>
        private void ShowOrderCheckoutPayForm(object sender)
        {
            var intent = new Intent(this, typeof(OrderCheckoutPayForm));
            intent.PutExtra("paramIsSelfService", isSelfService);
            intent.PutExtra("paramPhone", ePhone.Text);
            intent.PutExtra("paramName", eName.Text.Trim());
            if (!isSelfService)
            {
                intent.PutExtra("paramAddress", UtilShared.Serialized(address));
                if (terminal != null)
                    intent.PutExtra("paramTerminal", UtilShared.Serialized(terminal));
                intent.PutExtra("paramIsTerminal", terminal != null);
            }
            else
            {
                if (terminalSelfService != null)
                    intent.PutExtra("paramTerminal", UtilShared.Serialized(terminalSelfService));
                intent.PutExtra("paramIsTerminal", terminalSelfService != null);
            }

            intent.PutExtra("paramComment", comm);
            intent.PutExtra("paramPersonsCount", person);

            intent.PutExtra("paramIsManualDeliveryDate", isManualDeliveryDate);

            // Without manual time the delivery date is recomputed at this moment. The en-US
            // culture gives a date string that does not depend on the device culture.
            DateTime deliveryDate = isManualDeliveryDate ? customOrderTime : UtilShared.RoundTo5Minute(DateTime.Now.AddMinutes(orderDurationInMinutes));
            intent.PutExtra("paramDeliveryDate", deliveryDate.ToString(new CultureInfo("en-US")));

            intent.PutExtra("paramDeliveryServiceProduct", JsonConvert.SerializeObject(deliveryServiceProduct));
            intent.PutExtra("paramServiceFeeProduct", JsonConvert.SerializeObject(serviceFeeProduct));

            // paramSum is sum minus discount minus the promo discount plus the delivery price; for
            // example 1000 - 100 - 50 + 200 = 1050. The service fee travels separately as
            // paramServiceFeeProduct.
            intent.PutExtra("paramSum", Convert.ToDouble(this.sum - discount - (discountPromocode ?? decimal.Zero) + (deliveryServiceProduct?.ProductSum ?? decimal.Zero)));

            intent.PutExtra("paramPromocodeApplied", discountPromocode != null);

            // Google Pay extras are added only when the device is ready and both gateway and
            // merchant id came from the loyalty result.
            if (isReadyToGooglePay && UtilShared.IsNotNull(googlePayGateway) && UtilShared.IsNotNull(googlePayMerchantId))
            {
                intent.PutExtra("paramGooglePayGateway", googlePayGateway);
                intent.PutExtra("paramGooglePayMerchantId", googlePayMerchantId);
                intent.PutExtra("paramOnlinePayTest", onlinePayTest);
            }
            intent.PutExtra("paramOnlinePaySubtypeAvailableList", UtilShared.Serialized(onlinePaySubtypeAvailableList));

            intent.PutExtra("paramCheckinResult", UtilShared.Serialized(checkinResult));

            intent.PutExtra("paramNoCall", isNoCall);
            intent.PutExtra("paramIsSelfInside", isSelfInside);
            if (vContactless.Visibility == ViewStates.Visible && isContactless)
                intent.PutExtra("paramContactlessDescription", string.IsNullOrEmpty(Overload.GetText(eContactless)?.Trim()) ? "Бесконтактная доставка" : Overload.GetText(eContactless));

            if (vBookTable.Visibility == ViewStates.Visible && UtilShared.IsNotNull(Overload.GetText(eBookTable)))
                intent.PutExtra("paramBookTable", Overload.GetText(eBookTable)?.Trim());

            if (vCustomCheckFirst.Visibility == ViewStates.Visible && isCustomCheckFirst)
                intent.PutExtra("paramCustomCheckFirst", eCustomCheckFirst.Text);
            if (vCustomCheckSecond.Visibility == ViewStates.Visible && isCustomCheckSecond)
                intent.PutExtra("paramCustomCheckSecond", isCustomCheckSecond.ToString());

            StartActivityForResult(intent, 0);
            OverridePendingTransition(2130771983, 2130771980);
        }

        private void ScrollGoDown()
        {
        }

        /// <summary>
        /// Handles only Ok results with data. Code 1 is the contact picker; every other code is
        /// routed by the ResultFromActivity extra from address, terminal or street screens.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok && data != null)
            {
                if (requestCode == 1)
                {
                    var uri = data.Data;
                    // The first row of the picked contact gives the phone number for the first
                    // custom check field.
                    ICursor c = ContentResolver.Query(uri, null, null, null, null);
                    if (c != null && c.Count > 0)
                    {
                        c.MoveToFirst();
                        string phonenomber = c.GetString(c.GetColumnIndexOrThrow(ContactsContract.CommonDataKinds.Phone.Number));
                        eCustomCheckFirst.Text = phonenomber;
                    }
                }
                else
                {
                    string sparam;
                    string resultFromActivity = data.GetStringExtra("ResultFromActivity");
                    if (resultFromActivity == "Address" || resultFromActivity == "AddressList")
                    {
                        sparam = data.GetStringExtra("paramAddress") ?? string.Empty;
                        Address addr;
                        // Deserialization or update errors for the address are swallowed, leaving
                        // the previous address in place.
                        try
                        {
                            addr = JsonConvert.DeserializeObject<Address>(sparam);
                            UpdateAddress(addr);
                        }
                        catch { }
                    }
                    else
                    {
                        if (resultFromActivity == "TerminalList")
                        {
                            sparam = data.GetStringExtra("paramTerminal") ?? string.Empty;
                            DeliveryTerminal term;
                            // On terminal parse failure the method returns before scrolling; on
                            // success the view scrolls to the bottom.
                            try
                            {
                                term = JsonConvert.DeserializeObject<DeliveryTerminal>(sparam);
                                UpdateTerminal(term);
                            }
                            catch { return; }
                            svMain.SmoothScrollTo(0, svMain.Height);
                        }
                        else
                        {
                            if (resultFromActivity == "StreetList")
                            {
                                // Street selection builds a new address from the city fields in
                                // settings plus the street id and name. A missing street id
                                // aborts.
                                sparam = data.GetStringExtra("paramStreetId") ?? string.Empty;
                                if (UtilShared.IsNull(sparam))
                                    return;

                                Guid streetId = new Guid(sparam);
                                sparam = data.GetStringExtra("paramStreetName") ?? string.Empty;
                                Address addr = new Address();
                                addr.CityId = AppSettings.CityId;
                                addr.City = AppSettings.CityName;
                                addr.CityAlias = AppSettings.CityAlias;
                                addr.StreetId = streetId;
                                addr.Street = sparam;

                                try
                                {
                                    UpdateAddress(addr);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the static reference, finishes the activity and plays the exit animation.
        /// </summary>
        public void CloseForm()
        {
            self = null;

            Finish();
            OverridePendingTransition(0, 2130771985);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // OnResumeForm replays events missed while the screen was stopped.
            OnResumeForm();
        }

        protected override void OnStop()
        {
            base.OnStop();

            OnStopForm();
        }

        protected override void OnPause()
        {
            base.OnPause();

            // The comment draft is saved only while the basket is not empty, and OnCreateView
            // restores it into the field.
            if (eComm != null && DatabaseHelper.GetBasketCount() > 0)
                AppSettings.OrderComment = Overload.GetText(eComm);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            OverridePendingTransition(0, 2130771985);
        }

        ///////////////////////////
        // promo code event
        ///////////////////////////
        string promoCode;
        /// <summary>
        /// Shows a non-cancelable promo dialog prefilled with the current code. OK passes the
        /// trimmed value to UpdatePromoCode.
        /// </summary>
        void ChangePromoCode(object sender, EventArgs e)
        {
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            PopupPromoCodeDialog dialog = new PopupPromoCodeDialog("Промокод", promoCode, "Отмена");
            dialog.OnOk += (value) => { UpdatePromoCode(value.Trim()); };
            dialog.Cancelable = false;
            dialog.Show(ft, "dialog fragment");
        }

        /// <summary>
        /// Runs on the UI thread. The button is hidden unless both the bonus system and promo codes
        /// are enabled, and an empty code shows the default caption.
        /// </summary>
        void SetPromoCodeButton(string text)
        {
            RunOnUiThread(() =>
            {
                if (!AppSettings.BonusSystem.IsActive || !isPromocodeAvailable)
                {
                    Overload.SetHidden(btnPromoCode);
                    return;
                }

                Overload.SetVisible(btnPromoCode, isPromocodeAvailable && AppSettings.BonusSystem.IsActive);
                Overload.SetText(btnPromoCode, text == string.Empty ? "Промокод".ToUpper() : text);
            });
        }

        /// <summary>
        /// Busy overlay for the server address check in CheckForm.
        /// </summary>
        void ShowBusy()
        {
            Overload.StartProgressBar(pbBusy);
            Overload.SetVisible(vBusy);
        }

        void HideBusy()
        {
            Overload.SetHidden(vBusy);
            Overload.StopProgressBar(pbBusy);
        }

        /// <summary>
        /// Set after the nomenclature warning has been shown once, so later Next presses skip it.
        /// </summary>
        bool isShowNomenclatureRevisionWarning;

        /// <summary>
        /// Подписаться на собыите
        /// </summary>
        private void SubscribeEvent()
        {
            //подписка на новые события, выбранного заведения
            UnSubscribeEvent();
            AppDelegate.Sender.OnChangeOrderLoyality += UpdateLoyalityIfNeeded;
            AppDelegate.Sender.OnChangeProfile += UpdateProfileIfNeeded;

            isFormVisible = true;
        }

        /// <summary>
        /// Отписаться от собыите
        /// </summary>
        private void UnSubscribeEvent()
        {
            //отпись от событий
            AppDelegate.Sender.OnChangeOrderLoyality -= UpdateLoyalityIfNeeded;
            AppDelegate.Sender.OnChangeProfile -= UpdateProfileIfNeeded;
        }

        /// <summary>
        /// Если форма активна, тогда обновляем, а в противном случае мы делаем инфу о том, что форма должна обновиться
        /// </summary>
        private void UpdateLoyalityIfNeeded(CheckinAndCheckCreateOrderResult loyality)
        {
            if (isFormVisible)
            {
                RunOnUiThread(() => UpdateLoyality(loyality));
            }
            isUpdateLoyality = !isFormVisible;
        }

        /// <summary>
        /// Если форма активна, тогда обновляем, а в противном случае мы делаем инфу о том, что форма должна обновиться
        /// </summary>
        private void UpdateProfileIfNeeded()
        {
            if (isFormVisible)
            {
                RunOnUiThread(() => UpdateProfile());
            }
            isUpdateProfile = !isFormVisible;
        }

        /// <summary>
        /// Вызывается когда вернулись на форму
        /// </summary>
        private void OnResumeForm()
        {
            if (isFormVisible)
                return;

            //форму открыли
            isFormVisible = true;

            //проверяем надо ли обновить информацию по лояльности
            if (isUpdateLoyality)
            {
                UpdateLoyalityIfNeeded(null);
            }

            //проверяем надо ли обновить информацию по профайлу
            if (isUpdateProfile)
            {
                UpdateProfileIfNeeded();
            }
        }

        /// <summary>
        /// Вызывается когда форму закрыли, потому что перешли на другую
        /// </summary>
        private void OnStopForm()
        {
            //форму закрыли
            isFormVisible = false;
        }

        /// <summary>
        /// Первоначальная настройка формы
        /// </summary>
        private void OnCreateView()
        {
            //нужно для мульти терминалов
            if (AppSettings.TerminalIdActiveList != null)
                terminalList = DatabaseHelper.GetTerminalList(null, Guid.Empty)?.Join(AppSettings.TerminalIdActiveList, ta => ta.Id, t => t, (ta, t) => ta).ToList();

            // Date changes are allowed only if config allows them and at least one loaded terminal
            // does too.
            orderDateIsChange = configExternal.OrderDateIsChange;
            if (terminalList != null && !terminalList.Any(x => x.OrderDateIsChange)) orderDateIsChange = false;

            //subscribe
            SubscribeEvent();

            imgCaptionBG.Visibility = AppConfig.CaptionImageBG ? ViewStates.Visible : ViewStates.Gone;

            SetFormTitle(UtilShared.ToUpper("Оформление", AppConfig.CaptionTextUpper));
            btnPromoCode.Text = "Промокод".ToUpper();
            btnSendOrder.Text = "Далее".ToUpper();

            eName.Hint = "Имя*";
            ePhone.Hint = "+7***********";
            lblIsSelfServiceOnlyMarker.Text = "Отсутствуют доступные типы заказа";

            lblAddressCaption.Text = AppConfig.FieldCaptionTextUpper ? "Адрес доставки".ToUpper() : "Адрес доставки";
            btnDeliveryInfo.Text = "Информация о доставке";
            lblAddressName.Text = "Адрес не выбран";
            lblAddressDetail.Text = "Нажмите для выбора адреса";

            defTerminalCaption = "Где забрать";
            lblTerminalCaption.Text = AppConfig.FieldCaptionTextUpper ? defTerminalCaption.ToUpper() : defTerminalCaption;
            lblTerminalName.Text = "Точка самовывоза не выбрана";
            defTerminalName = lblTerminalName.Text;
            lblTerminalDetail.Text = "Нажмите для выбора точки самовывоза";
            defTerminalDetail = lblTerminalDetail.Text;

            lblCustomCheckFirst.Text = "GreenBowl мне порекомендовал друг";
            eCustomCheckFirst.Hint = "Телефон*";

            lblCustomCheckSecond.Text = "Мне нужен комплект столовых приборов";

            lblContactless.Text = "Бесконтактная доставка";
            eContactless.Hint = "Укажите где оставить (не обязательно)";

            btnTime.Text = "Сейчас";
            btnDate.Text = "Сегодня";

            lblPersonCaption.Text = "Сколько вас";
            lblBookTableCaption.Text = AppConfig.FieldCaptionTextUpper ? "№ стола".ToUpper() : "№ стола";

            lblCommentCaption.Text = "Комментарий";
            lblNoCall.Text = "Не перезванивать";

            lblSumTitle.Text = "Сумма заказа";
            lblSumDiscountTitle.Text = "Скидка".ToLower();
            lblSumDiscountPromocodeTitle.Text = "Промокод".ToLower();
            lblSumDeliveryTitle.Text = "Стоимость доставки";
            lblSumPayTitle.Text = "Итого к оплате".ToUpper();
            btnUpdateLoyality.Text = "Обновить".ToUpper();

            Util.SetTextFont(AppConfig.FontSizeMedium, lblSumTitle, lblSumWithDiscount);
            Util.SetTextFont(AppConfig.FontSizeSmall, lblSumDeliveryTitle, lblSumDelivery);
            Util.SetTextFont(AppConfig.FontSizeListItemDesc, lblSumDiscountTitle, lblSumDiscount, lblSumDiscountPromocodeTitle, lblSumDiscountPromocode, lblServiceFeeTitle, lblServiceFee);
            Util.SetTextFont(AppConfig.FontSizeSmall, btnDeliveryInfo);
            Util.SetTextFontBold(AppConfig.FontSizeMedium, lblSumPayTitle, lblSumPay);
            Util.SetTextFont(AppConfig.FontSizeButtonListCell, btnUpdateLoyality, btnPromoCode);

            Util.SetTextColor(AppColor.FormText, lblSumTitle);
            Util.SetTextColor(AppColor.Discount, new[] { lblSumWithDiscount, lblSumDiscountTitle, lblSumDiscount });
            Util.SetTextColor(Util.IsTransparent(AppColor.DiscountByPromocode) ? AppColor.Discount : AppColor.DiscountByPromocode, lblSumDiscountPromocodeTitle, lblSumDiscountPromocode);
            Util.SetTextColor(AppColor.FormText, new[] { lblServiceFeeTitle, lblServiceFee, lblSumDeliveryTitle, lblSumDelivery, lblSumPayTitle, lblSumPay });

            lblSumDelivery.Visibility = ViewStates.Gone;
            lblServiceFee.Visibility = ViewStates.Gone;

            btnDeliveryInfo.Visibility = UtilShared.IsNotNull(configExternal.DeliveryInfoUrl) ? ViewStates.Visible : ViewStates.Gone;

            // Recipient name and phone start from the owner's saved values; a missing phone starts
            // with the country prefix.
            if (UtilShared.IsNotNull(AppSettings.OwnerName))
                eName.Text = AppSettings.OwnerName;

            if (UtilShared.IsNotNull(AppSettings.OwnerPhone))
                ePhone.Text = AppSettings.OwnerPhone;
            else
                ePhone.Text = "+7";

            eComm.Text = AppSettings.OrderComment;

            vTime.Visibility = !configExternal.OrderDateTimeHidden ? ViewStates.Visible : ViewStates.Gone;
            vNoCall.Visibility = !configExternal.NoCallLayoutHidden ? ViewStates.Visible : ViewStates.Gone;

            isNoCall = configExternal.NoCallLayoutDefault;
            if (vNoCall.Visibility == ViewStates.Visible)
                imgNoCall.SetImageResource(isNoCall ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);

            // Lead time is the delivery maximum when no type is active. Otherwise it is the stored
            // loyalty restriction's duration, or the maximum if that is missing.
            orderDurationInMinutes = AppSettings.OrderTypeActive == OrderTypeEnum.None
                ? AppSettings.DeliveryDurationInMinuteMax
                : DatabaseHelper.GetOrderLoyality(true)?.Response?.CheckCreateOrderResult?.DeliveryRestriction?.DeliveryDurationInMinutes ?? AppSettings.DeliveryDurationInMinuteMax;
            customOrderTime = UtilShared.RoundTo5Minute(DateTime.Now.AddMinutes(orderDurationInMinutes));

            lblIsSelfServiceOnlyMarker.Visibility = ViewStates.Gone;

            InitDeliveryTypeSwitcher();

            // In required mode the address button stays usable only without an active type or a
            // saved address, and the terminal button only without an active type. The arrows and
            // hint lines follow the enabled state.
            if (configExternal.OrderTypeRequired)
            {
                btnAddress.Enabled = AppSettings.OrderTypeActive == OrderTypeEnum.None || AppSettings.AddressId == Guid.Empty || UtilShared.IsNull(AppSettings.AddressName);
                btnTerminal.Enabled = AppSettings.OrderTypeActive == OrderTypeEnum.None;

                imgAddress.Visibility = btnAddress.Enabled ? ViewStates.Visible : ViewStates.Gone;
                Overload.SetVisible(lblAddressDetail, Overload.IsVisible(imgAddress), false);

                imgTerminal.Visibility = btnTerminal.Enabled ? ViewStates.Visible : ViewStates.Gone;
                Overload.SetVisible(lblTerminalDetail, Overload.IsVisible(imgTerminal), false);
            }

            llPerson.Visibility = !configExternal.PersonCountHidden ? ViewStates.Visible : ViewStates.Gone;

            // Person count starts at 1, so minus starts disabled and plus enabled.
            btnMinus.Enabled = person > 1;
            btnPlus.Enabled = person < 30;

            // The first custom check block starts hidden together with its phone field and contact
            // button.
            vCustomCheckFirst.Visibility = ViewStates.Gone;
            eCustomCheckFirst.Visibility = ViewStates.Gone;
            btnShowContactList.Visibility = eCustomCheckFirst.Visibility == ViewStates.Visible ? ViewStates.Visible : ViewStates.Gone;

            // The second custom check shows when config makes it visible, and its tick starts from
            // the config default.
            vCustomCheckSecond.Visibility = configExternal.NeedCutleryVisible ? ViewStates.Visible : ViewStates.Gone;

            isCustomCheckSecond = configExternal.NeedCutleryDefault;

            if (vCustomCheckFirst.Visibility == ViewStates.Visible)
                imgCustomCheckFirst.SetImageResource(Util.ResourceCheckButtonOff);
            if (vCustomCheckSecond.Visibility == ViewStates.Visible)
                imgCustomCheckSecond.SetImageResource(isCustomCheckSecond ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);

            // Contactless delivery is offered only when Delivery is among the types and config
            // does not hide it.
            vContactless.Visibility = orderTypeList.Any(x => x == OrderTypeEnum.Delivery) && !configExternal.ContactlessDeliveryHidden ? ViewStates.Visible : ViewStates.Gone;
            eContactless.Visibility = ViewStates.Gone;

            decimalPlaces = configExternal.BonusDecimalPlaces;

            // Initial sum display from the current calculation status, with no fresh result passed
            // in.
            UpdateLoyality(null);

            if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListCheckoutOrder)
                Metrica.EventCheckoutOrder(AppSettings.OwnerPhone, sum);
        }

        /// <summary>
        /// Обновление бонусов
        /// </summary>
        private void UpdateLoyality(CheckinAndCheckCreateOrderResult loyality)
        {
            AppProcessStatusType? status = AppDelegate.Sender?.CalculateOrderLoyalityStatus;

            //очищаем всю информацию
            Overload.SetHidden(lblSumTitle);
            Overload.SetHidden(lblSum);
            Overload.SetHidden(lblSumWithDiscount);

            Overload.SetHidden(lblSumDeliveryTitle);
            Overload.SetHidden(lblSumDelivery);

            Overload.SetHidden(lblSumDiscountTitle);
            Overload.SetHidden(lblSumDiscount);

            Overload.SetHidden(lblSumDiscountPromocodeTitle);
            Overload.SetHidden(lblSumDiscountPromocode);

            Overload.SetHidden(lblServiceFeeTitle);
            Overload.SetHidden(lblServiceFee);

            Overload.SetVisible(lblSumPayTitle);

            googlePayGateway = null;
            googlePayMerchantId = null;

            //отбражение промокода в active-layout
            promoCode = AppSettings.PromoCode;

            Overload.SetHidden(btnPromoCode);
            checkinResult = null;
            discount = 0;
            deliveryServiceProduct = null;
            serviceFeeProduct = null;
            discountPromocode = null;

            if (status != null)
            {
                switch (status)
                {
                    case AppProcessStatusType.Processing:

                        //обработка
                        Overload.SetColor(pbUpdateLoyality, AppColor.FormText);
                        Overload.StartProgressBar(pbUpdateLoyality);
                        Overload.SetVisible(pbUpdateLoyality);
                        Overload.SetHidden(lblSumPay);
                        Overload.SetHidden(btnUpdateLoyality);

                        Overload.SetVisible(pbUpdateLoyality);
                        btnSendOrder.Alpha = 0.5f;
                        Overload.SetEnabled(btnSendOrder, false);

                        break;

                    case AppProcessStatusType.Success:
                    case AppProcessStatusType.Error:

                        Overload.StopProgressBar(pbUpdateLoyality);
                        Overload.SetHidden(pbUpdateLoyality);

                        // The basket sum is reread from the database each time, and the passed
                        // result or the stored one supplies the adjustments.
                        sum = DatabaseHelper.GetBasketSum();

                        //with discount
                        if (loyality == null)
                            loyality = DatabaseHelper.GetOrderLoyality(true)?.Response;

                        if (loyality != null && loyality.CheckinResult != null)
                        {
                            // Discounts are rounded down to decimalPlaces; for example, 12.345
                            // with 2 places becomes 12.34.
                            discount = UtilShared.RoundFloor(loyality.CheckinResult.DiscountSum, decimalPlaces);

                            // The promo discount counts only when the check-in result carries a
                            // promo code. Otherwise it is null, and a code still stored in
                            // settings is then shown as not found.
                            if (UtilShared.IsNotNull(loyality.CheckinResult.PromoCode))
                                discountPromocode = UtilShared.RoundFloor(loyality.CheckinResult.DiscountSumByPromoCode, decimalPlaces);
                            else
                                discountPromocode = null;

                            checkinResult = loyality.CheckinResult;

                            lblSumDiscount.Visibility = discount > 0 ? ViewStates.Visible : ViewStates.Gone;
                            lblSumDiscount.Text = "-" + discount.ToCurrencyStr(true);
                            Overload.SetVisible(lblSumDiscountTitle, Overload.IsVisible(lblSumDiscount));

                            if (UtilShared.IsNotNull(AppSettings.PromoCode))
                            {
                                if (discountPromocode != null)
                                {
                                    Overload.SetVisible(lblSumDiscountPromocodeTitle);
                                    Overload.SetText(lblSumDiscountPromocodeTitle, "Промокод".ToLower());
                                    Overload.SetVisible(lblSumDiscountPromocode, Overload.IsVisible(lblSumDiscountPromocodeTitle));
                                    Overload.SetText(lblSumDiscountPromocode, $"{(discountPromocode > 0 ? "-" : "")}{((decimal)discountPromocode).ToCurrencyStr(true)}");
                                }
                                else
                                {
                                    Overload.SetVisible(lblSumDiscountPromocodeTitle);
                                    Overload.SetText(lblSumDiscountPromocodeTitle, "Промокод не найден".ToLower());
                                    Overload.SetHidden(lblSumDiscountPromocode);
                                }
                            }
                            else
                            {
                                Overload.SetHidden(lblSumDiscountPromocodeTitle);
                                Overload.SetHidden(lblSumDiscountPromocode);
                            }
                        }

                        // DeliveryServiceProduct

                        if (loyality?.CheckCreateOrderResult?.DeliveryServiceProductInfo != null && loyality.CheckCreateOrderResult.DeliveryServiceProductInfo.ProductSum > 0)
                        {
                            deliveryServiceProduct = loyality.CheckCreateOrderResult.DeliveryServiceProductInfo;

                            lblSumDelivery.Visibility = deliveryServiceProduct.ProductSum > 0 ? ViewStates.Visible : ViewStates.Gone;
                            Overload.SetVisible(lblSumDeliveryTitle, Overload.IsVisible(lblSumDelivery));
                            lblSumDelivery.Text = deliveryServiceProduct.ProductSum.ToCurrencyStr(true);
                        }

                        if (loyality?.CheckCreateOrderResult?.ServiceFeeProductInfo?.ProductSum > 0)
                        {
                            serviceFeeProduct = loyality?.CheckCreateOrderResult?.ServiceFeeProductInfo;

                            lblServiceFee.Visibility = loyality.CheckCreateOrderResult.ServiceFeeProductInfo.ProductSum > 0 ? ViewStates.Visible : ViewStates.Gone;
                            Overload.SetVisible(lblServiceFeeTitle, Overload.IsVisible(lblServiceFee));
                            lblServiceFee.Text = loyality.CheckCreateOrderResult.ServiceFeeProductInfo.ProductSum.ToCurrencyStr(true);
                            lblServiceFeeTitle.Text = loyality.CheckCreateOrderResult.ServiceFeeProductInfo.ProductName;
                        }

                        // DeliveryServiceProduct
                        // end

                        if (loyality?.CheckCreateOrderResult?.DeliveryRestriction?.DeliveryTerminalId != null)
                        {
                            if (!isSelfService)
                                terminal = terminalList?.Find(x => x.Id == loyality.CheckCreateOrderResult.DeliveryRestriction.DeliveryTerminalId);
                        }
                        else
                        {
                            if (!isSelfService)
                                terminal = configExternal.CheckoutOrderShowAlwaysDeliveryTerminal ? terminalSelfService : null;
                        }

                        // The lead time follows the server restriction when present, or the
                        // maximum for the current mode.
                        if (loyality?.CheckCreateOrderResult?.DeliveryRestriction != null)
                            orderDurationInMinutes = loyality.CheckCreateOrderResult.DeliveryRestriction.DeliveryDurationInMinutes;
                        else
                            orderDurationInMinutes = isSelfService ? AppSettings.SelfServiceDurationInMinuteMax : AppSettings.DeliveryDurationInMinuteMax;

                        lblCheckCreateMessage.Visibility = ViewStates.Gone;

                        googlePayGateway = loyality?.CheckCreateOrderResult?.GooglePayGateway;
                        googlePayMerchantId = loyality?.CheckCreateOrderResult?.GooglePayMerchantId;

                        onlinePaySubtypeAvailableList = loyality?.CheckCreateOrderResult?.OnlinePaySubtypeAvailableList;

                        onlinePayTest = loyality?.CheckCreateOrderResult?.OnlinePayTest == true;

                        // In fixed-time mode the time buttons and customOrderTime follow the newly
                        // computed earliest time. The date shows "Сегодня" or an explicit date.
                        if (!isManualDeliveryDate)
                        {
                            DateTime orderTime = UtilShared.RoundTo5Minute(DateTime.Now.AddMinutes(orderDurationInMinutes));
                            btnDate.Text = orderTime.Date > DateTime.Now.Date ? orderTime.Date.ToString("dd.MM.yyyy") : "Сегодня";
                            btnTime.Text = orderTime.ToString("HH:mm");
                            customOrderTime = orderTime;
                        }

                        // The undiscounted sum line shows only when there is a discount, a promo
                        // line or a delivery price.
                        lblSumWithDiscount.Visibility = discount > 0 || Overload.IsVisible(lblSumDiscountPromocodeTitle) || (deliveryServiceProduct?.ProductSum ?? 0) > 0 ? ViewStates.Visible : ViewStates.Gone;
                        lblSumWithDiscount.Text = sum.ToCurrencyStr(true);
                        Util.SetTextColor(AppColor.Gray, lblSumTitle, lblSumWithDiscount);
                        lblSumTitle.Visibility = lblSumWithDiscount.Visibility;

                        lblSum.Visibility = ViewStates.Gone;

                        Overload.SetVisible(lblSumPay);
                        // Payable total is sum minus discount minus promo plus delivery plus
                        // service fee; for example 1000 - 100 - 50 + 200 + 30 = 1080.
                        lblSumPay.Text = (sum - discount - (discountPromocode ?? 0) + (deliveryServiceProduct?.ProductSum ?? 0) + (serviceFeeProduct?.ProductSum ?? 0)).ToCurrencyStr(true);

                        Overload.SetVisible(btnUpdateLoyality, status == AppProcessStatusType.Error);

                        btnSendOrder.Alpha = 1;
                        Overload.SetEnabled(btnSendOrder, true);

                        break;
                }
            }

            // The promo button is refreshed on every call, even when no status is available.
            SetPromoCodeButton(promoCode);
        }

        /// <summary>
        /// Refreshes the name from settings. The profile button is shown only while the bonus
        /// system is active.
        /// </summary>
        private void UpdateProfile()
        {
            Overload.SetText(eName, AppSettings.OwnerName);

            if (AppSettings.BonusSystem.IsActive == false)
            {
                Overload.SetHidden(btnProfile);
                return;
            }

            Overload.SetVisible(btnProfile, AppSettings.BonusSystem.IsActive);
        }

        /// <summary>
        /// An unchanged code, including an empty dialog exit, does nothing. A new code is stored in
        /// settings and triggers a loyalty recalculation through the refresh handler.
        /// </summary>
        private void UpdatePromoCode(string text)
        {
            //если вышли с пустой формы
            if (text == promoCode) return;
            promoCode = text;

            SetPromoCodeButton(text);
            AppSettings.PromoCode = promoCode;

            //отражаем визуал
            btnUpdateLoyality_Click(btnUpdateLoyality, null);
        }

        /// <summary>
        /// Выбор доставки
        /// </summary>
        void btnDelivery_Click(object sender, EventArgs e)
        {
            bool isChanged = isSelfService;

            isSelfService = false;
            isSelfInside = false;

            btnDeliverySelected();
            btnSelfServiceSelected(false);
            btnSelfInsideSelected(false);

            vAddress.Visibility = ViewStates.Visible;

            // A saved address is loaded without scrolling and without its own recalculation,
            // because the call below covers it.
            if (address == null && AppSettings.AddressId != Guid.Empty && !UtilShared.IsNull(AppSettings.AddressName))
            {
                Address savedAddress = DatabaseHelper.GetAddress(AppSettings.AddressId);
                if (savedAddress != null)
                {
                    UpdateAddress(savedAddress, false, false);
                    isChanged = true;
                }
            }

            Util.SetTextColor(address == null ? AppColor.WarningText : AppColor.FormText, lblAddressName);

            // With the always-show config the terminal block stays visible as the preparation
            // place, with warning colors until a terminal is chosen.
            if (configExternal.CheckoutOrderShowAlwaysDeliveryTerminal)
            {
                vTerminal.Visibility = ViewStates.Visible;
                lblTerminalCaption.Text = UtilShared.ToUpper("Откуда привезти", AppConfig.FieldCaptionTextUpper);

                if (terminal == null)
                {
                    lblTerminalName.Text = "Место приготовления не выбрано";
                    lblTerminalDetail.Text = "Нажмите для выбора места приготовления";
                }

                Util.SetTextColor(terminal == null ? AppColor.WarningText : AppColor.FormText, lblTerminalName);
            }
            else
            {
                vTerminal.Visibility = ViewStates.Gone;
            }

            vBookTable.Visibility = ViewStates.Gone;

            if (isChanged)
            {
                OrderTypeEnum orderTypeEnum = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (!isManualDeliveryDate)
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: address, terminalId: terminal?.Id, deliveryGroupName: terminal?.DeliveryGroupName);
                else
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: address, terminalId: terminal?.Id, deliveryDate: customOrderTime, deliveryGroupName: terminal?.DeliveryGroupName);
            }

            vContactless.Visibility = orderTypeList.Any(x => x == OrderTypeEnum.Delivery) && !configExternal.ContactlessDeliveryHidden ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The change check reads the flags before btnSelfServiceAndInside sets isSelfService. A
        /// null e, meaning a programmatic call, suppresses the recalculation.
        /// </summary>
        void btnSelfService_Click(object sender, EventArgs e)
        {
            bool isChanged = !isSelfService || isSelfInside;

            isSelfInside = false;

            btnSelfServiceSelected();

            btnDeliverySelected(false);
            btnSelfInsideSelected(false);

            btnSelfServiceAndInside();

            vBookTable.Visibility = ViewStates.Gone;

            if (isChanged && e != null)
            {
                OrderTypeEnum orderTypeEnum = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (!isManualDeliveryDate)
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, terminalId: terminalSelfService?.Id, deliveryGroupName: terminalSelfService?.DeliveryGroupName);
                else
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, terminalId: terminalSelfService?.Id, deliveryDate: customOrderTime, deliveryGroupName: terminalSelfService?.DeliveryGroupName);
            }

            vContactless.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Нажатие на с собой
        /// </summary>
        void btnSelfInside_Click(object sender, EventArgs e)
        {
            bool isChanged = !isSelfService || !isSelfInside;

            isSelfInside = true;

            btnSelfInsideSelected();
            btnDeliverySelected(false);
            btnSelfServiceSelected(false);

            btnSelfServiceAndInside();

            // The table number field shows for SelfInside when the selected terminal allows it, or
            // by the config default when no terminal is selected.
            vBookTable.Visibility = isSelfInside && (terminalSelfService?.IsSelfInsideBookTable ?? configExternal.SelfInsideBookTableVisible) ? ViewStates.Visible : ViewStates.Gone;

            if (isChanged && e != null)
            {
                OrderTypeEnum orderTypeEnum = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (!isManualDeliveryDate)
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, terminalId: terminalSelfService?.Id, deliveryGroupName: terminalSelfService?.DeliveryGroupName);
                else
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, terminalId: terminalSelfService?.Id, deliveryDate: customOrderTime, deliveryGroupName: terminalSelfService?.DeliveryGroupName);
            }

            vContactless.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Shared setup for both pickup types: shows the terminal block and hides the address. In
        /// required mode it selects the first loaded terminal, and UpdateTerminal recalculates
        /// loyalty.
        /// </summary>
        void btnSelfServiceAndInside()
        {
            isSelfService = true;

            btnDeliverySelected(false);
            vTerminal.Visibility = ViewStates.Visible;
            vAddress.Visibility = ViewStates.Gone;

            if (configExternal.OrderTypeRequired)
            {
                if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfService || AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside)
                    UpdateTerminal(terminalList?.FirstOrDefault());
            }

            // The caption is the configured SelfInside text or the default pickup caption,
            // upper-cased when config asks.
            string terminalCaption = isSelfInside ? configExternal.SelfServiceInsideText : defTerminalCaption;
            Overload.SetText(lblTerminalCaption, terminalCaption == null ? null : UtilShared.ToUpper(terminalCaption, AppConfig.FieldCaptionTextUpper));

            if (terminalSelfService == null)
            {
                lblTerminalName.Text = defTerminalName;
                lblTerminalDetail.Text = defTerminalDetail;
            }

            Util.SetTextColor(terminalSelfService == null ? AppColor.WarningText : AppColor.FormText, lblTerminalName);
        }

        /// <summary>
        /// Returning from manual time recalculates without a delivery date, but only on a real
        /// click from manual mode.
        /// </summary>
        void btnTimeNow_Click(object sender, EventArgs e)
        {
            bool setTimeOrderLoyality = isManualDeliveryDate;

            isManualDeliveryDate = false;
            btnTimeNowSelected();

            if (setTimeOrderLoyality && e != null)
            {
                OrderTypeEnum orderTypeEnum = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (isSelfService)
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: address, terminalId: terminalSelfService?.Id, deliveryGroupName: terminalSelfService?.DeliveryGroupName);
                else
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: address, terminalId: terminal?.Id, deliveryGroupName: terminal?.DeliveryGroupName);
            }
        }

        /// <summary>
        /// Switching to manual only enables the pickers. The recalculation waits until a time or
        /// date is chosen.
        /// </summary>
        void btnTimeManual_Click(object sender, EventArgs e)
        {
            isManualDeliveryDate = true;
            btnTimeManualSelected();
        }

        /// <summary>
        /// Stores the address and its name in settings, using LocalId as the id or a new random
        /// Guid when LocalId is null. It recalculates loyalty unless told not to.
        /// </summary>
        private void UpdateAddress(
            Address addr,
            bool isScroll = true,
            bool isUpdateLoyality = true)
        {
            if (addr == null)
                return;

            address = addr;

            lblAddressName.Text = address.Name;
            Util.SetTextColor(address == null ? AppColor.WarningText : AppColor.FormText, lblAddressName);

            AppSettings.AddressId = addr.LocalId != null ? new Guid(addr.LocalId.ToString()) : Guid.NewGuid();
            AppSettings.AddressName = addr.Name;

            if (isScroll)
            {
                ScrollGoDown();
            }

            OrderTypeEnum orderTypeEnum = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;

            if (isUpdateLoyality)
            {
                if (!isManualDeliveryDate)
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: address, terminalId: terminal?.Id, deliveryGroupName: terminal?.DeliveryGroupName);
                else
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: address, terminalId: terminal?.Id, deliveryDate: customOrderTime, deliveryGroupName: terminal?.DeliveryGroupName);
            }
        }

        /// <summary>
        /// Under the always-show config the terminal fills both fields; otherwise only the one for
        /// the current mode. The label prefers the terminal address over its name, and loyalty is
        /// always recalculated.
        /// </summary>
        void UpdateTerminal(DeliveryTerminal term, bool isScroll = true)
        {
            if (term == null)
                return;

            if (configExternal.CheckoutOrderShowAlwaysDeliveryTerminal)
            {
                this.terminal = terminalSelfService = term;
            }
            else if (isSelfService)
            {
                terminalSelfService = term;
            }
            else
            {
                terminal = term;
            }

            lblTerminalName.Text = UtilShared.IsNotNull(term.Address) ? term.Address : term.Name ?? term.Name ?? string.Empty;
            Util.SetTextColor(term == null ? AppColor.WarningText : AppColor.FormText, lblTerminalName);

            vBookTable.Visibility = isSelfInside && (term?.IsSelfInsideBookTable ?? configExternal.SelfInsideBookTableVisible) ? ViewStates.Visible : ViewStates.Gone;

            if (isScroll)
            {
                ScrollGoDown();
            }
            OrderTypeEnum orderTypeEnum = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;

            if (!isManualDeliveryDate)
                AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: !isSelfService ? address : null, terminalId: term?.Id, deliveryGroupName: term?.DeliveryGroupName);
            else
                AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: !isSelfService ? address : null, terminalId: term?.Id, deliveryDate: customOrderTime, deliveryGroupName: term?.DeliveryGroupName);
        }

        /// <summary>
        /// Событие выбора времени
        /// </summary>        
        private void btnTime_Change(DateTime newDate)
        {
            newDate = customOrderTime.Date.AddHours(newDate.Hour).AddMinutes(newDate.Minute);
            if (newDate < DateTime.Now)
            {
                newDate = newDate.AddDays(1);
                PopupSimpleDialog dialog1 = new PopupSimpleDialog("Оформление", "Внимание! Изменилась дата вашего заказа", "OK");
                dialog1.Show(this);

                btnDate.Text = newDate.Date > DateTime.Now.Date ? newDate.Date.ToString("dd.MM.yyyy") : "Сегодня";
            }
            btnTime.Text = newDate.ToString("HH:mm");
            if (customOrderTime != newDate)
            {
                customOrderTime = newDate;
                OrderTypeEnum orderTypeEnum = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (isSelfService)
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, terminalId: terminalSelfService?.Id, deliveryDate: customOrderTime, deliveryGroupName: terminalSelfService?.DeliveryGroupName);
                else
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: address, terminalId: terminal?.Id, deliveryDate: customOrderTime, deliveryGroupName: terminal?.DeliveryGroupName);
            }
        }

        /// <summary>
        /// Resets to now plus the given lead time, or the maximum for the mode. The recalculation
        /// passes no deliveryDate.
        /// </summary>
        private void btnTimeOrDate_Clear(int? duration = null)
        {
            orderDurationInMinutes = duration ?? (isSelfService ? AppSettings.SelfServiceDurationInMinuteMax : AppSettings.DeliveryDurationInMinuteMax);
            DateTime orderTime = UtilShared.RoundTo5Minute(DateTime.Now.AddMinutes(orderDurationInMinutes));

            btnTime.Text = orderTime.ToString("HH:mm");
            btnDate.Text = orderTime.Date > DateTime.Now.Date ? orderTime.Date.ToString("dd.MM.yyyy") : "Сегодня";
            if (customOrderTime != orderTime)
            {
                customOrderTime = orderTime;
                OrderTypeEnum orderTypeEnum = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (isSelfService)
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, terminalId: terminalSelfService?.Id, deliveryGroupName: terminalSelfService?.DeliveryGroupName);
                else
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: address, terminalId: terminal?.Id, deliveryGroupName: terminal?.DeliveryGroupName);
            }
        }

        /// <summary>
        /// Событие выбора дата
        /// </summary>
        private void btnDate_Change(DateTime newDate)
        {
            newDate = newDate.Date.AddHours(customOrderTime.Hour).AddMinutes(customOrderTime.Minute);
            if (newDate < DateTime.Now)
            {
                newDate = newDate.AddDays(1);
                PopupSimpleDialog dialog = new PopupSimpleDialog("Оформление", "Внимание! Изменилась дата вашего заказа", "OK");
                dialog.Show(this);
            }

            btnTime.Text = newDate.ToString("HH:mm");
            btnDate.Text = newDate.Date > DateTime.Now.Date ? newDate.Date.ToString("dd.MM.yyyy") : "Сегодня";
            if (customOrderTime != newDate)
            {
                customOrderTime = newDate;
                OrderTypeEnum orderTypeEnum = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
                if (isSelfService)
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, terminalId: terminalSelfService?.Id, deliveryDate: customOrderTime, deliveryGroupName: terminalSelfService?.DeliveryGroupName);
                else
                    AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: address, terminalId: terminal?.Id, deliveryDate: customOrderTime, deliveryGroupName: terminal?.DeliveryGroupName);
            }
        }

        #region Special checkbox event

        /// <summary>
        /// A null sender redraws the state without toggling. Unticking hides the phone field, the
        /// contact button and the keyboard.
        /// </summary>
        void chkCustomCheckFirst_Click(object sender, EventArgs e)
        {
            if (sender != null)
                isCustomCheckFirst = !isCustomCheckFirst;

            imgCustomCheckFirst.SetImageResource(isCustomCheckFirst ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);

            eCustomCheckFirst.Visibility = isCustomCheckFirst ? ViewStates.Visible : ViewStates.Gone;
            btnShowContactList.Visibility = eCustomCheckFirst.Visibility == ViewStates.Visible ? ViewStates.Visible : ViewStates.Gone;

            if (!isCustomCheckFirst)
            {
                Util.HideKeyboard(this);

            }
        }

        /// <summary>
        /// Toggles the second custom check on a real click and updates its icon.
        /// </summary>
        void chkCustomCheckSecond_Click(object sender, EventArgs e)
        {
            if (sender != null)
                isCustomCheckSecond = !isCustomCheckSecond;

            imgCustomCheckSecond.SetImageResource(isCustomCheckSecond ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
        }

        /// <summary>
        /// Same toggle pattern; the note field shows only while contactless is on.
        /// </summary>
        void chkContactless_Click(object sender, EventArgs e)
        {
            if (sender != null)
                isContactless = !isContactless;

            imgContactless.SetImageResource(isContactless ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);

            eContactless.Visibility = isContactless ? ViewStates.Visible : ViewStates.Gone;

            if (!isContactless)
            {
                Util.HideKeyboard(this);
            }
        }

        #endregion

        /// <summary>
        /// Нажатие на не перезванивать
        /// </summary>
        void vNoCall_Click(object sender, EventArgs e)
        {
            // The no-call flag is appended to the comment and sent as paramNoCall.
            isNoCall = !isNoCall;

            imgNoCall.SetImageResource(!isNoCall ? Util.ResourceCheckButtonOff : Util.ResourceCheckButtonOn);
        }

        /// <summary>
        /// Recalculates with the current selection: the address only for delivery, the terminal of
        /// the current mode, and the date only in manual mode.
        /// </summary>
        void btnUpdateLoyality_Click(object sender, EventArgs e)
        {
            OrderTypeEnum orderTypeEnum = isSelfService ? (isSelfInside ? OrderTypeEnum.SelfInside : OrderTypeEnum.SelfService) : OrderTypeEnum.Delivery;
            if (!isManualDeliveryDate)
                AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: !isSelfService ? address : null, terminalId: isSelfService ? terminalSelfService?.Id : terminal?.Id, deliveryGroupName: isSelfService ? terminalSelfService?.DeliveryGroupName : terminal?.DeliveryGroupName);
            else
                AppDelegate.Sender?.CalculateOrderLoyality(RequestSourceEnum.OrderCheckout, orderType: orderTypeEnum, address: !isSelfService ? address : null, terminalId: isSelfService ? terminalSelfService?.Id : terminal?.Id, deliveryDate: customOrderTime, deliveryGroupName: isSelfService ? terminalSelfService?.DeliveryGroupName : terminal?.DeliveryGroupName);
        }

        /// <summary>
        /// Clicks on a disabled button are ignored. After each change the buttons are re-enabled to
        /// keep the count between 1 and 30.
        /// </summary>
        void btnMinus_Click(object sender, EventArgs e)
        {
            if (!btnMinus.Enabled)
                return;

            person--;
            lblPerson.Text = person.ToString();

            btnMinus.Enabled = person > 1;
            btnPlus.Enabled = person < 30;
        }

        void btnPlus_Click(object sender, EventArgs e)
        {
            if (!btnPlus.Enabled)
                return;

            person++;
            lblPerson.Text = person.ToString();

            btnMinus.Enabled = person > 1;
            btnPlus.Enabled = person < 30;
        }

        /// <summary>
        /// Shows blocking send errors in a non-cancelable dialog. Empty messages are ignored.
        /// </summary>
        private void OrderSendMessageShow(string message)
        {
            if (UtilShared.IsNull(message))
                return;

            var dialog = new PopupSimpleDialog("Отправка заказа", message, "OK")
            {
                Cancelable = false,
            };
            dialog.Show(this);
        }
    }
}
