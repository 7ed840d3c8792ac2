// Stand-in for the Android host (Mono.Android): Android.Content.Res — resources by id (values from Resources/values/*.xml when the app ships them), colour state lists, configuration.
using System;
using System.Globalization;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		/// <summary>The system's resources (same display and values on the stand-in device).</summary>
		public static Resources System => Instance;

		public DisplayMetrics DisplayMetrics => DisplayMetrics.Default;

		/// <summary>A dimension in pixels: from the app's values/dimens.xml, else 48dp (a list row's height).</summary>
		public float GetDimension(int id) => Dimension(ResourceMap.ValueOf("dimen", "Dimension", id) ?? (id == StatusBarHeightId ? "24dp" : "48dp"));

		public int GetDimensionPixelSize(int id) => (int)(GetDimension(id) + 0.5f);

		static float Dimension(string value)
		{
			value = value.Trim();
			int i = value.Length;
			while (i > 0 && char.IsLetter(value[i - 1]))
				i--;
			float number = float.Parse(value.Substring(0, i), CultureInfo.InvariantCulture);
			switch (value.Substring(i))
			{
				case "dp":
				case "dip":
					return TypedValue.ApplyDimension(ComplexUnitType.Dip, number, DisplayMetrics.Default);
				case "sp":
					return TypedValue.ApplyDimension(ComplexUnitType.Sp, number, DisplayMetrics.Default);
				default:
					return number;
			}
		}

		/// <summary>A colour: the framework's transparent, the app's from values/colors.xml, else black.</summary>
		public Color GetColor(int id) => GetColor(id, null);

		public Color GetColor(int id, Theme theme)
		{
			if (id == Android.Resource.Color.Transparent)
				return Color.Transparent;
			string v = ResourceMap.ValueOf("color", "Color", id);
			return v != null && v.StartsWith("#", StringComparison.Ordinal) ? Color.ParseColor(v) : Color.Black;
		}

		public ColorStateList GetColorStateList(int id) => ColorStateList.ValueOf(GetColor(id));

		public ColorStateList GetColorStateList(int id, Theme theme) => GetColorStateList(id);

		public Drawable GetDrawable(int id) => Drawable.FromResource(id);

		public Drawable GetDrawable(int id, Theme theme) => Drawable.FromResource(id);

		internal const int StatusBarHeightId = 0x01050000;

		/// <summary>Framework resources the code asks for by name (status_bar_height); the app's by its R.</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			if (defPackage == "android")
				return name == "status_bar_height" && defType == "dimen" ? StatusBarHeightId : 0;
			string kind = defType == "dimen" ? "Dimension" : char.ToUpperInvariant(defType[0]) + defType.Substring(1);
			return ResourceMap.Value(kind, name ?? "");
		}

		public class Theme : Java.Lang.Object
		{
		}

		public class NotFoundException : Java.Lang.Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}

	public class ColorStateList : Java.Lang.Object
	{
		ColorStateList(Color color)
		{
			DefaultColor = color;
		}

		public int DefaultColor { get; }

		public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
	}

	public class Configuration : Java.Lang.Object
	{
	}

	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();
	}
}
