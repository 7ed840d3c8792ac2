// Stand-in for the delivery cloud API: the work of its endpoints — reference lists with revisions, order checks from
// its own menu prices, orders with a status that moves on over time, the loyalty calculation, customers with login
// codes, bonuses and cards, table bookings, reviews, push tokens, error reports, and an online-pay billing that stays unpaid.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

/// <summary>
/// Serves the app's endpoints from data files and in-memory state held by the store rather than
/// from a live delivery back end: login codes, orders, cards and payments are printed through the
/// store, order statuses move on by the clock alone, and online payments stay unpaid unless the
/// MarkPaid helper marks them. Handle finds the method, checks the session token, credits bonuses
/// of completed orders, then runs the handler. The public helpers read or change the same state
/// under the store's lock.
/// </summary>
public class Api
{
	// ResultState of the app (AppData.cs), ApiDeliveryWorker.State, Bonus.ErrorCode
	const int Custom = -1, RejectByMinSum = 1, RejectByWorkTime = 2, RejectByZone = 3, RejectByStopList = 4;
	const int New = 0, Cooking = 2, OnWay = 3, Completed = 4;
	const int BonusError = 1, NotAuthorization = 2;

	/// <summary>RevisionType of the app → data file</summary>
	static readonly Dictionary<string, string> Lists = new()
	{
		["CityList"] = "cities", ["StreetList"] = "streets", ["Nomenclature"] = "nomenclature", ["TerminalList"] = "terminals",
		["OrganizationInfo"] = "organization", ["StopList"] = "stoplist", ["PaymentTypeList"] = "paymenttypes",
		["WorkBreakList"] = "workbreaks", ["ActionList"] = "actions", ["DeliveryIntervalList"] = "deliveryintervals"
	};

	readonly Store store;
	readonly Dictionary<string, Func<Call, JsonObject>> handlers;
	readonly Dictionary<string, int> calls = new();
	int brokenSignatures;

	State S => store.S;
	JsonNode Set => store.Settings;

	public Api(Store store)
	{
		this.store = store;
		handlers = new()
		{
			["getToken"] = GetToken,
			["getConfig"] = c => Ok(new JsonObject { ["Config"] = Config() }),
			["getCityList"] = c => Revised("CityList"),
			["getNomenclature"] = c => Revised("Nomenclature"),
			["getTerminalList"] = c => Revised("TerminalList"),
			["getActionList"] = c => Revised("ActionList"),
			["getOrganizationInfo"] = c => Revised("OrganizationInfo"),
			["getDeliveryIntervalList"] = c => Revised("DeliveryIntervalList"),
			["getStopList"] = c => Revised("StopList"),
			["getStreetList"] = c => Revised("StreetList"),
			["getPaymentTypeList"] = c => Revised("PaymentTypeList"),
			["getWorkBreakList"] = c => { JsonObject a = Revised("WorkBreakList"); a["ServerTime"] = DateTime.Now; return a; },
			["checkCreateOrder"] = c => Ok(new JsonObject { ["CheckCreateOrderResult"] = CheckOrder(c.Post?["OrderRequest"], c).Result() }),
			["checkinAndCheckCreateOrder"] = CheckinAndCheckCreateOrder,
			["createOrder"] = CreateOrder,
			["getOrderInfo2"] = GetOrderInfo,
			["getOrderList"] = GetOrderList,
			["checkAddress"] = CheckAddress,
			["getAddressByLocation"] = GetAddressByLocation,
			["bookTable"] = BookTable,
			["getReviewQuestionList"] = c => Ok(new JsonObject { ["ReviewQuestionList"] = store.Data("reviewquestions") }),
			["sendReviewOrder"] = c => Keep(S.OrderReviews, c.Post, $"REVIEW of order {Str(c.Post?["OrderNumber"])} from {Str(c.Post?["Phone"])}: {Str(c.Post?["Rate"])} {Str(c.Post?["Comment"])}"),
			["sendReview"] = c => Keep(S.Reviews, c.Post, $"REVIEW from {Str(c.Post?["Phone"])}: {Str(c.Post?["Rate"])} {Str(c.Post?["Text"])}"),
			["sendError"] = c => Keep(S.Errors, c.Post, $"ERROR REPORT: {Str(c.Post?["Subject"])} | {Str(c.Post?["Code"])}"),
			["updatePushToken"] = UpdatePushToken,
			["getNewsList"] = c => Ok(new JsonObject { ["NewsList"] = store.Data("news") }),
			["getReviewList"] = GetReviewList,
			["getContactList"] = c => Ok(new JsonObject { ["ContactList"] = new JsonArray(store.Data("contacts").AsArray().Where(x => Gid(x["CityId"]) is not Guid id || id == Gid(c.Query["cityId"])).Select(x => x.DeepClone()).ToArray()) }),
			["bonus/getCustomer"] = GetCustomer,
			["bonus/customersUpdate"] = CustomersUpdate,
			["bonus/activation"] = Activation,
			["bonus/checkCode"] = CheckCode,
			["bonus/getTransactionList"] = GetTransactionList,
			["bonus/addCustomerCard"] = AddCustomerCard,
			["bonus/checkinOrder"] = CheckinOrder,
			["onlinepay/register"] = PayRegister,
			["onlinepay/getPaymentInfo"] = PayInfo,
			["onlinepay/cancel"] = PayCancel
		};
	}

	public class Call
	{
		public IQueryCollection Query;
		public JsonNode Post;
		public TokenRec Session;
		public string Host;
	}

	#region Dispatch, answers, signing

	/// <summary>
	/// Refresh runs before each authorised call, so bonuses for completed orders appear only once
	/// some request arrives. An exception in a handler is printed and answered as a generic server
	/// error, while status stays 200.
	/// </summary>
	public JsonObject Handle(string method, IQueryCollection query, JsonNode post, string token, string host, bool onlinePay, out int status)
	{
		status = 200;
		if (!handlers.TryGetValue(method, out Func<Call, JsonObject> handler))
		{
			status = 404;
			return Error("Метод не найден", onlinePay);
		}
		TokenRec session = token != null && S.Tokens.TryGetValue(token, out TokenRec t) && t.Expires > DateTime.Now ? t : null;
		if (session == null && method != "getToken")
		{
			status = 401;
			return new JsonObject { [onlinePay ? "errorCode" : "ErrorCode"] = 9999, [onlinePay ? "displayMessage" : "DisplayMessage"] = "Токен доступа недействителен" };
		}
		calls[method] = calls.GetValueOrDefault(method) + 1;
		Refresh();
		try
		{
			return handler(new Call { Query = query, Post = post, Session = session, Host = host });
		}
		catch (Exception ex)
		{
			store.Print($"FAIL {method}: {ex.Message}");
			return Error("Ошибка сервера", onlinePay);
		}
	}

