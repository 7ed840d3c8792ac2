/*
 * A dialog fragment anchored to the bottom of the screen that lists strings and reports the tapped
 * row's index through OnSelect; Cancel just closes it. The title and items are stored in the
 * fragment arguments and read back in OnCreateView, so a dialog that the fragment manager
 * recreates through the empty constructor still shows its content.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace LanviZa
{
    // Выбор значения из списка
    public class PopupPickerViewDialog : DialogFragment
    {
        public delegate void eOnSelect(int index);
        public event eOnSelect OnSelect;

        private string title;
        private List<string> items;

        /// <summary>
        /// Empty constructor used when the system recreates the fragment; its data then comes only
        /// from Arguments.
        /// </summary>
        public PopupPickerViewDialog() : base()
        {
        }

        public PopupPickerViewDialog(string title, List<string> items) : base()
        {
            this.title = title;
            this.items = items;

            // This bundle is what survives recreation; OnCreateView overwrites the fields set
            // above with its contents.
            var args = new Bundle();
            args.PutString("title", title);
            args.PutStringArrayList("items", items);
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
                items = new List<string>(Arguments.GetStringArrayList("items"));
            }

            var view = inflater.Inflate(Resource.Layout.popup_picker_view_dialog, container, false);

            var lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
            var lvPickerView = view.FindViewById<ListView>(Resource.Id.lvPickerView);
            var btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);

            Util.SetTextFontBold(lblTitle);
            Util.SetTextFont(btnCancel);
            Util.SetTextColor(AppColor.Link, btnCancel);

            lblTitle.Text = title;
            Overload.SetText(btnCancel, "Отмена");

            // Adapter positions match the indexes in items, so the index passed to OnSelect is the
            // position in the original list.
            lvPickerView.Adapter = new PickerViewAdapter(inflater, items);
            lvPickerView.ItemClick += (sender, e) =>
            {
                // Dismissal is requested before OnSelect runs, so the handler runs after the
                // dialog has been asked to close.
                Dismiss();
                OnSelect?.Invoke(e.Position);
            };
            btnCancel.Click += delegate { Dismiss(); };

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Removes the title bar, pins the window to the bottom of the screen and makes the
            // window background transparent, so only the inflated layout is drawn.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Bottom);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            base.OnActivityCreated(savedInstanceState);
        }

        private class PickerViewAdapter : BaseAdapter<string>
        {
            private readonly LayoutInflater inflater;
            private readonly List<string> items;

            public PickerViewAdapter(LayoutInflater inflater, List<string> items)
            {
                this.inflater = inflater;
                this.items = items;
            }

            public override string this[int position] => items[position];

            public override int Count => items.Count;

            public override long GetItemId(int position)
            {
                // Row ids are just the positions.
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Reuses a recycled row view when the list offers one, then sets font, colour and
                // text again, because a recycled row still holds the previous row's text.
                var view = convertView ?? inflater.Inflate(Resource.Layout.picker_view_cell, parent, false);
                var lblText = view.FindViewById<TextView>(Resource.Id.lblText);

                Util.SetTextFont(lblText);
                Util.SetTextColor(AppColor.FormText, lblText);
                lblText.Text = items[position];

                return view;
            }
        }
    }
}
