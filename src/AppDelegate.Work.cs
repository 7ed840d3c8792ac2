/*
 * Runs the application's order work: loyalty calculation over the basket, download and refresh of
 * order history, and sending a new order and waiting for its confirmation. Each long process
 * writes its progress to an AppDelegate status property and raises start and completion events, so
 * a form can read the status when it opens and follow later changes through events. History is one
 * list in DatabaseHelper, and every update reads the list, adds or replaces an entry and writes
 * the whole list back. OrderFlow saves the request in AppSettings before sending so RestoreState
 * can resume it. After a successful send it polls the server until the order leaves Register or
 * 120 seconds pass.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Newtonsoft.Json;

namespace LanviZa
{
	public partial class AppDelegate
	{
		#region Лояльность заказа

		/// <summary>
		/// Token of the latest loyalty calculation. Each call writes a new Guid here, and after the
		/// await only the call whose token still matches may save and publish its result.
		/// </summary>
		private Guid calculateOrderLoyalityId;

		/// <summary>
		/// Рассчитать скидки и бонусы по корзине (с проверкой заказа), результат сохраняется и рассылается событием OnChangeOrderLoyality
		/// </summary>
		public async void CalculateOrderLoyality(RequestSourceEnum source, Address address = null, OrderTypeEnum orderType = OrderTypeEnum.None, Guid? terminalId = null, DateTime? deliveryDate = null, string deliveryGroupName = null)
		{
			// The token is captured before any await. If the basket changes while the request is
			// in flight, a newer call overwrites the field and this call's result is dropped
			// below.
			var calculateId = calculateOrderLoyalityId = Guid.NewGuid();

			CalculateOrderLoyalityStatus = AppProcessStatusType.Processing;
			// Null is published first so listeners can show a pending state before the server
			// answers.
			OnChangeOrderLoyality?.Invoke(null);

			// When the basket is empty, result stays null and status stays Success, so the saved
			// loyalty is cleared and success is reported with a null result.
			ApiDeliveryWorker.CheckinAndCheckCreateOrderResult result = null;
			var status = AppProcessStatusType.Success;
			try
			{
				var basketList = DatabaseHelper.GetBasketList();
				if (basketList.Any())
				{
					// None means the caller gave no order type, so the active type from settings
					// is used.
					if (orderType == OrderTypeEnum.None)
						orderType = AppSettings.OrderTypeActive;

					var helper = new CreateOrderHelper
					{
						Phone = AppSettings.OwnerPhone,
						Name = AppSettings.OwnerName,
						IsSelfService = orderType == OrderTypeEnum.SelfService || orderType == OrderTypeEnum.SelfInside,
						IsSelfInside = orderType == OrderTypeEnum.SelfInside,
						Address = address,
						Terminal = terminalId == null ? null : DatabaseHelper.GetTerminalList().Find(x => x.Id == terminalId),
						PersonsCount = 1,
						Comment = AppSettings.OrderComment,
						IsManualDeliveryDate = deliveryDate != null,
						DeliveryDate = deliveryDate ?? DateTime.Now,
						PromocodeApplied = true,
						RequestSource = source,
						BasketList = basketList
					};

					var orderRequest = helper.PrepareOrderRequest();
					// Each calculation request gets its own new ExternalId, so two requests for
					// the same basket carry different ids.
					orderRequest.Order.ExternalId = Guid.NewGuid();

					result = await ApiDeliveryWorker.CheckinAndCheckCreateOrderAsync(orderRequest);
					// A null answer counts as an error; any non-null answer counts as success
					// whatever it contains.
					status = result != null ? AppProcessStatusType.Success : AppProcessStatusType.Error;
				}
			}
			catch (Exception ex)
			{
				// The exception is reported and turned into an Error status. The method is async
				// void, so nothing is rethrown to the caller.
				ApiDeliveryWorker.SendError("Ошибка расчета лояльности заказа", $"{GetType().Name}.CalculateOrderLoyality", $"ex: {ex.Message}");
				status = AppProcessStatusType.Error;
			}

			// результат устарел: идет новый расчет
			if (calculateId != calculateOrderLoyalityId)
				return;

			// A null result is saved too, and it replaces any earlier calculation.
			DatabaseHelper.SaveOrderLoyality(result);
			CalculateOrderLoyalityStatus = status;
			OnChangeOrderLoyality?.Invoke(result);
		}

		#endregion

		#region История заказов

		/// <summary>
		/// Загрузить с сервера архив заказов гостя в историю
		/// </summary>
		public async Task DownloadArchiveAsync()
		{
			// A second call while a download is running returns at once without waiting for the
			// first one.
			if (ArchiveLoadingStatus == AppProcessStatusType.Processing)
				return;

			ArchiveLoadingStatus = AppProcessStatusType.Processing;
			OnArchiveLoadingStart?.Invoke();

			// Status starts as Error and becomes Success only when an order list arrives, so a
			// null response ends as Error without an exception.
			var status = AppProcessStatusType.Error;
			try
			{
				var response = await ApiDeliveryWorker.GetOrderListAsync(AppSettings.BonusSystem.CustomerId, AppSettings.OwnerPhone);
				if (response?.OrderList != null)
				{
					var historyList = DatabaseHelper.GetHistoryList();
					// Orders without a request body are skipped because a History entry is built
					// from OrderRequest.
					foreach (var item in response.OrderList.Where(x => x.OrderRequest?.Order != null))
					{
						// Matching on the server OrderId stops repeated downloads from duplicating
						// entries; an existing entry is updated in place.
						var history = historyList.Find(x => x.OrderId == item.OrderId);
						if (history == null)
						{
							history = new History(item.OrderRequest) { OrderId = item.OrderId };
							historyList.Add(history);
						}
						await UpdateHistoryAsync(history, item.State, item.Status, item.OrderInfo);
					}
					// The whole list is written once, after every order has been processed.
					DatabaseHelper.SaveHistoryList(historyList);

					// The flag is set only on success; BonusSystem.Logout clears it.
					AppSettings.ArchiveIsload = true;
					status = AppProcessStatusType.Success;
				}
			}
			catch (Exception ex)
			{
				ApiDeliveryWorker.SendError("Ошибка загрузки архива заказов", $"{GetType().Name}.DownloadArchiveAsync", $"ex: {ex.Message}");
			}

			ArchiveLoadingStatus = status;
			OnArchiveLoadingComplete?.Invoke();
		}

		/// <summary>
		/// Обновить статусы незавершенных заказов истории
		/// </summary>
		public async Task UpdateAllOrderAsync(bool isShowMessage, Activity context)
		{
			// Skipped while an archive download is running too, because both write the history
			// list.
			if (ChangeHistoryUpdatingStatus == AppProcessStatusType.Processing || ArchiveLoadingStatus == AppProcessStatusType.Processing)
				return;

			ChangeHistoryUpdatingStatus = AppProcessStatusType.Processing;
			OnHistoryUpdatingStart?.Invoke();

			var status = AppProcessStatusType.Success;
			try
			{
				// Only orders that have a server id and are not Completed, Canceled or Fail are
				// polled.
				foreach (var history in DatabaseHelper.GetHistoryList().Where(IsHistoryActive))
				{
					var response = await ApiDeliveryWorker.GetOrderInfo2Async(history.OrderId.Value);
					// A failed request marks the whole run as Error, but the loop carries on with
					// the next order.
					if (response?.ErrorCode != ApiDeliveryWorker.ErrorCode.Ok)
					{
						status = AppProcessStatusType.Error;
						continue;
					}

					// When both state and status are unchanged, nothing is saved and no change
					// event is raised.
					if (history.State == response.State && history.Status == response.Status)
						continue;

					await UpdateHistoryAsync(history, response.State, response.Status, response.OrderInfo);
					SaveHistory(history);
					RaiseEventChangeOrder(history, AppProcessStatusType.Completed);
				}
				// The time is stored even when some orders failed, but not when an exception
				// stopped the loop.
				AppSettings.OrderListStatusLastUpdate = DateTime.Now;
			}
			catch (Exception ex)
			{
				ApiDeliveryWorker.SendError("Ошибка обновления статусов заказов", $"{GetType().Name}.UpdateAllOrderAsync", $"ex: {ex.Message}");
				status = AppProcessStatusType.Error;
			}

			// The toast is shown once per run, not once per failed order.
			if (status == AppProcessStatusType.Error && isShowMessage)
				Util.ToastShow("Не удалось обновить статусы заказов", ToastLengthShow.Short, context);

			ChangeHistoryUpdatingStatus = status;
			OnHistoryUpdatingComplete?.Invoke();
		}

		/// <summary>
		/// Обновить статус заказа
		/// </summary>
		public async Task UpdateOrderInfoAsync(History history, bool isShowMessage, Activity context)
		{
			// An order without a server id cannot be queried, so it is ignored without raising any
			// event.
			if (history?.OrderId == null)
				return;

			// Processing here and Completed at the end are raised whatever the outcome, so a form
			// can show and then hide its progress even when the request fails.
			RaiseEventChangeOrder(history, AppProcessStatusType.Processing);

			var response = await ApiDeliveryWorker.GetOrderInfo2Async(history.OrderId.Value);
			if (response?.ErrorCode == ApiDeliveryWorker.ErrorCode.Ok)
			{
				await UpdateHistoryAsync(history, response.State, response.Status, response.OrderInfo);
				SaveHistory(history);
			}
			else if (isShowMessage)
			{
				// The server's display message is used first; the fixed text covers a missing
				// response or a missing message.
				Util.ToastShow(response?.DisplayMessage ?? "Не удалось обновить статус заказа", ToastLengthShow.Short, context);
			}

			RaiseEventChangeOrder(history, AppProcessStatusType.Completed);
		}

		private static bool IsHistoryActive(History history)
		{
			return history.OrderId != null
				&& history.State != ApiDeliveryWorker.State.Completed
				&& history.State != ApiDeliveryWorker.State.Canceled
				&& history.State != ApiDeliveryWorker.State.Fail;
		}

		/// <summary>
		/// An empty status from the server is replaced by the text History.GetStatus derives from
		/// the state and the self-service flag.
		/// </summary>
		private static async Task UpdateHistoryAsync(History history, ApiDeliveryWorker.State state, string status, OrderInfo orderInfo)
		{
			history.State = state;
			history.Status = UtilShared.IsNotNull(status) ? status : History.GetStatus(state, history.IsSelfService);
			await history.UpdateSavedProperties(orderInfo);
		}

		// Заменить заказ в истории
		private static void SaveHistory(History history)
		{
			var historyList = DatabaseHelper.GetHistoryList();
			// Entries are matched by LocalId, not OrderId, and a history that is not yet stored
			// stays unsaved.
			var index = historyList.FindIndex(x => x.LocalId == history.LocalId);
			if (index < 0)
				return;

			historyList[index] = history;
			DatabaseHelper.SaveHistoryList(historyList);
		}

		#endregion

		#region Отправка заказа

		public OrderFlow Order { get; } = new OrderFlow();

		public OnlinePayFlow OnlinePay { get; } = new OnlinePayFlow();

		/// <summary>
		/// Отправка заказа в облако: создание, ожидание подтверждения, сохранение в историю
		/// </summary>
		public class OrderFlow
		{
			public delegate void EventStatusChanged(ApiDeliveryWorker.State status, string message, double? tstamp, OrderInfo orderInfo);
			public event EventStatusChanged OnStatusChanged;

			public delegate void EventShowFeedback();
			public event EventShowFeedback OnShowFeedback;

			/// <summary>
			/// Total time to wait for confirmation after the order is created.
			/// </summary>
			private const int TimeoutOrderCreateFlow = 120; // сек
			/// <summary>
			/// Pause between status polls. The same value times five (15) is also passed as the
			/// second argument of GetOrderInfo2Async.
			/// </summary>
			private const int DelayGetOrderInfo = 3;        // сек

			public void Create(OrderRequest orderRequest)
			{
				// The request is stored before sending, so RestoreState can pick up an interrupted
				// send.
				AppSettings.OrderSendSavedState = new AppSettings.SavedState { OrderRequest = orderRequest };
				SendAsync(orderRequest);
			}

			/// <summary>
			/// If a history entry with the request's ExternalId exists, the order was already
			/// created and only the confirmation wait is repeated; otherwise the whole send starts
			/// again.
			/// </summary>
			public async void RestoreState(OrderRequest orderRequest)
			{
				var history = await DatabaseHelper.GetHistoryAsync(orderRequest.Order.ExternalId.Value);
				if (history == null)
				{
					Create(orderRequest);
					return;
				}

				// заказ уже создан: ожидается его подтверждение
				AppSettings.OrderSendSavedState = new AppSettings.SavedState { OrderRequest = orderRequest };
				await CompleteAsync(history);
			}

			private void RaiseEventStatusChanged(ApiDeliveryWorker.State status, string message, double? tstamp, OrderInfo orderInfo)
			{
				OnStatusChanged?.Invoke(status, message, tstamp, orderInfo);
			}

			private async void SendAsync(OrderRequest orderRequest)
			{
				// The code of the first payment item is used only for the metrica event.
				var paymentTypeCode = orderRequest.Order.PaymentItems?.FirstOrDefault()?.PaymentType?.Code;
				if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListOrderSendPrepare)
					Metrica.EventSendOrderPrepare(AppSettings.OwnerPhone, string.Empty, orderRequest.Order.FullSum, orderRequest.Discount, orderRequest.Bonus, orderRequest.Order.IsSelfService, paymentTypeCode, orderRequest.IsBonus);

				OrderInfo orderInfo = null;
				var responseState = ApiDeliveryWorker.State.Register;
				var responseStatus = "Не отправлен";
				// These defaults describe a send that did not reach the server. They end up in
				// history only when delivery by email succeeds.
				var isSendResult = false;
				var response = await ApiDeliveryWorker.CreateOrderAsync(orderRequest);
				if (response != null)
				{
					orderInfo = response.OrderInfo;
					if (UtilShared.IsNotNull(response.OwnerMessage))
						orderRequest.RestoException = response.OwnerMessage;
					// Only ErrorCode.Success counts as delivered, but any response still supplies
					// state and status.
					isSendResult = response.ErrorCode == ApiDeliveryWorker.ErrorCode.Success;
					responseState = response.State;
					responseStatus = response.Status;
				}

				// When an online payment exists and the send failed, the flow ends here without
				// trying email. With no response the message asks the user to contact the
				// operator; when the server voided the payment it says the money returns to the
				// card.
				if (orderRequest.OnlinePayOrderId != null && !isSendResult && (response == null || response.OnlinePayIsVoid))
				{
					//неуспешная отправка заказа, если платеж проведен (даже в не подтвержденном состоянии)
					RaiseEventStatusChanged(ApiDeliveryWorker.State.Fail, response == null
						? "Не удалось отправить заказ. Для отмены платежа и возврата денежных средств необходимо связаться с оператором"
						: "Не удалось отправить заказ. Денежные средства будут возвращены на карту", null, null);
					return;
				}

				// A display message from the server ends the flow as Fail with that text, even
				// when ErrorCode was Success.
				if (response != null && UtilShared.IsNotNull(response.DisplayMessage))
				{
					RaiseEventStatusChanged(ApiDeliveryWorker.State.Fail, response.DisplayMessage, null, null);
					return;
				}

				// Email is tried when the cloud send failed, or for every order when settings
				// require it. With that setting the email result alone decides success; otherwise
				// either channel is enough. Example: cloud ok and email failed with the setting on
				// gives false.
				if (!isSendResult || AppConfig.External.SendEmailAllOrderRequired)
				{
					var sendByEmailResult = await new EmailHelper().SendOrderEmail(orderRequest, orderInfo);
					if (AppConfig.External.SendEmailAllOrderRequired)
						isSendResult = sendByEmailResult;
					else
						isSendResult |= sendByEmailResult;
				}

				if (!isSendResult)
				{
					ApiDeliveryWorker.SendError("Не удалось отправить заказ ни в один канал!!!", $"{GetType().Name}.SendAsync",
						"orderRequest: " + JsonConvert.SerializeObject(orderRequest),
						"orderInfo: " + JsonConvert.SerializeObject(orderInfo));
					// The operator-contact text is used when there is an online payment and the
					// server answered without voiding it.
					RaiseEventStatusChanged(ApiDeliveryWorker.State.Fail, orderRequest.OnlinePayOrderId != null && response != null && !response.OnlinePayIsVoid
						? "Не удалось отправить заказ. Для отмены платежа и возврата денежных средств необходимо связаться с оператором"
						: "Не удалось отправить заказ", null, null);
					return;
				}

				// заказ принят: в историю, корзина очищается
				var history = new History(orderRequest) { State = responseState, Status = responseStatus };
				await history.UpdateSavedProperties(orderInfo);
				// History is stored only for a client logged in to the bonus system, but the entry
				// is still used for the confirmation wait below.
				if (AppSettings.BonusSystem.IsActive)
				{
					var historyList = DatabaseHelper.GetHistoryList();
					historyList.Add(history);
					DatabaseHelper.SaveHistoryList(historyList);
				}

				// Basket, comment and promo code are cleared only after a successful send.
				// RaiseEventChangeBasket also starts a new loyalty calculation.
				DatabaseHelper.ClearBasket();
				if (AppConfig.External.FreeProductAddBasketAuto)
				{
					//если была очистка корзины после заказа, то сбрасываем список отклоненных
					DatabaseHelper.ClearRejectFreeProduct();
				}
				AppSettings.OrderComment = string.Empty;
				AppSettings.PromoCode = string.Empty;
				Sender?.RaiseEventChangeBasket();
				// When settings require an order type, it is reset so the next order must choose
				// one again.
				if (AppConfig.External.OrderTypeRequired)
				{
					AppSettings.OrderTypeActive = OrderTypeEnum.None;
					Sender?.RaiseEventChangeOrderType();
				}
				AppSettings.OwnerIsInit = true;
				Sender?.RaiseEventChangeOrder(history, AppProcessStatusType.Success);

				await CompleteAsync(history);
			}

			// Дождаться подтверждения заказа (состояние Register) и сообщить результат
			private async Task CompleteAsync(History history)
			{
				// Only orders still in Register with a server id are polled; all others go
				// straight to the final status event.
				if (history.State == ApiDeliveryWorker.State.Register && history.OrderId != null)
				{
					RaiseEventStatusChanged(ApiDeliveryWorker.State.Register, null, null, history.OrderInfo);

					using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeoutOrderCreateFlow)))
					{
						// The loop ends when the state changes or the 120-second token fires. A
						// cancellation during the delay throws, and the catch leaves the loop.
						while (history.State == ApiDeliveryWorker.State.Register && !cts.IsCancellationRequested)
						{
							try
							{
								await Task.Delay(TimeSpan.FromSeconds(DelayGetOrderInfo), cts.Token);
							}
							catch
							{
								break;
							}

							// The deadline token is also passed to the request itself.
							var response = await ApiDeliveryWorker.GetOrderInfo2Async(history.OrderId.Value, DelayGetOrderInfo * 5, cts.Token);
							// A failed poll is retried after the next delay.
							if (response?.ErrorCode != ApiDeliveryWorker.ErrorCode.Ok)
								continue;

							await UpdateHistoryAsync(history, response.State, response.Status, response.OrderInfo);
							SaveHistory(history);
						}
					}

					// If the order is still in Register after the timeout, New is reported and no
					// order-change event is raised.
					if (history.State == ApiDeliveryWorker.State.Register)
					{
						// заказ еще не подтвержден: статус отслеживается в карточке заказа
						RaiseEventStatusChanged(ApiDeliveryWorker.State.New, null, null, null);
						return;
					}
					Sender?.RaiseEventChangeOrder(history, AppProcessStatusType.Completed);
				}

				RaiseEventStatusChanged(history.State, null, null, history.OrderInfo);

				// Feedback is offered only when the order has order info, the configured pause is
				// positive and feedback after sending is not yet recorded.
				if (history.OrderInfo != null && AppConfig.External.FeedbackAfterOrderSendPause > 0 && !AppSettings.IsFeedbackAfterOrderSend)
					OnShowFeedback?.Invoke();
			}
		}

		#endregion
	}
}
