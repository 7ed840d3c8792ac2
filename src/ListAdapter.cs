/*
 * Binds a list of bonus transactions to recycled Android list rows. A row is inflated once, its
 * subviews are cached in a ViewHolder kept in the view's Tag, and later reuses only rebind data. A
 * wallet header with incoming and outgoing totals appears only when the item has a wallet name.
 * Every row shows name, description, a signed sum coloured by its sign, an optional date, and a
 * bottom padding view on the last row only.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanviZa
{
    public class BonusTransactionListAdapter : BaseAdapter<BonusTransaction>
    {
        /// <summary>
        /// The list is kept by reference, not copied. After changing it, callers call
        /// NotifyDataSetChanged so the rows re-read Count and items.
        /// </summary>
        List<BonusTransaction> items;
        Activity context;
        public BonusTransactionListAdapter(Activity context, List<BonusTransaction> items) : base()
        {
            this.context = context;
            this.items = items;
        }
        /// <summary>
        /// Ids are just positions, so they do not follow an item when the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override BonusTransaction this[int position]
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
            ViewHolder holder = null;
            BonusTransaction item = items[position];
            if (convertView == null)
            {
                // Everything up to the Tag assignment runs only for newly inflated rows. Fonts and
                // the fixed header titles never change between items, so they are set once here
                // rather than on every bind.
                convertView = context.LayoutInflater.Inflate(Resource.Layout.ListItem_BonusTransactions, null);
                holder = new ViewHolder();
                holder.vHeader = convertView.FindViewById<LinearLayout>(Resource.Id.list_item_bonustrans_header);
                holder.lblWallet = convertView.FindViewById<TextView>(Resource.Id.list_bonustrans_header_wallet);
                holder.lblHeaderIncTitle = convertView.FindViewById<TextView>(Resource.Id.list_bonustrans_header_inctitle);
                holder.lblHeaderInc = convertView.FindViewById<TextView>(Resource.Id.list_bonustrans_header_inc);
                holder.lblHeaderDecTitle = convertView.FindViewById<TextView>(Resource.Id.list_bonustrans_header_dectitle);
                holder.lblHeaderDec = convertView.FindViewById<TextView>(Resource.Id.list_bonustrans_header_dec);
                holder.lblName = convertView.FindViewById<TextView>(Resource.Id.list_bonustrans_name);
                holder.lblDescription = convertView.FindViewById<TextView>(Resource.Id.list_bonustrans_description);
                holder.lblSum = convertView.FindViewById<TextView>(Resource.Id.list_bonustrans_sum);
                holder.lblDate = convertView.FindViewById<TextView>(Resource.Id.list_bonustrans_date);
                holder.vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.list_bonustrans_paddingbottom);

                Util.SetTextFontBold(holder.lblWallet, holder.lblHeaderIncTitle, holder.lblHeaderDecTitle, holder.lblHeaderInc, holder.lblHeaderDec);
                Util.SetTextFont(holder.lblName, holder.lblDescription, holder.lblDate);
                Util.SetTextFont(AppConfig.PriceTextBold, holder.lblSum);

                Overload.SetText(holder.lblHeaderIncTitle, "Начислено".ToUpper());
                Overload.SetText(holder.lblHeaderDecTitle, "Списано".ToUpper());

                convertView.Tag = holder;
            }
            else
            {
                // A reused row already carries the holder stored in its Tag when it was first
                // inflated.
                holder = (ViewHolder)convertView.Tag;
            }

            // Every bind below sets both the shown and hidden state of each view. A recycled row
            // otherwise keeps whatever the previous item left, such as a header from a different
            // wallet.
            if (UtilShared.IsNotNull(item.WalletName))
            {
                Overload.SetText(holder.lblWallet, item.WalletName.ToUpper());
                // Trim drops the trailing space when Measure is empty. The incoming total shows
                // only when it is above zero, and its title copies that visibility.
                Overload.SetText(holder.lblHeaderInc, string.Format("+{0} {1}", UtilShared.ToCurrencyStr(item.FooterSumInc, false), item.Measure).Trim());
                Overload.SetVisible(holder.lblHeaderInc, item.FooterSumInc > 0, true);
                Overload.SetVisible(holder.lblHeaderIncTitle, Overload.IsVisible(holder.lblHeaderInc), true);
                // No sign is prepended here. The outgoing total shows only when it is below zero,
                // and its title follows the same visibility.
                Overload.SetText(holder.lblHeaderDec, string.Format("{0} {1}", UtilShared.ToCurrencyStr(item.FooterSumDec, false), item.Measure).Trim());
                Overload.SetVisible(holder.lblHeaderDec, item.FooterSumDec < 0, true);
                Overload.SetVisible(holder.lblHeaderDecTitle, Overload.IsVisible(holder.lblHeaderDec), true);
                Overload.SetVisible(holder.vHeader, true, true);
            }
            else
            {
                Overload.SetHidden(holder.vHeader, true);
            }
            Overload.SetText(holder.lblName, item.Name);
            Overload.SetText(holder.lblDescription, item.Description);
            // The plus prefix is added only for positive sums. Colour follows the sign: below zero
            // uses the warning colour, above zero the bonus colour, and exactly zero the plain
            // form text colour.
            Overload.SetText(holder.lblSum, string.Format("{0}{1} {2}", item.Sum > 0 ? "+" : "", UtilShared.ToCurrencyStr(item.Sum, false), item.Measure)?.Trim());
            holder.lblSum.SetTextColor(item.Sum < 0 ? AppColor.WarningText : item.Sum > 0 ? AppColor.Bonus : AppColor.FormText);
            if (item.Date != null)
            {
                Overload.SetText(holder.lblDate, item.Date.Value.ToString("dd.MM.yyyy HH:mm"));
                Overload.SetVisible(holder.lblDate, true, true);
            }
            else
            {
                Overload.SetHidden(holder.lblDate, true);
            }
            Overload.SetVisible(holder.lblDate, item.Date != null, true);
            // Only the final row shows the padding view. For example, with 5 items only position 4
            // shows it.
            Overload.SetVisible(holder.vPaddingBottom, position == items.Count - 1, true);

            return convertView;
        }
        /// <summary>
        /// Derives from Java.Lang.Object so that an instance can be stored in the Android View.Tag
        /// property.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public LinearLayout vHeader;
            public TextView lblWallet;
            public TextView lblHeaderIncTitle;
            public TextView lblHeaderInc;
            public TextView lblHeaderDecTitle;
            public TextView lblHeaderDec;
            public TextView lblName;
            public TextView lblDescription;
            public TextView lblSum;
            public TextView lblDate;
            public TextView vPaddingBottom;
        }
    }
}
