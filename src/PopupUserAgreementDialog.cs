/*
 * Shows a centred dialog with a title, a message and one accept button that dismisses the dialog
 * and raises OnAccept. The three texts travel through the fragment Arguments, so a recreated
 * fragment can rebuild them. Tapping outside closes the dialog without raising the event.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace LanviZa
{
    public class PopupUserAgreementDialog : DialogFragment
    {
        public delegate void eOnAccept();
        public event eOnAccept OnAccept;

        private string title;
        private string message;
        private string accept;

        /// <summary>
        /// Used by the framework when it recreates the fragment; the texts are then read from
        /// Arguments.
        /// </summary>
        public PopupUserAgreementDialog()
        {
        }

        public PopupUserAgreementDialog(string title, string message, string accept)
        {
            this.title = title;
            this.message = message;
            this.accept = accept;

            var args = new Bundle();
            args.PutString("title", title);
            args.PutString("message", message);
            args.PutString("accept", accept);
            Arguments = args;
        }

        public void Show(Activity context)
        {
            Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Arguments take precedence over the fields, which are empty after recreation.
            if (Arguments != null)
            {
                title = Arguments.GetString("title");
                message = Arguments.GetString("message");
                accept = Arguments.GetString("accept");
            }
            View vImage = inflater.Inflate(Resource.Layout.popup_user_agreement_dialog, container, false);

            TextView lblTitle = vImage.FindViewById<TextView>(Resource.Id.lblTitle);
            TextView lblMessage = vImage.FindViewById<TextView>(Resource.Id.lblMessage);
            Button btnAccept = vImage.FindViewById<Button>(Resource.Id.btnAccept);

            Util.SetTextFontBold(lblTitle);
            Util.SetTextFont(lblMessage, btnAccept);
            lblTitle.Text = title;
            lblMessage.Text = message;
            // The button label is upper-cased here; the stored argument keeps its original form.
            btnAccept.Text = accept.ToUpper();

            btnAccept.Click += (a, b) =>
            {
                Dismiss();
                // Dismissal happens first either way; the event is raised only if there is a
                // subscriber.
                OnAccept?.Invoke();
            };

            return vImage;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Requested before the base call, which sets the dialog's content, because a window
            // feature can't be requested after that.
            this.Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            this.Dialog.Window.SetGravity(GravityFlags.Center);
            this.Dialog.SetCanceledOnTouchOutside(true);
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Wraps to content on both axes, so the layout decides the dialog size; this runs
            // after base.OnStart, when the window is shown.
            this.Dialog.Window.SetLayout(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
        }
    }
}
