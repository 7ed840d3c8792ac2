// Stand-in for the Android host: what the Launcher and the tests use to start the app, act as the user and look at the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
	/// <summary>The top window: its name (activity chain or dialog class) and its root view.</summary>
	public sealed class HostWindow
	{
		internal HostWindow(string name, View root)
		{
			Name = name;
			Root = root;
		}

		public string Name { get; }
		public View Root { get; }
	}

	/// <summary>A host call that cannot be done as asked (no such row...); the app's own exceptions are printed instead.</summary>
	public sealed class HostException : Exception
	{
		public HostException(string message) : base(message)
		{
		}
	}

	public static class AndroidHost
	{
		static readonly object outputGate = new object();
		static readonly TextWriter standardOutput = Console.Out;
		static MainLoop loop;
		static TextWriter output;

		/// <summary>Where TOAST/INTENT/NOTIFICATION lines and uncaught exceptions are written (standard output by default).</summary>
		public static TextWriter Output
		{
			get => output ?? standardOutput;
			set => output = value;
		}

		internal static Assembly AppAssembly { get; private set; }

		internal static string DataDirectory { get; private set; }

		internal static Application Application { get; set; }

		internal static string PackageName { get; private set; }

		public static string VersionName { get; private set; }

		internal static int VersionCode { get; private set; }

		/// <summary>True once the last activity has finished (the app closed itself).</summary>
		public static bool HasExited => ActivityThread.HasExited;

		internal static MainLoop Loop => loop ??= new MainLoop();

		internal static View FocusedView { get; set; }

		/// <summary>Starts the app: the main thread, the [Application] class (its OnCreate), then the MainLauncher activity.</summary>
		public static void Start(Assembly app, string dataDirectory)
		{
			AppAssembly = app;
			// The app's own Console writes are its logcat: they go to standard error, the host's lines stay on standard output.
			if (Console.Out == standardOutput)
				Console.SetOut(Console.Error);
			DataDirectory = Path.GetFullPath(dataDirectory);
			Directory.CreateDirectory(DataDirectory);
			// the device's locale: the app is Russian
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
			HttpWatch.Install();
			ReadAppIdentity(app);
			ResourceMap.Load(app);
			Type main = ActivityThread.FindMainLauncher(app);
			Invoke(() =>
			{
				Application = ActivityThread.CreateApplication(app);
				ActivityThread.StartActivity(Application, new Android.Content.Intent(Application, main), null, null, -1, null);
			});
		}

		/// <summary>The activity marked [Activity(MainLauncher = true)] in the app assembly.</summary>
		public static Type FindMainLauncher(Assembly app) => ActivityThread.FindMainLauncher(app);

		/// <summary>The package name (AppConfig.PackageName) and the version of the app assembly.</summary>
		static void ReadAppIdentity(Assembly app)
		{
			PackageName = (string)app.GetTypes().First(t => t.Name == "AppConfig").GetField("PackageName").GetValue(null);
			Version v = app.GetName().Version;
			VersionName = app.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion.Split('+')[0];
			VersionCode = v.Major * 10000 + v.Minor * 100 + v.Build;
		}

		/// <summary>Stops the main thread; activities are not destroyed (the process ends, as when Android kills it).</summary>
		public static void Stop()
		{
			loop?.Quit();
			loop = null;
			FocusedView = null;
			Application = null;
			ActivityThread.Reset();
			WindowList.Reset();
			Android.Locations.LocationManager.Reset();
		}

		public static T Invoke<T>(Func<T> func) => Loop.Invoke(func);

		/// <summary>A user's act on the main thread: what the app throws is printed (EXCEPTION: ...), not passed on.</summary>
		static T Act<T>(Func<T> func) => Loop.Invoke(() =>
		{
			try
			{
				return func();
			}
			catch (Exception e) when (!(e is HostException))
			{
				ReportException(e);
				return default;
			}
		});

		static void Act(Action action) => Act<object>(() =>
		{
			action();
			return null;
		});

		public static void Invoke(Action action) => Loop.Invoke<object>(() =>
		{
			action();
			return null;
		});

		internal static void Post(Action action) => Loop.Post(action);

		/// <summary>Lets the app run until its queue is empty, no async-void work or HTTP request is outstanding and no delayed post is due within the wait; false when <paramref name="seconds"/> ran out first.</summary>
		public static bool WaitIdle(double seconds) => Loop.WaitIdle(TimeSpan.FromSeconds(seconds));

		public static void Print(string line)
		{
			lock (outputGate)
			{
				Output.WriteLine(line);
				Output.Flush();
			}
		}

		internal static void ReportException(Exception e)
		{
			if (e is TargetInvocationException tie && tie.InnerException != null)
				e = tie.InnerException;
			Print("EXCEPTION: " + e);
		}

		internal static Java.IO.File DataFolder(string sub)
		{
			string path = Path.Combine(DataDirectory, sub);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		// Looking at the screen

		/// <summary>The top-level activities, bottom first.</summary>
		public static IReadOnlyList<Activity> Activities => Invoke(() => (IReadOnlyList<Activity>)ActivityThread.Stack.ToArray());

		/// <summary>The window the user sees: the last shown dialog of the top activity, else the top activity (with its embedded chain in the name).</summary>
		public static HostWindow TopWindow => Invoke(() =>
		{
			Activity top = ActivityThread.Top;
			if (top == null)
				return null;
			HostWindow dialog = WindowList.TopFor(top);
			if (dialog != null)
				return dialog;
			LayoutPass(top.Window.DecorView);
			return new HostWindow(string.Join(" > ", Chain(top).Select(a => a.GetType().Name)), top.Window.DecorView);
		});

		/// <summary>The activity and its current embedded children (tab, then group child).</summary>
		internal static IEnumerable<Activity> Chain(Activity top)
		{
			for (Activity a = top; a != null; a = (a as ActivityGroup)?.LocalActivityManager.CurrentActivity)
				yield return a;
		}

		/// <summary>True for the frames a window adds around its content (not part of the app's layout).</summary>
		public static bool IsWindowFrame(View view) => view is DecorView || (view?.Id == Android.Resource.Id.Content && view.Parent is DecorView);

		/// <summary>Rows of a list or pager: position and view of each row built now.</summary>
		public static IReadOnlyList<KeyValuePair<int, View>> Rows(View view)
		{
			switch (view)
			{
				case AdapterView av:
					return av.Rows.ToList();
				case AndroidX.ViewPager.Widget.ViewPager vp:
					return vp.Pages.ToList();
				default:
					return null;
			}
		}

		public static string IdName(int id) => ResourceMap.IdName(id);

		public static int IdValue(string name) => ResourceMap.IdValue(name);

		/// <summary>The Resource.Drawable name of the picture an ImageView shows, else null (how the user tells icons without text apart).</summary>
		public static string ImageName(View view) => view is ImageView image && image.Drawable != null ? ResourceMap.Name("Drawable", image.Drawable.ResourceId) : null;

		// Acting as the user (call from outside the main thread)

		/// <summary>A tap on the view: the touch goes to the innermost view that takes it (touch listener, clickable view, list row).</summary>
		public static void Tap(View view) => Act(() => Touch.Tap(view));

		/// <summary>A long press: touch down, the long-press time passes (the main thread runs), touch up.</summary>
		public static void LongPress(View view)
		{
			var press = Act(() => Touch.Down(view));
			System.Threading.Thread.Sleep(600);
			Act(() => Touch.Up(press, true));
		}

		/// <summary>Typing: the field takes focus, then gets the text (TextChanged and the watchers run).</summary>
		public static void Type(TextView view, string text) => Act(() =>
		{
			view.RequestFocus();
			view.Text = text;
			if (view is EditText edit)
				edit.SetSelection(text.Length);
		});

		/// <summary>Row <paramref name="position"/> of a list (its item click; when the app listens on the row's own views instead, a tap on the first of them) or pager (page change).</summary>
		public static void Item(View view, int position) => Act(() =>
		{
			switch (view)
			{
				case AdapterView av:
					View row = av.RowAt(position);
					if (row == null)
						throw new HostException("no row " + position + " in " + view);
					if (av.HasItemClick)
						av.PerformItemClick(position);
					else
						Touch.Tap(FirstTouchable(row) ?? row);
					break;
				case AndroidX.ViewPager.Widget.ViewPager vp:
					vp.SetCurrentItem(position, true);
					break;
				default:
					throw new HostException(view + " has no rows");
			}
		});

		static View FirstTouchable(View view)
		{
			if (view.Visibility != ViewStates.Visible)
				return null;
			if (view.HasOnClickListeners || view.HasTouchListener)
				return view;
			if (view is ViewGroup group)
			{
				for (int i = 0; i < group.ChildCount; i++)
				{
					View found = FirstTouchable(group.GetChildAt(i));
					if (found != null)
						return found;
				}
			}
			return null;
		}

		/// <summary>The back button: the top dialog, else the key goes to the innermost embedded activity first.</summary>
		public static void Back() => Act(() =>
		{
			Activity top = ActivityThread.Top;
			if (top == null)
				return;
			if (WindowList.Back(top))
				return;
			top.DispatchBack();
		});

		/// <summary>The device's position fix, as the location providers report it.</summary>
		public static void SetLocation(double latitude, double longitude) => Act(() => Android.Locations.LocationManager.Fix(latitude, longitude));

		/// <summary>A push message arriving: handed to the app's [BroadcastReceiver]s and its messaging [Service].</summary>
		public static void Push(IDictionary<string, string> data) => Act(() => ActivityThread.DeliverPush(data));

		/// <summary>A tap on the newest notification in the status bar (its content intent fires); false when none is shown.</summary>
		public static bool OpenNotification() => Act(() => Android.App.NotificationManager.OpenNewest());

		/// <summary>True when the view's window is on screen: a showing dialog, or the top activity (with its embedded children).</summary>
		internal static bool IsInShownWindow(View view)
		{
			if (!(view.RootView is DecorView decor))
				return false;
			if (decor.Window.Owner is Dialog dialog)
				return dialog.IsShowing;
			Activity a = decor.Window.Context as Activity;
			while (a?.Parent != null)
				a = a.Parent;
			return a != null && a == ActivityThread.Top && !a.IsDestroyed;
		}

		// Layout

		internal static void ScheduleLayout(View view)
		{
			View root = view;
			while (root.Parent is View p)
				root = p;
			if (root is DecorView decor && !decor.LayoutPending)
			{
				decor.LayoutPending = true;
				Loop.Post(() => LayoutPass(decor));
			}
		}

		internal static void LayoutPass(View root)
		{
			root.PerformLayoutPass(Android.Util.DisplayMetrics.Default.WidthPixels, Android.Util.DisplayMetrics.Default.HeightPixels);
			if (root is DecorView decor)
				decor.LayoutPending = false;
		}
	}
}
