/*
 * Turns the basket and the checkout choices passed in the launching Intent into an order request,
 * optionally collects an online card or Google Pay payment, submits the order and shows a
 * confirmation summary. OnCreate reads the extras and binds the views, then OnCreateView styles
 * the labels and starts PrepareSendOrderAsync, which builds the request through
 * PrepareOrderRequest, runs the optional server pre-check and either calls CreateOrder directly or
 * hands control to an IOnlinePayHelper. The helper drives the form through events that switch
 * between the card-entry, web-view, processing and complete states, and its OnComplete handler
 * calls CreateOrder. CreateOrder can fall back to e-mail, and SaveOrderToHistory fills the
 * summary, clears the basket and may ask for an app rating. Failures end the activity through
 * ShowError, which returns a Canceled result carrying the message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Wallet;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using static LanviZa.ApiDeliveryWorker;
using static LanviZa.ApiDeliveryWorker.Bonus;

namespace LanviZa
{
	/// <summary>
	/// Locked to portrait; the label is the title the system shows for this activity.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait 
		, Label = "Отправка заказа")]
	public class OrderSendForm : Activity
    {
		/// <summary>
		/// Set to the newest instance near the end of OnCreate, after the basket check has passed,
		/// so code outside this form can reach the running form.
		/// </summary>
		public static OrderSendForm self;

		/// <summary>
		/// Type name plus a trailing dot, used as the source prefix in SendError reports.
		/// </summary>
		private string className;

		private bool isSelfService;
		private bool isTerminal;
		/// <summary>
		/// Deserialized from the paramAddress extra only for delivery orders; replaced by an empty
		/// Address when the JSON is missing or invalid, so PrepareOrderRequest can always
		/// dereference it.
		/// </summary>
		private Address address;
		/// <summary>
		/// Deserialized only when paramIsTerminal is set; PrepareOrderRequest reads its Id and Name
		/// on that same condition.
		/// </summary>
		private DeliveryTerminal terminal;
		/// <summary>
		/// Compared with AppConfig.External.OnlinePayTypeCode to decide whether the web view is set
		/// up and whether an online payment step runs before the order is created.
		/// </summary>
		private string paymentTypeCode;
		private string paymentTypeName;
		private string comment;
		private string number;
		string name;
		string phone;
		/// <summary>
		/// Defaults to 1 when the extra is absent.
		/// </summary>
		private int personsCount;
		/// <summary>
		/// Loaded from the local database in OnCreate; a null or empty list closes the form before
		/// any request is built.
		/// </summary>
		private List<Basket> basketList;
		/// <summary>
		/// Parsed from the paramDeliveryDate extra and written into Order.Date with its UTC offset.
		/// </summary>
		private DateTime deliveryDate;

		private ImageView imgCaptionBG;
		private Button btnBack;
		private TextView lblCaption;

		private ScrollView vCard;
		private TextView lblCardTitle;
		private TextView lblCardNumber;
		private TextView lblCardMonth;
		private TextView lblCardYear;
		private TextView lblCardHolder;
		private TextView lblCardCvc;
		private EditText eCardNumber;
		private EditText eCardMonth;
		private EditText eCardYear;
		private EditText eCardHolder;
		private EditText eCardCvc;
		/// <summary>
		/// Behaves as a checkbox: its Tag holds 0 or 1, toggled by chkCardSave_Click and read by
		/// OnlinePayCardSend to decide whether card details are stored.
		/// </summary>
		private Button chkCardSave;
		private Button btnCardSend;

		/// <summary>
		/// Image used as a spinner through Overload.StartProgressBar and StopProgressBar in the
		/// state methods.
		/// </summary>
		private ImageView pbSend;
		private ImageView imgCardSave;
		private RelativeLayout vTitle;

		private RelativeLayout vProcessing;
		private RelativeLayout vFinish;
		private RelativeLayout vBefitProgram;
		private TextView lblProcessingTitle;

		private RelativeLayout vWebView;
		private WebView wvPay;
		/// <summary>
		/// Created only for the online payment type; the payment helper subscribes to its
		/// page-started and page-finished events.
		/// </summary>
		private CustomWebViewClient wvCustom;

		private TextView lblFinishTitle;
		private TextView lblNumber;
		private TextView lblDate;
		private TextView lblType;
		private TextView lblDateDelivery;
		private TextView lblAddressTitle;
		private TextView lblAddress;

		private TextView lblSumTitle;
		private TextView lblSum;
		private TextView lblSumBonusTitle;
		private TextView lblSumBonus;
		private TextView bonusDivider;
		private TextView lblSumCardTitle;
		private TextView lblSumCard;
		private TextView cardDivider;
		private TextView lblSumCashTitle;
		private TextView lblSumCash;
		private TextView lblPayed;
		private TextView lblOrderIsChanged;

		private TextView lblComm;

		private TextView lblBefitProgramTitle;
		private TextView lblBefitProgram;

		private LinearLayout llGoOrder;
		private Button btnMain;
		private Button btnGoOrder;

		/// <summary>
		/// Together with googlePayMerchantId, decides whether the card total is labelled as Google
		/// Pay and whether the request is flagged IsGooglePay.
		/// </summary>
		private string googlePayGateway;
		/// <summary>
		/// A non-empty merchant id makes PrepareSendOrderAsync start Google Pay instead of the card
		/// form.
		/// </summary>
		private string googlePayMerchantId;
		/// <summary>
		/// Created lazily on the first GooglePayInit call and reused afterwards.
		/// </summary>
		private PaymentsClient mPaymentsClient;
		/// <summary>
		/// Request codes that let OnActivityResult tell the Google Pay sheet apart from the review
		/// form.
		/// </summary>
		private const int REQUESTCODE_GOOGLE_PAY = 1;
		private const int REQUESTCODE_FEEDBACK = 2;

		/// <summary>
		/// Re-entrancy guard: set while eCardNumber_TextChange rewrites the field itself, so the
		/// TextChanged raised by that rewrite skips reformatting instead of recursing.
		/// </summary>
		private bool cardNumberIsManual = false;
		/// <summary>
		/// True once StateToComplete has run; then Back leads to the main screen instead of the
		/// previous activity.
		/// </summary>
		private bool isStateComleate = false;

		/// <summary>
		/// Delimiter placed between the card fields in OnlinePayCardSend and used to split the
		/// saved card string in StateToCard.
		/// </summary>
		private const string CardMaskSeparator = "[separator]";

		/// <summary>
		/// Server-side order info from CreateOrder; stays null when the API gave no response, and
		/// SaveOrderToHistory falls back on request values then.
		/// </summary>
		private OrderInfo orderInfo;
		/// <summary>
		/// Wallet payments from the extras; they reach the request only when checkinResult is also
		/// present.
		/// </summary>
		private List<WalletCodeInfo> bonusPaymentList;
		/// <summary>
		/// Carries per-item discounts keyed by OrderItemId; null means no discounts and no bonus
		/// payment.
		/// </summary>
		private CheckinResultResponse checkinResult;
		/// <summary>
		/// When present with a positive ProductSum, added to the order as a separate
		/// delivery-service item.
		/// </summary>
		private DeliveryServiceProductInfo deliveryServiceProduct;
		private bool isManualDeliveryDate;
		/// <summary>
		/// Online payment flow for the configured provider; created in PrepareSendOrderAsync and
		/// dropped by OnlinePayFinished once no final check is pending.
		/// </summary>
		private IOnlinePayHelper payHelper;
		/// <summary>
		/// These options are copied into the request only when they differ from their defaults
		/// (SelfService, false, Asap, null, zero or empty).
		/// </summary>
		private OrderRequestCustomData.DepositKindType depositKind;
		private bool noCall;
		private bool isSelfInside;
		private OrderRequestCustomData.HowTimesPeriodTypeEnum howTimesPeriodType;
		private Guid? deliveryIntervalId;
		private int orderCount;
		private string customCheckFirst;
		private string customCheckSecond;
		private int orderDuration;
		private string contactlessDescription;
		private string bookTable;
		private bool promocodeApplies;
		private string cardOnlineRebillId;
		private bool saveCardOnline;
		private bool onlinePayTest;
		/// <summary>
		/// New for every PrepareOrderRequest call; sent as the order's ExternalId and used by
		/// ShowHistoryActivity to find the saved history entry.
		/// </summary>
		private Guid orderId;
		private ConfigExternal configExternal;

		/// <summary>
		/// Binds views and handlers, reads every extra, checks that the basket is not empty,
		/// prepares the payment web view when needed and finally starts the send flow through
		/// OnCreateView.
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Prefix for the source argument of SendError reports.
			className = this.GetType().Name + ".";

			// Registers this activity as the context the Util helpers use, before any of them are
			// called below.
			Util.UtilContext = this;

			configExternal = AppConfig.External;

			SetContentView(Resource.Layout.OrderSendForm);

			#region Border form

			// A light status-bar background needs dark icons, so the LightStatusBar flag is OR-ed
			// into the current flags rather than replacing them.
			if (Util.IsLight(AppColor.StatusBarBG))
			{
				var h = (int)Window.DecorView.SystemUiVisibility;
				h |= (int)SystemUiFlags.LightStatusBar;
				Window.DecorView.SystemUiVisibility = (StatusBarVisibility)h;
			}

			// Dark navigation-bar icons need API 27 or later, hence the version check before
			// adding LightNavigationBar to the flags.
			if ((int)Build.VERSION.SdkInt >= 27 && //O_MR1
				Util.IsLight(AppColor.ListItemBottomPanelBG))
			{
				var h = (int)Window.DecorView.SystemUiVisibility;
				h |= (int)SystemUiFlags.LightNavigationBar;
				Window.DecorView.SystemUiVisibility = (StatusBarVisibility)h;
			}

			Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
			Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);

			vTitle = FindViewById<RelativeLayout>(Resource.Id.vTitle);
			imgCaptionBG = FindViewById<ImageView>(Resource.Id.imgCaptionBG);
			lblCaption = FindViewById<TextView>(Resource.Id.lblCaption);
			btnBack = FindViewById<Button>(Resource.Id.btnBack);
			pbSend = FindViewById<ImageView>(Resource.Id.pbSend);

			vCard = FindViewById<ScrollView>(Resource.Id.vCard);
			lblCardTitle = FindViewById<TextView>(Resource.Id.lblCardTitle);
			lblCardNumber = FindViewById<TextView>(Resource.Id.lblCardNumber);
			eCardNumber = FindViewById<EditText>(Resource.Id.eCardNumber);
			lblCardMonth = FindViewById<TextView>(Resource.Id.lblCardMonth);
			eCardMonth = FindViewById<EditText>(Resource.Id.eCardMonth);
			lblCardYear = FindViewById<TextView>(Resource.Id.lblCardYear);
			eCardYear = FindViewById<EditText>(Resource.Id.eCardYear);
			lblCardHolder = FindViewById<TextView>(Resource.Id.lblCardHolder);
			eCardHolder = FindViewById<EditText>(Resource.Id.eCardHolder);
			lblCardCvc = FindViewById<TextView>(Resource.Id.lblCardCvc);
			eCardCvc = FindViewById<EditText>(Resource.Id.eCardCvc);
			imgCardSave = FindViewById<ImageView>(Resource.Id.imgCardSave);
			chkCardSave = FindViewById<Button>(Resource.Id.chkCardSave);
			btnCardSend = FindViewById<Button>(Resource.Id.btnCardSend);

			vProcessing = FindViewById<RelativeLayout>(Resource.Id.vProcessing);
			lblProcessingTitle = FindViewById<TextView>(Resource.Id.lblProcessingTitle);

			vWebView = FindViewById<RelativeLayout>(Resource.Id.vWebView);
			wvPay = FindViewById<WebView>(Resource.Id.wvPay);

			vFinish = FindViewById<RelativeLayout>(Resource.Id.vFinish);
			lblFinishTitle = FindViewById<TextView>(Resource.Id.lblFinishTitle);
			lblNumber = FindViewById<TextView>(Resource.Id.lblNumber);
			lblDate = FindViewById<TextView>(Resource.Id.lblDate);
			lblType = FindViewById<TextView>(Resource.Id.lblType);
			lblDateDelivery = FindViewById<TextView>(Resource.Id.lblDateDelivery);
			lblAddressTitle = FindViewById<TextView>(Resource.Id.lblAddressTitle);
			lblAddress = FindViewById<TextView>(Resource.Id.lblAddress);
			lblType = FindViewById<TextView>(Resource.Id.lblType);
			lblSumTitle = FindViewById<TextView>(Resource.Id.lblSumTitle);
			lblSum = FindViewById<TextView>(Resource.Id.lblSum);
			lblSumBonusTitle = FindViewById<TextView>(Resource.Id.lblSumBonusTitle);
			lblSumBonus = FindViewById<TextView>(Resource.Id.lblSumBonus);
			bonusDivider = FindViewById<TextView>(Resource.Id.bonusDivider);
			lblSumCardTitle = FindViewById<TextView>(Resource.Id.lblSumCardTitle);
			lblSumCard = FindViewById<TextView>(Resource.Id.lblSumCard);
			cardDivider = FindViewById<TextView>(Resource.Id.cardDivider);
			lblSumCashTitle = FindViewById<TextView>(Resource.Id.lblSumCashTitle);
			lblSumCash = FindViewById<TextView>(Resource.Id.lblSumCash);
			lblPayed = FindViewById<TextView>(Resource.Id.lblPayed);
			lblOrderIsChanged = FindViewById<TextView>(Resource.Id.lblOrderIsChanged);

			vBefitProgram = FindViewById<RelativeLayout>(Resource.Id.vBefitProgram);
			lblBefitProgramTitle = FindViewById<TextView>(Resource.Id.lblBefitProgramTitle);
			lblBefitProgram = FindViewById<TextView>(Resource.Id.lblBefitProgram);

			lblComm = FindViewById<TextView>(Resource.Id.lblComm);

			btnMain = FindViewById<Button>(Resource.Id.btnMain);
			btnGoOrder = FindViewById<Button>(Resource.Id.btnGoOrder);
			llGoOrder = FindViewById<LinearLayout>(Resource.Id.llGoOrder);

			Overload.SetColor(pbSend, AppColor.FormText);

			// Each handler is removed before it is added so that a second subscription can never
			// make it fire twice.
			btnBack.Click -= CloseFormWithCheck;
			btnBack.Click += CloseFormWithCheck;

			btnMain.Click -= ShowMainActivity;
			btnMain.Click += ShowMainActivity;
			btnGoOrder.Click -= ShowHistoryActivity;
			btnGoOrder.Click += ShowHistoryActivity;

			btnCardSend.Click -= btnCardSend_Click;
			btnCardSend.Click += btnCardSend_Click;

			#endregion

			#region Params

			// Missing string extras come back as null; phone and name are turned into empty
			// strings, the other strings stay null.
			isSelfService = Intent.GetBooleanExtra("paramIsSelfService", false);
			phone = Intent.GetStringExtra("paramPhone") ?? string.Empty;
			name = Intent.GetStringExtra("paramName") ?? string.Empty;
			
			// Self-service orders have no delivery address, so address stays null for them.
			if (!isSelfService)
			{
				var param = Intent.GetStringExtra("paramAddress") ?? string.Empty;
				try {
					address = JsonConvert.DeserializeObject<Address>(param); }
				catch (Exception ex) { 
					ApiDeliveryWorker.SendError("Ошибка десереализации <Address> при создании заказа", 
						className, "OnCreate", "str:" + param, "ex.Message: " + ex.Message); }
				// Falls back to an empty address so PrepareOrderRequest can still call InitName on
				// it.
				if (address == null) address = new Address();
			}

			isTerminal = Intent.GetBooleanExtra("paramIsTerminal", false);
			if (isTerminal)
			{
				var param = Intent.GetStringExtra("paramTerminal") ?? string.Empty;
				try {
					terminal = JsonConvert.DeserializeObject<DeliveryTerminal>(param); }
				catch (Exception ex) { 
					ApiDeliveryWorker.SendError("Ошибка десереализации <DeliveryTerminals> при создании заказа", 
						className, "OnCreate", "str:" + param, "ex.Message: " + ex.Message); }
				// Same fallback for the terminal, so its Id and Name can be read without a null
				// check.
				if (terminal == null) terminal = new DeliveryTerminal();
			}

			paymentTypeCode = Intent.GetStringExtra("paramPaymentType");
			paymentTypeName = Intent.GetStringExtra("paramPaymentName");

			comment = Intent.GetStringExtra("paramComment");

			personsCount = Intent.GetIntExtra("paramPersonsCount", 1);

			// A missing or malformed extra makes deserialization throw and leaves checkinResult
			// null, which means no discounts and no bonus payments in PrepareOrderRequest.
			try { checkinResult = JsonConvert.DeserializeObject<CheckinResultResponse>(Intent.GetStringExtra("paramCheckinResult")); }
			catch { checkinResult = null; }

			// Same handling for the bonus payment list; null here also means IsBonus is false in
			// the request.
			try { bonusPaymentList = JsonConvert.DeserializeObject<List<WalletCodeInfo>>(Intent.GetStringExtra("paramBonusPaymentList")); }
			catch { bonusPaymentList = null; }

			isManualDeliveryDate = Intent.GetBooleanExtra("paramIsManualDeliveryDate", false);

			// Parsed with the en-US culture so the string reads the same on any device locale; a
			// null extra gives DateTime.MinValue.
			deliveryDate = Convert.ToDateTime(Intent.GetStringExtra("paramDeliveryDate"), CultureInfo.GetCultureInfo("en-US"));

			try { 
				deliveryServiceProduct = JsonConvert.DeserializeObject<DeliveryServiceProductInfo>(Intent.GetStringExtra("paramDeliveryServiceProduct")); }
			catch { 
				deliveryServiceProduct = null; }

			// Enums travel as int extras; the defaults SelfService and Asap are later treated as
			// not set and left out of the request.
			depositKind = (OrderRequestCustomData.DepositKindType)Intent.GetIntExtra("paramDepositKind", (int)OrderRequestCustomData.DepositKindType.SelfService);

			noCall = Intent.GetBooleanExtra("paramNoCall", false);

			isSelfInside = Intent.GetBooleanExtra("paramIsSelfInside", false);
			
			howTimesPeriodType = (OrderRequestCustomData.HowTimesPeriodTypeEnum)Intent.GetIntExtra("paramHowTimesPeriodType", (int)OrderRequestCustomData.HowTimesPeriodTypeEnum.Asap);
			var paramDeliveryIntervalId = Intent.GetStringExtra("paramDeliveryIntervalId");
			
			// A Guid is built only for a non-empty id string; otherwise deliveryIntervalId stays
			// null and is not sent.
			if (UtilShared.IsNotNull(paramDeliveryIntervalId))
				deliveryIntervalId = new Guid(paramDeliveryIntervalId);

			orderCount = Intent.GetIntExtra("paramOrderCount", 0);
			customCheckFirst = Intent.GetStringExtra("paramCustomCheckFirst");
			customCheckSecond = Intent.GetStringExtra("paramCustomCheckSecond");

			orderDuration = Intent.GetIntExtra("paramOrderDuration", 0);
			contactlessDescription = Intent.GetStringExtra("paramContactlessDescription");

			bookTable = Intent.GetStringExtra("paramBookTable");

			promocodeApplies = Intent.GetBooleanExtra("paramPromocodeApplied", false);

			googlePayGateway = Intent.GetStringExtra("paramGooglePayGateway") ?? null;
			googlePayMerchantId = Intent.GetStringExtra("paramGooglePayMerchantId") ?? null;
			onlinePayTest = Intent.GetBooleanExtra("paramOnlinePayTest", false);
			cardOnlineRebillId = Intent.GetStringExtra("paramCardOnlineRebillId");
			saveCardOnline = Intent.GetBooleanExtra("paramSaveCardOnline", false);

			#endregion

			basketList = DatabaseHelper.GetBasketList();
			// With nothing to order the error is reported and ShowError ends the form with a
			// Canceled result; returning here skips the handler setup, self and OnCreateView.
			if (basketList == null || basketList.Count == 0)
			{
				ApiDeliveryWorker.SendError("Exception. Корзина пуста",
					className + "OnCreate");
				ShowError("Не удалось отправить заказ");
				return;
			}

			// The web view is set up only for the online payment type; PrepareSendOrderAsync
			// reaches wvCustom only on that same path, so it is never used unset.
			if (paymentTypeCode == AppConfig.External.OnlinePayTypeCode)
			{
				wvPay.SetBackgroundResource(Resource.Color.px5_transparent);
				wvPay.Settings.JavaScriptEnabled = true;
				wvPay.Settings.SetSupportMultipleWindows(false);
				wvPay.Settings.CacheMode = CacheModes.NoCache;
				wvPay.Settings.UseWideViewPort = false;
				wvPay.Settings.LoadWithOverviewMode = true;

				// Both trace flags are switched on so the client raises page events;
				// wvPay_StopLoading turns them off again.
				wvCustom = new CustomWebViewClient(this) { IsTracePageStarted = true, IsTracePageFinished = true };
				wvPay.SetWebViewClient(wvCustom);
			}

			// Card-field handlers reformat the number, auto-advance focus between fields and
			// normalize month and year once a field loses focus.
			eCardNumber.TextChanged -= eCardNumber_TextChange;
			eCardNumber.TextChanged += eCardNumber_TextChange;
			eCardNumber.FocusChange -= eCardNumber_FocusChange;
			eCardNumber.FocusChange += eCardNumber_FocusChange;
			eCardMonth.TextChanged -= eCardMonth_TextChange;
			eCardMonth.TextChanged += eCardMonth_TextChange;
			eCardMonth.FocusChange -= eCardMonth_FocusChange;
			eCardMonth.FocusChange += eCardMonth_FocusChange;
			eCardYear.TextChanged -= eCardYear_TextChange;
			eCardYear.TextChanged += eCardYear_TextChange;
			eCardYear.FocusChange -= eCardYear_FocusChange;
			eCardYear.FocusChange += eCardYear_FocusChange;
			eCardHolder.TextChanged -= eCardHolder_TextChange;
			eCardHolder.TextChanged += eCardHolder_TextChange;
			eCardHolder.FocusChange -= eCardHolder_FocusChange;
			eCardHolder.FocusChange += eCardHolder_FocusChange;
			eCardCvc.TextChanged -= eCardCvc_TextChange;
			eCardCvc.TextChanged += eCardCvc_TextChange;
			eCardCvc.FocusChange -= eCardCvc_FocusChange;
			eCardCvc.FocusChange += eCardCvc_FocusChange;

			chkCardSave.Click -= chkCardSave_Click;
			chkCardSave.Click += chkCardSave_Click;

			// Set only after all checks and bindings, so self refers to a form that has started
			// its send flow.
			self = this;
			isStateComleate = false;
			OnCreateView();
		}

		/// <summary>
		/// Starts Google Pay: builds the payments client once, in the test or production
		/// environment depending on onlinePayTest, then asks for payment data; the answer arrives
		/// in OnActivityResult under REQUESTCODE_GOOGLE_PAY.
		/// </summary>
		private void GooglePayInit(OrderRequest orderRequest)
		{
			if (mPaymentsClient == null)
			{
				var walletOptions = new WalletClass.WalletOptions.Builder()
					.SetEnvironment(onlinePayTest ? WalletConstants.EnvironmentTest : WalletConstants.EnvironmentProduction)
					.Build();
				mPaymentsClient = WalletClass.GetPaymentsClient(this, walletOptions);
			}

			PaymentDataRequest request = CreatePaymentDataRequest(orderRequest);
			// A null request means nothing is left to charge, and the form is closed instead of
			// showing the sheet.
			if (request != null)
			{
				// ResolveTask shows the Google Pay sheet when needed and delivers its outcome as
				// an activity result with the given request code.
				AutoResolveHelper.ResolveTask(mPaymentsClient.LoadPaymentData(request), this, REQUESTCODE_GOOGLE_PAY);
			}
			else
			{
				CloseForm();
			}
		}

		/// <summary>
		/// Builds the Google Pay request for the amount still due after item discounts and bonus,
		/// and returns null when that amount is zero or less.
		/// </summary>
		private PaymentDataRequest CreatePaymentDataRequest(OrderRequest orderRequest)
		{
			// Per item: (Sum − Discount) + modifiers total × Amount, then minus the bonus.
			// Example: Sum 300, Discount 30, modifiers 50 and 20, Amount 2 gives 270 + 70 × 2 =
			// 410; with Bonus 100 the charge is 310.
			var sum = orderRequest.Order.Items.Sum(x => (x.Sum - x.Discount) + (x.Modifiers?.Sum(m => m.Sum) ?? 0) * x.Amount) - orderRequest.Bonus;
			if (sum <= 0) return null;

			PaymentDataRequest.Builder paymentDataRequestBuilder = PaymentDataRequest.NewBuilder()
				.SetTransactionInfo(TransactionInfo.NewBuilder()
					.SetTotalPriceStatus(WalletConstants.TotalPriceStatusFinal)
					.SetTotalPrice(sum.ToString("0.00").Replace(",", ".").Replace(" ", ""))
					.SetCurrencyCode("RUB")
					.Build())
					.AddAllowedPaymentMethod(WalletConstants.PaymentMethodCard)
					.AddAllowedPaymentMethod(WalletConstants.PaymentMethodTokenizedCard)
					.SetCardRequirements(CardRequirements.NewBuilder()
						.AddAllowedCardNetworks(new List<Java.Lang.Integer>() { Java.Lang.Integer.ValueOf(WalletConstants.CardNetworkMastercard), Java.Lang.Integer.ValueOf(WalletConstants.CardNetworkVisa) })
						.Build());

			// Tokenization goes through a payment gateway named by the extras; the gateway and
			// merchant id reach Google Pay unchanged.
			PaymentMethodTokenizationParameters parameters = PaymentMethodTokenizationParameters.NewBuilder()
				.SetPaymentMethodTokenizationType(WalletConstants.PaymentMethodTokenizationTypePaymentGateway)
				.AddParameter("gateway", googlePayGateway)
				.AddParameter("gatewayMerchantId", googlePayMerchantId)
				.Build();
			paymentDataRequestBuilder.SetPaymentMethodTokenizationParameters(parameters);

			return paymentDataRequestBuilder.Build();
		}

		/// <summary>
		/// Handles results from the Google Pay sheet and the review form; any other request code
		/// closes the form, after OnlinePayFinished has allowed it.
		/// </summary>
		protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			switch (requestCode)
			{
				case REQUESTCODE_GOOGLE_PAY:
					switch (resultCode)
					{
						// The user dismissed the sheet; CloseFormWithCheck lets a pending payment
						// check run before closing.
						case Result.Canceled:
							CloseFormWithCheck(btnBack, null);
							break;

						// Result.FirstUser has the value 1, the code AutoResolveHelper uses for a
						// failed request; the status is read and the form closes the same way as
						// on cancel.
						case Result.FirstUser:
							AutoResolveHelper.GetStatusFromIntent(data);
							CloseFormWithCheck(btnBack, null);
							break;

						case Result.Ok:
							// Without result data or a token there is nothing to authorize, so the
							// form closes at once.
							if (data == null)
							{ 
								CloseForm();
								break;
							}

							var paymentData = PaymentData.GetFromIntent(data);
							if (paymentData == null || paymentData.PaymentMethodToken?.Token == null)					
							{
								CloseForm();
								break;
							}

							// The Google Pay token goes to payHelper.FinishAuthorize; what follows
							// is driven by the helper's events, up to OnComplete or OnError.
							await payHelper.FinishAuthorize(paymentData.PaymentMethodToken.Token);
							break;
					}
					break;

				case REQUESTCODE_FEEDBACK:
					// The review form returns the chosen rating in paramRate; zero means no
					// rating, and nothing happens then.
					if (resultCode == Result.Ok && data != null && data.GetIntExtra("paramRate", 0) != 0)
					{
						ShowFeedbackMarket(data.GetIntExtra("paramRate", 0));
					}
					break;

				default:
					CloseFormWithCheck(btnBack, null);
					break;
			}
		}

		/// <summary>
		/// Reformats the card number into groups of four digits separated by single spaces and puts
		/// the caret back where the user typed. tmp is the net number of characters added (negative
		/// on delete) and idx is where the change began in the formatted text.
		/// </summary>
		private void eCardNumber_TextChange(object sender, Android.Text.TextChangedEventArgs e)
		{
			var tmp = e.AfterCount - e.BeforeCount;
			var idx = e.Start;

			if (!cardNumberIsManual)
			{
				cardNumberIsManual = true;
				// Spaces are removed first, so the grouping is rebuilt from the bare digits after
				// every edit, paste or delete.
				var num = eCardNumber.Text.Replace(" ", "");
				// Every five formatted characters hold one space, so idx − idx / 5 counts the
				// digits in front of the change.
				var ss = idx - idx / 5;
				var str = num;

				// Spaces go in at 4, 9, 14 and 19, each offset including the spaces already
				// inserted; 16 digits become "1234 5678 9012 3456", 19 characters long.
				if (str.Length > 4)
					str = str.Insert(4, " ");
				if (str.Length > 9)
					str = str.Insert(9, " ");
				if (str.Length > 14)
					str = str.Insert(14, " ");
				if (str.Length > 19)
					str = str.Insert(19, " ");
				
				eCardNumber.Text = str;
				// On a delete the caret stays where the change began, clamped to the new length
				// because a removed space can shorten the text.
				if (tmp < 1)
				{
					if (eCardNumber.Text.Length < idx) idx = eCardNumber.Text.Length;
					eCardNumber.SetSelection(idx);
				}
				else
				if (tmp == 1)
				{
					// One typed character: the caret moves past it and past any space it caused.
					// Typing a fifth digit after "1234": idx 4, ss 4, sk 0, ss2 1, so idx2 = 4 + 1
					// + 1 − 0 = 6, just after the 5 in "1234 5".
					var sk = idx - ss;
					var ss2 = (idx + tmp) / 5;
					var idx2 = idx + tmp + ss2 - sk;
					eCardNumber.SetSelection(idx2 > eCardNumber.Text.Length ? eCardNumber.Text.Length : idx2);
				}
				else
				{
					// Several characters inserted at once, as in a paste, send the caret to the
					// end.
					eCardNumber.SetSelection(eCardNumber.Text.Length);
				}
				// The guard is cleared only after SetSelection, because setting Text above raised
				// TextChanged again while it was still set.
				cardNumberIsManual = false;
			}
			// A full 16-digit number is 19 characters; after an insertion focus moves on to the
			// month, unless the user is already in a later field.
			if (eCardNumber.Text.Length == 19 && tmp >= 1 && 
				!eCardYear.IsFocused && !eCardHolder.IsFocused && !eCardCvc.IsFocused)
			{
				Overload.SetFocus(eCardMonth);
			}
		}

		/// <summary>
		/// When the number field gains focus, the other four card fields lose focus and their
		/// carets are hidden so only one caret shows; each card field's focus handler repeats this
		/// pattern for the rest.
		/// </summary>
		private void eCardNumber_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (e.HasFocus)
			{
				if (eCardMonth.IsFocused)
				{
					eCardMonth.ClearFocus();
					eCardMonth.SetCursorVisible(false);
				}
				if (eCardYear.IsFocused)
				{
					eCardYear.ClearFocus();
					eCardYear.SetCursorVisible(false);
				}
				if (eCardHolder.IsFocused)
				{
					eCardHolder.ClearFocus();
					eCardHolder.SetCursorVisible(false);
				}
				if (eCardCvc.IsFocused)
				{
					eCardCvc.ClearFocus();
					eCardCvc.SetCursorVisible(false);
				}
			}
			eCardNumber.SetCursorVisible(e.HasFocus);
		}

		/// <summary>
		/// Two month digits move focus to the year, unless another card field is already focused.
		/// </summary>
		private void eCardMonth_TextChange(object sender, Android.Text.TextChangedEventArgs e)
		{
			if (eCardMonth.Text.Length == 2 && 
				!eCardNumber.IsFocused && !eCardHolder.IsFocused && !eCardCvc.IsFocused)
			{
				Overload.SetFocus(eCardYear);
			}
		}

		private void eCardMonth_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (e.HasFocus)
			{
				if (eCardNumber.IsFocused)
				{
					eCardNumber.ClearFocus();
					eCardNumber.SetCursorVisible(false);
				}
				if (eCardYear.IsFocused)
				{
					eCardYear.ClearFocus();
					eCardYear.SetCursorVisible(false);
				}
				if (eCardHolder.IsFocused)
				{
					eCardHolder.ClearFocus();
					eCardHolder.SetCursorVisible(false);
				}
				if (eCardCvc.IsFocused)
				{
					eCardCvc.ClearFocus();
					eCardCvc.SetCursorVisible(false);
				}
			}
			eCardMonth.SetCursorVisible(e.HasFocus);
			// Normalization runs only after the field has lost focus and holds text.
			if (Overload.IsFocused(eCardMonth) || eCardMonth.Text.Length == 0) return;

			int tmp;
			if (int.TryParse(eCardMonth.Text, out tmp))
			{
				// Below 1 becomes "01", above 12 becomes "12", and a single digit gets a leading
				// zero, so "7" becomes "07"; text that is not a number is left as it is.
				if (tmp < 1)
				{
					eCardMonth.Text = "01";
				}
				else
				if (tmp > 12)
				{
					eCardMonth.Text = "12";
				}
				else
				if (eCardMonth.Text.Length == 1)
				{
					eCardMonth.Text = "0" + eCardMonth.Text;
				}
			}
		}

		private void eCardYear_TextChange(object sender, Android.Text.TextChangedEventArgs e)
		{
			// Deleting the last year digit jumps back to the month field with the caret at its
			// end, so backspace keeps working across fields.
			if (eCardYear.Text.Length == 0 && e.BeforeCount == 1 && e.AfterCount == 0 && 
				!eCardNumber.IsFocused && !eCardHolder.IsFocused && !eCardCvc.IsFocused)
			{
				Overload.SetFocus(eCardMonth);
				eCardMonth.SetSelection(eCardMonth.Text.Length);
			}

			// Two year digits move focus to the holder name.
			if (eCardYear.Text.Length == 2 && 
				!eCardNumber.IsFocused && !eCardMonth.IsFocused && !eCardCvc.IsFocused)
			{
				Overload.SetFocus(eCardHolder);
			}
		}

		private void eCardYear_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (e.HasFocus)
			{
				if (eCardNumber.IsFocused)
				{
					eCardNumber.ClearFocus();
					eCardNumber.SetCursorVisible(false);
				}
				if (eCardMonth.IsFocused)
				{
					eCardMonth.ClearFocus();
					eCardMonth.SetCursorVisible(false);
				}
				if (eCardHolder.IsFocused)
				{
					eCardHolder.ClearFocus();
					eCardHolder.SetCursorVisible(false);
				}
				if (eCardCvc.IsFocused)
				{
					eCardCvc.ClearFocus();
					eCardCvc.SetCursorVisible(false);
				}
			}
			eCardYear.SetCursorVisible(e.HasFocus);
			// Like the month, the year is checked only after the field has lost focus and holds
			// text.
			if (Overload.IsFocused(eCardYear) || eCardYear.Text.Length == 0) return;

			// Last two digits of the current year; text that is not a number, or any number
			// smaller than it, is replaced by it.
			int current = DateTime.Now.Year - 2000;
			int tmp;
			if (!int.TryParse(eCardYear.Text, out tmp))
			{
				eCardYear.Text = current.ToString();
				return;
			}

			if (tmp < current)
			{
				eCardYear.Text = current.ToString();
			}
		}

		private void eCardHolder_TextChange(object sender, Android.Text.TextChangedEventArgs e)
		{
			// A holder name of 26 characters moves focus to the CVC field; shorter names need a
			// manual move.
			if (eCardHolder.Text.Length == 26 &&
				!eCardYear.IsFocused && !eCardMonth.IsFocused && !eCardNumber.IsFocused)
			{
				Overload.SetFocus(eCardCvc);
			}
		}
		
		private void eCardHolder_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (e.HasFocus)
			{
				if (eCardNumber.IsFocused)
				{
					eCardNumber.ClearFocus();
					eCardNumber.SetCursorVisible(false);
				}
				if (eCardMonth.IsFocused)
				{
					eCardMonth.ClearFocus();
					eCardMonth.SetCursorVisible(false);
				}
				if (eCardYear.IsFocused)
				{
					eCardYear.ClearFocus();
					eCardYear.SetCursorVisible(false);
				}
				if (eCardCvc.IsFocused)
				{
					eCardCvc.ClearFocus();
					eCardCvc.SetCursorVisible(false);
				}
			}
			eCardHolder.SetCursorVisible(e.HasFocus);
		}

		private void eCardCvc_TextChange(object sender, Android.Text.TextChangedEventArgs e)
		{
			// Three CVC digits close the keyboard, leaving the pay button in view.
			if (eCardCvc.Text.Length == 3)
			{
				Util.HideKeyboard(this);
			}
		}

		private void eCardCvc_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (e.HasFocus)
			{
				if (eCardNumber.IsFocused)
				{
					eCardNumber.ClearFocus();
					eCardNumber.SetCursorVisible(false);
				}
				if (eCardMonth.IsFocused)
				{
					eCardMonth.ClearFocus();
					eCardMonth.SetCursorVisible(false);
				}
				if (eCardYear.IsFocused)
				{
					eCardYear.ClearFocus();
					eCardYear.SetCursorVisible(false);
				}
				if (eCardHolder.IsFocused)
				{
					eCardHolder.ClearFocus();
					eCardHolder.SetCursorVisible(false);
				}
			}
			eCardCvc.SetCursorVisible(e.HasFocus);
		}

		/// <summary>
		/// Toggles the save-card choice, stored in the button's Tag as 0 or 1, and swaps the check
		/// image to match.
		/// </summary>
		private void chkCardSave_Click(object sender, EventArgs g)
		{
			Util.HideKeyboard(this);
			if (Convert.ToInt16((sender as Button).Tag.ToString()) == 0)
			{ 
				(sender as Button).Tag = 1;
				Overload.SetImage(imgCardSave, Util.ResourceCheckButtonOn);
			}
			else
			{ 
				(sender as Button).Tag = 0;
				Overload.SetImage(imgCardSave, Util.ResourceCheckButtonOff);
			}
		}

		/// <summary>
		/// Checks only the lengths of number, month and year (19 formatted characters is 16
		/// digits), strips the spaces from the number and passes the fields to OnlinePayCardSend;
		/// holder and CVC are not checked here.
		/// </summary>
		private void btnCardSend_Click(object sender, EventArgs e)
		{
			Util.HideKeyboard(this);
			if (eCardNumber.Text.Length < 19 || eCardMonth.Text.Length < 2 || eCardYear.Text.Length < 2)
			{
				Util.ToastShow("Проверьте правильность ввода карточных данных", 0, this);
				return;
			}

			var card = eCardNumber.Text.Replace(" ", "");
			var month = Convert.ToInt16(eCardMonth.Text);
			var year = Convert.ToInt16(eCardYear.Text);
			var holder = eCardHolder.Text;
			var cvc = eCardCvc.Text;
			OnlinePayCardSend(card, month, year, holder, cvc);
		}

		/// <summary>
		/// With a body the page is requested by POST with the body as UTF-8 bytes, otherwise by a
		/// plain GET; helpers call it through ForceWebViewLoadUrl.
		/// </summary>
		private void wvPay_LoadUrl(string url, string body = null, string contentType = null)
		{
			if (body != null)
				wvPay.PostUrl(url, System.Text.Encoding.UTF8.GetBytes(body));
			else
				wvPay.LoadUrl(url);
		}

		/// <summary>
		/// Stops the page and turns off page tracing, so the helper stops receiving page events
		/// from this load.
		/// </summary>
		private void wvPay_StopLoading()
		{
			wvPay.StopLoading();
			wvCustom.IsTracePageStarted = false;
			wvCustom.IsTracePageFinished = false;
		}

		/// <summary>
		/// Shows the card-entry panel, enables Back and hides the other panels; the helper calls it
		/// through ForceStateToCard, optionally with an error message to show.
		/// </summary>
		private void StateToCard(string message = null)
		{
			isBackDisabled = false;
			Overload.SetVisible(vCard, true, true);
			Overload.SetVisible(vWebView, false, false);
			
			Overload.SetVisible(vProcessing, false, false);
			Overload.StopProgressBar(pbSend);
			Overload.SetVisible(vFinish, false, false);

			Overload.SetVisible(lblCaption, false, true);
			Overload.SetVisible(btnBack, true, true);

			// A stored card string is split on the separator; 4 or 5 parts whose lengths fit the
			// fields fill number, month, year and holder, and focus goes to the CVC.
			var str = AppSettings.OnlinePayCardHash;
			if (UtilShared.IsNotNull(str))
			{
				var cards = str.Split(new string[] { CardMaskSeparator }, StringSplitOptions.RemoveEmptyEntries);
				if (cards.Length == 4 || cards.Length == 5)
				{
					var card = cards[0];
					var month = cards[1];
					var year = cards[2];
					var holder = cards[3];
					// A fifth part is read and length-checked but never written into the CVC
					// field.
					var cvc = cards.Length > 4 ? cards[4] : string.Empty;

					if (card.Length <= 23 &&
						month.Length <= 2 &&
						year.Length <= 2 &&
						holder.Length <= 26 &&
						cvc.Length <= 4)
					{
						eCardNumber.Text = card;
						// A one-character month is zero-padded, so "7" shows as "07".
						eCardMonth.Text = (month.Length == 1 ? "0" : "") + month;
						eCardYear.Text = year;
						eCardHolder.Text = holder;
						Overload.SetFocus(eCardCvc);
						Util.ShowKeyboard(this);
					}
				}
			}

			// With no stored card the keyboard opens for the empty number field.
			if (eCardNumber.Text.Length == 0)
			{
				Util.ShowKeyboard(this);
			}

			if (!UtilShared.IsNull(message))
			{
				ShowErrorCardBad(message);
			}
		}

		/// <summary>
		/// The popup cannot be dismissed by tapping outside, so the user has to confirm the
		/// message.
		/// </summary>
		private void ShowErrorCardBad(string message)
		{
			var msg = new PopupSimpleDialog("Оформление", message, "OK");
			msg.Cancelable = false;
			msg.Show(this);
		}

		/// <summary>
		/// Shows the payment page, with Back enabled, for provider flows such as a bank's
		/// confirmation page.
		/// </summary>
		private void StateToWebView()
		{
			isBackDisabled = false;
			Overload.SetVisible(vCard, false, false);
			Overload.SetVisible(vWebView, true, true);

			Overload.SetVisible(vProcessing, false, false);
			Overload.StopProgressBar(pbSend);
			Overload.SetVisible(vFinish, false, false);

			Overload.SetVisible(lblCaption, false, true);
			Overload.SetVisible(btnBack, true, true);
		}

		/// <summary>
		/// Processing view: Back is disabled and the caption replaces the back button while the
		/// spinner runs; this is the first state PrepareSendOrderAsync sets.
		/// </summary>
		private void StateToProcess()
		{
			isBackDisabled = true;
			Overload.SetVisible(vCard, false, false);
			Overload.SetVisible(vWebView, false, false);

			Overload.StartProgressBar(pbSend);
			Overload.SetVisible(vProcessing, true, true);
			Overload.SetVisible(vFinish, false, false);

			Overload.SetVisible(lblCaption, true, true);
			Overload.SetVisible(btnBack, false, true);
		}

		/// <summary>
		/// Final summary: marks the form complete so Back goes to the main screen, and shows the
		/// "to order" buttons only when the bonus system is active.
		/// </summary>
		private void StateToComplete()
		{
			isStateComleate = true;
			Util.HideKeyboard(this);

			isBackDisabled = false;
			Overload.SetVisible(vCard, false, false);
			Overload.SetVisible(vWebView, false, false);

			Overload.SetVisible(vProcessing, false, false);
			Overload.StopProgressBar(pbSend);
			Overload.SetVisible(vFinish, true, true);

			lblCaption.Text = UtilShared.ToUpper("Заказ отправлен", AppConfig.CaptionTextUpper);

			Overload.SetVisible(lblCaption, true, true);
			Overload.SetVisible(btnBack, false, true);

			Overload.SetVisible(llGoOrder, AppSettings.BonusSystem.IsActive, true);
		}

		/// <summary>
		/// Opens the tab host on the history list, clearing the activities above it, then closes
		/// this form.
		/// </summary>
		private void ShowHistoryListActivity(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(TabHostForm));
			intent.PutExtra("paramShowActivity", typeof(HistoryListForm).Name);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
			CloseForm();
		}

		/// <summary>
		/// Opens the tab host on this order's history card; the history is found by orderId, and
		/// the paramHistory extra is added only when a saved entry exists.
		/// </summary>
		private async void ShowHistoryActivity(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(TabHostForm));
			intent.PutExtra("paramShowActivity", typeof(HistoryForm).Name);

			History history = await DatabaseHelper.GetHistoryAsync(orderId);
			if (history != null)
				intent.PutExtra("paramHistory", UtilShared.Serialized(history));

			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
			CloseForm();
		}

		/// <summary>
		/// Opens the tab host on the product group list, clearing the activities above it, then
		/// closes this form.
		/// </summary>
		private void ShowMainActivity(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(TabHostForm));
			intent.PutExtra("paramShowActivity", typeof(GroupListActivityGroup).Name);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
			CloseForm();
		}

		/// <summary>
		/// Ends the form with Result.Canceled and extras marking the result as OrderSend, carrying
		/// the message (a default text when none is given) and whether the caller should offer a
		/// call.
		/// </summary>
		private void ShowError(string message = null, bool isCall = false)
		{
			if (string.IsNullOrEmpty(message))
				message = "Не удалось отправить заказ";

			var data = new Intent();
			data.PutExtra("ResultFromActivity", "OrderSend");
			data.PutExtra("paramMessage", message);
			data.PutExtra("paramIsCall", isCall);
			SetResult(Result.Canceled, data);
			CloseForm();
		}

		/// <summary>
		/// Opens the review form for a result; the chosen rating comes back to OnActivityResult
		/// under REQUESTCODE_FEEDBACK.
		/// </summary>
		private void ShowFeedbackForm()
		{
			var intent = new Intent(this, typeof(ReviewForm));
			StartActivityForResult(intent, REQUESTCODE_FEEDBACK, ActivityOptions.MakeCustomAnimation(this, Resource.Animation.push_product_forvard, Resource.Animation.push_shift_to_left).ToBundle());
		}

		/// <summary>
		/// Closes only when OnlinePayFinished reports no pending payment check; otherwise the check
		/// runs and the form stays open.
		/// </summary>
		private async void CloseFormWithCheck(object sender, EventArgs e)
		{
			if (await OnlinePayFinished()) CloseForm();
		}

		/// <summary>
		/// Finishes the activity and slides it out with the exit animation.
		/// </summary>
		private void CloseForm()
		{
			Finish();
			OverridePendingTransition(0, Resource.Animation.push_shift_to_start);
		}

		public override async void OnBackPressed()
		{
			// Back does nothing while isBackDisabled is set, which covers the processing state and
			// the time before any state is shown.
			if (isBackDisabled) return;

			if (await OnlinePayFinished())
			{
				// After completion Back leads to the main screen; before it, normal back
				// navigation applies once the payment check allows it.
				if (isStateComleate)
				{
					ShowMainActivity(null, null);
				}
				else
				{
					base.OnBackPressed();
				}
				OverridePendingTransition(0, Resource.Animation.push_shift_to_start);
			}
		}

		/// <summary>
		/// Gives a pending online payment its final check when the form is destroyed.
		/// </summary>
		protected override async void OnDestroy()
		{
			base.OnDestroy();
			await OnlinePayFinished();
		}

		#region Screen

		/// <summary>
		/// Starts as true, so Back is ignored until one of the state methods clears it.
		/// </summary>
		private bool isBackDisabled = true;

		/// <summary>
		/// Bound to the rating dialog's cancel button; clearing the flag lets the rating prompt
		/// appear again after a later order.
		/// </summary>
		internal static void ResetFeedbackAfterOrderSend()
		{
			AppSettings.IsFeedbackAfterOrderSend = false;
		}

		/// <summary>
		/// Opens the app store page for the store this app came from; nothing happens when no link
		/// is known.
		/// </summary>
		private async void OpenAppStoreReview()
		{
			var link = UtilShared.GetUpdateLink(Util.GetAppStore(this));
			if (UtilShared.IsNull(link)) return;
			await Util.OpenAppByUrlAsync(link, this);
		}

		/// <summary>
		/// Sets every caption, font and colour, then starts the send flow without waiting for it.
		/// </summary>
		private void OnCreateView()
		{
			Overload.SetVisible(imgCaptionBG, AppConfig.CaptionImageBG);

			Overload.SetText(btnBack, UtilShared.ToUpper("Отправка заказа", AppConfig.CaptionTextUpper));
			lblCaption.Text = UtilShared.ToUpper("Отправка заказа", AppConfig.CaptionTextUpper);

			lblProcessingTitle.Text = "Подождите, идет отправка заказа…";

			lblFinishTitle.Text = "Ваш заказ успешно принят";
			lblAddressTitle.Text = "Адрес";
			lblSumTitle.Text = "Сумма заказа";
			lblSumBonusTitle.Text = "Оплачено бонусами";
			lblSumCardTitle.Text = "Оплачено картой";
			// The card total is labelled as Google Pay only when both gateway and merchant id were
			// passed.
			if (UtilShared.IsNotNull(googlePayGateway) && UtilShared.IsNotNull(googlePayMerchantId))
			{
				lblSumCardTitle.Text += $" ({"Google Pay"})";
			}
			lblSumCashTitle.Text = "К оплате";
			lblPayed.Text = "Заказ оплачен";
			lblOrderIsChanged.Text = $"В заказе произошли изменения. Для просмотра изменений пройдите в карточку заказа";

			Overload.SetText(btnMain, "На главную".ToUpper());
			Overload.SetText(btnGoOrder, "К заказу".ToUpper());

			Overload.SetText(lblBefitProgramTitle, "Состав");

			Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, lblCaption, btnBack);
			Util.SetTextFontBold(lblNumber);
			Util.SetTextFontBold(AppConfig.FontSizeLarge, lblSumCash);
			Util.SetTextFontBold(AppConfig.FontSizeMedium, lblSumCashTitle, lblPayed);
			Util.SetTextFont(AppConfig.FontSizeLarge, lblProcessingTitle, lblFinishTitle, lblSum, lblPayed);
			Util.SetTextFont(AppConfig.FontSizeMedium, lblAddressTitle, lblDateDelivery, lblAddress, lblSumTitle, lblSumBonus, lblSumCard, lblType, lblBefitProgramTitle, lblBefitProgram);
			Util.SetTextFont(AppConfig.FontSizeSmall, lblSumBonusTitle, lblSumCardTitle, lblComm, btnMain, btnGoOrder);
			Util.SetTextFont(AppConfig.FontSizeListItemDesc, lblDate);
			Util.SetTextFont(AppConfig.FontSizeSmall, lblOrderIsChanged);

			Util.SetTextColor(AppColor.CaptionText, lblCaption, btnBack);
			Util.SetTextColor(AppColor.FormText, lblProcessingTitle, lblFinishTitle, lblNumber, lblAddressTitle, lblDate, lblType, lblAddress, lblBefitProgramTitle, lblBefitProgram, lblComm, lblSumTitle);
			Util.SetTextColor(AppColor.Price, lblSum);
			Util.SetTextColor(AppColor.Bonus, lblSumBonusTitle, lblSumBonus);
			Util.SetTextColor(AppColor.Card, lblSumCardTitle, lblSumCard);
			Util.SetTextColor(AppColor.Discount, lblSumCashTitle, lblSumCash);
			Util.SetTextColor(AppColor.WarningText, lblOrderIsChanged);

			// Card-form texts and styles are set only when an online payment provider is
			// configured.
			if (AppConfig.External.OnlinePayType != OnlinePayType.None)
			{
				lblCardNumber.Text = "Номер карты";
				lblCardMonth.Text = "Месяц";
				lblCardYear.Text = "Год";
				lblCardHolder.Text = "Владелец карты";
				chkCardSave.Text = "Сохранить данные карты";
				Overload.SetText(btnCardSend, "Оплатить".ToUpper());

				Util.SetTextFontBold(AppConfig.FontSizeLarge, lblCardTitle);
				Util.SetTextFont(AppConfig.FontSizeSmall, lblCardNumber, lblCardMonth, lblCardYear, lblCardHolder, lblCardCvc);
				Util.SetTextFont(AppConfig.FontSizeLarge, eCardNumber, eCardMonth, eCardYear, eCardHolder, eCardCvc, chkCardSave);
				Util.SetTextFont(AppConfig.FontSizeSmall, btnCardSend);
				Util.SetTextColor(AppColor.Card, lblCardTitle);
				Util.SetTextColor(AppColor.FormText, lblCardNumber, lblCardMonth, lblCardYear, lblCardHolder, lblCardCvc, eCardNumber, eCardMonth, eCardYear, eCardHolder, eCardCvc, chkCardSave);
			}

			// Initial caption and back-button visibility; StateToProcess, the first step of
			// PrepareSendOrderAsync, sets them again at once.
			Overload.SetVisible(lblCaption, paymentTypeCode != AppConfig.External.OnlinePayTypeCode);
			Overload.SetVisible(btnBack, !Overload.GetVisible(lblCaption));
			Overload.SetVisible(vWebView, true);

			// The task is not awaited, so OnCreate returns at once and the flow goes on
			// asynchronously on the UI thread.
			_ = PrepareSendOrderAsync();
		}

		/// <summary>
		/// Builds the request, runs the optional server pre-check, then either creates the order
		/// directly or sets up the provider's payment helper and wires its events to this form's
		/// states.
		/// </summary>
		private async Task PrepareSendOrderAsync()
		{
			StateToProcess();
			var orderRequest = PrepareOrderRequest();
			// A null request means the basket produced no items; PrepareOrderRequest has already
			// ended the form through ShowError.
			if (orderRequest == null) return;

			// An analytics event is sent only when the bonus system is active and the matching
			// config flag is on.
			if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListOrderSendPrepare)
				Metrica.EventSendOrderPrepare(
					AppSettings.OwnerPhone,
					string.Empty,
					orderRequest.Order.FullSum,
					orderRequest.Discount,
					orderRequest.Bonus,
					orderRequest.Order.IsSelfService,
					paymentTypeCode,
					orderRequest.IsBonus);

			// With SendOrderBiz the server checks the order first; each rejection ends the form
			// with its message, otherwise the server's customer and order type replace the local
			// ones.
			if (AppConfig.External.SendOrderBiz)
			{
				var checkResult = await ApiDeliveryWorker.CheckCreateOrderAsync(orderRequest);
				if (checkResult != null)
				{
					if (checkResult.ResultState == ResultState.Custom && UtilShared.IsNotNull(checkResult.Problem))
					{
						ShowError(checkResult.Problem);
						return;
					}
					else
					if (checkResult.ResultState == ResultState.RejectByWorkTime)
					{
						ShowError("К сожалению заведение уже закрыто. Доставка невозможна");
						return;
					}
					else
					if (checkResult.ResultState == ResultState.RejectByMinSum)
					{
						// An empty Problem is allowed here; ShowError then falls back to its
						// default message.
						ShowError(checkResult.Problem);
						return;
					}
					else
					if (checkResult.ResultState == ResultState.RejectByStopList && UtilShared.IsNotNull(checkResult.Problem))
					{
						ShowError(checkResult.Problem);
						return;
					}

					if (checkResult.Customer != null)
						orderRequest.Customer = checkResult.Customer;

					if (checkResult.OrderTypeId != null)
						orderRequest.Order.OrderTypeId = checkResult.OrderTypeId;
				}
				// A terminal chosen by the server replaces the local one; its name comes from the
				// cached terminal list and stays unchanged when the id is not found there.
				if (checkResult?.DeliveryRestriction?.DeliveryTerminalId != null && checkResult.DeliveryRestriction.DeliveryTerminalId != orderRequest.DeliveryTerminalId)
				{
					orderRequest.DeliveryTerminalId = checkResult.DeliveryRestriction.DeliveryTerminalId;
					var terminalList = await DatabaseHelper.GetTerminalListAsync();
					var terminals = terminalList?.Where(x => x.Id == orderRequest.DeliveryTerminalId);
					if (terminals != null && terminals.Count() > 0)
					{
						orderRequest.DeliveryRestaurantName = terminals.First().Name;
					}
				}
			}

			// No online payment is needed when another payment type was chosen or nothing is left
			// to pay, so the order is created straight away.
			if (paymentTypeCode != AppConfig.External.OnlinePayTypeCode ||
				orderRequest.Order.PaymentItems == null ||
				orderRequest.Order.PaymentItems.Count == 0)
			{
				CreateOrder(orderRequest);
				return;
			}

			lblCaption.Text = UtilShared.ToUpper("Оплата заказа", AppConfig.CaptionTextUpper);
			// The online payment item must match the chosen type code; without it the form ends
			// with the generic error.
			var paymentItemIndex = orderRequest.Order.PaymentItems.FindIndex(x => x.PaymentType.Code == paymentTypeCode);
			if (paymentItemIndex < 0)
			{
				ShowError();
				return;
			}

			// The payment description is the current time in general format followed by the
			// customer's phone.
			var desc = $"{DateTime.Now.ToString("G")} {orderRequest.Customer.Phone}";
			var sum = orderRequest.Order.PaymentItems[paymentItemIndex].Sum;
			lblCardTitle.Text = $"К оплате {UtilShared.ToCurrencyStr(sum)}";

			// One helper per provider; most also get the stored rebill id and the save-card flag,
			// while CloudPayments gets only the description, sum and request. An unsupported
			// provider ends the form.
			switch (AppConfig.External.OnlinePayType)
			{
				case OnlinePayType.CloudPayments:
					payHelper = new CloudPaymentsHelper(desc, sum, orderRequest);
					break;

				case OnlinePayType.Tinkoff:
					payHelper = new TinkoffHelper(desc, sum, cardOnlineRebillId, saveCardOnline, orderRequest);
					break;

				case OnlinePayType.Bepaid:
					payHelper = new BepaidHelper(desc, sum, cardOnlineRebillId, saveCardOnline, orderRequest);
					break;

				case OnlinePayType.Sberbank:
					payHelper = new SberbankHelper(desc, sum, cardOnlineRebillId, saveCardOnline, orderRequest);
					break;

				case OnlinePayType.Paysera:
					payHelper = new PayseraHelper(desc, sum, cardOnlineRebillId, saveCardOnline, orderRequest);

					break;
				case OnlinePayType.YandexKassa:
					payHelper = new YandexKassaHelper(desc, sum, cardOnlineRebillId, saveCardOnline, orderRequest);

					break;
				case OnlinePayType.Ecommpay:
					payHelper = new EcommpayHelper(desc, sum, cardOnlineRebillId, saveCardOnline, orderRequest);

					break;

				default:
					ShowError("Платеж банковской картой невозможен");
					return;
			}

			// Every helper event is mapped to a form action: page tracing, loading and stopping
			// pages, switching states, failing through ShowError and completing through
			// OnCompleteOnlinePay.
			wvCustom.PageStarted -= payHelper.OnPageStarted;
			wvCustom.PageStarted += payHelper.OnPageStarted;
			wvCustom.PageFinished -= payHelper.OnPageFinished;
			wvCustom.PageFinished += payHelper.OnPageFinished;

			payHelper.ForceWebViewStopLoading -= wvPay_StopLoading;
			payHelper.ForceWebViewStopLoading += wvPay_StopLoading;

			payHelper.ForceWebViewLoadUrl -= wvPay_LoadUrl;
			payHelper.ForceWebViewLoadUrl += wvPay_LoadUrl;

			payHelper.ForceStateToCard -= StateToCard;
			payHelper.ForceStateToCard += StateToCard;

			payHelper.ForceStateToProcess -= StateToProcess;
			payHelper.ForceStateToProcess += StateToProcess;

			payHelper.ForceStateToWebView -= StateToWebView; 
			payHelper.ForceStateToWebView += StateToWebView;

			payHelper.OnError -= ShowError;
			payHelper.OnError += ShowError;

			payHelper.OnComplete -= OnCompleteOnlinePay;
			payHelper.OnComplete += OnCompleteOnlinePay;
			// Local function, so it captures this orderRequest; it records the payment id and
			// confirmation on the request and then creates the order.
			void OnCompleteOnlinePay(string payOrderId, bool isConfirmed)
			{
				orderRequest.OnlinePayOrderId = payOrderId;
				orderRequest.IsOnlinePayConfirmed = isConfirmed;

				orderRequest.IsGooglePay = UtilShared.IsNotNull(googlePayGateway) && UtilShared.IsNotNull(googlePayMerchantId);

				// The payment id is appended to the comment unless config hides it, and always for
				// an unconfirmed payment; an existing comment is joined with ". ". CommentOriginal
				// keeps the user's own text for the summary.
				if (!AppConfig.External.CommentPayOnlineIdHidden || !isConfirmed)
				{
					orderRequest.Order.Comment += (!UtilShared.IsNull(orderRequest.Order.Comment) ? ". " : string.Empty);
					orderRequest.Order.Comment += string.Format(isConfirmed ? "Онлайн-платеж {0}" : "Онлайн-платеж {0} НЕ ПОДТВЕРЖДЕН!!!", payOrderId);
				}

				CreateOrder(orderRequest);
			}

			// A merchant id means Google Pay; otherwise the helper starts with no card data, and
			// card details reach it later through OnlinePayCardSend.
			if (UtilShared.IsNotNull(googlePayMerchantId))
			{
				GooglePayInit(orderRequest);
			}
			else
			{
				payHelper.Register(null);
			}
		}

		/// <summary>
		/// Joins the card fields with the separator and encrypts them twice: with the CVC for the
		/// payment, and without it for optional storage. An encryption failure ends the form.
		/// </summary>
		private void OnlinePayCardSend(string card, int month, int year, string holder, string cvc)
		{
			if (payHelper == null) return;

			string hash;
			string savedCardHash;
			try
			{
				hash = AesCrypt.EncryptString($@"{card}{CardMaskSeparator}{month}{CardMaskSeparator}{year}{CardMaskSeparator}{holder}{CardMaskSeparator}{cvc}");
				savedCardHash = AesCrypt.EncryptString($@"{card}{CardMaskSeparator}{month}{CardMaskSeparator}{year}{CardMaskSeparator}{holder}");
			}
			catch { ShowError("Платеж банковской картой невозможен"); return; }

			// The CVC-free string is stored only when the save checkbox Tag is 1.
			if (Convert.ToInt16(chkCardSave.Tag.ToString()) == 1)
				AppSettings.OnlinePayCardHash = savedCardHash;

			// The encrypted card data goes to the helper, which carries the payment on through its
			// events.
			payHelper.Register(hash);
		}

		/// <summary>
		/// Returns false when the helper still needs a final check: PaymentFinish is awaited and
		/// the helper is kept. Otherwise the helper's timer is cancelled, the helper dropped, and
		/// true returned; with no helper it returns true at once.
		/// </summary>
		private async Task<bool> OnlinePayFinished()
		{
			if (payHelper != null)
			{
				if (payHelper.IsCheckRequired)
				{
					await payHelper.PaymentFinish();
					return false;
				}

				payHelper.CancelTimerPaymentFlow();
				payHelper = null;
			}
			return true;
		}

		/// <summary>
		/// Sends the order to the API, handles failures (with extra care when money was already
		/// taken), optionally also sends it by e-mail, and passes a successful result on to
		/// SaveOrderToHistory.
		/// </summary>
		private async void CreateOrder(OrderRequest orderRequest)
		{
			lblCaption.Text = UtilShared.ToUpper("Отправка заказа", AppConfig.CaptionTextUpper);
			// Defaults used when the API gives no response: the order counts as registered but not
			// sent.
			var responseState = State.Register;
			var responseStatus = "Не отправлен";
			var isSendResult = false;
			var response = await ApiDeliveryWorker.CreateOrderAsync(orderRequest);
			if (response != null)
			{
				orderInfo = response.OrderInfo;
				if (UtilShared.IsNotNull(response.OwnerMessage))
				{
					// The server's owner message is kept on the request as RestoException, so the
					// e-mail and history can carry it.
					orderRequest.RestoException = response.OwnerMessage;
				}
				isSendResult = response.ErrorCode == ApiDeliveryWorker.ErrorCode.Success;
				responseState = response.State;
				responseStatus = response.Status;
			}

			// When a payment exists and sending failed, a null response asks the user to call the
			// operator to cancel the payment; a voided payment means a refund message. In other
			// cases the e-mail fallback still runs.
			if (orderRequest.OnlinePayOrderId != null && !isSendResult)
			{
				//неуспешная отправка заказа, если платеж проведен (даже в не подтвержденном состоянии)
				if (response == null || response.OnlinePayIsVoid)
				{
					if (response == null)
						ShowError("Не удалось отправить заказ. Для отмены платежа и возврата денежных средств необходимо связаться с оператором", true);
					else
						ShowError("Не удалось отправить заказ. Денежные средства будут возвращены на карту");

					return;
				}
			}

			// A display message from the server ends the form with that text, even after a
			// successful send.
			if (response != null && UtilShared.IsNotNull(response.DisplayMessage))
			{
				ShowError(response.DisplayMessage);
				return;
			}

			// E-mail is sent when the API failed, or for every order when
			// SendEmailAllOrderRequired is set. In that mode the e-mail result alone decides
			// success, so API success with e-mail failure counts as failure; otherwise either
			// channel succeeding is enough.
			if (!isSendResult || AppConfig.External.SendEmailAllOrderRequired)
			{
				var emailHelper = new EmailHelper();
				var sendByEmailResult = await emailHelper.SendOrderEmail(orderRequest, orderInfo);

				if (AppConfig.External.SendEmailAllOrderRequired)
					isSendResult = sendByEmailResult;
				else
					isSendResult |= sendByEmailResult;
			}

			if (!isSendResult)
			{
				ApiDeliveryWorker.SendError("Не удалось отправить заказ ни в один канал!!!",
					className, "CreateOrder",
					"orderRequest: " + JsonConvert.SerializeObject(orderRequest),
					"orderInfo: " + JsonConvert.SerializeObject(orderInfo));
				// A payment that was taken and not voided gets the message asking the user to call
				// the operator; both messages ask the caller to offer a call.
				if (orderRequest.OnlinePayOrderId != null && response != null && !response.OnlinePayIsVoid)
					ShowError("Не удалось отправить заказ. Для отмены платежа и возврата денежных средств необходимо связаться с оператором", true);
				else
					ShowError("Не удалось отправить заказ", true);
				return;
			}

			// A null response counts as "order not changed".
			SaveOrderToHistory(orderRequest, responseState, responseStatus, response?.OrderIsChanged == true);
		}

		/// <summary>
		/// Fills and shows the confirmation summary, stores the order in history, resets the basket
		/// and related settings, and may schedule the rating prompt.
		/// </summary>
		private async void SaveOrderToHistory(OrderRequest orderRequest, State state, string status, bool orderIsChanged)
		{
			if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListOrderSend)
				Metrica.EventSendOrder(
					AppSettings.OwnerPhone,
					orderInfo?.Number ?? string.Empty,
					orderRequest.Order.FullSum,
					orderRequest.Discount,
					orderRequest.Bonus,
					orderRequest.Order.IsSelfService,
					paymentTypeCode,
					orderRequest.IsBonus);

			// The history entry is built from the request and completed with the server's order
			// info before it is saved.
			var history = new History(orderRequest);
			history.State = state;
			history.Status = status;
			await history.UpdateSavedProperties(orderInfo);

			// History is kept locally only while the bonus system is active, which is also when
			// the "to order" button shows.
			if (AppSettings.BonusSystem.IsActive)
			{
				var histories = DatabaseHelper.GetHistoryList();
				histories.Add(history);
				DatabaseHelper.SaveHistoryList(histories);
			}

			// State Register means the order was taken but not confirmed; when an organization
			// phone is set it is put into the configured message.
			if (history.State == ApiDeliveryWorker.State.Register)
			{
				if (!string.IsNullOrEmpty(AppSettings.OrganizationPhone))
					lblFinishTitle.Text = AppConfig.External.CreateOrderResultNotConfirmedMessagePhone.Replace("{Phone}", AppSettings.OrganizationPhone);
				else
					lblFinishTitle.Text = AppConfig.External.CreateOrderResultNotConfirmedMessage;
			}
			else
			if (orderRequest.Order.IsSelfService)
			{
				lblFinishTitle.Text = orderRequest.IsManualDeliveryDate ? AppConfig.External.CreatePrepareOrderResultSelfServiceConfirmedMessage : AppConfig.External.CreateOrderResultSelfServiceConfirmedMessage;
			}
			else
			{
				// Without server info the delivery time defaults to 60 minutes. 45 gives "45 мин";
				// 95 becomes MinValue plus 95 minutes, hour 1 minute 35, so "1 ч 35 мин"; zero or
				// less leaves the text empty.
				int duration = (orderInfo != null ? orderInfo.DurationInMinutes : 60);
				string durationTxt = string.Empty;

				if (duration > 0 && duration < 60)
				{
					durationTxt = duration + " " + "мин".ToLower();
				}
				else
				if (duration >= 60)
				{
					var tmpDate = DateTime.MinValue.AddMinutes(duration);
					durationTxt = tmpDate.Hour + " " + "ч".ToLower();
					if (tmpDate.Minute > 0)
						durationTxt += " " + tmpDate.Minute + " " + "мин".ToLower();
				}

				if (!orderRequest.IsManualDeliveryDate)
				{
					lblFinishTitle.Text = AppConfig.External.CreateOrderResultConfirmedMessage.Replace("{Time}", durationTxt);
				}
				else
				{
					lblFinishTitle.Text = UtilShared.IsNull(AppConfig.External.CreatePrepareOrderResultConfirmedMessage) ? AppConfig.External.CreateOrderResultSelfServiceConfirmedMessage : AppConfig.External.CreatePrepareOrderResultConfirmedMessage;
				}
			}

			// With no server info the number is empty and its label is hidden.
			number = orderInfo == null ? (this.number = string.Empty) : orderInfo.Number;
			Overload.SetVisible(lblNumber, !UtilShared.IsNull(number));
			lblNumber.Text = number;

			lblDate.Text = orderRequest.Order.DateCreate.ToString("dd.MM.yyyy HH:mm");
			// The type is delivery, an eat-in text from config for self-service inside, or
			// take-away.
			lblType.Text = !isSelfService ? "Доставка" : isSelfInside ? configExternal.SelfServiceInsideText : "С собой";

			// Delivery time comes from the server first, then from the request's Order.Date
			// string, and finally from the creation time when that string cannot be parsed.
			DateTime deliveryDate = DateTime.MinValue;
			if (orderInfo != null && orderInfo.DeliveryDate != null)
				deliveryDate = orderInfo.DeliveryDate.Value;
			else
			if (!DateTime.TryParse(orderRequest.Order.Date, out deliveryDate))
				deliveryDate = orderRequest.Order.DateCreate;

			// A "~" before the time marks it as approximate when config asks for it.
			lblDateDelivery.Text = string.Format("{0} {1}{2}", deliveryDate.ToString("dd.MM.yyyy"), AppConfig.OrderSendFormDeliveryTimeApproximately ? "~" : " ", deliveryDate.ToString("HH:mm"));
			lblAddressTitle.Text = isSelfService ? "Точка" : "Адрес";

			if (isSelfService)
			{ 
				// For self-service the address line shows the pickup point name; the title is
				// hidden along with an empty address.
				Overload.SetText(lblAddress, history.OrderRequest.DeliveryRestaurantName);
			}
			else
			if (orderRequest.Order.Address != null)
			{
				lblAddress.Text = orderRequest.Order.Address.Name;
			}
			Overload.SetVisible(lblAddressTitle, Overload.IsVisible(lblAddress));

			// Shown total is the full sum minus discounts; bonus and card payments appear in their
			// own rows below.
			lblSum.Text = UtilShared.ToCurrencyStr(orderRequest.Order.FullSum - orderRequest.Discount);

			if (orderRequest.IsBonus && orderRequest.Bonus > 0)
			{
				Overload.SetVisible(lblSumBonusTitle, true);
				Overload.SetVisible(lblSumBonus, true);
				lblSumBonus.Text = UtilShared.ToCurrencyStr(orderRequest.Bonus);
				Overload.SetVisible(bonusDivider, true);
			}
			else
			{
				Overload.SetVisible(lblSumBonusTitle, false);
				Overload.SetVisible(lblSumBonus, false);
				Overload.SetVisible(bonusDivider, false);
			}

			//карта
			if (orderRequest.Order.PaymentItems != null && orderRequest.Order.PaymentItems.Count > 0 &&
				orderRequest.Order.PaymentItems.FindIndex(x => x.PaymentType.Code == AppConfig.External.OnlinePayTypeCode) >= 0 &&
				!UtilShared.IsNull(orderRequest.OnlinePayOrderId))
			{
				lblSumCard.Text = UtilShared.ToCurrencyStr(orderRequest.Order.PaymentItems.Where(x => x.PaymentType.Code == AppConfig.External.OnlinePayTypeCode).Sum(y => y.Sum));
				Overload.SetVisible(lblSumCardTitle, true);
				Overload.SetVisible(lblSumCard, true);
				Overload.SetVisible(cardDivider, true);
			}
			else
			{
				Overload.SetVisible(lblSumCardTitle, false);
				Overload.SetVisible(lblSumCard, false);
				Overload.SetVisible(cardDivider, false);
			}

			//наличные или карта через терминал
			var sum = orderRequest.Order.PaymentItems == null ? 0 : orderRequest.Order.PaymentItems.Where(x => x.PaymentType.Code == "CASH" || x.PaymentType.Code == "CARD").Sum(y => y.Sum);
			if (sum > 0)
			{
				lblSumCash.Text = UtilShared.ToCurrencyStr(orderRequest.Order.FullSum - orderRequest.Discount - orderRequest.Bonus);
			}
			Overload.SetVisible(lblSumCashTitle, sum > 0);
			Overload.SetVisible(lblSumCash, Overload.GetVisible(lblSumCashTitle));
			Overload.SetVisible(lblPayed, !Overload.GetVisible(lblSumCashTitle));

			// The programme section appears only for the "befit" app type and shows the first
			// item's name.
			Overload.SetVisible(vBefitProgram, AppConfig.AppType == "befit");
			lblBefitProgram.Text = orderRequest?.Order?.Items?.FirstOrDefault()?.Name;

			Overload.SetVisible(lblComm, !UtilShared.IsNull(orderRequest.Order.CommentOriginal), false);
			lblComm.Text = orderRequest.Order.CommentOriginal;
			// The order-changed warning needs both the server flag and a visible "to order"
			// button, so the user can open the order to see the changes.
			Overload.SetVisible(lblOrderIsChanged, Overload.IsVisible(btnGoOrder) & orderIsChanged);

			Overload.SetVisible(lblDate, AppConfig.OrderSendFormShowCreateDate);

			StateToComplete();

			// The basket, comment and promo code are cleared only after a successful send, and the
			// basket-change event refreshes other screens.
			DatabaseHelper.ClearBasket();
			if (configExternal.FreeProductAddBasketAuto)
			{
				//если была очистка корзины после заказа, то сбрасываем список отклоненных 
				DatabaseHelper.ClearRejectFreeProduct();
			}

			AppSettings.OrderComment = string.Empty;
			AppSettings.PromoCode = string.Empty;
			Overload.RaiseEventChangeBasket(this, null, false);
			// When an order type is required it is reset, so the next order asks for it again.
			if (configExternal.OrderTypeRequired)
			{
				AppSettings.OrderTypeActive = OrderTypeEnum.None;
				AppDelegate.Sender?.RaiseEventChangeOrderType();
			}
			AppSettings.OwnerIsInit = true;

			// The rating prompt is scheduled only with server order info, a positive pause and no
			// earlier rating.
			if (orderInfo != null && configExternal.FeedbackAfterOrderSendPause > 0 && !AppSettings.IsFeedbackAfterOrderSend)
			{
				ShowFeedback();
			}
		}

		/// <summary>
		/// Waits the configured number of seconds, then asks for a rating: OK opens the review
		/// form, cancel clears the rated flag, and the remind-later button has no handler here.
		/// </summary>
		private async void ShowFeedback()
		{
			await Task.Delay(TimeSpan.FromSeconds(configExternal.FeedbackAfterOrderSendPause));
			var dialog = new PopupSimpleDialog("Оценить приложение", "Оцените наше приложение. Нам важно ваше мнение", "Оценить", "Нет, спасибо", "Напомнить позже");
			dialog.OkClick -= ShowFeedbackForm;
			dialog.OkClick += ShowFeedbackForm;
			dialog.CancelClick -= ResetFeedbackAfterOrderSend;
			dialog.CancelClick += ResetFeedbackAfterOrderSend;
			dialog.Show(this);
		}

		/// <summary>
		/// Marks the app as rated; ratings of 3 or less end there, while 4 and above offer to leave
		/// a store review.
		/// </summary>
		private void ShowFeedbackMarket(int rate)
		{
			AppSettings.IsFeedbackAfterOrderSend = true;

			if (rate <= 3)
				return;

			var dialog = new PopupSimpleDialog("Оставить отзыв", UtilShared.ToFormat("Благодарим за вашу оценку! Оставьте отзыв в {0}", AppConstant.IsOs ? "App Store" : "Google Play"), "Оставить отзыв", "Нет, спасибо");
			dialog.OkClick -= OpenAppStoreReview;
			dialog.OkClick += OpenAppStoreReview;
			dialog.Show(this);
		}

		/// <summary>
		/// Builds the order request from the basket, the extras and the stored settings; returns
		/// null, after ending the form through ShowError, when no items result.
		/// </summary>
		private OrderRequest PrepareOrderRequest()
		{
			var result = new OrderRequest();
			Guid? deliveryTerminalId = null;

			if (!isSelfService && address != null)
			{
				// An address without a name gets one from InitName before it is saved and sent.
				if (UtilShared.IsNull(address.Name))
					address.InitName();
				// A saved address becomes the default for the next order; LocalId goes through its
				// string form to build the Guid.
				if (address.LocalId.HasValue)
				{
					AppSettings.AddressId = new Guid(address.LocalId.ToString());
					AppSettings.AddressName = address.Name;
				}
			}

			if (isTerminal)
			{
				deliveryTerminalId = terminal.Id;
			}

			// Without the bonus system the phone and name entered at checkout become the owner
			// values used below.
			if (!AppSettings.BonusSystem.IsActive)
			{
				AppSettings.OwnerPhone = phone;
				AppSettings.OwnerName = name;
			}

			result.Customer = new Customer
			{
				Phone = AppSettings.OwnerPhone,
				Name = AppSettings.OwnerName,
				Email = AppSettings.BonusSystem.Email
			};
			// Birthday is sent as yyyy-MM-dd; the customer id is sent only with an active bonus
			// system.
			if (AppSettings.BonusSystem.Birthday.HasValue)
				result.Customer.BirthdayStr = string.Format("{0:yyyy-MM-dd}", AppSettings.BonusSystem.Birthday);
			if (AppSettings.BonusSystem.IsActive)
				result.Customer.Id = AppSettings.BonusSystem.CustomerId;

			//OrderItem
			decimal orderSum = 0;
			var itemList = new List<OrderItem>();
			// The basket is reloaded when empty, although OnCreate has already checked it.
			if (basketList == null || basketList.Count == 0)
				basketList = DatabaseHelper.GetBasketList();

			foreach (var basket in basketList)
			{
				var orderItem = new OrderItem
				{
					Id = basket.Product.Id,
					OrderItemId = basket.Id,
					Code = basket.Product.Code ?? string.Empty,
					Category = basket.Product.Category ?? string.Empty,
					Name = basket.Product.Name,
					Amount = (decimal)basket.Count * basket.Product.WeightScale,
					Modifiers = basket.ModifierList
				};
				orderItem.Sum = basket.Product.GetPriceByTerminal() * orderItem.Amount;

				if (basket.Product?.VatCode != null)
					orderItem.VatCode = basket.Product.VatCode;

				itemList.Add(orderItem);

				// FullSum is added up from each basket entry's own Sum rather than from
				// orderItem.Sum.
				orderSum += basket.Sum;
			}

			// Without items the error is reported and the form ends; callers treat null as
			// "already handled".
			if (itemList == null || itemList.Count == 0)
			{
				ApiDeliveryWorker.SendError("Exception. Отсутствуют блюда для отправки заказа",
					className + "OnCreate");
				ShowError("Не удалось отправить заказ");
				return null;
			}

			//Order
			orderId = Guid.NewGuid();
			var orderInfo = new Order
			{
				ExternalId = orderId,
				FullSum = orderSum,
				Phone = AppSettings.OwnerPhone,
				DateCreate = DateTime.Now,
				Items = itemList,
				IsSelfService = isSelfService,
				OrderType = OrderType.DeliveryOrder,
				PersonsCount = personsCount,
				Comment = comment
			};

			// A paid delivery service becomes one more item with Amount 1 and IsDeliveryService
			// set, using its product id as OrderItemId, and its price is added to FullSum.
			if (deliveryServiceProduct != null &&
				deliveryServiceProduct.ProductSum > 0)
			{
				orderSum += deliveryServiceProduct.ProductSum;

				orderInfo.FullSum = orderSum;
				orderInfo.Items.Add(new OrderItem
				{
					Id = deliveryServiceProduct.ProductId,
					Code = deliveryServiceProduct.ProductCode,
					Category = deliveryServiceProduct.ProductCategory,
					Sum = deliveryServiceProduct.ProductSum,
					Name = deliveryServiceProduct.ProductName,
					Amount = 1,
					IsDeliveryService = true,
					OrderItemId = deliveryServiceProduct.ProductId
				});
			}

			// The delivery time is written with its UTC offset, so the server reads it in the
			// right time zone.
			orderInfo.Date = string.Format("{0:yyyy-MM-dd HH:mm:ss zzz}", deliveryDate);
			// Snapshot taken before any payment id is appended to Comment; the summary shows this
			// copy.
			orderInfo.CommentOriginal = orderInfo.Comment;
			result.Order = orderInfo;
			result.IsManualDeliveryDate = isManualDeliveryDate;

			if (isTerminal)
			{
				result.DeliveryTerminalId = deliveryTerminalId;
				result.DeliveryRestaurantName = terminal.Name;
			}

			// Self-service orders still carry an address, with an empty name.
			if (!isSelfService && address != null)
			{ 
				orderInfo.Address = address;
				orderInfo.AddressTemp = address;
			}
			else
			{
				orderInfo.Address = new Address { Name = "" };
			}

			// The stored promo code is sent only when it was applied at checkout and promo codes
			// are enabled in config.
			if (promocodeApplies && AppConfig.External.PromoCodeAvailable)
			{
				result.PromoCode = AppSettings.PromoCode;
			}

			//Бонусы
			result.BonusPaymentList = null;
			result.Discount = 0;

			// Each check-in discount is matched to the first order item with the same OrderItemId,
			// rounded through RoundFloor with BonusDecimalPlaces, and added to the request's total
			// discount.
			if (checkinResult != null)
			{
				var discountDecimalPlaces = AppConfig.External.BonusDecimalPlaces;
				var discountTotal = (decimal)0;

				if (checkinResult.OrderItemList != null)
				{ 
					foreach (var discountItem in checkinResult.OrderItemList)
					{ 
						foreach (var chk in result.Order.Items)
						{ 
							if (chk.OrderItemId == discountItem.OrderItemId)
							{
								chk.Discount = UtilShared.RoundFloor(discountItem.Discount, discountDecimalPlaces);
								discountTotal += chk.Discount;
								break;
							}
						}
					}
				}
				result.Discount = discountTotal;

				// The bonus list is copied into the request and Bonus becomes the sum of its
				// entries; without a check-in result neither is set.
				if (bonusPaymentList?.Any() == true)
				{
					result.BonusPaymentList = new List<WalletCodeInfo>();
					foreach (var b in bonusPaymentList)
					{
						result.BonusPaymentList.Add(b);
					}

					result.Bonus = bonusPaymentList.Sum(b => b.Sum);
				}
			}
			// IsBonus is true only when a bonus list was copied above.
			result.IsBonus = result.BonusPaymentList != null;
			result.Order.FullSum = orderSum;

			//Оплата
			var paymentItem = new PaymentItem();
			// Example: FullSum 1000, Bonus 200, Discount 50 leave 750, sent as one payment item of
			// the chosen type. Zero or less gives an empty payment list, which makes
			// PrepareSendOrderAsync skip online payment.
			decimal sumToPay = result.Order.FullSum - result.Bonus - result.Discount;

			orderInfo.PaymentItems = new List<PaymentItem>();
			if (sumToPay > 0)
			{
				paymentItem.Sum = sumToPay;
				// Marked as processed externally only for the online payment type.
				paymentItem.IsProcessedExternally = paymentTypeCode == AppConfig.External.OnlinePayTypeCode;
				paymentItem.PaymentType = new PaymentType { Code = paymentTypeCode, Name = paymentTypeName };
				paymentItem.IsPreliminary = false;
				paymentItem.IsExternal = true;
				orderInfo.PaymentItems.Add(paymentItem);
			}

			// No payment id yet; OnCompleteOnlinePay fills in both fields once the helper
			// finishes.
			result.OnlinePayOrderId = null;
			result.IsOnlinePayConfirmed = false;

			result.TerminalAvailableList = AppSettings.TerminalIdActiveList;

			result.RequestSource =
				Enum.GetName(typeof(RequestSourceEnum), RequestSourceEnum.OrderSend);

			//дополнительные параметры
			if (depositKind != OrderRequestCustomData.DepositKindType.SelfService)
				result.DepositKind = depositKind;

			if (noCall)
				result.NoCall = noCall;

			if (isSelfInside)
				result.IsSelfInside = isSelfInside;

			if (howTimesPeriodType != OrderRequestCustomData.HowTimesPeriodTypeEnum.Asap)
				result.HowTimesPeriodType = howTimesPeriodType;

			if (deliveryIntervalId != null)
				result.DeliveryIntervalId = deliveryIntervalId;

			if (orderCount > 0)
				result.OrderCount = orderCount;

			if (UtilShared.IsNotNull(customCheckFirst))
				result.CustomCheckFirst = customCheckFirst;

			if (UtilShared.IsNotNull(customCheckSecond))
				result.CustomCheckSecond = customCheckSecond;

			if (orderDuration > 0)
				result.OrderDuration = orderDuration;

			if (UtilShared.IsNotNull(contactlessDescription))
				result.ContactlessDesc = contactlessDescription;

			if (UtilShared.IsNotNull(bookTable))
				result.BookTable = bookTable;

			return result;
		}

		#endregion
	}
}
