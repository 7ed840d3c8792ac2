using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using ApiServer;
using Xunit;

namespace LanviZa.Tests
{
	/// <summary>Checkout, payment and order sending as the user runs them against the API stand-in (its billing stays unpaid unless a test marks a payment paid)</summary>
	public class CheckoutTests
	{
		const string Phone = "+79161234567";

		[Fact]
		public void CashOrderIsCreatedShownWithTheStandInsNumberAndKeptInHistory()
		{
			using AppSession app = Start();
			Login(app);
			AddPizza(app);
			CheckoutAt(app, "Тверской");
			// 590 ₽ is the single pizza's price before any discount.
			Assert.Contains("lblSumPay \"590 ₽\"", app.Screen());
			Assert.Contains("INTENT: android.intent.action.VIEW https://lanviza.example/privacy", app.Do("tap btnPrivacyPolicy"));

			// The 1000 ₽ deposit choice makes the app ask for change in the order comment.
			app.Do("tap vCash", "tap chkDeposit", "tap btnDeposit1000", "tap btnSendOrder");
			// The number label appears only once the order is created, so Until waits for it.
			string sent = Until(app, s => s.StartsWith("OrderSendNewForm") && s.Contains("#lblNumber"));
			OrderRec order = app.Server.Api.Read(s => s.Orders.Single());
			Assert.Contains($"#lblNumber \"{order.Number}\"", sent);
			Assert.Contains("#lblAddress \"Пример кафе на Тверской\"", sent);
			Assert.Contains("#lblSumCash \"590 ₽\"", sent);
			Assert.Equal(590m, order.Sum);
			Assert.Contains("Подготовить сдачу с 1000 ₽", (string)order.Request["Order"]["Comment"]);

			// the rate-app prompt leads to the review form
			Until(app, s => s.Contains("Оценить приложение"));
			Assert.StartsWith("ReviewForm", app.Do("tap btnOkVertical", "screen"));
			Assert.StartsWith("OrderSendNewForm", app.Do("back", "screen"));
			// btnGoOrder opens history, which lists the new order's number.
			Assert.Contains(order.Number, Until(app, s => s.Contains("HistoryForm"), "tap btnGoOrder"));
			// "tab 3" is the basket, which is emptied after a successful order.
			Assert.Contains("Корзина пуста", app.Do("tab 3", "screen"));
		}

		[Fact]
		public void OnlinePaymentStaysUnpaidCancelCancelsItAndATestsPaymentCreatesTheOrder()
		{
			using AppSession app = Start();
			AddPizza(app);
			CheckoutAt(app, "Тверской");

			// The card agreement link opens the online-payment terms outside the app.
			Assert.Contains("INTENT: android.intent.action.VIEW https://lanviza.example/onlinepay", app.Do("tap vCard", "tap btnCardAgreement"));
			string form = Until(app, s => s.Contains("#wvPay https://"), "tap btnSendOrder");
			PaymentRec unpaid = app.Server.Api.Read(s => s.Payments.Values.Single());
			Assert.Contains(unpaid.Url, form);
			Assert.Equal(590m, unpaid.Sum);
			// btnCancel shows after some polling, while the payment is still unpaid and no order
			// exists.
			Assert.StartsWith("OnlinePayForm", Until(app, s => s.Contains("#btnCancel")));   // seconds of polling later: still unpaid, no order
			Assert.Equal("payment.webview", unpaid.State);
			Assert.Empty(app.Server.Api.Read(s => s.Orders.ToList()));
			Assert.Contains("Платеж отклонен", Until(app, s => s.Contains("Платеж отклонен"), "tap btnCancel"));
			// Cancelling moves the payment to payment.canceled, and still no order is created.
			Assert.Equal("payment.canceled", unpaid.State);
			Assert.Empty(app.Server.Api.Read(s => s.Orders.ToList()));

			app.Do("tap btnOk", "tap btnSendOrder");
			Until(app, s => s.Contains("#wvPay https://"));
			// The second attempt made a new payment, so the last one is taken.
			PaymentRec paid = app.Server.Api.Read(s => s.Payments.Values.Last());
			Assert.True(app.Server.Api.MarkPaid(paid.OrderId));
			string sent = Until(app, s => s.StartsWith("OrderSendNewForm") && s.Contains("#lblNumber"));
			Assert.Contains("#lblSumCard \"590 ₽\"", sent);
			Assert.Contains("Заказ оплачен", sent);
			// The created order carries the paid payment's OrderId.
			Assert.Equal(paid.OrderId, app.Server.Api.Read(s => s.Orders.Single()).Id);
		}

