// Stand-in for the Google Maps binding (Xamarin.GooglePlayServices.Maps): a map that keeps its settings, camera and markers; nothing is drawn.
// The map's view holds one view per marker (its title as text): tapping one shows the marker's info window as the real map does.
using System;
using System.Collections.Generic;
using Android.Gms.Maps.Model;
using Android.Host;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Maps
{
	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap googleMap);
	}

	public class MapFragment : Android.App.Fragment
	{
		readonly List<IOnMapReadyCallback> waiting = new List<IOnMapReadyCallback>();
		GoogleMap map;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			map = new GoogleMap(new MapView(inflater.Context));
			map.View.Map = map;
			foreach (IOnMapReadyCallback callback in waiting)
				GetMapAsync(callback);
			waiting.Clear();
			return map.View;
		}

		/// <summary>Hands the map to <paramref name="callback"/> on the main thread once the fragment's view exists.</summary>
		public void GetMapAsync(IOnMapReadyCallback callback)
		{
			if (map == null)
				waiting.Add(callback);
			else
				AndroidHost.Post(() => callback.OnMapReady(map));
		}
	}

	/// <summary>The map's view: markers as child views, the shown info window last; a tap on the map closes the info window.</summary>
	internal sealed class MapView : FrameLayout
	{
		public MapView(Android.Content.Context context) : base(context)
		{
			Click += (sender, e) => Map.CloseInfoWindow();
		}

		public GoogleMap Map { get; set; }
	}

	internal sealed class MarkerView : TextView
	{
		public MarkerView(Android.Content.Context context, GoogleMap map, Marker marker) : base(context)
		{
			Text = marker.Title;
			Click += (sender, e) => map.ClickMarker(marker);
		}
	}

	public class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeNormal = 1;

		const int ReasonApiAnimation = 2;
		const int ReasonDeveloperAnimation = 3;

		readonly List<Marker> markers = new List<Marker>();
		IInfoWindowAdapter infoWindowAdapter;
		Marker infoWindowMarker;
		View infoWindow;

		internal GoogleMap(MapView view)
		{
			View = view;
		}

		internal MapView View { get; }

		public int MapType { get; set; } = MapTypeNormal;
		public UiSettings UiSettings { get; } = new UiSettings();
		public bool MyLocationEnabled { get; set; }
		public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2, 0, 0);
		public Projection Projection => new Projection(this);

		public event EventHandler<MyLocationButtonClickEventArgs> MyLocationButtonClick;
		public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
		public event EventHandler<InfoWindowCloseEventArgs> InfoWindowClose;

		public interface IOnMapLoadedCallback
		{
			void OnMapLoaded();
		}

		public interface IInfoWindowAdapter
		{
			View GetInfoContents(Marker marker);
			View GetInfoWindow(Marker marker);
		}

		/// <summary>Nothing is rendered, so the map counts as loaded at once: the callback runs next on the main thread.</summary>
		public void SetOnMapLoadedCallback(IOnMapLoadedCallback callback)
		{
			if (callback != null)
				AndroidHost.Post(callback.OnMapLoaded);
		}

		public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => infoWindowAdapter = adapter;

		public Marker AddMarker(MarkerOptions options)
		{
			var marker = new Marker(options);
			markers.Add(marker);
			View.AddView(new MarkerView(View.Context, this, marker), markers.Count - 1);
			return marker;
		}

		public void MoveCamera(CameraUpdate update) => MoveCamera(update, ReasonDeveloperAnimation);

		internal void MoveCamera(CameraUpdate update, int reason)
		{
			CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(reason));
			CameraPosition position = update.Apply(this);
			CameraPosition = new CameraPosition(position.Target, Math.Clamp(position.Zoom, 2f, 21f), position.Tilt, position.Bearing);
		}

		/// <summary>The map's own answer to a tap on a marker: the camera centres on it and its info window opens.</summary>
		internal void ClickMarker(Marker marker)
		{
			MoveCamera(CameraUpdateFactory.NewLatLng(marker.Position), ReasonApiAnimation);
			CloseInfoWindow();
			if (string.IsNullOrEmpty(marker.Title))
				return;
			// When the adapter's GetInfoWindow gives null, the view from GetInfoContents is shown
			// here as the whole window, while the real map puts those contents inside its default
			// window frame.
			View window = infoWindowAdapter?.GetInfoWindow(marker) ?? infoWindowAdapter?.GetInfoContents(marker);
			if (window == null)
			{
				var layout = new LinearLayout(View.Context) { Orientation = Orientation.Vertical };
				layout.AddView(new TextView(View.Context) { Text = marker.Title });
				if (!string.IsNullOrEmpty(marker.Snippet))
					layout.AddView(new TextView(View.Context) { Text = marker.Snippet });
				window = layout;
			}
			infoWindowMarker = marker;
			infoWindow = window;
			View.AddView(window);
		}

		internal void CloseInfoWindow()
		{
			if (infoWindowMarker == null)
				return;
			View.RemoveView(infoWindow);
			infoWindowMarker = null;
			infoWindow = null;
			InfoWindowClose?.Invoke(this, new InfoWindowCloseEventArgs());
		}

		/// <summary>Size of the map's view in pixels (the screen's while the view has not been laid out).</summary>
		internal (int Width, int Height) Size => View.Width > 0 && View.Height > 0 ? (View.Width, View.Height) : (DisplayMetrics.Default.WidthPixels, DisplayMetrics.Default.HeightPixels);

		public sealed class MyLocationButtonClickEventArgs : EventArgs
		{
		}

		public sealed class CameraMoveStartedEventArgs : EventArgs
		{
			public CameraMoveStartedEventArgs(int reason)
			{
				Reason = reason;
			}

			public int Reason { get; }
		}

		public sealed class InfoWindowCloseEventArgs : EventArgs
		{
		}
	}

	public sealed class UiSettings : Java.Lang.Object
	{
		public bool ZoomControlsEnabled { get; set; }
		public bool CompassEnabled { get; set; } = true;
		public bool MyLocationButtonEnabled { get; set; } = true;
		public bool MapToolbarEnabled { get; set; } = true;
	}

	/// <summary>Screen pixels to map coordinates: Web Mercator, 256 dp tiles, the camera target at the centre of the map's view.</summary>
	public sealed class Projection : Java.Lang.Object
	{
		readonly GoogleMap map;

		internal Projection(GoogleMap map)
		{
			this.map = map;
		}

		public LatLng FromScreenLocation(Android.Graphics.Point point)
		{
			CameraPosition camera = map.CameraPosition;
			double scale = WorldSize(camera.Zoom);
			(int width, int height) = map.Size;
			// Only the camera's target and zoom are used here, so tilt and bearing have no effect,
			// while the real projection takes both into account.
			double x = Mercator.X(camera.Target.Longitude) + (point.X - width / 2.0) / scale;
			double y = Mercator.Y(camera.Target.Latitude) + (point.Y - height / 2.0) / scale;
			return new LatLng(Mercator.Latitude(y), Mercator.Longitude(x));
		}

		internal static double WorldSize(float zoom) => 256 * DisplayMetrics.Default.Density * Math.Pow(2, zoom);
	}

	/// <summary>Web Mercator in world units 0..1.</summary>
	internal static class Mercator
	{
		public static double X(double longitude) => (longitude + 180) / 360;

		public static double Y(double latitude)
		{
			double sin = Math.Clamp(Math.Sin(latitude * Math.PI / 180), -0.9999, 0.9999);
			return 0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI);
		}

		public static double Longitude(double x) => x * 360 - 180;

		public static double Latitude(double y) => 90 - 360 * Math.Atan(Math.Exp((y - 0.5) * 2 * Math.PI)) / Math.PI;
	}

	public sealed class CameraUpdate : Java.Lang.Object
	{
		internal CameraUpdate(Func<GoogleMap, CameraPosition> apply)
		{
			Apply = apply;
		}

		internal Func<GoogleMap, CameraPosition> Apply { get; }
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(map => cameraPosition);

		internal static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate(map => new CameraPosition(latLng, map.CameraPosition.Zoom, map.CameraPosition.Tilt, map.CameraPosition.Bearing));

		/// <summary>The camera that shows <paramref name="bounds"/> whole inside the map's view less <paramref name="padding"/> pixels at each side.</summary>
		public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate(map =>
		{
			(int width, int height) = map.Size;
			// Before the map's view is laid out, the screen's size is used here, while the real
			// update with padding throws until the map has a size.
			double spanX = Math.Max(Mercator.X(bounds.Northeast.Longitude) - Mercator.X(bounds.Southwest.Longitude), 1e-9);
			double spanY = Math.Max(Mercator.Y(bounds.Southwest.Latitude) - Mercator.Y(bounds.Northeast.Latitude), 1e-9);
			double fit = Math.Min(Math.Max(width - 2 * padding, 1) / spanX, Math.Max(height - 2 * padding, 1) / spanY);
			var zoom = (float)Math.Log2(fit / Projection.WorldSize(0));
			double centerY = (Mercator.Y(bounds.Southwest.Latitude) + Mercator.Y(bounds.Northeast.Latitude)) / 2;
			var target = new LatLng(Mercator.Latitude(centerY), (bounds.Southwest.Longitude + bounds.Northeast.Longitude) / 2);
			return new CameraPosition(target, zoom, 0, 0);
		});
	}
}

