// Stand-in for the delivery cloud API: its data (data/*.json, read afresh when a file changes) and its state
// (tokens, customers, codes, orders, payments, bookings, reviews), kept in memory and, given a state file, saved
// there when it changes and loaded from it at start.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public class Store
{
	public static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };

	static readonly JsonSerializerOptions StateOptions = new() { PropertyNameCaseInsensitive = true };

	readonly string dataDir;
	readonly string statePath;
	string savedState;
	readonly Dictionary<string, (DateTime Time, JsonNode Node, int Revision)> cache = new();
	public readonly TextWriter Log;
	public State S = new();

	public Store(string dataDir, TextWriter log, string statePath = null)
	{
		this.dataDir = dataDir;
		this.statePath = statePath;
		Log = log;
		if (statePath != null && File.Exists(statePath))
			S = JsonSerializer.Deserialize<State>(savedState = File.ReadAllText(statePath), StateOptions);
	}

	/// <summary>Write the state to the state file (if any) when it differs from what was saved; called under the store's lock</summary>
	public void Save()
	{
		if (statePath == null)
			return;
		string text = JsonSerializer.Serialize(S, StateOptions);
		if (text == savedState)
			return;
		File.WriteAllText(statePath + ".tmp", text);
		File.Move(statePath + ".tmp", statePath, true);
		savedState = text;
	}

	/// <summary>Data file data/NAME.json (a copy, free to change) and its revision (changes with the file's content)</summary>
	public JsonNode Data(string name) => Read(name).Node.DeepClone();

	public int Revision(string name) => Read(name).Revision;

	(DateTime Time, JsonNode Node, int Revision) Read(string name)
	{
		string path = Path.Combine(dataDir, name + ".json");
		DateTime time = File.GetLastWriteTimeUtc(path);
		lock (cache)
		{
			if (cache.TryGetValue(name, out var item) && item.Time == time)
				return item;
			string text = File.ReadAllText(path);
			int revision = BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(text))) & 0x7fffffff;
			return cache[name] = (time, JsonNode.Parse(text, NodeOptions), revision);
		}
	}

	/// <summary>The stand-in's own settings (data/server.json), with the values a test changed</summary>
	public JsonNode Settings
	{
		get
		{
			JsonNode settings = Read("server").Node;
			if (Overrides.Count == 0)
				return settings;
			settings = settings.DeepClone();
			foreach (KeyValuePair<string, JsonNode> item in Overrides)
				settings[item.Key] = item.Value?.DeepClone();
			return settings;
		}
	}

	public readonly Dictionary<string, JsonNode> Overrides = new();

	public void Print(string line)
	{
		lock (Log)
		{
			Log.WriteLine(line);
			Log.Flush();
		}
	}
}

public class State
{
	public Dictionary<string, TokenRec> Tokens { get; set; } = new();
	public Dictionary<string, CustomerRec> Customers { get; set; } = new();
	public Dictionary<string, CodeRec> Codes { get; set; } = new();
	public List<OrderRec> Orders { get; set; } = new();
	public Dictionary<Guid, PaymentRec> Payments { get; set; } = new();
	public Dictionary<string, List<string>> PushTokens { get; set; } = new();
	public List<JsonNode> Bookings { get; set; } = new();
	public List<JsonNode> Reviews { get; set; } = new();
	public List<JsonNode> OrderReviews { get; set; } = new();
	public List<JsonNode> Errors { get; set; } = new();
	public int NextNumber { get; set; }
}

public class TokenRec
{
	public DateTime Expires { get; set; }

	/// <summary>Phones confirmed by a code in this session</summary>
	public List<string> Confirmed { get; set; } = new();
}

public class CodeRec
{
	public string Code { get; set; }
	public DateTime Expires { get; set; }
	public int Attempts { get; set; }
}

public class CustomerRec
{
	public Guid Id { get; set; }
	public string Phone { get; set; }
	public string Name { get; set; }
	public string Email { get; set; }
	public DateTime? Birthday { get; set; }
	public int Sex { get; set; }
	public bool ShouldReceivePromoActionsInfo { get; set; }
	public string CardNumber { get; set; }
	public string ReferralCode { get; set; }
	public Guid? ReferrerId { get; set; }

	/// <summary>Sum of completed orders (bonus rank)</summary>
	public decimal OrdersSum { get; set; }
	public Guid WalletId { get; set; } = Guid.NewGuid();
	public List<TransactionRec> Transactions { get; set; } = new();
	public decimal Balance => Transactions.Sum(t => t.Sum);
}

public class TransactionRec
{
	public DateTime Date { get; set; }
	public string Name { get; set; }
	public string Description { get; set; }
	public decimal Sum { get; set; }
}

public class OrderRec
{
	public Guid Id { get; set; }
	public string Number { get; set; }
	public string ShortCode { get; set; }
	public string Phone { get; set; }

	/// <summary>Customer's phone bound by check-in (bonus accrual)</summary>
	public string CheckinPhone { get; set; }
	public DateTime Created { get; set; }
	public DateTime DeliveryDate { get; set; }
	public int DurationInMinutes { get; set; }
	public bool IsSelfService { get; set; }
	public decimal Sum { get; set; }
	public decimal Discount { get; set; }
	public decimal Bonus { get; set; }
	public bool Accrued { get; set; }
	public JsonNode Request { get; set; }
}

public class PaymentRec
{
	public Guid OrderId { get; set; }
	public string PaymentId { get; set; }
	public decimal Sum { get; set; }

	/// <summary>payment.webview (unpaid), payment.succeeded, payment.canceled, refund.succeeded</summary>
	public string State { get; set; }
	public string Url { get; set; }

	/// <summary>Unix time of the last change of State (utstamp of the answers)</summary>
	public long Changed { get; set; }

	/// <summary>The card is to be bound: a paid payment answers with its paymentKey</summary>
	public bool SaveCard { get; set; }
}
