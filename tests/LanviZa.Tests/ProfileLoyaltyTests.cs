using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Widget;
using Xunit;

namespace LanviZa.Tests
{
	/// <summary>Login by phone and code, profile, profile menu, home/loyalty tab, bonuses, bonus card, notifications and push.</summary>
	public class ProfileLoyaltyTests
	{
		const string Phone = "+79005551234";

		// The API stand-in's console (CODE for ..., PUSH TOKEN ..., ORDER ...), as the user of run.sh reads it
		readonly StringWriter console = new StringWriter();

		AppSession Start()
		{
			var server = ApiServer.StandIn.StartAsync("http://127.0.0.1:0", log: console).GetAwaiter().GetResult();
			AppSession app = AppSession.Start(server: server);
			app.Driver.SettleSeconds = 1;   // the screens' minute timers keep the app "busy"; the slow steps have their own waits
			return app;
		}

		string Console()
		{
			// StringWriter is not thread-safe; this read only excludes writers that take the same
			// lock.
			lock (console)
				return console.ToString();
		}

		/// <summary>The last login code the stand-in printed for the phone.</summary>
		string Code(string phone = Phone) => Regex.Matches(Console(), "CODE for " + Regex.Escape(phone) + ": (\\d{4})").Last().Groups[1].Value;

		/// <summary>Logs in from the profile tab as a user does; a new customer gets a name on ProfileForm.</summary>
		void Login(AppSession app, string phone = Phone)
		{
			app.Do("tab Профиль", "tap btnLogin", "type ePhone " + phone, "tap btnNext");
			app.Do("type eCode " + Code(phone), "wait 2");
			// An existing customer skips ProfileForm and lands on the menu directly.
			if (app.Screen().StartsWith("ProfileForm"))
				app.Do("type eName Анна", "tap btnSave", "wait 2");
		}

		/// <summary>Orders two cheesecakes for pickup, cash; returns the order's short code (the check-in code of its receipt).</summary>
		string PlaceOrder(AppSession app)
		{
			app.Do("tab Меню", "tap ДЕСЕРТЫ", "tap 250 ₽", "tab Корзина", "tap btnOrder", "tap btnCoSelfService");
			CheckoutTests.PickPoint(app, "Тверской");
			app.Do("tap btnCoSendOrder", "tap lblCash", "tap btnSendOrder", "wait 4");
			// The offer dialog does not always appear, so it is dismissed only when shown.
			if (app.Screen().Contains("Нет, спасибо"))
				app.Do("tap Нет, спасибо");
			app.Do("tap btnMain");
			// Takes the first match, so with more than one order in a session this returns the
			// first one's code; empty if none was printed.
			return Regex.Match(Console(), "short code (\\d{4}-\\d{4})").Groups[1].Value;
		}

		/// <summary>Width of the bitmap the visible ImageView shows (0: none).</summary>
		static int ImageWidth(AppSession app, string id) => app.Invoke(() =>
			(AndroidHost.TopWindow.Root.FindViewById(AndroidHost.IdValue(id)) as ImageView)?.Drawable is BitmapDrawable image ? image.Bitmap.Width : 0);

