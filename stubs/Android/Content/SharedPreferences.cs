// Stand-in for the Android host (Mono.Android): SharedPreferences persisted as JSON files in the host's data folder (shared_prefs/<name>.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Host;
using Android.Runtime;

namespace Android.Content
{
	public interface ISharedPreferences : IJavaObject
	{
		IDictionary<string, object> All { get; }
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor : IJavaObject
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
		void Apply();
	}

	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
		readonly object gate = new object();
		readonly string path;
		readonly Dictionary<string, object> values;

		SharedPreferences(string path)
		{
			this.path = path;
			values = Read(path);
		}

		/// <summary>One instance per name and data folder, as Android caches them.</summary>
		public static SharedPreferences Get(string name)
		{
			string path = Path.Combine(AndroidHost.DataFolder("shared_prefs").Path, (name ?? "null") + ".json");
			lock (open)
			{
				if (!open.TryGetValue(path, out SharedPreferences prefs))
					open[path] = prefs = new SharedPreferences(path);
				return prefs;
			}
		}

		static Dictionary<string, object> Read(string path)
		{
			var result = new Dictionary<string, object>();
			if (!File.Exists(path))
				return result;
			using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
			foreach (JsonProperty p in doc.RootElement.EnumerateObject())
			{
				JsonElement v = p.Value.GetProperty("value");
				switch (p.Value.GetProperty("type").GetString())
				{
					case "string":
						result[p.Name] = v.GetString();
						break;
					case "int":
						result[p.Name] = v.GetInt32();
						break;
					case "long":
						result[p.Name] = v.GetInt64();
						break;
					case "float":
						result[p.Name] = v.GetSingle();
						break;
					case "boolean":
						result[p.Name] = v.GetBoolean();
						break;
				}
			}
			return result;
		}

		void Write()
		{
			var doc = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> kv in values)
			{
				string type = kv.Value switch
				{
					int _ => "int",
					long _ => "long",
					float _ => "float",
					bool _ => "boolean",
					_ => "string",
				};
				doc[kv.Key] = new Dictionary<string, object> { ["type"] = type, ["value"] = kv.Value };
			}
			string tmp = path + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(doc, new JsonSerializerOptions { WriteIndented = true }));
			File.Move(tmp, path, true);
		}

		public IDictionary<string, object> All
		{
			get
			{
				lock (gate)
					return new Dictionary<string, object>(values);
			}
		}

		/// <summary>A value of the asked type; a stored value of another type throws ClassCastException, as on Android.</summary>
		T Get<T>(string key, T defValue)
		{
			lock (gate)
			{
				if (key == null || !values.TryGetValue(key, out object v) || v == null)
					return defValue;
				if (v is T t)
					return t;
				throw new Java.Lang.ClassCastException(v.GetType().Name + " cannot be cast to " + typeof(T).Name);
			}
		}

		public string GetString(string key, string defValue) => Get(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

		public ISharedPreferencesEditor Edit() => new Editor(this);

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			readonly object removed = new object();
			bool clear;

			public Editor(SharedPreferences prefs)
			{
				this.prefs = prefs;
			}

			ISharedPreferencesEditor Put(string key, object value)
			{
				changes[key] = value ?? removed;
				return this;
			}

			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor Remove(string key) => Put(key, null);

			/// <summary>
			/// Always returns true; where Android's Commit returns false on a failed write, the
			/// stub's file write throws instead.
			/// </summary>
			public bool Commit()
			{
				lock (prefs.gate)
				{
					if (clear)
						prefs.values.Clear();
					foreach (KeyValuePair<string, object> kv in changes)
					{
						if (kv.Value == removed)
							prefs.values.Remove(kv.Key);
						else
							prefs.values[kv.Key] = kv.Value;
					}
					changes.Clear();
					clear = false;
					prefs.Write();
				}
				return true;
			}

			/// <summary>
			/// Writes to disk before returning, while Android's Apply updates memory at once and
			/// writes to disk in the background.
			/// </summary>
			public void Apply() => Commit();
		}
	}
}
