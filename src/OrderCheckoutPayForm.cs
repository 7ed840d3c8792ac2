/*
 * An Android activity for the payment step of checkout. OnCreate reads the order details from
 * intent extras, and OnCreateView and InitPaymentTypeList build the payment methods allowed by the
 * terminal, the order kind and the online-pay config, plus a row of bonus wallets the customer can
 * tick. The click handlers set the isCash/isCard… flags, the matching *Selected methods draw the
 * highlight, and DisplaySumPay recomputes sumPay as sum minus the ticked bonus amounts. The send
 * button runs CheckForm and SendOrder, which either forwards the extras to OrderSendForm or builds
 * an OrderRequest in CreateOrder and opens the online-pay or order-send screen. Their results, and
 * the bank card picker's, return through OnActivityResult keyed by the REQUESTCODE constants. The
 * static self points at the live instance until CloseForm clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.IO;
using Newtonsoft.Json;
using Square.Picasso;

namespace LanviZa
{
  /// <summary>
  /// The screen is locked to portrait, so it is not recreated on rotation and the state held in
  /// fields is kept.
  /// </summary>
  [Activity(Label = "Оформление заказа", ScreenOrientation = ScreenOrientation.Portrait)]
  public class OrderCheckoutPayForm : Activity
  {
    /// <summary>
    /// Set to the running instance at the end of OnCreate and cleared in CloseForm, so other code
    /// can reach the open form or see that none is open.
    /// </summary>
    public static OrderCheckoutPayForm self;
    /// <summary>
    /// Set when the user confirms the "no payment types" dialog; OnResume checks it and closes the
    /// form rather than showing it again.
    /// </summary>
    public bool isCloseForm;
    /// <summary>
    /// Read from the intent; used only when the Google Pay option is chosen, and
    /// InitPaymentTypeList offers that option only if both values are non-empty.
    /// </summary>
    string googlePayGateway;
    string googlePayMerchantId;

    LinearLayout vBonusPayment;
    LinearLayout vDeposit;
    LinearLayout vPaymentType;
    LinearLayout vAgreement;
    RelativeLayout vCardOnline;
    RelativeLayout chkDeposit;
    ImageView imgCaptionBG;
    ImageView imgDeposit;
    ImageView imgPromo;
    ImageView imgMasterCard;
    ImageView imgVisa;
    ImageView imgMir;
    ImageView imgCard;
    Button btnBack;
    Button btnSendOrder;
    LinearLayout vGooglePay;
    LinearLayout vCard;
    LinearLayout vCardSbp;
    LinearLayout vCash;
    LinearLayout vCardCourier;
    TextView lblGooglePay;
    TextView lblCardSbp;
    TextView lblCard;
    TextView lblCash;
    TextView lblCardCourier;
    ToggleButton btnDeposit500;
    ToggleButton btnDeposit1000;
    ToggleButton btnDeposit2000;
    ToggleButton btnDeposit5000;
    ToggleButton btnDepositCustom;
    TextView lblDeposit;
    TextView lblSumPayTitle;
    TextView lblSumPay;
    TextView lblCardOnlinePan;
    TextView lblCardOnlineSave;
    TextView lblAgreementTitle;
    TextView btnCardAgreement;
    TextView btnPrivacyPolicy;
    TextView btnContractOffer;
    EditText eDepositCustom;

    LinearLayout btnCardOnlineSelect;
    LinearLayout btnCardOnlineSave;
    ImageView imgCardOnlineType;
    ImageView imgCardOnlineSelect;
    ImageView imgCardOnlineSave;

    string className;
    /// <summary>
    /// Request codes passed to StartActivityForResult; OnActivityResult switches on them, and both
    /// order-send codes take the same branch.
    /// </summary>
    const int REQUESTCODE_ORDER_SEND = 1;
    const int REQUESTCODE_ORDER_SEND_NEW = 2;
    const int REQUESTCODE_ONLINE_PAY = 3;
    const int REQUESTCODE_BANKCARD_LIST = 4;

    /// <summary>
    /// True while the form is in the foreground. SubscribeEvent sets it, OnResumeForm sets it on
    /// return, and OnStopForm clears it on pause.
    /// </summary>
    bool isFormVisible;
    /// <summary>
    /// Together with updateImage, holds a promo image update so OnResumeForm can apply it when the
    /// form returns to the foreground.
    /// </summary>
    bool isUpdateImage;
    TabHostForm.UpdateImageProgress updateImage;

    string phone;
    string name;
    bool isSelfService;
    bool isSelfInside;
    Address address;
    int personCount;
    string comment;
    bool isManualDeliveryDate;
    DateTime deliveryDate;
    bool promocodeApplied;
    bool noCall;
    string contactlessDescription;
    string bookTable;
    DeliveryServiceProductInfo deliveryServiceProduct;
    DeliveryServiceProductInfo serviceFeeProduct;
    ApiDeliveryWorker.Bonus.CheckinResultResponse checkinResult;
    List<BonusPayment> bonusPaymentList;
    OrderRequestCustomData.HowTimesPeriodTypeEnum howTimesPeriodType;
    Guid? deliveryIntervalId;
    int orderCount;
    string customCheckFirst;
    string customCheckSecond;
    int orderDuration;
    /// <summary>
    /// Whether a new bank card should be stored after online payment. It starts from AppSettings
    /// and is sent only when no saved card token is selected.
    /// </summary>
    bool isCardOnlineSave;
    // Доступные типы онлайн-оплат
    List<OnlinePaySubtypeEnum> onlinePaSubtypeAvailableList;
    bool onlinePayTest;
    List<ApiDeliveryWorker.Bonus.WalletCodeInfo> bonusAvailableList;
    /// <summary>
    /// Order total from the intent. sumPay is that total minus the ticked bonus amounts and decides
    /// the send button's text and style.
    /// </summary>
    decimal sum;
    decimal sumPay;
    DeliveryTerminal terminal;
    /// <summary>
    /// Token of the chosen saved card. Null means "new card", and only in that case can the
    /// save-card option take effect.
    /// </summary>
    string cardOnlineToken;
    /// <summary>
    /// Set by InitPaymentTypeList when at least one bonus wallet passes its filters; OnCreateView
    /// also needs it to show the bonus panel.
    /// </summary>
    bool isBonusAvailable;
    int decimalPlaces;

    ConfigExternal configExternal;
    OrganizationInfo organization;
    /// <summary>
    /// Exactly one of these method flags is true after any payment click handler runs.
    /// ShowSendOrderForm, ShowOnlinePayForm and CreateOrder read them in a fixed priority order.
    /// </summary>
    bool isCash;
    bool isCard;
    bool isCardApplePay;
    bool isCardGooglePay;
    bool isCardSbp;
    bool isCardCourier;
    /// <summary>
    /// isDeposit is the "change from" checkbox state. The size flags below it record which banknote
    /// was picked, and at most one of them is true after a deposit click.
    /// </summary>
    bool isDeposit;
    bool isDeposit500;
    bool isDeposit1000;
    bool isDeposit2000;
    bool isDeposit5000;
    bool isDepositCustom;

    /// <summary>
    /// Maps each ExternalId handed out to the serialized request it was made for. Sending the same
    /// order again reuses that id rather than creating a new one.
    /// </summary>
    Dictionary<Guid, string> orderRequestList;
    /// <summary>
    /// True when OnCreateView leaves both the payment list and the bonus list hidden; OnCreate then
    /// shows a dialog that closes the form.
    /// </summary>
    bool forceCloseForm;
    /// <summary>
    /// Built in CreateOrder and passed to the online-pay or order-send screen; OnActivityResult
    /// clears its ExternalId after a failed online payment.
    /// </summary>
    OrderRequest orderRequest;

    /// <summary>
    /// Sets up bar colours, binds views, reads every intent extra into fields, wires the handlers,
    /// then builds the screen through OnCreateView. Extras are read before OnCreateView because
    /// InitPaymentTypeList needs the terminal, the order kind, the subtypes and the check-in
    /// result.
    /// </summary>
    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      SetContentView(Resource.Layout.OrderCheckoutPayForm);
      // Заголовок формы
      if (Util.IsLight(AppColor.StatusBarBG))
      {
        // Adds the light-status-bar flag on top of the existing flags when the status bar colour
        // is light, so the system icons are drawn dark and stay readable.
        var flags = (int)Window.DecorView.SystemUiVisibility;
        flags |= (int)SystemUiFlags.LightStatusBar;
        Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
      }
      // Современные устройства с 8 версией
      if ((int)Build.VERSION.SdkInt >= 27)
      {
        // The light-navigation-bar flag is applied only on SDK 27 and above, and only when the
        // bottom panel colour is light.
        if (Util.IsLight(AppColor.ListItemBottomPanelBG))
        {
          var flags = (int)Window.DecorView.SystemUiVisibility;
          flags |= (int)SystemUiFlags.LightNavigationBar;
          Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
        }
      }
      Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
      Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);
      // Util helpers use this context, so the form sets itself as current before calling them.
      Util.UtilContext = this;
      // Prefix for the class name in error reports sent through ApiDeliveryWorker.SendError.
      className = GetType().Name + ".";

      // Меню формы
      btnBack = FindViewById<Button>(Resource.Id.btnBack);
      imgCaptionBG = FindViewById<ImageView>(Resource.Id.imgCaptionBG);
      vPaymentType = FindViewById<LinearLayout>(Resource.Id.vPaymentType);
      vGooglePay = FindViewById<LinearLayout>(Resource.Id.vGooglePay);
      vCard = FindViewById<LinearLayout>(Resource.Id.vCard);
      vCardSbp = FindViewById<LinearLayout>(Resource.Id.vCardSbp);
      vCash = FindViewById<LinearLayout>(Resource.Id.vCash);
      vCardCourier = FindViewById<LinearLayout>(Resource.Id.vCardCourier);
      lblGooglePay = FindViewById<TextView>(Resource.Id.lblGooglePay);
      lblCardSbp = FindViewById<TextView>(Resource.Id.lblCardSbp);
      imgCard = FindViewById<ImageView>(Resource.Id.imgCard);
      lblCard = FindViewById<TextView>(Resource.Id.lblCard);
      lblCash = FindViewById<TextView>(Resource.Id.lblCash);
      lblCardCourier = FindViewById<TextView>(Resource.Id.lblCardCourier);
      lblCardOnlinePan = FindViewById<TextView>(Resource.Id.lblCardOnlinePan);
      imgMasterCard = FindViewById<ImageView>(Resource.Id.imgMasterCard);
      imgVisa = FindViewById<ImageView>(Resource.Id.imgVisa);
      imgMir = FindViewById<ImageView>(Resource.Id.imgMir);
      lblCardOnlineSave = FindViewById<TextView>(Resource.Id.lblCardOnlineSave);
      btnCardOnlineSave = FindViewById<LinearLayout>(Resource.Id.btnCardOnlineSave);
      vCardOnline = FindViewById<RelativeLayout>(Resource.Id.vCardOnline);
      imgCardOnlineType = FindViewById<ImageView>(Resource.Id.imgCardOnlineType);
      imgCardOnlineSelect = FindViewById<ImageView>(Resource.Id.imgCardOnlineSelect);
      imgCardOnlineSave = FindViewById<ImageView>(Resource.Id.imgCardOnlineSave);
      vAgreement = FindViewById<LinearLayout>(Resource.Id.vAgreement);
      lblAgreementTitle = FindViewById<TextView>(Resource.Id.lblAgreementTitle);
      btnCardAgreement = FindViewById<TextView>(Resource.Id.btnCardAgreement);
      btnPrivacyPolicy = FindViewById<TextView>(Resource.Id.btnPrivacyPolicy);
      btnContractOffer = FindViewById<TextView>(Resource.Id.btnContractOffer);
      imgPromo = FindViewById<ImageView>(Resource.Id.imgPromo);
      lblSumPayTitle = FindViewById<TextView>(Resource.Id.lblSumPayTitle);
      lblSumPay = FindViewById<TextView>(Resource.Id.lblSumPay);
      chkDeposit = FindViewById<RelativeLayout>(Resource.Id.chkDeposit);
      imgDeposit = FindViewById<ImageView>(Resource.Id.imgDeposit);
      lblDeposit = FindViewById<TextView>(Resource.Id.lblDeposit);
      vDeposit = FindViewById<LinearLayout>(Resource.Id.vDeposit);
      btnDeposit500 = FindViewById<ToggleButton>(Resource.Id.btnDeposit500);
      btnDeposit1000 = FindViewById<ToggleButton>(Resource.Id.btnDeposit1000);
      btnDeposit2000 = FindViewById<ToggleButton>(Resource.Id.btnDeposit2000);
      btnDeposit5000 = FindViewById<ToggleButton>(Resource.Id.btnDeposit5000);
      btnDepositCustom = FindViewById<ToggleButton>(Resource.Id.btnDepositCustom);
      eDepositCustom = FindViewById<EditText>(Resource.Id.eDepositCustom);
      btnSendOrder = FindViewById<Button>(Resource.Id.btnSendOrder);
      btnCardOnlineSelect = FindViewById<LinearLayout>(Resource.Id.btnCardOnlineSelect);
      vBonusPayment = FindViewById<LinearLayout>(Resource.Id.vBonusPayment);
      // A root-level container; tapping it hides the keyboard and drops focus, for example away
      // from the custom change field.
      var rlClient = FindViewById<RelativeLayout>(Resource.Id.rlClient);

      // Шрифты
      Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
      // Applies the default font to the labels and toggles; the card number label then gets a bold
      // medium size on top.
      Util.SetTextFont
      (
        lblGooglePay,
        lblCard,
        lblCash,
        lblCardCourier,
        btnDeposit500,
        btnDeposit1000,
        btnDeposit2000,
        btnDeposit5000,
        btnDepositCustom,
        lblDeposit,
        btnSendOrder,
        lblCardOnlinePan,
        lblCardOnlineSave
      );
      Util.SetTextFontBold(AppConfig.FontSizeMedium, lblCardOnlinePan);

      // Конфиг из БД Core
      configExternal = AppConfig.External;

      // Данные
      isSelfService = Intent.GetBooleanExtra("paramIsSelfService", false);
      // A missing phone or name becomes an empty string so later string use and the order request
      // never see null.
      phone = Intent.GetStringExtra("paramPhone");
      if (phone == null) phone = string.Empty;
      name = Intent.GetStringExtra("paramName");
      if (name == null) name = string.Empty;

      // Pickup orders carry no address. For delivery, a missing or unreadable address becomes an
      // empty Address object after the error is reported.
      if (!isSelfService)
      {
        var strAddress = Intent.GetStringExtra("paramAddress");
        if (strAddress == null) strAddress = string.Empty;
        try
        {
          // An empty string makes JsonConvert return null rather than throw, which the null check
          // below turns into a new Address.
          address = JsonConvert.DeserializeObject<Address>(strAddress);
        }
        catch (Exception ex)
        {
          ApiDeliveryWorker.SendError
          (
            "Ошибка десереализации <Address> при создании заказа",
            className,
            "OnCreate",
            "str:" + strAddress,
            "ex.Message: " + ex.Message
          );
        }
        if (address == null) address = new Address();
      }
      try
      {
        // A missing or bad terminal gives null, and InitPaymentTypeList then falls back to the
        // active terminals in AppSettings.
        terminal = JsonConvert.DeserializeObject<DeliveryTerminal>(Intent.GetStringExtra("paramTerminal"));
      }
      catch
      {
        terminal = null;
      }

      comment = Intent.GetStringExtra("paramComment");
      personCount = Intent.GetIntExtra("paramPersonsCount", 1);
      isManualDeliveryDate = Intent.GetBooleanExtra("paramIsManualDeliveryDate", false);
      // Parsed with the en-US culture so the month/day order matches how the caller wrote it. A
      // missing extra makes Convert.ToDateTime return DateTime.MinValue.
      deliveryDate = Convert.ToDateTime(Intent.GetStringExtra("paramDeliveryDate"), CultureInfo.GetCultureInfo("en-US"));
      try
      {
        // Optional delivery and service-fee products. Any parse failure leaves them null and
        // CreateOrderHelper gets null.
        deliveryServiceProduct = JsonConvert.DeserializeObject<DeliveryServiceProductInfo>(Intent.GetStringExtra("paramDeliveryServiceProduct"));
      }
      catch
      {
        deliveryServiceProduct = null;
      }
      try
      {
        serviceFeeProduct = JsonConvert.DeserializeObject<DeliveryServiceProductInfo>(Intent.GetStringExtra("paramServiceFeeProduct"));
      }
      catch
      {
        serviceFeeProduct = null;
      }
      // The extra is a double and is converted to decimal once here; an absent extra gives 0.
      // sumPay starts equal to sum because no bonus is ticked yet.
      sum = Convert.ToDecimal(Intent.GetDoubleExtra("paramSum", 0));
      sumPay = sum;
      promocodeApplied = Intent.GetBooleanExtra("paramPromocodeApplied", false);
      googlePayGateway = Intent.GetStringExtra("paramGooglePayGateway");
      if (googlePayGateway == null) googlePayGateway = null;
      googlePayMerchantId = Intent.GetStringExtra("paramGooglePayMerchantId");
      if (googlePayMerchantId == null) googlePayMerchantId = null;
      var strOnlinePaySubtypeAvailableList = Intent.GetStringExtra("paramOnlinePaySubtypeAvailableList");
      // This list is iterated without a null check in InitPaymentTypeList whenever the online card
      // code passes its checks.
      onlinePaSubtypeAvailableList = UtilShared.DeserializeJson<List<OnlinePaySubtypeEnum>>(strOnlinePaySubtypeAvailableList);
      onlinePayTest = Intent.GetBooleanExtra("paramOnlinePayTest", false);
      try
      {
        // Bonus check-in data. Null means no bonus wallets are offered, and it is passed back
        // unchanged to OrderSendForm.
        checkinResult = JsonConvert.DeserializeObject<ApiDeliveryWorker.Bonus.CheckinResultResponse>(Intent.GetStringExtra("paramCheckinResult"));
      }
      catch
      {
        checkinResult = null;
      }

      noCall = Intent.GetBooleanExtra("paramNoCall", false);
      isSelfInside = Intent.GetBooleanExtra("paramIsSelfInside", false);
      contactlessDescription = Intent.GetStringExtra("paramContactlessDescription");
      if (contactlessDescription == null) contactlessDescription = null;

      bookTable = Intent.GetStringExtra("paramBookTable");
      if (bookTable == null) bookTable = null;

      // A missing extra becomes an empty string. A value that is not a GUID leaves
      // deliveryIntervalId null.
      var strDeliveryIntervalId = Intent.GetStringExtra("paramDeliveryIntervalId") ?? string.Empty;
      if (UtilShared.IsNotNull(strDeliveryIntervalId))
      {
        try
        {
          deliveryIntervalId = new Guid(strDeliveryIntervalId);
        }
        catch
        {
          deliveryIntervalId = null;
        }
      }

      // Defaults of 1 for the period type, 5 for the duration and 1 for the order count apply when
      // the caller leaves these extras out.
      howTimesPeriodType = (OrderRequestCustomData.HowTimesPeriodTypeEnum)Intent.GetIntExtra("paramHowTimesPeriodType", 1);
      orderDuration = Intent.GetIntExtra("paramOrderDuration", (int)5);
      customCheckFirst = Intent.GetStringExtra("paramCustomCheckFirst") ?? string.Empty;
      customCheckSecond = Intent.GetStringExtra("paramCustomCheckSecond") ?? string.Empty;
      orderCount = Intent.GetIntExtra("paramOrderCount", (int)1);

      // События
      rlClient.Click -= (s, e) =>
      {
        Util.HideKeyboard(this);
        rlClient.FindFocus()?.ClearFocus();
      };
      // Tapping the background hides the keyboard and clears focus from whichever child holds it.
      rlClient.Click += (s, e) =>
      {
        Util.HideKeyboard(this);
        rlClient.FindFocus()?.ClearFocus();
      };
      btnBack.Click -= (s, e) => { CloseForm(); };
      btnBack.Click += (s, e) => { CloseForm(); };
      // Each named handler is removed before it is added, so running this setup again still leaves
      // one subscription per event.
      vCash.Click -= btnCash_Click;
      vCash.Click += btnCash_Click;
      // The card-picker row uses a touch listener that fades imgCardOnlineSelect and raises
      // Completed, which opens the saved-card list.
      var btnCardOnlineSelectTouchListener = new AlphaTouchListener(imgCardOnlineSelect);
      btnCardOnlineSelectTouchListener.Completed -= ShowBankCardListForm;
      btnCardOnlineSelectTouchListener.Completed += ShowBankCardListForm;
      btnCardOnlineSelect.SetOnTouchListener(btnCardOnlineSelectTouchListener);
      // Sets the banknote labels and pre-selects the first visible one before the click handlers
      // are attached.
      InitDepositSwitcher();
      chkDeposit.Click -= chkDeposit_Click;
      chkDeposit.Click += chkDeposit_Click;
      btnDeposit500.Click -= btnDeposit500_Click;
      btnDeposit500.Click += btnDeposit500_Click;
      btnDeposit1000.Click -= btnDeposit1000_Click;
      btnDeposit1000.Click += btnDeposit1000_Click;
      btnDeposit2000.Click -= btnDeposit2000_Click;
      btnDeposit2000.Click += btnDeposit2000_Click;
      btnDeposit5000.Click -= btnDeposit5000_Click;
      btnDeposit5000.Click += btnDeposit5000_Click;
      btnDepositCustom.Click -= btnDepositCustom_Click;
      btnDepositCustom.Click += btnDepositCustom_Click;
      // Limits the custom change amount to 4 characters, so the largest entry is 9999.
      eDepositCustom.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(Convert.ToInt16("4")) });
      vCard.Click -= btnCard_Click;
      vCard.Click += btnCard_Click;
      vCardSbp.Click -= btnCardSbp_Click;
      vCardSbp.Click += btnCardSbp_Click;
      btnCardOnlineSave.Click -= btnCardOnlineSave_Click;
      btnCardOnlineSave.Click += btnCardOnlineSave_Click;
      vGooglePay.Click -= btnCardGooglePay_Click;
      vGooglePay.Click += btnCardGooglePay_Click;
      btnCardAgreement.Click -= btnCardAgreement_Click;
      btnCardAgreement.Click += btnCardAgreement_Click;
      btnPrivacyPolicy.Click -= btnPrivacyPolicy_Click;
      btnPrivacyPolicy.Click += btnPrivacyPolicy_Click;
      btnContractOffer.Click -= btnContractOffer_Click;
      btnContractOffer.Click += btnContractOffer_Click;
      vCardCourier.Click -= btnCardCourier_Click;
      vCardCourier.Click += btnCardCourier_Click;
      imgCardOnlineSave.Click -= (s, e) =>
      {
        if (s != null) isCardOnlineSave = !isCardOnlineSave;
        Overload.SetImage(imgCardOnlineSave, (isCardOnlineSave ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff));
      };
      // Tapping the tick image flips the save-card flag and redraws it. A null sender only
      // redraws, without flipping.
      imgCardOnlineSave.Click += (s, e) =>
      {
        if (s != null) isCardOnlineSave = !isCardOnlineSave;
        Overload.SetImage(imgCardOnlineSave, (isCardOnlineSave ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff));
      };
      // The stored preference wins; with no stored value the default is on unless the config
      // disables saving by default.
      isCardOnlineSave = AppSettings.GetCardOnlineSave(!configExternal.OnlinePaySaveCardDefaultDisable);
      CardOnlineSaveSetMarker();
      btnSendOrder.Click -= btnSendOrder_Click;
      btnSendOrder.Click += btnSendOrder_Click;

      // Видимость элементов управления
      if (AppConfig.ButtonFullWidth)
      {
        var btnSendOrderLyoutParams = (RelativeLayout.LayoutParams)btnSendOrder.LayoutParameters;
        btnSendOrderLyoutParams.Width = ViewGroup.LayoutParams.MatchParent;
        btnSendOrder.LayoutParameters = btnSendOrderLyoutParams;
        btnSendOrder.RequestLayout();
      }
      // self is set before OnCreateView, so code reached from it can already see the instance.
      self = this;
      OnCreateView();
      // With neither a payment method nor a bonus wallet available, nothing can be paid, so the
      // form shows a dialog whose OK closes it.
      forceCloseForm = !Overload.IsVisible(vPaymentType)
        && !Overload.IsVisible(vBonusPayment);
      if (forceCloseForm)
      {
        var dialog = new PopupSimpleDialog("Оплата", "Отсутствуют доступные типы оплаты. Выберите другой тип заказа", "OK", null, null);
        dialog.OkClick -= () => { CloseForm(); isCloseForm = true; };
        dialog.OkClick += () => { CloseForm(); isCloseForm = true; };
        dialog.Show(this);
        return;
      }
    }

    /// <summary>
    /// Disables the button, runs the send flow, then re-enables it after 2 seconds whatever the
    /// outcome. This blocks double taps while the first await in CreateOrder is pending.
    /// </summary>
    async void btnSendOrder_Click(Object sender, EventArgs e)
    {
      if (!Overload.IsEnabled(btnSendOrder)) return;
      Overload.SetEnabled(btnSendOrder, false);
      SendOrder();
      await Task.Delay(2000);
      Overload.SetEnabled(btnSendOrder, true);
    }

    /// <summary>
    /// Opens the saved bank card list in selection mode. The chosen card comes back in
    /// OnActivityResult under REQUESTCODE_BANKCARD_LIST.
    /// </summary>
    void ShowBankCardListForm(Object sender, EventArgs e)
    {
      Intent intent = new Intent(this, typeof(BankCardListForm));
      intent.PutExtra("paramIsSelectable", true);
      StartActivityForResult(intent, REQUESTCODE_BANKCARD_LIST);
      OverridePendingTransition(Resource.Animation.enter_right_left, Resource.Animation.move_left);
    }

    /// <summary>
    /// Labels the four fixed banknote toggles with the rouble sign and the custom toggle with its
    /// caption. It shows only toggles whose text is non-empty and pre-selects the first visible one
    /// in order 500, 1000, 2000, 5000, custom.
    /// </summary>
    void InitDepositSwitcher()
    {
      try
      {
        // If formatting fails, the catch writes the raw pattern so the toggle still has text and
        // stays visible.
        Overload.SetText(btnDeposit500, string.Format("500{0}", "₽"));
      }
      catch
      {
        Overload.SetText(btnDeposit500, "500{0}");
      }

      try
      {
        Overload.SetText(btnDeposit1000, string.Format("1000{0}", "₽"));
      }
      catch
      {
        Overload.SetText(btnDeposit1000, "1000{0}");
      }

      try
      {
        Overload.SetText(btnDeposit2000, string.Format("2000{0}", "₽"));
      }
      catch
      {
        Overload.SetText(btnDeposit2000, "2000{0}");
      }

      try
      {
        Overload.SetText(btnDeposit5000, string.Format("5000{0}", "₽"));
      }
      catch
      {
        Overload.SetText(btnDeposit5000, "5000{0}");
      }

      Overload.SetText(btnDepositCustom, "Другое");
      Overload.SetVisible(btnDeposit500, UtilShared.IsNotNull(Overload.GetText(btnDeposit500)));
      Overload.SetVisible(btnDeposit1000, UtilShared.IsNotNull(Overload.GetText(btnDeposit1000)));
      Overload.SetVisible(btnDeposit2000, UtilShared.IsNotNull(Overload.GetText(btnDeposit2000)));
      Overload.SetVisible(btnDeposit5000, UtilShared.IsNotNull(Overload.GetText(btnDeposit5000)));
      Overload.SetVisible(btnDepositCustom, UtilShared.IsNotNull(Overload.GetText(btnDepositCustom)));

      // Pre-selecting only sets the toggle's Checked state and font. The isDeposit… flags are set
      // later by chkDeposit_Click or a toggle click.
      if (Overload.IsVisible(btnDeposit500)) btnDeposit500Selected();
      else if (Overload.IsVisible(btnDeposit1000)) btnDeposit1000Selected();
      else if (Overload.IsVisible(btnDeposit2000)) btnDeposit2000Selected();
      else if (Overload.IsVisible(btnDeposit5000)) btnDeposit5000Selected();
      else if (Overload.IsVisible(btnDepositCustom)) btnDepositCustomSelected();
    }

    /// <summary>
    /// Rebuilds the payment method tiles and the bonus wallet rows. It works out which of cash,
    /// courier card and online card the terminal(s) allow, filters payment types by order kind,
    /// adds the matching tiles in database order, and auto-selects the first tile added.
    /// </summary>
    void InitPaymentTypeList()
    {
      // Отобразим список доступных способов оплаты
      var paymentTypeList = DatabaseHelper.GetPaymentTypeList();
      var typeList = paymentTypeList.Select(x => x.Code);
      bool isCashAvailable = true;
      bool isCardOnlineAvailable = true;
      bool isCardCourierAvailable = true;
      isBonusAvailable = false;
      // The payment type code that stands for online card payment, taken from the external config.
      var mCardCode = configExternal.OnlinePayTypeCode;

      if
      (
        terminal == null
        || terminal.PaymentTypeList == null
        || terminal.PaymentTypeList.Count == 0
      )
      {

        // Without terminal data on the order, availability comes from the user's active terminals.
        // A method stays available if any of them lists it or has no list at all. If none of them
        // has a list, or there are no active terminals, all three flags stay true.
        var terminalIdSelectList = AppSettings.TerminalIdActiveList;
        List<DeliveryTerminal> terminalSelectedList = null;
        if (terminalIdSelectList != null && terminalIdSelectList.Any())
        {
          terminalSelectedList = DatabaseHelper.GetTerminalList().Join(terminalIdSelectList,
            ta => ta.Id,
            t => t,
            (ta, t) => ta).ToList();
        }
        if (terminalSelectedList != null)
        {
          if (terminalSelectedList.Any(x => x.PaymentTypeList != null && x.PaymentTypeList.Count > 0))
          {
            // Example: active terminals with lists ["CASH"] and ["CARD"] give cash true, courier
            // card true and online card false.
            isCashAvailable = terminalSelectedList.Any(x => x.PaymentTypeList == null || x.PaymentTypeList.Count == 0 || x.PaymentTypeList.Any(y => y == "CASH"));
            isCardOnlineAvailable = terminalSelectedList.Any(x => x.PaymentTypeList == null || x.PaymentTypeList.Count == 0 || x.PaymentTypeList.Any(y => y == mCardCode));
            isCardCourierAvailable = terminalSelectedList.Any(x => x.PaymentTypeList == null || x.PaymentTypeList.Count == 0 || x.PaymentTypeList.Any(y => y == "CARD"));
          }
        }
      }
      else
      {
        // With an explicit terminal, a method is available only if its code is in that terminal's
        // list.
        isCashAvailable = terminal.PaymentTypeList.Any(y => y == "CASH");
        isCardOnlineAvailable = terminal.PaymentTypeList.Any(y => y == mCardCode);
        isCardCourierAvailable = terminal.PaymentTypeList.Any(y => y == "CARD");
      }

      if (isSelfInside)
      {
        // Keeps payment types allowed for this order kind. A type with no OrderTypeList is allowed
        // for every kind. In-restaurant orders take priority over pickup, which takes priority
        // over delivery.
        paymentTypeList = paymentTypeList.Where(p => (p.OrderTypeList == null || p.OrderTypeList.Any(o => o == "selfinside"))).ToList();
      }
      else
      {
        if (isSelfService)
        {
          paymentTypeList = paymentTypeList.Where(p => (p.OrderTypeList == null || p.OrderTypeList.Any(o => o == "selfservice"))).ToList();
        }
        else
        {
          paymentTypeList = paymentTypeList.Where(p => (p.OrderTypeList == null || p.OrderTypeList.Any(o => o == "delivery"))).ToList();
        }
      }

      // The tiles are views from the layout. They are detached and re-added in database order, so
      // a method missing from the filtered list stays out of the container.
      vPaymentType.RemoveAllViews();
      foreach (var p in paymentTypeList)
      {
        // The database code is upper-cased before the comparisons with "CASH" and "CARD".
        var mCode = p.Code.ToUpper();
        // Online tiles need the online code to be allowed by the terminal and online pay to be
        // configured, or the build to be a bank review build.
        if (mCode == mCardCode && isCardOnlineAvailable && (configExternal.OnlinePayType != OnlinePayType.NotUsed || AppConfig.IsBankReviewBuild))
        {
          // One tile per subtype offered by the caller. When a tile becomes the first child, its
          // click handler is called with a null sender, which selects it without vibration or
          // scrolling.
          foreach (var mOnlinePaySubtype in onlinePaSubtypeAvailableList)
          {
            switch (mOnlinePaySubtype)
            {
              case OnlinePaySubtypeEnum.BankCard:
                vPaymentType.AddView(vCard);
                Overload.SetText(lblCard, p.Name);
                if (vPaymentType.ChildCount == 1) btnCard_Click(null, null);
                // The pay type checked here gets its own card icon; every other pay type uses the
                // generic card icon.
                if (configExternal.OnlinePayType == OnlinePayType.Payme)
                {
                  Overload.SetImage(imgCard, Resource.Drawable.PaymentTypeCardPayme);
                  break;
                }
                Overload.SetImage(imgCard, Resource.Drawable.PaymentTypeCard);
                break;
              case OnlinePaySubtypeEnum.GooglePay:
              case OnlinePaySubtypeEnum.ApplePay:
                // Both wallet subtypes map to the same Google Pay tile, and only when gateway and
                // merchant id are both set. A second matching subtype adds the same view again.
                if (UtilShared.IsNotNull(googlePayGateway) && UtilShared.IsNotNull(googlePayMerchantId))
                {
                  vPaymentType.AddView(vGooglePay);
                  Overload.SetText(lblGooglePay, "Google Pay");
                  if (vPaymentType.ChildCount == 1) btnCardGooglePay_Click(null, null);
                }
                break;
              case OnlinePaySubtypeEnum.Sbp:
                vPaymentType.AddView(vCardSbp);
                Overload.SetText(lblCardSbp, "Система быстрых платежей");
                if (vPaymentType.ChildCount == 1) btnCardSbp_Click(null, null);
                break;
            }
          }
          // The online code is handled fully above, so the cash and courier checks are skipped for
          // it.
          continue;
        }
        if (mCode == "CASH" && isCashAvailable)
        {
          vPaymentType.AddView(vCash);
          Overload.SetText(lblCash, p.Name);
          if (vPaymentType.ChildCount == 1) btnCash_Click(null, null);
          continue;
        }
        if (mCode == "CARD" && isCardCourierAvailable)
        {
          vPaymentType.AddView(vCardCourier);
          Overload.SetText(lblCardCourier, p.Name);
          if (vPaymentType.ChildCount == 1) btnCardCourier_Click(null, null);
          continue;
        }
      }
      // Hidden when no tile was added, which OnCreate uses to decide whether the form can take
      // payment at all.
      Overload.SetVisible(vPaymentType, vPaymentType.ChildCount > 0);

      // Отобразим список бонусной оплаты
      bonusAvailableList = checkinResult?.AvailablePaymentList?
        .Where(ap =>
          (terminal?.PaymentTypeList == null
            || terminal.PaymentTypeList.Any(pt => pt == ap.Code))
          && paymentTypeList.Any(pt => pt.Code == ap.Code)
        )
        .ToList();
      if (bonusAvailableList != null && bonusAvailableList.Any())
      {
        isBonusAvailable = true;

        // Удалим все элементы одноуровнего списка
        while (vBonusPayment.ChildCount > 1)
        {
          vBonusPayment.RemoveViewAt(vBonusPayment.GetChildAt(0)?.Tag != null ? 0 : 1);
        }
        bonusPaymentList = new List<BonusPayment>();

        // Элементы formVariantList
        var density = Resources.DisplayMetrics.Density;
        var sizeX = (int)(40 * density);
        var marginX = (int)(5 * density);
        var walletBalanceListWidthMin = (int)(90 * density);

        List<ApiDeliveryWorker.Bonus.WalletCodeInfo> walletBalanceList = null;
        try
        {
          // Cached wallet balances from settings. A parse failure leaves the list null, and each
          // wallet's available sum is then used as its balance.
          walletBalanceList = JsonConvert.DeserializeObject<List<ApiDeliveryWorker.Bonus.WalletCodeInfo>>(AppSettings.BonusSystem.WalletBalanceList);
        }
        catch { walletBalanceList = null; }

        bonusPaymentList.Clear();
        for (int i = 0; i < bonusAvailableList.Count; i++)
        {
          var walletBalanceCode = walletBalanceList?.FirstOrDefault(w => w.Code == bonusAvailableList[i].Code)?.Sum;
          var walletBalance = walletBalanceCode != null ? walletBalanceCode.Value : bonusAvailableList[i].Sum;

          // bonusPaymentList[i] belongs to bonusAvailableList[i]. Index i is also stored on the
          // row and its children, and the click handlers and the send-list builders rely on that
          // alignment.
          bonusPaymentList.Add(new BonusPayment
          {
            Checked = false,
            Sum = (decimal)bonusAvailableList[i].Sum,
            Balance = walletBalance,
          });

          LinearLayout item = new LinearLayout(this)
          {
            Orientation = Android.Widget.Orientation.Horizontal,
            Focusable = false,
          };
          item.SetGravity(GravityFlags.CenterVertical);

          LinearLayout.LayoutParams itemParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
          item.LayoutParameters = itemParam;
          item.RequestLayout();

          // The row and each child carry the same index so a click on any child can be traced back
          // to its wallet.
          Overload.SetIdentity(item, i);
          vBonusPayment.AddView(item);

          // вывод значка
          ImageView imgWalletListCheck = new ImageView(this)
          {
            Focusable = true,
          };
          imgWalletListCheck.SetScaleType(ImageView.ScaleType.Center);
          Overload.SetImage(imgWalletListCheck, Util.ResourceCheckButtonBonusOff);
          Overload.SetIdentity(imgWalletListCheck, i);

          itemParam = new LinearLayout.LayoutParams(sizeX, sizeX);
          itemParam.SetMargins(0, 0, marginX, 0);
          imgWalletListCheck.LayoutParameters = itemParam;
          imgWalletListCheck.RequestLayout();
          imgWalletListCheck.Click -= btnBonusChecked_Click;
          imgWalletListCheck.Click += btnBonusChecked_Click;
          item.AddView(imgWalletListCheck);

          // вывод названия
          TextView lblWalletListName = new TextView(this)
          {
            Gravity = GravityFlags.CenterVertical,
            Focusable = true,
          };
          Util.SetTextFont(AppConfig.FontSizeMedium, lblWalletListName);
          Util.SetTextColor(AppColor.Bonus, lblWalletListName);
          lblWalletListName.SetLines(1);
          Overload.SetText(lblWalletListName, bonusAvailableList[i].Name);
          itemParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
          {
            Weight = 1,
          };
          lblWalletListName.LayoutParameters = itemParam;
          lblWalletListName.RequestLayout();
          Overload.SetIdentity(lblWalletListName, i);
          lblWalletListName.Click -= btnBonusChecked_Click;
          lblWalletListName.Click += btnBonusChecked_Click;
          item.AddView(lblWalletListName);

          // вывод суммы
          Button lblWalletListSum = new Button(this)
          {
            Gravity = GravityFlags.Center,
            Text = UtilShared.ToCurrencyStr(bonusAvailableList[i].Sum, true),
          };
          lblWalletListSum.SetMinHeight(0);
          lblWalletListSum.SetMinimumHeight(0);
          lblWalletListSum.SetMinWidth(walletBalanceListWidthMin);
          lblWalletListSum.SetMaxLines(1);
          lblWalletListSum.SetBackgroundResource(Android.Resource.Color.Transparent);
          lblWalletListSum.SetTextColor(AppColor.Bonus);
          Util.SetTextFont(AppConfig.FontSizeMedium, lblWalletListSum);
          itemParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
          lblWalletListSum.LayoutParameters = itemParam;
          // Vertical padding is set in raw pixels, not dp.
          lblWalletListSum.SetPadding(0, 13, 0, 13);
          lblWalletListSum.RequestLayout();
          Overload.SetIdentity(lblWalletListSum, i);
          lblWalletListSum.Click -= btnBonusCheckedWithDialog_Click;
          lblWalletListSum.Click += btnBonusCheckedWithDialog_Click;
          item.AddView(lblWalletListSum);
        }
        Overload.SetVisible(vBonusPayment, true);
      }
      else
      {
        Overload.SetHidden(vBonusPayment);
      }

      // The change checkbox appears only if the method auto-selected above is cash.
      Overload.SetVisible(chkDeposit, isCash);
    }

    /// <summary>
    /// Toggles one bonus wallet. It works from the clicked child's parent row: flips the row's
    /// Selected state, copies it into bonusPaymentList[index].Checked, swaps the tick image,
    /// restyles the amount button when amounts are editable, then recomputes the payable sum.
    /// </summary>
    void btnBonusChecked_Click(object sender, EventArgs e)
    {
      // Only views created for wallet rows, image, text or button, are handled; any other sender
      // is ignored.
      if
      (
        !(sender is ImageView)
        && !(sender is TextView)
        && !(sender is Button)
      )
      {
        return;
      }
      if (
          !((sender as View).Parent
            is LinearLayout))
      {
        return;
      }
      LinearLayout itemVariant = (LinearLayout)(sender as View).Parent;

      // The index stored on the row by InitPaymentTypeList; a missing or non-numeric value stops
      // the handler.
      var strIndex = Overload.GetIdentity(itemVariant);
      if (UtilShared.IsNull(strIndex)) return;
      if (!int.TryParse(strIndex, out var index)) return;

      itemVariant.Selected = !itemVariant.Selected;
      for (var i = 0; i < itemVariant.ChildCount; i++)
      {
        // The tick image is recognised by type and matching index. Checked is updated only in this
        // branch, so the row's image child must keep the same index.
        if (itemVariant.GetChildAt(i) is ImageView
          && Overload.GetIdentity(itemVariant.GetChildAt(i)) == strIndex)
        {
          bonusPaymentList[index].Checked = itemVariant.Selected;
          Overload.SetImage((itemVariant.GetChildAt(i) as ImageView), (!itemVariant.Selected ? Util.ResourceCheckButtonBonusOff : Util.ResourceCheckButtonBonusOn));
        }
        else
        if (configExternal.BonusSumIsChange && itemVariant.GetChildAt(i) is Button
          && Overload.GetIdentity(itemVariant.GetChildAt(i)) == strIndex)
        {
          Util.SetTextFont(itemVariant.Selected, (itemVariant.GetChildAt(i) as Button));
          (itemVariant.GetChildAt(i) as Button).SetBackgroundResource(itemVariant.Selected ? Resource.Drawable.ToggleButton__listbox_bonus : Android.Resource.Color.Transparent);
          (itemVariant.GetChildAt(i) as Button).SetTextColor(Resources.GetColorStateList(
              (itemVariant.Selected ? Resource.Drawable.bonusTextColor : Resource.Color.darkBlue100), null));
        }
      }
      DisplaySumPay();
    }

    /// <summary>
    /// Handles a tap on a wallet's amount. Unticked wallets, or all wallets when editing is off,
    /// are simply toggled; a ticked wallet opens a dialog to change how much of it is spent.
    /// </summary>
    void btnBonusCheckedWithDialog_Click(object sender, EventArgs e)
    {
      var strIndex = Overload.GetIdentity(sender as View);
      if (UtilShared.IsNull(strIndex)) return;
      if (!int.TryParse(strIndex, out var index)) return;

      // Если уже выбрано, то нужно показать диалог
      if (!bonusPaymentList[index].Checked
        || !configExternal.BonusSumIsChange)
      {
        // Если еще не выбрано или работа без диалога, то выбирать сразу
        btnBonusChecked_Click(sender, null);
        return;
      }
      // sumLaw is what is still left to pay after every ticked wallet. Adding back this wallet's
      // share gives its ceiling: sum 1000 with A=300 and B=200 ticked, tapping A, passes 500 + 300
      // = 800.
      var sumLaw = sum - (bonusPaymentList.Where(b => b.Checked).Sum(b => b.Sum));
      var dialog = new PopupBonusSumChangeDialog(bonusAvailableList[index].Name, bonusAvailableList[index].ProgramType, (decimal)bonusAvailableList[index].Sum, sumLaw + bonusPaymentList[index].Sum, bonusPaymentList[index], (decimal)configExternal.BonusRoundSumUnit);
      dialog.OkClick -= (decimal sum) => { bonusPaymentList[index].Sum = sum; Overload.SetText(sender as Button, UtilShared.ToCurrencyStr(sum, true)); DisplaySumPay(); };
      // On OK the new amount replaces this wallet's share, the button shows it, and DisplaySumPay
      // updates the total and the send button.
      dialog.OkClick += (decimal sum) => { bonusPaymentList[index].Sum = sum; Overload.SetText(sender as Button, UtilShared.ToCurrencyStr(sum, true)); DisplaySumPay(); };
      dialog.Show(this);
    }

    /// <summary>
    /// Opens a link in an external viewer. An empty url does nothing, and a failure to start the
    /// activity shows a toast.
    /// </summary>
    void OpenUrl(string url)
    {
      if (UtilShared.IsNull(url)) return;

      try
      {
        var uri = Android.Net.Uri.Parse(url);
        var intent = new Intent(Intent.ActionView, uri);
        this.StartActivity(intent);
      }
      catch
      {
        Util.ToastShow("Не удается открыть ссылку");
      }
    }

    /// <summary>
    /// Handles results from the send, online-pay and card-picker screens. A null data intent
    /// returns at once, before the button is re-enabled.
    /// </summary>
    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);
      if (data == null) return;
      switch (requestCode)
      {
        case REQUESTCODE_ORDER_SEND:
        case REQUESTCODE_ORDER_SEND_NEW:
          // A cancelled send shows the message from the send screen, with a call option if it asks
          // for one.
          if (resultCode == Result.Canceled) Util.ShowPopupDialog(this, "Отправка заказа", data.GetStringExtra("paramMessage"), data.GetBooleanExtra("paramIsCall", false));
          break;
        case REQUESTCODE_ONLINE_PAY:
          if (resultCode == Result.Ok)
          {
            // A successful online payment returns the request, and the order is sent through
            // OrderSendNewForm.Restore. The early return skips the button re-enable because the
            // form moves on.
            var orderRequest = JsonConvert.DeserializeObject<OrderRequest>(data.GetStringExtra("paramOrderRequest"));
            if (orderRequest != null)
            {
              OrderSendNewForm.Restore(this, REQUESTCODE_ORDER_SEND_NEW, orderRequest);
              return;
            }
          }
          else
          {
            var message = data.GetStringExtra("paramMessage");
            if (UtilShared.IsNull(message)) message = "Не удалось отправить заказ";
            Util.ShowPopupDialog(this, "Отправка заказа", message, data.GetBooleanExtra("paramIsCall", false));
            // After a failed online payment the dedup map and ExternalId are cleared, so the next
            // attempt gets a fresh id.
            orderRequestList.Clear();
            orderRequest.Order.ExternalId = null;
          }
          break;
        case REQUESTCODE_BANKCARD_LIST:
          if (resultCode == Result.Ok)
          {
            // A card chosen in the list becomes the current card.
            var mBankCard = JsonConvert.DeserializeObject<BankCard>(data.GetStringExtra("paramBankCard"));
            CardOnlineSelected(mBankCard);
            return;
          }
          else if (resultCode == Result.Canceled)
          {
            // On cancel, the list may have deleted the current card, so the selection is checked
            // again against the stored cards.
            CardOnlineChanged();
          }
          break;
      }
      Overload.SetEnabled(btnSendOrder, true);
    }

    /// <summary>
    /// Starts OrderSendForm with all the original checkout extras. It then overrides the comment,
    /// the payment type and name, and the wallet and card fields for the chosen method, and adds
    /// the ticked bonus wallets and the check-in result.
    /// </summary>
    void ShowSendOrderForm()
    {
      Intent intent = new Intent(this, typeof(OrderSendForm));
      intent.PutExtras(Intent.Extras);

      intent.PutExtra("paramComment", comment);
      // Wallet-pay extras are reset to empty or false first and filled in only for the Google Pay
      // branch.
      intent.PutExtra("paramGooglePayGateway", string.Empty);
      intent.PutExtra("paramGooglePayMerchantId", string.Empty);
      intent.PutExtra("paramOnlinePayTest", false);
      if (isCard)
      {
        intent.PutExtra("paramPaymentType", configExternal.OnlinePayTypeCode);
        intent.PutExtra("paramPaymentName", lblCard.Text);
        // A card is saved only if the card panel is shown, saving is ticked and a new card is
        // being entered, meaning no token is selected.
        intent.PutExtra("paramSaveCardOnline", Overload.IsVisible(vCardOnline) && isCardOnlineSave && UtilShared.IsNull(cardOnlineToken));
        intent.PutExtra("paramCardOnlineRebillId", cardOnlineToken);
      }
      else if (isCardGooglePay)
      {
        intent.PutExtra("paramPaymentType", configExternal.OnlinePayTypeCode);
        intent.PutExtra("paramPaymentName", "Google Pay");
        intent.PutExtra("paramGooglePayGateway", googlePayGateway);
        intent.PutExtra("paramGooglePayMerchantId", googlePayMerchantId);
        intent.PutExtra("paramOnlinePayTest", onlinePayTest);
      }
      else if (isCardApplePay || isCardSbp)
      {
        intent.PutExtra("paramPaymentType", configExternal.OnlinePayTypeCode);
        intent.PutExtra("paramPaymentName", isCardSbp ? "Система быстрых платежей" : "Apple Pay");
      }
      else if (isCardCourier)
      {
        intent.PutExtra("paramPaymentType", "CARD");
        intent.PutExtra("paramPaymentName", lblCardCourier.Text);
      }
      else
      {
        intent.PutExtra("paramPaymentType", "CASH");
        intent.PutExtra("paramPaymentName", lblCash.Text);
      }

      // Builds the wallets to send, one entry per ticked wallet, with the amount the user chose
      // rather than the amount offered.
      if (bonusPaymentList != null && bonusPaymentList.Any() && bonusPaymentList.Any(x => x.Checked))
      {
        var bonusPaymentSendList = new List<ApiDeliveryWorker.Bonus.WalletCodeInfo>();
        for (var i = 0; i < bonusPaymentList.Count; i++)
        {
          if (!bonusPaymentList[i].Checked) continue;
          var bonusPaymentSend = new ApiDeliveryWorker.Bonus.WalletCodeInfo()
          {
            Code = bonusAvailableList[i].Code,
            HoldCode = bonusAvailableList[i].HoldCode,
            Name = bonusAvailableList[i].Name,
            ProgramType = bonusAvailableList[i].ProgramType,
            WalletList = bonusAvailableList[i].WalletList,
            Sum = bonusPaymentList[i].Sum,
          };
          if (bonusAvailableList[i].WalletList != null)
          {
            // If the chosen amount differs from the sub-wallets' total, it is spread over them in
            // order. Each takes as much as it has until the amount runs out: sub-wallets of 300
            // and 500 with 600 chosen send 300 and 300, and the loop stops there.
            if
            (bonusPaymentSend.Sum != bonusAvailableList[i].WalletList.Sum(w => w.Sum))
            {
              bonusPaymentSend.WalletList = new List<ApiDeliveryWorker.Bonus.WalletInfo>();
              var sumLeft = bonusPaymentSend.Sum;
              foreach (var w in bonusAvailableList[i].WalletList)
              {
                var walletSend = new ApiDeliveryWorker.Bonus.WalletInfo
                {
                  Sum = w.Sum,
                  WalletId = w.WalletId,
                };
                if (walletSend.Sum <= sumLeft)
                {
                  sumLeft -= walletSend.Sum;
                }
                else
                {
                  walletSend.Sum = sumLeft;
                  sumLeft = 0;
                }
                bonusPaymentSend.WalletList.Add(walletSend);
                if (sumLeft <= 0) break;
              }
            }
          }
          bonusPaymentSendList.Add(bonusPaymentSend);
        }
        intent.PutExtra("paramBonusPaymentList", UtilShared.Serialized(bonusPaymentSendList));
      }
      intent.PutExtra("paramCheckinResult", UtilShared.Serialized(checkinResult));
      StartActivityForResult(intent, REQUESTCODE_ORDER_SEND);
      OverridePendingTransition(Resource.Animation.enter_right_left, Resource.Animation.move_left);
    }

    /// <summary>
    /// Opens the online payment screen for the built orderRequest, so CreateOrder must have filled
    /// it first. Any selection other than Google Pay or SBP is sent with the BankCard subtype and
    /// empty wallet-pay values.
    /// </summary>
    public void ShowOnlinePayForm()
    {
      // Оплата онлайн
      string googlePayGateway = string.Empty;
      string googlePayMerchantId = string.Empty;
      bool saveCardOnline = false;
      bool onlinePayTest = false;
      string cardOnlineRebillId = string.Empty;

      OnlinePaySubtypeEnum onlinePaySubtype = OnlinePaySubtypeEnum.BankCard;
      if (isCard)
      {
        // Same save-card rule as in ShowSendOrderForm; the selected card's token is passed as the
        // rebill id, or null for a new card.
        saveCardOnline = Overload.IsVisible(vCardOnline) && isCardOnlineSave && UtilShared.IsNull(cardOnlineToken);
        cardOnlineRebillId = cardOnlineToken;
      }
      else
      if (isCardGooglePay)
      {
        onlinePaySubtype = OnlinePaySubtypeEnum.GooglePay;
        googlePayGateway = this.googlePayGateway;
        googlePayMerchantId = this.googlePayMerchantId;
        onlinePayTest = this.onlinePayTest;
      }
      else
      if (isCardSbp)
      {
        onlinePaySubtype = OnlinePaySubtypeEnum.Sbp;
      }

      OnlinePayForm.Show(this, REQUESTCODE_ONLINE_PAY, orderRequest, saveCardOnline, cardOnlineRebillId, onlinePaySubtype, googlePayGateway, googlePayMerchantId, onlinePayTest);
    }

    /// <summary>
    /// Used when no online payment is needed; the result returns under REQUESTCODE_ORDER_SEND_NEW.
    /// </summary>
    public void ShowSendOrderNewForm()
    {
      OrderSendNewForm.Show(this, REQUESTCODE_ORDER_SEND_NEW, orderRequest);
    }

    /// <summary>
    /// The back button doubles as the form title.
    /// </summary>
    void SetFormTitle(string title)
    {
      Overload.SetText(btnBack, title);
    }

    /// <summary>
    /// Draws or clears the cash tile's highlight. When selecting, it clears the other tiles and
    /// refreshes the send button. A hidden tile returns at once, and deselect calls pass false, so
    /// the tiles do not call each other in a loop.
    /// </summary>
    void btnCashSelected(bool isSelected = true)
    {
      if (!Overload.IsVisible(vCash)) return;
      vCash.Background = (isSelected ? Resources.GetDrawable(Resource.Drawable.ToggleButton__activebox, null) : null);
      Util.SetTextFont(isSelected, lblCash);
      if (isSelected)
      {
        btnCardSelected(false);
        btnCardGooglePaySelected(false);
        btnCardSbpSelected(false);
        btnCardCourierSelected(false);
        UpdateButtonSendOrderStyle();
      }
    }

    /// <summary>
    /// Same highlight logic for the online card tile, clearing cash, Google Pay, SBP and courier
    /// card.
    /// </summary>
    void btnCardSelected(bool isSelected = true)
    {
      if (!Overload.IsVisible(vCard)) return;
      vCard.Background = (isSelected ? Resources.GetDrawable(Resource.Drawable.ToggleButton__activebox, null) : null);
      Util.SetTextFont(isSelected, lblCard);
      if (isSelected)
      {
        btnCashSelected(false);
        btnCardGooglePaySelected(false);
        btnCardSbpSelected(false);
        btnCardCourierSelected(false);
        UpdateButtonSendOrderStyle();
      }
    }

    void btnCardApplePaySelected(bool isSelected = true)
    {
    }

    /// <summary>
    /// Same highlight logic for the Google Pay tile.
    /// </summary>
    void btnCardGooglePaySelected(bool isSelected = true)
    {
      if (!Overload.IsVisible(vGooglePay)) return;
      vGooglePay.Background = (isSelected ? Resources.GetDrawable(Resource.Drawable.ToggleButton__activebox, null) : null);
      Util.SetTextFont(isSelected, lblGooglePay);
      if (isSelected)
      {
        btnCashSelected(false);
        btnCardSelected(false);
        btnCardSbpSelected(false);
        btnCardCourierSelected(false);
        UpdateButtonSendOrderStyle();
      }
    }

    /// <summary>
    /// Same highlight logic for the SBP tile.
    /// </summary>
    void btnCardSbpSelected(bool isSelected = true)
    {
      if (!Overload.IsVisible(vCardSbp)) return;
      vCardSbp.Background = (isSelected ? Resources.GetDrawable(Resource.Drawable.ToggleButton__activebox, null) : null);
      Util.SetTextFont(isSelected, lblCardSbp);
      if (isSelected)
      {
        btnCashSelected(false);
        btnCardSelected(false);
        btnCardGooglePaySelected(false);
        btnCardCourierSelected(false);
        UpdateButtonSendOrderStyle();
      }
    }

    /// <summary>
    /// Picks the send button's look from the selected method and sumPay. Google Pay with something
    /// to pay shows a logo with no text, dark on a light bottom panel and light otherwise. The
    /// online card with a positive sum reads "Далее"; everything else reads "Отправить".
    /// </summary>
    void UpdateButtonSendOrderStyle()
    {
      if (isCardGooglePay && sumPay > 0)
      {
        Overload.SetText(btnSendOrder, string.Empty);
        if (Util.IsLight(AppColor.ListItemBottomPanelBG))
        {
          btnSendOrder.Background = Resources.GetDrawable(Resource.Drawable.ToggleButton__savegooglepaybuttonblack, null);
          btnSendOrder.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, Resources.GetDrawable(Resource.Drawable.GooglePayClick, null), null, null);
          return;
        }
        btnSendOrder.Background = Resources.GetDrawable(Resource.Drawable.ToggleButton__savegooglepaybutton, null);
        btnSendOrder.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, Resources.GetDrawable(Resource.Drawable.GooglePay, null), null, null);
        return;
      }
      // A zero payable sum, for example when bonuses cover the whole order, goes straight to
      // sending, so the button does not say "next".
      if (sumPay > 0 && isCard)
      {
        Overload.SetText(btnSendOrder, "Далее".ToUpper());
      }
      else
      {
        Overload.SetText(btnSendOrder, "Отправить".ToUpper());
      }
      btnSendOrder.Background = Resources.GetDrawable(Resource.Drawable.ToggleButton__activebutton, null);
      btnSendOrder.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, null, null);
    }

    /// <summary>
    /// Shows or hides the save-card option; CardOnlineSelected shows it only for a new card.
    /// </summary>
    void CardOnlineSaverVisible(bool isVisible)
    {
      Overload.SetVisible(btnCardOnlineSave, isVisible, true);
    }

    /// <summary>
    /// Highlight logic for the courier card tile. Selecting it clears cash, online card and Google
    /// Pay.
    /// </summary>
    void btnCardCourierSelected(bool isSelected = true)
    {
      if (!Overload.IsVisible(vCardCourier)) return;
      vCardCourier.Background = (isSelected ? Resources.GetDrawable(Resource.Drawable.ToggleButton__activebox, null) : null);
      Util.SetTextFont(isSelected, lblCardCourier);
      if (isSelected)
      {
        btnCashSelected(false);
        btnCardSelected(false);
        btnCardGooglePaySelected(false);
        UpdateButtonSendOrderStyle();
      }
    }

    /// <summary>
    /// Checks one banknote toggle. When selecting, it unchecks the other toggles and hides the
    /// custom amount field. Hidden toggles are skipped, and the deselect calls use false, so there
    /// is no recursion.
    /// </summary>
    void btnDeposit500Selected(bool isSelected = true)
    {
      if (!Overload.IsVisible(btnDeposit500)) return;
      btnDeposit500.Checked = isSelected;
      Util.SetTextFont(isSelected, btnDeposit500);
      if (isSelected)
      {
        btnDeposit1000Selected(false);
        btnDeposit2000Selected(false);
        btnDeposit5000Selected(false);
        btnDepositCustomSelected(false);
        Overload.SetHidden(eDepositCustom);
      }
    }

    void btnDeposit1000Selected(bool isSelected = true)
    {
      if (!Overload.IsVisible(btnDeposit1000)) return;
      btnDeposit1000.Checked = isSelected;
      Util.SetTextFont(isSelected, btnDeposit1000);
      if (isSelected)
      {
        btnDeposit500Selected(false);
        btnDeposit2000Selected(false);
        btnDeposit5000Selected(false);
        btnDepositCustomSelected(false);
        Overload.SetHidden(eDepositCustom);
      }
    }

    void btnDeposit2000Selected(bool isSelected = true)
    {
      if (!Overload.IsVisible(btnDeposit2000)) return;
      btnDeposit2000.Checked = isSelected;
      Util.SetTextFont(isSelected, btnDeposit2000);
      if (isSelected)
      {
        btnDeposit500Selected(false);
        btnDeposit1000Selected(false);
        btnDeposit5000Selected(false);
        btnDepositCustomSelected(false);
        Overload.SetHidden(eDepositCustom);
      }
    }

    void btnDeposit5000Selected(bool isSelected = true)
    {
      if (!Overload.IsVisible(btnDeposit5000)) return;
      btnDeposit5000.Checked = isSelected;
      Util.SetTextFont(isSelected, btnDeposit5000);
      if (isSelected)
      {
        btnDeposit500Selected(false);
        btnDeposit1000Selected(false);
        btnDeposit2000Selected(false);
        btnDepositCustomSelected(false);
        Overload.SetHidden(eDepositCustom);
      }
    }

    /// <summary>
    /// The custom toggle also drives the visibility of the amount field, which appears only while
    /// it is checked.
    /// </summary>
    void btnDepositCustomSelected(bool isSelected = true)
    {
      if (!Overload.IsVisible(btnDepositCustom)) return;
      btnDepositCustom.Checked = isSelected;
      Overload.SetVisible(eDepositCustom, isSelected);
      Util.SetTextFont(isSelected, btnDepositCustom);
      if (isSelected)
      {
        btnDeposit500Selected(false);
        btnDeposit1000Selected(false);
        btnDeposit2000Selected(false);
        btnDeposit5000Selected(false);
      }
    }

    /// <summary>
    /// Recomputes the amount left to pay from the ticked wallets and refreshes the label and the
    /// send button. Example: sum 1500 with ticked wallets of 200 and 300 gives sumPay 1000.
    /// </summary>
    void DisplaySumPay()
    {
      decimal sumBonus = 0;
      if (bonusPaymentList != null && bonusPaymentList.Any() && bonusPaymentList.Any(b => b.Checked))
      {
        sumBonus = bonusPaymentList.Where(b => b.Checked).Sum(b => b.Sum);
      }
      sumPay = sum - sumBonus;
      Overload.SetText(lblSumPay, UtilShared.ToCurrencyStr(sumPay, true));
      UpdateButtonSendOrderStyle();
    }

    void ScrollGoDown()
    {
    }

    /// <summary>
    /// Clears self before finishing so nothing else reaches the form while it closes, then plays
    /// the slide-right exit animation.
    /// </summary>
    public void CloseForm()
    {
      self = null;
      Finish();
      OverridePendingTransition(0, Resource.Animation.move_right);
    }

    /// <summary>
    /// A form flagged to close, after the no-payment dialog, finishes on resume instead of
    /// refreshing.
    /// </summary>
    protected override void OnResume()
    {
      base.OnResume();
      if (isCloseForm)
      {
        CloseForm();
        return;
      }
      OnResumeForm();
    }

    protected override void OnPause()
    {
      base.OnPause();
      // Marks the form invisible so promo image updates are not applied while it is paused.
      OnStopForm();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      // Unhooks the app-wide image update event so the destroyed activity is not called again.
      UnSubscribeEvent();
    }

    public override void OnBackPressed()
    {
      base.OnBackPressed();
      OverridePendingTransition(0, Resource.Animation.move_right);
    }

    /// <summary>
    /// Shows a stored photo in an ImageView. The view is hidden first, its height is set from the
    /// bitmap's aspect ratio scaled to the configured full width and capped at that size, and
    /// Picasso then loads the file and shows the view on success.
    /// </summary>
    public static void LoadImage(ImageView imageView, string fileName)
    {
      Overload.SetHidden(imageView);
      Bitmap bitmap = DatabaseHelper.GetPhoto(fileName, AppSettings.ImageSizeFull);
      // No bitmap in the database leaves the view hidden and its size unchanged.
      if (bitmap == null) return;
      var heightMax = (float)AppSettings.ImageSizeFull;
      // Example: full size 800 and a 400×600 bitmap give scale 2 and height 1200, which is capped
      // to 800.
      float scale = (float)AppSettings.ImageSizeFull / (float)bitmap.Width;
      float heightImg = (float)(bitmap.Height * scale);
      heightImg = (heightImg > heightMax ? heightMax : heightImg);
      ViewGroup.LayoutParams new_param = imageView.LayoutParameters;
      new_param.Height = (int)Math.Round(heightImg);
      imageView.LayoutParameters = new_param;
      imageView.RequestLayout();

      // If the file check fails, the placeholder colour and a full-width layout of the maximum
      // height are applied instead of loading.
      if (!DatabaseHelper.CheckPhoto(fileName))
      {
        LoadImage_Error(null);
        return;
      }
      try
      {
        using (var mFile = new Java.IO.File(fileName))
        {
          Picasso.Get().Load(mFile).Into(imageView,
            () =>
            {
              Overload.SetVisible(imageView, true);
              imageView.SetBackgroundResource(Android.Resource.Color.Transparent);
            },
          LoadImage_Error);
        }
      }
      catch
      {
        LoadImage_Error(null);
      }

      // Shared failure path for the file check, the Picasso error callback and exceptions. It only
      // sets the placeholder background and size; it does not make the view visible.
      void LoadImage_Error(Java.Lang.Exception exception)
      {
        imageView.SetBackgroundColor(AppColor.ProductPhotoEmptyBG);
        imageView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)heightMax);
        imageView.RequestLayout();
      }
    }

    /// <summary>
    /// Removes the handler before adding it so repeated calls keep a single subscription, then
    /// marks the form visible.
    /// </summary>
    void SubscribeEvent()
    {
      UnSubscribeEvent();
      AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
      isFormVisible = true;
    }

    void UnSubscribeEvent()
    {
      AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
    }

    /// <summary>
    /// Handles app-wide image download notifications. Only payment promo images are used, and they
    /// are loaded on the UI thread because the event may be raised from another thread.
    /// </summary>
    void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
    {
      if (!isFormVisible) return;
      if (kind != TabHostForm.UpdateImageProgress.KindImage.PaymentPromo) return;
      if (isFormVisible)
      {
        RunOnUiThread(() =>
        {
          UpdateImage(fileName);
        });
      }
      else
      {
        updateImage = new TabHostForm.UpdateImageProgress(kind, id, fileName);
      }
      isUpdateImage = !isFormVisible;
    }

    /// <summary>
    /// The first resume after OnCreate finds isFormVisible already set by SubscribeEvent and
    /// returns. After a pause it marks the form visible and applies any stored image update.
    /// </summary>
    void OnResumeForm()
    {
      if (isFormVisible) return;
      isFormVisible = true;
      if (isUpdateImage && updateImage != null) UpdateImage(updateImage.FileName);
    }

    /// <summary>
    /// Dropping updateImage on pause means an update stored before the pause is not replayed.
    /// </summary>
    void OnStopForm()
    {
      isFormVisible = false;
      updateImage = null;
    }

    /// <summary>
    /// Sets the captions and fonts, hides the card panel, change panel and promo image, then builds
    /// the payment and bonus lists. The hiding must come first because InitPaymentTypeList
    /// auto-selects a method whose handler may show those views again.
    /// </summary>
    void OnCreateView()
    {
      // Меню
      Overload.SetVisible(imgCaptionBG, AppConfig.CaptionImageBG);
      Util.SetTextFont(AppConfig.FontSizeSmall, lblCardOnlineSave);
      SetFormTitle(UtilShared.ToUpper("Оплата", AppConfig.CaptionTextUpper));
      Overload.SetText(lblSumPayTitle, "К оплате".ToUpper());
      Overload.SetText(btnSendOrder, "Отправить".ToUpper());
      Overload.SetText(lblDeposit, "Сдача с...");
      Overload.SetText(lblAgreementTitle, "Продолжая, Вы принимаете");
      Overload.SetText(btnCardAgreement, "Соглашение об оплате");
      Overload.SetText(btnPrivacyPolicy, "Политика конфиденциальности");
      Overload.SetText(btnContractOffer, "Договор оферты");
      Overload.SetText(lblCardOnlineSave, "Сохранить карту");
      Util.SetTextFont(AppConfig.FontSizeSmall, btnCardAgreement, btnPrivacyPolicy, btnContractOffer, lblAgreementTitle);

      Util.SetTextFontBold(AppConfig.FontSizeLarge, lblSumPayTitle, lblSumPay);
      Util.SetTextColor(AppColor.FormText, lblSumPayTitle, lblSumPay);
      Overload.SetText(lblSumPay, UtilShared.ToCurrencyStr(sum, true));
      Overload.SetHidden(vCardOnline);
      Overload.SetHidden(vDeposit);
      Overload.SetHidden(imgPromo);
      // Отобразим список способов оплаты
      InitPaymentTypeList();
      Overload.SetHidden(btnCardAgreement);
      // Показать  кнопку политики безопасности
      Overload.SetVisible(btnPrivacyPolicy, UtilShared.IsNotNull(configExternal.PrivacyPolicyUrl) && configExternal.PrivacyPolicyUrlInOrderCheckout);
      // Показать  кнопку договора офертиы
      Overload.SetVisible(btnContractOffer, UtilShared.IsNotNull(configExternal.ContractOfferUrl) && configExternal.ContractOfferUrlInOrderCheckout);
      // Must run after the three link buttons have their final visibility.
      AgreementButtonAnylize();

      // Проверки
      Overload.SetVisible(vBonusPayment, isBonusAvailable && AppSettings.BonusSystem.IsBonusWalletAvailable && AppSettings.BonusSystem.IsActive && bonusAvailableList != null);

      decimalPlaces = configExternal.BonusDecimalPlaces;

      // Subscribes last, after the views the image handler uses have been set up.
      SubscribeEvent();
    }

    void AgreementButtonAnylize()
    {
      // The agreement block is shown if any of its three links is visible and hidden if none is.
      Overload.SetVisible(vAgreement, Overload.IsVisible(btnCardAgreement) || Overload.IsVisible(btnPrivacyPolicy) || Overload.IsVisible(btnContractOffer));
    }

    void btnCardAgreement_Click(object sender, EventArgs e)
    {
      OpenUrl(configExternal.OnlinePayAgreementUrl);
    }

    void btnPrivacyPolicy_Click(object sender, EventArgs e)
    {
      OpenUrl(configExternal.PrivacyPolicyUrl);
    }

    void btnContractOffer_Click(object sender, EventArgs e)
    {
      OpenUrl(configExternal.ContractOfferUrl);
    }

    /// <summary>
    /// Selects cash. A null sender, from auto-selection, skips vibration and scrolling. It shows
    /// the change checkbox and calls chkDeposit_Click with null to redraw the change panel from
    /// isDeposit without toggling it, then loads the cash promo image if one is configured.
    /// </summary>
    void btnCash_Click(object sender, EventArgs e)
    {
      if (sender != null) Util.VibrateLight(this);
      isCash = true;
      isCard = isCardApplePay = isCardGooglePay = isCardSbp = isCardCourier = false;
      btnCashSelected();
      btnCardSelected(false);
      btnCardApplePaySelected(false);
      btnCardGooglePaySelected(false);
      btnCardSbpSelected(false);
      btnCardCourierSelected(false);
      Overload.SetHidden(btnCardAgreement);
      AgreementButtonAnylize();
      Overload.SetVisible(chkDeposit);
      chkDeposit_Click(null, null);
      Overload.SetText(btnSendOrder, "Отправить".ToUpper());
      Util.SetTextFont(AppConfig.FontSizeSmall, btnSendOrder);
      Overload.SetHidden(vCardOnline);
      if (UtilShared.IsNotNull(AppSettings.PaymentCashPromoImageUrl))
      {
        // The organization is loaded once and reused for the promo image file names.
        if (organization == null) organization = DatabaseHelper.GetOrganization();
        LoadImage(imgPromo, DatabaseHelper.GetPhotoFileName("paymentCashPromoImageUrl", organization.Id, 0));
      }
      else Overload.SetHidden(imgPromo);
      if (sender != null) ScrollGoDown();
    }

    /// <summary>
    /// Selects the online card. The payment agreement link is shown when the config asks for it, a
    /// URL exists and online pay is active or the build is a bank review build.
    /// </summary>
    void btnCard_Click(object sender, EventArgs e)
    {
      if (sender != null) Util.VibrateLight(this);
      isCard = true;
      isCash = isCardApplePay = isCardGooglePay = isCardSbp = isCardCourier = false;
      Overload.SetVisible(btnCardAgreement, configExternal.OnlinePayAgreementInOrderCheckout
        && UtilShared.IsNotNull(configExternal.OnlinePayAgreementUrl)
        && (AppConfig.IsBankReviewBuild || configExternal.OnlinePayType != OnlinePayType.NotUsed));
      AgreementButtonAnylize();
      Overload.SetHidden(chkDeposit);
      Overload.SetHidden(vDeposit);
      btnCardSelected();
      btnCardApplePaySelected(false);
      btnCardGooglePaySelected(false);
      btnCardSbpSelected(false);
      btnCashSelected(false);
      btnCardCourierSelected(false);
      Overload.SetText(btnSendOrder, sumPay > 0 ? "Далее".ToUpper() : "Отправить".ToUpper());
      Util.SetTextFont(AppConfig.FontSizeSmall, btnSendOrder);
      Overload.SetHidden(vCardOnline);

      // The saved-card panel appears only if the config profile includes bank cards, saving is not
      // hidden and the bonus system is active. The default stored card is preselected, or "new
      // card" if there is none.
      if
      (
        configExternal.GetProfileList()?.Any(x => x == "bankcard") == true
        && !AppConfig.External.OnlinePaySaveCardHidden
        && AppSettings.BonusSystem.IsActive
      )
      {
        Overload.SetVisible(vCardOnline);
        BankCard defaultBankCard = null;

        var bankCardList = AppSettings.GetBankCardList(configExternal.OnlinePayType);
        if (bankCardList != null && bankCardList.Any())
        {
          var cardDefaultId = AppSettings.GetBankCardDefault();
          if (cardDefaultId != null)
          {
            defaultBankCard = AppSettings.GetBankCard((Guid)cardDefaultId, configExternal.OnlinePayType);
          }
        }
        // The picker arrow and its tap target are enabled only when there is at least one stored
        // card to choose from.
        CardOnlineSelectorVisible(bankCardList != null ? bankCardList.Any() : false);
        CardOnlineSelected(defaultBankCard);
      }
      if (UtilShared.IsNotNull(AppSettings.PaymentCardOnlinePromoImageUrl))
      {
        if (organization == null) organization = DatabaseHelper.GetOrganization();
        LoadImage(imgPromo, DatabaseHelper.GetPhotoFileName("paymentCardOnlinePromoImageUrl", organization.Id, 0));
      }
      else Overload.SetHidden(imgPromo);
      if (sender != null) ScrollGoDown();
    }

    /// <summary>
    /// Shows a stored card's name and brand and hides the save option. With null it shows "new
    /// card" in the warning colour, the generic brand logos and the save option, and clears the
    /// token.
    /// </summary>
    void CardOnlineSelected(BankCard bankCard)
    {
      if (bankCard != null)
      {
        Overload.SetText(lblCardOnlinePan, bankCard.Name);
        lblCardOnlinePan.SetTextColor(AppColor.FormText);
        CardOnlineTypeSet(bankCard.Type);
        CardOnlineSaverVisible(false);
        cardOnlineToken = bankCard.Token;
      }
      else
      {
        Overload.SetText(lblCardOnlinePan, $"{"Новая карта"} ****");
        lblCardOnlinePan.SetTextColor(AppColor.WarningText);
        CardOnlineTypeSet(null);
        CardOnlineSaverVisible(true);
        cardOnlineToken = null;
      }
    }

    /// <summary>
    /// Falls back to "new card" when no stored cards remain or the current token is no longer among
    /// them. A null token matches no card and also resets.
    /// </summary>
    void CardOnlineChanged()
    {
      var bankCardList = AppSettings.GetBankCardList(configExternal.OnlinePayType);
      if
      (
        bankCardList == null
        || bankCardList.Any(x => x.Token == cardOnlineToken) == false
      )
      {
        CardOnlineSelected(null);
      }
    }

    void CardOnlineSaveSetMarker()
    {
      Overload.SetImage(imgCardOnlineSave, (isCardOnlineSave ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff));
    }

    /// <summary>
    /// Flips the save-card choice and, unlike the tick-image handler in OnCreate, also stores it in
    /// AppSettings as the default for next time.
    /// </summary>
    void btnCardOnlineSave_Click(object sender, EventArgs e)
    {
      isCardOnlineSave = !isCardOnlineSave;
      AppSettings.SetCardOnlineSave(isCardOnlineSave);
      CardOnlineSaveSetMarker();
    }

    /// <summary>
    /// Hides and disables the card picker when there are no stored cards to choose from.
    /// </summary>
    void CardOnlineSelectorVisible(bool isVisible)
    {
      Overload.SetVisible(imgCardOnlineSelect, isVisible, true);
      Overload.SetEnabled(btnCardOnlineSelect, isVisible);
    }

    /// <summary>
    /// A known brand shows its own icon and hides the generic ones; an unknown brand gets a generic
    /// card icon. With no card, the MasterCard and Visa logos are shown, and the Mir logo only when
    /// the locale is Russian.
    /// </summary>
    void CardOnlineTypeSet(BankCardTypeEnum? bankCardType)
    {
      if (bankCardType != null)
      {
        switch ((BankCardTypeEnum)bankCardType)
        {
          case BankCardTypeEnum.MasterCard: Overload.SetImage(imgCardOnlineType, Util.ResourcePayMasterCard); break;
          case BankCardTypeEnum.VISA: Overload.SetImage(imgCardOnlineType, Util.ResourcePayVisa); break;
          case BankCardTypeEnum.Mir: Overload.SetImage(imgCardOnlineType, Util.ResourcePayMir); break;
          default: Overload.SetImage(imgCardOnlineType, Util.ResourcePayMCard); break;
        }
      }
      Overload.SetVisible(imgCardOnlineType, bankCardType != null);
      Overload.SetVisible(imgMasterCard, bankCardType == null);
      Overload.SetVisible(imgVisa, bankCardType == null);
      Overload.SetVisible(imgMir, AppConfig.LocaleCode.ToLower() == "ru" && bankCardType == null);
    }

    /// <summary>
    /// Selects the Apple Pay option with the same agreement, change and promo handling as the other
    /// online methods. The button text depends on whether anything is left to pay.
    /// </summary>
    void btnCardApplePay_Click(object sender, EventArgs e)
    {
      if (sender != null) Util.VibrateLight(this);
      isCardApplePay = true;
      isCard = isCardGooglePay = isCardSbp = isCardCourier = isCash = false;
      Overload.SetVisible(btnCardAgreement, configExternal.OnlinePayAgreementInOrderCheckout
        && UtilShared.IsNotNull(configExternal.OnlinePayAgreementUrl)
        && (AppConfig.IsBankReviewBuild || configExternal.OnlinePayType != OnlinePayType.NotUsed));
      AgreementButtonAnylize();
      Overload.SetHidden(chkDeposit);
      Overload.SetHidden(vDeposit);
      btnCardApplePaySelected(true);
      btnCardSelected(false);
      btnCardGooglePaySelected(false);
      btnCardSbpSelected(false);
      btnCashSelected(false);
      btnCardCourierSelected(false);
      Overload.SetText(btnSendOrder, sumPay > 0 ? "\uF8FFPay" : "Отправить".ToUpper());
      Util.SetTextFont(sumPay > 0 ? AppConfig.FontSizeMedium : AppConfig.FontSizeSmall, btnSendOrder);
      Overload.SetHidden(vCardOnline);
      if (UtilShared.IsNotNull(AppSettings.PaymentCardOnlinePromoImageUrl))
      {
        if (organization == null) organization = DatabaseHelper.GetOrganization();
        LoadImage(imgPromo, DatabaseHelper.GetPhotoFileName("paymentCardOnlinePromoImageUrl", organization.Id, 0));
      }
      else Overload.SetHidden(imgPromo);
      if (sender != null) ScrollGoDown();
    }

    /// <summary>
    /// Selects Google Pay. With a positive sum the text is cleared because
    /// UpdateButtonSendOrderStyle, called from btnCardGooglePaySelected, draws the logo instead.
    /// </summary>
    void btnCardGooglePay_Click(object sender, EventArgs e)
    {
      isCardGooglePay = true;
      isCard = isCardApplePay = isCardCourier = isCardSbp = isCash = false;
      Overload.SetVisible(btnCardAgreement, configExternal.OnlinePayAgreementInOrderCheckout
        && UtilShared.IsNotNull(configExternal.OnlinePayAgreementUrl)
        && (AppConfig.IsBankReviewBuild || configExternal.OnlinePayType != OnlinePayType.NotUsed));
      AgreementButtonAnylize();
      Overload.SetHidden(chkDeposit);
      Overload.SetHidden(vDeposit);
      btnCardGooglePaySelected();
      btnCardSelected(false);
      btnCardApplePaySelected(false);
      btnCardSbpSelected(false);
      btnCashSelected(false);
      btnCardCourierSelected(false);
      Overload.SetText(btnSendOrder, sumPay > 0 ? string.Empty : "Отправить".ToUpper());
      Overload.SetHidden(vCardOnline);
      if (UtilShared.IsNotNull(AppSettings.PaymentCardOnlinePromoImageUrl))
      {
        if (organization == null) organization = DatabaseHelper.GetOrganization();
        LoadImage(imgPromo, DatabaseHelper.GetPhotoFileName("paymentCardOnlinePromoImageUrl", organization.Id, 0));
      }
      else Overload.SetHidden(imgPromo);
      if (sender != null) ScrollGoDown();
    }

    /// <summary>
    /// Selects SBP; like the online card, the button reads "next" only when something is left to
    /// pay.
    /// </summary>
    void btnCardSbp_Click(object sender, EventArgs e)
    {
      if (sender != null) Util.VibrateLight(this);
      isCardSbp = true;
      isCard = isCardApplePay = isCardGooglePay = isCardCourier = isCash = false;
      Overload.SetVisible(btnCardAgreement, configExternal.OnlinePayAgreementInOrderCheckout
        && UtilShared.IsNotNull(configExternal.OnlinePayAgreementUrl)
        && (AppConfig.IsBankReviewBuild || configExternal.OnlinePayType != OnlinePayType.NotUsed));
      AgreementButtonAnylize();
      Overload.SetHidden(chkDeposit);
      Overload.SetHidden(vDeposit);
      btnCardSbpSelected(true);
      btnCardApplePaySelected(false);
      btnCardSelected(false);
      btnCardGooglePaySelected(false);
      btnCashSelected(false);
      btnCardCourierSelected(false);
      Overload.SetText(btnSendOrder, sumPay > 0 ? "Далее".ToUpper() : "Отправить".ToUpper());
      Util.SetTextFont(AppConfig.FontSizeSmall, btnSendOrder);
      Overload.SetHidden(vCardOnline);
      if (UtilShared.IsNotNull(AppSettings.PaymentCardOnlinePromoImageUrl))
      {
        if (organization == null) organization = DatabaseHelper.GetOrganization();
        LoadImage(imgPromo, DatabaseHelper.GetPhotoFileName("paymentCardOnlinePromoImageUrl", organization.Id, 0));
      }
      else Overload.SetHidden(imgPromo);
      if (sender != null) ScrollGoDown();
    }

    /// <summary>
    /// Selects card payment to the courier, which hides the agreement, change and saved-card panels
    /// and uses the courier promo image if one is set.
    /// </summary>
    void btnCardCourier_Click(object sender, EventArgs e)
    {
      if (sender != null) Util.VibrateLight(this);
      isCardCourier = true;
      isCard = isCardApplePay = isCardGooglePay = isCardSbp = isCash = false;
      Overload.SetHidden(btnCardAgreement);
      AgreementButtonAnylize();
      Overload.SetHidden(chkDeposit);
      Overload.SetHidden(vDeposit);
      btnCardCourierSelected();
      btnCashSelected(false);
      btnCardSelected(false);
      btnCardApplePaySelected(false);
      btnCardGooglePaySelected(false);
      Overload.SetText(btnSendOrder, "Отправить".ToUpper());
      Util.SetTextFont(AppConfig.FontSizeSmall, btnSendOrder);
      Overload.SetHidden(vCardOnline);
      if (UtilShared.IsNotNull(AppSettings.PaymentCardCourierPromoImageUrl))
      {
        if (organization == null) organization = DatabaseHelper.GetOrganization();
        LoadImage(imgPromo, DatabaseHelper.GetPhotoFileName("paymentCardCourierPromoImageUrl", organization.Id, 0));
      }
      else Overload.SetHidden(imgPromo);
      if (sender != null) ScrollGoDown();
    }

    /// <summary>
    /// A real tap toggles the change option; a null sender only syncs the panel and tick with the
    /// current state. Turning it on with no banknote flag set picks 500, matching the toggle
    /// pre-selected in InitDepositSwitcher.
    /// </summary>
    void chkDeposit_Click(object sender, EventArgs e)
    {
      if (sender != null) isDeposit = !isDeposit;
      Overload.SetVisible(vDeposit, isDeposit);
      Overload.SetImage(imgDeposit, (isDeposit ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff));
      if (sender != null && isDeposit) ScrollGoDown();
      if (isDeposit && !isDeposit500 && !isDeposit1000 && !isDeposit2000 && !isDeposit5000 && !isDepositCustom)
      {
        isDeposit500 = true;
      }
    }

    /// <summary>
    /// Records the 500 choice and updates the toggles; the other banknote handlers below do the
    /// same for their amounts.
    /// </summary>
    void btnDeposit500_Click(object sender, EventArgs e)
    {
      isDeposit500 = true;
      isDeposit1000 = isDeposit2000 = isDeposit5000 = isDepositCustom = false;
      btnDeposit500Selected();
      btnDeposit1000Selected(false);
      btnDeposit2000Selected(false);
      btnDeposit5000Selected(false);
      btnDepositCustomSelected(false);
    }

    void btnDeposit1000_Click(object sender, EventArgs e)
    {
      isDeposit1000 = true;
      isDeposit500 = isDeposit2000 = isDeposit5000 = isDepositCustom = false;
      btnDeposit1000Selected();
      btnDeposit500Selected(false);
      btnDeposit2000Selected(false);
      btnDeposit5000Selected(false);
      btnDepositCustomSelected(false);
    }

    void btnDeposit2000_Click(object sender, EventArgs e)
    {
      isDeposit2000 = true;
      isDeposit500 = isDeposit1000 = isDeposit5000 = isDepositCustom = false;
      btnDeposit2000Selected();
      btnDeposit500Selected(false);
      btnDeposit1000Selected(false);
      btnDeposit5000Selected(false);
      btnDepositCustomSelected(false);
    }

    void btnDeposit5000_Click(object sender, EventArgs e)
    {
      isDeposit5000 = true;
      isDeposit500 = isDeposit1000 = isDeposit2000 = isDepositCustom = false;
      btnDeposit5000Selected();
      btnDeposit500Selected(false);
      btnDeposit1000Selected(false);
      btnDeposit2000Selected(false);
      btnDepositCustomSelected(false);
    }

    /// <summary>
    /// Choosing a custom amount also reveals the amount field through btnDepositCustomSelected.
    /// </summary>
    void btnDepositCustom_Click(object sender, EventArgs e)
    {
      isDepositCustom = true;
      isDeposit500 = isDeposit1000 = isDeposit2000 = isDeposit5000 = false;
      btnDepositCustomSelected();
      btnDeposit500Selected(false);
      btnDeposit1000Selected(false);
      btnDeposit2000Selected(false);
      btnDeposit5000Selected(false);
    }

    /// <summary>
    /// Blocks sending when change is requested with a custom amount left empty (focusing that
    /// field), or when the device is offline. Each failure shows a toast and returns false.
    /// </summary>
    bool CheckForm()
    {
      if ((isDeposit && isDepositCustom && string.IsNullOrEmpty(Overload.GetText(eDepositCustom))))
      {
        Util.ToastShow("Сумма сдачи указана некорректно");
        Overload.SetFocus(eDepositCustom);
        return false;
      }
      if (!Util.IsOnline(this))
      {
        Util.ToastShow("Отсутствует подключение");
        return false;
      }
      return true;
    }

    void SendOrder()
    {
      // Adds the change request to the comment, then either hands over to OrderSendForm or builds
      // the order here. The comment is re-read from the intent each time, so repeated sends do not
      // append the text twice. Example: "Домофон" with 1000 becomes "Домофон. Подготовить сдачу с
      // 1000 ₽".
      void btnSendOrderConfirm()
      {
        var strMessage = string.Empty;
        if (isCash && isDeposit)
        {
          if (isDeposit500) strMessage = string.Format("Подготовить сдачу с 500 {0}", "₽");
          else if (isDeposit1000) strMessage = string.Format("Подготовить сдачу с 1000 {0}", "₽");
          else if (isDeposit2000) strMessage = string.Format("Подготовить сдачу с 2000 {0}", "₽");
          else if (isDeposit5000) strMessage = string.Format("Подготовить сдачу с 5000 {0}", "₽");
          else if (isDepositCustom) strMessage = string.Format("Подготовить сдачу с {0} {1}", Overload.GetText(eDepositCustom), "₽");
        }
        comment = Intent.GetStringExtra("paramComment");
        if (UtilShared.IsNotNull(strMessage)) comment = comment + (UtilShared.IsNotNull(comment) ? ". " : "") + strMessage;

        // Unless orders are sent asynchronously, two specific online pay types go through
        // OrderSendForm; every other case builds the request in CreateOrder.
        if (!configExternal.SendOrderAsync)
        {
          if (configExternal.OnlinePayType == OnlinePayType.CloudPayments
            || configExternal.OnlinePayType == OnlinePayType.Paysera)
          {
            ShowSendOrderForm();
            return;
          }
        }
        CreateOrder();
      }
      if (!CheckForm()) return;
      if
      (
        UtilShared.IsNotNull(string.Empty)
        && AppSettings.StartAppWithoutInternet
      )
      {
        // Если клиент работает с ограничениями, сообщие об этом
        var dialog = new PopupSimpleDialog("Оформление", string.Empty, "OK", null, null);
        dialog.OkClick -= btnSendOrderConfirm;
        dialog.OkClick += btnSendOrderConfirm;
        dialog.Show(this);
        return;
      }
      btnSendOrderConfirm();
    }

    /// <summary>
    /// Builds and sends the order. It picks the payment code and name from the selection flags,
    /// builds the bonus wallets the same way as ShowSendOrderForm, creates the request through
    /// CreateOrderHelper and assigns a stable ExternalId. It may check the order with the server,
    /// then opens online payment or the plain send screen.
    /// </summary>
    async void CreateOrder()
    {
      // Определим способ оплаты
      string paymentTypeCode;
      string paymentTypeName;

      if (isCard)
      {
        paymentTypeCode = configExternal.OnlinePayTypeCode;
        paymentTypeName = lblCard.Text;
      }
      else if (isCardGooglePay)
      {
        paymentTypeCode = configExternal.OnlinePayTypeCode;
        paymentTypeName = "Google Pay";
      }
      else if (isCardApplePay)
      {
        paymentTypeCode = configExternal.OnlinePayTypeCode;
        paymentTypeName = "Apple Pay";
      }
      else if (isCardSbp)
      {
        paymentTypeCode = configExternal.OnlinePayTypeCode;
        paymentTypeName = "Система быстрых платежей";
      }
      else if (isCardCourier)
      {
        paymentTypeCode = "CARD";
        paymentTypeName = lblCardCourier.Text;
      }
      else
      {
        paymentTypeCode = "CASH";
        paymentTypeName = lblCash.Text;
      }

      // Same greedy split over sub-wallets as in ShowSendOrderForm; null means no bonus is spent.
      List<ApiDeliveryWorker.Bonus.WalletCodeInfo> bonusPaymentSendList = null;
      if (bonusPaymentList != null && bonusPaymentList.Any() && bonusPaymentList.Any(x => x.Checked))
      {
        bonusPaymentSendList = new List<ApiDeliveryWorker.Bonus.WalletCodeInfo>();
        for (var i = 0; i < bonusPaymentList.Count; i++)
        {
          if (!bonusPaymentList[i].Checked) continue;
          var bonusPaymentSend = new ApiDeliveryWorker.Bonus.WalletCodeInfo()
          {
            Code = bonusAvailableList[i].Code,
            HoldCode = bonusAvailableList[i].HoldCode,
            Name = bonusAvailableList[i].Name,
            ProgramType = bonusAvailableList[i].ProgramType,
            WalletList = bonusAvailableList[i].WalletList,
            Sum = bonusPaymentList[i].Sum,
          };
          if (bonusAvailableList[i].WalletList != null)
          {
            if
            (bonusPaymentSend.Sum != bonusAvailableList[i].WalletList.Sum(w => w.Sum))
            {
              bonusPaymentSend.WalletList = new List<ApiDeliveryWorker.Bonus.WalletInfo>();
              var sumLeft = bonusPaymentSend.Sum;
              foreach (var w in bonusAvailableList[i].WalletList)
              {
                var walletSend = new ApiDeliveryWorker.Bonus.WalletInfo
                {
                  Sum = w.Sum,
                  WalletId = w.WalletId,
                };
                if (walletSend.Sum <= sumLeft)
                {
                  sumLeft -= walletSend.Sum;
                }
                else
                {
                  walletSend.Sum = sumLeft;
                  sumLeft = 0;
                }
                bonusPaymentSend.WalletList.Add(walletSend);
                if (sumLeft <= 0) break;
              }
            }
          }
          bonusPaymentSendList.Add(bonusPaymentSend);
        }
      }

      try
      {
        var orderReqeustHelper = new CreateOrderHelper
        {
          Phone = phone,
          Name = name,
          IsSelfService = isSelfService,
          IsSelfInside = isSelfInside,
          Address = address,
          Terminal = terminal,
          PersonsCount = personCount,
          Comment = comment,
          IsManualDeliveryDate = isManualDeliveryDate,
          DeliveryDate = deliveryDate,
          PaymentTypeCode = paymentTypeCode,
          PaymentTypeName = paymentTypeName,
          PromocodeApplied = promocodeApplied,
          NoCall = noCall,
          ContactlessDescription = contactlessDescription,
          BookTable = bookTable,
          DeliveryServiceProduct = deliveryServiceProduct,
          ServiceFeeProduct = serviceFeeProduct,
          CheckinResult = checkinResult,
          BonusPaymentList = bonusPaymentSendList,
          RequestSource = RequestSourceEnum.OrderSend,
          CustomCheckFirst = customCheckFirst,
          CustomCheckSecond = customCheckSecond,
        };
        // A failure while preparing shows its message and leaves orderRequest null, which skips
        // everything below.
        orderRequest = orderReqeustHelper.PrepareOrderRequest();
      }
      catch (Exception exception)
      {
        Util.ShowPopupDialog(this, "Отправка заказа", exception.Message);
        orderRequest = null;
      }

      if (orderRequest != null)
      {
        #region Проверка состояния заказа, при повторных отправках разных заказов
        if (orderRequestList == null) orderRequestList = new Dictionary<Guid, string>();
        // The creation and client timestamps are blanked before serializing so two sends of the
        // same order produce identical strings and reuse one ExternalId. They are restored
        // afterwards.
        var orderCreate = orderRequest.Order.DateCreate;
        var clientDateNow = orderRequest.ClientDateNow;
        orderRequest.Order.DateCreate = DateTime.MinValue;
        orderRequest.ClientDateNow = null;
        var strOrderRequest = UtilShared.Serialized(orderRequest);
        if (orderRequestList.Count > 0)
        {
          foreach (var orderRequestOne in orderRequestList)
          {
            if (orderRequestOne.Value == strOrderRequest)
            {
              orderRequest.Order.ExternalId = orderRequestOne.Key;
              break;
            }
          }
        }
        // A request not seen before gets a new GUID, recorded against its serialized form.
        if (orderRequest.Order.ExternalId == null)
        {
          orderRequest.Order.ExternalId = Guid.NewGuid();
          orderRequestList.Add((Guid)orderRequest.Order.ExternalId, strOrderRequest);
        }
        orderRequest.Order.DateCreate = orderCreate;
        orderRequest.ClientDateNow = clientDateNow;
        #endregion

        // With server checking enabled, the order is validated under a wait dialog. A thrown error
        // or a problem text stops here with a popup; otherwise the server may replace the customer
        // and the order type.
        if (AppConfig.External.SendOrderBiz)
        {
          var dialog = new PopupWaitDialogHelper(this, "Оформление");
          dialog.Show();
          Exception errorCheck = null;
          CheckCreateOrderResult result = null;
          try
          {
            result = await ApiDeliveryWorker.CheckCreateOrderAsync(orderRequest);
          }
          catch (Exception ex)
          {
            errorCheck = ex;
          }
          await dialog.Hide();
          if (errorCheck != null)
          {
            Util.ShowPopupDialog(this, "Отправка заказа", errorCheck.Message);
            return;
          }
          if (result != null)
          {
            if (UtilShared.IsNotNull(result.Problem))
            {
              Util.ShowPopupDialog(this, "Отправка заказа", result.Problem);
              return;
            }
            if (result.Customer != null) orderRequest.Customer = result.Customer;
            if (result.OrderTypeId != null) orderRequest.Order.OrderTypeId = result.OrderTypeId;
          }
          // If the server moved the order to another terminal, the id is updated and the
          // restaurant name taken from the local terminal list when the id is found there.
          if
          (
            result?.DeliveryRestriction?.DeliveryTerminalId != null
            && result?.DeliveryRestriction?.DeliveryTerminalId != orderRequest.DeliveryTerminalId
          )
          {
            // Обновим информацио о новом рестарторане доставки
            orderRequest.DeliveryTerminalId = result.DeliveryRestriction.DeliveryTerminalId;
            var terminalList = await DatabaseHelper.GetTerminalListAsync();
            var terminalSelectedList = terminalList?.Where(x => x.Id == orderRequest.DeliveryTerminalId);
            if (terminalSelectedList != null && terminalSelectedList.Any())
            {
              orderRequest.DeliveryRestaurantName = terminalSelectedList.First().Name;
            }
          }
        }
        // The online pay screen is used only when the online code is chosen and the prepared order
        // has payment items; otherwise the order goes to OrderSendNewForm.
        if
        (
          paymentTypeCode == AppConfig.External.OnlinePayTypeCode
          && orderRequest.Order.PaymentItems != null
          && orderRequest.Order.PaymentItems.Any()
        )
        {
          // For this pay type, a required payment application must be present on the device, or
          // the order is stopped with a message.
          if (configExternal.OnlinePayType == OnlinePayType.Payme && !Util.PaymentApplicationAvailable(configExternal.OnlinePayType, this))
          {
            Util.ShowPopupDialog(this, "Отправка заказа", "Выбранный тип оплаты недоступен");
            return;
          }
          ShowOnlinePayForm();
        }
        else
        {
          ShowSendOrderNewForm();
        }
      }
    }

    /// <summary>
    /// Applies a downloaded promo image only if its file name matches the selected method: the cash
    /// image while cash is selected, the courier image for courier card, and the online image for
    /// the online card. &amp;&amp; binds tighter than ||, so each name is paired with its own flag.
    /// </summary>
    void UpdateImage(string fileName)
    {
      if (fileName.IndexOf("paymentCashPromoImageUrl") >= 0
        && isCash
        || fileName.IndexOf("paymentCardCourierPromoImageUrl") >= 0
        && isCardCourier
        || fileName.IndexOf("paymentCardOnlinePromoImageUrl") >= 0
        && isCard
      )
      {
        LoadImage(imgPromo, fileName);
      }
    }

    /// <summary>
    /// Per-wallet state for one bonus row, index-aligned with bonusAvailableList. Checked is the
    /// tick, Sum the amount to spend, starting at the offered amount and changeable in the dialog,
    /// and Balance the wallet's known balance.
    /// </summary>
    public class BonusPayment
    {
      public bool Checked { get; set; }
      public decimal Sum { get; set; }
      public decimal Balance { get; set; }
    }
  }
}
