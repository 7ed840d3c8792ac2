/*
 * A dialog anchored to the bottom of the screen that shows a title and a list of strings as
 * buttons, and reports the chosen index through OnButtonClick. The constructors store their
 * arguments in a Bundle, so a fragment recreated through the parameterless constructor can rebuild
 * title, list and selection in OnCreateView. When ShowCancel is true, a cancel entry is added as
 * the last button with identity -1, so clicking it only dismisses the dialog. A faint divider,
 * sized from the layout's ruller, comes before each button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace LanviZa
{
    public class PopupMenuListDialog : DialogFragment 
    {
        public delegate void eOnButtonClick(int index);
        public event eOnButtonClick OnButtonClick = null;

        String title;
        List<String> menuList;
        /// <summary>
        /// -1 means no selection. The button at this index gets true as the flag passed to
        /// Util.SetTextFont.
        /// </summary>
        int selectIndex = -1;

        /// <summary>
        /// Also sets Cancelable. It is not stored in the Bundle, so a recreated fragment falls back
        /// to true.
        /// </summary>
        public bool ShowCancel { get; set; }

        public PopupMenuListDialog()
        {
            ShowCancel = true;
        }

        public PopupMenuListDialog(String title, String menu, int selectIndex = -1) : this(title, new List<String>() { menu }, selectIndex)
        {
        }

        public PopupMenuListDialog(String title, List<String> menuList, int selectIndex = -1)
        {
            this.title = title;
            this.menuList = menuList;
            this.selectIndex = selectIndex;

            ShowCancel = true;

            var args = new Bundle();
            args.PutString("title", title);
            args.PutStringArrayList("menuList", menuList);
            args.PutInt("selectIndex", selectIndex);
            Arguments = args;
        }

        public void Show(Activity context)
        {
            Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            if (Arguments != null)
            {
                title = Arguments.GetString("title");
                // A fresh copy is made on each call, so adding the cancel entry never changes the
                // list held in the Bundle.
                menuList = new List<String>(Arguments.GetStringArrayList("menuList"));
                selectIndex = Arguments.GetInt("selectIndex");
            }

            var v = inflater.Inflate(Resource.Layout.LayoutPopupMenuListDialog, container, false);

            var vRoundCorner = v.FindViewById<LinearLayout>(Resource.Id.vRoundCorner);
            var lblTitle = v.FindViewById<TextView>(Resource.Id.lblTitle);
            var landMenu = v.FindViewById<LinearLayout>(Resource.Id.landMenu);
            var btn_cancel = v.FindViewById<Button>(Resource.Id.btn_cancel);
            var ruller = v.FindViewById<TextView>(Resource.Id.ruller);

            vRoundCorner.ClipToOutline = true;

            Util.SetTextFont(lblTitle);
            lblTitle.SetText(title);

            Cancelable = ShowCancel;

            if (ShowCancel)
            {
                // Keeps the cancel entry from being added twice.
                if (!menuList.Any(x => x == "Отмена"))
                {
                    menuList.Add("Отмена");
                }
            }

            for (int i = 0; i < menuList.Count; i++)
            {
                TextView lblTemp = new TextView(v.Context);
                lblTemp.SetBackgroundResource(Resource.Drawable.SolidLine1);
                // The divider is drawn at 5% opacity.
                lblTemp.Alpha = (float)0.05;

                var lp = (LinearLayout.LayoutParams)ruller.LayoutParameters;
                lblTemp.LayoutParameters = new LinearLayout.LayoutParams(lp)
                {
                    LeftMargin = lp.LeftMargin,
                    RightMargin = lp.RightMargin
                };
                lblTemp.RequestLayout();
                landMenu.AddView(lblTemp);

                Button btn = new Button(v.Context);

                Util.SetTextFont(16, selectIndex == i, btn);
                // When ShowCancel is true the last button uses the warning colour. Every other
                // button uses the link colour.
                btn.SetTextColor(ShowCancel ? (i == menuList.Count - 1 ? AppColor.WarningText : AppColor.Link) : AppColor.Link);
                btn.Background = v.Context.Resources.GetDrawable(Resource.Drawable.FixedSelector, null);
                btn.Gravity = GravityFlags.Center;

                btn.LayoutParameters = new LinearLayout.LayoutParams(btn_cancel.LayoutParameters);
                btn.RequestLayout();
                btn.SetSingleLine();

                btn.SetText(menuList[i]);
                // For example, items A and B with cancel get identities 0, 1 and -1. The click
                // handler turns the identity back into the index it reports.
                btn.SetIdentity(ShowCancel ? (i == menuList.Count - 1 ? -1 : i) : i);
                btn.Click -= btnNew_Click; btn.Click += btnNew_Click;
                landMenu.AddView(btn);
            }

            return v;
        }

        void btnNew_Click(object sender, EventArgs e)
        {
            Dismiss();
            // The dialog is dismissed first, then only a non-negative identity is passed to
            // OnButtonClick.
            var index = Convert.ToInt16((sender as Button).GetIdentity());

            if (index >= 0) { OnButtonClick?.Invoke(index); }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Removes the title, anchors the window at the bottom, and makes the background
            // transparent so the clipped rounded corners of vRoundCorner show.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Bottom);
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Stretches the dialog to full width, with height fitted to the buttons.
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }
    }
}
