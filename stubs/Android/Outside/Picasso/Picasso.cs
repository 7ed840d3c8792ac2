// Stand-in for the Picasso binding (Square.Picasso): loads a local image file into an ImageView, sized and transformed as asked;
// the image and the callbacks come on the main thread after the call, as Picasso's do, unless the request is cancelled or replaced first.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Graphics;
using Android.Host;
using Android.Widget;

namespace Square.Picasso
{
	public interface ITransformation
	{
		string Key { get; }

		Bitmap Transform(Bitmap source);
	}

	public class Picasso : Java.Lang.Object
	{
		static readonly Picasso instance = new Picasso();

		Picasso()
		{
		}

		public static Picasso Get() => instance;

		public RequestCreator Load(Java.IO.File file) => new RequestCreator(file);

		public void CancelRequest(ImageView view) => RequestCreator.Pending.Remove(view);
	}

	public class RequestCreator : Java.Lang.Object
	{
		internal static readonly ConditionalWeakTable<ImageView, RequestCreator> Pending = new ConditionalWeakTable<ImageView, RequestCreator>();
		readonly Java.IO.File file;
		readonly List<ITransformation> transformations = new List<ITransformation>();
		int targetWidth;
		int targetHeight;
		bool centerCrop;
		bool centerInside;

		internal RequestCreator(Java.IO.File file)
		{
			this.file = file;
		}

		public RequestCreator Resize(int targetWidth, int targetHeight)
		{
			this.targetWidth = targetWidth;
			this.targetHeight = targetHeight;
			return this;
		}

		public RequestCreator CenterCrop()
		{
			centerCrop = true;
			return this;
		}

		public RequestCreator CenterInside()
		{
			centerInside = true;
			return this;
		}

		public RequestCreator Transform(ITransformation transformation)
		{
			transformations.Add(transformation);
			return this;
		}

		public void Into(ImageView target) => Into(target, null, null);

		/// <summary>
		/// Decoding, resizing and transforming run at once on the calling thread, unlike Picasso,
		/// which does them on a background thread; only the result is posted. A later Into on the
		/// same view replaces its Pending entry, so this result is then dropped.
		/// </summary>
		public void Into(ImageView target, Action onSuccess, Action<Java.Lang.Exception> onError = null)
		{
			Pending.AddOrUpdate(target, this);
			Bitmap bitmap = file == null ? null : BitmapFactory.DecodeFile(file.Path);
			if (bitmap == null)
			{
				AndroidHost.Post(() => onError?.Invoke(new Java.Lang.Exception("Failed to decode " + file?.Path)));
				return;
			}
			bitmap = Sized(bitmap);
			foreach (ITransformation transformation in transformations)
				bitmap = transformation.Transform(bitmap);
			AndroidHost.Post(() =>
			{
				if (!Pending.TryGetValue(target, out RequestCreator current) || current != this)
					return;
				Pending.Remove(target);
				target.SetImageBitmap(bitmap);
				onSuccess?.Invoke();
			});
		}

		/// <summary>Picasso's resize: exact size, or scaled to cover the size and cut to it (centre crop), or scaled to fit inside it (centre inside).</summary>
		Bitmap Sized(Bitmap source)
		{
			// CenterCrop or CenterInside without a size is ignored here, whereas Picasso throws.
			if (targetWidth <= 0 && targetHeight <= 0)
				return source;
			int width = targetWidth > 0 ? targetWidth : (int)Math.Round((double)source.Width * targetHeight / source.Height);
			int height = targetHeight > 0 ? targetHeight : (int)Math.Round((double)source.Height * targetWidth / source.Width);
			double scaleX = (double)width / source.Width;
			double scaleY = (double)height / source.Height;
			if (centerCrop)
			{
				double scale = Math.Max(scaleX, scaleY);
				int cropWidth = Math.Min(source.Width, (int)Math.Round(width / scale));
				int cropHeight = Math.Min(source.Height, (int)Math.Round(height / scale));
				Bitmap cropped = Bitmap.CreateBitmap(source, (source.Width - cropWidth) / 2, (source.Height - cropHeight) / 2, cropWidth, cropHeight);
				return Bitmap.CreateScaledBitmap(cropped, width, height, true);
			}
			if (centerInside)
			{
				double scale = Math.Min(scaleX, scaleY);
				return Bitmap.CreateScaledBitmap(source, Math.Max(1, (int)Math.Round(source.Width * scale)), Math.Max(1, (int)Math.Round(source.Height * scale)), true);
			}
			return Bitmap.CreateScaledBitmap(source, width, height, true);
		}
	}
}
