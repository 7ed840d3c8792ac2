/*
 * A bottom-anchored popup for one contact, offering to open a map search or call a number, plus a
 * cancel button. Texts and data pass through the fragment's Arguments bundle and are reread in
 * OnCreateView. The map and phone buttons appear only when their data is non-empty. A tap
 * dismisses the popup first and then raises OnMaps or OnPhone for the owner to act on.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using DmCloud;

namespace LanviZa
{
    public class PopupOpenContactDialog : DialogFragment
    {
        public delegate void eOnMaps();
        public event eOnMaps OnMaps;

        public delegate void eOnPhone();
        public event eOnPhone OnPhone;

        private string title;
        private string textBtnMaps;
        private string textBtnPhone; 
        private string textBtnCancel;
        private string phone;
        private string mapSearch;

        /// <summary>
        /// The framework uses this constructor when it recreates the fragment, and such an instance
        /// gets its data back from Arguments.
        /// </summary>
        public PopupOpenContactDialog()
        {
        }

        public PopupOpenContactDialog(string title, string textBtnMaps, string textBtnPhone, string textBtnCancel, string mapSearch, string phone)
        {
            this.title = title;
            this.textBtnMaps = textBtnMaps;
            this.textBtnPhone = textBtnPhone;
            this.textBtnCancel = textBtnCancel;
            this.mapSearch = mapSearch;
            this.phone = phone;

            // The same values are copied into Arguments, which survives recreation of the
            // fragment. The event subscriptions are not part of it.
            var args = new Bundle();
            args.PutString("title", title);
            args.PutString("textBtnMaps", textBtnMaps);
            args.PutString("textBtnPhone", textBtnPhone);
            args.PutString("textBtnCancel", textBtnCancel);
            args.PutString("mapSearch", mapSearch);
            args.PutString("phone", phone);
            Arguments = args;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Values from Arguments replace the constructor fields, so a recreated instance shows
            // the same texts and buttons.
            if (Arguments != null)
            {
                title = Arguments.GetString("title");
                textBtnMaps = Arguments.GetString("textBtnMaps");
                textBtnPhone = Arguments.GetString("textBtnPhone");
                textBtnCancel = Arguments.GetString("textBtnCancel");
                mapSearch = Arguments.GetString("mapSearch");
                phone = Arguments.GetString("phone");
            }

            View view = inflater.Inflate(Resource.Layout.PopupBottomSheet, container, false);

            var lblTitle        = view.FindViewById<TextView>(Resource.Id.lblTitle);
            var btnMaps     = view.FindViewById<Button>(Resource.Id.btnMaps);
            var btnPhone    = view.FindViewById<Button>(Resource.Id.btnPhone);
            var btnCancel       = view.FindViewById<Button>(Resource.Id.btnCancel);

            Util.SetTextFontBold(btnCancel);
            Util.SetTextFont(lblTitle, btnMaps, btnPhone);

            lblTitle.Text = title;

            btnMaps.Text = textBtnMaps;
            btnMaps.Visibility = string.IsNullOrEmpty(mapSearch) ? ViewStates.Gone : ViewStates.Visible;
            // The separator follows its button's visibility, so no divider is left beside a hidden
            // button.
            view.FindViewById<TextView>(Resource.Id.separatorMaps).Visibility = btnMaps.Visibility;
            // The click handler is attached only to a visible button. Dismiss runs first, then the
            // owner's handler, if there is one.
            if (btnMaps.Visibility == ViewStates.Visible)
                btnMaps.Click += delegate 
                {
                    Dismiss();
                    if (OnMaps != null)
                        OnMaps();
                };

            btnPhone.Text = textBtnPhone;
            btnPhone.Visibility = string.IsNullOrEmpty(phone) ? ViewStates.Gone : ViewStates.Visible;
            view.FindViewById<TextView>(Resource.Id.separatorPhone).Visibility = btnPhone.Visibility;
            if (btnPhone.Visibility == ViewStates.Visible)
                btnPhone.Click += delegate 
                {
                    Dismiss();
                    if (OnPhone != null)
                        OnPhone();
                };

            btnCancel.Text = textBtnCancel;
            btnCancel.Click += delegate 
            { 
                Dismiss(); 
            };

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // The window is set up before base.OnActivityCreated attaches the view to the dialog,
            // because a window feature has to be requested before content is added. The
            // transparent background leaves only the inflated layout visible.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Bottom);
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Sizing happens after base.OnStart has shown the dialog: full screen width, with a
            // height that fits the content.
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }
    }
}
