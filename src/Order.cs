/*
 * Data shapes for placing a delivery order. An OrderRequest wraps the Order with its lines and
 * payments, the Customer, and the bonus, promo, delivery and online-payment settings.
 * CheckCreateOrderResult carries the server's answer from checking an order before it is created,
 * and OrderInfo with CourierInfo describes a placed order. The classes hold only properties:
 * nothing here validates or computes values, except that a new request stamps its client time.
 */
using System;
using System.Collections.Generic;

namespace LanviZa
{
	/// <summary>
	/// Only the delivery value is declared, and it is the default 0, so an Order whose OrderType is
	/// never set is a delivery order.
	/// </summary>
	public enum OrderType
	{
		DeliveryOrder = 0
	}

	/// <summary>Тип строки корзины (числовые значения совпадают с BasketItemType)</summary>
	public enum ItemTypeEnum
	{
		Product = 0
	}

	/// <summary>Результат проверки на сервере (больше Success - ошибка)</summary>
	public enum AppProcessErrorType
	{
		Success = 0
	}

	public static class OrderRequestCustomData
	{
		/// <summary>
		/// Like the other enums in this file, these declare only their zero member, which is also
		/// the value a new OrderRequest starts with.
		/// </summary>
		public enum DepositKindType
		{
			SelfService = 0
		}

		public enum HowTimesPeriodTypeEnum
		{
			Asap = 0
		}
	}

	public class OrderRequest
	{
		public int VerClient { get; set; }
		public Order Order { get; set; }
		public Customer Customer { get; set; }
		public decimal Discount { get; set; }
		public decimal Bonus { get; set; }
		public bool IsBonus { get; set; }
		/// <summary>
		/// Bonus wallet entries to pay with; the item type is declared under
		/// ApiDeliveryWorker.Bonus.
		/// </summary>
		public List<ApiDeliveryWorker.Bonus.WalletCodeInfo> BonusPaymentList { get; set; }
		public bool IsManualDeliveryDate { get; set; }
		public bool NoCall { get; set; }
		public bool IsSelfInside { get; set; }
		public bool IsOnlinePayConfirmed { get; set; }
		public bool IsGooglePay { get; set; }
		public bool IsApplePay { get; set; }
		public Guid? DeliveryTerminalId { get; set; }
		public Guid? DeliveryIntervalId { get; set; }
		public string DeliveryRestaurantName { get; set; }
		public string PromoCode { get; set; }
		public string OnlinePayOrderId { get; set; }
		public string RequestSource { get; set; }
		public string CustomCheckFirst { get; set; }
		public string CustomCheckSecond { get; set; }
		public string ContactlessDesc { get; set; }
		public string BookTable { get; set; }
		public string RestoException { get; set; }
		public string TraceData { get; set; }
		public List<Guid> TerminalAvailableList { get; set; }
		public OrderRequestCustomData.DepositKindType DepositKind { get; set; }
		public OrderRequestCustomData.HowTimesPeriodTypeEnum HowTimesPeriodType { get; set; }
		public int OrderCount { get; set; }
		public int OrderDuration { get; set; }
		/// <summary>
		/// Set from the local clock when the object is constructed, so a request that never sets it
		/// still reports when it was built; assigning the property, including null, replaces that
		/// value.
		/// </summary>
		public DateTime? ClientDateNow { get; set; } = DateTime.Now;
	}

	public class Order
	{
		public Guid? ExternalId { get; set; }
		public Guid? OrderTypeId { get; set; }
		public OrderType OrderType { get; set; }
		/// <summary>
		/// FullSum is stored separately from the line sums; nothing here keeps it equal to their
		/// total.
		/// </summary>
		public decimal FullSum { get; set; }
		public string Phone { get; set; }
		public string Comment { get; set; }
		public string CommentOriginal { get; set; }

		/// <summary>Дата доставки, "yyyy-MM-dd HH:mm:ss zzz"</summary>
		public string Date { get; set; }
		/// <summary>
		/// DateCreate is a DateTime, while the delivery Date above is a formatted string.
		/// </summary>
		public DateTime DateCreate { get; set; }
		public List<OrderItem> Items { get; set; }
		public bool IsSelfService { get; set; }
		public int PersonsCount { get; set; }
		public Address Address { get; set; }
		public Address AddressTemp { get; set; }
		public List<PaymentItem> PaymentItems { get; set; }
	}

