/*
 * Converts between Android Location objects and LocationInfo and compares two LocationInfo
 * positions, treating a move of more than CustomLocationManager.GpsDistanceChange metres, or a
 * change between null and non-null, as a change.
 */
using Android.Content;
using Android.Locations;

namespace LanviZa
{
	public static class LocationExtension
	{
		public static LocationInfo GetLocationInfo(this Android.Locations.Location location)
		{
			if (location == null)
			{
				return null;
			}
			return new LocationInfo()
			{
				Longitude = location.Longitude,
				Latitude = location.Latitude
			};
		}

		/// <summary>
		/// Builds temporary Android Location objects so the platform's DistanceTo can compute the
		/// distance in metres; returns null when either point is null.
		/// </summary>
		public static float? DistanceTo(this LocationInfo location, LocationInfo dest)
		{
			if (location == null || dest == null)
			{
				return null;
			}
			var location1 = new Android.Locations.Location("dummyprovider");
			location1.Longitude = location.Longitude;
			location1.Latitude = location.Latitude;
			var location2 = new Android.Locations.Location("dummyprovider")
			{
				Longitude = dest.Longitude,
				Latitude = dest.Latitude
			};
			return location1.DistanceTo(location2);
		}

		/// <summary>
		/// Both null means no change, and exactly one null means a change. Otherwise the distance
		/// must exceed 1 metre, so a 0.8 m move returns false and a 1.5 m move returns true.
		/// </summary>
		public static bool IsChange(this LocationInfo location, LocationInfo location2)
		{
			if (location == null && location2 == null)
			{
				return false;
			}
			if (location == null && location2 != null || location2 == null && location != null)
			{
				return true;
			}
			float? distance = DistanceTo(location, location2);
			float gap = CustomLocationManager.GpsDistanceChange;
			return distance > gap;
		}
	}
}
