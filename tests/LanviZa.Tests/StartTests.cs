using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Android.Host;
using Android.Widget;
using Xunit;

namespace LanviZa.Tests
{
	public class StartTests
	{
		/// <summary>The reference lists StartForm and TabHostForm's background load download, each with its revision</summary>
		static readonly string[] Lists = { "getCityList", "getNomenclature", "getTerminalList", "getActionList", "getOrganizationInfo", "getPaymentTypeList", "getStopList", "getStreetList" };

		[Fact]
		public void StartDownloadsTheMenuAndOpensTheTabs()
		{
			// With toTabs false the session stops before the tabs, so the first screen is the
			// region choice popup.
			using var app = AppSession.Start(toTabs: false);
			string screen = app.Screen();
			Assert.StartsWith("PopupMenuListDialog", screen);
			Assert.Contains("Москва и область", screen);
			// Choosing a region leads to the user agreement popup; accepting it opens TabHostForm.
			app.Do("tap Санкт-Петербург", "wait 20");
			Assert.StartsWith("PopupUserAgreementDialog", app.Screen());
			app.Do("tap btnAccept", "wait 10");

			// each tab of the config's TabList starts its activity (group), its indicator shows its title
			(string Title, string Chain, string Shows)[] tabs =
			{
				("Домой", "LoyalityForm", "Скидка 10% на первый заказ"),
				("Меню", "GroupListActivityGroup > GroupListForm", "ПИЦЦА"),
				("Профиль", "MenuActivityGroup > MenuForm", "Мои заказы"),
				("Корзина", "BasketForm", "Корзина пуста"),
				("Контакты", "AboutActivityGroup > AboutForm", "Пример кафе: пицца, супы и десерты"),
			};
			foreach (var tab in tabs)
			{
				app.Do("tab " + tab.Title);
				screen = app.Screen();
				// Stripping "\r" lets the "\n" mark the end of the activity chain line, so
				// "TabHostForm > BasketForm" cannot match a longer chain.
				Assert.StartsWith("TabHostForm > " + tab.Chain + "\n", screen.Replace("\r", ""));
				Assert.Contains(tab.Shows, screen);
				Assert.Contains($"#textView1 \"{tab.Title}\"", screen);
			}
			app.Do("tab Меню");
			Assert.Contains("#btnRegion \"Санкт-Петербург\"", app.Screen());
			// Invoke evaluates the lambda in the running app and returns its value.
			Assert.Equal("Санкт-Петербург", app.Invoke(() => AppSettings.Region));
			// Both sides are ordered, so only the set of group names must match between
			// nomenclature.json and the stored groups.
			Assert.Equal(Data("nomenclature")["GroupList"].AsArray().Select(x => (string)x["Name"]).Order(), app.Invoke(() => DatabaseHelper.GetGroupList()).Select(x => x.Name).Order());
			// On a first start, every list in Lists is downloaded exactly once.
			foreach (string list in Lists)
				Assert.True(app.Server.Api.Calls(list) == 1, list);
		}

		[Fact]
		public async Task NextStartsDownloadOnlyWhatTheRevisionsChanged()
		{
			// config downloaded at each start (no gap), so each start compares the revisions
			string data = CopyData(config => config["ConfigDownloadGap"] = 0);
			try
			{
				using var first = AppSession.Start(server: await ApiServer.StandIn.StartAsync(dataDir: data, log: TextWriter.Null));
				var api = first.Server.Api;
				// Puts one product in the basket, so the second start can show a count of 1.
				first.Do("tab Меню", "tap ПИЦЦА", "item lvProduct 0", "tap В КОРЗИНУ");
				first.Quit();
				// Baseline download counts after the first run; later runs compare against this
				// array.
				int[] downloads = Lists.Select(api.Calls).ToArray();

				// unchanged revisions: the stored data, no download, the basket kept, no migration rerun
				using var second = AppSession.Start(dataDir: first.DataDir, server: first.Server);
				string screen = second.Screen();
				Assert.StartsWith("TabHostForm > LoyalityForm", screen);
				Assert.Contains("#textViewCount \"1\"", screen);
				// One getConfig call per start, for two starts.
				Assert.Equal(2, api.Calls("getConfig"));
				Assert.Equal(downloads, Lists.Select(api.Calls).ToArray());
				Assert.True(string.IsNullOrEmpty(second.Invoke(() => AppSettings.OwnerPhone)));
				Assert.Equal(3, second.Invoke(() => AppSettings.GetConfigExternal().OrderTypeListAvailable.Count));   // the downloaded list replaces the default
				second.Quit();

				// a new menu: only the menu is downloaded, and the basket of the old menu is cleared
				Edit(data, "nomenclature", menu => menu["GroupList"][0]["Name"] = "Пицца и пироги");
				using var third = AppSession.Start(dataDir: first.DataDir, server: first.Server);
				Assert.DoesNotContain("#textViewCount", third.Screen());
				third.Do("tab Меню");
				Assert.Contains("ПИЦЦА И ПИРОГИ", third.Screen());
				// Only getNomenclature rises by one; every other count must stay at the baseline.
				downloads[Array.IndexOf(Lists, "getNomenclature")]++;
				Assert.Equal(downloads, Lists.Select(api.Calls).ToArray());
			}
			finally
			{
				Directory.Delete(data, true);
			}
		}

