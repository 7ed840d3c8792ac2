/*
 * Describes an order kept in the local order history, together with the review types attached to
 * it. History holds the sent request, the server's answer, the status and delivery data. Its
 * JsonIgnore properties derive display values from the request and are not serialized, so only
 * settable properties reach the encrypted history list. GetState maps server statuses given in
 * several forms to the State enum, and GetStatus turns a State back into customer text, which
 * GetState also accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using State = LanviZa.ApiDeliveryWorker.State;

namespace LanviZa
{
	/// <summary>
	/// Заказ в истории заказов: запрос, ответ сервера и состояние
	/// </summary>
	public class History
	{
		/// <summary>
		/// Footer entries are filtered out when history is saved; only Order entries persist.
		/// </summary>
		public enum HistoryKind
		{
			Order = 0,
			Footer = 1
		}

		public History()
		{
		}

		/// <summary>
		/// Assigns a new local id and takes the delivery date from parsing the order's date text.
		/// If parsing fails, it falls back to the order's creation date, or DateTime.MinValue when
		/// there is no order.
		/// </summary>
		public History(OrderRequest orderRequest)
		{
			LocalId = Guid.NewGuid();
			OrderRequest = orderRequest;
			OrderId = orderRequest?.Order?.ExternalId;
			DateDelivery = DateTime.TryParse(orderRequest?.Order?.Date, out DateTime date) ? date : DateCreate;
		}

		/// <summary>
		/// This local key is the row id in the history list and is separate from the server's
		/// OrderId.
		/// </summary>
		public Guid LocalId { get; set; }

		/// <summary>Id заказа на сервере (Order.ExternalId)</summary>
		public Guid? OrderId { get; set; }
		public HistoryKind Kind { get; set; }
		public OrderRequest OrderRequest { get; set; }
		public OrderInfo OrderInfo { get; set; }
		public State State { get; set; }
		public string Status { get; set; }
		public string Number { get; set; }
		public DateTime DateDelivery { get; set; }
		public bool IsChildOrder { get; set; }
		public string DeliveryInteval { get; set; }
		public ReviewOrderOpinion Opinion { get; set; }

		[JsonIgnore]
		public string Name => $"№ {Number}";

		[JsonIgnore]
		public bool IsSelfService => OrderRequest?.Order?.IsSelfService == true;

		[JsonIgnore]
		public Guid? DeliveryIntervalId => OrderRequest?.DeliveryIntervalId;

		[JsonIgnore]
		public DateTime DateCreate => OrderRequest?.Order?.DateCreate ?? DateTime.MinValue;

		[JsonIgnore]
		public string DateCreateStr => DateCreate.ToString("dd.MM.yyyy HH:mm");

		[JsonIgnore]
		public string DateDeliveryStr => DateDelivery.ToString("dd.MM.yyyy HH:mm");

		[JsonIgnore]
		public List<OrderItem> OrderItemList => OrderRequest?.Order?.Items;

		[JsonIgnore]
		public List<PaymentItem> PaymentItemList => OrderRequest?.Order?.PaymentItems;

		/// <summary>
		/// Skips delivery and service-fee lines and puts each item on its own line. An amount of 1
		/// shows the name alone; other amounts add 'x' and the amount with up to three decimals,
		/// e.g. Pizza x 2.
		/// </summary>
		[JsonIgnore]
		public string OrderItemString => OrderItemList == null ? null : string.Join("\r\n", OrderItemList
			.Where(i => !i.IsDeliveryService && !i.IsServiceFee)
			.Select(i => i.Amount == 1 ? i.Name : $"{i.Name} x {i.Amount:0.###}"));

		[JsonIgnore]
		public string TerminalName => OrderRequest?.DeliveryRestaurantName;

		[JsonIgnore]
		public string AddressName => OrderRequest?.Order?.Address?.Name;

		[JsonIgnore]
		public string Comment => OrderRequest?.Order?.CommentOriginal ?? OrderRequest?.Order?.Comment;

		[JsonIgnore]
		public string Reciepient => string.Join(", ", new[] { OrderRequest?.Customer?.Name, OrderRequest?.Customer?.Phone }.Where(UtilShared.IsNotNull));

		[JsonIgnore]
		public string PaymentTypeString
		{
			get
			{
				// Empty payment names are skipped. Spent bonuses are added only when bonus payment
				// is on and the amount is positive.
				List<string> list = PaymentItemList?.Select(p => p.PaymentType?.Name).Where(UtilShared.IsNotNull).ToList() ?? new List<string>();
				if (OrderRequest?.IsBonus == true && OrderRequest.Bonus > 0)
				{
					list.Add($"Бонусы {UtilShared.ToCurrencyStr(OrderRequest.Bonus, true)}");
				}
				return string.Join(", ", list);
			}
		}

		[JsonIgnore]
		public decimal Sum => OrderRequest?.Order?.FullSum ?? 0;

		[JsonIgnore]
		public decimal Discount => OrderRequest?.Discount ?? 0;

		/// <summary>
		/// Example: a full sum of 1000 with a discount of 150 gives 850.
		/// </summary>
		[JsonIgnore]
		public decimal SumWithDiscount => Sum - Discount;

		/// <summary>
		/// Сохраняет в истории данные ответа сервера по заказу
		/// </summary>
		public async Task UpdateSavedProperties(OrderInfo orderInfo)
		{
			// If the answer has no number or delivery date, the stored values are kept.
			if (orderInfo != null)
			{
				OrderInfo = orderInfo;
				if (UtilShared.IsNotNull(orderInfo.Number))
				{
					Number = orderInfo.Number;
				}
				if (orderInfo.DeliveryDate != null)
				{
					DateDelivery = orderInfo.DeliveryDate.Value;
				}
			}

			if (DeliveryIntervalId != null)
			{
				// The interval text is looked up among the stored intervals, and it becomes null
				// when the id is not found.
				DeliveryInteval = (await DatabaseHelper.GetDeliveryIntervalListAsync())?.Find(x => x.Id == DeliveryIntervalId)?.Value;
			}
		}

		/// <summary>
		/// Состояние заказа по статусу сервера (имя состояния, код статуса или текст статуса)
		/// </summary>
		public static State GetState(string status)
		{
			if (UtilShared.IsNull(status))
			{
				return State.New;
			}
			// Accepts a State name in any letter case or its numeric value; IsDefined rejects
			// numbers outside the enum.
			if (Enum.TryParse(status, true, out State state) && Enum.IsDefined(typeof(State), state))
			{
				return state;
			}
			// Next come known server status codes, compared in lowercase after trimming. Example:
			// ' CookingStarted ' gives Cooking.
			switch (status.Trim().ToLower())
			{
				case "unconfirmed":
				case "waitcooking":
				case "readyforcooking":
					return State.New;
				case "cookingstarted":
				case "cookingcompleted":
					return State.Cooking;
				case "waiting":
					return State.OnWay;
				case "delivered":
				case "closed":
					return State.Completed;
				case "cancelled":
					return State.Canceled;
			}
			// Last, the customer texts from GetStatus are matched in both wording variants, so a
			// saved status text maps back to its state. Anything else becomes New.
			foreach (State value in Enum.GetValues(typeof(State)))
			{
				if (string.Equals(GetStatus(value, false), status.Trim(), StringComparison.OrdinalIgnoreCase)
					|| string.Equals(GetStatus(value, true), status.Trim(), StringComparison.OrdinalIgnoreCase))
				{
					return value;
				}
			}
			return State.New;
		}

		/// <summary>
		/// Текст статуса заказа для клиента
		/// </summary>
		public static string GetStatus(State state, bool isSelfService)
		{
			// OnWay and Completed wording depends on pickup versus delivery, and any state not
			// listed gets the not-sent text.
			switch (state)
			{
				case State.New: return "Новый";
				case State.Register: return "Не подтвержден";
				case State.Cooking: return "Готовится";
				case State.OnWay: return isSelfService ? "Готов к выдаче" : "В пути";
				case State.Completed: return isSelfService ? "Выдан" : "Доставлен";
				case State.Canceled: return "Отменен";
				default: return "Не отправлен";
			}
		}
	}

	public class DeliveryInterval
	{
		public Guid Id { get; set; }
		public string Value { get; set; }
	}

	public class ReviewQuestionItem
	{
		public Guid Id { get; set; }
		public string Question { get; set; }

		/// <summary>ReviewQuestionItemType: "Courier", "DeliveryOperator", "DeliveryFood"...</summary>
		public string Type { get; set; }

		// ответ клиента (на форме)
		public bool Positive { get; set; }
		public bool Negative { get; set; }
	}

	/// <summary>
	/// Отзыв о заказе
	/// </summary>
	public class ReviewOrderOpinion : ApiDeliveryWorker.Request
	{
		public ReviewOrderOpinion()
		{
		}

		/// <summary>
		/// Builds a review for a server order with the given marks; the other fields are filled
		/// separately.
		/// </summary>
		public ReviewOrderOpinion(Guid orderId, List<ReviewOrderOpinionMark> marks)
		{
			OrderId = orderId;
			Marks = marks;
		}

		public Guid OrderId { get; set; }
		public string OrderNumber { get; set; }
		public string Phone { get; set; }
		public string Name { get; set; }
		public int Rate { get; set; }
		public string Comment { get; set; }
		public List<ReviewOrderOpinionMark> Marks { get; set; }
		public List<string> Image64List { get; set; }

		/// <summary>Отзыв отправлен на сервер</summary>
		public bool IsSend { get; set; }
	}

	public class ReviewOrderOpinionMark
	{
		public enum MarkType
		{
			Positive = 0,
			Negative = 1
		}

		public ReviewOrderOpinionMark()
		{
		}

		/// <summary>
		/// Copies the question text and type from the item when one is given, so the mark carries
		/// them without a later lookup.
		/// </summary>
		public ReviewOrderOpinionMark(Guid reviewItemId, MarkType mark, ReviewQuestionItem item)
		{
			ReviewItemId = reviewItemId;
			Mark = mark;
			Question = item?.Question;
			Type = item?.Type;
		}

		public Guid ReviewItemId { get; set; }
		public MarkType Mark { get; set; }
		public string Question { get; set; }
		public string Type { get; set; }
	}

	public class Review
	{
		public string Name { get; set; }
		public string Text { get; set; }
		public DateTime Date { get; set; }
		public int Rate { get; set; }
	}
}
