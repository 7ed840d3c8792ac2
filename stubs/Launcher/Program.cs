// Stand-in for the Android host's part of starting the app: `dotnet run --project stubs/Launcher -- [--data DIR]`, then one command per line on standard input.
using System;
using System.IO;

namespace Launcher
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lanviza");
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length)
					dataDir = args[++i];
			}
			TextWriter stdout = Console.Out;
			using var driver = new Driver(stdout);
			driver.Start(dataDir);
			string line;
			while (!driver.Exited && (line = Console.ReadLine()) != null)
			{
				string result = driver.Execute(line);
				if (result.Length > 0)
				{
					stdout.WriteLine(result);
					stdout.Flush();
				}
				if (line.Trim() == "quit")
					break;
			}
			return 0;
		}
	}
}