	public static JsonObject Error(string message, bool onlinePay = false) =>
		new() { [onlinePay ? "errorCode" : "ErrorCode"] = 1, [onlinePay ? "displayMessage" : "DisplayMessage"] = message };

	static JsonObject Ok(JsonObject answer = null)
	{
		answer ??= new JsonObject();
		answer["ErrorCode"] = 0;
		return answer;
	}

	JsonObject Revised(string list) =>
		Ok(new JsonObject { [list] = store.Data(Lists[list]), ["Revision"] = store.Revision(Lists[list]) });

	JsonObject Keep(List<JsonNode> list, JsonNode post, string line)
	{
		list.Add(post?.DeepClone());
		store.Print(line);
		return Ok();
	}

	/// <summary>
	/// After BreakSignatures, each of the next answers is signed over its JSON plus a trailing
	/// space, so the signature fits a body other than the one given; the counter drops by one per
	/// answer.
	/// </summary>
	public string SignAnswer(string canonical, string json)
	{
		lock (store)
		{
			if (brokenSignatures > 0)
			{
				brokenSignatures--;
				json += " ";
			}
		}
		return StandIn.SignRequest(canonical, json);
	}

	#endregion

	#region Test helpers (the app never calls them)

	/// <summary>Mark the order's online payment paid; false - no payment</summary>
	public bool MarkPaid(Guid orderId)
	{
		lock (store)
		{
			PaymentRec pay = S.Payments.Values.LastOrDefault(p => p.OrderId == orderId);
			if (pay == null)
				return false;
			pay.State = "payment.succeeded";
			pay.Changed = DateTimeOffset.Now.ToUnixTimeSeconds();
			store.Print($"PAYMENT {pay.PaymentId} of order {orderId}: paid (test)");
			return true;
		}
	}

	/// <summary>A look at the stored state (orders, payments, customers...), taken under the store's lock</summary>
	public T Read<T>(Func<State, T> read)
	{
		lock (store)
			return read(S);
	}

	public void ExpireTokens()
	{
		lock (store)
			foreach (TokenRec token in S.Tokens.Values)
				token.Expires = DateTime.MinValue;
	}

	/// <summary>The login code last printed for the phone</summary>
	public string GetCode(string phone)
	{
		lock (store)
			return S.Codes.TryGetValue(Phone(phone) ?? string.Empty, out CodeRec code) ? code.Code : null;
	}

	/// <summary>Change a setting of data/server.json (e.g. StatusStepSeconds) while running; "config.NAME" changes NAME of the app's config (data/config.json)</summary>
	public void Configure(string name, JsonNode value)
	{
		lock (store)
			store.Overrides[name] = value;
	}

	/// <summary>How many times METHOD was served to the app (e.g. getNomenclature: downloads of the menu)</summary>
	public int Calls(string method)
	{
		lock (store)
			return calls.GetValueOrDefault(method);
	}

	/// <summary>Sign the next COUNT answers wrongly</summary>
	public void BreakSignatures(int count)
	{
		lock (store)
			brokenSignatures = count;
	}

	#endregion

	#region Token, config

	JsonObject GetToken(Call c)
	{
		if (c.Query["login"] != Str(Set["Login"]) || Str(c.Post?["Sign"]) != StandIn.Sign)
			return Error("Неверный логин или ключ приложения");

		foreach (string old in S.Tokens.Where(t => t.Value.Expires < DateTime.Now).Select(t => t.Key).ToList())
			S.Tokens.Remove(old);
		int lifetime = Int(Set["TokenLifetimeSeconds"]);
		string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
		// The token only looks like an HS256 JWT: its third part is 12 random bytes as hex, then
		// base64, not an HMAC. It is valid only through its entry in S.Tokens and that entry's
		// expiry.
		string token = $"{B64("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")}.{B64($"{{\"login\":\"{Str(Set["Login"])}\",\"exp\":{DateTimeOffset.Now.AddSeconds(lifetime).ToUnixTimeSeconds()}}}")}.{B64(Convert.ToHexString(RandomNumberGenerator.GetBytes(12)))}";
		S.Tokens[token] = new TokenRec { Expires = DateTime.Now.AddSeconds(lifetime) };
		return Ok(new JsonObject { ["AccessToken"] = token, ["ExpiresIn"] = lifetime });
	}

	/// <summary>The app's settings with the current revisions of the lists</summary>
	JsonNode Config()
	{
		JsonNode config = store.Data("config");
		foreach (KeyValuePair<string, JsonNode> item in store.Overrides.Where(o => o.Key.StartsWith("config.")))
			config[item.Key["config.".Length..]] = item.Value?.DeepClone();
		JsonObject revisions = new();
		foreach (KeyValuePair<string, string> list in Lists)
			revisions[list.Key] = store.Revision(list.Value);
		config["RevisionServer"] = revisions;
		return config;
	}

	#endregion

	#region Orders

	class Line
	{
		public Guid OrderItemId;
		public string Code;
		public decimal Amount, Price, Sum;
	}

	/// <summary>Check of an order: sums from the stand-in's menu, the point, its hours, the minimum sum</summary>
	class Check
	{
		public string Problem;
		public int ResultState;
		public bool IsSelfService;
		public DateTime Date;
		public JsonNode Terminal;
		public int Duration;
		public List<Line> Lines = new();
		public decimal Sum;
		public JsonNode DeliveryProduct;
		public decimal DeliverySum;
		public CustomerRec Customer;

		public void Fail(int state, string problem)
		{
			if (Problem == null)
			{
				ResultState = state;
				Problem = problem;
			}
		}

		/// <summary>
		/// OnlinePayTest is always true and the online-pay subtype list always holds just 0,
		/// whatever the order.
		/// </summary>
		public JsonObject Result() => new()
		{
			["Problem"] = Problem,
			["ResultState"] = ResultState,
			["Customer"] = Customer == null ? null : new JsonObject { ["Id"] = Customer.Id, ["Phone"] = Customer.Phone, ["Name"] = Customer.Name, ["Email"] = Customer.Email },
			["DeliveryRestriction"] = new JsonObject { ["DeliveryTerminalId"] = Gid(Terminal?["Id"]), ["DeliveryDurationInMinutes"] = Duration },
			["DeliveryServiceProductInfo"] = DeliveryProduct == null ? null : new JsonObject
			{
				["ProductId"] = Gid(DeliveryProduct["Id"]), ["ProductCode"] = Str(DeliveryProduct["Code"]), ["ProductCategory"] = Str(DeliveryProduct["Category"]),
				["ProductName"] = Str(DeliveryProduct["Name"]), ["ProductSum"] = DeliverySum
			},
			["OnlinePaySubtypeAvailableList"] = new JsonArray { 0 },
			["OnlinePayTest"] = true
		};
	}

