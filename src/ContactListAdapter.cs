/*
 * Binds a list of Contact objects to ListView rows, reusing recycled row views and showing or
 * hiding parts of each row according to its content and position.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DmCloud;

namespace LanviZa
{
    public class ContactListAdapter : BaseAdapter<Contact>
    {
        List<Contact> items;
        Activity context;
        public ContactListAdapter(Activity context, List<Contact> items)
            : base()
        {
            this.context = context;
            this.items = items;
        }
        /// <summary>
        /// The row position doubles as the id, so ids shift if the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override Contact this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }
        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Contact item = items[position];
            View view = convertView;
            // A row is inflated only when no recycled view is offered. A recycled view keeps its
            // old texts and visibilities, so every field below is set on each call.
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.ContactListViewItem, null);

            var lblName         = view.FindViewById<TextView>(Resource.Id.lblName);
            var lblPhone        = view.FindViewById<TextView>(Resource.Id.lblPhone);
            var lblDescription  = view.FindViewById<TextView>(Resource.Id.lblDescription);

            Util.SetTextFont(false, AppConfig.CaptionTextFont, lblName);
            Util.SetTextFont(lblPhone, lblDescription);

            lblName.Text = item.Name;
            lblPhone.Text = item.Phone;
            lblPhone.Visibility = string.IsNullOrEmpty(item.Phone) ? ViewStates.Gone : ViewStates.Visible;

            lblDescription.Text = item.Description;
            lblDescription.Visibility = string.IsNullOrEmpty(item.Description) ? ViewStates.Gone : ViewStates.Visible;

            // The bottom separator shows only on the last row. The top one shows on every row
            // after the first, and only when the config flag is on. Example: with three contacts,
            // row 2 gets the bottom separator, and rows 1 and 2 get the top one.
            Overload.SetVisible(view.FindViewById<TextView>(Resource.Id.separator), position == items.Count - 1, true);
            Overload.SetVisible(view.FindViewById<TextView>(Resource.Id.separatorTop), AppConfig.ListItemSeparatorShow && position > 0, true);
            return view;
        }
    }
}