		[Fact]
		public async Task OldSendingPathSendsCashAndAnUnpaidGatewayPaymentIsRefusedAPaidOneCreatesTheOrder()
		{
			// A server of its own, so its config can be set before the app starts.
			StandIn.Handle server = await StandIn.StartAsync("http://127.0.0.1:0", log: TextWriter.Null);
			// With "Paysera" as OnlinePayType, sending goes through OrderSendForm instead of
			// OrderSendNewForm.
			server.Api.Configure("config.OnlinePayType", JsonValue.Create("Paysera"));
			// A pause of 0 keeps the feedback prompt from waiting.
			server.Api.Configure("config.FeedbackAfterOrderSendPause", JsonValue.Create(0));
			using AppSession app = Start(server);
			AddPizza(app);
			CheckoutAt(app, "Тверской");
			string cash = Until(app, s => s.StartsWith("OrderSendForm") && s.Contains("#lblNumber"), "tap vCash", "tap btnSendOrder");
			Assert.Contains("#lblNumber \"1001\"", cash);
			Assert.Contains("#lblSumCash \"590", cash);

			app.Do("tap btnMain");
			AddPizza(app);
			CheckoutAt(app, "Тверской");
			// the gateway's page is left unpaid until the flow's time is out: the order goes with an unconfirmed payment and is refused
			server.Api.Configure("OnlinePayConfig", JsonNode.Parse("{\"timeoutOnlinePayFlow\": 3, \"delayGetPaymentInfo\": 1}"));
			string form = Until(app, s => s.StartsWith("OrderSendForm") && s.Contains("#wvPay https://"), "tap vCard", "tap btnSendOrder");
			Assert.Contains(server.Api.Read(s => s.Payments.Values.Single()).Url, form);
			Assert.Contains("Оплата заказа не подтверждена", Until(app, s => s.StartsWith("PopupSimpleDialog")));
			// The refused order is not stored; the only order is the earlier cash one.
			Assert.Single(server.Api.Read(s => s.Orders.ToList()));

			// A long timeout, so the payment can be marked paid before the flow gives up.
			server.Api.Configure("OnlinePayConfig", JsonNode.Parse("{\"timeoutOnlinePayFlow\": 600, \"delayGetPaymentInfo\": 1}"));
			Until(app, s => s.StartsWith("OrderSendForm") && s.Contains("#wvPay https://"), "tap btnOk", "tap btnSendOrder");
			PaymentRec pay = server.Api.Read(s => s.Payments.Values.Last());
			Assert.True(server.Api.MarkPaid(pay.OrderId));
			string sent = Until(app, s => s.Contains("Заказ оплачен"));
			Assert.Contains("#lblNumber \"1002\"", sent);
			Assert.Equal(pay.OrderId, server.Api.Read(s => s.Orders.Last()).Id);
		}

