/*
 * Shows a modal popup with an optional title, an optional message and up to three buttons, and
 * reports which button was pressed through parameterless events. The text values are written into
 * the fragment's Arguments bundle when it is built and read back in OnCreateView, so they come
 * back when the framework recreates the fragment through the empty constructor. OnCreateView picks
 * either a horizontal two-button row or a vertical three-button column, depending on whether the
 * other-button text is set. Each button dismisses the dialog before raising its event.
 * OnActivityCreated and OnStart then style the dialog window: no title, centred, transparent and
 * sized to its content.
 */
using Android.App;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;

namespace LanviZa
{
    public class PopupSimpleDialog : DialogFragment
    {
        private string title;
        private string message;
        private string otherText;
        private string cancelText;
        private string okText;

        public event eOnOther OtherClick;
        public event eOnCancel CancelClick;
        public event eOnOk OkClick;
        
        /// <summary>
        /// The framework calls this constructor when it recreates the fragment, and the texts are
        /// then restored from Arguments in OnCreateView.
        /// </summary>
        public PopupSimpleDialog() : base()
        {
        }

        /// <summary>
        /// Every text is stored both in fields and in the Arguments bundle. A null text hides the
        /// matching label or button, and a non-null otherText switches the dialog to the
        /// three-button layout.
        /// </summary>
        public PopupSimpleDialog(string title = null, string message = null, string okText = null, string cancelText = null, String otherText = null) : base()
        {
            Bundle args = new Bundle();
            args.PutString("title", title);
            args.PutString("message", message);
            args.PutString("okText", okText);
            args.PutString("cancelText", cancelText);
            args.PutString("otherText", otherText);
            Arguments = args;
            this.title = title;
            this.message = message;
            this.okText = okText;
            this.cancelText = cancelText;
            this.otherText = otherText;
        }

