// Stand-in for the Android host: resource names and values, read by reflection from the app's Resource class (its R) and Resources/values/*.xml when present.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Host
{
	internal static class ResourceMap
	{
		static readonly Dictionary<string, Dictionary<string, int>> byName = new Dictionary<string, Dictionary<string, int>>();
		static readonly Dictionary<string, Dictionary<int, string>> byValue = new Dictionary<string, Dictionary<int, string>>();
		static readonly Dictionary<string, string> values = new Dictionary<string, string>();
		static int nextGenerated = 0x00ff0001;

		static readonly (string Name, int Value)[] FrameworkIds =
		{
			("content", Android.Resource.Id.Content),
			("tabhost", Android.Resource.Id.TabHost),
			("tabs", Android.Resource.Id.Tabs),
			("tabcontent", Android.Resource.Id.TabContent),
		};

		public static string LayoutFolder { get; private set; }

		public static void Load(Assembly app)
		{
			byName.Clear();
			byValue.Clear();
			values.Clear();
			Type resource = app.GetType("LanviZa.Resource") ?? app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
			if (resource != null)
			{
				foreach (Type kind in resource.GetNestedTypes())
				{
					var names = new Dictionary<string, int>();
					var vals = new Dictionary<int, string>();
					foreach (FieldInfo f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
					{
						int v = (int)f.GetValue(null);
						names[f.Name] = v;
						vals.TryAdd(v, f.Name);
					}
					byName[kind.Name] = names;
					byValue[kind.Name] = vals;
				}
			}
			string baseDir = Path.GetDirectoryName(app.Location);
			if (string.IsNullOrEmpty(baseDir))
				baseDir = AppContext.BaseDirectory;
			LayoutFolder = Path.Combine(baseDir, "Resources", "layout");
			// Only the unqualified Resources/values folder is read, so qualified folders such as
			// values-ru, which Android would choose for the device's ru-RU locale, are ignored
			// here.
			string valuesDir = Path.Combine(baseDir, "Resources", "values");
			if (Directory.Exists(valuesDir))
			{
				foreach (string file in Directory.GetFiles(valuesDir, "*.xml"))
				{
					foreach (XElement e in XDocument.Load(file).Root.Elements())
					{
						string name = (string)e.Attribute("name");
						if (name != null)
							values[e.Name.LocalName + "/" + name] = e.Value;
					}
				}
			}
		}

		public static string Name(string kind, int value) => byValue.TryGetValue(kind, out Dictionary<int, string> v) && v.TryGetValue(value, out string name) ? name : null;

		public static int Value(string kind, string name) => byName.TryGetValue(kind, out Dictionary<string, int> n) && n.TryGetValue(name, out int v) ? v : 0;

		public static string LayoutName(int id) => Name("Layout", id);

		/// <summary>The id's name: the app's Resource.Id name, else a framework id's name ("android:tabhost"), else its number.</summary>
		public static string IdName(int id)
		{
			string name = Name("Id", id);
			if (name != null)
				return name;
			foreach ((string n, int v) in FrameworkIds)
			{
				if (v == id)
					return "android:" + n;
			}
			return id == -1 ? null : "0x" + id.ToString("x8");
		}

		/// <summary>The value of an id name from a layout ("x" of @+id/x, or "android:tabhost"); names the app's R lacks get a fresh value.</summary>
		public static int IdValue(string name)
		{
			if (name.StartsWith("android:", StringComparison.Ordinal))
			{
				string n = name.Substring(8);
				foreach ((string fn, int v) in FrameworkIds)
				{
					if (string.Equals(fn, n, StringComparison.OrdinalIgnoreCase))
						return v;
				}
			}
			if (!byName.TryGetValue("Id", out Dictionary<string, int> ids))
				byName["Id"] = ids = new Dictionary<string, int>();
			if (ids.TryGetValue(name, out int value))
				return value;
			// Android gives every @+id name its value when the app is built; here a name missing
			// from the app's Resource.Id gets the next number from 0x00ff0001 when first looked
			// up, so its value depends on lookup order.
			value = nextGenerated++;
			ids[name] = value;
			if (!byValue.TryGetValue("Id", out Dictionary<int, string> rev))
				byValue["Id"] = rev = new Dictionary<int, string>();
			rev[value] = name;
			return value;
		}

		/// <summary>A value from Resources/values/*.xml ("dimen", "color", "string"...) by the resource's id.</summary>
		public static string ValueOf(string xmlKind, string resourceKind, int id)
		{
			string name = Name(resourceKind, id);
			return name != null && values.TryGetValue(xmlKind + "/" + name, out string v) ? v : null;
		}
	}
}
