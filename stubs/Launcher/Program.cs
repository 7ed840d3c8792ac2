// Stand-in for the Android host's part of starting the app: finds the MainLauncher activity of the app assembly.
using System;
using System.Linq;
using System.Reflection;

namespace Launcher
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Assembly app = typeof(LanviZa.AppLocalization).Assembly;
			Type main = app.GetTypes().FirstOrDefault(t => t.GetCustomAttributesData().Any(a => a.AttributeType.Name == "ActivityAttribute" && a.NamedArguments.Any(n => n.MemberName == "MainLauncher" && Equals(n.TypedValue.Value, true))));
			Console.WriteLine(main == null ? "LAUNCHER: the app assembly has no MainLauncher activity yet" : "LAUNCHER: starting " + main.Name);
			return 0;
		}
	}
}