		[Fact]
		public async Task StartErrorsShowTheirMessageAndRetryLoadsAgain()
		{
			string data = CopyData(config =>
			{
				config["ConfigDownloadGap"] = 0;
				config["IsLockAppTask"] = true;
				config["LockAppText"] = "Приложение закрыто на технические работы";
			});
			// The server is started and then stopped at once to get an address where nothing
			// answers.
			var down = await ApiServer.StandIn.StartAsync(dataDir: data, log: TextWriter.Null);
			await down.StopAsync();
			// Stays null until a server runs again, so finally disposes only a started one.
			ApiServer.StandIn.Handle server = null;
			try
			{
				// the server unreachable: StartForm stays with its version and "Загрузка меню" under the retry popup
				using var app = AppSession.Start(toTabs: false, server: down);
				string screen = app.Screen();
				Assert.StartsWith("PopupSimpleDialog", screen);
				Assert.Contains("\"Запуск приложения\"", screen);
				Assert.Contains("Проверьте подключение к интернету", screen);
				Assert.Equal(new[] { "Версия " + AndroidHost.VersionName, "Загрузка меню" }, app.Invoke(() =>
				{
					var start = AndroidHost.Activities.OfType<StartForm>().Single();
					return new[] { start.FindViewById<TextView>(Resource.Id.lblVersion).Text, start.FindViewById<TextView>(Resource.Id.lblDescription).Text };
				}));

				// the server back with a locked config: the lock text, and "Повторить" goes no further
				server = await ApiServer.StandIn.StartAsync(down.Address, data, log: TextWriter.Null);
				// Two taps show that each retry fetches the config again and stays on the lock
				// popup.
				for (int i = 0; i < 2; i++)
				{
					app.Do("tap Повторить", "wait 20");
					screen = app.Screen();
					Assert.StartsWith("PopupSimpleDialog", screen);
					Assert.Contains("\"Приложение закрыто на технические работы\"", screen);
				}
				// Exactly 2 calls, one per retry tap.
				Assert.Equal(2, server.Api.Calls("getConfig"));
				// While locked, no list is downloaded.
				Assert.All(Lists, list => Assert.Equal(0, server.Api.Calls(list)));

				// unlocked: "Повторить" loads the app
				Edit(data, "config", config => config["IsLockAppTask"] = false);
				app.Do("tap Повторить", "wait 20");
				Assert.StartsWith("PopupMenuListDialog", app.Screen());
			}
			finally
			{
				if (server != null)
					await server.DisposeAsync();
				Directory.Delete(data, true);
			}
		}

		static readonly string DataDir = Path.Combine(AppContext.BaseDirectory, "data");

		static JsonNode Data(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, name + ".json")));

		/// <summary>A copy of the API stand-in's data with its config changed</summary>
		static string CopyData(Action<JsonNode> config)
		{
			// A fresh temporary directory per test keeps edits out of the shared DataDir.
			string dir = Directory.CreateTempSubdirectory("lanviza-api-").FullName;
			foreach (string file in Directory.GetFiles(DataDir))
				File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
			Edit(dir, "config", config);
			return dir;
		}

		static void Edit(string dir, string name, Action<JsonNode> change)
		{
			string path = Path.Combine(dir, name + ".json");
			JsonNode node = JsonNode.Parse(File.ReadAllText(path));
			change(node);
			// Overwrites the file with the changed node in compact JSON.
			File.WriteAllText(path, node.ToJsonString());
		}
	}
}
