// Stand-in for the Android host (Mono.Android): ActivityGroup, TabActivity and LocalActivityManager — child activities embedded in a parent, as Android's LocalActivityManager runs them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class ActivityGroup : Activity
	{
		public ActivityGroup()
		{
			LocalActivityManager = new LocalActivityManager(this, true);
		}

		public LocalActivityManager LocalActivityManager { get; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			LocalActivityManager.DispatchCreate(savedInstanceState);
		}

		protected override void OnResume()
		{
			base.OnResume();
			LocalActivityManager.DispatchResume();
		}

		protected override void OnPause()
		{
			base.OnPause();
			LocalActivityManager.DispatchPause(IsFinishing);
		}

		protected override void OnStop()
		{
			base.OnStop();
			LocalActivityManager.DispatchStop();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			LocalActivityManager.DispatchDestroy(IsFinishing);
		}

		internal override void DispatchActivityResult(string who, int requestCode, Result resultCode, Intent data)
		{
			if (who != null && LocalActivityManager.GetActivity(who) is Activity child)
			{
				child.DispatchActivityResult(null, requestCode, resultCode, data);
				return;
			}
			base.DispatchActivityResult(who, requestCode, resultCode, data);
		}

		/// <summary>Back goes to the embedded activity when its window holds the focus (a tab's activity always does), else to the group's own window.</summary>
		internal override bool DispatchBack()
		{
			Activity child = LocalActivityManager.CurrentActivity;
			if (child != null && (this is TabActivity || child.Window?.DecorView?.FindFocus() != null) && child.DispatchBack())
				return true;
			return base.DispatchBack();
		}
	}

	public class TabActivity : ActivityGroup
	{
		TabHost tabHost;

		public override void OnContentChanged()
		{
			base.OnContentChanged();
			tabHost = FindViewById<TabHost>(Android.Resource.Id.TabHost);
			if (tabHost == null)
				throw new Java.Lang.Exception("Your content must have a TabHost whose id attribute is 'android.R.id.tabhost'");
			tabHost.Setup(LocalActivityManager);
		}

		void EnsureTabHost()
		{
			if (tabHost == null)
				SetContentView(new TabHost(this) { Id = Android.Resource.Id.TabHost });
		}

		protected override void OnPostCreate(Bundle savedInstanceState)
		{
			base.OnPostCreate(savedInstanceState);
			EnsureTabHost();
			if (tabHost.CurrentTab == -1)
				tabHost.CurrentTab = 0;
		}
	}

	/// <summary>Runs embedded activities by id: each has its own Window whose DecorView the parent shows.</summary>
	public class LocalActivityManager : Java.Lang.Object
	{
		sealed class Record
		{
			public string Id;
			public Intent Intent;
			public Activity Activity;
		}

		readonly Activity parent;
		readonly bool singleMode;
		readonly List<Record> records = new List<Record>();
		Record resumed;
		Activity.State curState = Activity.State.Initializing;

		public LocalActivityManager(Activity parent, bool singleMode)
		{
			this.parent = parent;
			this.singleMode = singleMode;
		}

		Record Find(string id) => records.FirstOrDefault(r => r.Id == id);

		public Activity GetActivity(string id) => Find(id)?.Activity;

		public Activity CurrentActivity => resumed?.Activity;

		public Window StartActivity(string id, Intent intent)
		{
			if (curState == Activity.State.Initializing)
				throw new Java.Lang.Exception("Activities can't be added until the containing group has been created.");
			bool adding = false;
			bool sameIntent = false;
			Record r = Find(id);
			if (r == null)
			{
				r = new Record { Id = id, Intent = intent };
				adding = true;
			}
			else if (r.Intent != null)
			{
				sameIntent = FilterEquals(r.Intent, intent);
			}
			if (singleMode && resumed != null && resumed != r && curState == Activity.State.Resumed)
				resumed.Activity?.PerformPause();
			if (adding)
			{
				records.Add(r);
			}
			else if (r.Activity != null)
			{
				bool sameComponent = SameComponent(r.Intent, intent);
				if (sameComponent && ((intent.Flags & ActivityFlags.ClearTop) == 0 || (intent.Flags & ActivityFlags.SingleTop) != 0))
				{
					if ((intent.Flags & ActivityFlags.SingleTop) != 0)
					{
						r.Activity.Intent = intent;
						r.Activity.PerformNewIntent(intent);
						r.Intent = intent;
						MoveToState(r, curState);
						resumed = r;
						return r.Activity.Window;
					}
					if (sameIntent && (intent.Flags & ActivityFlags.ClearTop) == 0)
					{
						r.Intent = intent;
						MoveToState(r, curState);
						resumed = r;
						return r.Activity.Window;
					}
				}
				PerformDestroy(r, true);
			}
			r.Intent = intent;
			MoveToState(r, curState);
			resumed = r;
			return r.Activity?.Window;
		}

		/// <summary>
		/// Categories must match in the same order here, and components are compared by class name
		/// alone; Android's filterEquals compares categories as sets and also compares packages.
		/// </summary>
		static bool FilterEquals(Intent a, Intent b) => a.Action == b.Action && Equals(a.Data?.ToString(), b.Data?.ToString()) && a.Type == b.Type && SameComponent(a, b) && a.Categories.SequenceEqual(b.Categories);

		static bool SameComponent(Intent a, Intent b) => a.Component?.ClassName == b.Component?.ClassName;

		void MoveToState(Record r, Activity.State desired)
		{
			if (r.Activity == null)
			{
				Type type = ActivityThread.ResolveActivity(r.Intent);
				if (type == null)
					throw new Java.Lang.Exception("Unable to find explicit activity class " + r.Intent);
				Activity a = ActivityThread.Instantiate(type);
				a.AttachTo(AndroidHost.Application, r.Intent, parent, r.Id);
				r.Activity = a;
				a.PerformCreate();
			}
			if (desired == Activity.State.Resumed)
				r.Activity.PerformResume();
			else if (desired == Activity.State.Paused)
				r.Activity.PerformPause();
			else if (desired == Activity.State.Stopped)
				r.Activity.PerformStop();
		}

		void PerformDestroy(Record r, bool finish)
		{
			Activity a = r.Activity;
			if (a == null)
				return;
			if (finish)
				a.IsFinishing = true;
			a.PerformDestroy();
			r.Activity = null;
		}

		public Window DestroyActivity(string id, bool finish)
		{
			Record r = Find(id);
			if (r == null)
				return null;
			Window win = r.Activity?.Window;
			PerformDestroy(r, finish);
			if (resumed == r)
				resumed = null;
			if (finish)
				records.Remove(r);
			return win;
		}

		public void DispatchCreate(Bundle state)
		{
			// The saved state is ignored: unlike Android's LocalActivityManager, no child
			// activities are restored from the bundle.
			curState = Activity.State.Created;
		}

		public void DispatchResume()
		{
			curState = Activity.State.Resumed;
			if (singleMode)
			{
				if (resumed != null)
					MoveToState(resumed, Activity.State.Resumed);
			}
			else
			{
				foreach (Record r in records.ToArray())
					MoveToState(r, Activity.State.Resumed);
			}
		}

		public void DispatchPause(bool finishing)
		{
			curState = Activity.State.Paused;
			foreach (Record r in records.ToArray())
				r.Activity?.PerformPause();
		}

		public void DispatchStop()
		{
			curState = Activity.State.Stopped;
			foreach (Record r in records.ToArray())
				r.Activity?.PerformStop();
		}

		public void DispatchDestroy(bool finishing)
		{
			foreach (Record r in records.ToArray())
				PerformDestroy(r, finishing);
			records.Clear();
			resumed = null;
			curState = Activity.State.Destroyed;
		}
	}
}
