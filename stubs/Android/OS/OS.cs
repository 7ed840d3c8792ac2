// Stand-in for the Android host (Mono.Android): Android.OS — the main looper and handlers (they post to the host's main thread), build information.
using System;
using Android.Host;
using Android.Runtime;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		Looper()
		{
		}

		/// <summary>The main thread's looper (the only looper the stand-in runs).</summary>
		public static Looper MainLooper { get; } = new Looper();
	}

	public class Handler : Java.Lang.Object
	{
		public Handler(Looper looper)
		{
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			AndroidHost.Loop.Post(action, delayMillis, this, action);
			return true;
		}

		public void RemoveCallbacks(Action action) => AndroidHost.Loop.Remove(this, action);

	}

	public enum BuildVersionCodes
	{
		Kitkat = 19,
		O = 26,
		R = 30,
		S = 31,
		Tiramisu = 33,
	}

	public static class Build
	{
		public static string Fingerprint => "lanviza/standin/host:13/TQ3A/1:user/release-keys";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
		}
	}
}
