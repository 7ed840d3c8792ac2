// Stand-in for the Android host (Mono.Android): Dialog and DialogFragment — a shown dialog is the top window; back cancels it when cancelable.
using System;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		bool created;
		bool cancelable = true;
		bool canceled;
		IDialogInterfaceOnCancelListener cancelListener;
		IDialogInterfaceOnDismissListener dismissListener;

		public Dialog(Context context, int themeResId)
		{
			Context = context;
			Window = new Window(context) { Owner = this };
		}

		public Context Context { get; }

		public Window Window { get; }

		public Activity OwnerActivity { get; set; }

		public bool IsShowing { get; private set; }

		/// <summary>The fragment that owns this dialog, when a DialogFragment made it (names the window).</summary>
		internal DialogFragment Fragment { get; set; }

		public void SetContentView(View view) => Window.SetContentView(view);

		public void SetCancelable(bool flag) => cancelable = flag;

		public void SetCanceledOnTouchOutside(bool cancel)
		{
			if (cancel)
				cancelable = true;
		}

		public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;

		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnStop()
		{
		}

		public virtual void Show()
		{
			// Hide leaves IsShowing true, so after Hide this returns without showing the window
			// again; Android's show makes a hidden dialog visible again. DialogFragment hides its
			// dialog in OnStop, so here its dialog is not shown again when the fragment restarts.
			if (IsShowing)
				return;
			canceled = false;
			if (!created)
			{
				created = true;
				OnCreate(null);
			}
			OnStart();
			IsShowing = true;
			WindowList.Show(this, Window.DecorView, OwnerActivity ?? ActivityOf(Context), Fragment?.GetType().Name ?? GetType().Name, OnBackPressed);
		}

		internal static Activity ActivityOf(Context context)
		{
			while (context != null)
			{
				if (context is Activity a)
					return a;
				context = (context as ContextWrapper)?.BaseContext;
			}
			return null;
		}

		public void Hide()
		{
			if (IsShowing)
				WindowList.Hide(this);
		}

		public virtual void Dismiss()
		{
			if (!AndroidHost.Loop.IsCurrentThread)
			{
				AndroidHost.Loop.Post(Dismiss);
				return;
			}
			if (!IsShowing)
				return;
			IsShowing = false;
			WindowList.Hide(this);
			OnStop();
			if (dismissListener != null)
				AndroidHost.Loop.Post(() => dismissListener.OnDismiss(this));
		}

		public virtual void Cancel()
		{
			if (!canceled)
			{
				canceled = true;
				if (cancelListener != null)
					AndroidHost.Loop.Post(() => cancelListener.OnCancel(this));
			}
			Dismiss();
		}

		public virtual void OnBackPressed()
		{
			if (cancelable)
				Cancel();
		}
	}

	public enum DialogFragmentStyle
	{
		Normal = 0,
	}

	public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
	{
		bool cancelable = true;
		bool dismissed;

		public DialogFragment()
		{
		}

		public Dialog Dialog { get; private set; }

		public bool ShowsDialog { get; set; } = true;

		public int Theme { get; private set; }

		public bool Cancelable
		{
			get => cancelable;
			set
			{
				cancelable = value;
				Dialog?.SetCancelable(value);
			}
		}

		public void SetStyle(DialogFragmentStyle style, int theme) => Theme = theme;

		public int Show(FragmentTransaction transaction, string tag)
		{
			dismissed = false;
			return transaction.Add(this, tag).Commit();
		}

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);

		internal override void PrepareView()
		{
			if (!ShowsDialog)
				return;
			Dialog = OnCreateDialog(null);
			Dialog.Fragment = this;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			if (!ShowsDialog)
				return;
			if (View != null)
				Dialog.SetContentView(View);
			Dialog.OwnerActivity = Activity;
			Dialog.SetCancelable(cancelable);
			Dialog.SetOnCancelListener(this);
			Dialog.SetOnDismissListener(this);
		}

		public override void OnStart()
		{
			base.OnStart();
			if (Dialog != null && !dismissed)
				Dialog.Show();
		}

		public override void OnStop()
		{
			base.OnStop();
			Dialog?.Hide();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			if (Dialog != null)
			{
				dismissed = true;
				Dialog.Dismiss();
			}
		}

		public void Dismiss() => DismissInternal();

		public void DismissAllowingStateLoss() => DismissInternal();

		void DismissInternal()
		{
			if (dismissed)
				return;
			dismissed = true;
			Dialog?.Dismiss();
			if (!IsRemoving && FragmentManager != null)
				FragmentManager.BeginTransaction().Remove(this).Commit();
		}

		public virtual void OnCancel(IDialogInterface dialog)
		{
		}

		public virtual void OnDismiss(IDialogInterface dialog)
		{
			DismissInternal();
		}
	}
}

namespace Android.Content
{
	public interface IDialogInterface : IJavaObject
	{
		void Cancel();
		void Dismiss();
	}

	public interface IDialogInterfaceOnCancelListener : IJavaObject
	{
		void OnCancel(IDialogInterface dialog);
	}

	public interface IDialogInterfaceOnDismissListener : IJavaObject
	{
		void OnDismiss(IDialogInterface dialog);
	}
}
