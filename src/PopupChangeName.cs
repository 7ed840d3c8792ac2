/*
 * Shows a title and an editable name in a dialog. On OK it dismisses itself and passes the trimmed
 * text to OnOk, while cancel or a touch outside only dismisses. The values travel in the Arguments
 * bundle, so OnCreateView can read them back even when Android recreates the fragment through the
 * parameterless constructor. OnStart then focuses the field, puts the caret at the end and opens
 * the keyboard.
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
    public class PopupChangeName : DialogFragment
    {
		private string name;
        private string title;
        private string cancel;

		public delegate void eOnOk(string name);
		public event eOnOk OnOk;

        private EditText eName;
        /// <summary>
        /// Selects all text in the field; eName is set only once OnCreateView has run.
        /// </summary>
        public void sss()
        {
            eName.SelectAll();
        }

        /// <summary>
        /// Used when Android recreates the fragment; the values then come from Arguments.
        /// </summary>
        public PopupChangeName()
        {
        }

        public PopupChangeName(string title, string name, string cancel)
		{
			this.title = title;
			this.name = name;
            this.cancel = cancel;

            var args = new Bundle();
            args.PutString("title", title);
            args.PutString("name", name);
            args.PutString("cancel", cancel);
            Arguments = args;
		}

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			// Bundle values replace the fields the constructor set.
			if (Arguments != null)
			{
				title = Arguments.GetString("title");
				name = Arguments.GetString("name");
				cancel = Arguments.GetString("cancel");
			}
			var view = inflater.Inflate(Resource.Layout.popup_change_name, container, false);

			eName = view.FindViewById<EditText>(Resource.Id.eName);
			TextView lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
			var btnOk = view.FindViewById<Button>(Resource.Id.btnOk);
			var btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);

			Util.SetTextFontBold(lblTitle);
			Util.SetTextFont(eName, btnOk, btnCancel);

			lblTitle.Text = title;
            eName.Text = name;
            // cancel must be non-null at this point, because ToUpper is called on it.
            btnCancel.Text = cancel.ToUpper();

			btnOk.Click += delegate {
				
				Dismiss();

				if (OnOk != null)
                    OnOk(eName.Text.Trim());
			};
            btnCancel.Click += delegate
			{
				Dismiss();
			};

			return view;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			// Window features must be requested before the dialog gets its content, which
			// base.OnActivityCreated sets, so these calls run first.
			Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
			Dialog.Window.SetGravity(GravityFlags.Center);
			Dialog.SetCanceledOnTouchOutside(true);
			Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

			base.OnActivityCreated(savedInstanceState);
		}

		public override void OnStart()
		{
			base.OnStart();

			Dialog.Window.SetLayout(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            Dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent); //prevent white corners through cardviews
            
            // Posting delays focus and keyboard until the field is attached and laid out.
            eName.Post(() =>
            {
                eName.RequestFocus();

                if (!String.IsNullOrEmpty(eName.Text))
                    eName.SetSelection(eName.Text.Length);

                Util.ShowKeyboard(Dialog.Context);
            });
		}

	}
}
