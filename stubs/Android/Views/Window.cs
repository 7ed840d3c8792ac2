// Stand-in for the Android host (Mono.Android): Android.Views.Window — a DecorView holding the content; flags and colours are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Widget;

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags
	{
		LayoutNoLimits = 0x200,
		TranslucentStatus = 0x4000000,
		TranslucentNavigation = 0x8000000,
	}

	public enum WindowFeatures
	{
		NoTitle = 1,
	}

	/// <summary>The root of a window; its only child is the content frame (android.R.id.content).</summary>
	internal sealed class DecorView : FrameLayout
	{
		public DecorView(Context context, Window window) : base(context)
		{
			Window = window;
		}

		public Window Window { get; }

		public bool LayoutPending { get; set; }
	}

	public class Window : Java.Lang.Object
	{
		readonly FrameLayout content;

		public Window(Context context)
		{
			Context = context;
			var decor = new DecorView(context, this);
			content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
			decor.AddView(content);
			DecorView = decor;
		}

		public Context Context { get; }

		/// <summary>The dialog this window belongs to (null for an activity's window).</summary>
		internal object Owner { get; set; }

		public View DecorView { get; }


		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

		public void SetContentView(int layoutResID)
		{
			content.RemoveAllViews();
			LayoutInflater.From(Context).Inflate(layoutResID, content, true);
		}

		public void SetContentView(View view)
		{
			content.RemoveAllViews();
			if (view.Parent is ViewGroup old)
				old.RemoveView(view);
			content.AddView(view, view.LayoutParameters ?? new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		public View FindViewById(int id) => DecorView.FindViewById(id);

		public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

		Color statusBarColor;
		Color navigationBarColor;

		public void SetStatusBarColor(Color color) => statusBarColor = color;

		public void SetNavigationBarColor(Color color) => navigationBarColor = color;

		/// <summary>
		/// This gives true for every feature at any time, unlike Android, which throws when a
		/// feature is requested after content has been added.
		/// </summary>
		public bool RequestFeature(WindowFeatures featureId) => true;

		public void SetLayout(int width, int height)
		{
			Attributes.Width = width;
			Attributes.Height = height;
		}

		public void SetGravity(GravityFlags gravity) => Attributes.Gravity = gravity;

		public void SetBackgroundDrawable(Drawable drawable) => DecorView.Background = drawable;

		public void SetBackgroundDrawableResource(int resId) => DecorView.SetBackgroundResource(resId);

		public IWindowInsetsController InsetsController { get; } = new WindowInsetsController();

		sealed class WindowInsetsController : Java.Lang.Object, IWindowInsetsController
		{
			int hiddenTypes;

			public void Hide(int types) => hiddenTypes |= types;
		}
	}

	public interface IWindowInsetsController : Android.Runtime.IJavaObject
	{
		void Hide(int types);
	}

	public sealed class WindowInsets : Java.Lang.Object
	{
		public static class Type
		{
			public static int StatusBars() => 1;
		}
	}

	public class ViewConfiguration : Java.Lang.Object
	{
		public static int LongPressTimeout => 400;
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
		{
		}

		public WindowManagerFlags Flags { get; set; }
		public GravityFlags Gravity { get; set; }
	}

}