		[Fact]
		public void MyCardsBindingStaysUnpaidAndAPaidBindingAddsTheCard()
		{
			using AppSession app = Start();
			// "tab 2" is the profile; menu row 1 opens the saved cards.
			app.Do("tab 2", "item lvMenu 1");
			Assert.Contains("Список карт пуст", app.Screen());

			string consent = app.Do("tap btnAddCard", "screen");
			// Binding a card charges 1 ₽, as the consent screen shows.
			Assert.Contains("1 ₽", consent);
			Assert.Contains("ПРИВЯЗКА КАРТЫ", Until(app, s => s.Contains("#wvPay https://"), "tap btnOk"));
			PaymentRec unpaid = app.Server.Api.Read(s => s.Payments.Values.Single());
			Assert.Equal(1m, unpaid.Sum);
			Until(app, s => s.Contains("#btnCancel"));
			Until(app, s => s.Contains("Платеж отклонен"), "tap btnCancel");
			Assert.Contains("Список карт пуст", app.Do("tap btnOk", "screen"));

			app.Do("tap btnAddCard", "tap btnOk");
			Until(app, s => s.Contains("#wvPay https://"));
			Assert.True(app.Server.Api.MarkPaid(app.Server.Api.Read(s => s.Payments.Values.Last()).OrderId));
			Until(app, s => s.Contains("Карта успешно добавлена"));
			// The card shows its bank name and a masked number.
			Assert.Contains("Тестовый банк 4242 42** **** 4242", app.Do("tap btnOk", "screen"));

			// Removing the card after confirmation leaves the list empty again.
			app.Do("tap btnRemove", "tap btnOk");
			Assert.Contains("Список карт пуст", app.Screen());
		}

		[Fact]
		public void CheckoutRefusesMissingNameOrPhoneNoAddressOrPointAndATimeOutsideThePointsHours()
		{
			using AppSession app = Start();
			AddPizza(app);
			Until(app, s => s.StartsWith("OrderCheckoutForm"), "tab 3", "tap btnOrder");
			// Checks run in order: name, then phone format, then an address for delivery or a
			// point for take-away.
			Assert.Contains("TOAST: Необходимо ввести имя получателя", app.Do("tap btnCoSendOrder"));
			Assert.Contains("TOAST: Неверно введен номер телефона получателя", app.Do("type eCoName Иван", "type eCoPhone +7916", "tap btnCoSendOrder"));
			Assert.Contains("TOAST: Необходимо ввести адрес доставки", app.Do("type eCoPhone " + Phone, "tap btnCoDelivery", "tap btnCoSendOrder"));
			Assert.Contains("TOAST: Необходимо выбрать точку для самовывоза", app.Do("tap btnCoSelfService", "tap btnCoSendOrder"));

			// Арбат works 10:00-22:00: a preorder at 23:30 (at 05:00 tomorrow when it is late already) is refused by the point's check at sending
			PickPoint(app, "Арбате");
			// After 22:00 a 23:30 slot would be too close, so 05:00 is used instead, which falls
			// on the next day.
			string time = DateTime.Now.Hour >= 22 ? "05:00" : "23:30";
			app.Do("tap btnCoTimeManual", "tap btnCoTime", "type TimePicker " + time, "tap buttonOk");
			// Picking a time that moves the order's date brings up a dialog, which is dismissed
			// here.
			if (app.Screen().Contains("Изменилась дата вашего заказа"))
				app.Do("tap btnOk");
			Assert.Contains(time, app.Screen());
			app.Do("tap btnCoSendOrder");
			// The closed hours are caught only when sending, by the point's check at the payment
			// step.
			string refused = Until(app, s => s.StartsWith("PopupSimpleDialog") && s.Contains("Отправка заказа"), "tap vCash", "tap btnSendOrder");
			Assert.Contains("Точка «Пример кафе на Арбате» в это время не работает", refused);
			Assert.Empty(app.Server.Api.Read(s => s.Orders.ToList()));
		}