	Check CheckOrder(JsonNode request, Call c)
	{
		Check k = new();
		JsonNode order = request?["Order"];
		k.IsSelfService = Bool(order?["IsSelfService"]);
		k.Date = Bool(request?["IsManualDeliveryDate"]) && DateTimeOffset.TryParse(Str(order?["Date"]), out DateTimeOffset date) ? date.LocalDateTime : DateTime.Now;
		string phone = Str(request?["Customer"]?["Phone"]) ?? Str(order?["Phone"]);
		k.Customer = Authorized(c, phone, Gid(request?["Customer"]?["Id"])) ? Customer(phone) : null;

		// точка: самовывоз - выбранная, доставка - обслуживающая город адреса
		List<JsonNode> terminals = store.Data("terminals").AsArray().ToList();
		Guid? wanted = Gid(request?["DeliveryTerminalId"]);
		if (k.IsSelfService)
		{
			k.Terminal = terminals.FirstOrDefault(t => Gid(t["Id"]) == wanted);
			if (k.Terminal == null)
				k.Fail(Custom, "Выберите точку самовывоза");
		}
		else
		{
			Guid? cityId = Gid(order?["Address"]?["CityId"]);
			List<JsonNode> serving = terminals.Where(t => HasOrderType(t, "Delivery", 1) && t["DeliveryCityIdList"]?.AsArray().Any(x => Gid(x) == cityId) == true).ToList();
			k.Terminal = serving.FirstOrDefault(t => Gid(t["Id"]) == wanted) ?? serving.FirstOrDefault();
			if (cityId == null)
				k.Fail(Custom, "Укажите адрес доставки");
			else if (k.Terminal == null)
				k.Fail(RejectByZone, "Доставка по данному адресу не осуществляется");
		}
		Guid? terminalId = Gid(k.Terminal?["Id"]);
		k.Duration = k.IsSelfService ? Int(k.Terminal?["SelfServiceDurationInMinutes"]) : Int(Hours(k.Terminal, k.Date)?["DeliveryDurationInMinutes"]);

		// блюда по ценам меню стенда
		List<JsonNode> items = order?["Items"]?.AsArray().Where(i => !Bool(i["IsDeliveryService"]) && !Bool(i["IsServiceFee"])).ToList() ?? new();
		if (items.Count == 0)
			k.Fail(Custom, "Корзина пуста");
		JsonArray products = store.Data("nomenclature")["ProductList"].AsArray();
		JsonArray stopList = store.Data("stoplist").AsArray();
		foreach (JsonNode item in items)
		{
			JsonNode product = products.FirstOrDefault(p => Gid(p["Id"]) == Gid(item["Id"]));
			if (product == null || !Bool(product["IsIncludedInMenu"]))
			{
				k.Fail(Custom, $"Блюдо «{Str(item["Name"])}» больше не продается. Обновите меню");
				continue;
			}
			decimal amount = Dec(item["Amount"]);
			if (terminalId != null && stopList.Any(s => Gid(s["TerminalId"]) == terminalId && Gid(s["ProductId"]) == Gid(product["Id"]) && Dec(s["Balance"]) < amount))
				k.Fail(RejectByStopList, $"«{Str(product["Name"])}» закончилось в точке «{Str(k.Terminal["Name"])}»");

			decimal price = Price(product, terminalId);
			// Example: product price 300 and a modifier priced 50 with Amount 3 and FreeQuantity 1
			// give 300 + 50 × 2 = 400 per unit; an item Amount of 2 makes the line Sum 800.
			foreach (JsonNode modifier in item["Modifiers"]?.AsArray() ?? new JsonArray())
			{
				JsonNode ex = product["ModifierExList"]?.AsArray().FirstOrDefault(m => Gid(m["Modifier"]?["Id"]) == Gid(modifier["Id"]));
				if (ex == null)
					k.Fail(Custom, $"Добавка «{Str(modifier["Name"])}» больше не продается. Обновите меню");
				else
					price += Price(ex["Modifier"], terminalId) * Math.Max(0, Dec(modifier["Amount"]) - Dec(ex["FreeQuantity"]));
			}
			k.Lines.Add(new Line { OrderItemId = Gid(item["OrderItemId"]) ?? Guid.Empty, Code = Str(product["Code"]), Amount = amount, Price = price, Sum = price * amount });
		}
		k.Sum = k.Lines.Sum(l => l.Sum);

		// время работы, минимальная сумма, стоимость доставки
		if (k.Terminal != null && Bool(k.Terminal["IsOrderProhibited"]))
			k.Fail(RejectByWorkTime, $"Точка «{Str(k.Terminal["Name"])}» временно не принимает заказы");
		if (k.Terminal != null && !IsOpen(k.Terminal, k.Date, k.Duration))
			k.Fail(RejectByWorkTime, $"Точка «{Str(k.Terminal["Name"])}» в это время не работает");
		if (!k.IsSelfService && k.Sum < Dec(Set["MinOrderSum"]))
			k.Fail(RejectByMinSum, $"Минимальная сумма заказа для доставки — {Dec(Set["MinOrderSum"]):0} ₽");
		if (!k.IsSelfService && k.Sum < Dec(Set["FreeDeliveryFromSum"]))
		{
			k.DeliveryProduct = products.FirstOrDefault(p => Bool(p["IsDeliveryService"]))?.DeepClone();
			k.DeliverySum = k.DeliveryProduct == null ? 0 : Price(k.DeliveryProduct, terminalId);
		}
		return k;
	}

