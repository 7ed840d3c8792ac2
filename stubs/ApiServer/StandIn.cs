// Stand-in for the delivery cloud API (api.lanviza.example, api.shopapp.example): start/stop, request and answer
// signing (the app's scheme of UtilShared), access tokens, the endpoint table and the test-only endpoints.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Features;

namespace ApiServer;

public static class StandIn
{
	/// <summary>Secret.Key and Secret.Sign of src/AppData.cs (copied, the app assembly is not referenced)</summary>
	public const string Key = "YOUR_KEY";
	public const string Sign = "YOUR_SIGN";

	/// <summary>The stand-in has no photos: every image of its data is this 1x1 PNG</summary>
	static readonly byte[] Placeholder = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

	/// <summary>
	/// Start the stand-in on URL (e.g. http://127.0.0.1:0 for a free port); data from DATADIR (default: data beside the
	/// assembly); state in memory, or kept in the file STATEPATH when given. LOG gets the printed lines (codes, orders...;
	/// default: console).
	/// </summary>
	public static async Task<Handle> StartAsync(string url = "http://127.0.0.1:0", string dataDir = null, TextWriter log = null, string statePath = null)
	{
		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls(url);
		WebApplication app = builder.Build();

		Store store = new(dataDir ?? Path.Combine(AppContext.BaseDirectory, "data"), log ?? Console.Out, statePath);
		Api api = new(store);

		app.MapGet("/", () => "LanviZa API stand-in");
		app.MapMethods("/api/1/{**method}", new[] { "GET", "POST" }, (HttpContext context, string method) => HandleAsync(context, store, api, method));
		app.MapGet("/images/{name}", (string name) => Results.Bytes(Placeholder, "image/png"));
		app.MapGet("/onlinepay/form/{paymentId}", (string paymentId) => Results.Content(api.PaymentForm(paymentId), "text/html; charset=utf-8"));

		// test-only endpoints (the app never calls them)
		app.MapPost("/test/onlinepay/paid", (Guid orderId) => api.MarkPaid(orderId) ? Results.Ok() : Results.NotFound());
		app.MapPost("/test/tokens/expire", () => { api.ExpireTokens(); return Results.Ok(); });
		app.MapPost("/test/signatures/break", (int count) => { api.BreakSignatures(count); return Results.Ok(); });
		app.MapPost("/test/settings", (string name, string value) => { api.Configure(name, JsonNode.Parse(value)); return Results.Ok(); });
		app.MapGet("/test/code", (string phone) => api.GetCode(phone) is string code ? Results.Text(code) : Results.NotFound());

		await app.StartAsync();
		string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
		return new Handle(app, api, address);
	}

	public sealed class Handle : IAsyncDisposable
	{
		readonly WebApplication app;

		internal Handle(WebApplication app, Api api, string address)
		{
			this.app = app;
			Api = api;
			Address = address;
		}

		/// <summary>Bound address, e.g. http://127.0.0.1:41234</summary>
		public string Address { get; }

		/// <summary>The stand-in's work, with the test helpers (MarkPaid, ExpireTokens, GetCode, BreakSignatures, Configure)</summary>
		public Api Api { get; }

		public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

		public async Task StopAsync() => await app.StopAsync();

		public async ValueTask DisposeAsync() => await app.DisposeAsync();
	}

	/// <summary>Base64(HMAC-SHA256(Key, canonical [+ "\n" + json])) as UtilShared.SignRequest</summary>
	public static string SignRequest(string canonical, string json = null)
	{
		using HMACSHA256 hmac = new(Encoding.UTF8.GetBytes(Key));
		return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(json == null ? canonical : canonical + "\n" + json)));
	}

	static async Task HandleAsync(HttpContext context, Store store, Api api, string method)
	{
		HttpRequest request = context.Request;
		string body = request.Method == "POST" ? await new StreamReader(request.Body).ReadToEndAsync() : null;
		string version = request.Headers["SignatureVersion"].FirstOrDefault() ?? "2";
		string signature = request.Headers["Signature"].FirstOrDefault();
		string rawTarget = context.Features.Get<IHttpRequestFeature>().RawTarget;

		// the canonical string the app signed: its URL as written (raw target), or unescaped if it wrote it unescaped
		string canonical = null;
		foreach (string target in new[] { rawTarget, Uri.UnescapeDataString(rawTarget) })
		{
			string candidate = $"{request.Method}\n{request.Host.Value}{target}\n{version}";
			if (signature == SignRequest(candidate, body))
			{
				canonical = candidate;
				break;
			}
		}

		bool onlinePay = method.StartsWith("onlinepay/");
		string token = request.Headers.Authorization.FirstOrDefault() is string auth && auth.StartsWith("Bearer ") ? auth[7..] : null;
		JsonObject answer;
		int status = 200;
		if (canonical == null)
		{
			canonical = $"{request.Method}\n{request.Host.Value}{rawTarget}\n{version}";
			answer = Api.Error("Неверная подпись запроса", onlinePay);
		}
		else
		{
			JsonNode post;
			try
			{
				post = body == null ? null : JsonNode.Parse(body, Store.NodeOptions);
			}
			catch (JsonException)
			{
				post = null;
			}
			lock (store)
			{
				answer = api.Handle(method, request.Query, post, token, request.Host.Value, onlinePay, out status);
				store.Save();
			}
		}

		string json = answer.ToJsonString();
		context.Response.StatusCode = status;
		context.Response.ContentType = "application/json; charset=utf-8";
		context.Response.Headers["Signature"] = api.SignAnswer(canonical, json);
		await context.Response.WriteAsync(json);
	}
}
