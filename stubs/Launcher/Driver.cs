// Stand-in for the user's hands: turns the Launcher's lines (screen, tap, type (text fields and pickers), item, tab, back, wait, location, push, notification, token, quit) into acts on the stand-in Android host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Host;
using Android.Views;
using Android.Widget;

namespace Launcher
{
	public sealed class Driver : IDisposable
	{
		readonly TextWriter output;
		bool started;

		/// <summary>A `back` whose settling waits for the next line: a `back` right after it reaches the app at once, as a double press does.</summary>
		bool backUnsettled;

		/// <param name="output">Where the app's TOAST/INTENT/NOTIFICATION/EXCEPTION lines go (standard output when null).</param>
		public Driver(TextWriter output = null)
		{
			this.output = output;
		}

		/// <summary>How long the app may run after each act before the next line is read (seconds).</summary>
		public double SettleSeconds { get; set; } = 3;

		/// <summary>True once the app has closed its last activity or `quit` was given.</summary>
		public bool Exited => !started || AndroidHost.HasExited;

		/// <summary>Starts the app (the assembly named LanviZa) with its data in <paramref name="dataDir"/>: prints and returns the "LAUNCHER: starting ..." line, then lets the app settle.</summary>
		public string Start(string dataDir)
		{
			Assembly app = Assembly.Load("LanviZa");
			AndroidHost.Output = output;
			Type main = AndroidHost.FindMainLauncher(app);
			string line = "LAUNCHER: starting " + main.Name;
			AndroidHost.Print(line);
			AndroidHost.Start(app, dataDir);
			started = true;
			AndroidHost.WaitIdle(SettleSeconds);
			return line;
		}

		/// <summary>Runs one line; returns what it prints (the screen for `screen`, a note when an act finds nothing).</summary>
		public string Execute(string line)
		{
			line = line?.Trim() ?? "";
			if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
				return "";
			int space = line.IndexOf(' ');
			string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
			string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			if (backUnsettled && command != "back")
				AndroidHost.WaitIdle(SettleSeconds);
			backUnsettled = false;
			try
			{
				switch (command)
				{
					case "screen":
						return Screen();
					case "wait":
						double seconds = rest.Length > 0 ? double.Parse(rest, CultureInfo.InvariantCulture) : 10;
						return AndroidHost.WaitIdle(seconds) ? "" : "LAUNCHER: still busy after " + seconds.ToString(CultureInfo.InvariantCulture) + " s";
					case "quit":
						Dispose();
						return "";
				}
				string result = Act(command, rest);
				if (command == "back")
					backUnsettled = true;
				else
					AndroidHost.WaitIdle(SettleSeconds);
				if (AndroidHost.HasExited)
					result = (result.Length > 0 ? result + Environment.NewLine : "") + "LAUNCHER: the app has closed";
				return result;
			}
			catch (LauncherException e)
			{
				return "LAUNCHER: " + e.Message;
			}
			catch (HostException e)
			{
				return "LAUNCHER: " + e.Message;
			}
		}