namespace Android.Gms.Maps.Model
{
	public sealed class LatLng : Java.Lang.Object
	{
		public LatLng(double latitude, double longitude)
		{
			Latitude = Math.Clamp(latitude, -90, 90);
			// Longitude is kept as given here, while the real LatLng wraps it into -180 up to 180,
			// so 190 would become -170.
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }
	}

	public sealed class LatLngBounds : Java.Lang.Object
	{
		public LatLngBounds(LatLng southwest, LatLng northeast)
		{
			// Corners are taken in any order here, while the real constructor throws when the
			// northeast latitude lies below the southwest latitude.
			Southwest = southwest;
			Northeast = northeast;
		}

		internal LatLng Southwest { get; }
		internal LatLng Northeast { get; }
	}

	public sealed class CameraPosition : Java.Lang.Object
	{
		public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
		{
			Target = target;
			Zoom = zoom;
			Tilt = tilt;
			Bearing = bearing;
		}

		public LatLng Target { get; }
		public float Zoom { get; }
		internal float Tilt { get; }
		internal float Bearing { get; }

		public static Builder InvokeBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			LatLng target;
			float zoom;
			float tilt;

			public Builder Target(LatLng location)
			{
				target = location;
				return this;
			}

			public Builder Zoom(float zoom)
			{
				this.zoom = zoom;
				return this;
			}

