/*
 * Binds a list of messages to list rows and reuses row views through a holder stored in each
 * view's tag. Each row's card carries the message Id as its identity. The shared click handlers
 * read that Id back from the touched card and raise the item or long-press event with it as a
 * Guid. The bottom spacer on the last row is raised by the tab bar height, which is measured once
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

namespace LanviZa
{
  public class MessageListAdapter : BaseAdapter<Message>
  {
    private readonly List<Message> items;
    private readonly Activity context;

    public delegate void eItemClick(Guid id);
    public event eItemClick OnItemClick;

    public delegate void eLongItemClick(Guid id);
    public event eLongItemClick OnLongItemClick;

    private readonly int tabWidgetHeight;

    public MessageListAdapter(Activity context, List<Message> items) : base()
    {
      this.context = context;
      this.items = items;
      // Walks up two parent activities to the hosting tab widget, and any missing link gives 0, so
      // rows then get only the configured margin. The height is read only once, so a tab bar that
      // has not been measured yet leaves it at 0.
      tabWidgetHeight = context?.Parent?.Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? default;
    }

    public override long GetItemId(int position)
    {
      // Row ids are positions, not message ids; the Guid is carried by the card's identity
      // instead.
      return position;
    }

    public override Message this[int position]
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

      ViewHolder holder;
      if (convertView == null)
      {
        convertView = context.LayoutInflater.Inflate(Resource.Layout.AdapterMessageList, null);
        holder = new ViewHolder()
        {
          vCard = convertView.FindViewById<LinearLayout>(Resource.Id.vCard),

          lblDate = convertView.FindViewById<TextView>(Resource.Id.lblDate),
          lblTitle = convertView.FindViewById<TextView>(Resource.Id.lblTitle),
          lblBody = convertView.FindViewById<TextView>(Resource.Id.lblBody),

          separator = convertView.FindViewById<TextView>(Resource.Id.separator),
          vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.vPaddingBottom)
        };
        //Шрифт.
        Util.SetTextFont(AppConfig.ProductTextBold, AppConfig.ProductTextFont, holder.lblTitle);
        Util.SetTextFont(holder.lblDate, holder.lblBody);

        //Нажатие.
        var touch = new ScaleTouchListener(holder.vCard);
        // Each inflated view gets a new listener, so the -= before += only guarantees one
        // subscription per event.
        touch.OnClick -= Click;
        touch.OnClick += Click;
        touch.OnLongClick -= LongClick;
        touch.OnLongClick += LongClick;
        holder.vCard.SetOnTouchListener(touch);

        convertView.Tag = holder;
      }
      else
      {
        holder = (ViewHolder)convertView.Tag;
      }

      //Идентификатор строки.
      Overload.SetIdentity(holder.vCard, item.Id);

      //Данные.
      holder.lblDate.Text = item.Date.ToString("dd.MM.yyyy HH:mm:ss");
      holder.lblTitle.Text = item.Title;
      holder.lblBody.Text = item.Body;

      //Нижний отступ.
      var layoutParams = (LinearLayout.LayoutParams)holder.vPaddingBottom.LayoutParameters;
      // Set on every bind because a reused view keeps its earlier state. Only the last row shows
      // the spacer, e.g. with 5 items only position 4 does.
      layoutParams.BottomMargin = tabWidgetHeight + (int)AppConfig.ListItemMarginBottom;
      holder.vPaddingBottom.LayoutParameters = layoutParams;
      Overload.SetVisible(holder.vPaddingBottom, position == items.Count - 1);

      //Разделитель.
      Overload.SetVisible(holder.separator, AppConfig.ListItemSeparatorShow && position > 0);

      return convertView;
    }

    private void Click(object sender, EventArgs e)
    {
      // sender is the card the listener was built for; a row with no identity raises no event.
      var id = Overload.GetIdentity(sender as LinearLayout);
      if (UtilShared.IsNotNull(id))
      {
        OnItemClick?.Invoke(new Guid(id));
      }
    }

    private void LongClick(object sender, EventArgs e)
    {
      var id = Overload.GetIdentity(sender as LinearLayout);
      if (UtilShared.IsNotNull(id))
      {
        OnLongItemClick?.Invoke(new Guid(id));
      }
    }

    /// <summary>
    /// Описание виджетов формы.
    /// </summary>
    public class ViewHolder : Java.Lang.Object
    {
      public LinearLayout vCard;

      public TextView lblDate;
      public TextView lblTitle;
      public TextView lblBody;

      public TextView separator;
      public TextView vPaddingBottom;
    }
  }
}
