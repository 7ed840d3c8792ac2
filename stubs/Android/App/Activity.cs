// Stand-in for the Android host (Mono.Android): Android.App.Activity — lifecycle driven by the host's activity stack; nothing is drawn.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1,
	}

	public partial class Activity : ContextThemeWrapper
	{
		internal enum State
		{
			Initializing,
			Created,
			Resumed,
			Paused,
			Stopped,
			Destroyed,
		}

		Window window;
		FragmentManager fragmentManager;
		internal State LifeState;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		internal Activity ResultTo;
		internal string ResultWho;
		internal int RequestCode = -1;
		internal string EmbeddedId;

		public Activity()
		{
		}

		internal void AttachTo(Context baseContext, Intent intent, Activity parent, string embeddedId)
		{
			Attach(baseContext);
			Intent = intent;
			Parent = parent;
			EmbeddedId = embeddedId;
		}

		public Intent Intent { get; set; }

		public Activity Parent { get; private set; }

		public bool IsFinishing { get; internal set; }

		public bool IsDestroyed => LifeState == State.Destroyed;

		public Application Application => AndroidHost.Application;

		public Window Window => window ??= new Window(this);

		public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);

		public LayoutInflater LayoutInflater => LayoutInflater.From(this);

		public View CurrentFocus => AndroidHost.FocusedView;

		// Content

		public virtual void SetContentView(int layoutResID)
		{
			Window.SetContentView(layoutResID);
			OnContentChanged();
		}

		public virtual void SetContentView(View view)
		{
			Window.SetContentView(view);
			OnContentChanged();
		}

		public virtual void OnContentChanged()
		{
		}

		public View FindViewById(int id) => Window.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => (T)Window.FindViewById(id);

		// Threads

		public void RunOnUiThread(Action action)
		{
			if (AndroidHost.Loop.IsCurrentThread)
				action();
			else
				AndroidHost.Loop.Post(action);
		}

		// Activities and results

		public override void StartActivity(Intent intent) => StartActivityForResult(intent, -1, null);

		public override void StartActivity(Intent intent, Bundle options) => StartActivityForResult(intent, -1, options);

		public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivityForResult(intent, requestCode, null);

		public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

		public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options)
		{
			if (Parent == null)
				ActivityThread.StartActivity(this, intent, this, null, requestCode, options);
			else
				Parent.StartActivityFromChild(this, intent, requestCode, options);
		}

		public virtual void StartActivityFromChild(Activity child, Intent intent, int requestCode, Bundle options)
		{
			ActivityThread.StartActivity(this, intent, this, child.EmbeddedId, requestCode, options);
		}

		public void SetResult(Result resultCode)
		{
			ResultCode = resultCode;
			ResultData = null;
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public virtual void Finish()
		{
			if (Parent == null)
				ActivityThread.Finish(this);
			else
				Parent.FinishFromChild(this);
		}

		public virtual void FinishFromChild(Activity child) => Finish();

		/// <summary>
		/// Empty here; Android finishes the activity that the child started with this request code.
		/// </summary>
		public virtual void FinishActivityFromChild(Activity child, int requestCode)
		{
		}

		public virtual void OverridePendingTransition(int enterAnim, int exitAnim)
		{
		}

		/// <summary>Routes a result to this activity (ActivityGroup routes it to the embedded child named by <paramref name="who"/>).</summary>
		internal virtual void DispatchActivityResult(string who, int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}

		// Lifecycle callbacks

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnPostCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPostResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed() => Finish();

		public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => keyCode == Keycode.Back;

		public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				OnBackPressed();
				return true;
			}
			return false;
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
		}

		// The host drives the lifecycle through these

		internal virtual void PerformCreate()
		{
			LifeState = State.Created;
			// Always passes a null bundle: this stub saves and restores no instance state, unlike
			// Android when it re-creates an activity.
			OnCreate(null);
			if (IsFinishing)
				return;
			OnStart();
			OnPostCreate(null);
			FragmentManager.DispatchActivityCreated();
		}

		internal virtual void PerformResume()
		{
			if (LifeState == State.Resumed || LifeState == State.Destroyed)
				return;
			if (LifeState == State.Stopped)
			{
				OnRestart();
				OnStart();
			}
			LifeState = State.Resumed;
			OnResume();
			OnPostResume();
		}

		internal virtual void PerformPause()
		{
			if (LifeState != State.Resumed)
				return;
			LifeState = State.Paused;
			OnPause();
		}

		internal virtual void PerformStop()
		{
			// Android also calls onSaveInstanceState around onStop; this stub does not.
			PerformPause();
			if (LifeState != State.Paused && LifeState != State.Created)
				return;
			LifeState = State.Stopped;
			OnStop();
		}

		internal virtual void PerformNewIntent(Intent intent)
		{
			OnNewIntent(intent);
		}

		internal virtual void PerformDestroy()
		{
			if (LifeState == State.Destroyed)
				return;
			PerformStop();
			FragmentManager.DispatchDestroy();
			LifeState = State.Destroyed;
			OnDestroy();
			WindowList.CloseAll(this);
		}

		/// <summary>Back button: the innermost embedded activity gets the key first (as the focused window does on Android).</summary>
		internal virtual bool DispatchBack()
		{
			var down = new KeyEvent(KeyEventActions.Down, Keycode.Back);
			if (!OnKeyDown(Keycode.Back, down))
				return false;
			OnKeyUp(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
			return true;
		}

		/// <summary>
		/// Gives the bare type name, where Java's default toString gives the full class name
		/// followed by @ and a hash.
		/// </summary>
		public override string ToString() => GetType().Name;
	}
}
