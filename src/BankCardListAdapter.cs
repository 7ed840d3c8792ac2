/*
 * Binds each saved bank card to a list row and turns taps on the row or its remove button into
 * events that carry the card's Guid. GetView inflates a row only when no view is passed in for
 * reuse, and attaches the click handlers at that moment. Everything specific to a position is
 * rewritten on every call. The card id is stored on the row and on its button, and the handlers
 * read it back and parse it, so a reused view always reports the card it currently shows.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace LanviZa
{
    // Список сохраненных банковских карт
    public class BankCardListAdapter : ActivityListAdapter<BankCard>
    {
        /// <summary>
        /// Handler signature shared by both events, which pass only the card id.
        /// </summary>
        public delegate void eOnItemClick(Guid id);
        public event eOnItemClick OnItemClick;
        /// <summary>
        /// Raised with the id of the card whose remove button was tapped; what removal means is
        /// left to the subscriber.
        /// </summary>
        public event eOnItemClick OnRemoveClick;

        public BankCardListAdapter(Activity context, List<BankCard> items) : base(context, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];

            var view = convertView;
            if (view == null)
            {
                // The row is inflated without a parent view.
                view = context.LayoutInflater.Inflate(Resource.Layout.bankcard_list_cell, null);

                // Handlers are attached only when a view is inflated, so each view has exactly one
                // subscription. Attaching them on every call would stack duplicates on reused
                // views and fire an event several times per tap.
                view.Click += ItemClick;
                view.FindViewById<Button>(Resource.Id.btnRemove).Click += RemoveClick;
            }

            var imgDefault = view.FindViewById<ImageView>(Resource.Id.imgDefault);
            var imgCardOnlineType = view.FindViewById<ImageView>(Resource.Id.imgCardOnlineType);
            var lblName = view.FindViewById<TextView>(Resource.Id.lblName);
            var btnRemove = view.FindViewById<Button>(Resource.Id.btnRemove);
            var separator = view.FindViewById<TextView>(Resource.Id.separator);

            // Font and colour are reapplied on every call because a reused view may carry state
            // set for another row.
            Util.SetTextFont(AppConfig.ProductTextFont, AppConfig.ProductTextBold, lblName);
            Util.SetTextColor(AppColor.ProductText, lblName);
            lblName.Text = item.Name;

            // The radio-button image marks which card is the default.
            Overload.SetImage(imgDefault, item.IsDefault ? Util.ResourceRadioButtonOn : Util.ResourceRadioButtonOff);
            switch (item.Type)
            {
                case BankCardTypeEnum.MasterCard: Overload.SetImage(imgCardOnlineType, Util.ResourcePayMasterCard); break;
                case BankCardTypeEnum.VISA: Overload.SetImage(imgCardOnlineType, Util.ResourcePayVisa); break;
                case BankCardTypeEnum.Mir: Overload.SetImage(imgCardOnlineType, Util.ResourcePayMir); break;
                // Any card type other than the three listed falls back to the generic card image.
                default: Overload.SetImage(imgCardOnlineType, Util.ResourcePayMCard); break;
            }

            // Ids are rewritten on every call because the view may have shown a different card
            // before. ItemClick and RemoveClick read them back.
            Overload.SetIdentity(view, item.Id);
            Overload.SetIdentity(btnRemove, item.Id);
            // The separator is never shown on row 0. With the flag on, rows 1, 2 and so on show
            // it, so the lines appear only between rows.
            Overload.SetVisible(separator, AppConfig.ListItemSeparatorShow && position > 0);

            return view;
        }

        private void ItemClick(object sender, EventArgs e)
        {
            // No event is raised when the stored identity does not parse as a Guid.
            if (Guid.TryParse(Overload.GetIdentity(sender as View), out Guid id))
                OnItemClick?.Invoke(id);
        }

        private void RemoveClick(object sender, EventArgs e)
        {
            // Same id lookup as ItemClick, but for the remove button.
            if (Guid.TryParse(Overload.GetIdentity(sender as View), out Guid id))
                OnRemoveClick?.Invoke(id);
        }
    }
}
