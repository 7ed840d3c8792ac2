// Stand-in for the Android host (Mono.Android): Android.Locations — no fix until the host gives one; then the registered listeners hear of it.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		public Location(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
		public long Time { get; set; }

		/// <summary>Great-circle distance in metres (WGS84 mean radius).</summary>
		public float DistanceTo(Location dest)
		{
			// Uses a spherical haversine formula, unlike Android, which measures on the WGS84
			// ellipsoid, so distances can differ slightly.
			const double R = 6371008.8;
			double lat1 = Latitude * Math.PI / 180, lat2 = dest.Latitude * Math.PI / 180;
			double dLat = lat2 - lat1, dLon = (dest.Longitude - Longitude) * Math.PI / 180;
			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			return (float)(R * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
		}
	}

	public enum Availability
	{
	}

	public interface ILocationListener : IJavaObject
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Bundle extras);
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";

		internal static readonly LocationManager Instance = new LocationManager();
		static readonly List<KeyValuePair<string, ILocationListener>> listeners = new List<KeyValuePair<string, ILocationListener>>();
		static Location last;

		LocationManager()
		{
		}

		internal static void Reset()
		{
			listeners.Clear();
			last = null;
		}

		/// <summary>The host's fix: both providers report it to their listeners.</summary>
		internal static void Fix(double latitude, double longitude)
		{
			last = new Location(GpsProvider) { Latitude = latitude, Longitude = longitude, Accuracy = 5, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
			foreach (KeyValuePair<string, ILocationListener> l in listeners.ToArray())
				l.Value.OnLocationChanged(new Location(l.Key) { Latitude = latitude, Longitude = longitude, Accuracy = last.Accuracy, Time = last.Time });
		}

		/// <summary>
		/// Always true for these two providers whatever the device settings, unlike Android.
		/// </summary>
		public bool IsProviderEnabled(string provider) => provider == GpsProvider || provider == NetworkProvider;

		/// <summary>
		/// The time and distance limits are ignored, and a repeat call adds a second entry, whereas
		/// Android replaces the listener's earlier request.
		/// </summary>
		public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener) => listeners.Add(new KeyValuePair<string, ILocationListener>(provider, listener));

		public void RemoveUpdates(ILocationListener listener) => listeners.RemoveAll(l => l.Value == listener);

		public Location GetLastKnownLocation(string provider) => last == null ? null : new Location(provider) { Latitude = last.Latitude, Longitude = last.Longitude, Accuracy = last.Accuracy, Time = last.Time };
	}
}
