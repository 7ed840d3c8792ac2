using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace LanviZa.Tests
{
	/// <summary>Menu, order type, restaurants, search, product card and photo, product filter, promotions, basket; the rules they rest on.</summary>
	public class MenuBasketTests
	{
		/// <summary>
		/// The app on the stand-in with values of the app's config changed ("NAME", "JSON"); the promotion slider does not turn
		/// by itself (its 5 s timer would keep the app busy, so every line would wait the Launcher's whole settle time).
		/// </summary>
		static AppSession Start(params (string Name, string Json)[] config)
		{
			var server = ApiServer.StandIn.StartAsync(log: TextWriter.Null).GetAwaiter().GetResult();
			// This is set before the caller's values, so a caller that passes
			// MarketingActionSlideInterval overrides the 0.
			server.Api.Configure("config.MarketingActionSlideInterval", JsonNode.Parse("0"));
			// Each Json must be valid JSON text, or JsonNode.Parse throws; ("OrderTypeRequired",
			// "true") sets config.OrderTypeRequired to the boolean true.
			foreach ((string name, string json) in config)
				server.Api.Configure("config." + name, JsonNode.Parse(json));
			return AppSession.Start(server: server);
		}

		/// <summary>Switches the menu to the stand-in's second restaurant, "Кофейня".</summary>
		static void ToCoffeeShop(AppSession app) => app.Do("tab Меню", "tap btnDepartment", "item lvDepartment 1", "wait 3");

		[Fact]
		public void MenuProductListAndCardWithModifiersGiveTheBasketSum()
		{
			using var app = Start();
			// The tab step's output and the screen dump are joined, so the group name and the
			// promotion can be found in either one.
			string menu = app.Do("tab Меню") + app.Screen();
			Assert.Contains("#lblName \"ПИЦЦА\"", menu);
			Assert.Contains("Чизкейк в подарок", menu);

			Assert.Contains("TOAST: Пицца Маргарита добавлен в корзину", app.Do("tap ПИЦЦА", "tap btnPrice"));
			Assert.Contains("#textViewCount \"1\"", app.Screen());

			// the card: swipe, paid radio and check modifiers, the photo zoom
			app.Do("item lvProduct 0", "item vPager 1");
			Assert.Contains("[1]* Пицца Пепперони", app.Screen());
			app.Do("item vPager 0", "tap rb 1", "tap chk");
			// The card total is 590 for the pizza plus 90 for the paid crust and 70 for the extra
			// cheese: 590 + 160 = 750.
			Assert.Contains("Сырный бортик | 90 ₽ | ДОБАВКИ | Двойной сыр | 70 ₽ | 750 ₽ | 590 + 160", app.Screen());
			app.Do("tap imgPhoto");
			Assert.StartsWith("PhotoZoomActivity", app.Screen());
			app.Do("tap form_photo_fullscreen_image");
			Assert.Contains("TOAST: Пицца Маргарита в корзине", app.Do("tap В КОРЗИНУ"));

			// totals from the stand-in's loyalty calculation: 590 + 750, delivery below 1500
			app.Do("tab Корзина", "wait 5");
			string basket = app.Screen();
			Assert.Contains("Пицца Маргарита | Бортик: Классический бортик | 590 | ₽ | - | 1 ШТ", basket);
			Assert.Contains("Пицца Маргарита | Бортик: Сырный бортик, Двойной сыр | 750 | ₽ | - | 1 ШТ", basket);
			// 590 + 750 = 1340, which is below 1500, so the 199 delivery charge applies: 1340 +
			// 199 = 1539.
			Assert.Contains("Сумма заказа | 1340 ₽ | Стоимость доставки | 199 ₽ | ИТОГО К ОПЛАТЕ | 1539 ₽", basket);
			Assert.DoesNotContain("недоступно", basket);
		}

		[Fact]
		public void SearchFindsDishesByNameAndDescriptionAndOpensTheirCard()
		{
			using var app = Start();
			app.Do("tab Меню", "tap btnSearch", "type eSearch п");
			// A one-letter query shows the prompt instead of results.
			Assert.Contains("Определите условия поиска", app.Screen());

			app.Do("type eSearch пицц");
			string found = app.Screen();
			Assert.Contains("Пицца Маргарита", found);
			Assert.Contains("Пицца Пепперони", found);
			Assert.DoesNotContain("Борщ", found);

			// "сметан" appears only in the borscht's description, so finding it shows the search
			// also covers descriptions.
			app.Do("type eSearch сметан");
			Assert.Contains("Борщ | Со сметаной", app.Screen());
			Assert.Contains("TOAST: Борщ добавлен в корзину", app.Do("tap btnPrice"));
			app.Do("item lvProduct 0");
			// The per-100 g values times 3.5 for the 350 g portion give the portion column: 60 →
			// 210, 2 → 7, 3 → 10.5, 6 → 21.
			Assert.Contains("[0]* Борщ | Вес 350 г | Со сметаной и чесночными пампушками | кКал | Белки | Жиры | Углеводы | Порция | 210 | 7 | 10.5 | 21 | 100г | 60 | 2 | 3 | 6 | 350 ₽", app.Screen());
		}

		[Fact]
		public void OrderTypeChoiceAsksBeforeClearingTheBasketAndComesBackToTheMenu()
		{
			using var app = Start(("OrderTypeRequired", "true"));

			app.Do("tab Меню");
			Assert.Contains("OrderTypeForm", app.Screen());
			app.Do("tap С СОБОЙ", "item lvTerminal 1", "tap btnOk");
			Assert.Contains("#btnOrderType \"С собой\"", app.Screen());
			Assert.DoesNotContain("OrderTypeForm", app.Screen());

			// Adding a soup first makes the switch to "В ЗАЛЕ" ask before clearing the basket.
			app.Do("tap СУПЫ", "tap btnPrice", "back", "tap btnOrderType", "tap В ЗАЛЕ");
			Assert.Contains("корзина будет очищена", app.Screen());
			app.Do("tap btnCancel");
			Assert.Contains("#textViewCount \"1\"", app.Screen());

			// This time the warning is confirmed, so the basket is emptied, and the missing count
			// badge proves it.
			app.Do("tap В ЗАЛЕ", "tap btnOk", "item lvTerminal 0", "tap btnOk");
			string menu = app.Screen();
			Assert.Contains("#btnOrderType \"В зале\"", menu);
			Assert.DoesNotContain("textViewCount", menu);
		}

		[Fact]
		public void RestaurantChangeShowsItsGroupsAfterClearingTheBasket()
		{
			using var app = Start();
			app.Do("tab Меню", "tap ПИЦЦА", "tap btnPrice", "back", "tap btnDepartment", "item lvDepartment 1");
			Assert.Contains("При смене заведения корзина будет очищена", app.Screen());
			// The wait gives the menu time to reload the second restaurant's groups.
			app.Do("tap btnOk", "wait 3");
			string menu = app.Screen();
			Assert.Contains("#lblName \"КОФЕ\"", menu);
			Assert.DoesNotContain("ПИЦЦА", menu);
			Assert.DoesNotContain("textViewCount", menu);

			// a group of links: its popup cancelled, the menu still opens groups
			app.Do("tap МЫ В СОЦСЕТЯХ");
			Assert.Contains("Открыть ссылку?", app.Screen());
			app.Do("back", "tap КОФЕ");
			Assert.Contains("Капучино | Эспрессо и молочная пена", app.Screen());
		}

		[Fact]
		public void PromotionAddsItsProductsAndOpensTheCardOfOneWithModifiers()
		{
			using var app = Start();
			ToCoffeeShop(app);
			app.Do("tap vAction");
			Assert.Contains("[0]* Кофе с круассаном", app.Screen());
			Assert.Contains("TOAST: Круассан добавлен в корзину", app.Do("tap btnPrice 0"));
			// The second price button opens the coffee's card instead of adding it, because its
			// required size has no default.
			app.Do("tap btnPrice 1");
			Assert.Contains("[0]* Капучино", app.Screen());
		}

		[Fact]
		public void BasketCountsChangeDeletePromoCodeClearAndSurviveARestart()
		{
			using var app = Start();
			app.Do("tab Меню", "tap ПИЦЦА", "tap btnPrice", "back", "tap СУПЫ", "tap btnPrice", "tab Корзина", "wait 3");
			// The plus raises the pizza to 2, and the minus on the single soup removes it: 590 × 2
			// = 1180.
			app.Do("tap btnPlus 0", "tap btnMinus 1", "wait 3");
			string basket = app.Screen();
			Assert.Contains("Пицца Маргарита | Бортик: Классический бортик | 1180 | ₽ | - | 2 ШТ", basket);
			Assert.DoesNotContain("Борщ", basket);

			app.Do("item lvBasket 0", "tap btnPlus");
			Assert.Contains("TOAST: Изменения сохранены", app.Do("tap СОХРАНИТЬ", "wait 3"));
			// One more from the card gives 590 × 3 = 1770.
			Assert.Contains("1770 | ₽ | - | 3 ШТ", app.Screen());

			app.Quit();
			// The new session reuses the first one's data directory and server, so the basket has
			// to come back from the stored data.
			using var again = AppSession.Start(dataDir: app.DataDir, server: app.Server);
			again.Do("tab Корзина", "wait 3");
			Assert.Contains("Пицца Маргарита | Бортик: Классический бортик | 1770 | ₽ | - | 3 ШТ", again.Screen());

			// a promo code (logged-in customers): 10 % off, delivery free from 1500
			const string phone = "+79005557788";
			again.Do("tab Профиль", "tap btnLogin", "type ePhone " + phone, "tap btnNext");
			again.Do("type eCode " + again.Server.Api.GetCode(phone), "wait 5", "type eName Ольга", "tap btnSave", "wait 5");
			again.Do("tab Корзина", "tap btnPromoCode", "type ePromoCode WELCOME10", "tap btnOk", "wait 5");
			// 10 % of 1770 is 177, and 1770 − 177 = 1593; no delivery line appears because the sum
			// is at least 1500.
			Assert.Contains("Сумма заказа | 1770 ₽ | промокод | -177 ₽ | ИТОГО К ОПЛАТЕ | 1593 ₽", again.Screen());

			again.Do("long Маргарита", "tap btnClear");
			Assert.Contains("Корзина пуста", again.Screen());
		}

		[Fact]
		public void FilterShowsTheDishesWithTheTickedTags()
		{
			using var app = Start();
			app.Do("tab Меню", "tap ПИЦЦА", "tap btnFilter");
			string filters = app.Screen();
			Assert.Contains("[0] Вегетарианское", filters);
			Assert.Contains("[1] Острое", filters);
			// Row 1 is "Острое", so only spicy dishes are left after applying.
			app.Do("item lvFilter 1", "tap btnApply");
			string list = app.Screen();
			Assert.Contains("Пицца Пепперони", list);
			Assert.DoesNotContain("Маргарита", list);

			app.Do("tap btnFilter", "tap btnClear");
			Assert.Contains("Пицца Маргарита", app.Screen());
		}

		[Fact]
		public void RequiredModifiersAndCountLimitsHold()
		{
			using var app = Start();
			ToCoffeeShop(app);

			// a required size with no default: the price button opens the card, which refuses until one is picked
			app.Do("tap КОФЕ", "tap btnPrice");
			Assert.Contains("[0]* Капучино", app.Screen());
			app.Do("tap В КОРЗИНУ");
			Assert.Contains("Минимальное количество дополнений в разделе \"ОБЪЁМ\" 1 шт.", app.Screen());
			// After the size is picked, btnPlus 0 adds the syrup shown later in the basket row,
			// which gives the 280 price.
			app.Do("tap btnOk", "tap 350 мл", "tap btnPlus 0");
			Assert.Contains("TOAST: Капучино в корзине", app.Do("tap В КОРЗИНУ"));

			// at most 3 croissants an order, from the list and from the basket
			string added = app.Do("back", "tap ВЫПЕЧКА", "tap btnPrice", "tap btnPrice", "tap btnPrice", "tap btnPrice");
			Assert.Contains("TOAST: Максимальное количество 3 шт", added);
			// Row 1 is the croissant row, after the coffee in row 0.
			Assert.Contains("TOAST: Максимальное количество 3 шт", app.Do("tab Корзина", "wait 3", "tap btnPlus 1"));
			string basket = app.Screen();
			Assert.Contains("Капучино | Объём: 350 мл, Сироп | 280 | ₽ | - | 1 ШТ", basket);
			Assert.Contains("Круассан | Сливочный, из слоёного теста | 360 | ₽ | - | 3 ШТ", basket);
		}

		[Fact]
		public void StopListedDishIsHiddenWhereAllActivePointsStoppedIt()
		{
			using var app = Start();
			// Тирамису is stopped at both points of Moscow, Лимонад at one of them
			app.Do("tab Меню", "tap ДЕСЕРТЫ");
			// Тирамису is stopped at every active point, so it is hidden; Лимонад is stopped at
			// only one, so it stays, and search leaves the stopped dish out as well.
			Assert.DoesNotContain("Тирамису", app.Screen());
			app.Do("back", "tap НАПИТКИ");
			Assert.Contains("Лимонад", app.Screen());
			app.Do("back", "tap btnSearch", "type eSearch тирам");
			Assert.Contains("Список блюд пуст", app.Screen());
		}
	}
}