		[Fact]
		public void LoginByPhoneWithTheCodeTheStandInPrinted()
		{
			using var app = Start();
			app.Do("token tok-test-1", "tab Профиль", "tap btnLogin");
			Assert.StartsWith("ProfileLoginForm", app.Screen());

			Assert.Contains("TOAST: Неверный формат телефонного номера", app.Do("type ePhone +7900555", "tap btnNext"));
			app.Do("type ePhone " + Phone, "tap btnNext");
			Assert.StartsWith("ProfileLoginConfirmForm", app.Screen());
			Assert.Contains("введите код из SMS", app.Screen());

			string code = Code();
			// Any wrong code works as long as it differs from the real one: 1111, or 2222 when the
			// real code is 1111.
			Assert.Contains("TOAST: Неверный код", app.Do("type eCode " + (code == "1111" ? "2222" : "1111")));
			app.Do("type eCode " + code, "wait 2");
			Assert.StartsWith("ProfileForm", app.Screen());
			Assert.Contains("TOAST: Введите имя", app.Do("tap btnSave"));
			Assert.Contains("TOAST: Личные данные сохранены", app.Do("type eName Анна", "tap btnSave", "wait 2"));

			string menu = app.Screen();
			Assert.Contains("MenuForm", menu);
			Assert.Contains("#lblName \"Анна\"", menu);
			Assert.Contains("#lblPhone \"" + Phone + "\"", menu);
			Assert.Contains("CUSTOMER " + Phone + " registered", Console());
			Assert.Contains("PUSH TOKEN " + Phone + ": +tok-test-1", Console());
			app.Do("tab Домой");
			Assert.DoesNotContain("ВОЙТИ", app.Screen());
			AndroidHost.Invoke(() => FirebaseHost.NewToken(null));

			// a restart keeps the login and the phone as it was (the version's migrations do not rerun)
			app.Quit();
			// Reusing the data directory and the server makes the second session see the same
			// storage and the same customer.
			using var again = AppSession.Start(dataDir: app.DataDir, server: app.Server);
			again.Do("tab Профиль");
			Assert.Contains("#lblPhone \"" + Phone + "\"", again.Screen());
		}

		[Fact]
		public void LoginRulesCodeCheckAbortHaveCodeAndActivationLimit()
		{
			using var app = Start();
			app.Do("tab Профиль", "tap btnLogin", "type ePhone " + Phone, "tap btnNext");
			string code = Code();

			// the form's own check: no server attempt for a code that is not a number
			Assert.Contains("TOAST: Неверный код авторизации", app.Do("type eCode 0000"));
			// "have code" after going back: the stand-in prints no new code and the printed one still logs in later
			app.Do("back", "tap btnHaveCode");
			Assert.Contains("введите код из SMS", app.Screen());
			// Code() returns the last printed code, so equality means no new one was printed.
			Assert.Equal(code, Code());

			// five wrong codes: the stand-in aborts, the login form shows its message
			string wrong = code == "1111" ? "2222" : "1111";
			for (int i = 0; i < 5; i++)
				app.Do("type eCode " + wrong);
			string screen = app.Screen();
			Assert.StartsWith("PopupSimpleDialog", screen);
			Assert.Contains("Превышено число попыток", screen);
			app.Do("tap btnOk");
			Assert.StartsWith("ProfileLoginForm", app.Screen());

			// at most 10 code requests a minute: the 11th is refused before reaching the stand-in
			for (int i = 0; i < 8; i++)
				app.Do("tap btnNext", "back");
			int printed = Regex.Matches(Console(), "CODE for ").Count;
			Assert.Contains("TOAST: Превышено количество запросов", app.Do("tap btnNext"));
			Assert.StartsWith("ProfileLoginForm", app.Screen());
			Assert.Equal(printed, Regex.Matches(Console(), "CODE for ").Count);
		}

