// Stand-in for the Android host (Mono.Android): Android.Graphics.Drawables — blank drawables that keep their colour, tint, bounds and shape settings.
using System;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		/// <summary>
		/// Android's Drawable is abstract, but this one can be created directly, and it draws
		/// nothing.
		/// </summary>
		public Drawable()
		{
		}

		/// <summary>A drawable resource: the app's art is not shipped with the stand-in, so it is blank (it remembers its id).</summary>
		internal static Drawable FromResource(int resId) => resId == 0 ? null : new Drawable { ResourceId = resId };

		/// <summary>
		/// Never 0, because a resource id of 0 gives null here, where Android's
		/// Resources.GetDrawable throws NotFoundException.
		/// </summary>
		internal int ResourceId { get; private set; }

		public ColorFilter ColorFilter { get; private set; }

		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);

		internal ColorStateList TintList { get; private set; }

		public virtual void SetTint(int tintColor) => TintList = ColorStateList.ValueOf(new Color(tintColor));
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }
	}

	public class PaintDrawable : Drawable
	{
		public PaintDrawable(Color color)
		{
			Color = color;
		}

		float cornerRadius;
		float[] cornerRadii;

		public Color Color { get; }

		public void SetCornerRadius(float radius) => cornerRadius = radius;

		public void SetCornerRadii(float[] radii) => cornerRadii = radii;
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Resources res, Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }
	}

	public enum ShapeType
	{
		Rectangle = 0,
	}

	public class GradientDrawable : Drawable
	{
		public GradientDrawable()
		{
		}

		ShapeType shape;
		float cornerRadius;
		int[] colors;
		Orientation orientation = Orientation.TopBottom;

		public Color Color { get; private set; }

		public void SetShape(ShapeType shape) => this.shape = shape;

		public void SetCornerRadius(float radius) => cornerRadius = radius;

		public void SetColor(int argb) => Color = new Color(argb);

		public void SetColors(int[] colors) => this.colors = colors;

		public void SetOrientation(Orientation orientation) => this.orientation = orientation;

		public enum Orientation
		{
			TopBottom,
			RightLeft,
			BottomTop,
			LeftRight,
		}
	}
}
