// Stand-in for the Android host: the windows shown over activities (dialogs); the last shown one of the top activity is the top window.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;

namespace Android.Host
{
	internal static class WindowList
	{
		sealed class Entry
		{
			public object Owner;
			public View Root;
			public Activity Activity;
			public string Name;
			public Action Back;
		}

		static readonly List<Entry> shown = new List<Entry>();

		public static void Reset() => shown.Clear();

		public static void Show(object owner, View root, Activity activity, string name, Action back)
		{
			Hide(owner);
			shown.Add(new Entry { Owner = owner, Root = root, Activity = activity, Name = name, Back = back });
			AndroidHost.ScheduleLayout(root);
		}

		public static void Hide(object owner) => shown.RemoveAll(e => e.Owner == owner);

		/// <summary>Windows of a destroyed activity go with it.</summary>
		public static void CloseAll(Activity activity) => shown.RemoveAll(e => e.Activity == activity);

		static Activity TopLevel(Activity a)
		{
			while (a?.Parent != null)
				a = a.Parent;
			return a;
		}

		static Entry Top(Activity top) => shown.LastOrDefault(e => e.Activity == null || TopLevel(e.Activity) == top);

		public static HostWindow TopFor(Activity top)
		{
			Entry e = Top(top);
			if (e == null)
				return null;
			AndroidHost.LayoutPass(e.Root);
			return new HostWindow(e.Name, e.Root);
		}

		public static bool Back(Activity top)
		{
			Entry e = Top(top);
			if (e == null)
				return false;
			e.Back();
			return true;
		}
	}
}
