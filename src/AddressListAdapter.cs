/*
 * Binds a list of delivery addresses to list rows. GetView reuses or inflates a row, builds a
 * one-line address, and shows the entrance, floor and doorphone details and the comment only when
 * they are present. It also toggles the separator lines according to the row's position. Row ids
 * are plain positions, so they are not stable when the list changes.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace LanviZa
{
    public class AddressListAdapter : BaseAdapter<Address>
    {
        private readonly List<Address> items;
        private readonly Activity context;

        public AddressListAdapter(Activity context, List<Address> items)
        {
            this.context = context;
            this.items = items;
        }

        public override long GetItemId(int position)
        {
            // The id is the row position, not a key of the address.
            return position;
        }
        public override Address this[int position]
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
            var item = items[position];

            var view = convertView;
            if (view == null)
            {
                // Inflated with no parent. A reused row arrives as convertView still holding the
                // previous binding, which is why every view below is set on each call.
                view = context.LayoutInflater.Inflate(Resource.Layout.address_list_cell, null);
            }

            var txtAddress = view.FindViewById<TextView>(Resource.Id.txtAddress);
            var txtDescription = view.FindViewById<TextView>(Resource.Id.txtDescription);
            var txtComment = view.FindViewById<TextView>(Resource.Id.txtComment);

            Util.SetTextFont(AppConfig.ProductTextBold, AppConfig.ProductTextFont, txtAddress);
            Util.SetTextFont(txtDescription, txtComment);

            // Home is left out when AppConfig.AddressHomeHidden is set; housing and apartment are
            // appended only when non-empty. Example: city "C", street "S", home "5", housing "2",
            // apartment "10" gives "C, S, 5 к2, 10".
            string address = item.CityAlias + ", " + item.Street + (AppConfig.AddressHomeHidden ? string.Empty : ", " + item.Home) + (!string.IsNullOrEmpty(item.Housing) ? " к" + item.Housing : string.Empty) + (!string.IsNullOrEmpty(item.Apartment) ? ", " + item.Apartment : string.Empty);
            txtAddress.Text = address;

            // The details line appears when any one of the three parts is non-empty and is hidden
            // otherwise, so a reused row never keeps stale details.
            if (!string.IsNullOrEmpty(item.Entrance) || !string.IsNullOrEmpty(item.Floor) ||
                !string.IsNullOrEmpty(item.Doorphone))
            {
                txtDescription.Visibility = ViewStates.Visible;
                txtDescription.Text = (!string.IsNullOrEmpty(item.Entrance) ? "Подъезд: " + item.Entrance : string.Empty) +
                    (!string.IsNullOrEmpty(item.Floor) ? " / Этаж: " + item.Floor : string.Empty) +
                    (!string.IsNullOrEmpty(item.Doorphone) ? " / Домофон: " + item.Doorphone : string.Empty);
            }
            else
            {
                txtDescription.Visibility = ViewStates.Gone;
            }

            // Same rule for the comment: hidden when empty, so a recycled row can't show the
            // previous address's comment.
            if (!string.IsNullOrEmpty(item.Comment))
            {
                txtComment.Visibility = ViewStates.Visible;
                txtComment.Text = !string.IsNullOrEmpty(item.Comment) ? item.Comment : string.Empty;
            }
            else
            {
                txtComment.Visibility = ViewStates.Gone;
            }

            var txtLastLine = view.FindViewById<TextView>(Resource.Id.txtLastLine);
            // The bottom line shows only under the last row, e.g. position 4 in a list of 5.
            txtLastLine.SetVisible(position == items.Count - 1);

            var txtLine = view.FindViewById<TextView>(Resource.Id.txtLine);
            // The separator is skipped for the first row, so the list does not open with a line.
            txtLine.SetVisible(AppConfig.ListItemSeparatorShow && position > 0);

            return view;
        }
    }
}
