/*
 * Shows DeliveryTerminal entries as tappable cards with name, address, opening hours, a colored
 * status dot, an optional distance, and dimming by order-type availability. The constructor fixes
 * two settings once: whether distance is shown and a bottom margin taken from the enclosing tab
 * bar. NotifyDataSetChanged recomputes whether the first card gets top padding. A tap on a card
 * goes through ScaleTouchListener to vCard_Click, which reads the terminal id stored on the card
 * and raises OnItemClick with it as a Guid.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace LanviZa
{
    public class TerminalListAdapter : BaseAdapter<DeliveryTerminal>
    {
        public delegate void eItemClick(System.Guid id);
		public event eItemClick OnItemClick;

		private readonly List<DeliveryTerminal> items;
        private readonly Activity context;
		/// <summary>
		/// The constructor sets this to false, so the status, distance and availability parts are
		/// always bound.
		/// </summary>
		private readonly bool isFromAboutForm;
        private readonly bool isShowDistance;
		private readonly CustomLocationManager locationManager;

        /// <summary>
        /// The first card gets top padding only while a location manager is present and available.
        /// </summary>
        private bool isTopMarginFirst;
		private readonly int tabWidgetHeight;

        public TerminalListAdapter(Activity context, List<DeliveryTerminal> items, CustomLocationManager locationManager)
            : base()
        {
            this.context = context;
            this.items = items;
			this.isFromAboutForm = false;
            // Distance is shown only when a maximum delivery distance is configured.
            this.isShowDistance = AppConfig.External.DeliveryAvailableMaxDistance != null;
            this.locationManager = locationManager;

			this.isTopMarginFirst = locationManager != null && locationManager.IsAvailable;

            // When the filter view is not visible, the measured height of the TabWidget found
            // through the activity's parent chain is used; any missing link gives 0.
            if (!(context?.FindViewById<LinearLayout>(Resource.Id.vFilter)).IsVisible())
                tabWidgetHeight = context?.Parent?.Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

		public override DeliveryTerminal this[int position]
        {
            get { return items[position]; } 
        }

        public override int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Recomputes isTopMarginFirst before rebinding, so a change in location availability
        /// between refreshes is picked up.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
			this.isTopMarginFirst = locationManager != null && locationManager.IsAvailable;
			base.NotifyDataSetChanged();
        }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
            ViewHolder viewHolder;

            DeliveryTerminal item = items[position];

            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.terminallistrow, null);
				viewHolder = new ViewHolder
                {
					vCard = convertView.FindViewById<LinearLayout>(Resource.Id.vCard),
					lblName = convertView.FindViewById<TextView>(Resource.Id.lblName),
					lblAddress = convertView.FindViewById<TextView>(Resource.Id.lblAddress),
					lblWork = convertView.FindViewById<TextView>(Resource.Id.lblWork),
					lblWorkStatus = convertView.FindViewById<TextView>(Resource.Id.lblWorkStatus),

					imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.imgPhoto),

					btnDepartmentInfo = convertView.FindViewById<TextView>(Resource.Id.btnDepartmentInfo),

					vPaddingTop = convertView.FindViewById<RelativeLayout>(Resource.Id.vPaddingTop),
					vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.vPaddingBottom),
					separator = convertView.FindViewById<TextView>(Resource.Id.separator),

					vAvailable = convertView.FindViewById<LinearLayout>(Resource.Id.vAvailable)
				};
				// If isFromAboutForm were set, lblStatus and lblDistance would stay null; the bind
				// code skips them under the same flag.
				viewHolder.vAvailable.SetVisible(!isFromAboutForm);

				if (!isFromAboutForm)
				{
					viewHolder.lblStatus = convertView.FindViewById<TextView>(Resource.Id.lblStatus);
					viewHolder.lblDistance = convertView.FindViewById<TextView>(Resource.Id.lblDistance);
                    viewHolder.lblDistance.SetVisible(AppConfig.External.DeliveryAvailableMaxDistance != null);
				}

                viewHolder.lblWorkStatus.SetHidden();
				viewHolder.btnDepartmentInfo.Text = "Подробнее…";

				Util.SetTextFont(AppConfig.ProductTextFont, AppConfig.ProductTextBold, viewHolder.lblName);
				Util.SetTextFont(viewHolder.lblAddress, viewHolder.lblWork, viewHolder.lblWorkStatus, viewHolder.btnDepartmentInfo);

				viewHolder.vCard.SetBackgroundResource(Resource.Drawable.ripple_white_rectangle);

				// set tabWidgetHeight as padding
				LinearLayout.LayoutParams ll = (LinearLayout.LayoutParams)viewHolder.vPaddingBottom.LayoutParameters;
				// This margin sits on a padding view that is shown only on the last row, so the
				// space equal to the tab bar height appears below the last card alone.
				ll.BottomMargin = tabWidgetHeight;
				viewHolder.vPaddingBottom.LayoutParameters = ll;

                // The touch listener is created once per inflated card and reused after recycling.
                // It holds no terminal, so the click path depends on the identity written onto the
                // card.
                ScaleTouchListener scaleTouchListener = new ScaleTouchListener(viewHolder.vCard, 95);
				scaleTouchListener.OnClick -= vCard_Click;
				scaleTouchListener.OnClick += vCard_Click;
				viewHolder.vCard.SetOnTouchListener(scaleTouchListener);

				convertView.Tag = viewHolder;
            }
            else
            {
                viewHolder = (ViewHolder)convertView.Tag;
            }

            // vCard_Click reads this identity, so it is rewritten on every bind of a recycled
            // card.
            viewHolder.vCard.SetIdentity(item.Id);
            viewHolder.lblName.Text = item.Name;
            viewHolder.lblName.SetIdentity(item.Id);

            if (item.Address.IsNotNull())
            {
                viewHolder.lblAddress.Text = item.Address;
                viewHolder.lblAddress.Visibility = ViewStates.Visible;
            }
            else
                viewHolder.lblAddress.Visibility = ViewStates.Gone;

            // Работа \ Не работаем
            if (string.IsNullOrEmpty(item.OpeningHoursStr))
				viewHolder.lblWork.Visibility = ViewStates.Gone;
            else
            {
				viewHolder.lblWork.Visibility = ViewStates.Visible;
				viewHolder.lblWork.Text = item.OpeningHoursStr;
            }

			// Кружок \ статус \ дистанция
			if (!isFromAboutForm)
			{
				// A terminal available by product and distance and not on a break gets a green or
				// red dot by working time, with the status text shown only outside working time.
				// Otherwise the dot is gray and the break text shows only when IsWorkBreak is
				// true. For example, a terminal out of distance and not on a break gets a gray dot
				// and no status text.
				if (item.AvailableByProduct && item.AvailableByDistance && !item.IsWorkBreak)
				{
					viewHolder.lblStatus.SetBackgroundResource(item.AvailableByWorkTime ? Resource.Drawable.white_circle_green : Resource.Drawable.white_circle_red); // Работает \ не работает

					viewHolder.lblWorkStatus.SetText("Закрыто сейчаc");
					viewHolder.lblWorkStatus.SetVisible(!item.AvailableByWorkTime);
				}
				else
				{
					viewHolder.lblStatus.SetBackgroundResource(Resource.Drawable.white_circle_gray); // не работает
					viewHolder.lblWorkStatus.SetText("Технический перерыв");
					viewHolder.lblWorkStatus.SetVisible(item.IsWorkBreak);
				}

                if (isShowDistance && item.Distance != null)
                {
                    viewHolder.lblDistance.Text = item.DistanceStr; // X милл от вас
                    viewHolder.lblDistance.SetVisible(true);
                }
                else 
                    viewHolder.lblDistance.SetHidden();

                // Cards unavailable for the current order type drop to 0.7 opacity and each child
                // to 0.4, and the availability view is hidden.
                viewHolder.vCard.Alpha = item.AvailableByOrderType ? 1.0f : 0.7f;
                for (int i = 0; i < viewHolder.vCard.ChildCount; i++)
                {
                    viewHolder.vCard.GetChildAt(i).Alpha = item.AvailableByOrderType ? 1.0f : 0.4f;
                }
                    
				viewHolder.vAvailable.SetVisible(item.AvailableByOrderType);                   
			}

            // The first card gets top padding only when isTopMarginFirst is true, and all later
            // cards always get it. Separators appear only between cards when enabled, and bottom
            // padding only on the last card.
            viewHolder.vPaddingTop.SetVisible(position > 0 || isTopMarginFirst);
            viewHolder.separator.SetVisible(AppConfig.ListItemSeparatorShow && position > 0);
            viewHolder.vPaddingBottom.SetVisible(position == items.Count - 1);

			return convertView;
		}

		private void vCard_Click(object sender, System.EventArgs e)
		{
            // The identity is the Guid string set during binding; when IsNotNull fails, no event
            // is raised.
            string identity = (sender as LinearLayout).GetIdentity();
			if (identity.IsNotNull())
				OnItemClick?.Invoke(new System.Guid(identity));
		}

        /// <summary>
        /// Derives from Java.Lang.Object so it can be kept in the row view's Tag.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public LinearLayout vCard;
            public TextView lblName, lblAddress, lblWork, lblWorkStatus;
            public ImageView imgPhoto;
            public TextView btnDepartmentInfo;

            public LinearLayout vAvailable;
            public TextView lblStatus, lblDistance;

            public RelativeLayout vPaddingTop;
            public TextView vPaddingBottom;
            public TextView separator;
        }
	}
}
