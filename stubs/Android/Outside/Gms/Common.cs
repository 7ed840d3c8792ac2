// Stand-in for the Google Play services binding (Xamarin.GooglePlayServices.Basement): the services are present on the stand-in device (its map is the Maps stand-in).
using Android.Content;

namespace Android.Gms.Common
{
	public static class ConnectionResult
	{
		public const int Success = 0;
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		/// <summary>Version of the client library the app is built with.</summary>
		public const int GooglePlayServicesVersionCode = 12451000;

		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
	}

	public static class GooglePlayServicesUtil
	{
		public const int GooglePlayServicesVersionCode = GoogleApiAvailability.GooglePlayServicesVersionCode;
	}
}
