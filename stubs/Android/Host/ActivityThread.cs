// Stand-in for the Android host: the activity stack, activity launch flags, results, broadcasts and intents to other apps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Host
{
	internal static class ActivityThread
	{
		static readonly List<Activity> stack = new List<Activity>();

		public static IReadOnlyList<Activity> Stack => stack;

		public static Activity Top => stack.LastOrDefault(a => !a.IsFinishing) ?? stack.LastOrDefault();

		public static bool HasExited { get; private set; }

		public static void Reset()
		{
			services.Clear();
			stack.Clear();
			HasExited = false;
		}

		static IEnumerable<Type> AppTypes => AndroidHost.AppAssembly.GetTypes();

		public static Type FindMainLauncher(Assembly app) => app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

		/// <summary>The app's [Application] class, made with the Xamarin constructor as Android does.</summary>
		public static Application CreateApplication(Assembly app)
		{
			Type type = AppTypes.First(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
			var application = (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
			application.AttachHost();
			AndroidHost.Application = application;
			application.OnCreate();
			return application;
		}

		/// <summary>The app's activity class an intent names (an intent made with the class); null for other apps.</summary>
		public static Type ResolveActivity(Intent intent) => intent.Component?.Type;

		public static Activity Instantiate(Type type) => (Activity)Activator.CreateInstance(type, true);

		public static void StartActivity(Context from, Intent intent, Activity resultTo, string resultWho, int requestCode, Bundle options)
		{
			// Only an intent that names an activity class launches; an implicit intent that the
			// app's own intent filters would match on Android is printed instead.
			Type type = ResolveActivity(intent);
			if (type == null)
			{
				PrintIntent(intent);
				return;
			}
			var copy = new Intent(intent);
			AndroidHost.Loop.Post(() => Launch(type, copy, requestCode >= 0 ? resultTo : null, resultWho, requestCode));
		}

		/// <summary>An intent for another app (browser, dialer, maps, share...): printed, nothing else.</summary>
		static void PrintIntent(Intent intent)
		{
			if (intent.Action == Intent.ActionChooser && intent.Extras?.Values.TryGetValue(Intent.ExtraIntent, out object inner) == true && inner is Intent target)
				intent = target;
			string text = intent.Data?.ToString() ?? intent.GetStringExtra(Intent.ExtraText) ?? intent.Type ?? intent.Component?.PackageName ?? "";
			AndroidHost.Print("INTENT: " + (intent.Action ?? intent.Component?.ClassName ?? "") + " " + text);
		}

		static void Launch(Type type, Intent intent, Activity resultTo, string resultWho, int requestCode)
		{
			ActivityAttribute attr = type.GetCustomAttribute<ActivityAttribute>();
			bool singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0 || attr?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop;
			Activity top = Top;
			if ((intent.Flags & ActivityFlags.ClearTop) != 0)
			{
				Activity existing = stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
				if (existing != null)
				{
					foreach (Activity a in stack.Skip(stack.IndexOf(existing) + 1).Reverse().ToArray())
						Destroy(a);
					if (singleTop)
					{
						Redeliver(existing, intent);
						return;
					}
					Destroy(existing);
					top = Top;
				}
			}
			else if (singleTop && top != null && top.GetType() == type && !top.IsFinishing)
			{
				Redeliver(top, intent);
				return;
			}
			Activity activity = Instantiate(type);
			activity.AttachTo(AndroidHost.Application, intent, null, null);
			activity.ResultTo = resultTo;
			activity.ResultWho = resultWho;
			activity.RequestCode = requestCode;
			top?.PerformPause();
			stack.Add(activity);
			HasExited = false;
			activity.PerformCreate();
			if (!activity.IsFinishing)
				activity.PerformResume();
			if (top != null && !top.IsFinishing && top.LifeState != Activity.State.Destroyed)
				top.PerformStop();
		}

		static void Redeliver(Activity activity, Intent intent)
		{
			bool resumed = activity.LifeState == Activity.State.Resumed;
			activity.PerformPause();
			// The new intent replaces Intent before OnNewIntent runs, whereas Android leaves
			// Intent unchanged until the activity calls SetIntent.
			activity.Intent = intent;
			activity.PerformNewIntent(intent);
			if (resumed || activity == Top)
				activity.PerformResume();
		}

		/// <summary>Finish(): the activity leaves the stack on the next turn of the main loop; its result goes to the caller before the caller resumes.</summary>
		public static void Finish(Activity activity)
		{
			if (activity.IsFinishing)
				return;
			activity.IsFinishing = true;
			AndroidHost.Loop.Post(() => Remove(activity));
		}

		static void Remove(Activity activity)
		{
			if (!stack.Contains(activity))
				return;
			bool wasTop = stack.LastOrDefault() == activity;
			activity.PerformPause();
			stack.Remove(activity);
			if (activity.ResultTo != null && activity.RequestCode >= 0 && !activity.ResultTo.IsDestroyed)
				activity.ResultTo.DispatchActivityResult(activity.ResultWho, activity.RequestCode, activity.ResultCode, activity.ResultData);
			if (wasTop)
			{
				Activity next = stack.LastOrDefault(a => !a.IsFinishing);
				next?.PerformResume();
			}
			activity.PerformDestroy();
			if (stack.Count == 0)
				HasExited = true;
		}

		static void Destroy(Activity activity)
		{
			activity.IsFinishing = true;
			activity.PerformPause();
			stack.Remove(activity);
			activity.PerformDestroy();
		}

		// Broadcasts

		/// <summary>A broadcast reaches the app's manifest receivers ([BroadcastReceiver] with a matching [IntentFilter] action).</summary>
		static void SendBroadcast(Intent intent)
		{
			foreach (Type t in AppTypes.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null))
			{
				if (t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
					AndroidHost.Loop.Post(() => ((BroadcastReceiver)Activator.CreateInstance(t, true)).OnReceive(AndroidHost.Application, intent));
			}
		}

		// Push messages

		static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();

		/// <summary>A push: the c2dm RECEIVE broadcast with the data as extras, then the app's messaging service's OnMessageReceived (on a worker thread, as FCM calls it).</summary>
		public static void DeliverPush(IDictionary<string, string> data)
		{
			var intent = new Intent("com.google.android.c2dm.intent.RECEIVE");
			foreach (KeyValuePair<string, string> kv in data)
				intent.PutExtra(kv.Key, kv.Value);
			SendBroadcast(intent);
			foreach (Type t in AppTypes.Where(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ServiceAttribute>() != null))
			{
				// Each service type is created once and kept for later pushes without being
				// destroyed; on a device the messaging service can be stopped between messages.
				if (!services.TryGetValue(t, out Service service))
				{
					service = (Service)Activator.CreateInstance(t, true);
					service.AttachHost();
					service.OnCreate();
					services[t] = service;
				}
				var messaging = (Firebase.Messaging.FirebaseMessagingService)service;
				var message = new Firebase.Messaging.RemoteMessage(data);
				var work = new ItemContext(AndroidHost.Loop);
				work.OperationStarted();
				System.Threading.Tasks.Task.Run(() =>
				{
					try
					{
						messaging.OnMessageReceived(message);
					}
					catch (Exception e)
					{
						AndroidHost.ReportException(e);
					}
					finally
					{
						work.OperationCompleted();
					}
				});
			}
		}
	}
}
