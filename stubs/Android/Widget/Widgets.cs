// Stand-in for the Android host (Mono.Android): simple widgets of Android.Widget (image, progress, scroll, space); they keep what is set.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public Drawable Drawable { get; private set; }

		public virtual void SetImageResource(int resId) => Drawable = Drawable.FromResource(resId);

		public virtual void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(Context?.Resources, bm);

		public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;

		ScaleType scaleType = ScaleType.FitCenter;

		public void SetScaleType(ScaleType scaleType) => this.scaleType = scaleType;

		public bool AdjustViewBounds { get; private set; }

		public void SetAdjustViewBounds(bool adjustViewBounds) => AdjustViewBounds = adjustViewBounds;

		public ColorFilter ColorFilter { get; private set; }

		public void SetColorFilter(Color color) => ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcAtop);

		public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;

		public sealed class ScaleType : Java.Lang.Object
		{
			readonly string name;

			ScaleType(string name)
			{
				this.name = name;
			}

			public static ScaleType Center { get; } = new ScaleType("CENTER");
			public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
			public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");
			public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");

			public override string ToString() => name;
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
			Clickable = true;
		}

		/// <summary>
		/// The attribute set is ignored in this stub, unlike Android, which applies the XML
		/// attributes.
		/// </summary>
		public ImageButton(Context context, IAttributeSet attrs) : this(context)
		{
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}

		public Drawable IndeterminateDrawable { get; set; }
	}

	public class Space : View
	{
		public Space(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// Moves at once and fires the scroll-changed callback in the same call, unlike Android,
		/// which animates the move. With no child, Android does not scroll at all, but here the
		/// position is set unclamped.
		/// </summary>
		public void SmoothScrollTo(int x, int y) => ScrollToPosition(this, x, y);

		public void SmoothScrollBy(int dx, int dy) => ScrollToPosition(this, ScrollX + dx, ScrollY + dy);

		/// <summary>As Android's ScrollView/HorizontalScrollView.scrollTo: the position is clamped to what the child leaves to scroll.</summary>
		internal static void ScrollToPosition(View view, int x, int y)
		{
			if (view is ViewGroup group && group.ChildCount > 0)
			{
				View child = group.GetChildAt(0);
				x = Clamp(x, view.Width - view.PaddingLeft - view.PaddingRight, child.Width);
				y = Clamp(y, view.Height - view.PaddingTop - view.PaddingBottom, child.Height);
			}
			int oldX = view.ScrollX, oldY = view.ScrollY;
			if (oldX == x && oldY == y)
				return;
			view.SetScroll(x, y);
			view.OnScrollChangedInternal(x, y, oldX, oldY);
		}

		static int Clamp(int n, int my, int child) => my >= child || n < 0 ? 0 : my + n > child ? child - my : n;
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context)
		{
		}

		public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public void SmoothScrollTo(int x, int y) => ScrollView.ScrollToPosition(this, x, y);
	}
}
