/*
 * Holds a flat set of settings, grouped by screen area, that Newtonsoft.Json fills from a JSON
 * object. Properties with initializers keep those defaults when the key is absent, because the
 * object is constructed first and only the keys present are then assigned. The two collections
 * marked ObjectCreationHandling.Replace get a new list from the JSON instead of having items
 * appended to the pre-created one. GetProfileList and GetAuthorizationTypeList filter the raw
 * lists when read and supply fallbacks when a list is null.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LanviZa
{
	/// <summary>
	/// Настройки приложения, которые присылает API доставки (JSON, имена свойств как объявлены).
	/// Хранится через AppSettings.UpdateConfigExternal, читается через AppConfig.External.
	/// </summary>
	public class ConfigExternal
	{
		/// <summary>
		/// UrlList holds items of the same type, so profile links can form a nested tree.
		/// </summary>
		public class ProfileUrl
		{
			public string Title { get; set; }
			public string Description { get; set; }
			public string Url { get; set; }
			public string App { get; set; }
			public List<ProfileUrl> UrlList { get; set; }
		}

		/// <summary>
		/// The numbers are given explicitly so numeric JSON values map to fixed members. An absent
		/// value leaves the default 0, which is Auto.
		/// </summary>
		public enum AddressListFormPageDefaultType
		{
			Auto = 0,
			List = 1,
			Maps = 2,
			New = 3
		}

		/// <summary>Ревизии справочников на сервере (сравниваются с AppSettings.RevisionClient).</summary>
		public class RevisionServerType
		{
			public long CityList { get; set; }
			public long StreetList { get; set; }
			public long Nomenclature { get; set; }
			public long TerminalList { get; set; }
			public long OrganizationInfo { get; set; }
			public long StopList { get; set; }
			public long PaymentTypeList { get; set; }
			public long WorkBreakList { get; set; }
			public long ActionList { get; set; }
			public long DeliveryIntervalList { get; set; }
		}

		public RevisionServerType RevisionServer { get; set; }

		// Обновление приложения: минимальная и рекомендуемая сборка по магазинам
		public Dictionary<AppStoreType, int> UpdateMinBuild { get; set; }
		public Dictionary<AppStoreType, int> UpdateMinBuildRecommended { get; set; }
		/// <summary>
		/// Falls back to the localized text; the default is replaced only when the JSON supplies
		/// this key, and an explicit null overwrites it.
		/// </summary>
		public string UpdateNotification { get; set; } = AppLocalization.ConfigExternal.UpdateNotification;

		// Запуск и задачи
		public int ConfigDownloadGap { get; set; }
		public bool IsLockAppTask { get; set; }
		/// <summary>
		/// Same default pattern: localized text unless the JSON provides a value.
		/// </summary>
		public string LockAppText { get; set; } = AppLocalization.Config.LockAppTextDefault;
		public bool IsDeleteAllPhotoTask { get; set; }
		public bool IsDeleteAllAddressTask { get; set; }
		public bool IsUpdateNomenclatureTask { get; set; }
		public bool RegionSelectAfterStart { get; set; }
		public string SplashScreenUrl { get; set; }
		public string SplashScreenWelcome { get; set; }
		public bool LoggingFullEnable { get; set; }
		public string EmailServiceExternal { get; set; }
		public string UserAgreement { get; set; }
		public string UserAgreementUrl { get; set; }
		public bool WorkBreakPluginEnable { get; set; }

		// Аналитика и внешние сервисы
		public bool FirebaseAnalitycs { get; set; }
		public string AppsFlyerDevKey { get; set; }
		public string GoogleMapsApiKey { get; set; }
		public bool MetricaEventListInitApp { get; set; }
		public bool MetricaEventListStartApp { get; set; }
		public bool MetricaEventListLoginUser { get; set; }
		public bool MetricaEventListGroupSelect { get; set; }
		public bool MetricaEventListActionSelect { get; set; }
		public bool MetricaEventListProductSelect { get; set; }
		public bool MetricaEventListAddBasket { get; set; }
		public bool MetricaEventListCheckoutOrder { get; set; }
		public bool MetricaEventListOrderSendPrepare { get; set; }
		public bool MetricaEventListOrderSend { get; set; }

		// Вкладки, профиль, авторизация
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
		public List<string> TabList { get; set; } = new List<string>();
		public List<string> ProfileList { get; set; }
		public List<ProfileUrl> ProfileUrlList { get; set; }
		public List<string> UserPartsList { get; set; }
		public bool UserPartsRequiredEmail { get; set; }
		public bool UserPartsRequiredSex { get; set; }
		public bool UserPartsRequiredBirthday { get; set; }
		public bool UserPartsRequiredCardNumber { get; set; }
		public bool UserPushNotificationDefault { get; set; }
		public List<AuthorizationTypeEnum> AuthorizationTypeList { get; set; }

		// Меню
		public bool GroupListHidden { get; set; }
		public bool GroupNameHidden { get; set; }
		/// <summary>
		/// Menu layout defaults used when the JSON omits them: two columns and an aspect of 1, with
		/// three department items.
		/// </summary>
		public int GroupListColumnCount { get; set; } = 2;
		public float GroupListItemHeightAspect { get; set; } = 1f;
		public float DepartmentItemCount { get; set; } = 3f;
		public float DepartmentItemWidthToHeightAspect { get; set; } = 1f;
		public bool DepartmentFullShowAtStart { get; set; }
		public bool DepartmentNameHidden { get; set; }
		public bool ClearBasketAfterChangeDepartment { get; set; }
		public bool SearchButtonHidden { get; set; }
		public bool ButtonProductListToBasketHidden { get; set; }
		public bool ProductInStopListVisible { get; set; }
		public bool ProductModifierGroupHidden { get; set; }
		public bool SwitcherModifierPriceHidden { get; set; }
		public bool PrivateMenuEnabled { get; set; }
		public bool FreeProductAddBasketAuto { get; set; }
		public string NomenclatureRevisionWarning { get; set; }

		// Акции
		public bool MarketingActionAvailable { get; set; }
		public bool MarketingActionMainHidden { get; set; }
		public bool MarketingActionLoylityHidden { get; set; }
		public bool MarketingActionLoylityFilterDisable { get; set; }
		public int MarketingActionSlideInterval { get; set; }

		// Бонусы и карта клиента
		public bool BonusAvailable { get; set; }
		public int BonusDecimalPlaces { get; set; }
		/// <summary>
		/// Parsed from a localized string with decimal.Parse, which uses the current culture. A
		/// string that does not parse makes construction throw and so fails the whole
		/// deserialization.
		/// </summary>
		public decimal BonusRoundSumUnit { get; set; } = decimal.Parse(AppLocalization.Common.BonusRoundSumUnit);
		public bool BonusSumIsChange { get; set; }
		public bool BonusHistoryDisable { get; set; }
		public string BonusDescription { get; set; }
		public string BonusInfoUrl { get; set; }
		public bool BarcodeCardAvailable { get; set; }
		public bool BarcodeCardShowNumber { get; set; }
		public BarCodeTypeEnum BarCodeType { get; set; }
		public bool CustomerCardDynamic { get; set; }
		public string CustomerCardEncryptKey { get; set; }
		/// <summary>
		/// Defaults to 60 when the key is absent.
		/// </summary>
		public int CustomerCardTimeout { get; set; } = 60;
		public bool CheckinOrderAvailable { get; set; }
		public bool PromoCodeAvailable { get; set; }

		// Тип заказа, адрес, терминалы
		public bool OrderTypeRequired { get; set; }
		/// <summary>
		/// Without Replace, a JSON value of [Delivery] would be appended to the default and give
		/// [Delivery, SelfService, Delivery]. With Replace the result is exactly [Delivery]. An
		/// absent key keeps both default types.
		/// </summary>
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
		public List<OrderTypeEnum> OrderTypeListAvailable { get; set; } = new List<OrderTypeEnum> { OrderTypeEnum.Delivery, OrderTypeEnum.SelfService };
		/// <summary>
		/// An absent value leaves Auto, because its numeric value is 0.
		/// </summary>
		public AddressListFormPageDefaultType AddressListFormPageDefault { get; set; }
		public bool AddressOnMapDisable { get; set; }
		public bool SaveAddressDisable { get; set; }
		public bool LocationOnlyGpsProvider { get; set; }
		/// <summary>
		/// Nullable, so a missing distance (null) stays distinct from a distance of 0.
		/// </summary>
		public float? DeliveryAvailableMaxDistance { get; set; }
		public bool DeliveryAvailableDistanceNegative { get; set; }
		public bool CheckoutOrderShowAlwaysDeliveryTerminal { get; set; }
		public bool SelfInsideBookTableVisible { get; set; }
		public bool SelfServiceInsideDefaultValue { get; set; }
		/// <summary>
		/// Unlike the other texts, this default is a hard-coded literal rather than a localized
		/// string.
		/// </summary>
		public string SelfServiceInsideText { get; set; } = "В зале";

		// Оформление заказа
		public int PreorderDeliveryMaxDay { get; set; } = AppConfig.PreorderDeliveryMaxDay;
		public bool OrderDateIsChange { get; set; }
		public bool OrderDateTimeHidden { get; set; }
		public bool OrderDateTimeCalcHidden { get; set; }
		public bool PersonCountHidden { get; set; }
		public bool NoCallLayoutHidden { get; set; }
		public bool NoCallLayoutDefault { get; set; }
		public bool NeedCutleryVisible { get; set; }
		public bool NeedCutleryDefault { get; set; }
		public bool ContactlessDeliveryHidden { get; set; }
		public bool DeliveryServiceOnBasketHidden { get; set; }
		public string DeliveryInfoUrl { get; set; }
		public bool CheckOrderAddressBeforeSend { get; set; }
		public bool CheckWorkTimeBeforeSend { get; set; }
		public bool OrderSendAuthorizationRequired { get; set; }
		public string ContractOfferUrl { get; set; }
		public bool ContractOfferUrlInOrderCheckout { get; set; }
		public string PrivacyPolicyUrl { get; set; }
		public bool PrivacyPolicyUrlInOrderCheckout { get; set; }
		public string PaymentCashPromoImageUrl { get; set; }
		public string PaymentCardCourierPromoImageUrl { get; set; }
		public string PaymentCardOnlinePromoImageUrl { get; set; }

		// Онлайн-оплата
		public OnlinePayType OnlinePayType { get; set; }
		public string OnlinePayTypeCode { get; set; }
		public string OnlinePayAgreementUrl { get; set; }
		public bool OnlinePayAgreementInOrderCheckout { get; set; }
		public bool OnlinePaySaveCardHidden { get; set; }
		public bool OnlinePaySaveCardDefaultDisable { get; set; }
		public bool CommentPayOnlineIdHidden { get; set; }
		public string PlatiusAgreementUrl { get; set; }

		// Отправка заказа
		public bool SendOrderAsync { get; set; }
		public bool SendOrderBiz { get; set; }
		public bool OrderSendCrashRestore { get; set; }
		public bool SendEmailAllOrderRequired { get; set; }
		/// <summary>
		/// The three messages below also default to localized texts. The two Prepare messages
		/// further down have no default and stay null when absent.
		/// </summary>
		public string CreateOrderResultConfirmedMessage { get; set; } = AppLocalization.ConfigExternal.CreateOrderResultConfirmedMessage;
		public string CreateOrderResultNotConfirmedMessage { get; set; } = AppLocalization.ConfigExternal.CreateOrderResultNotConfirmedMessage;
		public string CreateOrderResultNotConfirmedMessagePhone { get; set; } = AppLocalization.ConfigExternal.CreateOrderResultNotConfirmedMessagePhone;
		public string CreateOrderResultSelfServiceConfirmedMessage { get; set; } = AppLocalization.ConfigExternal.CreateOrderResultSelfServiceConfirmedMessage;
		public string CreatePrepareOrderResultConfirmedMessage { get; set; }
		public string CreatePrepareOrderResultSelfServiceConfirmedMessage { get; set; }
		public int FeedbackAfterOrderSendPause { get; set; }

		// История заказов и отзывы
		public bool HistoryOrderRepeatButtonHidden { get; set; }
		public bool HistoryOrderRepeatButtonOnlyClosed { get; set; }
		public bool OrderListStatusUpdateAfterOpenForm { get; set; }
		public int OrderListStatusAutoUpdateInterval { get; set; }
		public bool OrderStatusUpdateAfterOpenForm { get; set; }
		public int OrderStatusAutoUpdateInterval { get; set; }
		public bool CourierLocationButtonVisible { get; set; }
		public bool FeedbackButtonHidden { get; set; }
		/// <summary>
		/// The rank preselected for feedback when the JSON omits it.
		/// </summary>
		public int FeedbackRankDefault { get; set; } = 5;

		// О нас
		public string AboutFormUrl { get; set; }
		public string FacebookPageUrl { get; set; }
		public string InstagramPageUr { get; set; }
		public string TelegramPageUrl { get; set; }
		public string TiktokPageUrl { get; set; }
		public string VkPageUrl { get; set; }
		public string WhatsappPageUrl { get; set; }
		public string YoutubePageUrl { get; set; }

		/// <summary>Пункты меню профиля ("history", "bankcard", "referral", ...); реферальная программа - только если она есть в UserPartsList.</summary>
		public IEnumerable<string> GetProfileList()
		{
			// A null ProfileList yields an empty sequence. The Referral entry survives only when
			// UserPartsList contains it, and "== true" turns a null UserPartsList into false.
			// Example: ProfileList [history, Referral] with a null UserPartsList gives [history].
			// Where is deferred, so both lists are read only when the result is enumerated.
			return (ProfileList ?? new List<string>()).Where(x => x != ProfileItemEnum.Referral || UserPartsList?.Contains(ProfileItemEnum.Referral) == true);
		}

		/// <summary>Способы авторизации; Telegram - только если приложение Telegram установлено.</summary>
		public IEnumerable<AuthorizationTypeEnum> GetAuthorizationTypeList(bool telegramAvailable)
		{
			// A null list falls back to SMS only. Telegram is dropped unless the caller reports it
			// available. Example: [Sms, Telegram] with telegramAvailable false gives [Sms]. The
			// filter runs only on enumeration.
			return (AuthorizationTypeList ?? new List<AuthorizationTypeEnum> { AuthorizationTypeEnum.Sms }).Where(x => x != AuthorizationTypeEnum.Telegram || telegramAvailable);
		}
	}
}
