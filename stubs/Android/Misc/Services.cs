// Stand-in for the Android host (Mono.Android): system services with no visible effect here (keyboard, vibration, clipboard, network state); they keep what they are given.
using System;
using Android.Runtime;
using Android.Views;

namespace Android.Views.InputMethods
{
	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		NotAlways = 2,
	}

	/// <summary>The soft keyboard: only whether it is shown is kept.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsAcceptingText { get; private set; }

		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => IsAcceptingText = !IsAcceptingText;

		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			IsAcceptingText = true;
			return true;
		}

		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
		{
			IsAcceptingText = false;
			return true;
		}
	}
}

namespace Android.OS
{
	public interface IBinder : IJavaObject
	{
	}

	internal sealed class Binder : Java.Lang.Object, IBinder
	{
	}

	public class VibrationEffect : Java.Lang.Object
	{
		public const int DefaultAmplitude = -1;

		VibrationEffect(long milliseconds)
		{
			Milliseconds = milliseconds;
		}

		internal long Milliseconds { get; }

		public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect(milliseconds);
	}

	/// <summary>No motor here: a vibration does nothing.</summary>
	public class Vibrator : Java.Lang.Object
	{
		public void Vibrate(VibrationEffect vibe)
		{
		}

		public void Vibrate(long milliseconds)
		{
		}
	}

	public class VibratorManager : Java.Lang.Object
	{
		internal VibratorManager(Vibrator vibrator)
		{
			DefaultVibrator = vibrator;
		}

		public Vibrator DefaultVibrator { get; }
	}
}

namespace Android.Content
{
	public class ClipData : Java.Lang.Object
	{
		ClipData(string label, string text)
		{
			Label = label;
			Text = text;
		}

		internal string Label { get; }
		internal string Text { get; }

		public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
	}

	public class ClipboardManager : Java.Lang.Object
	{
		public ClipData PrimaryClip { get; set; }
	}
}

namespace Android.Net
{
	/// <summary>The host is online: the app's requests go over the machine's network.</summary>
	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnectedOrConnecting => true;
	}
}
