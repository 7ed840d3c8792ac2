using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace LanviZa.Tests
{
	/// <summary>Addresses, streets, pickup points, about (native and web), table booking, contacts, news and the agreement dialog, as a user runs them.</summary>
	public class AddressAboutTests
	{
		// A point near "Новый Арбат, 11" (the stand-in's streets) and 279 m from the Arbat cafe; one in St Petersburg, 630 km away
		const string AtArbat = "location 55.7520 37.5930";
		/// <summary>
		/// Each constant is a whole Launcher command, so passing it to Do moves the app's current
		/// position before the next step runs.
		/// </summary>
		const string AtNevsky = "location 59.9350 30.3300";

		[Fact]
		public void AddressFromTheMapIsSavedReturnedToCheckoutAndDeleted()
		{
			// Start leaves the app on its tabs with the first region chosen and the agreement
			// accepted.
			using var app = Start();
			// Group "ПИЦЦА", row 0 goes into the basket, and the checkout page opens.
			OpenCheckout(app, "ПИЦЦА", 0);
			// The position is set before the map opens, so "Выбрать" reverse-looks-up the address
			// nearest that point.
			app.Do(AtArbat, "tap btnCoAddress", "tap btnSelect");
			Assert.Contains("#lblMessage \"Новый Арбат, 11\"", app.Screen());
			// "Да" accepts the address found on the map; apartment, floor and doorphone are filled
			// in on the edit page before saving.
			app.Do("tap Да", "type eAppartment 34", "type eFloor 5", "type eDoorphone 34K", "tap btnSave");
			// The checkout label is built from street, house and ", кв. " plus the apartment.
			Assert.Contains("#lblCoAddressName \"Новый Арбат, 11, кв. 34\"", app.Screen());
			// Assert.Single also proves the save wrote exactly one row.
			Address saved = Assert.Single(app.Invoke(() => DatabaseHelper.GetAddressList()));
			Assert.Equal(("Москва", "Новый Арбат", "11", "34", "5", "34K"), (saved.City, saved.Street, saved.Home, saved.Apartment, saved.Floor, saved.Doorphone));
			// A StreetId shows the map address was matched to a street of the street list, not
			// just stored as text.
			Assert.NotNull(saved.StreetId);

			// the saved address on the list page; a long press offers "Удалить"
			app.Do("tap btnCoAddress", "tap btnList");
			// A list row is its index in brackets, then city, street, house and apartment; after
			// the "|" come floor and doorphone.
			Assert.Matches(@"\[0\] Москва, Новый Арбат, 11, 34 \|.* Этаж: 5 / Домофон: 34K", app.Screen());
			// The long press picks the row by its visible text.
			app.Do("long Новый Арбат");
			Assert.StartsWith("PopupMenuDialog", app.Screen());
			Assert.Contains("TOAST: Адрес \"Новый Арбат, 11, кв. 34\" удален.", app.Do("tap btnRemove"));
			Assert.Contains("#lblEmptyList \"Список адресов пуст\"", app.Screen());
			// The storage is checked, not only the list, so the delete must reach the database.
			Assert.Empty(app.Invoke(() => DatabaseHelper.GetAddressList()));
		}

		[Fact]
		public void NewAddressNeedsAStreetOfTheCityAndAHouse()
		{
			using var app = Start();
			// no local streets: the street list downloads them
			app.Invoke(() => DatabaseHelper.SaveStreetList(new List<Street>()));
			// The count is taken here so the later assert measures one new call, whatever startup
			// already made.
			int downloads = app.Server.Api.Calls("getStreetList");
			OpenCheckout(app, "ПИЦЦА", 0);
			app.Do("tap btnCoAddress", "tap btnNew");
			// Saving is refused while no street is chosen, before the house is checked.
			Assert.Contains("TOAST: Необходимо выбрать улицу", app.Do("tap btnSave"));

			app.Do("tap btnStreet");
			// Exactly one more getStreetList call, made when the street page opened.
			Assert.Equal(downloads + 1, app.Server.Api.Calls("getStreetList"));
			string all = app.Screen();
			Assert.Contains("Тверская улица", all);
			// The list holds only the current city's streets: a St Petersburg street is missing
			// while Moscow is chosen.
			Assert.DoesNotContain("Невский проспект", all);
			// a row of the list as downloaded, before any search
			app.Do("item lvStreet 1");
			Assert.Contains("#lblStreet \"Арбат\"", app.Screen());
			// a city of one street takes it; back in a city of many, its street is to be chosen again
			app.Do("tap btnCity", "tap Химки");
			Assert.Contains("#lblStreet \"Ленинградская улица\"", app.Screen());
			app.Do("tap btnCity", "tap Москва");
			// Switching back to a city of many streets clears the street, so saving is refused
			// again.
			Assert.Contains("TOAST: Необходимо выбрать улицу", app.Do("tap btnSave"));

			// "арб" matches "Арбат" and "Новый Арбат" anywhere in the name, regardless of letter
			// case. The filtered rows are renumbered from 0.
			app.Do("tap btnStreet", "type eSearch арб");
			string found = app.Screen();
			Assert.Contains("[0] Арбат", found);
			Assert.Contains("[1] Новый Арбат", found);
			Assert.DoesNotContain("Тверская", found);
			app.Do("item lvStreet 0");
			Assert.Contains("#lblStreet \"Арбат\"", app.Screen());
			// The house check comes after the street check.
			Assert.Contains("TOAST: Необходимо ввести № дома", app.Do("tap btnSave"));
			// None of the refused saves stored an address.
			Assert.Empty(app.Invoke(() => DatabaseHelper.GetAddressList()));

			// a map point far from every known house: the stand-in's message, then the new address page
			app.Do("location 0 0", "tap btnMaps", "tap btnSelect");
			Assert.Contains("Мы не нашли адрес рядом с вами", app.Screen());
			app.Do("tap OK");
			// After OK the page is in new-address mode, shown by the "Новый" button being checked.
			Assert.Contains("#btnNew \"Новый\" (checked)", app.Screen());
		}

		[Fact]
		public void PickupPointsAreSortedByAvailabilityThenDistanceAndARefusedOneSaysWhy()
		{
			using var app = Start();
			// the lemonade is stopped at the Arbat cafe (stoplist.json)
			AddToBasket(app, "НАПИТКИ", 1);
			OpenCheckout(app, "ПИЦЦА", 0);
			// From St Petersburg both Moscow cafes are over 600 km away.
			app.Do(AtNevsky, "tap btnCoSelfService", "tap btnCoTerminal");
			// Distances use a comma decimal and km. Tverskaya is listed first here both because it
			// is nearer and because it has every basket item.
			Assert.Matches(@"\[0\] Пример кафе на Тверской .*\| 632,1 км[^\n]*\n\s*\[1\] Пример кафе на Арбате .*\| 632,8 км", app.Screen());
			app.Do("item lvTerminal 0");
			// Choosing a point farther than 20 km from the user gives this warning.
			Assert.Contains("не более 20 км от Вашего местоположения", app.Screen());

			// nearer the Arbat cafe, yet it comes second: it lacks the lemonade
			app.Do("tap OK", AtArbat);
			// Under 1 km the distance is shown in metres (279 м). Arbat is nearer but still
			// second, because availability is sorted before distance.
			Assert.Matches(@"\[0\] Пример кафе на Тверской .*\| 1,6 км[^\n]*\n\s*\[1\] Пример кафе на Арбате .*\| 279 м", app.Screen());
			app.Do("item lvTerminal 1");
			// The doubled backslash asserts a literal "\n" in the screen text, followed by the
			// missing product's name.
			Assert.Contains("недоступны в данном кафе: \\nЛимонад", app.Screen());

			// picked on the map: the marker's info window, "Выбрать", the confirmation
			app.Do("tap OK", "tap btnMaps", "tap Пример кафе на Тверской", "tap btnSelect");
			Assert.Contains("Вы хотите забрать заказ на точке Пример кафе на Тверской (Москва, Тверская улица, 10)?", app.Screen());
			app.Do("tap Да");
			Assert.Contains("#lblCoTerminalName \"Москва, Тверская улица, 10\"", app.Screen());
		}

		[Fact]
		public void AboutShowsTheOrganisationItsActionsOpenOtherAppsAndTheMapOnlyShows()
		{
			using var app = Start();
			// The "Контакты" tab is the about page.
			app.Do("tab Контакты");
			string screen = app.Screen();
			Assert.Contains("#lblDescription \"Пример кафе: пицца, супы и десерты с доставкой и самовывозом\"", screen);
			Assert.Contains("#lblPhone \"+7 (495) 000-00-00, +7 (812) 000-00-00\"", screen);
			Assert.Contains("#lblEmail \"hello@lanviza.example, feedback@lanviza.example\"", screen);
			Assert.Contains("#lblAddress \"Москва, Тверская улица, 10\"", screen);

			// One Do gathers every intent printed by the chain. "feedback@" picks the second
			// address offered after tapping vEmail.
			string intents = app.Do("tap vEmail", "tap feedback@", "tap vWww", "tap vAddress", "tap vShare", "tap imgTelegram", "tap vPrivacyPolicy");
			Assert.Contains("INTENT: android.intent.action.VIEW mailto:feedback@lanviza.example", intents);
			// Carriage returns are dropped so the "\n" matches on any platform. The trailing
			// newline makes the site URL match only when nothing else follows it on the line.
			Assert.Contains("INTENT: android.intent.action.VIEW https://lanviza.example\n", intents.Replace("\r", ""));
			// The address is sent as a geo query on 0,0.
			Assert.Contains("INTENT: android.intent.action.VIEW geo:0,0?q=Москва, Тверская улица, 10", intents);
			Assert.Contains("INTENT: android.intent.action.SEND https://play.google.com/store/apps/details?id=", intents);
			Assert.Contains("INTENT: android.intent.action.VIEW https://t.me/lanviza_cafe", intents);
			Assert.Contains("INTENT: android.intent.action.VIEW https://lanviza.example/privacy", intents);

			// "На карте": every point of every region on the map, nothing to pick
			app.Do("tap btnMaps");
			screen = app.Screen();
			Assert.StartsWith("TabHostForm > AboutActivityGroup > TerminalListForm", screen);
			// A St Petersburg point appears although Moscow was chosen as region, so the map
			// covers every region.
			Assert.Contains("MarkerView \"Пример кафе на Невском\"", screen);
			app.Do("tap Пример кафе на Арбате");
			screen = app.Screen();
			Assert.Contains("10:00 - 22:00", screen);
			// The info window offers no btnSelect, so nothing can be picked.
			Assert.DoesNotContain("btnSelect", screen);
			app.Do("tap btnBack");
			// Back returns to the about page inside the same tab group.
			Assert.StartsWith("TabHostForm > AboutActivityGroup > AboutForm", app.Screen());
		}

		[Fact]
		public void AboutWebTabLoadsTheConfiguredPage()
		{
			using var app = Start();
			// "tab 5" chooses the tab by position rather than by title.
			app.Do("tab 5");
			string screen = app.Screen();
			Assert.StartsWith("TabHostForm > AboutWebForm", screen);
			Assert.Contains("WebView #wvMain https://lanviza.example/about", screen);
		}

		[Fact]
		public async Task BookingChecksNameAndPhoneAndTheStandInRefusesAClosedTime()
		{
			var log = new StringWriter();
			// Synchronized wraps the log so writes made by concurrent server requests can't
			// interleave.
			using var app = Start(server: await ApiServer.StandIn.StartAsync(log: TextWriter.Synchronized(log)));
			app.Do("tab Профиль", "tap Забронировать стол");
			Assert.StartsWith("BookTableForm", app.Screen());
			// The checks run in order: name, then phone, then place.
			Assert.Contains("TOAST: Необходимо ввести имя получателя", app.Do("tap btnBook"));
			// Typing an empty phone clears the field.
			Assert.Contains("TOAST: Необходимо ввести телефон получателя", app.Do("type eName Иван", "type ePhone ", "tap btnBook"));
			Assert.Contains("TOAST: Необходимо выбрать ресторан", app.Do("type ePhone +79001234567", "tap btnBook"));

			// the place from the pickup points in booking mode (every bookable point of the region, none refused)
			app.Do("tap btnTerminal");
			string points = app.Screen();
			// Booking reuses the pickup point list; its back button reads "ГДЕ".
			Assert.StartsWith("TerminalListForm", points);
			Assert.Contains("#btnBack \"ГДЕ\"", points);
			app.Do("tap Пример кафе на Арбате", "tap Да");
			Assert.Contains("#lblTerminalName \"Москва, Арбат, 25\"", app.Screen());
			// Time 0:00 on the default date is refused by a toast.
			Assert.Contains("TOAST: Указано некорректное время", app.Do("tap btnTime", "type TimePicker 0:00", "tap buttonOk", "tap btnBook"));

			// tomorrow 23:30: the cafe (10:00 - 22:00) is closed, the stand-in says so
			string tomorrow = DateTime.Today.AddDays(1).ToString("dd.MM.yyyy");
			app.Do("tap btnDate", "type DatePicker " + tomorrow, "tap buttonOk", "tap btnTime", "type TimePicker 23:30", "tap buttonOk", "tap btnPlus", "type eTable 5", "type eComment У окна", "tap btnBook");
			Assert.Contains("#lblMessage \"В это время точка «Пример кафе на Арбате» не работает\"", app.Screen());
			// A refused booking writes no BOOKING line to the log.
			Assert.DoesNotContain("BOOKING", log.ToString());

			app.Do("tap OK", "tap btnTime", "type TimePicker 19:00", "tap buttonOk", "tap btnBook");
			Assert.Contains($"Стол на 2 чел. забронирован на {tomorrow} 19:00 в «Пример кафе на Арбате»", app.Screen());
			// The log line shows what was sent: point, date, time, party size, name, phone, table
			// and comment.
			Assert.Contains($"BOOKING at «Пример кафе на Арбате» {tomorrow} 19:00 for 2 by Иван +79001234567 table 5: У окна", log.ToString());
			app.Do("tap OK");
			// After the success dialog the app returns to the menu.
			Assert.StartsWith("TabHostForm > MenuActivityGroup > MenuForm", app.Screen());
		}

		[Fact]
		public void ContactsAndNewsOpenFromTheProfileMenu()
		{
			using var app = Start();
			app.Do("tab Профиль", "tap Контакты");
			string screen = app.Screen();
			Assert.StartsWith("ContactListForm", screen);
			// Contact rows are a point name and its phone.
			Assert.Contains("[1] Пример кафе на Арбате | +74950000002", screen);
			app.Do("item lvContact 1");
			Assert.StartsWith("PopupOpenContactDialog", app.Screen());
			Assert.Contains("INTENT: android.intent.action.VIEW geo:0,0?q=Москва, Арбат, 25", app.Do("tap btnMaps"));
			// The dialog closed after the map tap, so the row is opened again before the phone
			// tap.
			Assert.Contains("INTENT: android.intent.action.VIEW tel:+74950000002", app.Do("item lvContact 1", "tap btnPhone"));
			app.Do("tap btnBack");

			app.Do("tap Новости и акции");
			screen = app.Screen();
			Assert.StartsWith("TabHostForm > MenuActivityGroup > NewsListForm", screen);
			Assert.Contains("[1] Новое весеннее меню | 15.04.2025", screen);
			// A news row opens its link outside the app.
			Assert.Contains("INTENT: android.intent.action.VIEW https://lanviza.example/news/spring", app.Do("item lvProduct 1"));
			// the news images are downloaded and kept
			Assert.True(app.Invoke(() => DatabaseHelper.CheckPhoto("news", new Guid("b4000000-0000-0000-0000-000000000002"))));
			app.Do("tap btnBack");
			Assert.StartsWith("TabHostForm > MenuActivityGroup > MenuForm", app.Screen());
		}

		[Fact]
		public async Task OrderTypeDeliveryChecksTheAddressWithTheRestaurants()
		{
			// the order type chosen first (OrderTypeRequired); the Tverskaya cafe no longer delivers to Khimki
			string data = CopyData();
			Edit(data, "config", config => config["OrderTypeRequired"] = true);
			// The second city id is removed from the first terminal's delivery list.
			Edit(data, "terminals", terminals => terminals[0]["DeliveryCityIdList"].AsArray().RemoveAt(1));
			try
			{
				using var app = Start(server: await ApiServer.StandIn.StartAsync(dataDir: data, log: TextWriter.Null));
				// Baseline count, so the check below sees at least one new call.
				int checks = app.Server.Api.Calls("checkCreateOrder");
				// With OrderTypeRequired set, the menu tab asks for the order type before anything
				// else.
				app.Do("tab Меню", "tap form_ordertype_deliveryitembtn", "tap btnNew", "tap btnCity", "tap Химки", "tap btnStreet", "item lvStreet 0", "type eHome 1", "tap btnSave");
				string screen = app.Screen();
				Assert.Contains("#lblMessage \"Доставка по данному адресу не осуществляется\"", screen);
				// The delivery address was checked with the server through checkCreateOrder.
				Assert.True(app.Server.Api.Calls("checkCreateOrder") > checks);
				// A refused delivery address is not saved.
				Assert.Empty(app.Invoke(() => DatabaseHelper.GetAddressList()));

				app.Do("tap OK", "tap btnCity", "tap Москва", "tap btnStreet", "item lvStreet 0", "type eHome 10", "tap btnSave");
				// A Moscow address is accepted, and the order type becomes "Доставка".
				Assert.Contains("#btnOrderType \"Доставка\"", app.Screen());
				Address saved = Assert.Single(app.Invoke(() => DatabaseHelper.GetAddressList()));
				Assert.Equal(("Москва", "Тверская улица", "10"), (saved.City, saved.Street, saved.Home));
			}
			finally
			{
				// Deletes the copied data folder, including when an assert has failed.
				Directory.Delete(data, true);
			}
		}

		[Fact]
		public async Task AgreementIsAskedAgainOnlyWhenItsTextChanges()
		{
			// config downloaded at each start
			string data = CopyData();
			// A gap of 0 makes the config download at every start.
			Edit(data, "config", config => config["ConfigDownloadGap"] = 0);
			try
			{
				using var first = Start(server: await ApiServer.StandIn.StartAsync(dataDir: data, log: TextWriter.Null));
				Assert.StartsWith("TabHostForm", first.Screen());
				Assert.Equal("Оформляя заказ, вы соглашаетесь с условиями обработки персональных данных.", first.Invoke(() => AppSettings.UserAgreement));
				// Quit stops only the app; its data folder and the server stay for the second
				// start.
				first.Quit();

				Edit(data, "config", config => config["UserAgreement"] = "Новые условия обработки данных");
				// toTabs false keeps the dialog from being accepted automatically. The second
				// start reuses the first's data folder and server.
				using var second = Start(toTabs: false, dataDir: first.DataDir, server: first.Server);
				string screen = second.Screen();
				Assert.StartsWith("PopupUserAgreementDialog", screen);
				Assert.Contains("#lblMessage \"Новые условия обработки данных\"", screen);
				second.Do("tap btnAccept");
				Assert.StartsWith("TabHostForm", second.Screen());
				// Accepting the new text stores it, so the next start won't ask again unless the
				// text changes.
				Assert.Equal("Новые условия обработки данных", second.Invoke(() => AppSettings.UserAgreement));
			}
			finally
			{
				Directory.Delete(data, true);
			}
		}

		/// <summary>A copy of the stand-in's data folder, to change for one test.</summary>
		internal static string CopyData()
		{
			// A fresh temporary folder whose name starts with "lanviza-data-".
			string data = Directory.CreateTempSubdirectory("lanviza-data-").FullName;
			// Only the top-level files of the build's data folder are copied; subfolders are not.
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
				File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
			return data;
		}

		/// <summary>
		/// Parses name.json from dataDir and passes the node to change, which must edit it in place
		/// because the root itself can't be replaced. The result is written back as compact JSON.
		/// </summary>
		internal static void Edit(string dataDir, string name, Action<JsonNode> change)
		{
			string file = Path.Combine(dataDir, name + ".json");
			JsonNode node = JsonNode.Parse(File.ReadAllText(file));
			change(node);
			File.WriteAllText(file, node.ToJsonString());
			// The write time is set a second ahead, so it is later than any earlier write to the
			// same file.
			File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddSeconds(1));
		}

		/// <summary>The app on its tabs; the Launcher lets it settle 1 s after each act (its background timers keep it from going idle)</summary>
		static AppSession Start(bool toTabs = true, string dataDir = null, ApiServer.StandIn.Handle server = null)
		{
			AppSession app = AppSession.Start(toTabs, dataDir, server);
			// One second instead of waiting for idle, which the background timers never allow.
			app.Driver.SettleSeconds = 1;
			return app;
		}

		/// <summary>Puts row ROW of the menu group GROUP into the basket (its card's "В КОРЗИНУ").</summary>
		static void AddToBasket(AppSession app, string group, int row)
		{
			// "back" leaves the product card so the next step starts from the list.
			app.Do("tab Меню", "tap " + group, $"item lvProduct {row}", "tap В КОРЗИНУ", "back");
		}

		/// <summary>Adds a product and opens the checkout from the basket.</summary>
		static void OpenCheckout(AppSession app, string group, int row)
		{
			// The product is added first, because the basket's order button needs a basket that
			// isn't empty.
			AddToBasket(app, group, row);
			app.Do("tab Корзина", "tap btnOrder");
			Assert.StartsWith("OrderCheckoutForm", app.Screen());
		}
	}
}
