/*
 * Binds Basket entries to a list, each row showing a product name and a quantity label. GetView
 * reuses the recycled view when one is given, looks up both labels on every call, formats the
 * count or weight by the product's unit, and hides the bottom border on the last row.
 */
using Android.Widget;
using Android.App;
using System.Collections.Generic;
using System;
using Android.Graphics;
using Android.Views;

namespace LanviZa
{
    public class HistoryProductListAdapter : BaseAdapter<Basket>
    {
        private readonly List<Basket> items;
        private readonly Activity context;

        public HistoryProductListAdapter(Activity context, List<Basket> items) : base()
        {
            this.context = context;
            this.items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Basket this[int position]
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
            View view = convertView;

            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.DishProductItem, null);
            }

            TextView lblName = view.FindViewById<TextView>(Resource.Id.lblProductName),
                lblCount = view.FindViewById<TextView>(Resource.Id.lblCount);

            lblName.Text = item.Product.Name;
            string sCountOrWeight = string.Empty;
            // A weight of exactly -1 marks a piece item, shown as Count with "шт". If MeasureType
            // is set, the weight is labelled by that unit. Otherwise the weight is treated as
            // kilograms.
            if (item.Product.Weight == -1M) sCountOrWeight = string.Format("{0} {1}", item.Count.ToString("0"), "шт");
            else if (item.Product.MeasureType != null)
            {
                // Rounds to three decimals, trims trailing zeros and then the separator, and turns
                // a comma separator into a dot. For example, 1.500 becomes "1.5", 2.000 becomes
                // "2" and 0.250 becomes "0.25".
                string weight = Math.Round(item.Product.Weight, 3).ToString("0.000").TrimEnd('0').TrimEnd('0').TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.');
                // Undefined is labelled as grams. A MeasureType not listed here leaves the label
                // empty.
                switch (item.Product.MeasureType)
                {
                    case MeasureTypeEnum.Undefined:
                    case MeasureTypeEnum.Gram:
                        sCountOrWeight = string.Format("{0} {1}", weight, "г");
                        break;
                    case MeasureTypeEnum.Kilogram:
                        sCountOrWeight = string.Format("{0} {1}", weight, "кг");
                        break;
                    case MeasureTypeEnum.Milliliter:
                        sCountOrWeight = string.Format("{0} {1}", weight, "мл");
                        break;
                    case MeasureTypeEnum.Liter:
                        sCountOrWeight = string.Format("{0} {1}", weight, "л");
                        break;
                }
            }
            else
            {
                // Weights of 1 kg or more are shown in kg, trimmed the same way as above. Smaller
                // weights are converted to whole grams, so 0.35 becomes "350 г".
                if (item.Product.Weight >= 1M)
                {
                    sCountOrWeight = Math.Round(item.Product.Weight, 3).ToString("0.000").TrimEnd('0').TrimEnd('0').TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.') + " кг";
                }
                else
                {
                    sCountOrWeight = Math.Round(item.Product.Weight * 1000M, 0).ToString("0") + " г";
                }
            }

            lblCount.Text = sCountOrWeight;

            Util.SetTextFont(new TextView[] { lblName, lblCount });

            // Every row except the last shows its bottom border. Setting it on both branches
            // clears the state left by a recycled view.
            if (position < items.Count - 1)
            {
                view.FindViewById<LinearLayout>(Resource.Id.vBorder).Visibility = ViewStates.Visible;
            }
            else
            {
                view.FindViewById<LinearLayout>(Resource.Id.vBorder).Visibility = ViewStates.Gone;
            }

            return view;
        }
    }
}
