// Stand-in for the Android host (Mono.Android): TabHost and TabWidget — tabs whose content is an activity started by the TabActivity's LocalActivityManager.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class TabHost : FrameLayout
	{
		readonly List<TabSpec> specs = new List<TabSpec>();
		LocalActivityManager activityManager;
		FrameLayout tabContent;
		int currentTab = -1;

		public TabHost(Context context) : base(context)
		{
		}

		public TabHost(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		internal void FinishInflate()
		{
		}

		public TabWidget TabWidget { get; private set; }

		public View CurrentView { get; private set; }

		public void Setup()
		{
			TabWidget = FindViewById<TabWidget>(Android.Resource.Id.Tabs) ?? throw new Java.Lang.Exception("Your TabHost must have a TabWidget whose id attribute is 'android.R.id.tabs'");
			TabWidget.Host = this;
			tabContent = FindViewById<FrameLayout>(Android.Resource.Id.TabContent) ?? throw new Java.Lang.Exception("Your TabHost must have a FrameLayout whose id attribute is 'android.R.id.tabcontent'");
		}

		public void Setup(LocalActivityManager activityGroup)
		{
			Setup();
			activityManager = activityGroup;
		}

		public TabSpec NewTabSpec(string tag) => new TabSpec(this, tag);

		public void AddTab(TabSpec tabSpec)
		{
			if (tabSpec.Indicator == null)
				throw new Java.Lang.Exception("you must specify a way to create the tab indicator.");
			if (tabSpec.ContentIntent == null)
				throw new Java.Lang.Exception("you must specify a way to create the tab content");
			TabWidget.AddTabIndicator(tabSpec.Indicator, specs.Count);
			specs.Add(tabSpec);
			if (currentTab == -1)
				CurrentTab = 0;
		}

		public void ClearAllTabs()
		{
			TabWidget.RemoveAllViews();
			tabContent.RemoveAllViews();
			specs.Clear();
			currentTab = -1;
			CurrentView = null;
			RequestLayout();
		}

		public void SetCurrentTabByTag(string tag)
		{
			int index = specs.FindIndex(s => s.Tag == tag);
			if (index >= 0)
				CurrentTab = index;
		}

		/// <summary>Shows the tab's activity: started (or resumed) through the LocalActivityManager, its DecorView put in the tab content.</summary>
		public int CurrentTab
		{
			get => currentTab;
			set
			{
				if (value < 0 || value >= specs.Count || value == currentTab)
					return;
				if (currentTab != -1)
					specs[currentTab].Closed();
				currentTab = value;
				TabSpec spec = specs[currentTab];
				TabWidget.FocusCurrentTab(currentTab);
				CurrentView = spec.ContentView();
				if (CurrentView.Parent == null)
					tabContent.AddView(CurrentView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
				TabChanged?.Invoke(this, new TabChangeEventArgs());
			}
		}

		public event EventHandler<TabChangeEventArgs> TabChanged;

		public class TabChangeEventArgs : EventArgs
		{
		}

		public class TabSpec : Java.Lang.Object
		{
			readonly TabHost host;
			View launchedView;

			internal TabSpec(TabHost host, string tag)
			{
				this.host = host;
				Tag = tag;
			}

			public string Tag { get; }

			internal View Indicator { get; private set; }

			internal Intent ContentIntent { get; private set; }

			public TabSpec SetIndicator(View view)
			{
				Indicator = view;
				return this;
			}

			public TabSpec SetContent(Intent intent)
			{
				ContentIntent = intent;
				return this;
			}

			internal View ContentView()
			{
				if (host.activityManager == null)
					throw new Java.Lang.Exception("Did you forget to call 'public void setup(LocalActivityManager activityGroup)'?");
				Window w = host.activityManager.StartActivity(Tag, ContentIntent);
				View wd = w?.DecorView;
				if (launchedView != wd && launchedView != null && launchedView.Parent != null)
					host.tabContent.RemoveView(launchedView);
				launchedView = wd;
				// Only visibility is set here; Android also makes the view focusable in touch mode
				// and lets its descendants take focus first.
				if (launchedView != null)
					launchedView.Visibility = ViewStates.Visible;
				return launchedView;
			}

			internal void Closed()
			{
				if (launchedView != null)
					launchedView.Visibility = ViewStates.Gone;
			}
		}
	}

	public class TabWidget : LinearLayout
	{
		public TabWidget(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		internal TabHost Host { get; set; }

		public int TabCount => ChildCount;

		public View GetChildTabViewAt(int index) => GetChildAt(index);

		/// <summary>A tap on an indicator selects its tab (until the app sets its own click listener on it).</summary>
		internal void AddTabIndicator(View indicator, int index)
		{
			indicator.Focusable = true;
			AddView(indicator);
			indicator.SetClickAction(v => Host.CurrentTab = index);
		}

		internal void FocusCurrentTab(int index)
		{
			for (int i = 0; i < ChildCount; i++)
				GetChildAt(i).Selected = i == index;
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	/// <summary>A toast prints "TOAST: &lt;text&gt;" on the host's output.</summary>
	public class Toast : Java.Lang.Object
	{
		string text;

		public Toast(Context context)
		{
		}

		public ToastLength Duration { get; set; }

		public View View { get; set; }

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { text = text, Duration = duration };

		/// <summary>
		/// Does nothing here; Android places the toast by gravity and the offsets.
		/// </summary>
		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
		{
		}

		/// <summary>
		/// Nothing is checked: a Toast made with the constructor and given neither text nor view
		/// prints with no text, where Android's show throws.
		/// </summary>
		public void Show() => Android.Host.AndroidHost.Print("TOAST: " + text);
	}
}
