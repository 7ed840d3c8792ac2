// Stand-in for the Android host (Mono.Android): Bitmap and BitmapFactory — a bitmap keeps its size and the bytes it came from (PNG/JPEG headers give the size); Canvas and Paint draw nothing.
using System;
using System.IO;
using Android.Runtime;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		internal byte[] Data;

		Bitmap(int width, int height, Config config, byte[] data)
		{
			Width = width;
			Height = height;
			BitmapConfig = config;
			Data = data;
		}

		public int Width { get; }
		public int Height { get; }
		public Config BitmapConfig { get; }
		/// <summary>
		/// Does nothing; on Android a recycled bitmap frees its pixels and later reads such as
		/// GetPixel throw.
		/// </summary>
		public void Recycle()
		{
		}

		/// <summary>The stand-in decodes no pixels: every pixel reads as transparent.</summary>
		public int GetPixel(int x, int y)
		{
			if (x < 0 || y < 0 || x >= Width || y >= Height)
				throw new Java.Lang.Exception("x and y must be within the bitmap");
			return 0;
		}

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, config, null);

		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) => new Bitmap(width, height, source.BitmapConfig, x == 0 && y == 0 && width == source.Width && height == source.Height ? source.Data : null);

		/// <summary>A bitmap through a matrix: its scale gives the new size.</summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			int w = m == null ? width : (int)Math.Round(width * Math.Abs(m.ScaleX));
			int h = m == null ? height : (int)Math.Round(height * Math.Abs(m.ScaleY));
			return new Bitmap(Math.Max(1, w), Math.Max(1, h), source.BitmapConfig, source.Data);
		}

		/// <summary>
		/// The scaled bitmap keeps the source's bytes, so Compress writes the unscaled image, where
		/// Android encodes the scaled pixels.
		/// </summary>
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.BitmapConfig, src.Data);

		internal static Bitmap FromBytes(byte[] data, int width, int height) => new Bitmap(width, height, Config.Argb8888, data);

		/// <summary>Writes the bytes the bitmap came from (a drawn-on bitmap has none: an empty image is written).</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			// Format and quality are ignored and the stored bytes are written unchanged, unlike
			// Android, which re-encodes to the asked format.
			byte[] data = Data ?? Array.Empty<byte>();
			stream.Write(data, 0, data.Length);
			stream.Flush();
			return true;
		}

		public sealed class Config : Java.Lang.Object
		{
			readonly string name;

			Config(string name)
			{
				this.name = name;
			}

			public static Config Argb8888 { get; } = new Config("ARGB_8888");

			public override string ToString() => name;
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			readonly string name;

			CompressFormat(string name)
			{
				this.name = name;
			}

			public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");
			public static CompressFormat Png { get; } = new CompressFormat("PNG");

			public override string ToString() => name;
		}
	}

	public class BitmapFactory : Java.Lang.Object
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
			public Bitmap.Config InPreferredConfig { get; set; }
			public bool InPurgeable { get; set; }
		}

		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

		public static Bitmap DecodeFile(string pathName, Options opts) => File.Exists(pathName) ? DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length, opts) : null;

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			if (data == null)
				return null;
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			// Only PNG and JPEG headers are read; GIF, WebP and other formats that Android decodes
			// give null here.
			if (!ImageSize.TryRead(bytes, out int width, out int height))
				return null;
			// Any sample divides the size as given, rounding up (width 1000 with sample 3 gives
			// 334), while Android rounds the sample down to a power of 2.
			int sample = Math.Max(1, opts?.InSampleSize ?? 1);
			width = (width + sample - 1) / sample;
			height = (height + sample - 1) / sample;
			if (opts != null)
			{
				opts.OutWidth = width;
				opts.OutHeight = height;
				if (opts.InJustDecodeBounds)
					return null;
			}
			return Bitmap.FromBytes(bytes, width, height);
		}

		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			if (stream == null)
				return null;
			using var ms = new MemoryStream();
			stream.CopyTo(ms);
			byte[] data = ms.ToArray();
			return DecodeByteArray(data, 0, data.Length, opts);
		}

		/// <summary>App art is not shipped with the stand-in: a resource decodes to a blank 1x1 bitmap.</summary>
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);
	}

	/// <summary>Width and height from a PNG or JPEG header.</summary>
	internal static class ImageSize
	{
		public static bool TryRead(byte[] b, out int width, out int height)
		{
			width = height = 0;
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
			{
				width = BigEndian(b, 16);
				height = BigEndian(b, 20);
				return true;
			}
			if (b.Length >= 4 && b[0] == 0xff && b[1] == 0xd8)
			{
				int i = 2;
				while (i + 9 < b.Length)
				{
					if (b[i] != 0xff)
					{
						i++;
						continue;
					}
					byte marker = b[i + 1];
					if (marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc)
					{
						height = (b[i + 5] << 8) | b[i + 6];
						width = (b[i + 7] << 8) | b[i + 8];
						return true;
					}
					if (marker == 0xd8 || marker == 0x01 || (marker >= 0xd0 && marker <= 0xd7) || marker == 0xff)
					{
						i += marker == 0xff ? 1 : 2;
						continue;
					}
					i += 2 + ((b[i + 2] << 8) | b[i + 3]);
				}
			}
			return false;
		}

		static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
	}

	public class Matrix : Java.Lang.Object
	{
		internal float ScaleX = 1f;
		internal float ScaleY = 1f;

		public bool PostScale(float sx, float sy)
		{
			ScaleX *= sx;
			ScaleY *= sy;
			return true;
		}
	}

	public class ColorMatrix : Java.Lang.Object
	{
		float saturation = 1f;

		public void SetSaturation(float sat) => saturation = sat;
	}

	public class ColorMatrixColorFilter : ColorFilter
	{
		public ColorMatrixColorFilter(ColorMatrix matrix)
		{
			Matrix = matrix;
		}

		public ColorMatrix Matrix { get; }
	}

	public class Canvas : Java.Lang.Object
	{
		public Canvas(Bitmap bitmap)
		{
		}

		public void DrawColor(Color color)
		{
		}

		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
		{
		}

		public void DrawPath(Path path, Paint paint)
		{
		}
	}

	public class Paint : Java.Lang.Object
	{
		public bool AntiAlias { get; set; }
		public Shader Shader { get; private set; }
		public float TextSize { get; set; }

		public Shader SetShader(Shader shader) => Shader = shader;

		public Typeface Typeface { get; private set; }

		public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;

		public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.5f;
	}

	public class Shader : Java.Lang.Object
	{
		public enum TileMode
		{
			Clamp,
		}
	}

	public class BitmapShader : Shader
	{
		public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
		{
		}
	}

	public class Path : Java.Lang.Object
	{
		public enum Direction
		{
			Cw,
		}

		public void AddRoundRect(RectF rect, float[] radii, Direction dir)
		{
		}
	}
}
