// Stand-in for the Android host (Mono.Android): Android.Content.Context and ContextWrapper — storage in the host's data folder, activities through the host.
using System;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.Runtime;
using Android.Views;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0,
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string LayoutInflaterService = "layout_inflater";
		public const string LocationService = "location";
		public const string VibratorManagerService = "vibrator_manager";
		public const string VibratorService = "vibrator";

		protected Context()
		{
		}

		protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public virtual Context ApplicationContext => AndroidHost.Application;

		public virtual Resources Resources => Resources.Instance;

		public virtual AssetManager Assets => AssetManager.Instance;

		public virtual string PackageName => AndroidHost.PackageName;

		public virtual PackageManager PackageManager => PackageManager.Instance;

		public virtual ContentResolver ContentResolver => ContentResolver.Instance;

		public virtual Java.IO.File FilesDir => AndroidHost.DataFolder("files");

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

		public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(this, name);

		public virtual void StartActivity(Intent intent) => ActivityThread.StartActivity(this, intent, null, null, -1, null);

		/// <summary>
		/// The options bundle is dropped and the launch runs as StartActivity(intent), whereas
		/// Android applies options such as launch animations.
		/// </summary>
		public virtual void StartActivity(Intent intent, Android.OS.Bundle options) => StartActivity(intent);
	}

	public class ContextWrapper : Context
	{
		Context baseContext;

		public ContextWrapper(Context @base)
		{
			baseContext = @base;
		}

		protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Context BaseContext => baseContext;

		protected virtual void AttachBaseContext(Context @base)
		{
			baseContext = @base;
		}

		internal void Attach(Context @base) => AttachBaseContext(@base);
	}
}

namespace Android.Views
{
	public class ContextThemeWrapper : Android.Content.ContextWrapper
	{
		public ContextThemeWrapper() : base((Android.Content.Context)null)
		{
		}
	}
}

namespace Android.Content
{
	/// <summary>The device's content providers: the stand-in device has no contacts and no photos.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		/// <summary>
		/// Gives null for every URI; Android's Query also returns null when the provider cannot be
		/// reached, so callers take their null path here.
		/// </summary>
		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
	}
}

namespace Android.Database
{
	public interface ICursor : IJavaObject
	{
		int Count { get; }
		bool MoveToFirst();
		int GetColumnIndexOrThrow(string columnName);
		string GetString(int columnIndex);
	}
}
