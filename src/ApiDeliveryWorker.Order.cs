using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace LanviZa
{
	public static partial class ApiDeliveryWorker
	{
		#region Проверка и создание заказа

		/// <summary>
		/// Проверить возможность создания заказа: суммы, точка доставки, время доставки
		/// </summary>
		/// <returns>Результат проверки, null - нет ответа</returns>
		public static async Task<CheckCreateOrderResult> CheckCreateOrderAsync(OrderRequest orderRequest, CancellationToken token = default)
		{
			// This endpoint answers in the same shape as checkinAndCheckCreateOrder, so that type
			// is parsed and only its CheckCreateOrderResult is kept. Null if there is no answer or
			// ErrorCode is not Ok.
			return Ok(await SendAsync<CheckinAndCheckCreateOrderResult>("POST", "checkCreateOrder", null, new OrderPost { OrderRequest = orderRequest }, "Ошибка при проверке заказа", token))?.CheckCreateOrderResult;
		}

		/// <summary>
		/// Рассчитать скидки, бонусы и подсказки программы лояльности вместе с проверкой заказа
		/// </summary>
		/// <returns>Результат расчета, null - нет ответа</returns>
		public static async Task<CheckinAndCheckCreateOrderResult> CheckinAndCheckCreateOrderAsync(OrderRequest orderRequest)
		{
			return Ok(await SendAsync<CheckinAndCheckCreateOrderResult>("POST", "checkinAndCheckCreateOrder", null, new OrderPost { OrderRequest = orderRequest }, "Ошибка при расчете программы лояльности"));
		}

		/// <summary>
		/// Создать заказ
		/// </summary>
		/// <returns>Ответ (ErrorCode, состояние и информация о заказе), null - нет ответа</returns>
		public static async Task<CreateOrderResponse> CreateOrderAsync(OrderRequest orderRequest)
		{
			// Not passed through Ok, so a response with a non-Ok ErrorCode still reaches the
			// caller, together with OwnerMessage and OnlinePayIsVoid.
			return await SendAsync<CreateOrderResponse>("POST", "createOrder", null, new OrderPost { OrderRequest = orderRequest }, "Ошибка при создании заказа");
		}

		/// <summary>
		/// Проверить, что по адресу есть доставка
		/// </summary>
		public static async Task<CheckAddressResponse> CheckAddressAsync(Address address)
		{
			// CheckAddressResponse does not derive from DeliveryResponse, so Ok cannot be applied.
			// The caller reads ErrorCode and CheckResult itself.
			return await SendAsync<CheckAddressResponse>("POST", "checkAddress", null, new OrderPost { Address = address }, "Ошибка при проверке адреса");
		}

		/// <summary>
		/// Найти адрес по координатам
		/// </summary>
		public static async Task<GetAddressByLocationResponse> GetAddressByLocation(double longitude, double latitude)
		{
			// InvariantCulture keeps the decimal point, e.g. 37.6 stays "37.6" rather than "37,6"
			// under a Russian locale. The leading "&" is needed because SendAsync appends args
			// right after login.
			string args = string.Format(CultureInfo.InvariantCulture, "&longitude={0}&latitude={1}", longitude, latitude);
			return await SendAsync<GetAddressByLocationResponse>("GET", "getAddressByLocation", args, null, "Ошибка при поиске адреса по координатам");
		}

		/// <summary>
		/// Забронировать стол
		/// </summary>
		public static async Task<DeliveryResponse> BookTableAsync(string name, string phone, Guid terminalId, DateTime dateTime, int persons, string table, string comment, CancellationToken token = default)
		{
			BookTableRequest post = new BookTableRequest { Name = name, Phone = phone, TerminalId = terminalId, DateTime = dateTime, Persons = persons, Table = table, Comment = comment };
			return await SendAsync<DeliveryResponse>("POST", "bookTable", null, post, "Ошибка при бронировании стола", token);
		}

		#endregion

		#region Запросы и ответы

		/// <summary>
		/// Each call in this file sets only one of OrderRequest or Address and leaves the other
		/// null.
		/// </summary>
		public class OrderPost : Request
		{
			public OrderRequest OrderRequest { get; set; }
			public Address Address { get; set; }
		}

		public class BookTableRequest : Request
		{
			public string Name { get; set; }
			public string Phone { get; set; }
			public Guid TerminalId { get; set; }
			public DateTime DateTime { get; set; }
			public int Persons { get; set; }
			public string Table { get; set; }
			public string Comment { get; set; }
		}

		/// <summary>
		/// Результат расчета лояльности и проверки заказа (также ответ проверки заказа)
		/// </summary>
		public class CheckinAndCheckCreateOrderResult : DeliveryResponse
		{
			/// <summary>
			/// Filled by checkinAndCheckCreateOrder. CheckCreateOrderAsync reads only
			/// CheckCreateOrderResult from the same type.
			/// </summary>
			public Bonus.CheckinResultResponse CheckinResult { get; set; }
			public CheckCreateOrderResult CheckCreateOrderResult { get; set; }
		}

		public class CreateOrderResponse : DeliveryResponse
		{
			public OrderInfo OrderInfo { get; set; }
			public State State { get; set; }
			public string Status { get; set; }

			/// <summary>Сообщение для владельца (ошибка ресторана)</summary>
			public string OwnerMessage { get; set; }

			/// <summary>Онлайн-платеж отменен, деньги вернутся гостю</summary>
			public bool OnlinePayIsVoid { get; set; }

			/// <summary>Заказ изменен сервером</summary>
			public bool? OrderIsChanged { get; set; }
		}

		public class CheckAddressResponse
		{
			public AppProcessErrorType ErrorCode { get; set; }
			public bool? CheckResult { get; set; }
			public string DisplayMessage { get; set; }
		}

		public class GetAddressByLocationResponse : DeliveryResponse
		{
			public Address Address { get; set; }
		}

		#endregion
	}
}