		string Act(string command, string rest)
		{
			switch (command)
			{
				case "tap":
					AndroidHost.Tap(Find(rest));
					return "";
				case "long":
					AndroidHost.LongPress(Find(rest));
					return "";
				case "type":
				{
					string[] parts = rest.Split(new[] { ' ' }, 2);
					View view = Find(parts[0], v => v is EditText || v is TimePicker || v is DatePicker);
					if (view is TimePicker || view is DatePicker)
					{
						// A picker takes HH:mm or dd.MM.yyyy, as the user turns its wheels
						if (!DateTime.TryParseExact(parts.Length > 1 ? parts[1] : "", view is TimePicker ? "H:mm" : "d.M.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value))
							throw new LauncherException(view is TimePicker ? "usage: type ID HH:mm" : "usage: type ID dd.MM.yyyy");
						AndroidHost.Invoke(() =>
						{
							if (view is TimePicker time)
							{
								time.CurrentHour = Java.Lang.Integer.ValueOf(value.Hour);
								time.CurrentMinute = Java.Lang.Integer.ValueOf(value.Minute);
							}
							else
								((DatePicker)view).DateTime = value;
						});
						return "";
					}
					if (!(view is TextView field))
						throw new LauncherException(parts[0] + " is not a text field");
					AndroidHost.Type(field, parts.Length > 1 ? parts[1] : "");
					return "";
				}
				case "item":
				{
					string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length != 2 || !int.TryParse(parts[1], out int n))
						throw new LauncherException("usage: item ID N");
					View list = Find(parts[0], v => AndroidHost.Rows(v) != null);
					AndroidHost.Item(list, n);
					return "";
				}
				case "tab":
					AndroidHost.Tap(FindTab(rest));
					return "";
				case "back":
					AndroidHost.Back();
					return "";
				case "location":
				{
					string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
						throw new LauncherException("usage: location LAT LON");
					AndroidHost.SetLocation(lat, lon);
					return "";
				}
				case "push":
					AndroidHost.Push(ParsePairs(rest));
					return "";
				case "notification":
					return AndroidHost.OpenNotification() ? "" : "LAUNCHER: no notification is shown";
				case "token":
					AndroidHost.Invoke(() => FirebaseHost.NewToken(rest.Length > 0 ? rest : null));
					return "";
				default:
					throw new LauncherException("unknown command '" + command + "'");
			}
		}

		public void Dispose()
		{
			if (!started)
				return;
			started = false;
			AndroidHost.Stop();
		}

		sealed class LauncherException : Exception
		{
			public LauncherException(string message) : base(message)
			{
			}
		}

		// Finding views on the top window

		HostWindow Top => AndroidHost.TopWindow ?? throw new LauncherException("no window is shown");

		/// <summary>The first visible view with that id name ("ID N": the N-th from 0, for an id repeated in rows), else an icon without id by its picture ("@drawable [N]"), else the first whose text contains <paramref name="key"/>.</summary>
		View Find(string key, Func<View, bool> filter = null)
		{
			if (key.Length == 0)
				throw new LauncherException("which view?");
			filter ??= v => true;
			string[] idN = key.Split(' ');
			int n = 0;
			bool isNth = idN.Length == 2 && int.TryParse(idN[1], out n);
			HostWindow top = Top;
			View found = AndroidHost.Invoke(() =>
			{
				List<View> views = Visible(top.Root).ToList();
				return (isNth ? views.Where(v => v.Id != -1 && AndroidHost.IdName(v.Id) == idN[0] && filter(v)).Skip(n).FirstOrDefault() : null)
					?? views.FirstOrDefault(v => v.Id != -1 && AndroidHost.IdName(v.Id) == key && filter(v))
					?? views.Where(v => v.Id == -1 && "@" + AndroidHost.ImageName(v) == idN[0] && filter(v)).Skip(isNth ? n : 0).FirstOrDefault()
					?? views.FirstOrDefault(v => v is TextView t && t.Text.Contains(key, StringComparison.Ordinal) && filter(v))
					?? views.FirstOrDefault(v => v is TextView t && t.Text.Contains(key, StringComparison.OrdinalIgnoreCase) && filter(v))
					?? views.FirstOrDefault(v => v is TextView t && (t.Hint ?? "").Contains(key, StringComparison.OrdinalIgnoreCase) && filter(v));
			});
			return found ?? throw new LauncherException("no visible view matches '" + key + "'");
		}

		View FindTab(string key)
		{
			View indicator = AndroidHost.Invoke(() =>
			{
				Activity root = AndroidHost.Activities.LastOrDefault();
				TabHost host = root?.FindViewById(Android.Resource.Id.TabHost) as TabHost;
				if (host?.TabWidget == null)
					return null;
				TabWidget tabs = host.TabWidget;
				if (int.TryParse(key, out int index))
					return tabs.GetChildTabViewAt(index);
				for (int i = 0; i < tabs.TabCount; i++)
				{
					View v = tabs.GetChildTabViewAt(i);
					if (string.Equals(v.Tag?.ToString(), key, StringComparison.OrdinalIgnoreCase) || Texts(v).Any(t => t.Contains(key, StringComparison.OrdinalIgnoreCase)))
						return v;
				}
				return null;
			});
			return indicator ?? throw new LauncherException("no tab matches '" + key + "'");
		}

		static IEnumerable<View> Visible(View view)
		{
			if (view.Visibility != ViewStates.Visible)
				yield break;
			yield return view;
			if (view is ViewGroup group)
			{
				for (int i = 0; i < group.ChildCount; i++)
				{
					foreach (View v in Visible(group.GetChildAt(i)))
						yield return v;
				}
			}
		}

		static IEnumerable<string> Texts(View view) => Visible(view).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrWhiteSpace(t));

