/*
 * Binds profile menu rows to list cells. Each ProfileItem becomes either a menu row, with an order
 * card when it carries History, or the footer row that holds the logout and delete-account
 * buttons. A cell is inflated and wired once, then reused. Per-item data therefore travels through
 * identities stored on the views, which the shared click handlers read back before raising this
 * adapter's events.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace LanviZa
{
    // Список пунктов меню профиля (с активным заказом в пункте "Мои заказы" и кнопками выхода в футере)
    public class MenuListAdapter : ActivityListAdapter<ProfileItem>
    {
        /// <summary>
        /// Raised from the footer buttons; sender is the button that was tapped.
        /// </summary>
        public event EventHandler OnLogoutClick;
        public event EventHandler OnDeleteAccountClick;

        /// <summary>
        /// Receives the Code of the tapped row, as stored on vMenu during binding.
        /// </summary>
        public delegate void eOnItemClick(string code);
        public event eOnItemClick OnItemClick;

        /// <summary>
        /// Receives the History LocalId of the tapped order card, parsed back from its stored
        /// identity.
        /// </summary>
        public delegate void eOnOrderClick(Guid historyLocalId);
        public event eOnOrderClick OnOrderClick;

        public MenuListAdapter(Activity context, List<ProfileItem> items) : base(context, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];

            var view = convertView;
            // Fonts, colours, texts and click handlers are set only for a newly inflated cell. A
            // recycled cell keeps them, so handlers are never attached twice to one view.
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.menu_list_cell, null);

                var lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
                var lblDescription = view.FindViewById<TextView>(Resource.Id.lblDescription);
                var lblOrder = view.FindViewById<TextView>(Resource.Id.lblOrder);
                var lblStatus = view.FindViewById<TextView>(Resource.Id.lblStatus);
                var lblSum = view.FindViewById<TextView>(Resource.Id.lblSum);
                var btnLogout = view.FindViewById<Button>(Resource.Id.btnLogout);
                var btnDeleteAccount = view.FindViewById<Button>(Resource.Id.btnDeleteAccount);

                Util.SetTextFont(AppConfig.ProductTextFont, AppConfig.ProductTextBold, lblTitle);
                Util.SetTextFont(lblDescription, lblOrder, lblSum, btnLogout, btnDeleteAccount);
                Util.SetTextFontBold(lblStatus);
                Util.SetTextColor(AppColor.ProductText, lblTitle, lblOrder, lblSum);
                Util.SetTextColor(AppColor.DescriptionText, lblDescription);
                Util.SetTextColor(AppColor.Link, btnLogout);
                Util.SetTextColor(AppColor.WarningText, btnDeleteAccount);

                Overload.SetText(btnLogout, "Выйти из профиля".ToUpper());
                Overload.SetText(btnDeleteAccount, "Удалить аккаунт".ToUpper());

                view.FindViewById<View>(Resource.Id.vMenu).Click += ItemClick;
                view.FindViewById<View>(Resource.Id.vCard).Click += OrderClick;
                btnLogout.Click += (sender, e) => OnLogoutClick?.Invoke(sender, e);
                btnDeleteAccount.Click += (sender, e) => OnDeleteAccountClick?.Invoke(sender, e);
            }

            // These views are looked up again because a recycled cell skips the branch above.
            var vMenu = view.FindViewById<View>(Resource.Id.vMenu);
            var vCard = view.FindViewById<View>(Resource.Id.vCard);
            var vBottom = view.FindViewById<View>(Resource.Id.vBottom);

            // A row whose Code is "footer" shows no menu content. Its bottom block with the
            // buttons appears only while the bonus system is active.
            var isFooter = item.Code == "footer";
            Overload.SetVisible(vMenu, !isFooter, true);
            Overload.SetVisible(vBottom, isFooter && AppSettings.BonusSystem.IsActive, true);
            // The order card shows only for a menu row that carries History.
            Overload.SetVisible(vCard, !isFooter && item.History != null, true);

            if (!isFooter)
            {
                // The code is rewritten on every bind, so a reused cell reports the item it shows
                // now, not the one it was created for.
                Overload.SetIdentity(vMenu, item.Code);
                view.FindViewById<TextView>(Resource.Id.lblTitle).Text = item.Title;

                var lblDescription = view.FindViewById<TextView>(Resource.Id.lblDescription);
                lblDescription.Text = item.Description;
                Overload.SetVisible(lblDescription, UtilShared.IsNotNull(item.Description), true);

                if (item.History != null)
                {
                    Overload.SetIdentity(vCard, item.History.LocalId);
                    HistoryListAdapter.ChangeStatus(view.FindViewById<TextView>(Resource.Id.lblOrder), view.FindViewById<TextView>(Resource.Id.lblStatus), view.FindViewById<TextView>(Resource.Id.lblSum), item.History);
                }
            }

            // No separator is shown above the first row or above the footer.
            Overload.SetVisible(view.FindViewById<View>(Resource.Id.separator), AppConfig.ListItemSeparatorShow && position > 0 && !isFooter);

            return view;
        }

        private void ItemClick(object sender, EventArgs e)
        {
            var code = Overload.GetIdentity(sender as View);
            // An empty or missing code raises nothing.
            if (UtilShared.IsNotNull(code))
                OnItemClick?.Invoke(code);
        }

        private void OrderClick(object sender, EventArgs e)
        {
            // An identity that does not parse as a Guid is dropped without raising OnOrderClick.
            if (Guid.TryParse(Overload.GetIdentity(sender as View), out Guid id))
                OnOrderClick?.Invoke(id);
        }
    }
}
