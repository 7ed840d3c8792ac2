/*
 * Shows a menu anchored to the bottom of the screen, with edit, remove, clear-all and cancel
 * buttons. The constructor copies the title and the clear-button text into the fragment Arguments,
 * and OnCreateView reads them back, so both survive the fragment being recreated. The edit and
 * clear buttons appear only if their events already have subscribers when the view is built. Each
 * button dismisses the dialog first and then raises its event, so callers subscribe before calling
 * Show.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace LanviZa
{
    public class PopupMenuDialog : DialogFragment
    {
        public delegate void eOnEdit();
        public event eOnEdit OnEdit;

        public delegate void eOnRemove();
        public event eOnRemove OnRemove;

        public delegate void eOnClear();
        public event eOnClear OnClear;

        private string title;
        private string btnOkText;

        /// <summary>
        /// Parameterless constructor for the framework, which recreates fragments this way; the
        /// texts then come only from Arguments.
        /// </summary>
        public PopupMenuDialog()
        {
        }

        public PopupMenuDialog(string title, string btnOkText = "Удалить все")
        {
            this.title = title;
            this.btnOkText = btnOkText;

            var args = new Bundle();
            args.PutString("title", title);
            args.PutString("btnOkText", btnOkText);
            Arguments = args;
        }

        public void Show(Activity context)
        {
            // The empty tag means the fragment can't later be looked up by tag.
            Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Arguments take precedence over the fields. After recreation the fields are empty,
            // but the values set by the constructor still reach the view.
            if (Arguments != null)
            {
                title = Arguments.GetString("title");
                btnOkText = Arguments.GetString("btnOkText");
            }
            View vPlugin = inflater.Inflate(Resource.Layout.popup_dialog_menu, container, false);

            var vOverlayWhite = vPlugin.FindViewById<LinearLayout>(Resource.Id.vOverlayWhite);
            var lblTitle = vPlugin.FindViewById<TextView>(Resource.Id.lblTitle);
            var btnEdit = vPlugin.FindViewById<Button>(Resource.Id.btnEdit);
            var btnEditLine = vPlugin.FindViewById<TextView>(Resource.Id.btnEditLine);
            var btnRemove = vPlugin.FindViewById<Button>(Resource.Id.btnRemove);
            var btnClear = vPlugin.FindViewById<Button>(Resource.Id.btnClear);
            var btnClearLine = vPlugin.FindViewById<TextView>(Resource.Id.btnClearLine);
            var btnCancel = vPlugin.FindViewById<Button>(Resource.Id.btnCancel);

            // Clips the children to the container's outline, so they don't draw over the rounded
            // corners of its background.
            vOverlayWhite.ClipToOutline = true;

            btnEdit.Text = "Изменить";
            btnRemove.Text = "Удалить";
            btnClear.Text = btnOkText;
            btnCancel.Text = "Отмена";

            // Subscription is checked only when the view is built, so handlers added later leave
            // these buttons hidden. The remove button has no such check and is always shown.
            if (OnEdit != null)
            {
                btnEditLine.Visibility = ViewStates.Visible;
                btnEdit.Visibility = ViewStates.Visible;
            }
            else
            {
                btnEditLine.Visibility = ViewStates.Gone;
                btnEdit.Visibility = ViewStates.Gone;
            }

            if (OnClear != null)
            {
                btnClearLine.Visibility = ViewStates.Visible;
                btnClear.Visibility = ViewStates.Visible;
            }
            else
            {
                btnClearLine.Visibility = ViewStates.Gone;
                btnClear.Visibility = ViewStates.Gone;
            }

            Util.SetTextFont(btnCancel, lblTitle, btnEdit, btnRemove, btnClear);
            lblTitle.Text = title;

            btnEdit.Click += (a, b) =>
            {
                // The dialog is dismissed before the handler runs, so a handler that shows another
                // dialog or screen does not find this one still open.
                Dismiss();

                if (OnEdit != null)
                {
                    OnEdit();
                }
            };

            btnRemove.Click += (sender, e) =>
            {
                Dismiss();

                if (OnRemove != null)
                {
                    OnRemove();
                }
            };

            btnClear.Click += (sender, e) =>
            {
                Dismiss();

                if (OnClear != null)
                {
                    OnClear();
                }
            };

            // Cancel only closes the dialog and raises no event.
            btnCancel.Click += (sender, e) =>
            {
                Dismiss();
            };

            return vPlugin;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Window setup comes before the base call, because the base attaches the view to the
            // dialog and a window feature must be requested before content is set. The transparent
            // background lets the layout's own background show, and a tap outside cancels the
            // dialog.
            this.Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            this.Dialog.Window.SetGravity(GravityFlags.Bottom);
            this.Dialog.SetCanceledOnTouchOutside(true);
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
            // The size is set after base.OnStart, once the dialog window is shown; full width with
            // content height gives a sheet along the bottom edge.
            this.Dialog.Window.SetLayout(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
        }
    }
}
