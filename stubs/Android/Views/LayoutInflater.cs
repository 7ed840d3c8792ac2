// Stand-in for the Android host (Mono.Android): LayoutInflater — builds views from Resources/layout/<name>.xml in the app's output folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		LayoutInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			XElement element = Load(resource);
			if (element.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot)
					throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				InflateChildren(element, root);
				return root;
			}
			View view = CreateView(element, root);
			if (root != null)
			{
				ViewGroup.LayoutParams lp = LayoutParamsFor(element, root);
				if (attachToRoot)
					root.AddView(view, lp);
				else
					view.LayoutParameters = lp;
			}
			return attachToRoot && root != null ? root : view;
		}

		static XElement Load(int resource)
		{
			string name = ResourceMap.LayoutName(resource) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
			// Layouts are read as plain XML files from the layout folder on disk, unlike Android,
			// which reads compiled binary XML from the app package.
			string path = System.IO.Path.Combine(ResourceMap.LayoutFolder ?? "", name + ".xml");
			if (!File.Exists(path))
				throw new Android.Content.Res.Resources.NotFoundException("layout/" + name + " (" + path + " is missing)");
			return XDocument.Load(path).Root;
		}

		void InflateChildren(XElement parentElement, ViewGroup parent)
		{
			foreach (XElement child in parentElement.Elements())
			{
				string tag = child.Name.LocalName;
				// A requestFocus tag is skipped here, unlike Android, where it makes the parent
				// view request focus.
				if (tag == "requestFocus")
					continue;
				if (tag == "include")
				{
					Include(child, parent);
					continue;
				}
				if (tag == "fragment")
				{
					AddFragment(child, parent);
					continue;
				}
				View view = CreateView(child, parent);
				parent.AddView(view, LayoutParamsFor(child, parent));
			}
		}

		void Include(XElement element, ViewGroup parent)
		{
			string layout = ((string)element.Attribute("layout") ?? "").Split('/').Last();
			int id = ResourceMap.Value("Layout", layout);
			XElement included = Load(id);
			if (included.Name.LocalName == "merge")
			{
				InflateChildren(included, parent);
				return;
			}
			View view = CreateView(included, parent);
			string overrideId = (string)element.Attribute(AndroidNs + "id");
			// Only the include tag's id and size are carried over; Android also lets the include
			// tag's android:visibility override the included view's.
			if (overrideId != null)
				view.Id = IdFrom(overrideId);
			bool sized = element.Attribute(AndroidNs + "layout_width") != null && element.Attribute(AndroidNs + "layout_height") != null;
			parent.AddView(view, LayoutParamsFor(sized ? element : included, parent));
		}

		void AddFragment(XElement element, ViewGroup parent)
		{
			string className = (string)element.Attribute(AndroidNs + "name") ?? (string)element.Attribute("class");
			Type type = FindType(className, typeof(Fragment)) ?? throw new InflateException("Binary XML: error inflating class fragment " + className);
			var fragment = (Fragment)Activator.CreateInstance(type, true);
			Activity activity = Dialog.ActivityOf(Context) ?? throw new InflateException("<fragment> needs an activity");
			string idText = (string)element.Attribute(AndroidNs + "id");
			int id = idText != null ? IdFrom(idText) : parent.Id;
			View view = activity.FragmentManager.AddFromLayout(fragment, id, (string)element.Attribute(AndroidNs + "tag"), parent);
			if (view == null)
				throw new InflateException("Fragment " + className + " did not create a view.");
			if (view.Id == -1)
				view.Id = id;
			if (view.Parent == null)
				parent.AddView(view, LayoutParamsFor(element, parent));
		}

		View CreateView(XElement element, ViewGroup parent)
		{
			string tag = element.Name.LocalName;
			if (tag == "view")
				tag = (string)element.Attribute("class");
			Type type = FindType(tag, typeof(View)) ?? throw new InflateException("Binary XML: error inflating class " + tag);
			// The attribute set handed to constructors carries none of the element's attributes,
			// unlike Android, where a view's constructor reads its styled attributes from the set;
			// only the few attributes read by Apply and LayoutParamsFor take effect.
			var attrs = new XmlAttributeSet();
			View view;
			ConstructorInfo withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			if (withAttrs != null)
				view = (View)withAttrs.Invoke(new object[] { Context, attrs });
			else
				view = (View)Activator.CreateInstance(type, Context);
			Apply(view, element);
			if (view is ViewGroup group)
				InflateChildren(element, group);
			if (view is TabHost host)
				host.FinishInflate();
			return view;
		}

		/// <summary>A layout tag's class: plain widget names among the host's views, Java names by simple class name, app views by C# full name.</summary>
		static Type FindType(string name, Type baseType)
		{
			string key = baseType.Name + ":" + name;
			lock (types)
			{
				if (types.TryGetValue(key, out Type cached))
					return cached;
				Type found = null;
				if (name.Contains('.'))
					found = AndroidHost.AppAssembly?.GetType(name);
				if (found == null)
				{
					string simple = name.Split('.').Last();
					// Unqualified names are matched by simple class name across the whole widget
					// assembly, unlike Android, which tries a fixed list of framework packages, so
					// any public view class with that name can match.
					found = typeof(View).Assembly.GetTypes().Where(t => t.Name == simple && baseType.IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic)
						.OrderBy(t => t.Namespace == "Android.Widget" ? 0 : t.Namespace == "Android.Views" ? 1 : 2).FirstOrDefault();
					if (found == null && AndroidHost.AppAssembly != null)
						found = AndroidHost.AppAssembly.GetTypes().FirstOrDefault(t => t.Name == simple && baseType.IsAssignableFrom(t) && !t.IsAbstract);
				}
				types[key] = found;
				return found;
			}
		}

		static int IdFrom(string value)
		{
			string name = value.Substring(value.IndexOf('/') + 1);
			return value.StartsWith("@android:", StringComparison.Ordinal) ? ResourceMap.IdValue("android:" + name) : ResourceMap.IdValue(name);
		}

		static string Attr(XElement e, string name) => (string)e.Attribute(AndroidNs + name);

		static void Apply(View view, XElement e)
		{
			string v;
			if ((v = Attr(e, "id")) != null)
				view.Id = IdFrom(v);
			if ((v = Attr(e, "tag")) != null)
				view.Tag = v;
			if ((v = Attr(e, "visibility")) != null)
				view.Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if ((v = Attr(e, "enabled")) != null)
				view.Enabled = v != "false";
			if ((v = Attr(e, "background")) != null)
				view.Background = DrawableFrom(v);
			if ((v = Attr(e, "orientation")) != null && view is LinearLayout ll)
				ll.Orientation = v == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
			if (view is TextView tv)
			{
				if ((v = Attr(e, "text")) != null)
					tv.Text = TextFrom(v);
				if ((v = Attr(e, "hint")) != null)
					tv.Hint = TextFrom(v);
				tv.SetCompoundDrawables(DrawableFrom(Attr(e, "drawableLeft") ?? Attr(e, "drawableStart")), DrawableFrom(Attr(e, "drawableTop")), DrawableFrom(Attr(e, "drawableRight") ?? Attr(e, "drawableEnd")), DrawableFrom(Attr(e, "drawableBottom")));
				if (view is CompoundButton cb && (v = Attr(e, "checked")) != null)
					cb.Checked = v == "true";
			}
			if (view is ImageView iv && (v = Attr(e, "src")) != null)
				iv.SetImageDrawable(DrawableFrom(v));
		}

		static string TextFrom(string value)
		{
			if (value.StartsWith("@string/", StringComparison.Ordinal))
				return ResourceMap.ValueOf("string", "String", ResourceMap.Value("String", value.Substring(8))) ?? "";
			return value.Replace("\\n", "\n");
		}

		static Drawable DrawableFrom(string value)
		{
			if (value == null)
				return null;
			if (value.StartsWith("#", StringComparison.Ordinal))
				return new ColorDrawable(Color.ParseColor(value));
			// Any value that is not a colour becomes an empty Drawable, unlike Android, which
			// loads the referenced drawable resource.
			return new Drawable();
		}

		static ViewGroup.LayoutParams LayoutParamsFor(XElement e, ViewGroup parent)
		{
			ViewGroup.LayoutParams lp = parent.GenerateInflatedLayoutParams(Size(Attr(e, "layout_width")), Size(Attr(e, "layout_height")));
			if (lp is LinearLayout.LayoutParams llp && Attr(e, "layout_weight") is string w)
				llp.Weight = float.Parse(w, CultureInfo.InvariantCulture);
			if (lp is ViewGroup.MarginLayoutParams m && Attr(e, "layout_margin") is string margin)
			{
				int px = Size(margin);
				m.SetMargins(px, px, px, px);
			}
			return lp;
		}

		static int Size(string value)
		{
			switch (value)
			{
				// A missing layout_width or layout_height falls back to wrap_content here, unlike
				// Android, which throws when either is absent.
				case null:
				case "wrap_content":
					return ViewGroup.LayoutParams.WrapContent;
				case "match_parent":
				case "fill_parent":
					return ViewGroup.LayoutParams.MatchParent;
			}
			float density = DisplayMetrics.Default.Density;
			// Here sp is scaled by the plain density, unlike Android, which applies the user's
			// font scale to sp.
			if (value.EndsWith("dp") || value.EndsWith("sp"))
				return (int)(float.Parse(value.Substring(0, value.Length - 2), CultureInfo.InvariantCulture) * density + 0.5f);
			if (value.EndsWith("dip"))
				return (int)(float.Parse(value.Substring(0, value.Length - 3), CultureInfo.InvariantCulture) * density + 0.5f);
			if (value.EndsWith("px"))
				return (int)float.Parse(value.Substring(0, value.Length - 2), CultureInfo.InvariantCulture);
			// Units such as in, mm or pt give wrap_content here, unlike Android, which converts
			// them.
			return ViewGroup.LayoutParams.WrapContent;
		}

		/// <summary>The element's attributes, handed to (Context, IAttributeSet) constructors.</summary>
		sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
		{
		}
	}

	public class InflateException : Java.Lang.Exception
	{
		public InflateException(string message) : base(message)
		{
		}
	}
}
