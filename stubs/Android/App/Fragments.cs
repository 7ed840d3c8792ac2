// Stand-in for the Android host (Mono.Android): Fragment, FragmentManager and FragmentTransaction (framework fragments); commits run on the main thread as Android's do.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public class Fragment : Java.Lang.Object
	{
		internal enum State
		{
			Created,
			ActivityCreated,
			Resumed,
			Destroyed,
		}

		internal State FragmentState;
		internal ViewGroup Container;

		public Fragment()
		{
		}

		public Activity Activity { get; internal set; }

		public FragmentManager FragmentManager => Activity?.FragmentManager;

		public View View { get; private set; }

		public string Tag { get; internal set; }

		public int Id { get; internal set; }

		public Bundle Arguments { get; set; }

		internal bool IsRemoving { get; set; }

		public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

		public virtual void OnActivityCreated(Bundle savedInstanceState)
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnStop()
		{
		}

		public virtual void OnDestroyView()
		{
		}

		/// <summary>The host never recreates a fragment, so it never asks for its state.</summary>
		public virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		public virtual void OnDestroy()
		{
		}

		internal virtual void PrepareView()
		{
		}

		/// <summary>Attach, create and build the view (the view is placed in <paramref name="container"/> by the caller).</summary>
		internal void PerformCreate(Activity activity, ViewGroup container)
		{
			Activity = activity;
			Container = container;
			FragmentState = State.Created;
			OnCreate(null);
			PrepareView();
			View = OnCreateView(LayoutInflater, container, null);
		}

		internal virtual void PerformActivityCreated()
		{
			if (FragmentState != State.Created)
				return;
			FragmentState = State.ActivityCreated;
			OnActivityCreated(null);
		}

		internal virtual void PerformStartResume()
		{
			if (FragmentState != State.ActivityCreated)
				return;
			FragmentState = State.Resumed;
			// Resuming only calls OnStart; this stub has no OnAttach, OnResume or OnPause, which
			// Android also calls on a fragment.
			OnStart();
		}

		internal virtual void PerformRemove()
		{
			if (FragmentState == State.Destroyed)
				return;
			IsRemoving = true;
			if (FragmentState == State.Resumed)
			{
				OnStop();
			}
			if (View != null)
			{
				OnDestroyView();
				(View.Parent as ViewGroup)?.RemoveView(View);
			}
			FragmentState = State.Destroyed;
			OnDestroy();
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly Activity activity;
		readonly List<Fragment> fragments = new List<Fragment>();
		readonly List<Action> pending = new List<Action>();

		internal FragmentManager(Activity activity)
		{
			this.activity = activity;
		}

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		public Fragment FindFragmentById(int id) => fragments.LastOrDefault(f => f.Id == id && id != 0);

		internal void Schedule(Action action)
		{
			pending.Add(action);
			AndroidHost.Loop.Post(() =>
			{
				if (pending.Remove(action))
					action();
			});
		}

		/// <summary>A fragment from a layout's &lt;fragment&gt; tag: created at once, its view goes where the tag was.</summary>
		internal View AddFromLayout(Fragment fragment, int id, string tag, ViewGroup parent)
		{
			fragment.Id = id;
			fragment.Tag = tag;
			fragments.Add(fragment);
			fragment.PerformCreate(activity, parent);
			CatchUp(fragment);
			return fragment.View;
		}

		internal void Add(Fragment fragment, int containerId, string tag)
		{
			fragment.Id = containerId;
			fragment.Tag = tag;
			fragments.Add(fragment);
			ViewGroup container = containerId != 0 ? activity.FindViewById(containerId) as ViewGroup : null;
			fragment.PerformCreate(activity, container);
			if (container != null && fragment.View != null)
				container.AddView(fragment.View);
			CatchUp(fragment);
		}

		internal void Remove(Fragment fragment)
		{
			if (fragments.Remove(fragment))
				fragment.PerformRemove();
		}

		void CatchUp(Fragment fragment)
		{
			if (activity.LifeState == Activity.State.Initializing || activity.LifeState == Activity.State.Destroyed)
				return;
			if (activity.LifeState == Activity.State.Created && !activityCreated)
				return;
			fragment.PerformActivityCreated();
			if (activity.LifeState != Activity.State.Destroyed)
				fragment.PerformStartResume();
		}

		bool activityCreated;

		internal void DispatchActivityCreated()
		{
			activityCreated = true;
			foreach (Fragment f in fragments.ToArray())
			{
				f.PerformActivityCreated();
				f.PerformStartResume();
			}
		}

		internal void DispatchDestroy()
		{
			foreach (Fragment f in fragments.ToArray())
				f.PerformRemove();
			fragments.Clear();
			pending.Clear();
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<Action> ops = new List<Action>();
		static int nextCommit;

		internal FragmentTransaction(FragmentManager manager)
		{
			this.manager = manager;
		}

		public FragmentTransaction Add(Fragment fragment, string tag)
		{
			ops.Add(() => manager.Add(fragment, 0, tag));
			return this;
		}

		public FragmentTransaction Remove(Fragment fragment)
		{
			ops.Add(() => manager.Remove(fragment));
			return this;
		}

		/// <summary>
		/// Each call schedules the recorded operations again, unlike Android, which throws
		/// IllegalStateException on a second commit of one transaction.
		/// </summary>
		public int Commit()
		{
			Action[] all = ops.ToArray();
			manager.Schedule(() =>
			{
				foreach (Action op in all)
					op();
			});
			// This gives a rising positive number, while Android returns a negative number for a
			// transaction that was not added to the back stack.
			return ++nextCommit;
		}

	}
}