	/// <summary>The loyalty calculation: promo code, gift, upsale, bonus wallet payable up to the share in the settings, hints</summary>
	JsonObject Checkin(Check k, JsonNode request)
	{
		JsonArray hints = new();
		JsonArray programs = new();
		Dictionary<Line, decimal> discounts = k.Lines.ToDictionary(l => l, l => 0m);
		decimal promo = 0;

		string code = Str(request?["PromoCode"]);
		JsonNode promoCode = code == null ? null : Set["PromoCodes"].AsArray().FirstOrDefault(p => string.Equals(Str(p["Code"]), code.Trim(), StringComparison.OrdinalIgnoreCase));
		if (code != null && promoCode == null)
			hints.Add($"Промокод «{code}» не найден");
		foreach (Line line in promoCode == null ? new List<Line>() : k.Lines)
		{
			decimal d = Math.Round(line.Sum * Dec(promoCode["Percent"]) / 100, 2);
			discounts[line] += d;
			promo += d;
		}

		JsonNode gift = Set["GiftProgram"];
		List<string> giftCodes = Strings(gift["ProductCodes"]);
		decimal giftBase = k.Lines.Where(l => !giftCodes.Contains(l.Code)).Sum(l => l.Sum);
		if (giftBase >= Dec(gift["MinSum"]))
		{
			programs.Add(Program(gift, "FreeProducts", giftCodes));
			Line giftLine = k.Lines.FirstOrDefault(l => giftCodes.Contains(l.Code) && l.Amount > 0);
			if (giftLine != null)
				discounts[giftLine] = Math.Max(discounts[giftLine], Math.Min(giftLine.Sum, giftLine.Price));
		}
		else if (giftBase > 0)
			hints.Add($"Добавьте блюд на {Dec(gift["MinSum"]) - giftBase:0} ₽ и получите «{Str(gift["Name"])}»");

		JsonNode upsale = Set["UpsaleProgram"];
		List<string> upsaleCodes = Strings(upsale["ProductCodes"]).Where(x => !k.Lines.Any(l => l.Code == x)).ToList();
		if (k.Lines.Count > 0 && upsaleCodes.Count > 0)
			programs.Add(Program(upsale, "Upsales", upsaleCodes));

		decimal discount = discounts.Values.Sum();
		if (k.DeliveryProduct != null)
			hints.Add($"До бесплатной доставки осталось {Dec(Set["FreeDeliveryFromSum"]) - k.Sum:0} ₽");

		JsonArray wallets = new();
		if (k.Customer != null)
		{
			// Example: Balance 300, Sum 1000, discount 100, BonusPayMaxPercent 20 give min(300,
			// 900 × 20 / 100) = 180 payable.
			decimal payable = Math.Floor(Math.Min(k.Customer.Balance, (k.Sum - discount) * Dec(Set["BonusPayMaxPercent"]) / 100));
			if (payable > 0)
				wallets.Add(Wallet(k.Customer, payable));
			decimal accrual = Math.Floor((k.Sum - discount) * Dec(Rank(k.Customer)["Percent"]) / 100);
			if (accrual > 0)
				hints.Add($"За заказ будет начислено {accrual:0} бонусов");
		}

		return new JsonObject
		{
			["DiscountSum"] = discount - promo, // the app subtracts DiscountSumByPromoCode besides
			["DiscountSumByPromoCode"] = promo,
			["PromoCode"] = promoCode == null ? null : Str(promoCode["Code"]),
			["AvailablePaymentList"] = wallets,
			["HintList"] = hints,
			["LoyaltyResult"] = new JsonObject { ["ProgramResults"] = programs },
			["OrderItemList"] = new JsonArray(discounts.Where(d => d.Value > 0).Select(d => (JsonNode)new JsonObject { ["OrderItemId"] = d.Key.OrderItemId, ["Discount"] = d.Value }).ToArray())
		};
	}

	static JsonObject Program(JsonNode program, string kind, List<string> codes) => new()
	{
		["ProgramId"] = Gid(program["ProgramId"]),
		["Name"] = Str(program["Name"]),
		[kind] = new JsonArray(new JsonObject { ["SourceActionId"] = Gid(program["SourceActionId"]), ["ProductCodes"] = new JsonArray(codes.Select(x => (JsonNode)x).ToArray()) })
	};

	JsonObject CheckinAndCheckCreateOrder(Call c)
	{
		JsonNode request = c.Post?["OrderRequest"];
		Check k = CheckOrder(request, c);
		return Ok(new JsonObject { ["CheckinResult"] = k.Lines.Count > 0 ? Checkin(k, request) : null, ["CheckCreateOrderResult"] = k.Result() });
	}

	JsonObject CreateOrder(Call c)
	{
		JsonNode request = c.Post?["OrderRequest"];
		JsonNode order = request?["Order"];
		Guid id = Gid(order?["ExternalId"]) ?? Guid.NewGuid();
		OrderRec o = S.Orders.Find(x => x.Id == id);
		if (o != null)
			return OrderAnswer(o);

		Check k = CheckOrder(request, c);
		if (k.Problem != null)
			return Error(k.Problem);
		JsonObject checkin = Checkin(k, request);
		decimal discount = Dec(checkin["DiscountSum"]) + Dec(checkin["DiscountSumByPromoCode"]);

		// оплата бонусами - не больше доступного
		decimal bonus = request["BonusPaymentList"]?.AsArray().Sum(b => Dec(b["Sum"])) ?? 0;
		if (bonus > 0 && (k.Customer == null || bonus > checkin["AvailablePaymentList"].AsArray().Sum(w => Dec(w["Sum"]))))
			return Error("Недостаточно бонусов для оплаты заказа");

		// онлайн-оплата - только подтвержденный платеж
		string onlineCode = Str(store.Data("config")["OnlinePayTypeCode"]);
		if (order["PaymentItems"]?.AsArray().Any(p => Bool(p["IsProcessedExternally"]) || (onlineCode != null && Str(p["PaymentType"]?["Code"]) == onlineCode)) == true)
		{
			string payId = Str(request["OnlinePayOrderId"]);
			// An order paid online is accepted only once its payment is payment.succeeded, which
			// here only MarkPaid sets.
			PaymentRec pay = S.Payments.Values.FirstOrDefault(p => p.OrderId == id || (payId != null && (p.PaymentId == payId || p.OrderId.ToString() == payId)));
			if (pay?.State != "payment.succeeded")
			{
				JsonObject refused = Error("Оплата заказа не подтверждена");
				refused["OnlinePayIsVoid"] = pay?.State == "payment.canceled";
				return refused;
			}
		}

		S.NextNumber = Math.Max(S.NextNumber, Int(Set["FirstOrderNumber"]));
		o = new OrderRec
		{
			Id = id,
			Number = (S.NextNumber++).ToString(),
			ShortCode = $"{RandomNumberGenerator.GetInt32(10000):0000}-{RandomNumberGenerator.GetInt32(10000):0000}",
			Phone = Phone(Str(order["Phone"]) ?? Str(request["Customer"]?["Phone"])),
			Created = DateTime.Now,
			DurationInMinutes = k.Duration,
			DeliveryDate = Bool(request["IsManualDeliveryDate"]) ? k.Date : DateTime.Now.AddMinutes(k.Duration),
			IsSelfService = k.IsSelfService,
			Sum = k.Sum + k.DeliverySum,
			Discount = discount,
			Bonus = bonus,
			Request = request.DeepClone()
		};
		S.Orders.Add(o);
		if (bonus > 0)
			k.Customer.Transactions.Add(new TransactionRec { Date = DateTime.Now, Name = $"Оплата заказа №{o.Number}", Sum = -bonus });
		store.Print($"ORDER {o.Number} for {o.Phone}: {o.Sum - discount - bonus:0.##} ₽ to pay, short code {o.ShortCode}");

		decimal clientSum = order["Items"].AsArray().Where(i => !Bool(i["IsDeliveryService"]) && !Bool(i["IsServiceFee"])).Sum(i => Dec(i["Sum"]));
		JsonObject answer = OrderAnswer(o);
		answer["OrderIsChanged"] = Math.Abs(clientSum - k.Sum) >= 0.01m;
		return answer;
	}