			public Builder Tilt(float tilt)
			{
				this.tilt = tilt;
				return this;
			}

			public CameraPosition Build() => new CameraPosition(target, zoom, tilt, 0);
		}
	}

	public sealed class BitmapDescriptor : Java.Lang.Object
	{
		internal BitmapDescriptor(int resourceId)
		{
			ResourceId = resourceId;
		}

		internal int ResourceId { get; }
	}

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
	}

	public sealed class MarkerOptions : Java.Lang.Object
	{
		internal string Title { get; private set; }
		internal string Snippet { get; private set; }
		internal LatLng Position { get; private set; }
		internal BitmapDescriptor Icon { get; private set; }

		public MarkerOptions SetTitle(string title)
		{
			Title = title;
			return this;
		}

		public MarkerOptions SetSnippet(string snippet)
		{
			Snippet = snippet;
			return this;
		}

		public MarkerOptions SetPosition(LatLng latLng)
		{
			Position = latLng;
			return this;
		}

		public MarkerOptions SetIcon(BitmapDescriptor icon)
		{
			Icon = icon;
			return this;
		}
	}

	public sealed class Marker : Java.Lang.Object
	{
		internal Marker(MarkerOptions options)
		{
			Title = options.Title;
			Snippet = options.Snippet;
			Position = options.Position;
			Icon = options.Icon;
		}

		public string Title { get; }
		public string Snippet { get; }
		internal LatLng Position { get; }
		internal BitmapDescriptor Icon { get; }
	}
}
