// Stand-in for the Android host: Context.GetSystemService — the services the app asks for.
using Android.Content;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Host
{
	internal static class SystemServices
	{
		static readonly InputMethodManager inputMethods = new InputMethodManager();
		static readonly ConnectivityManager connectivity = new ConnectivityManager();
		static readonly Vibrator vibrator = new Vibrator();
		static readonly VibratorManager vibratorManager = new VibratorManager(vibrator);
		static readonly ClipboardManager clipboard = new ClipboardManager();

		public static Java.Lang.Object Get(Context context, string name)
		{
			switch (name)
			{
				case Context.LayoutInflaterService:
					return LayoutInflater.From(context);
				case Context.InputMethodService:
					return inputMethods;
				case Context.ConnectivityService:
					return connectivity;
				case Context.VibratorService:
					return vibrator;
				case Context.VibratorManagerService:
					return vibratorManager;
				case Context.ClipboardService:
					return clipboard;
				case Context.LocationService:
					return LocationManager.Instance;
				// Names not handled above, such as Context.NotificationService, give null in this
				// stub, whereas Android returns a service for them.
				default:
					return null;
			}
		}
	}
}