		[Fact]
		public void PromoCodeAndBonusesWithinTheWalletsMaximumGiveTheSumsSent()
		{
			using AppSession app = Start();
			Login(app);
			AddPizza(app);
			// next false keeps the app on the checkout form, where the promo code is entered.
			CheckoutAt(app, "Тверской", next: false);
			app.Do("tap btnCoPromoCode", "type ePromoCode WELCOME10", "tap btnOk");
			// WELCOME10 takes 10 % off: 590 − 59 = 531.
			string checkout = Until(app, s => s.Contains("#lblCoSumPay \"531 ₽\""));
			Assert.Contains("#lblCoSumDiscountPromocode \"-59 ₽\"", checkout);

			app.Do("tap btnCoSendOrder");
			string pay = Until(app, s => s.StartsWith("OrderCheckoutPayForm"));
			Assert.Contains("\"100 ₽\"", pay);   // 100 welcome bonuses, under 30 % of the sum
			// 150 is over the wallet's maximum of 100 and gets a toast.
			Assert.Contains("TOAST: Максимально доступная сумма к списанию 100", app.Do("tap 100 ₽", "wait 1", "tap 100 ₽", "type eSum 150", "tap btnOk"));
			Assert.StartsWith("PopupBonusSumChangeDialog", app.Screen());   // above the wallet's maximum: not taken
			app.Do("type eSum 50", "tap btnOk");
			// 531 − 50 bonuses = 481 to pay in cash.
			Assert.Contains("#lblSumPay \"481 ₽\"", app.Screen());

			app.Do("tap btnSendOrder");
			string sent = Until(app, s => s.StartsWith("OrderSendNewForm") && s.Contains("#lblNumber"));
			Assert.Contains("#lblSum \"531 ₽\"", sent);
			Assert.Contains("#lblSumBonus \"50 ₽\"", sent);
			Assert.Contains("#lblSumCash \"481 ₽\"", sent);
			OrderRec order = app.Server.Api.Read(s => s.Orders.Single());
			// Sum keeps the 590 before discount; discount and bonus are stored separately.
			Assert.Equal((590m, 59m, 50m), (order.Sum, order.Discount, order.Bonus));
			Assert.Equal(481m, (decimal)order.Request["Order"]["PaymentItems"][0]["Sum"]);
			// 100 welcome bonuses minus the 50 spent leave a balance of 50.
			Assert.Equal(50m, app.Server.Api.Read(s => s.Customers[Phone].Balance));
		}

		[Fact]
		public async Task CardTypedOnTheOldSendingPathIsNotKeptUnlessSaveIsTicked()
		{
			StandIn.Handle server = await StandIn.StartAsync("http://127.0.0.1:0", log: TextWriter.Null);
			// CloudPayments makes OrderSendForm take the card details inside the app.
			server.Api.Configure("config.OnlinePayType", JsonValue.Create("CloudPayments"));
			using AppSession app = Start(server);
			AddPizza(app);
			CheckoutAt(app, "Тверской");
			Until(app, s => s.StartsWith("OrderSendForm") && s.Contains("#btnCardSend"), "tap vCard", "tap btnSendOrder");
			app.Do("type eCardNumber 4242 4242 4242 4242", "type eCardMonth 12", "type eCardYear 30", "type eCardHolder IVAN PETROV", "type eCardCvc 123", "tap btnCardSend");
			Assert.Equal(1, server.Api.Calls("onlinepay/register"));
			// Save was not ticked, so no card hash is stored.
			Assert.Null(app.Invoke(() => AppSettings.OnlinePayCardHash));
		}

		[Fact]
		public async Task ChangeIsAskedOnceInTheCommentOfAnOrderSentAgainAfterARefusal()
		{
			string data = AddressAboutTests.CopyData();
			using AppSession app = Start(await StandIn.StartAsync("http://127.0.0.1:0", data, TextWriter.Null));
			AddPizza(app);
			CheckoutAt(app, "Тверской");
			// The point is barred after checkout, so the first send is refused by the server's
			// check.
			AddressAboutTests.Edit(data, "terminals", terminals => terminals.AsArray().First(t => ((string)t["Name"]).Contains("Тверской"))["IsOrderProhibited"] = true);
			app.Do("tap vCash", "tap chkDeposit", "tap btnDeposit1000");
			Assert.Contains("временно не принимает заказы", Until(app, s => s.StartsWith("PopupSimpleDialog") && s.Contains("Отправка заказа"), "tap btnSendOrder"));

			AddressAboutTests.Edit(data, "terminals", terminals => terminals.AsArray().First(t => ((string)t["Name"]).Contains("Тверской"))["IsOrderProhibited"] = false);
			// Allowed again, the resend goes through and creates the order.
			Until(app, s => s.StartsWith("OrderSendNewForm") && s.Contains("#lblNumber"), "tap btnOk", "tap btnSendOrder");
			string comment = (string)app.Server.Api.Read(s => s.Orders.Single()).Request["Order"]["Comment"];
			// The change request appears once, not again for each send.
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(comment, "Подготовить сдачу с 1000 ₽"));
		}

