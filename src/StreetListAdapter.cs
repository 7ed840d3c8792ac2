/*
 * Lists Street entries, one row each, showing the name in a font loaded from the app's assets.
 * Rows are recycled through convertView, but the label lookup and font assignment repeat on every
 * bind.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Android.Graphics;

namespace LanviZa
{
    public class StreetListAdapter : BaseAdapter<Street>
    {
        private readonly List<Street> items;
        private readonly Activity context;

        public StreetListAdapter(Activity context, List<Street> items)
            : base()
        {
            this.context = context;
            this.items = items;
        }

        /// <summary>
        /// The id is the position, so ids shift when the list changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Street this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Street item = items[position];

            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.streetrow, null);

            var lblName = view.FindViewById<TextView>(Resource.Id.lblName);
            // The typeface is created from the asset file on each GetView call rather than kept
            // between calls.
            Typeface tf = Typeface.CreateFromAsset(context.Assets, "fonts/dm_font.ttf");
            lblName.SetTypeface(tf, TypefaceStyle.Normal);

			lblName.Text = item.Name;

			return view;
		}
	}
}
