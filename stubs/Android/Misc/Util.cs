// Stand-in for the Android host (Mono.Android): Android.Util — the display of a 1080x1920 phone at density 3, attribute sets, logging.
using System;
using Android.Runtime;

namespace Android.Util
{
	public interface IAttributeSet : IJavaObject
	{
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		internal static readonly DisplayMetrics Default = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3f, ScaledDensity = 3f };

		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Density { get; set; }
		public float ScaledDensity { get; set; }
	}

	public enum ComplexUnitType
	{
		Dip = 1,
		Sp = 2,
	}

	public class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			switch (unit)
			{
				case ComplexUnitType.Dip:
					return value * metrics.Density;
				case ComplexUnitType.Sp:
					return value * metrics.ScaledDensity;
				default:
					return value;
			}
		}
	}

	/// <summary>Logcat: lines go to the host's standard error (the app's visible output stays on standard output).</summary>
	public static class Log
	{
		public static int Debug(string tag, string msg) => Write("D", tag, msg);
		public static int Warn(string tag, string msg) => Write("W", tag, msg);
		public static int Error(string tag, string msg) => Write("E", tag, msg);

		static int Write(string level, string tag, string msg)
		{
			Console.Error.WriteLine(level + "/" + tag + ": " + msg);
			return 0;
		}
	}
}
