/*
 * Asks for a promo code in a dialog that shows a title, an edit field prefilled with the given
 * value, a clear icon, and OK and cancel buttons. OK dismisses the dialog and passes the trimmed
 * text to OnOk, while cancel and outside touches only dismiss. Title, value and cancel caption are
 * kept in the Arguments bundle, so a fragment rebuilt with the parameterless constructor shows the
 * same values. OnStart focuses the field with the caret at the end and opens the keyboard.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace LanviZa
{
    public class PopupPromoCodeDialog : DialogFragment
    {
		private string value;
        private string title;
        private string cancelButtonTitle;

		public delegate void eOnOk(string name);
		public event eOnOk OnOk;

        private EditText ePromoCode;

        /// <summary>
        /// Used when Android recreates the fragment; the values then come from the bundle.
        /// </summary>
        public PopupPromoCodeDialog()
		{
		}

        public PopupPromoCodeDialog(string title, string value, string cancelButtonTitle)
		{
            this.title = title;
            this.value = value;
            this.cancelButtonTitle = cancelButtonTitle;

            var args = new Bundle();
            args.PutString("title", title);
            args.PutString("value", value);
            args.PutString("cancelButtonTitle", cancelButtonTitle);
            Arguments = args;
		}

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Bundle values overwrite the fields the constructor set.
            if (Arguments != null)
            {
                title = Arguments.GetString("title");
                value = Arguments.GetString("value");
                cancelButtonTitle = Arguments.GetString("cancelButtonTitle");
            }
            View v = inflater.Inflate(Resource.Layout.popup_promo_code, container, false);

            LinearLayout ll = v.FindViewById<LinearLayout>(Resource.Id.ll);
            ePromoCode = v.FindViewById<EditText>(Resource.Id.ePromoCode);
            var ivDelete = v.FindViewById<ImageView>(Resource.Id.ivDelete);
            var lblTitle = v.FindViewById<TextView>(Resource.Id.lblTitle);
            var btnOk = v.FindViewById<Button>(Resource.Id.btnOk);
            var btnCancel = v.FindViewById<Button>(Resource.Id.btnCancel);

            Util.SetTextFontBold(lblTitle);
            Util.SetTextFont(ePromoCode, btnOk, btnCancel);

            // Clips the children to the container's outline, so content follows the shape of its
            // background.
            ll.ClipToOutline = true;

            lblTitle.Text = title;
            ePromoCode.Text = value;
            // The hint is fixed text, not one of the constructor arguments.
            ePromoCode.SetHint("Введите текст…");
            // Unlike PopupChangeName, the caption is shown as given, without upper-casing.
            btnCancel.Text = cancelButtonTitle;

            ivDelete.SetColor(AppColor.EditHint);

            // Removing before adding keeps a single clear handler attached.
            ivDelete.Click -= btnClear_Click;
            ivDelete.Click += btnClear_Click;

            btnOk.Click += delegate 
            {				
                Dismiss();
                // The trimmed text may be empty if the clear icon was used.
                OnOk?.Invoke(ePromoCode.Text.Trim());
            };
            btnCancel.Click += delegate
            {
                Dismiss();
            };

            return v;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            // Empties only the field; OnOk is not raised.
            ePromoCode.SetText(String.Empty);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // The feature request comes before base.OnActivityCreated, which attaches the content.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Center);
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();

            // Wrap-content sizing is applied in OnStart, once the dialog window exists.
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            Dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent); //prevent white corners through cardviews

            // Posted so that focus, caret and keyboard take effect once the field is attached.
            ePromoCode.Post(() =>
            {
                ePromoCode.RequestFocus();

                if (!String.IsNullOrEmpty(ePromoCode.Text))
                    ePromoCode.SetSelection(ePromoCode.Text.Length);

                Util.ShowKeyboard(Dialog.Context);
            });
        }

	}
}
