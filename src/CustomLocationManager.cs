/*
 * Wraps the Android location service: on construction it subscribes to GPS updates and, unless the
 * external config limits it to GPS, to network updates too, with every fix re-raised as a
 * LocationInfo through the LocationChanged event. GetLastKnownLocation reads the cached GPS fix
 * and falls back to the network provider. Dispose stops the updates and releases the manager.
 */
using AndroidX.Core.Content;
using Android.Content;
using Android.Locations;
using Android.OS;

namespace LanviZa
{
	public class CustomLocationManager : Java.Lang.Object, ILocationListener
	{
		private bool isListener = false;
		public bool IsListener => isListener;

		/// <summary>
		/// Minimum time between updates in milliseconds; the distance constants are minimum moves
		/// in metres, and GpsDistanceChange also serves as the threshold in
		/// LocationExtension.IsChange.
		/// </summary>
		private const int minTime = 10000;
		public const int GpsDistanceChange = 1;
		public const int NetworkDistanceChange = 10;

		private readonly Context context;
		private readonly bool locationOnlyGpsProvider;
		private LocationManager locationManager;

		public delegate void EventOnLocationChanged(LocationInfo location);
		public event EventOnLocationChanged LocationChanged;

		public CustomLocationManager(Context context)
		{
			this.context = context;
			locationOnlyGpsProvider = AppConfig.External.LocationOnlyGpsProvider;
			locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
			StartListener();
		}

		/// <summary>
		/// If the GPS request throws, the method returns before the network request and isListener
		/// stays false. If only the network request throws, GPS updates keep coming but isListener
		/// still reports false.
		/// </summary>
		public void StartListener()
		{
			if (locationManager == null)
			{
				return;
			}
			try
			{
				locationManager.RequestLocationUpdates(LocationManager.GpsProvider, minTime, GpsDistanceChange, this);
			}
			catch { return; }
			if (!locationOnlyGpsProvider)
			try
			{
				locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, minTime, NetworkDistanceChange, this);
			}
			catch { return; }
			isListener = true;
		}

		public void StopListener()
		{
			if (locationManager == null)
			{
				return;
			}
			locationManager.RemoveUpdates(this);
			isListener = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (locationManager != null)
			{
				StopListener();
				locationManager.Dispose();
				locationManager = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Exceptions from either provider are swallowed, so the result is null when no cached fix
		/// can be read.
		/// </summary>
		public LocationInfo GetLastKnownLocation
		{
			get
			{
				if (locationManager == null)
				{
					return null;
				}
				LocationInfo location = null;
				try
				{
					location = LocationExtension.GetLocationInfo(locationManager.GetLastKnownLocation(LocationManager.GpsProvider));
				}
				catch { }
				if (location == null && !locationOnlyGpsProvider)
				{
					try
					{
						location = LocationExtension.GetLocationInfo(locationManager.GetLastKnownLocation(LocationManager.NetworkProvider));
					}
					catch { }
				}
				return location;
			}
		}

		/// <summary>
		/// True only when the manager exists, the GPS provider is enabled and fine location
		/// permission is granted; the network provider is not checked.
		/// </summary>
		public bool IsAvailable => locationManager != null && locationManager.IsProviderEnabled(LocationManager.GpsProvider) && ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted;

		public void OnLocationChanged(Android.Locations.Location location)
		{
			LocationChanged?.Invoke(LocationExtension.GetLocationInfo(location));
		}

		/// <summary>
		/// Enabling or disabling a provider raises LocationChanged with the last known fix, which
		/// can be null.
		/// </summary>
		public void OnProviderEnabled(string provider)
		{
			LocationChanged?.Invoke(GetLastKnownLocation);
		}

		public void OnProviderDisabled(string provider)
		{
			LocationChanged?.Invoke(GetLastKnownLocation);
		}

		public void OnStatusChanged(string provider, Availability status, Bundle extras)
		{
		}
	}
}