		// The screen

		string Screen()
		{
			HostWindow top = AndroidHost.TopWindow;
			if (top == null)
				return "(no window)";
			return AndroidHost.Invoke(() =>
			{
				var sb = new StringBuilder();
				sb.Append(top.Name);
				Print(sb, top.Root, 1);
				return sb.ToString();
			});
		}

		static void Print(StringBuilder sb, View view, int depth)
		{
			if (view.Visibility != ViewStates.Visible)
				return;
			bool frame = AndroidHost.IsWindowFrame(view);
			if (!frame)
			{
				sb.AppendLine().Append(new string(' ', depth * 2)).Append(Describe(view));
				IReadOnlyList<KeyValuePair<int, View>> rows = AndroidHost.Rows(view);
				if (rows != null)
				{
					int current = view is AndroidX.ViewPager.Widget.ViewPager vp ? vp.CurrentItem : -1;
					foreach (KeyValuePair<int, View> row in rows)
					{
						if (row.Value.Visibility != ViewStates.Visible)
							continue;
						sb.AppendLine().Append(new string(' ', (depth + 1) * 2)).Append('[').Append(row.Key).Append(']').Append(row.Key == current ? "* " : " ").Append(string.Join(" | ", Texts(row.Value)));
					}
					return;
				}
				depth++;
			}
			if (view is ViewGroup group)
			{
				for (int i = 0; i < group.ChildCount; i++)
					Print(sb, group.GetChildAt(i), depth);
			}
		}

		static string Describe(View view)
		{
			var sb = new StringBuilder(view.GetType().Name);
			if (view.Id != -1)
				sb.Append(" #").Append(AndroidHost.IdName(view.Id));
			if (view is TextView t)
			{
				if (t.Text.Length > 0 || t is EditText)
					sb.Append(" \"").Append(t.Text.Replace("\n", "\\n")).Append('"');
				if (!string.IsNullOrEmpty(t.Hint))
					sb.Append(" [").Append(t.Hint).Append(']');
			}
			if (view.Id == -1 && AndroidHost.ImageName(view) is string image)
				sb.Append(" @").Append(image);
			if (view is TimePicker time)
				sb.Append(' ').Append(((int)time.CurrentHour).ToString("00")).Append(':').Append(((int)time.CurrentMinute).ToString("00"));
			if (view is DatePicker date)
				sb.Append(' ').Append(date.DateTime.ToString("dd.MM.yyyy"));
			if (view is Android.Webkit.WebView web && web.Url != null)
				sb.Append(' ').Append(web.Url);
			if (view is CompoundButton c && c.Checked)
				sb.Append(" (checked)");
			if (!view.Enabled)
				sb.Append(" (disabled)");
			return sb.ToString();
		}

		/// <summary>KEY=VALUE pairs; a value may be quoted to hold spaces.</summary>
		static Dictionary<string, string> ParsePairs(string text)
		{
			var result = new Dictionary<string, string>();
			int i = 0;
			while (i < text.Length)
			{
				while (i < text.Length && text[i] == ' ')
					i++;
				int eq = text.IndexOf('=', i);
				if (i >= text.Length)
					break;
				if (eq < 0)
					throw new LauncherException("usage: push KEY=VALUE ...");
				string key = text.Substring(i, eq - i);
				i = eq + 1;
				string value;
				if (i < text.Length && text[i] == '"')
				{
					int end = text.IndexOf('"', i + 1);
					if (end < 0)
						end = text.Length;
					value = text.Substring(i + 1, end - i - 1);
					i = end + 1;
				}
				else
				{
					int end = text.IndexOf(' ', i);
					if (end < 0)
						end = text.Length;
					value = text.Substring(i, end - i);
					i = end;
				}
				result[key] = value;
			}
			return result;
		}
	}
}
