// Stand-in for AndroidX Core: compat helpers (permissions are granted on the stand-in device; window insets of a phone with a 24dp status bar and a 48dp navigation bar).
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.Content
{
	public class ContextCompat : Java.Lang.Object
	{
		/// <summary>
		/// Always answers Granted here, whatever the permission; Android reports Denied for a
		/// runtime permission the user has not granted.
		/// </summary>
		public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
	}
}

namespace AndroidX.Core.App
{
	public class ActivityCompat : AndroidX.Core.Content.ContextCompat
	{
		/// <summary>The stand-in user allows every request: the answer comes on the main thread.</summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			AndroidHost.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => Permission.Granted)));
		}

		/// <summary>
		/// Always false in this stub; Android gives true once the user has denied the permission
		/// without asking not to be asked again.
		/// </summary>
		public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
	}
}

namespace AndroidX.Core.Graphics
{
	public sealed class Insets : Java.Lang.Object
	{
		Insets(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Left { get; }
		public int Top { get; }
		public int Right { get; }
		public int Bottom { get; }

		public static Insets Of(int left, int top, int right, int bottom) => new Insets(left, top, right, bottom);
	}
}

namespace AndroidX.Core.View
{
	using AndroidX.Core.Graphics;

	public interface IOnApplyWindowInsetsListener : IJavaObject
	{
		WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets);
	}

	public class WindowInsetsCompat : Java.Lang.Object
	{
		const int StatusBar = 1, NavigationBar = 2, Gestures = 16;
		readonly Insets[] byType = new Insets[32];

		WindowInsetsCompat()
		{
		}

		/// <summary>The stand-in phone's insets: status bar 24dp on top, navigation bar 48dp at the bottom.</summary>
		internal static WindowInsetsCompat Device()
		{
			float d = DisplayMetrics.Default.Density;
			var w = new WindowInsetsCompat();
			w.byType[StatusBar] = Insets.Of(0, (int)(24 * d), 0, 0);
			w.byType[NavigationBar] = Insets.Of(0, 0, 0, (int)(48 * d));
			w.byType[Gestures] = Insets.Of(0, 0, 0, (int)(48 * d));
			return w;
		}

		public Insets GetInsets(int typeMask)
		{
			int l = 0, t = 0, r = 0, b = 0;
			for (int bit = 1; bit < 32; bit <<= 1)
			{
				if ((typeMask & bit) != 0 && byType[bit] is Insets i)
				{
					l = Math.Max(l, i.Left);
					t = Math.Max(t, i.Top);
					r = Math.Max(r, i.Right);
					b = Math.Max(b, i.Bottom);
				}
			}
			return Insets.Of(l, t, r, b);
		}

		public Insets SystemWindowInsets => GetInsets(Type.SystemBars());

		public int SystemWindowInsetBottom => SystemWindowInsets.Bottom;

		public WindowInsetsCompat ConsumeSystemWindowInsets() => new WindowInsetsCompat();

		public static class Type
		{
			public static int NavigationBars() => NavigationBar;
			public static int SystemBars() => StatusBar | NavigationBar;
			public static int SystemGestures() => Gestures;
		}

		public sealed class Builder : Java.Lang.Object
		{
			readonly WindowInsetsCompat insets = new WindowInsetsCompat();

			public Builder SetInsets(int typeMask, Insets value)
			{
				for (int bit = 1; bit < 32; bit <<= 1)
				{
					if ((typeMask & bit) != 0)
						insets.byType[bit] = value;
				}
				return this;
			}

			/// <summary>
			/// Returns the builder's one instance, so a later SetInsets call also changes insets
			/// already built; AndroidX builds a new object on each call.
			/// </summary>
			public WindowInsetsCompat Build() => insets;
		}
	}

	public class ViewCompat : Java.Lang.Object
	{
		/// <summary>The listener hears of the window's insets on the next turn of the main loop (as when the view is attached).</summary>
		public static void SetOnApplyWindowInsetsListener(Android.Views.View v, IOnApplyWindowInsetsListener listener)
		{
			if (listener != null)
				AndroidHost.Post(() => listener.OnApplyWindowInsets(v, WindowInsetsCompat.Device()));
		}

		public static WindowInsetsCompat GetRootWindowInsets(Android.Views.View v) => AndroidHost.IsInShownWindow(v) ? WindowInsetsCompat.Device() : null;
	}
}

namespace AndroidX.Core.Widget
{
	public class NestedScrollView : FrameLayout
	{
		public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public void ScrollTo(int x, int y) => ScrollView.ScrollToPosition(this, x, y);
	}
}
