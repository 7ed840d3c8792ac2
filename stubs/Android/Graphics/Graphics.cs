// Stand-in for the Android host (Mono.Android): Android.Graphics values (colours, points, typefaces, filters); nothing is drawn.
using System;
using System.Globalization;
using Android.Runtime;

namespace Android.Graphics
{
	public struct Color : IEquatable<Color>
	{
		readonly uint argb;

		public Color(int argb)
		{
			this.argb = unchecked((uint)argb);
		}

		Color(int a, int r, int g, int b, bool _)
		{
			argb = (uint)(((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff));
		}

		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;

		public int ToArgb() => unchecked((int)argb);

		public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha, red, green, blue, true);

		public static Color Rgb(int red, int green, int blue) => new Color(255, red, green, blue, true);

		public static int GetAlphaComponent(int color) => (color >> 24) & 0xff;
		public static int GetRedComponent(int color) => (color >> 16) & 0xff;
		public static int GetGreenComponent(int color) => (color >> 8) & 0xff;
		public static int GetBlueComponent(int color) => color & 0xff;

		/// <summary>#RRGGBB or #AARRGGBB (and #RGB / #ARGB as in resources).</summary>
		public static Color ParseColor(string colorString)
		{
			// Android's ParseColor also takes names such as "red" and throws
			// IllegalArgumentException on bad input; here names and bad lengths throw
			// Java.Lang.Exception, and non-hex digits throw a .NET parse exception.
			if (string.IsNullOrEmpty(colorString) || colorString[0] != '#')
				throw new Java.Lang.Exception("Unknown color");
			string hex = colorString.Substring(1);
			// Three- and four-digit forms are widened, which Android's ParseColor rejects: "#F80"
			// becomes FF8800, then opaque FFFF8800.
			if (hex.Length == 3 || hex.Length == 4)
			{
				string longHex = "";
				foreach (char c in hex)
					longHex += new string(c, 2);
				hex = longHex;
			}
			uint value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			if (hex.Length == 6)
				value |= 0xff000000;
			else if (hex.Length != 8)
				throw new Java.Lang.Exception("Unknown color");
			return new Color(unchecked((int)value));
		}

		public static Color Transparent => new Color(0);
		public static Color Black => new Color(unchecked((int)0xff000000));
		public static Color White => new Color(unchecked((int)0xffffffff));
		public static Color Red => new Color(unchecked((int)0xffff0000));
		public static Color Gray => new Color(unchecked((int)0xff888888));

		public static implicit operator int(Color color) => color.ToArgb();

		public static bool operator ==(Color a, Color b) => a.argb == b.argb;
		public static bool operator !=(Color a, Color b) => a.argb != b.argb;
		public bool Equals(Color other) => argb == other.argb;
		public override bool Equals(object obj) => obj is Color c && c.argb == argb;
		public override int GetHashCode() => (int)argb;
		public override string ToString() => "#" + argb.ToString("X8");
	}

	public class Point : Java.Lang.Object
	{
		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		public int X { get; set; }
		public int Y { get; set; }
	}

	public class Rect : Java.Lang.Object
	{
		public Rect(int left, int top, int right, int bottom)
		{
			Set(left, top, right, bottom);
		}

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public int Width() => Right - Left;
		public int Height() => Bottom - Top;

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	public class RectF : Java.Lang.Object
	{
		public RectF(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }
	}

	public enum TypefaceStyle
	{
		Normal = 0,
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface(string name, TypefaceStyle style)
		{
			Name = name;
			Style = style;
		}

		internal string Name { get; }

		public TypefaceStyle Style { get; }

		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

		/// <summary>A font from the app's assets: kept by name (nothing is drawn).</summary>
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface(path, TypefaceStyle.Normal);
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode
		{
			SrcIn,
			SrcAtop,
		}
	}

	public class ColorFilter : Java.Lang.Object
	{
	}

	public class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
		{
			Color = color;
			Mode = mode;
		}

		public Color Color { get; }
		public PorterDuff.Mode Mode { get; }
	}

	public sealed class Outline : Java.Lang.Object
	{
		public void SetRoundRect(int left, int top, int right, int bottom, float radius)
		{
			Bounds = new Rect(left, top, right, bottom);
			Radius = radius;
		}

		public void SetRoundRect(Rect rect, float radius) => SetRoundRect(rect.Left, rect.Top, rect.Right, rect.Bottom, radius);

		public Rect Bounds { get; private set; }
		public float Radius { get; private set; }
	}
}
