/*
 * Wait popup wrapper. The helper holds the title, message and cancelability, and an inner
 * DialogFragment reads them from the helper whenever it draws. Every UI change is posted to the
 * activity's UI thread, so the methods can be called from any thread. IsClosing links the calls:
 * once Hide runs or the user cancels, a Show that is still queued is skipped.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace LanviZa
{
	/// <summary>
	/// Окно ожидания (заголовок, индикатор, сообщение); при isCancelable закрывается кнопкой "Назад" с событием OnCancel.
	/// </summary>
	public class PopupWaitDialogHelper
	{
		public delegate void eOnCancel();
		public event eOnCancel OnCancel;

		readonly Activity activity;
		readonly WaitDialog dialog;
		string title;
		string message;
		bool isCancelable;

		/// <summary>Окно закрывается (Hide) или закрыто.</summary>
		public bool IsClosing { get; private set; }

		public PopupWaitDialogHelper(object context, string title, string message = null, bool isCancelable = false)
		{
			// The context must be an Activity; any other object makes this cast throw.
			activity = (Activity)context;
			this.title = title;
			this.message = message;
			this.isCancelable = isCancelable;
			dialog = new WaitDialog(this);
		}

		public void Show()
		{
			activity.RunOnUiThread(() =>
			{
				// Show and Hide are both posted; if Hide was called before this runs, IsClosing is
				// already true and the dialog is not shown.
				if (!IsClosing)
				{
					dialog.Cancelable = isCancelable;
					dialog.Show(activity.FragmentManager.BeginTransaction(), string.Empty);
				}
			});
		}

		public Task Hide()
		{
			// Set on the caller's thread before posting, so a Show queued earlier sees it.
			IsClosing = true;
			TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
			activity.RunOnUiThread(() =>
			{
				// Allowing state loss lets the dismissal go through even after the activity has
				// saved its state.
				dialog.DismissAllowingStateLoss();
				tcs.SetResult(true);
			});
			return tcs.Task;
		}

		public void SetTitle(string title)
		{
			this.title = title;
			// Update does nothing until the view exists; OnCreateView calls it, so values set
			// earlier are applied at that point.
			activity.RunOnUiThread(dialog.Update);
		}

		public void SetMessage(string message)
		{
			this.message = message;
			activity.RunOnUiThread(dialog.Update);
		}

		public void SetCancelable(bool isCancelable)
		{
			this.isCancelable = isCancelable;
			activity.RunOnUiThread(() => dialog.Cancelable = isCancelable);
		}

		class WaitDialog : DialogFragment
		{
			readonly PopupWaitDialogHelper helper;
			TextView lblTitle;
			TextView lblMessage;
			ImageView pbWait;

			public WaitDialog()
			{
			}

			public WaitDialog(PopupWaitDialogHelper helper)
			{
				this.helper = helper;
			}

			public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
			{
				// A fragment that the system recreates through the empty constructor has no
				// helper, so it closes itself and draws nothing.
				if (helper == null)
				{
					Dismiss();
					return null;
				}

				View view = inflater.Inflate(Resource.Layout.popup_wait_layout, container, false);

				lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
				lblMessage = view.FindViewById<TextView>(Resource.Id.lblMessage);
				pbWait = view.FindViewById<ImageView>(Resource.Id.pbWait);

				Util.SetTextFontBold(lblTitle);
				Util.SetTextFont(lblMessage);
				Overload.SetColor(pbWait, AppColor.FormText);
				Overload.StartProgressBar(pbWait);
				Update();

				return view;
			}

			public void Update()
			{
				if (lblTitle == null) return;

				Overload.SetText(lblTitle, helper.title);
				Overload.SetVisible(lblTitle, UtilShared.IsNotNull(helper.title));
				Overload.SetText(lblMessage, helper.message);
				Overload.SetVisible(lblMessage, UtilShared.IsNotNull(helper.message));
			}

			public override void OnActivityCreated(Bundle savedInstanceState)
			{
				Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
				// Touches outside never close the dialog; only Back can, and only when Cancelable
				// is set.
				Dialog.SetCanceledOnTouchOutside(false);
				Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

				base.OnActivityCreated(savedInstanceState);
			}

			public override void OnCancel(IDialogInterface dialog)
			{
				base.OnCancel(dialog);
				// Marks the helper as closing before notifying subscribers, so a later Show does
				// nothing.
				helper.IsClosing = true;
				helper.OnCancel?.Invoke();
			}
		}
	}
}