		[Fact]
		public void ProfileIsEditedAndKeptProfileMenuItemsLogoutAndDeleteAccount()
		{
			using var app = Start();
			Login(app);

			// profile: e-mail checked, sex from the picker, birthday once, push opt-in; the stand-in keeps it
			app.Do("tap btnProfileEdit", "wait 2");
			Assert.Contains("TOAST: Введите email", app.Do("type eEmail anna@example", "tap btnSave"));
			app.Do("type eEmail anna@example.ru", "tap eSex", "tap Женский", "tap btnBirthdayChange", "type DatePicker 14.03.1992", "tap buttonOk", "tap chkPush");
			Assert.Contains("TOAST: Личные данные сохранены", app.Do("tap btnSave", "wait 2"));
			Assert.Equal("anna@example.ru", app.Invoke(() => AppSettings.BonusSystem.Email));
			app.Do("tap btnProfileEdit", "wait 2");
			string profile = app.Screen();
			Assert.Contains("#eEmail \"anna@example.ru\"", profile);
			Assert.Contains("#eSex \"Женский\"", profile);
			Assert.Contains("1992", profile);
			Assert.DoesNotContain("btnBirthdayChange", profile);
			app.Do("back");

			// menu: rank and wallet from the stand-in, referral code shared, URL items, notifications
			app.Do("tap btnBonusRefresh", "wait 2");
			Assert.Contains("#lblRank \"БАЗОВЫЙ\"", app.Screen());
			Assert.Contains("\"100\"", app.Screen());
			// a refresh still spinning when another tab is opened ends, and the button takes taps again
			app.Driver.SettleSeconds = 0.2;
			app.Do("tap btnBonusRefresh", "tab Меню");
			app.Driver.SettleSeconds = 1;
			string refreshed = app.Do("wait 2", "tab Профиль", "screen");
			// First throws if no line carries the button, so a missing button also fails the test.
			Assert.DoesNotContain("(disabled)", refreshed.Split('\n').First(l => l.Contains("#btnBonusRefresh")));
			// The shared text must carry a 32-character word code.
			Assert.Matches("INTENT: android.intent.action.SEND \\w{32}", app.Do("tap Пригласить друга", "wait 2"));
			Assert.Contains("INTENT: android.intent.action.VIEW https://t.me/lanviza_cafe", app.Do("tap Связаться с нами", "tap Написать в Telegram"));
			app.Do("tap Уведомления");
			Assert.Contains("MessageListForm", app.Screen());
			app.Do("back");

			// logout, then login again and delete the account
			app.Do("tap ВЫЙТИ ИЗ ПРОФИЛЯ", "tap Да");
			Assert.Contains("#btnLogin \"ВОЙТИ\"", app.Screen());
			Login(app);
			app.Do("back");
			Assert.Contains("#lblName \"Анна\"", app.Screen());
			app.Do("tap УДАЛИТЬ АККАУНТ", "tap Да", "wait 2");
			Assert.Contains("CUSTOMER " + Phone + " deleted", Console());
			Assert.Contains("#btnLogin \"ВОЙТИ\"", app.Screen());
		}

		[Fact]
		public void HomeTabShowsWalletsCardAndPromotionsBonusesPerPeriod()
		{
			using var app = Start();
			Login(app);
			app.Do("tab Домой", "tap loyaltyButtonWalletBonusRefresh", "wait 2");
			string home = app.Screen();
			Assert.Contains("100 | Бонусы | БАЗОВЫЙ", home);
			string card = Regex.Match(Console(), "CARD (\\d+) for").Groups[1].Value;
			Assert.Contains(card, home);
			Assert.True(ImageWidth(app, "loyalityBarcode128") > 0);

			// a check-in code of no order
			app.Do("type loyalityCheckinCode1 1234", "type loyalityCheckinCode2 5678");
			Assert.Contains("Не удалось открыть заказ", app.Screen());
			app.Do("tap btnOk", "tap Скидка 10% на первый заказ");
			Assert.Contains("ActionPageForm", app.Screen());
			Assert.Contains("* Скидка 10% на первый заказ", app.Screen());
			app.Do("back");

			// bonuses: operations of the period from the stand-in, rank and terms
			app.Do("tap loyaltyButtonWalletBonusInfo", "wait 2");
			Assert.StartsWith("BonusInfoForm", app.Screen());
			Assert.Contains("Приветственные бонусы", app.Screen());
			app.Do("tap btnTransactionPeriod", "tap 12 мес", "wait 2");
			Assert.Contains("#btnTransactionPeriod \"12 мес\"", app.Screen());
			Assert.Contains("+100 Б", app.Screen());
			app.Do("tap rbInfo");
			Assert.Contains("Базовый - 5%", app.Screen());
		}

