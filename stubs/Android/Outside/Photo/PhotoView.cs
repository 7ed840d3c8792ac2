// Stand-in for the PhotoView binding (ImageViews.Photo): an ImageView that keeps its zoom limits; nothing is drawn or zoomed.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace ImageViews.Photo
{
	public class PhotoView : ImageView
	{
		public PhotoView(Context context, IAttributeSet attr) : base(context, attr)
		{
		}

		public float MinimumScale { get; set; } = 1f;
		public float MaximumScale { get; set; } = 3f;
	}
}
