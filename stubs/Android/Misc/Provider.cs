// Stand-in for the Android host (Mono.Android): Android.Provider — the settings screen action, contacts and media of the stand-in device (it has none of its own).
using Android.Content;
using Android.Graphics;

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
	}

	public static class ContactsContract
	{
		public static class CommonDataKinds
		{
			public static class Phone
			{
				public const string Number = "data1";
				public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/data/phones");
			}
		}
	}

	public static class MediaStore
	{
		public static class Images
		{
			public static class Media
			{
				/// <summary>A picture by its URI: a local file's picture; anything else is not found on the stand-in device.</summary>
				public static Bitmap GetBitmap(ContentResolver cr, Android.Net.Uri url)
				{
					string path = url?.Scheme == null || url.Scheme == "file" ? url?.Path : null;
					return (path != null ? BitmapFactory.DecodeFile(path) : null) ?? throw new Java.IO.FileNotFoundException(url?.ToString());
				}
			}
		}
	}
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message)
		{
		}
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message)
		{
		}
	}
}
