// Stand-in for the Android host (Mono.Android): Application, Service, BroadcastReceiver and the manifest attributes the app declares.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
	public class Application : ContextWrapper
	{
		public Application() : base((Context)null)
		{
		}

		protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		internal void AttachHost() => Attach(new HostContext());

		/// <summary>The application's context (Xamarin's Application.Context).</summary>
		public static Context Context => AndroidHost.Application;

		public virtual void OnCreate()
		{
		}

		/// <summary>The base context of the application (Android's ContextImpl).</summary>
		sealed class HostContext : Context
		{
		}
	}

	/// <summary>
	/// There is no OnBind to override here, unlike Android's Service, where subclasses must
	/// implement it.
	/// </summary>
	public abstract class Service : ContextWrapper
	{
		protected Service() : base((Context)null)
		{
		}

		/// <summary>
		/// The service takes the application object as its base context, whereas Android gives each
		/// service a context of its own.
		/// </summary>
		internal void AttachHost() => Attach(AndroidHost.Application);

		public virtual void OnCreate()
		{
		}

		public virtual void OnDestroy()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Name { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool Exported { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public sealed class ApplicationAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
		public string[] Categories { get; set; }
	}
}

namespace Android.Content
{
	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver()
		{
		}

		public abstract void OnReceive(Context context, Intent intent);

		/// <summary>The host keeps no process alive for a broadcast, so an asynchronous receiver has nothing to hold: its result only marks the end.</summary>
		public PendingResult GoAsync() => new PendingResult();

		public sealed class PendingResult : Java.Lang.Object
		{
			internal PendingResult()
			{
			}

			public void Finish()
			{
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Exported { get; set; }
		public string Permission { get; set; }
	}

}
