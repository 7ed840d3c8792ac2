/*
 * Binds a list of History records to an Android list, drawing each row either as an order card or
 * as a footer with a remaining-days label and a repeat button. GetView inflates the HistoryItem
 * layout only when no recycled view is passed in, caches its child views in a ViewHolder kept in
 * the view's Tag, and then resets visibility and text on every call, because a recycled view still
 * carries the previous row's state. The repeat button's click finds its row through an identity
 * stored on the button and raises OnOrderRepeatClick with that History. The last row gets a bottom
 * spacer sized to the tab widget height read in the constructor.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Runtime;
using Android.Content;
using Android.Webkit;
using Android.Graphics;
using System.Net.Http;
using Newtonsoft.Json;
using Android.Content.Res;

namespace LanviZa
{
    public class HistoryListAdapter : BaseAdapter<History>
    {
        private List<History> items;
        private Activity context;
        private readonly int tabWidgetHeight;

        public delegate void eOrderRepeatClick(History history);
        /// <summary>
        /// Raised by btnRepeat_Click with the History whose LocalId matches the identity stored on
        /// the clicked button.
        /// </summary>
        public event eOrderRepeatClick OnOrderRepeatClick;

        public HistoryListAdapter(Activity context, List<History> items) : base()
        {
            this.context = context;
            this.items = items;

            // Walks two parents up from the activity to find the TabHost. If any link is missing,
            // the height falls back to 0. MeasuredHeight is read only once, here, and Android
            // reports 0 until the widget has been measured.
            var tabs = context?.Parent?.Parent?.FindViewById(Android.Resource.Id.TabHost) as TabHost;
            tabWidgetHeight = tabs?.TabWidget?.MeasuredHeight ?? 0;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override History this[int position]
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

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag, which holds a Java
        /// object.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public LinearLayout vCard;
            public TextView lblName;
            public TextView lblPrice;
            public TextView lblStatus;
            public TextView lblDate;
            public TextView lblOrder;
            public ImageView pbStatus;
            public RelativeLayout vCardFooter;
            public TextView lblOrderDuration;
            public Button btnRepeat;
            public TextView vChildMargin;
            public TextView vPaddingBottom;
            public TextView separator;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder = null;
            var item = items[position];
            if (convertView == null)
            {

                convertView = context.LayoutInflater.Inflate(Resource.Layout.HistoryItem, null);

                holder = new ViewHolder()
                {
                    vCard = convertView.FindViewById<LinearLayout>(Resource.Id.vCard),
                    lblName = convertView.FindViewById<TextView>(Resource.Id.lblProductName),
                    lblPrice = convertView.FindViewById<TextView>(Resource.Id.lblPrice),
                    lblStatus = convertView.FindViewById<TextView>(Resource.Id.lblStatus),
                    lblDate = convertView.FindViewById<TextView>(Resource.Id.lblDate),
                    lblOrder = convertView.FindViewById<TextView>(Resource.Id.lblOrder),
                    pbStatus = convertView.FindViewById<ImageView>(Resource.Id.pbStatus),
                    vCardFooter = convertView.FindViewById<RelativeLayout>(Resource.Id.vCardFooter),
                    lblOrderDuration = convertView.FindViewById<TextView>(Resource.Id.lblOrderDuration),
                    btnRepeat = convertView.FindViewById<Button>(Resource.Id.btnRepeat),
                    vChildMargin = convertView.FindViewById<TextView>(Resource.Id.vChildMargin),
                    vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.vPaddingBottom),
                    separator = convertView.FindViewById<TextView>(Resource.Id.separator),
                };

                Util.SetTextFont(AppConfig.ProductTextFont, AppConfig.ProductTextBold, new[] { holder.lblName });
                Util.SetTextFont(new[] { holder.lblDate, holder.lblOrder, holder.lblOrderDuration });
                Util.SetTextFontBold(new[] { holder.lblStatus });
                Util.SetTextFont(AppConfig.PriceTextBold, AppConfig.PriceTextFont, new[] { holder.lblPrice });

                Overload.StopProgressBar(holder.pbStatus);
                Overload.SetVisible(holder.lblStatus, true);
                Overload.SetVisible(holder.lblOrder, true);

                // Unsubscribing before subscribing keeps exactly one copy of the handler attached
                // to this button.
                holder.btnRepeat.Click -= btnRepeat_Click;
                holder.btnRepeat.Click += btnRepeat_Click;
                Overload.SetText(holder.btnRepeat, "Повторить".ToUpper());

                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            // Footer rows hide the card and show the footer. Every other kind does the opposite.
            // Both branches set both views because the row may be recycled from the other kind.
            if (item.Kind == History.HistoryKind.Footer)
            {
                Overload.SetHidden(holder.vCard, true);

                Overload.SetVisible(holder.vCardFooter, true);
                if (item.OrderRequest.OrderDuration > 0)
                {
                    // Subtracts the whole days since the order's creation date from OrderDuration.
                    // Using .Date drops the time of day. For example, a duration of 14 for an
                    // order created 10 days ago gives 4 days left. At 14 or more days the text
                    // says the program is finished.
                    var duration = item.OrderRequest.OrderDuration - (DateTime.Now.Date - item.OrderRequest.Order.DateCreate.Date).TotalDays;
                    holder.lblOrderDuration.Text = duration > 0 ? $"До завершения программы осталось {duration} дн." : "Программа завершена";
                    // Stores LocalId on the button so btnRepeat_Click can map a click back to this
                    // row.
                    Overload.SetIdentity(holder.btnRepeat, item.LocalId);
                    Overload.SetVisible(holder.lblOrderDuration, true);
                }
                else
                {
                    Overload.SetHidden(holder.lblOrderDuration, true);
                }
            }
            else
            {
                Overload.SetHidden(holder.vCardFooter, true);

                Overload.SetVisible(holder.vCard, true);
                ChangeStatus(holder.lblName, holder.lblStatus, holder.lblPrice, item);
                // The status is shown for every app type except "befit". For "befit" it is shown
                // only on child orders.
                Overload.SetVisible(holder.lblStatus, AppConfig.AppType != "befit" || item.IsChildOrder);

                holder.lblPrice.Text = UtilShared.ToCurrencyStr(item.SumWithDiscount, true);
                if (AppConfig.AppType == "befit")
                {
                    // "befit" rows show the delivery date as dd.MM.yyyy followed by the delivery
                    // interval. Other app types show the creation date string.
                    Overload.SetText(holder.lblDate, string.Format("{0} {1}", item.DateDelivery.ToString("dd.MM.yyyy"), item.DeliveryInteval));
                }
                else
                {
                    Overload.SetText(holder.lblDate, item.DateCreateStr);
                }
                // Joins multi-line order items into one comma-separated line. A null string stays
                // null.
                holder.lblOrder.Text = item.OrderItemString?.Replace("\r\n", ", ");

                Overload.SetVisible(holder.lblPrice, !item.IsChildOrder);

                // "befit" parent orders get the link colour and 70% opacity. All other rows get
                // the normal product colour at full opacity.
                Util.SetTextColor(AppConfig.AppType == "befit" && !item.IsChildOrder ? AppColor.Link : AppColor.ProductText, new[] { holder.lblName });
                holder.lblName.Alpha = AppConfig.AppType == "befit" && !item.IsChildOrder ? 0.7f : 1.0f;
            }

            Overload.SetVisible(holder.vChildMargin, AppConfig.AppType == "befit" && item.IsChildOrder);
            
            // Only the last row shows the bottom spacer, with a top margin equal to the tab widget
            // height. The cast requires the spacer's parent to be a LinearLayout.
            if (position == items.Count - 1)
            {
                var p = (LinearLayout.LayoutParams)holder.vPaddingBottom.LayoutParameters;
                p.TopMargin = tabWidgetHeight;
                holder.vPaddingBottom.LayoutParameters = p;

                Overload.SetVisible(holder.vPaddingBottom, true);
            }
            else
            {
                Overload.SetHidden(holder.vPaddingBottom, true);
            }

            // The separator is drawn above every row except the first, and only when the config
            // enables it.
            Overload.SetVisible(holder.separator, AppConfig.ListItemSeparatorShow && position > 0);

            return convertView;
        }

        private void btnRepeat_Click(object sender, EventArgs e)
        {
            // Returns without action if the button has no identity. Otherwise it compares the
            // identity as text against each LocalId.ToString(). If no row matches, no event is
            // raised.
            var orderId = Overload.GetIdentity(sender as Button);
            if (UtilShared.IsNull(orderId)) return;

            var i = items.FindIndex(x => x.LocalId.ToString() == orderId);
            if (i >= 0)
            {
                OnOrderRepeatClick?.Invoke(items[i]);
            }
        }

        /// <summary>
        /// Fills the name, status and sum labels. It returns early only if the name or status label
        /// is null. For "befit" the name shows Number. Other apps show Name, or "Без номера" when
        /// Number is empty. The status colour comes from HistoryForm.GetColor(item.State).
        /// </summary>
        public static void ChangeStatus(TextView lblName, TextView lblStatus, TextView lblSum, History item)
        {
            if (lblName == null || lblStatus == null) return;

            if (AppConfig.AppType == "befit")
            {
                lblName.Text = item.Number;
            }
            else
            {
                lblName.Text = string.IsNullOrEmpty(item.Number) ? "Без номера" : item.Name;
            }
            lblStatus.Text = item.Status;            
            lblStatus.SetTextColor(HistoryForm.GetColor(item.State));
            lblSum.Text = UtilShared.ToCurrencyStr(item.SumWithDiscount, true);
        }
    }
}
