using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LanviZa.Tests
{
	/// <summary>My orders, an order's card, the order review, the review from the profile menu and the reviews list.</summary>
	public class HistoryReviewTests
	{
		const string Phone = "+79007770011";

		// The API stand-in's console (CODE for ..., ORDER ..., REVIEW ...), as the user of run.sh reads it
		readonly StringWriter console = new StringWriter();

		AppSession Start()
		{
			var server = ApiServer.StandIn.StartAsync("http://127.0.0.1:0", log: console).GetAwaiter().GetResult();
			return AppSession.Start(server: server);
		}

		string Console()
		{
			lock (console)
				return console.ToString();
		}

		/// <summary>Profile → ВОЙТИ → phone → the code the stand-in printed → name (ProfileForm's save loads the archive)</summary>
		static void Login(AppSession app)
		{
			app.Do("tab Профиль", "tap btnLogin", "type ePhone " + Phone, "tap btnNext");
			app.Do("type eCode " + app.Server.Api.GetCode(Phone), "type eName Иван", "tap btnSave");
		}

		/// <summary>A cash take-away order at Тверская sent by the app's own ApiDeliveryWorker (as the checkout builds it); returns its number</summary>
		static string CreateOrder(AppSession app, params (string Code, int Count)[] lines)
		{
			// Only building and starting the send goes through AndroidHost.Invoke; its Task is
			// awaited after Invoke returns.
			Task<ApiDeliveryWorker.CreateOrderResponse> send = app.Invoke(() =>
			{
				var helper = new CreateOrderHelper
				{
					Phone = AppSettings.OwnerPhone,
					Name = AppSettings.OwnerName,
					IsSelfService = true,
					Terminal = DatabaseHelper.GetTerminalList().Find(t => t.Name == "Пример кафе на Тверской"),
					PersonsCount = 1,
					DeliveryDate = DateTime.Now,
					PaymentTypeCode = "CASH",
					PaymentTypeName = "Наличными",
					RequestSource = RequestSourceEnum.OrderSend,
					BasketList = lines.Select(l => DatabaseHelper.GetProduct(l.Code)).Zip(lines, (p, l) => new Basket { Product = p, Count = l.Count, Sum = p.GetPriceByTerminal() * l.Count }).ToList()
				};
				OrderRequest request = helper.PrepareOrderRequest();
				// Each order gets its own ExternalId.
				request.Order.ExternalId = Guid.NewGuid();
				return ApiDeliveryWorker.CreateOrderAsync(request);
			});
			return send.GetAwaiter().GetResult().OrderInfo.Number;
		}

		/// <summary>The stand-in moves its orders on a step a second: 3 s after their creation they are Completed ("Выдан" for take-away)</summary>
		static void CompleteOrders(AppSession app, bool wait = true)
		{
			// A step a second: 3 s after creation an order is Completed.
			app.Server.Api.Configure("StatusStepSeconds", System.Text.Json.Nodes.JsonValue.Create(1));
			if (wait)
				Thread.Sleep(3000);
		}

		/// <summary>Profile → Мои заказы → refresh (the archive from the stand-in)</summary>
		static string OpenMyOrders(AppSession app) => app.Do("tab Профиль", "tap Мои заказы", "tap btnRefresh", "screen");

		[Fact]
		public void MyOrdersListTheArchiveWithLiveStatusDeleteAndRefresh()
		{
			using AppSession app = Start();
			Login(app);
			string number = CreateOrder(app, ("S-01", 2));
			string screen = OpenMyOrders(app);
			Assert.StartsWith("TabHostForm > MenuActivityGroup > HistoryListForm", screen);
			Assert.Contains($"[0] № {number} | 700 ₽ | Новый", screen);

			// the list's timer: statuses of unfinished orders, the visible row changes in place
			CompleteOrders(app);
			// Runs the list timer's status update now instead of waiting for the timer.
			app.Invoke(() => AppDelegate.Sender.UpdateAllOrderAsync(false, null)).GetAwaiter().GetResult();
			Assert.Contains($"[0] № {number} | 700 ₽ | Выдан", app.Do("screen"));

			// long press deletes from the phone's history; refresh brings the archive back
			app.Do("long № " + number, "tap btnRemove");
			Assert.Contains("Список заказов пуст", app.Screen());
			// Refresh restores the order deleted from the phone, with its current status.
			Assert.Contains($"[0] № {number} | 700 ₽ | Выдан", app.Do("tap btnRefresh", "screen"));
		}

		[Fact]
		public void OrderShowsDetailsRefreshesCallsAndRepeatsWithinTheMenu()
		{
			using AppSession app = Start();
			Login(app);
			// 5 × 120 + 5 × 350 + 250 = 2600, the sum on the card.
			string number = CreateOrder(app, ("K-01", 5), ("S-01", 5), ("D-01", 1));
			OpenMyOrders(app);
			string screen = app.Do("item listView 0", "screen");
			Assert.StartsWith("TabHostForm > MenuActivityGroup > HistoryForm", screen);
			foreach (string text in new[] { $"#lblNumber \"№ {number}\"", "#lblStatus \"Новый\"", "#lblAddressCaption \"Точка\"", "#lblAddress \"Пример кафе на Тверской\"",
				"#lblPay \"Наличными\"", "Круассан", "Борщ", "Чизкейк", "#lblSum \"2600 ₽\"", "#btnRefresh" })
				Assert.Contains(text, screen);
			Assert.DoesNotContain("Оставить отзыв", screen);

			// refresh: the stand-in's status; a finished order offers the review and no more refresh
			CompleteOrders(app);
			screen = app.Do("tap btnRefresh", "screen");
			Assert.Contains("#lblStatus \"Выдан\"", screen);
			Assert.Contains("#btnFeedback \"Оставить отзыв\"", screen);
			Assert.DoesNotContain("#btnRefresh", screen);

			Assert.Contains("INTENT: android.intent.action.VIEW tel:+74950000000", app.Do("tap btnCall", "tap +7 (495) 000-00-00"));

			// repeat: the croissant keeps its menu limit of 3, the soup (no limit) its 5, the cheesecake left the menu and is reported
			app.Invoke(() => DatabaseHelper.SaveProductAsync(DatabaseHelper.GetProductListByGroup(Guid.Empty).Where(p => p.Code != "D-01").ToList())).GetAwaiter().GetResult();
			Assert.Contains("TOAST: Заказ изменен, некоторые позиции на данный момент недоступны для заказа", app.Do("tap btnRepeat"));
			screen = app.Screen();
			Assert.StartsWith("TabHostForm > BasketForm", screen);
			// The repeat is cut to the limit: 3 × 120 = 360; the soup keeps 5 × 350 = 1750.
			Assert.Contains("[0] Круассан | Сливочный, из слоёного теста | 360 | ₽ | - | 3 ШТ", screen);
			Assert.Contains("[1] Борщ | Со сметаной и чесночными пампушками | 1750 | ₽ | - | 5 ШТ", screen);
		}

		[Fact]
		public void OrderReviewAnswersTheQuestionsAndTheOrderShowsItSent()
		{
			using AppSession app = Start();
			Login(app);
			string number = CreateOrder(app, ("C-02", 1));
			CompleteOrders(app, wait: false);
			OpenMyOrders(app);
			string screen = app.Do("item listView 0", "tap btnFeedback", "screen");
			Assert.StartsWith("ReviewOrderForm", screen);
			Assert.Contains("КУРЬЕР", screen);

			// the form's own check: at least one question answered
			Assert.Contains("TOAST: Необходимо ответить на один из вопросов", app.Do("tap btnSend"));
			// A refused form sends nothing, so no REVIEW line is logged.
			Assert.DoesNotContain("REVIEW of order", Console());

			// One question answered with plus, one with minus; both buttons show their answered
			// state.
			screen = app.Do("tap @button_plus", "tap @button_minus 1", "screen");
			Assert.Contains("@button_plus_ok", screen);
			Assert.Contains("@button_minus_ok", screen);
			string output = app.Do("tap imgRate4", "type eComment Быстро и вкусно", "tap btnSend");
			Assert.Contains("TOAST: Ваш отзыв принят. Спасибо", output);
			Assert.Contains($"REVIEW of order {number} from {Phone}: 4 Быстро и вкусно", Console());

			screen = app.Screen();
			Assert.StartsWith("TabHostForm > MenuActivityGroup > HistoryForm", screen);
			Assert.DoesNotContain("Оставить отзыв", screen);
		}

		[Fact]
		public void FeedbackFromTheProfileMenuRefusesAnEmptyTextAndIsSent()
		{
			using AppSession app = Start();
			string screen = app.Do("tab Профиль", "tap Оставить отзыв", "screen");
			Assert.StartsWith("ReviewForm", screen);

			Assert.Contains("TOAST: Необходимо ввести текст отзыва", app.Do("tap btnSend"));
			Assert.DoesNotContain("REVIEW from", Console());

			string output = app.Do("tap imgRate3", "type eText Отличное кафе", "tap btnSend");
			Assert.Contains("TOAST: Ваш отзыв принят. Спасибо", output);
			// Not logged in, so no phone follows "from".
			Assert.Contains("REVIEW from : 3 Отличное кафе", Console());
			Assert.DoesNotContain("ReviewForm", app.Screen().Split('\n')[0]);
		}

		[Fact]
		public void ReviewsListShowsTheStandInsReviewsAndRefreshes()
		{
			using AppSession app = Start();
			string screen = app.Do("tab Профиль", "tap Отзывы", "screen");
			Assert.StartsWith("TabHostForm > MenuActivityGroup > ReviewListForm", screen);
			Assert.Contains("] Анна | 20.04.2025 | Очень вкусная Маргарита и быстрая доставка!", screen);

			bool sent = app.Invoke(() => ApiDeliveryWorker.SendReviewAsync(Phone, "Ольга", 5, "Лучшая пицца в городе", null)).GetAwaiter().GetResult();
			Assert.True(sent);
			screen = app.Do("tap btnRefresh", "screen");
			// The review just sent is listed first, with today's date.
			Assert.Contains("[0] Ольга | " + DateTime.Now.ToString("dd.MM.yyyy") + " | Лучшая пицца в городе", screen);
		}

		[Fact]
		public void StatusOfTheServerMapsToTheOrderState()
		{
			// No status yet counts as New.
			Assert.Equal(ApiDeliveryWorker.State.New, History.GetState(null));
			Assert.Equal(ApiDeliveryWorker.State.Cooking, History.GetState("CookingStarted"));
			Assert.Equal(ApiDeliveryWorker.State.OnWay, History.GetState("Готов к выдаче"));
			Assert.Equal(ApiDeliveryWorker.State.Completed, History.GetState("Closed"));
			Assert.Equal(ApiDeliveryWorker.State.Completed, History.GetState("Выдан"));
			Assert.Equal(ApiDeliveryWorker.State.Canceled, History.GetState("Cancelled"));
			Assert.Equal("В пути", History.GetStatus(ApiDeliveryWorker.State.OnWay, false));
			// OnWay reads "Готов к выдаче" for take-away and "В пути" otherwise.
			Assert.Equal("Готов к выдаче", History.GetStatus(ApiDeliveryWorker.State.OnWay, true));
			Assert.Equal("Доставлен", History.GetStatus(ApiDeliveryWorker.State.Completed, false));
		}
	}
}