        /// <summary>
        /// The context is cast straight to Activity, so a null context shows nothing, while a
        /// non-Activity object throws an invalid-cast exception. The dialog is committed through a
        /// new transaction with an empty tag.
        /// </summary>
        public void Show(object context)
        {
            if (((Activity)(context))?.FragmentManager != null)
            {
                Show(((Activity)(context)).FragmentManager.BeginTransaction(), string.Empty);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The bundle values override the fields, so the texts survive a recreation in which
            // the fields start out null.
            if (Arguments != null)
            {
                title = Arguments.GetString("title");
                message = Arguments.GetString("message");
                okText = Arguments.GetString("okText");
                cancelText = Arguments.GetString("cancelText");
                otherText = Arguments.GetString("otherText");
            }

            View view = inflater.Inflate(Resource.Layout.PopupSimpleDialog, container, false);
            
            LinearLayout llPopupSimpleDialogBorder = view.FindViewById<LinearLayout>(Resource.Id.llPopupSimpleDialogBorder);
            TextView lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
            TextView lblMessage = view.FindViewById<TextView>(Resource.Id.lblMessage);
            LinearLayout llTwoButton = view.FindViewById<LinearLayout>(Resource.Id.llTwoButton);
            Button btnOk = view.FindViewById<Button>(Resource.Id.btnOk);
            Button btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);

            LinearLayout llThreeButtonVertical = view.FindViewById<LinearLayout>(Resource.Id.llThreeButtonVertical);
            TextView lblSeparatorTop = view.FindViewById<TextView>(Resource.Id.lblSeparatorTop);
            Button btnOther = view.FindViewById<Button>(Resource.Id.btnOther);
            TextView lblSeparatorTopCancel = view.FindViewById<TextView>(Resource.Id.lblSeparatorTopCancel);
            Button btnCancelVertical = view.FindViewById<Button>(Resource.Id.btnCancelVertical);
            Button btnOkVertical = view.FindViewById<Button>(Resource.Id.btnOkVertical);
            TextView lblSeparatorTopOk = view.FindViewById<TextView>(Resource.Id.lblSeparatorTopOk);

            Util.SetTextFontBold(lblTitle);
            Util.SetTextFont(lblMessage, btnCancel, btnOk, btnOther, btnCancelVertical, btnOkVertical);

            // Clips the border layout's children to its outline, so content follows the shape of
            // the layout's background.
            llPopupSimpleDialogBorder.ClipToOutline = true;

            lblTitle.Text = title;
            lblMessage.Text = message;

            lblTitle.SetVisible(!UtilShared.IsNull(title));
            lblMessage.SetVisible(!UtilShared.IsNull(message));

            // With no other-button text, only the two-button row is used. A missing ok or cancel
            // text hides that button, so the row can hold one button, two or none.
            if (UtilShared.IsNull(otherText))
            {
                llTwoButton.SetVisible(true);
                llThreeButtonVertical.SetHidden(true);
                
                btnCancel.Text = cancelText;
                btnOk.Text = okText;

                // Removing the handler before adding it keeps one subscription per button if the
                // same view is set up again.
                btnCancel.Click -= btnCancel_Click;
                btnCancel.Click += btnCancel_Click;

                btnOk.Click -= btnOk_Click;
                btnOk.Click += btnOk_Click;

                btnOk.SetVisible(UtilShared.IsNotNull(okText));
                btnCancel.SetVisible(UtilShared.IsNotNull(cancelText));
            }
            else
            {
                llThreeButtonVertical.SetVisible(true);
                llTwoButton.SetHidden(true);

                btnOther.Text = otherText;
                btnCancelVertical.Text = cancelText;
                btnOkVertical.Text = okText;

                // Each separator shows only when the button it belongs to shows, so a hidden
                // button leaves no stray divider line.
                btnOther.SetVisible(!UtilShared.IsNull(otherText));
                lblSeparatorTop.SetVisible(btnOther.IsVisible());
                btnCancelVertical.SetVisible(!UtilShared.IsNull(cancelText));
                lblSeparatorTopCancel.SetVisible(btnCancelVertical.IsVisible());
                btnOkVertical.SetVisible(!UtilShared.IsNull(okText));
                lblSeparatorTopOk.SetVisible(btnOkVertical.IsVisible());

                btnCancelVertical.Click -= btnCancel_Click;
                btnCancelVertical.Click += btnCancel_Click;

                btnOkVertical.Click -= btnOk_Click;
                btnOkVertical.Click += btnOk_Click;

                btnOther.Click -= btnOther_Click;
                btnOther.Click += btnOther_Click;
            }
            
            return view;
        }

        /// <summary>
        /// Dismisses first and then raises the event, so a listener that opens another dialog does
        /// so after this one closes. Nothing happens beyond dismissal if no listener is attached.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs t)
        {
            this.Dismiss();
            CancelClick?.Invoke();
        }

        private void btnOk_Click(object sender, EventArgs v)
        {
            this.Dismiss();
            OkClick?.Invoke();
        }

        private void btnOther_Click(object sender, EventArgs w)
        {
            this.Dismiss();
            OtherClick?.Invoke();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // The no-title feature is requested before base.OnActivityCreated, because Android
            // accepts window features only before the dialog content is installed.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Center);

            this.Dialog.SetCanceledOnTouchOutside(true);
            // A transparent window background lets the rounded border of the inflated layout show
            // without the default dialog frame behind it.
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            
            base.OnActivityCreated(savedInstanceState);
        }
        public override void OnStart()
        {
            base.OnStart();
            // Runs after base.OnStart, because the window layout is applied when the dialog
            // starts, and it would otherwise replace these wrap-content sizes.
            Dialog.Window.SetLayout((int)ViewGroup.LayoutParams.WrapContent, (int)ViewGroup.LayoutParams.WrapContent);
        }

        public delegate void eOnCancel();
        public delegate void eOnOk();
        public delegate void eOnOther();
    }
}
