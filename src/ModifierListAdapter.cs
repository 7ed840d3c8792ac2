/*
 * Renders a list of ModifierEx entries as rows. Each row shows an optional group header, the name,
 * a description and a computed price, plus one control picked by the item's state: an unavailable
 * label, a minus/plus counter, a radio image or a check image. GetView binds a row from the shared
 * items list and stores the row position in each control's Tag. The click handlers read that
 * position back, change Count and IsChecked on the same list objects in place, call
 * NotifyDataSetChanged so every row is rebound, and then raise OnUpdateModifierSum. The caller's
 * list is both the display source and the place where selections build up.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Runtime;
using Android.Widget;

namespace LanviZa
{
    public class ModifierListAdapter : BaseAdapter<ModifierEx>
    {
        /// <summary>
        /// Raised with no arguments after a click has changed a modifier; subscribers read the new
        /// state from the shared list themselves.
        /// </summary>
        public delegate void vUpdateModifierSum();
		public event vUpdateModifierSum OnUpdateModifierSum;

		/// <summary>
		/// Kept by reference, so changes made by the click handlers are visible to whoever passed
		/// the list in.
		/// </summary>
		private readonly List<ModifierEx> items;
		/// <summary>
		/// Multiplier applied to every modifier price shown in a row; a value of 1 leaves prices
		/// unchanged.
		/// </summary>
		private readonly decimal productWeigthScale;
		private readonly bool productModifierGroupHidden;
        private Activity context;

        public ModifierListAdapter(Activity context, List<ModifierEx> items, decimal productWeigthScale, bool productModifierGroupHidden)
            : base()
        {
            this.context = context;
            this.items = items;
			this.productWeigthScale = productWeigthScale;
			this.productModifierGroupHidden = productModifierGroupHidden;
		}

        public override long GetItemId(int position)
        {
            return position;
        }

        public override ModifierEx this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder viewHolder = null;

            // Rows are recycled. A view is inflated and its child lookups cached in a ViewHolder
            // only once, and later binds reuse them through Tag. Every bind below must therefore
            // reset each visibility and state it touches.
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.modifiderrow, null);
                viewHolder = new ViewHolder();

                viewHolder.llCount = convertView.FindViewById<LinearLayout>(Resource.Id.llCount);
                viewHolder.lblGroup = convertView.FindViewById<TextView>(Resource.Id.lblGroup);
                viewHolder.lblCount = convertView.FindViewById<TextView>(Resource.Id.lblCount);
                viewHolder.lblName = convertView.FindViewById<TextView>(Resource.Id.lblName);
                viewHolder.lblDescription = convertView.FindViewById<TextView>(Resource.Id.lblDescription);
                viewHolder.lblPriceModifier = convertView.FindViewById<TextView>(Resource.Id.lblPriceModifier);
                viewHolder.llRb = convertView.FindViewById<LinearLayout>(Resource.Id.llRb);
                viewHolder.rb = convertView.FindViewById<ImageView>(Resource.Id.rb);
                viewHolder.llChk = convertView.FindViewById<LinearLayout>(Resource.Id.llChk);
                viewHolder.chk = convertView.FindViewById<ImageView>(Resource.Id.chk);
                viewHolder.lblUnavailable = convertView.FindViewById<TextView>(Resource.Id.lblUnavailable);

                Util.SetTextFont(AppConfig.FieldCaptionTextBold, viewHolder.lblGroup);
                Util.SetTextFont(viewHolder.lblName, viewHolder.lblDescription, viewHolder.lblCount, viewHolder.lblPriceModifier);
                Util.SetTextFontBold(viewHolder.lblUnavailable);

				viewHolder.lblName.SetVisible(true);

                convertView.Tag = viewHolder;
            }
            else
            {
                viewHolder = (ViewHolder)convertView.Tag;
            }

            var itm = items[position];
            viewHolder.lblName.Text = itm.Name?.Trim();

            // Hidden first, then shown only when a description is present, so a recycled row never
            // keeps the previous item's text.
            viewHolder.lblDescription.SetHidden();
			viewHolder.lblDescription.SetVisible(itm.Modifier.Description.IsNotNull());
			if (viewHolder.lblDescription.IsVisible())
				viewHolder.lblDescription.SetText(itm.Modifier.Description);

            // Price
            decimal priceModifier = itm.Modifier.PriceByTerminalCalc * productWeigthScale * Math.Max(0, itm.Count - itm.FreeQuantity);
            // Only the part of the quantity above FreeQuantity is priced. For example, price 50,
            // scale 1, Count 3 and FreeQuantity 1 give 50 * 1 * 2 = 100. Count 1 with FreeQuantity
            // 2 clamps to 0, which hides the price label.
            if (priceModifier != 0)
            {
                viewHolder.lblPriceModifier.Text = UtilShared.ToCurrencyStr(priceModifier, true);
                viewHolder.lblPriceModifier.Visibility = ViewStates.Visible;
            }
            else 
                viewHolder.lblPriceModifier.Visibility = ViewStates.Gone;

			// Отображать ли заголовок группы
			if (!productModifierGroupHidden)
			{
                // Если первый в списке или группа его отличается от предыдущего
				if (position == 0 || items[position].GroupId != items[position - 1].GroupId)
				{
					// A header appears only above the first row of each run of equal GroupId, so
					// items must arrive grouped. A group split into two runs gets two headers.
					viewHolder.lblGroup.Visibility = ViewStates.Visible;

					string diapazon = (itm.GroupName ?? "").ToUpper(AppConfig.FieldCaptionTextUpper);
					// Counter groups get a range suffix, and a MaxAmount of 99 or more is left
					// out. Min 1 and max 3 give "(min 1 / max 3)", min 0 and max 2 give "(max 2)",
					// and min 0 with max 99 adds nothing.
					if (itm.IsGroup && itm.Type == ModifierType.Count)
					{
						string diapazon2 = "";
						if (itm.MinAmount > 0)
							diapazon2 = "min " + itm.MinAmount;
						if (itm.MaxAmount < 99)
						{
							if (diapazon2.IsNotNull())
								diapazon2 += " / ";

							diapazon2 += "max " + itm.MaxAmount;
						}

						if (diapazon2.IsNotNull())
							diapazon += $" ({diapazon2})";
					}
					viewHolder.lblGroup.SetText(diapazon);
				}
				else
					viewHolder.lblGroup.Visibility = ViewStates.Gone;
			}
			else
				viewHolder.lblGroup.Visibility = ViewStates.Gone;

            // Unavailable modifiers are dimmed to 0.3 across name, description and price, and the
            // unavailable label replaces all three controls.
            viewHolder.lblName.Alpha = itm.Modifier.Unavailable ? 0.3f : 1.0f;
            viewHolder.lblDescription.Alpha = viewHolder.lblName.Alpha;
            viewHolder.lblPriceModifier.Alpha = viewHolder.lblName.Alpha;

            if (itm.Modifier.Unavailable)
            {
                viewHolder.llCount.Visibility = ViewStates.Gone;
                viewHolder.llRb.Visibility = ViewStates.Gone;
                viewHolder.llChk.Visibility = ViewStates.Gone;
                viewHolder.lblUnavailable.Visibility = ViewStates.Visible;
            }
            else if (itm.Type == ModifierType.Count)
            {
                viewHolder.llRb.Visibility = ViewStates.Gone;
                viewHolder.llChk.Visibility = ViewStates.Gone;
                viewHolder.lblUnavailable.Visibility = ViewStates.Gone;

                viewHolder.llCount.Visibility = ViewStates.Visible;
                viewHolder.lblCount.Visibility = ViewStates.Visible;
                viewHolder.lblCount.Text = itm.Count.ToString("0");

                // The counter buttons are looked up on each bind rather than cached. Removing the
                // handler before adding it keeps a recycled button from firing MinusClick more
                // than once.
                Button btnMinus = convertView.FindViewById<Button>(Resource.Id.btnMinus);
                btnMinus.Tag = position;
                btnMinus.Click -= MinusClick;
                btnMinus.Click += MinusClick;

                // A single modifier cannot go below its own MinAmount, while a group member stops
                // only at 0.
                if (!itm.IsGroup)
                    btnMinus.Enabled = itm.Count > itm.MinAmount;
                else
                    btnMinus.Enabled = itm.Count > 0;

                // At zero the minus button and the count are hidden together, leaving only plus.
                btnMinus.Visibility = itm.Count == 0 ? ViewStates.Gone : ViewStates.Visible;
                viewHolder.lblCount.Visibility = btnMinus.Visibility;

                Button btnPlus = convertView.FindViewById<Button>(Resource.Id.btnPlus);
                btnPlus.Tag = position;
                btnPlus.Click -= PlusClick;
                btnPlus.Click += PlusClick;
                // For group members the limit is the combined count from GetGroupeCount. For
                // example, a group with MaxAmount 3 whose members hold 1 and 2 disables plus on
                // every member.
                if (!itm.IsGroup)
                    btnPlus.Enabled = itm.Count < itm.MaxAmount;
                else
                    btnPlus.Enabled = GetGroupeCount(itm.Modifier.GroupId) < itm.MaxAmount;
            }
            else if (itm.Type == ModifierType.Radio)
            {
                viewHolder.llCount.Visibility = ViewStates.Gone;
                viewHolder.llChk.Visibility = ViewStates.Gone;
                viewHolder.lblUnavailable.Visibility = ViewStates.Gone;
                viewHolder.llRb.Visibility = ViewStates.Visible;
                if (itm.IsChecked)
                {
                    viewHolder.rb.SetImageResource(Resource.Drawable.rb_on);
                    // llRb.Tag records the drawn state as 1 or 0.
                    viewHolder.llRb.Tag = 1;
                }
                else
                {
                    viewHolder.rb.SetImageResource(Resource.Drawable.rb_off);
                    viewHolder.llRb.Tag = 0;
                }

                // Carries the position that RBClick reads back.
                viewHolder.rb.Tag = position;
                viewHolder.rb.Click -= RBClick;
                viewHolder.rb.Click += RBClick;
            }
            else if (itm.Type == ModifierType.Check)
            {
                viewHolder.llCount.Visibility = ViewStates.Gone;
                viewHolder.llRb.Visibility = ViewStates.Gone;
                viewHolder.lblUnavailable.Visibility = ViewStates.Gone;
                viewHolder.llChk.Visibility = ViewStates.Visible;

                // A required modifier outside a group is drawn at half opacity with its click
                // handler removed, so it cannot be toggled from the list.
                if (itm.Required && !itm.IsGroup)
                {
                    viewHolder.chk.Click -= ChkClick;
					viewHolder.chk.Alpha = 0.5f;
				} 
                else
				{
					viewHolder.chk.Click -= ChkClick;
					viewHolder.chk.Click += ChkClick;
					viewHolder.chk.Alpha = 1.0f;
				}

				if (itm.IsChecked)
                {
                    viewHolder.chk.SetImageResource(Resource.Drawable.chk_on);
                    viewHolder.llChk.Tag = 1;
                }
                else
                {
                    viewHolder.chk.SetImageResource(Resource.Drawable.chk_off);
                    viewHolder.llChk.Tag = 0;
                }

                viewHolder.chk.Tag = position;
            }

            return convertView;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in a View's Tag.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public LinearLayout llCount;
            public TextView lblGroup;
            public TextView lblCount;
            public TextView lblName;
            public TextView lblDescription;
            public TextView lblPriceModifier;
            public LinearLayout llRb;
            public ImageView rb;
            public LinearLayout llChk;
            public ImageView chk;
            public TextView lblUnavailable;
        }

        /// <summary>
        /// получить количество выбранных доп. продуктов входящих в группу
        /// </summary>
        private decimal GetGroupeCount(Guid? idGroup)
        {
            // Sums Count over group members whose Modifier.GroupId equals idGroup. Items that are
            // not group members are skipped even when their GroupId matches, and an id with no
            // members gives 0.
            decimal count = 0;
            foreach (ModifierEx mItem in items)
            {
                if (mItem.IsGroup)
                {
                    if (mItem.Modifier.GroupId == idGroup)
                        count = count + mItem.Count;
                }
            }
            return count;
        }

        private void RBClick(object sender, EventArgs e)
        {
            int index = -1;
            // The Tag set in GetView is the row position.
            index = Convert.ToInt16(((ImageView)sender).Tag);

            // A tapped radio is always set checked with Count 1. Tapping one that is already
            // checked changes nothing, but the list still refreshes and the event is still raised.
            ModifierEx selectedModifier = items[index];
            selectedModifier.IsChecked = true;
            selectedModifier.Count = 1;

            //Снимаем выделение другого mod в этой группе                
            foreach (ModifierEx mItem in items)
            {
                // Only group members are cleared, and only those in the same group, with a
                // different Id, that are currently checked.
                if (mItem.IsGroup)
                {
                    if (mItem.Modifier.GroupId == selectedModifier.Modifier.GroupId)
                    {
                        if ((mItem.Modifier.Id != selectedModifier.Modifier.Id) && (mItem.IsChecked))
                        {
                            mItem.IsChecked = false;
                            mItem.Count = 0;
                        }
                    }
                }
            }

            // Rebinding all rows redraws the cleared radios as well as the selected one.
            NotifyDataSetChanged();

            OnUpdateModifierSum?.Invoke();
        }

        private void ChkClick(object sender, EventArgs e)
        {
            int index = Convert.ToInt16(((ImageView)sender).Tag);
            ModifierEx selectedModifier = items[index];
            // Toggles the checked state, and Count follows it as 1 or 0.
            selectedModifier.IsChecked = !selectedModifier.IsChecked;
            selectedModifier.Count = selectedModifier.IsChecked ? 1 : 0;

            //Взаимоисключение в группах
            if (selectedModifier.IsGroup && selectedModifier.MaxAmount == 1)
            {
                // In a group whose MaxAmount is 1 the check acts like a radio. Every other member
                // of the group is cleared, whether this tap checked or unchecked the item.
                foreach (ModifierEx mItem in items)
                {
                    if (mItem.IsGroup)
                    {
                        if (mItem.Modifier.GroupId == selectedModifier.Modifier.GroupId
                            && mItem.Modifier.Id != selectedModifier.Modifier.Id)
                        {
                            mItem.IsChecked = false;
                            mItem.Count = 0;
                        }
                    }
                }
            }

            NotifyDataSetChanged();

            OnUpdateModifierSum?.Invoke();
        }

        private void MinusClick(object sender, EventArgs e)
        {
            int index = Convert.ToInt16(((Button)sender).Tag);
            ModifierEx selectedModifier = items[index];

            // No bounds check happens here; the range is kept only by the Enabled state GetView
            // gave the buttons.
            selectedModifier.Count--;

            // IsChecked follows the count, so a counter modifier counts as selected while its
            // Count is above 0.
            selectedModifier.IsChecked = selectedModifier.Count > 0;

            NotifyDataSetChanged();

            OnUpdateModifierSum?.Invoke();
        }

        private void PlusClick(object sender, EventArgs e)
        {
            int index = Convert.ToInt16(((Button)sender).Tag);
            ModifierEx selectedModifier = items[index];

            // Mirrors MinusClick upward; MaxAmount and the group total are enforced only through
            // btnPlus.Enabled.
            selectedModifier.Count++;

            selectedModifier.IsChecked = selectedModifier.Count > 0;

            NotifyDataSetChanged();

            OnUpdateModifierSum?.Invoke();
        }
    }
}
