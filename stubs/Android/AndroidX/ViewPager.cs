// Stand-in for AndroidX ViewPager: pages come from the adapter around the current item (offscreen limit 1), as ViewPager.populate does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1;
		public const int PositionNone = -2;

		/// <summary>
		/// Nothing in this stub calls these observers, so the pager's DataSetChanged never runs;
		/// Android's NotifyDataSetChanged notifies them.
		/// </summary>
		readonly List<DataSetObserver> observers = new List<DataSetObserver>();

		public abstract int Count { get; }

		public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => InstantiateItem((View)container, position);

		public virtual Java.Lang.Object InstantiateItem(View container, int position) => throw new Java.Lang.Exception("Required method instantiateItem was not overridden");

		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => DestroyItem((View)container, position, @object);

		public virtual void DestroyItem(View container, int position, Java.Lang.Object @object) => throw new Java.Lang.Exception("Required method destroyItem was not overridden");

		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
		}

		public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

		public virtual float GetPageWidth(int position) => 1f;

		internal void Register(DataSetObserver observer) => observers.Add(observer);

		internal void Unregister(DataSetObserver observer) => observers.Remove(observer);
	}

	public class ViewPager : ViewGroup
	{
		sealed class ItemInfo
		{
			public int Position;
			public Java.Lang.Object Object;
		}

		sealed class Observer : DataSetObserver
		{
			readonly ViewPager pager;

			public Observer(ViewPager pager)
			{
				this.pager = pager;
			}

			public override void OnChanged() => pager.DataSetChanged();
		}

		readonly List<ItemInfo> items = new List<ItemInfo>();
		readonly Observer observer;
		PagerAdapter adapter;
		int curItem;
		bool firstLayout = true;

		public ViewPager(Context context) : base(context)
		{
			observer = new Observer(this);
		}

		public ViewPager(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public PagerAdapter Adapter
		{
			get => adapter;
			set
			{
				if (adapter != null)
				{
					adapter.Unregister(observer);
					foreach (ItemInfo ii in items.ToArray())
						adapter.DestroyItem(this, ii.Position, ii.Object);
					items.Clear();
					OnPageScrolled();
				}
				adapter = value;
				curItem = 0;
				if (adapter != null)
				{
					adapter.Register(observer);
					// as Android's setAdapter: a pager not laid out yet builds its pages at its first measure
					bool wasFirstLayout = firstLayout;
					firstLayout = true;
					if (wasFirstLayout)
						RequestLayout();
					else
						Populate();
				}
			}
		}

		public int CurrentItem
		{
			get => curItem;
			set => SetCurrentItem(value, false);
		}

		/// <summary>
		/// Any value is kept here; Android raises a limit below 1 to 1, so 0 here keeps only the
		/// current page built.
		/// </summary>
		public int OffscreenPageLimit { get; set; } = 1;

		/// <summary>
		/// Nothing here reads this, unlike Android, which leaves this gap between pages.
		/// </summary>
		public int PageMargin { get; set; }

		/// <summary>
		/// smoothScroll is ignored and the pager jumps at once, where Android animates the scroll
		/// and reports scroll offsets on the way.
		/// </summary>
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (adapter == null || adapter.Count <= 0)
				return;
			item = Math.Max(0, Math.Min(item, adapter.Count - 1));
			bool changed = item != curItem;
			curItem = item;
			if (firstLayout)
			{
				// as Android: before the first layout only the position is kept
				if (changed)
					PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
				RequestLayout();
				return;
			}
			Populate();
			OnPageScrolled();
			if (changed)
				PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			if (adapter != null && adapter.Count > 0)
				Populate();
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);
			if (firstLayout && adapter != null && adapter.Count > 0)
				OnPageScrolled();
			firstLayout = false;
		}

		void OnPageScrolled() => PageScrolled?.Invoke(this, new PageScrolledEventArgs());

		/// <summary>Instantiates the pages within the offscreen limit of the current one and destroys the others.</summary>
		void Populate()
		{
			int count = adapter.Count;
			int start = Math.Max(0, curItem - OffscreenPageLimit);
			int end = Math.Min(count - 1, curItem + OffscreenPageLimit);
			foreach (ItemInfo ii in items.ToArray())
			{
				if (ii.Position < start || ii.Position > end)
				{
					items.Remove(ii);
					adapter.DestroyItem(this, ii.Position, ii.Object);
				}
			}
			for (int pos = start; pos <= end; pos++)
			{
				if (items.All(ii => ii.Position != pos))
					items.Add(new ItemInfo { Position = pos, Object = adapter.InstantiateItem(this, pos) });
			}
			items.Sort((a, b) => a.Position.CompareTo(b.Position));
			ItemInfo current = items.FirstOrDefault(ii => ii.Position == curItem);
			if (current != null)
				adapter.SetPrimaryItem(this, curItem, current.Object);
		}

		void DataSetChanged()
		{
			int count = adapter.Count;
			foreach (ItemInfo ii in items.ToArray())
			{
				int newPos = adapter.GetItemPosition(ii.Object);
				if (newPos == PagerAdapter.PositionUnchanged)
					continue;
				if (newPos == PagerAdapter.PositionNone || newPos >= count)
				{
					items.Remove(ii);
					adapter.DestroyItem(this, ii.Position, ii.Object);
				}
				else
				{
					ii.Position = newPos;
				}
			}
			curItem = Math.Max(0, Math.Min(curItem, count - 1));
			if (count > 0)
				Populate();
			RequestLayout();
		}

		/// <summary>The pages built now, by position (the views the adapter's objects stand for).</summary>
		internal IEnumerable<KeyValuePair<int, View>> Pages
		{
			get
			{
				foreach (ItemInfo ii in items)
				{
					for (int i = 0; i < ChildCount; i++)
					{
						View child = GetChildAt(i);
						if (adapter.IsViewFromObject(child, ii.Object))
						{
							yield return new KeyValuePair<int, View>(ii.Position, child);
							break;
						}
					}
				}
			}
		}

		public event EventHandler<PageSelectedEventArgs> PageSelected;
		public event EventHandler<PageScrolledEventArgs> PageScrolled;

		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs(int position)
			{
				Position = position;
			}

			public int Position { get; }
		}

		/// <summary>
		/// Carries no position or offset, unlike Android's event, which gives the position, the
		/// offset fraction and the offset in pixels.
		/// </summary>
		public class PageScrolledEventArgs : EventArgs
		{
		}
	}
}
