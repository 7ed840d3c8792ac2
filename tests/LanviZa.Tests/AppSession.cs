// Test helper: the API stand-in started in-process on a loopback port and the app started by the Launcher's
// Driver (the stand-in host and the user's hands) on a fresh data folder, as ./run.sh joins them.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.Host;
using Launcher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanviZa.Tests
{
	public sealed class AppSession : IDisposable
	{
		readonly StringWriter output = new StringWriter();
		/// <summary>
		/// Offset into output already handed out by NewOutput; every call returns only the text
		/// written after it.
		/// </summary>
		int outputRead;

		public ApiServer.StandIn.Handle Server { get; private set; }
		public Driver Driver { get; private set; }
		public string DataDir { get; private set; }

		/// <summary>Starts the API stand-in and the app; with <paramref name="toTabs"/> picks the first region and accepts the agreement, so the app stands on TabHostForm.</summary>
		public static AppSession Start(bool toTabs = true, string dataDir = null, ApiServer.StandIn.Handle server = null)
		{
			var session = new AppSession();
			session.Server = server ?? ApiServer.StandIn.StartAsync("http://127.0.0.1:0", log: TextWriter.Null).GetAwaiter().GetResult();
			Environment.SetEnvironmentVariable("LANVIZA_API_URL", session.Server.Address);
			session.DataDir = dataDir ?? Directory.CreateTempSubdirectory("lanviza-test-").FullName;
			session.Driver = new Driver(session.output);
			session.Driver.Start(session.DataDir);
			session.Do("wait 20");
			if (toTabs)
			{
				// The region list and the agreement come only on a data folder not yet set up. A
				// reused dataDir may skip them, so each is tapped only if it is showing.
				if (session.Screen().StartsWith("PopupMenuListDialog"))
					session.Do("tap Москва", "wait 20");
				if (session.Screen().StartsWith("PopupUserAgreementDialog"))
					session.Do("tap btnAccept", "wait 10");
			}
			return session;
		}

		/// <summary>Runs the Launcher's lines; returns what they printed and what the app printed meanwhile (toasts, intents, exceptions).</summary>
		public string Do(params string[] lines)
		{
			var text = new StringBuilder();
			foreach (string line in lines)
			{
				string result = Driver.Execute(line);
				if (result.Length > 0)
					text.AppendLine(result);
			}
			return text.Append(NewOutput()).ToString();
		}

		public string Screen() => Driver.Execute("screen");

		/// <summary>What the app printed since the last call (TOAST:, INTENT:, EXCEPTION: lines).</summary>
		public string NewOutput()
		{
			string all = output.ToString();
			// The writer only grows, so the text from the offset on is exactly what is new.
			string result = all.Substring(outputRead);
			outputRead = all.Length;
			return result;
		}

		public T Invoke<T>(Func<T> func) => AndroidHost.Invoke(func);

		/// <summary>Stops the app only (the data folder and the server stay, for a restart).</summary>
		public void Quit()
		{
			Driver?.Dispose();
			Driver = null;
		}

		public void Dispose()
		{
			// The app is stopped first, so it is down before the server and its data folder go.
			Quit();
			Server?.DisposeAsync().AsTask().GetAwaiter().GetResult();
			// A folder that cannot be deleted is left behind rather than failing the test.
			try { Directory.Delete(DataDir, true); } catch (IOException) { }
		}
	}
}
