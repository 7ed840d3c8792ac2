// Stand-in for the delivery cloud API (api.lanviza.example / api.shopapp.example), bound to 127.0.0.1.
// Usage: ApiServer [--urls http://127.0.0.1:5180] [--state FILE (the state kept between runs; default: in memory)]
namespace ApiServer;

public static class Program
{
	public static async Task Main(string[] args)
	{
		string Arg(string name, string value = null) => Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : value;

		StandIn.Handle server = await StandIn.StartAsync(Arg("--urls", "http://127.0.0.1:5180"), statePath: Arg("--state"));
		Console.WriteLine($"LanviZa API stand-in listening on {server.Address}");
		await server.WaitForShutdownAsync();
	}
}
