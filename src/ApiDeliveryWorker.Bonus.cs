using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LanviZa
{
	public static partial class ApiDeliveryWorker
	{
		/// <summary>
		/// Бонусная система: клиенты, авторизация по коду, карты, бонусы, программа лояльности
		/// </summary>
		public static class Bonus
		{
			#region Клиент

			/// <summary>
			/// Получить данные клиента по телефону (или по номеру карты)
			/// </summary>
			/// <returns>Ответ; Id = null - клиент не найден</returns>
			public static async Task<GetCustomerResponse> GetCustomer(string phone, Guid? customerId, string cardNumber = null)
			{
				CustomerRequest post = new CustomerRequest { Phone = phone, CustomerId = customerId, CardNumber = cardNumber };
				return await SendAsync<GetCustomerResponse>("POST", "bonus/getCustomer", null, post, "Ошибка при получении данных клиента");
			}

			/// <summary>
			/// Создать, изменить или удалить (isDelete) клиента
			/// </summary>
			public static async Task<CustomersUpdateResponse> CustomersUpdate(Guid idempotenceKey, Guid? customerId, string phone, string name, string email, DateTime? birthday, Customer.SexType sex, bool shouldReceivePromoActionsInfo, string cardNumber, bool isDelete, bool isLogin, string referralCode, string referrerCode)
			{
				// The same request carries create, update and delete. IsDelete and IsLogin are
				// sent alongside the profile fields, and the caller supplies the idempotenceKey.
				CustomerRequest post = new CustomerRequest
				{
					IdempotenceKey = idempotenceKey,
					CustomerId = customerId,
					Phone = phone,
					Name = name,
					Email = email,
					Birthday = birthday,
					Sex = sex,
					ShouldReceivePromoActionsInfo = shouldReceivePromoActionsInfo,
					CardNumber = cardNumber,
					IsDelete = isDelete,
					IsLogin = isLogin,
					ReferralCode = referralCode,
					ReferrerCode = referrerCode
				};
				return await SendAsync<CustomersUpdateResponse>("POST", "bonus/customersUpdate", null, post, "Ошибка при сохранении данных клиента");
			}

			/// <summary>
			/// Начать авторизацию клиента: отправить код выбранным способом
			/// </summary>
			public static async Task<ActivationResponse> Activation(string phone, ActivationType type)
			{
				// Only Phone and Type are set here.
				return await SendAsync<ActivationResponse>("POST", "bonus/activation", null, new CustomerRequest { Phone = phone, Type = type }, "Ошибка при отправке кода авторизации");
			}

			/// <summary>
			/// Проверить код авторизации (code = null - проверить, подтвержден ли звонок)
			/// </summary>
			public static async Task<CheckCodeResponse> CheckCode(string phone, Guid? customerId, string code, ActivationType type, CancellationToken token = default)
			{
				// A null code is passed through as is. Per the summary, it asks whether the call
				// has been confirmed rather than checking a code.
				CustomerRequest post = new CustomerRequest { Phone = phone, CustomerId = customerId, Code = code, Type = type };
				// This is the only method here that forwards a cancellation token.
				return await SendAsync<CheckCodeResponse>("POST", "bonus/checkCode", null, post, "Ошибка при проверке кода авторизации", token);
			}

			#endregion

			#region Бонусы, карта, заказы

			/// <summary>
			/// Получить операции по бонусным счетам клиента за период
			/// </summary>
			/// <returns>Операции, null - не удалось получить</returns>
			public static async Task<List<BonusTransaction>> GetBonusTransactionListAsync(Guid customerId, string phone, DateTime from, DateTime to)
			{
				CustomerRequest post = new CustomerRequest { CustomerId = customerId, Phone = phone, DateFrom = from, DateTo = to };
				GetBonusTransactionListResponse result = await SendAsync<GetBonusTransactionListResponse>("POST", "bonus/getTransactionList", null, post, "Ошибка при получении операций по бонусам");
				// Null covers both a missing response and any non-Success code. An empty list
				// means the call succeeded with no operations.
				return result?.ErrorCode == ErrorCode.Success ? result.TransactionList : null;
			}

			/// <summary>
			/// Выпустить клиенту карту
			/// </summary>
			public static async Task<AddCustomerCardNewResponse> AddCustomerCard(Guid customerId, string phone, Guid idempotenceKey)
			{
				// The caller supplies the idempotence key, and it is sent unchanged.
				CustomerRequest post = new CustomerRequest { CustomerId = customerId, Phone = phone, IdempotenceKey = idempotenceKey };
				return await SendAsync<AddCustomerCardNewResponse>("POST", "bonus/addCustomerCard", null, post, "Ошибка при выпуске карты клиента");
			}

			/// <summary>
			/// Привязать к клиенту заказ по короткому коду с чека ("1234-5678")
			/// </summary>
			public static async Task<CheckinOrderResponse> CheckinOrder(string phone, string shortCode)
			{
				// The short code is sent unchanged, with no format check on a value such as
				// "1234-5678".
				return await SendAsync<CheckinOrderResponse>("POST", "bonus/checkinOrder", null, new CustomerRequest { Phone = phone, ShortCode = shortCode }, "Ошибка при привязке заказа");
			}

			#endregion

			#region Перечисления

			/// <summary>
			/// None, Ok and NoError are aliases of Success (0), so they compare equal and a switch
			/// can have a case for only one of them.
			/// </summary>
			public enum ErrorCode
			{
				Success = 0,
				None = Success,
				Ok = Success,
				NoError = Success,
				Error = 1,

				/// <summary>Клиент не авторизован (удален или авторизован на другом устройстве)</summary>
				NotAuthorization = 2,

				/// <summary>Авторизацию надо подтвердить заново</summary>
				AuthNeedUpdate = 3
			}

			/// <summary>
			/// Ошибки запуска авторизации (значения ErrorCode)
			/// </summary>
			public static class ActivationError
			{
				/// <summary>
				/// Equal to ErrorCode.Success, so a check against Empty is the same as a check
				/// against Success.
				/// </summary>
				public const ErrorCode Empty = ErrorCode.Success;
			}

			/// <summary>
			/// Способ авторизации (число передается в paramActivationType)
			/// </summary>
			public enum ActivationType
			{
				/// <summary>
				/// These numbers are sent to the server, so existing values must not be renumbered.
				/// </summary>
				Sms = 0,
				IncomingCall = 1,
				OutgoingCall = 2,
				Telegram = 3,

				/// <summary>Подтверждение известного клиента (код в push-уведомлении)</summary>
				Push = 4,
				HaveCode = 5
			}

			/// <summary>
			/// Only Ok is named, so check results against Ok.
			/// </summary>
			public enum CheckinOrderErrorCode
			{
				Ok = 0
			}

			#endregion

			#region Запросы и ответы

			/// <summary>
			/// One request type serves every bonus call. Fields a method does not set keep their
			/// defaults: null, false, or Type = Sms (0). A call that omits Type still sends Sms.
			/// </summary>
			public class CustomerRequest : Request
			{
				public Guid? IdempotenceKey { get; set; }
				public Guid? CustomerId { get; set; }
				public string Phone { get; set; }
				public string CardNumber { get; set; }
				public string Name { get; set; }
				public string Email { get; set; }
				public DateTime? Birthday { get; set; }
				public Customer.SexType Sex { get; set; }
				public bool ShouldReceivePromoActionsInfo { get; set; }
				public bool IsDelete { get; set; }
				public bool IsLogin { get; set; }
				public string ReferralCode { get; set; }
				public string ReferrerCode { get; set; }
				public ActivationType Type { get; set; }
				public string Code { get; set; }
				public string ShortCode { get; set; }
				public DateTime? DateFrom { get; set; }
				public DateTime? DateTo { get; set; }
			}

			/// <summary>
			/// A null Id means no customer was found, whatever the other fields hold.
			/// </summary>
			public class GetCustomerResponse
			{
				public ErrorCode ErrorCode { get; set; }
				public Guid? Id { get; set; }
				public string Name { get; set; }
				public string Phone { get; set; }
				public string Email { get; set; }
				public Customer.SexType Sex { get; set; }
				public DateTime? Birthday { get; set; }
				public bool ShouldReceivePromoActionsInfo { get; set; }
				public GuestCardInfo Card { get; set; }
				public decimal Balance { get; set; }
				public string BonusRankName { get; set; }
				public decimal BonusRankPercent { get; set; }
				public Guid? ReferrerId { get; set; }
				public string ReferralCode { get; set; }
				public List<WalletCodeInfo> WalletBalanceList { get; set; }
				public IEnumerable<string> FcmTokenList { get; set; }
			}

			public class CustomersUpdateResponse
			{
				public string DisplayMessage { get; set; }
				public Guid CustomerId { get; set; }
				public List<WalletCodeInfo> WalletBalanceList { get; set; }
			}

			public class ActivationResponse
			{
				public ErrorCode ErrorCode { get; set; }
				public string DisplayMessage { get; set; }
				public ActivationType Type { get; set; }

				/// <summary>Номер для исходящего звонка</summary>
				public string PhoneWaitCall { get; set; }
				public int TimeoutFlowSec { get; set; }
			}

			public class CheckCodeResponse
			{
				public ErrorCode ErrorCode { get; set; }
				public string DisplayMessage { get; set; }

				/// <summary>Звонок еще не подтвержден</summary>
				public bool IsWaitCall { get; set; }

				/// <summary>Авторизацию надо начать заново</summary>
				public bool IsAbort { get; set; }
			}

			public class GetBonusTransactionListResponse
			{
				public ErrorCode ErrorCode { get; set; }
				public List<BonusTransaction> TransactionList { get; set; }
			}

			public class AddCustomerCardNewResponse
			{
				public ErrorCode ErrorCode { get; set; }
				public string Problem { get; set; }
				public string CardNumber { get; set; }
				public string CardTrack { get; set; }
			}

			public class CheckinOrderResponse
			{
				public CheckinOrderErrorCode ErrorCode { get; set; }
				public string DisplayMessage { get; set; }
				public string Number { get; set; }
			}

			/// <summary>
			/// Бонусный счет (кошелек) клиента или его оплата в заказе
			/// </summary>
			public class WalletCodeInfo
			{
				/// <summary>Код типа оплаты</summary>
				public string Code { get; set; }
				public string HoldCode { get; set; }
				public string Name { get; set; }

				/// <summary>1 - баланс, 2 - купоны (шт)</summary>
				public int ProgramType { get; set; }
				/// <summary>
				/// The amount depends on ProgramType: a balance when it is 1, a number of coupons
				/// when it is 2.
				/// </summary>
				public decimal Sum { get; set; }
				public List<WalletInfo> WalletList { get; set; }
			}

			public class WalletInfo
			{
				public Guid WalletId { get; set; }
				public decimal Sum { get; set; }
			}

			/// <summary>
			/// Результат расчета программы лояльности для заказа
			/// </summary>
			public class CheckinResultResponse
			{
				public decimal DiscountSum { get; set; }
				public decimal DiscountSumByPromoCode { get; set; }
				public string PromoCode { get; set; }

				/// <summary>Чем можно оплатить заказ (бонусы, купоны) и сколько</summary>
				public List<WalletCodeInfo> AvailablePaymentList { get; set; }
				public List<string> HintList { get; set; }
				public LoyaltyResult LoyaltyResult { get; set; }

				/// <summary>Скидки по строкам заказа (OrderItemId, Discount)</summary>
				public List<OrderItem> OrderItemList { get; set; }
			}

			public class LoyaltyResult
			{
				public List<LoyaltyProgramResult> ProgramResults { get; set; }
			}

			public class LoyaltyProgramResult
			{
				public Guid? ProgramId { get; set; }
				public string Name { get; set; }
				public List<FreeProductsGroup> FreeProducts { get; set; }
				public List<Upsale> Upsales { get; set; }
			}

			/// <summary>
			/// Блюда в подарок (одно на выбор)
			/// </summary>
			public class FreeProductsGroup
			{
				public Guid? SourceActionId { get; set; }
				public List<string> ProductCodes { get; set; }
			}

			/// <summary>
			/// Блюда, которые предлагается добавить к заказу
			/// </summary>
			public class Upsale
			{
				public Guid? SourceActionId { get; set; }
				public List<string> ProductCodes { get; set; }
			}

			#endregion
		}

		/// <summary>
		/// Клиенты: откуда начата авторизация (значение для paramActivationType)
		/// </summary>
		public static class Customers
		{
			/// <summary>
			/// Defined by a cast from Bonus.ActivationType.Push (4). It follows Push if that value
			/// changes.
			/// </summary>
			public enum CustomerActivationTypeEnum
			{
				/// <summary>Известный клиент: подтверждение как Bonus.ActivationType.Push</summary>
				source_fastlane_nfc_card = (int)Bonus.ActivationType.Push
			}
		}
	}
}