	/// <summary>State moves on one step every StatusStepSeconds: New → Cooking → OnWay → Completed</summary>
	int StateOf(OrderRec o)
	{
		int step = (int)((DateTime.Now - o.Created).TotalSeconds / Math.Max(1, (double)Dec(Set["StatusStepSeconds"])));
		return step switch { 0 => New, 1 => Cooking, 2 => OnWay, _ => Completed };
	}

	static string StatusOf(int state, bool isSelfService) => state switch
	{
		New => "Новый",
		Cooking => "Готовится",
		OnWay => isSelfService ? "Готов к выдаче" : "В пути",
		_ => isSelfService ? "Выдан" : "Доставлен"
	};

	JsonObject OrderInfo(OrderRec o) => new()
	{
		["Number"] = o.Number,
		["Status"] = StatusOf(StateOf(o), o.IsSelfService),
		["DurationInMinutes"] = o.DurationInMinutes,
		["DeliveryDate"] = o.DeliveryDate
	};

	JsonObject OrderAnswer(OrderRec o) => Ok(new JsonObject { ["OrderInfo"] = OrderInfo(o), ["State"] = StateOf(o), ["Status"] = StatusOf(StateOf(o), o.IsSelfService) });

	JsonObject GetOrderInfo(Call c)
	{
		OrderRec o = S.Orders.Find(x => x.Id == Gid(c.Query["orderId"]));
		return o == null ? Error("Заказ не найден") : OrderAnswer(o);
	}

	JsonObject GetOrderList(Call c)
	{
		string phone = Phone(c.Query["phone"]);
		if (Customer(phone) != null && !Authorized(c, phone, Gid(c.Query["customerId"])))
			return Error("Клиент не авторизован");
		return Ok(new JsonObject
		{
			["OrderList"] = new JsonArray(S.Orders.Where(o => phone != null && (o.Phone == phone || o.CheckinPhone == phone)).OrderByDescending(o => o.Created)
				.Select(o => (JsonNode)new JsonObject { ["OrderId"] = o.Id, ["OrderRequest"] = o.Request.DeepClone(), ["OrderInfo"] = OrderInfo(o), ["State"] = StateOf(o), ["Status"] = StatusOf(StateOf(o), o.IsSelfService) }).ToArray())
		});
	}

	/// <summary>Bonuses of completed orders go to the customer of the order's phone (or of its check-in)</summary>
	void Refresh()
	{
		// Example: Sum 1000, Discount 100, Bonus 50 and rank Percent 5 give floor(850 × 5 / 100) =
		// 42 bonuses, while the full 1000 is added to OrdersSum, which picks the rank. Accrued
		// keeps an order from being credited twice.
		foreach (OrderRec o in S.Orders.Where(o => !o.Accrued && StateOf(o) == Completed))
		{
			CustomerRec customer = Customer(o.CheckinPhone ?? o.Phone);
			if (customer == null)
				continue;
			decimal accrual = Math.Floor((o.Sum - o.Discount - o.Bonus) * Dec(Rank(customer)["Percent"]) / 100);
			if (accrual > 0)
				customer.Transactions.Add(new TransactionRec { Date = DateTime.Now, Name = $"Начисление за заказ №{o.Number}", Description = $"{Str(Rank(customer)["Percent"])}% от суммы заказа", Sum = accrual });
			customer.OrdersSum += o.Sum;
			o.Accrued = true;
			store.Print($"BONUS {accrual:0} for {customer.Phone}: order {o.Number} completed");
		}
	}

	#endregion

	#region Addresses, booking

	JsonObject CheckAddress(Call c)
	{
		JsonNode address = c.Post?["Address"];
		Guid? cityId = Gid(address?["CityId"]);
		bool served = store.Data("terminals").AsArray().Any(t => HasOrderType(t, "Delivery", 1) && t["DeliveryCityIdList"]?.AsArray().Any(x => Gid(x) == cityId) == true);
		bool known = store.Data("streets").AsArray().Any(s => Gid(s["CityId"]) == cityId && (Gid(s["Id"]) == Gid(address?["StreetId"]) || string.Equals(Str(s["Name"]), Str(address?["Street"]), StringComparison.OrdinalIgnoreCase)));
		return Ok(new JsonObject { ["CheckResult"] = served && known, ["DisplayMessage"] = served && known ? null : $"Доставка по адресу «{Str(address?["Street"])}, {Str(address?["Home"])}» не осуществляется" });
	}

	JsonObject GetAddressByLocation(Call c)
	{
		double lat = double.Parse(c.Query["latitude"], CultureInfo.InvariantCulture), lon = double.Parse(c.Query["longitude"], CultureInfo.InvariantCulture);
		// No geocoder is asked: the house nearest to the point in the streets data wins if it lies
		// within GeocodeMaxKm, and the answer carries the asked point, not the house's.
		var nearest = store.Data("streets").AsArray()
			.SelectMany(s => s["Houses"]?.AsArray().Select(h => (Street: s, House: h, Km: Km(lat, lon, (double)Dec(h["Latitude"]), (double)Dec(h["Longitude"])))) ?? [])
			.OrderBy(x => x.Km).FirstOrDefault();
		if (nearest.Street == null || nearest.Km > (double)Dec(Set["GeocodeMaxKm"]))
			return Error("Мы не нашли адрес рядом с вами. Пожалуйста, введите адрес вручную");
		JsonNode city = store.Data("cities").AsArray().FirstOrDefault(x => Gid(x["Id"]) == Gid(nearest.Street["CityId"]));
		return Ok(new JsonObject
		{
			["Address"] = new JsonObject
			{
				["CityId"] = Gid(city?["Id"]), ["City"] = Str(city?["Name"]), ["CityAlias"] = Str(city?["Alias"]), ["StreetId"] = Gid(nearest.Street["Id"]),
				["Street"] = Str(nearest.Street["Name"]), ["Home"] = Str(nearest.House["Home"]),
				["Location"] = new JsonObject { ["Latitude"] = lat, ["Longitude"] = lon }
			}
		});
	}

	/// <summary>
	/// Haversine distance on a sphere of radius 6371 km.
	/// </summary>
	static double Km(double lat1, double lon1, double lat2, double lon2)
	{
		double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
		double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
		return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
	}