		[Fact]
		public void BonusCardChecksInAnOrderAndPushesRouteLikeTheTabHost()
		{
			using var app = Start();
			// the code comes by an authconfirm push and fills the confirm screen
			app.Do("tab Профиль", "tap btnLogin", "type ePhone " + Phone, "tap btnNext");
			app.Do("push type=authconfirm code=" + Code() + " title=Код body=Код", "wait 2");
			Assert.StartsWith("ProfileForm", app.Screen());
			app.Do("type eName Анна", "tap btnSave", "wait 2");
			string shortCode = PlaceOrder(app);
			Assert.Matches("\\d{4}-\\d{4}", shortCode);

			// the bonus card: a new card, its number and barcode; check-in of the order by its receipt code
			app.Do("tab Профиль", "tap btnQR", "wait 2");
			Assert.StartsWith("BarCodeForm", app.Screen());
			Assert.Contains(Regex.Match(Console(), "CARD (\\d+) for").Groups[1].Value, app.Screen());
			Assert.True(ImageWidth(app, "code128") > 0);
			// For "1234-5678", Substring(0, 4) gives "1234" and Substring(5) skips the dash and
			// gives "5678".
			app.Do("type e1 " + shortCode.Substring(0, 4), "type e2 " + shortCode.Substring(5), "wait 2");
			Assert.Contains("#lblTitle \"Заказ №1001\"", app.Screen());
			app.Do("tap btnOk", "back");

			// routing of opened pushes: a known order → its card, an unknown one → the list, balance → bonuses
			string orderId = app.Invoke(() => DatabaseHelper.GetHistoryList().Single().OrderId.ToString());
			app.Do("push type=order orderId=" + orderId + " title=Заказ body=Готовится", "notification", "wait 2");
			Assert.Contains("MenuActivityGroup > HistoryForm", app.Screen());
			Assert.Contains("1001", app.Screen());
			// A fresh Guid matches no stored order, which forces the list fallback.
			app.Do("push type=order orderId=" + System.Guid.NewGuid() + " title=Заказ body=Готов", "notification", "wait 2");
			Assert.Contains("MenuActivityGroup > HistoryListForm", app.Screen());
			app.Do("push type=balance title=Бонусы body=Начислено", "notification", "wait 2");
			Assert.StartsWith("BonusInfoForm", app.Screen());
		}

		[Fact]
		public void NewsAndMessagesFromPushesOpenCopyAndDelete()
		{
			using var app = Start();
			Assert.Contains("NOTIFICATION: Акция Скидка 20%", app.Do("push type=news title=Акция body=\"Скидка 20%\" url=https://lanviza.example/promo"));

			// opening the news push: the list and its link offered
			Assert.Contains("#lblTitle \"Открыть ссылку?\"", app.Do("notification", "wait 2", "screen"));
			Assert.Contains("INTENT: android.intent.action.VIEW https://lanviza.example/promo", app.Do("tap Да"));
			Assert.Contains("Акция | Скидка 20%", app.Screen());

			// a second news push opened while the list is shown offers its own link
			app.Do("push type=news title=Новинка body=Пицца url=https://lanviza.example/new", "notification", "wait 2");
			Assert.Contains("#lblMessage \"Пицца\"", app.Screen());
			Assert.Contains("https://lanviza.example/new", app.Do("tap Да"));

			// messages tab: an order message; copy, delete one, delete all
			app.Do("push type=order title=Заказ body=\"Заказ готов\" orderState=3", "tap btnNotification");
			Assert.Contains("Заказ | Заказ готов", app.Screen());
			// Checks that the push's orderState was stored on the message, not only shown.
			Assert.Contains(app.Invoke(() => DatabaseHelper.GetMessageListAsync().Result), m => m.OrderState == ApiDeliveryWorker.State.OnWay);
			Assert.Contains("TOAST: Скопировано", app.Do("long Заказ готов", "tap Скопировать текст"));
			app.Do("long Заказ готов", "tap Удалить");
			Assert.Contains("Список пуст", app.Screen());
			app.Do("tap btnNews", "long Пицца", "tap Удалить все");
			Assert.Contains("Список пуст", app.Screen());
			// "Удалить все" must clear news from storage too, not just from the list.
			Assert.DoesNotContain(app.Invoke(() => DatabaseHelper.GetMessageListAsync().Result), m => m.Type == "news");
		}
	}
}
