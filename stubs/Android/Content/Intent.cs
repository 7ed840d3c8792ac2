// Stand-in for the Android host (Mono.Android): Intent, ComponentName and Bundle keep what is put in them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		SingleTop = 0x20000000,
		ClearTop = 0x04000000,
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls)
		{
			PackageName = pkg;
			ClassName = cls;
		}

		public ComponentName(Context pkg, Type cls) : this(pkg?.PackageName, cls.FullName)
		{
			Type = cls;
		}

		public string PackageName { get; }
		public string ClassName { get; }
		internal Type Type { get; }
	}

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		Bundle extras;
		readonly List<string> categories = new List<string>();

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = new ComponentName(packageContext, type);
		}

		public Intent(Intent o)
		{
			Action = o.Action;
			Data = o.Data;
			Type = o.Type;
			Component = o.Component;
			Flags = o.Flags;
			categories.AddRange(o.categories);
			if (o.extras != null)
				extras = new Bundle(o.extras);
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ComponentName Component { get; set; }
		public ActivityFlags Flags { get; set; }
		/// <summary>
		/// With no category added this is an empty collection, whereas Android's getCategories
		/// gives null.
		/// </summary>
		public ICollection<string> Categories => categories;

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		/// <summary>
		/// Setting data leaves Type as it is, unlike Android, where setData clears any type set
		/// before.
		/// </summary>
		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		/// <summary>
		/// Setting a type leaves Data as it is, unlike Android, where setType clears the data.
		/// </summary>
		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		public Intent SetClass(Context packageContext, Type type)
		{
			Component = new ComponentName(packageContext, type);
			return this;
		}

		public Intent SetComponent(ComponentName component)
		{
			Component = component;
			return this;
		}

		public Intent AddCategory(string category)
		{
			// A category added twice is kept twice here, unlike Android, which holds categories in
			// a set.
			categories.Add(category);
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		// Extras

		public Bundle Extras => extras == null ? null : new Bundle(extras);

		Bundle Put(string name, object value)
		{
			extras ??= new Bundle();
			extras.Put(name, value);
			return extras;
		}

		public Intent PutExtra(string name, string value)
		{
			Put(name, value);
			return this;
		}

		public Intent PutExtra(string name, int value)
		{
			Put(name, value);
			return this;
		}

		public Intent PutExtra(string name, bool value)
		{
			Put(name, value);
			return this;
		}

		public Intent PutExtra(string name, double value)
		{
			Put(name, value);
			return this;
		}

		public Intent PutExtra(string name, IParcelable value)
		{
			Put(name, value);
			return this;
		}

		public Intent PutExtras(Bundle extras)
		{
			if (extras != null)
			{
				foreach (KeyValuePair<string, object> kv in extras.Values)
					Put(kv.Key, kv.Value);
			}
			return this;
		}

		T GetExtra<T>(string name, T defaultValue) => extras != null && extras.Values.TryGetValue(name, out object v) && v is T t ? t : defaultValue;

		public string GetStringExtra(string name) => extras?.GetString(name);

		public int GetIntExtra(string name, int defaultValue) => GetExtra(name, defaultValue);

		public bool GetBooleanExtra(string name, bool defaultValue) => GetExtra(name, defaultValue);

		public double GetDoubleExtra(string name, double defaultValue) => GetExtra(name, defaultValue);

		public override string ToString() => "Intent { " + string.Join(" ", new[] { Action == null ? null : "act=" + Action, Data == null ? null : "dat=" + Data, Component == null ? null : "cmp=" + Component.ClassName }.Where(s => s != null)) + " }";
	}
}

namespace Android.OS
{
	public interface IParcelable : IJavaObject
	{
	}

	public sealed class Bundle : Java.Lang.Object, IParcelable
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		public Bundle()
		{
		}

		public Bundle(Bundle b)
		{
			foreach (KeyValuePair<string, object> kv in b.Values)
				Values[kv.Key] = kv.Value;
		}

		internal void Put(string key, object value) => Values[key] = value;

		public string GetString(string key) => Values.TryGetValue(key, out object v) ? v as string : null;

		public int GetInt(string key) => GetInt(key, 0);

		public int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

		public void PutInt(string key, int value) => Values[key] = value;

		public void PutString(string key, string value) => Values[key] = value;

		public long GetLong(string key) => Values.TryGetValue(key, out object v) && v is long l ? l : 0;

		public void PutLong(string key, long value) => Values[key] = value;

		public IList<string> GetStringArrayList(string key) => Values.TryGetValue(key, out object v) ? v as IList<string> : null;

		public void PutStringArrayList(string key, IList<string> value) => Values[key] = value;
	}
}