	JsonObject BookTable(Call c)
	{
		JsonNode post = c.Post;
		JsonNode terminal = store.Data("terminals").AsArray().FirstOrDefault(t => Gid(t["Id"]) == Gid(post?["TerminalId"]));
		DateTime time = post?["DateTime"] is JsonNode t && DateTime.TryParse(Str(t), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : DateTime.MinValue;
		if (terminal == null || Bool(terminal["IsBookProhibited"]))
			return Error("В этой точке бронирование столов недоступно");
		if (time < DateTime.Now)
			return Error("Нельзя забронировать стол на прошедшее время");
		if (!IsOpen(terminal, time, 0))
			return Error($"В это время точка «{Str(terminal["Name"])}» не работает");
		if (Int(post["Persons"]) < 1)
			return Error("Укажите количество гостей");

		S.Bookings.Add(post.DeepClone());
		store.Print($"BOOKING at «{Str(terminal["Name"])}» {time:dd.MM.yyyy HH:mm} for {Int(post["Persons"])} by {Str(post["Name"])} {Str(post["Phone"])} table {Str(post["Table"])}: {Str(post["Comment"])}");
		return Ok(new JsonObject { ["DisplayMessage"] = $"Стол на {Int(post["Persons"])} чел. забронирован на {time:dd.MM.yyyy HH:mm} в «{Str(terminal["Name"])}»" });
	}

	#endregion

	#region Customers (bonus)

	/// <summary>The phone was confirmed by a code in this token's session, or the customer id of the phone is known</summary>
	bool Authorized(Call c, string phone, Guid? customerId)
	{
		phone = Phone(phone);
		return phone != null && (c.Session.Confirmed.Contains(phone) || (customerId != null && Customer(phone)?.Id == customerId));
	}

	CustomerRec Customer(string phone) => Phone(phone) is string p && S.Customers.TryGetValue(p, out CustomerRec customer) ? customer : null;

	static JsonObject BonusAnswer(int code, string message = null, JsonObject answer = null)
	{
		answer ??= new JsonObject();
		answer["ErrorCode"] = code;
		answer["DisplayMessage"] = message;
		return answer;
	}

	JsonNode Rank(CustomerRec customer) =>
		Set["Ranks"].AsArray().Where(r => Dec(r["FromSum"]) <= customer.OrdersSum).OrderBy(r => Dec(r["FromSum"])).Last();

	JsonObject Wallet(CustomerRec customer, decimal sum) => new()
	{
		["Code"] = Str(Set["BonusWalletCode"]),
		["Name"] = "Бонусы",
		["ProgramType"] = 1,
		["Sum"] = sum,
		["WalletList"] = new JsonArray(new JsonObject { ["WalletId"] = customer.WalletId, ["Sum"] = sum })
	};

	JsonObject GetCustomer(Call c)
	{
		string phone = Str(c.Post?["Phone"]), card = Str(c.Post?["CardNumber"]);
		if (!Authorized(c, phone, Gid(c.Post?["CustomerId"])))
			return BonusAnswer(NotAuthorization, "Требуется авторизация");
		CustomerRec r = card != null ? S.Customers.Values.FirstOrDefault(x => x.CardNumber == card) : Customer(phone);
		if (r == null)
			return BonusAnswer(0, null, new JsonObject { ["Id"] = null });
		JsonNode rank = Rank(r);
		return BonusAnswer(0, null, new JsonObject
		{
			["Id"] = r.Id, ["Name"] = r.Name, ["Phone"] = r.Phone, ["Email"] = r.Email, ["Sex"] = r.Sex, ["Birthday"] = r.Birthday,
			["ShouldReceivePromoActionsInfo"] = r.ShouldReceivePromoActionsInfo,
			["Card"] = r.CardNumber == null ? null : new JsonObject { ["Number"] = r.CardNumber, ["Track"] = r.CardNumber },
			["Balance"] = r.Balance, ["BonusRankName"] = Str(rank["Name"]), ["BonusRankPercent"] = Dec(rank["Percent"]),
			["ReferrerId"] = r.ReferrerId, ["ReferralCode"] = r.ReferralCode,
			["WalletBalanceList"] = new JsonArray(Wallet(r, r.Balance)),
			["FcmTokenList"] = new JsonArray((S.PushTokens.GetValueOrDefault(r.Phone) ?? new()).Select(x => (JsonNode)x).ToArray())
		});
	}

	JsonObject CustomersUpdate(Call c)
	{
		JsonNode p = c.Post;
		string phone = Phone(Str(p?["Phone"]));
		if (!Authorized(c, phone, Gid(p?["CustomerId"])))
			return BonusAnswer(NotAuthorization, "Требуется авторизация");
		CustomerRec r = Customer(phone);
		if (Bool(p["IsDelete"]))
		{
			if (r == null)
				return BonusAnswer(BonusError, "Клиент не найден");
			S.Customers.Remove(phone);
			c.Session.Confirmed.Remove(phone);
			store.Print($"CUSTOMER {phone} deleted");
			return BonusAnswer(0, null, new JsonObject { ["CustomerId"] = r.Id });
		}
		if (r == null)
		{
			S.Customers[phone] = r = new CustomerRec { Id = Guid.NewGuid(), Phone = phone };
			r.Transactions.Add(new TransactionRec { Date = DateTime.Now, Name = "Приветственные бонусы", Sum = Dec(Set["WelcomeBonus"]) });
			CustomerRec referrer = Str(p["ReferrerCode"]) is string code ? S.Customers.Values.FirstOrDefault(x => x.ReferralCode == code && x != r) : null;
			if (referrer != null)
			{
				r.ReferrerId = referrer.Id;
				referrer.Transactions.Add(new TransactionRec { Date = DateTime.Now, Name = "Бонусы за приглашенного друга", Sum = Dec(Set["ReferralBonus"]) });
			}
			store.Print($"CUSTOMER {phone} registered");
		}
		r.Name = Str(p["Name"]) ?? r.Name;
		r.Email = Str(p["Email"])?.Trim() is string email ? (email.Length > 0 ? email : null) : r.Email;
		r.Birthday = p["Birthday"] == null ? r.Birthday : DateTime.Parse(Str(p["Birthday"]), CultureInfo.InvariantCulture);
		r.Sex = Int(p["Sex"]) is int sex && sex != 0 ? sex : r.Sex;   // 0 (NotSpecified): not given, e.g. the referral code update of the profile menu
		r.ShouldReceivePromoActionsInfo = Bool(p["ShouldReceivePromoActionsInfo"]);
		r.CardNumber = Str(p["CardNumber"]) ?? r.CardNumber;
		r.ReferralCode = Str(p["ReferralCode"]) ?? r.ReferralCode;
		return BonusAnswer(0, null, new JsonObject { ["CustomerId"] = r.Id, ["WalletBalanceList"] = new JsonArray(Wallet(r, r.Balance)) });
	}

	JsonObject Activation(Call c)
	{
		string phone = Phone(Str(c.Post?["Phone"]));
		int type = Int(c.Post?["Type"]);
		if (phone == null)
			return BonusAnswer(BonusError, "Укажите телефон");
		// Sms = 0, IncomingCall = 1, OutgoingCall = 2, Telegram = 3, Push = 4, HaveCode = 5
		if (type == 2 || type == 3)
			return BonusAnswer(BonusError, "Этот способ входа сейчас недоступен");
		if (type == 4 && Customer(phone) == null)
			return BonusAnswer(BonusError, "Клиент не найден");
		if (type != 5 || !S.Codes.ContainsKey(phone))
		{
			// The code is not sent to the phone: four digits from 1000 to 9999, printed through
			// the store and readable with GetCode. Type 5 keeps a code that is already there.
			string code = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
			S.Codes[phone] = new CodeRec { Code = code, Expires = DateTime.Now.AddSeconds(Int(Set["CodeLifetimeSeconds"])) };
			store.Print($"CODE for {phone}: {code}");
		}
		return BonusAnswer(0, null, new JsonObject { ["Type"] = type, ["TimeoutFlowSec"] = Int(Set["CodeLifetimeSeconds"]) });
	}

	JsonObject CheckCode(Call c)
	{
		string phone = Phone(Str(c.Post?["Phone"])), code = Str(c.Post?["Code"]);
		if (code == null)   // ожидание подтверждения звонком: звонков у стенда нет
			return BonusAnswer(NotAuthorization, null, new JsonObject { ["IsWaitCall"] = true });
		if (phone == null || !S.Codes.TryGetValue(phone, out CodeRec rec) || rec.Expires < DateTime.Now)
			return BonusAnswer(BonusError, "Код устарел. Запросите новый код", new JsonObject { ["IsAbort"] = true });
		if (rec.Code != code.Trim())
		{
			// The first four wrong answers leave the code in place; the fifth removes it, so a new
			// one must be asked for.
			if (++rec.Attempts < 5)
				return BonusAnswer(BonusError, "Неверный код");
			S.Codes.Remove(phone);
			return BonusAnswer(BonusError, "Превышено число попыток. Запросите новый код", new JsonObject { ["IsAbort"] = true });
		}
		S.Codes.Remove(phone);
		if (!c.Session.Confirmed.Contains(phone))
			c.Session.Confirmed.Add(phone);
		return BonusAnswer(0, null, new JsonObject { ["IsWaitCall"] = false });
	}

	JsonObject GetTransactionList(Call c)
	{
		string phone = Str(c.Post?["Phone"]);
		if (!Authorized(c, phone, Gid(c.Post?["CustomerId"])))
			return BonusAnswer(NotAuthorization, "Требуется авторизация");
		DateTime from = Date(c.Post["DateFrom"]) ?? DateTime.MinValue, to = (Date(c.Post["DateTo"]) ?? DateTime.Now).Date.AddDays(1);
		return BonusAnswer(0, null, new JsonObject
		{
			["TransactionList"] = new JsonArray((Customer(phone)?.Transactions ?? new()).Where(t => t.Date >= from && t.Date < to).OrderByDescending(t => t.Date)
				.Select(t => (JsonNode)new JsonObject { ["WalletName"] = "Бонусы", ["Name"] = t.Name, ["Description"] = t.Description, ["Measure"] = "Б", ["Sum"] = t.Sum, ["Date"] = t.Date }).ToArray())
		});
	}

	JsonObject AddCustomerCard(Call c)
	{
		string phone = Str(c.Post?["Phone"]);
		if (!Authorized(c, phone, Gid(c.Post?["CustomerId"])))
			return BonusAnswer(NotAuthorization, "Требуется авторизация");
		CustomerRec r = Customer(phone);
		if (r == null)
			return new JsonObject { ["ErrorCode"] = BonusError, ["Problem"] = "Клиент не найден" };
		if (r.CardNumber == null)
		{
			// The card number is made up here: a 2 and then twelve random digits; the track is the
			// same string.
			r.CardNumber = "2" + string.Concat(Enumerable.Range(0, 12).Select(_ => RandomNumberGenerator.GetInt32(10)));
			store.Print($"CARD {r.CardNumber} for {r.Phone}");
		}
		return new JsonObject { ["ErrorCode"] = 0, ["CardNumber"] = r.CardNumber, ["CardTrack"] = r.CardNumber };
	}

	JsonObject CheckinOrder(Call c)
	{
		string phone = Phone(Str(c.Post?["Phone"])), code = Str(c.Post?["ShortCode"]);
		if (Customer(phone) == null)
			return BonusAnswer(BonusError, "Войдите в личный кабинет");
		OrderRec o = S.Orders.Find(x => x.ShortCode == code);
		if (o == null)
			return BonusAnswer(BonusError, "Заказ с таким кодом не найден");
		if ((o.CheckinPhone ?? phone) != phone)
			return BonusAnswer(BonusError, "Заказ уже привязан к другому гостю");
		o.CheckinPhone = phone;
		store.Print($"CHECKIN order {o.Number} by {phone}");
		return BonusAnswer(0, o.Accrued ? $"Бонусы за заказ №{o.Number} уже начислены" : $"Заказ №{o.Number} привязан к вашей карте. Бонусы начислятся после его выполнения", new JsonObject { ["Number"] = o.Number });
	}

	JsonObject UpdatePushToken(Call c)
	{
		string phone = Phone(Str(c.Post?["Phone"]));
		if (phone == null)
			return Error("Укажите телефон");
		List<string> tokens = S.PushTokens.TryGetValue(phone, out List<string> list) ? list : S.PushTokens[phone] = new();
		tokens.Remove(Str(c.Post["RemoveToken"]) ?? string.Empty);
		if (Str(c.Post["AddToken"]) is string add && !tokens.Contains(add))
			tokens.Add(add);
		store.Print($"PUSH TOKEN {phone}: +{Str(c.Post["AddToken"])} -{Str(c.Post["RemoveToken"])}");
		return Ok();
	}

	JsonObject GetReviewList(Call c)
	{
		IEnumerable<JsonNode> sent = S.Reviews.Where(r => Str(r?["Text"]) != null)
			.Select(r => (JsonNode)new JsonObject { ["Name"] = Str(r["Name"]), ["Text"] = Str(r["Text"]), ["Rate"] = Int(r["Rate"]), ["Date"] = DateTimeOffset.FromUnixTimeSeconds((long)Dec(r["Utstamp"])).LocalDateTime });
		return Ok(new JsonObject { ["ReviewList"] = new JsonArray(sent.Concat(store.Data("reviews").AsArray().Select(x => x.DeepClone())).OrderByDescending(r => Date(r["Date"])).ToArray()) });
	}

	#endregion

	#region Online pay (billing: payments stay unpaid)

	JsonObject PayAnswer(PaymentRec pay = null)
	{
		JsonObject answer = new() { ["errorCode"] = 0, ["config"] = Set["OnlinePayConfig"].DeepClone() };
		if (pay != null)
		{
			answer["state"] = pay.State;
			answer["paymentId"] = pay.PaymentId;
			answer["utstamp"] = pay.Changed;
			// Card details are fixed test values; a payment key comes only with a succeeded
			// payment whose register asked to save the card.
			answer["info"] = pay.State == "payment.webview"
				? new JsonObject { ["url"] = pay.Url, ["contentType"] = "text/html" }
				: new JsonObject { ["pan"] = "4242 42** **** 4242", ["cardType"] = "visa", ["bankName"] = "Тестовый банк", ["paymentKey"] = pay.SaveCard && pay.State == "payment.succeeded" ? $"card-{pay.PaymentId}" : null };
		}
		return answer;
	}

	JsonObject PayRegister(Call c)
	{
		Guid orderId = Gid(c.Post?["orderId"]) ?? Guid.Empty;
		if (orderId == Guid.Empty)
			return Error("Не указан заказ", true);
		PaymentRec pay = S.Payments.Values.FirstOrDefault(p => p.OrderId == orderId && p.State != "payment.canceled");
		if (pay == null)
		{
			JsonNode request = c.Post["orderRequest"];
			List<JsonNode> external = request?["Order"]?["PaymentItems"]?.AsArray().Where(p => Bool(p["IsProcessedExternally"])).ToList() ?? new();
			decimal sum = external.Count > 0 ? external.Sum(p => Dec(p["Sum"])) : Dec(request?["Order"]?["FullSum"]) - Dec(request?["Bonus"]) - Dec(request?["Discount"]);
			string paymentId = Guid.NewGuid().ToString("N");
			// The payment waits in payment.webview with a form on the request's own host; nothing
			// here moves it to paid except MarkPaid. Example: with no externally processed items,
			// FullSum 1000 − Bonus 50 − Discount 100 = 850.
			pay = new PaymentRec { OrderId = orderId, PaymentId = paymentId, Sum = sum, State = "payment.webview", Url = $"https://{c.Host}/onlinepay/form/{paymentId}", SaveCard = Bool(c.Post["isSaveCard"]), Changed = DateTimeOffset.Now.ToUnixTimeSeconds() };
			S.Payments[Guid.Parse(paymentId)] = pay;
			store.Print($"PAYMENT {paymentId} of order {orderId}: {sum:0.##} ₽ registered, unpaid, form {pay.Url}");
		}
		return PayAnswer();
	}

	JsonObject PayInfo(Call c)
	{
		PaymentRec pay = S.Payments.Values.Where(p => p.OrderId == Gid(c.Query["orderId"])).LastOrDefault();
		return pay == null ? Error("Платеж не найден", true) : PayAnswer(pay);
	}

	JsonObject PayCancel(Call c)
	{
		PaymentRec pay = S.Payments.Values.Where(p => p.OrderId == Gid(c.Post?["orderId"])).LastOrDefault();
		if (pay == null)
			return Error("Платеж не найден", true);
		pay.State = pay.State == "payment.succeeded" ? "refund.succeeded" : "payment.canceled";
		pay.Changed = DateTimeOffset.Now.ToUnixTimeSeconds();
		store.Print($"PAYMENT {pay.PaymentId} of order {pay.OrderId}: {pay.State}");
		return PayAnswer();
	}

	/// <summary>
	/// The form page only shows the sum and state; it offers no way to pay.
	/// </summary>
	public string PaymentForm(string paymentId)
	{
		lock (store)
		{
			PaymentRec pay = S.Payments.Values.FirstOrDefault(p => p.PaymentId == paymentId);
			return pay == null
				? "<html><body><h3>Платеж не найден</h3></body></html>"
				: $"<html><body><h3>Оплата заказа: {pay.Sum:0.##} ₽</h3><p>Платежный шлюз стенда: платеж {pay.State switch { "payment.succeeded" => "оплачен", "payment.canceled" => "отменен", "refund.succeeded" => "возвращен", _ => "не оплачен" }} ({pay.State}).</p></body></html>";
		}
	}

	#endregion

	#region Values of JSON nodes

	static string Str(JsonNode n) => n is JsonValue v ? (v.TryGetValue(out string s) ? (s.Length > 0 ? s : null) : v.ToJsonString()) : null;

	static decimal Dec(JsonNode n) => n is JsonValue v && v.TryGetValue(out decimal d) ? d : decimal.TryParse(Str(n), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;

	static int Int(JsonNode n) => (int)Dec(n);

	static bool Bool(JsonNode n) => n is JsonValue v && v.TryGetValue(out bool b) && b;

	static Guid? Gid(JsonNode n) => Guid.TryParse(Str(n)?.Trim('"'), out Guid g) && g != Guid.Empty ? g : null;

	static Guid? Gid(string s) => Guid.TryParse(s, out Guid g) && g != Guid.Empty ? g : null;

	static DateTime? Date(JsonNode n) => DateTime.TryParse(Str(n)?.Trim('"'), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : null;

	static List<string> Strings(JsonNode n) => n?.AsArray().Select(Str).ToList() ?? new();

	/// <summary>Phone without spaces, dashes and brackets</summary>
	static string Phone(string phone) => string.IsNullOrWhiteSpace(phone) ? null : new string(phone.Where(ch => char.IsDigit(ch) || ch == '+').ToArray());

	static bool HasOrderType(JsonNode terminal, string name, int value) =>
		terminal["OrderTypeList"]?.AsArray().Any(x => Str(x) == name || Str(x) == value.ToString()) == true;

	static decimal Price(JsonNode item, Guid? terminalId) =>
		item["DifferentPricesOn"]?.AsArray().FirstOrDefault(p => Gid(p["TerminalId"]) == terminalId && Dec(p["Price"]) > 0) is JsonNode p ? Dec(p["Price"]) : Dec(item["Price"]);

	static JsonNode Hours(JsonNode terminal, DateTime date) =>
		terminal?["OpeningHours"]?.AsArray().FirstOrDefault(h => Str(h["Day"]) == date.DayOfWeek.ToString() || Str(h["Day"]) == ((int)date.DayOfWeek).ToString());

	/// <summary>Open at DATE and still open DURATION minutes later (as DeliveryTerminal.IsOpenByWorkTime)</summary>
	static bool IsOpen(JsonNode terminal, DateTime date, int duration)
	{
		if (terminal["OpeningHours"] == null)
			return true;
		int minute = (int)(date - date.Date).TotalMinutes;
		bool Open(JsonNode h, int time) => h != null && !Bool(h["Closed"]) && (Bool(h["AllDay"]) ? time < 1440 : (time >= Int(h["From"]) && time + duration <= Int(h["To"])));
		return Open(Hours(terminal, date), minute) || Open(Hours(terminal, date.AddDays(-1)), minute + 1440);
	}

	#endregion
}
