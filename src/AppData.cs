/*
 * Declares shared constants and enums with no logic or state. Numeric enums cover units, order
 * results, stores, basket rows, data revision categories, tabs, order kinds and payment kinds.
 * Static holders keep string or int constants for values passed as text or plain numbers. Several
 * enums give one value more than one name, so those names are interchangeable at run time.
 */
using System;

namespace LanviZa
{
	public struct ImageSize
	{
		public const int Full = 0;
		public const int Medium = 150;
	}

	public enum MeasureTypeEnum
	{
		Undefined = 0,
		Gram = 1,
		Kilogram = 2,
		Milliliter = 3,
		Liter = 4,
	}

	public enum ResultState
	{
		/// <summary>
		/// Custom is the only negative member, and Success is 0, so a default or uninitialized
		/// ResultState reads as Success.
		/// </summary>
		Custom = -1,
		Success = 0,
		RejectByMinSum = 1,
		RejectByWorkTime = 2,
		RejectByZone = 3,
		RejectByStopList = 4,
        RejectByPriceList = 5
	}

	public enum AppStoreType
	{
		Undefined = 0,
		/// <summary>
		/// None is another name for Undefined at 0; for a value with two names Enum.ToString may
		/// return either one, so display or parsing code cannot rely on which name appears.
		/// </summary>
		None = Undefined,
		AppStore = 1,
		GooglePlay = 2,
		AppGallery = 3
	}

	public enum BasketItemType
	{
		Product = 0,
		Footer = 1,
		UpSale = 2,
		FreeProduct = 3,
		Hint = 4
	}

	public enum RevisionType
	{
		CityList = 0,
		StreetList = 1,
		Nomenclature = 2,
		TerminalList = 3,
		OrganizationInfo = 4,
		StopList = 5,
		PaymentTypeList = 6,
		WorkBreakList = 7,
		ActionList = 8,
		DeliveryIntervalList = 9
	}

	public enum RequestSourceEnum
	{
		Basket = 0,
		OrderCheckout = 1,
		OrderSend = 2,
		Address = 3,
		AddBankCard = 4,
	}

	public enum TabBarTypeEnum
	{
		Loyality = 0,
		Basket = 1,
		Menu = 2,
		Profile = 3,
		Search = 4,
		About = 5,
		AboutWeb = 6
	}

	public enum BarCodeTypeEnum
	{
		Code128 = 0,
		QR = 1
	}

	/// <summary>
	/// These are plain int constants rather than an enum, so they pass as int arguments without a
	/// cast.
	/// </summary>
	public static class ToastLengthShow
	{
		public const int Short = 0;
		public const int Long = 1;
	}

	public enum AppProcessStatusType
	{
		Success = 0,
		/// <summary>
		/// Completed is Success under another name, so both compare equal to 0.
		/// </summary>
		Completed = Success,
		Processing = 1,
		Error = 2,
		ErrorCheckCreateOrder = 3
	}

	public enum OrderTypeEnum
	{
		None = 0,
		/// <summary>
		/// Unknow, Undefined and All are all 0 like None, so a switch cannot list them as separate
		/// case labels, and a check against All also matches None.
		/// </summary>
		Unknow = None, Undefined = None, All = None,
		Delivery = 1,
		SelfService = 2,
		SelfInside = 3
	}

	/// <summary>
	/// Holds string forms of the three non-zero OrderTypeEnum members; the zero value has no string
	/// form.
	/// </summary>
	public struct OrderTypeStrEnum
	{
		public const string Delivery = "delivery";
		public const string SelfService = "selfservice";
		public const string SelfInside = "selfinside";
	}

	public enum OnlinePayType
	{
		/// <summary>
		/// The numbering has gaps at 1, 2 and 6; casting an integer to this enum does not check it,
		/// so such a value yields an unnamed member.
		/// </summary>
		None = 0,
		NotUsed = None,
		CloudPayments = 3,
		Tinkoff = 4,
		Bepaid = 5,
		Sberbank = 7,
		Paysera = 8,
		YandexKassa = 9,
		Ecommpay = 10,
		Yookassa = 11,
		Payme = 12,
		Jetpay = 13,
		Kevin = 14,
		TipTopPay = 15
	}

	public static class PushMessageType
	{
		public const string News = "news";
		public const string Order = "order";
	}

	public static class ProfileItemEnum
	{
		public const string History = "history";
		public const string BankCard = "bankcard";
		public const string Referral = "referral";
		public const string Message = "message";
		public const string BonusCard = "bonuscard";
		public const string BookTable = "booktable";
		public const string FreeProduct = "freeproduct";
		public const string Feedback = "feedback";
		public const string Url = "url";
	}

	public static class ReviewQuestionItemType
	{
		public const string Common = "Common";
		public const string Courier = "Courier";
		public const string DeliveryOperator = "DeliveryOperator";
		public const string DeliveryFood = "DeliveryFood";
	}

	public struct InternalServerError
	{
		/// <summary>
		/// Each constant equals the number in its name, and they are listed out of numeric order,
		/// with 127 after 210.
		/// </summary>
		public const int Err103 = 103;
		public const int Err104 = 104;
		public const int Err105 = 105;
		public const int Err106 = 106;
		public const int Err107 = 107;
		public const int Err108 = 108;
		public const int Err109 = 109;
		public const int Err110 = 110;
		public const int Err111 = 111;
		public const int Err112 = 112;
		public const int Err207 = 207;
		public const int Err210 = 210;
		public const int Err127 = 127;
	}

	public struct MessType
	{
		public const string Error = "Error";
		public const string ErrorIiko = "ErrorIiko";
		public const string Info = "Info";
		public const string Warning = "Warning";
	}

	public enum AuthorizationTypeEnum
	{
		Telegram = 0, 
		Call = 1,
		/// <summary>
		/// Sms has no explicit value, so it takes 2, one after Call.
		/// </summary>
		Sms
	}

	public enum BankCardTypeEnum
	{
		Undefined = 0,
		MasterCard = 1,
		VISA = 2,
        Mir = 3
	}

	public enum OnlinePaySubtypeEnum
	{
		BankCard = 0,
		ApplePay = 1,
		GooglePay = 2,
		Sbp = 3
	}

	public struct PaymentTypeCode
	{
		public const string Cash = "CASH";
		
		/// <summary>
		/// Картой курьеру
		/// </summary>
		public const string CardCourier = "CARD";
		public const string Room = "ROOM";
	}

    [Serializable]
    public struct DeliveryAccount
    {
		public const string ApiUrlDefault = "https://api.orderservice.example";

		public const string Login = "sample_login";
		public const string Pass = "YOUR_PASSWORD";
		public const string KeyDB = "YOUR_DB_KEY";
	}

	[Serializable]
	public struct Secret
	{
		public const string Sign = "YOUR_SIGN";
		public const string Key = "YOUR_KEY";
	}

	public struct PhotoRoundType
	{
		public const string All = "all";
		public const string Top = "top";
		public const string Left = "left";
		public const string Right = "right";
		public const string Bottom = "bottom";
		public const string None = "none";
	}
}
