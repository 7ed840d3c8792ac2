// Stand-in for the ZXing.Net.Mobile binding (ZXing.Mobile): the Android barcode writer over the real ZXing.Net encoder, and a scanner with no camera.
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.Mobile
{
	public class BarcodeWriter : BarcodeWriter<Bitmap>
	{
		public BarcodeWriter()
		{
			Renderer = new BitmapRenderer();
		}
	}

	/// <summary>Turns the encoded matrix into a bitmap of its size (the stand-in's bitmaps keep no pixels).</summary>
	public class BitmapRenderer : IBarcodeRenderer<Bitmap>
	{
		public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

		public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options) => Bitmap.CreateBitmap(matrix.Width, matrix.Height, Bitmap.Config.Argb8888);
	}

	public class MobileBarcodeScanner
	{
		public bool UseCustomOverlay { get; set; }
		public string CancelButtonText { get; set; }
		public string FlashButtonText { get; set; }

		public static void Initialize(Application app)
		{
		}

		/// <summary>The stand-in device has no camera: the scan ends as a cancelled one does, with no result.</summary>
		public Task<Result> Scan() => Task.FromResult<Result>(null);
	}
}