		#region Steps

		/// <summary>The app on its tabs; the menu's promotion slider never lets it idle, so each act settles for at most a second (transitions are awaited by Until)</summary>
		static AppSession Start(StandIn.Handle server = null)
		{
			AppSession app = AppSession.Start(server: server);
			app.Driver.SettleSeconds = 1;
			return app;
		}

		/// <summary>Runs LINES (if any) and then waits until the screen satisfies DONE; fails with the last screen after 40 s</summary>
		static string Until(AppSession app, Func<string, bool> done, params string[] lines)
		{
			// The commands run first, so Until can both act and wait.
			app.Do(lines);
			string screen = app.Screen();
			// The deadline is checked at the top of each pass, before the next read.
			for (DateTime end = DateTime.Now.AddSeconds(40); !done(screen); screen = app.Screen())
			{
				// When time runs out the test fails and shows the last screen.
				Assert.True(DateTime.Now < end, "the screen never came:\n" + screen);
				Thread.Sleep(300);
				// "wait 1" lets the app work for up to a second between reads.
				app.Do("wait 1");
			}
			return screen;
		}

		/// <summary>Profile → ВОЙТИ → phone → the code the stand-in printed → name</summary>
		static void Login(AppSession app)
		{
			Until(app, s => s.StartsWith("ProfileLoginConfirmForm"), "tab 2", "tap btnLogin", "type ePhone " + Phone, "tap btnNext");
			Until(app, s => s.StartsWith("ProfileForm"), "type eCode " + app.Server.Api.GetCode(Phone));
			Until(app, s => s.StartsWith("TabHostForm"), "type eName Иван", "tap btnSave");
		}

		/// <summary>Menu → ПИЦЦА → Пицца Маргарита → В КОРЗИНУ</summary>
		static void AddPizza(AppSession app)
		{
			// When the menu already shows the pizza, the group tap is skipped.
			if (!app.Do("tab 1", "screen").Contains("Пицца Маргарита"))
				app.Do("tap ПИЦЦА");
			// "back" closes the product card, and the toast confirms the add.
			Assert.Contains("TOAST: Пицца Маргарита в корзине", app.Do("item lvProduct 0", "tap В КОРЗИНУ", "back"));
		}

		/// <summary>Basket → ОФОРМИТЬ ЗАКАЗ → recipient, take-away at the point named POINT → ДАЛЕЕ (the payment step)</summary>
		static void CheckoutAt(AppSession app, string point, bool next = true)
		{
			Until(app, s => s.StartsWith("OrderCheckoutForm"), "tab 3", "tap btnOrder");
			app.Do("type eCoName Иван", "type eCoPhone " + Phone, "tap btnCoSelfService");
			PickPoint(app, point);
			if (next)
				Until(app, s => s.StartsWith("OrderCheckoutPayForm"), "tap btnCoSendOrder");
		}

		internal static void PickPoint(AppSession app, string point)
		{
			// Rows look like "[n] Пример кафе на …"; the combined output holds the list.
			string list = app.Do("tap btnCoTerminal", "screen");
			string row = list.Split('\n').First(l => l.Contains("Пример кафе на " + point)).Trim();
			// The index is the text between the first character and "]". For example, "[1] Пример
			// кафе на Арбате | 279 м" gives "1".
			app.Do("item lvTerminal " + row[1..row.IndexOf(']')]);
			// A point can first show a warning dialog, which is closed before the check.
			if (app.Screen().StartsWith("PopupSimpleDialog"))
				app.Do("tap btnOk");
			Assert.StartsWith("OrderCheckoutForm", app.Screen());
		}

		#endregion
	}
}