	public class OrderItem
	{
		/// <summary>Id блюда</summary>
		public Guid Id { get; set; }

		/// <summary>Id строки заказа (строки корзины)</summary>
		public Guid OrderItemId { get; set; }
		public string Code { get; set; }
		public string Category { get; set; }
		public string Name { get; set; }
		public string KodIkpu { get; set; }
		public string PackageCode { get; set; }
		/// <summary>
		/// Amount is the quantity and Sum the money value of the line; this Discount is per line
		/// and separate from the request-level Discount.
		/// </summary>
		public decimal Amount { get; set; }
		public decimal Sum { get; set; }
		public decimal Discount { get; set; }
		public List<OrderItemModifier> Modifiers { get; set; }
		public string VatCode { get; set; }
		/// <summary>
		/// These flags mark lines added for the delivery charge or the service fee rather than
		/// dishes; the products for them are described in CheckCreateOrderResult.
		/// </summary>
		public bool IsDeliveryService { get; set; }
		public bool IsServiceFee { get; set; }
	}

	public class OrderInfo
	{
		public string Number { get; set; }

		/// <summary>Статус заказа текстом</summary>
		public string Status { get; set; }
		public int DurationInMinutes { get; set; }
		public DateTime? DeliveryDate { get; set; }
		public CourierInfo CourierInfo { get; set; }
	}

	public class CourierInfo
	{
		public LocationInfo Location { get; set; }
	}

	public class PaymentItem
	{
		public decimal Sum { get; set; }
		/// <summary>
		/// Each flag is an independent bool, so one payment item can carry several of them at once.
		/// </summary>
		public bool IsProcessedExternally { get; set; }
		public bool IsPreliminary { get; set; }
		public bool IsExternal { get; set; }
		public PaymentType PaymentType { get; set; }
	}

	public class PaymentType
	{
		/// <summary>"CASH", "CARD", код онлайн-оплаты...</summary>
		public string Code { get; set; }
		public string Name { get; set; }
		public bool IsBonusWallet { get; set; }

		/// <summary>"delivery", "selfservice", "selfinside"; null - все</summary>
		public List<string> OrderTypeList { get; set; }
	}

	public class Customer
	{
		public enum SexType
		{
			Unspecified = 0,
			/// <summary>
			/// NotSpecified is an alias of Unspecified, so both names compare equal and carry the
			/// value 0.
			/// </summary>
			NotSpecified = Unspecified,
			Male = 1,
			Women = 2
		}

		public Guid Id { get; set; }
		public string Phone { get; set; }
		public string Name { get; set; }
		public string Email { get; set; }
		public string BirthdayStr { get; set; }
	}

	public class DeliveryServiceProductInfo
	{
		public Guid ProductId { get; set; }
		public string ProductCode { get; set; }
		public string ProductCategory { get; set; }
		public string ProductName { get; set; }
		public decimal ProductSum { get; set; }
	}

	public class CheckCreateOrderResult
	{
		public class DeliveryRestrictionInfo
		{
			public Guid? DeliveryTerminalId { get; set; }
			public int DeliveryDurationInMinutes { get; set; }
		}

		public string Problem { get; set; }
		public ResultState ResultState { get; set; }
		public Customer Customer { get; set; }
		public Guid? OrderTypeId { get; set; }
		public DeliveryRestrictionInfo DeliveryRestriction { get; set; }
		public DeliveryServiceProductInfo DeliveryServiceProductInfo { get; set; }
		/// <summary>
		/// Reuses DeliveryServiceProductInfo to describe the service fee product, so both charges
		/// share one shape.
		/// </summary>
		public DeliveryServiceProductInfo ServiceFeeProductInfo { get; set; }
		public string GooglePayGateway { get; set; }
		public string GooglePayMerchantId { get; set; }
		public List<OnlinePaySubtypeEnum> OnlinePaySubtypeAvailableList { get; set; }
		public bool OnlinePayTest { get; set; }
	}
}
