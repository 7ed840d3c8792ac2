// Stand-in for the Android host (Mono.Android): adapters and adapter views; lists ask their adapter for rows as Android does.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public interface IAdapter : IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		int GetItemViewType(int position);
		int ViewTypeCount { get; }
		void RegisterDataSetObserver(DataSetObserver observer);
		void UnregisterDataSetObserver(DataSetObserver observer);
	}

	public interface IListAdapter : IAdapter
	{
		bool IsEnabled(int position);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		/// <summary>
		/// A plain list: registering null or the same observer twice, or removing one not
		/// registered, passes silently here, where Android's DataSetObservable throws.
		/// </summary>
		readonly List<DataSetObserver> observers = new List<DataSetObserver>();

		protected BaseAdapter()
		{
		}

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual int GetItemViewType(int position) => 0;
		public virtual int ViewTypeCount => 1;
		public virtual bool IsEnabled(int position) => true;

		public void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);

		public void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);

		public virtual void NotifyDataSetChanged()
		{
			// Observers are told in registration order; Android's DataSetObservable calls them
			// from the last registered to the first.
			foreach (DataSetObserver o in observers.ToArray())
				o.OnChanged();
		}

	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		protected BaseAdapter()
		{
		}

		public abstract T this[int position] { get; }

		public override Java.Lang.Object GetItem(int position) => JavaValues.Wrap(this[position]);
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		internal abstract IAdapter RawAdapter { get; set; }

		public IAdapter Adapter
		{
			get => RawAdapter;
			set => RawAdapter = value;
		}

		public int Count => RawAdapter?.Count ?? 0;

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		internal bool HasItemClick => ItemClick != null;

		internal virtual void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));

		internal void PerformItemLongClick(int position) => ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(position));

		/// <summary>The host's view of the rows: position and view of each row built now.</summary>
		internal abstract IEnumerable<KeyValuePair<int, View>> Rows { get; }

		/// <summary>The row at a position, built through the adapter when it is not on screen.</summary>
		internal virtual View RowAt(int position)
		{
			foreach (KeyValuePair<int, View> row in Rows)
			{
				if (row.Key == position)
					return row.Value;
			}
			return null;
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(int position)
			{
				Position = position;
			}

			public int Position { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(int position)
			{
				Position = position;
			}

			public int Position { get; }
		}

	}

	public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		public new abstract T Adapter { get; set; }

		internal override IAdapter RawAdapter
		{
			get => Adapter;
			set => Adapter = (T)value;
		}
	}

	/// <summary>A list of rows from an adapter: its children are the header views, the rows from the first visible position on, and the footer views.</summary>
	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		/// <summary>
		/// Android lays out only as many rows as fit the list's height; this stub builds up to 200
		/// from the first visible position, whatever their sizes.
		/// </summary>
		const int MaxRows = 200;
		readonly Observer observer;
		readonly List<View> headers = new List<View>();
		readonly List<View> footers = new List<View>();
		readonly List<KeyValuePair<int, View>> rows = new List<KeyValuePair<int, View>>();
		IListAdapter adapter;
		HeaderViewListAdapter wrapper;
		bool dirty;

		protected AbsListView(Context context) : base(context)
		{
			observer = new Observer(this);
		}

		protected AbsListView(Context context, IAttributeSet attrs) : this(context)
		{
		}

		sealed class Observer : DataSetObserver
		{
			readonly AbsListView list;

			public Observer(AbsListView list)
			{
				this.list = list;
			}

			public override void OnChanged() => list.Invalidated();

			public override void OnInvalidated() => list.Invalidated();
		}

		/// <summary>The adapter; with header or footer views it comes wrapped in a HeaderViewListAdapter, as on Android.</summary>
		public override IListAdapter Adapter
		{
			get => (IListAdapter)wrapper ?? adapter;
			set
			{
				adapter?.UnregisterDataSetObserver(observer);
				adapter = value;
				adapter?.RegisterDataSetObserver(observer);
				wrapper = null;
				Wrap();
				FirstVisiblePosition = 0;
				rows.Clear();   // a new adapter gets no convert views of the old one (ListView.setAdapter clears its recycler)
				Invalidated();
			}
		}

		void Wrap()
		{
			if (wrapper == null && adapter != null && headers.Count + footers.Count > 0)
				wrapper = new HeaderViewListAdapter(headers, footers, adapter);
		}

		void Invalidated()
		{
			dirty = true;
			RequestLayout();
		}

		public int HeaderViewsCount => headers.Count;

		public void AddHeaderView(View v) => AddHeaderView(v, null, true);

		/// <summary>
		/// data and isSelectable are dropped; on Android they set what HeaderViewListAdapter
		/// returns for that header from GetItem and IsEnabled.
		/// </summary>
		public void AddHeaderView(View v, Java.Lang.Object data, bool isSelectable)
		{
			headers.Add(v);
			Wrap();
			Invalidated();
		}

		public bool RemoveHeaderView(View v)
		{
			bool removed = headers.Remove(v);
			if (removed)
			{
				if (v.Parent == this)
					RemoveView(v);
				Invalidated();
			}
			return removed;
		}

		/// <summary>Number of positions: headers, adapter rows, footers.</summary>
		int PositionCount => headers.Count + (adapter?.Count ?? 0) + footers.Count;

		public int FirstVisiblePosition { get; private set; }

		public int DividerHeight { get; set; }

		public void SetSelection(int position) => ScrollToPosition(position);

		/// <summary>
		/// y is ignored; Android puts the row y pixels below the list's top.
		/// </summary>
		public void SetSelectionFromTop(int position, int y) => ScrollToPosition(position);

		/// <summary>
		/// Jumps at once, ignoring offset and duration, where Android scrolls smoothly over
		/// duration milliseconds.
		/// </summary>
		public void SmoothScrollToPositionFromTop(int position, int offset, int duration) => ScrollToPosition(position);

		void ScrollToPosition(int position)
		{
			int first = Math.Max(0, Math.Min(position, PositionCount - 1));
			if (first == FirstVisiblePosition && !dirty)
				return;
			FirstVisiblePosition = first;
			dirty = true;
			BuildRows();
		}

		public event EventHandler<ScrollEventArgs> Scroll;

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			if (dirty)
				BuildRows();
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		/// <summary>Lays out the rows as ListView.layoutChildren does: reuses the old row of a position as its convert view.</summary>
		internal void BuildRows()
		{
			dirty = false;
			var old = new Dictionary<int, View>();
			foreach (KeyValuePair<int, View> row in rows)
				old[row.Key] = row.Value;
			rows.Clear();
			RemoveAllViews();
			int count = PositionCount;
			if (FirstVisiblePosition >= count)
				FirstVisiblePosition = Math.Max(0, count - 1);
			for (int position = FirstVisiblePosition; position < count && rows.Count < MaxRows; position++)
			{
				View view = MakeRow(position, old);
				if (view == null)
					continue;
				if (view.Parent is ViewGroup p)
					p.RemoveView(view);
				AddView(view);
				rows.Add(new KeyValuePair<int, View>(position, view));
			}
			Scroll?.Invoke(this, new ScrollEventArgs());
		}

		View MakeRow(int position, Dictionary<int, View> old)
		{
			if (position < headers.Count)
				return headers[position];
			int index = position - headers.Count;
			int rowCount = adapter?.Count ?? 0;
			if (index >= rowCount)
				return footers[index - rowCount];
			old.TryGetValue(position, out View convert);
			if (convert != null && (headers.Contains(convert) || footers.Contains(convert)))
				convert = null;
			return adapter.GetView(index, convert, this);
		}

		internal override IEnumerable<KeyValuePair<int, View>> Rows
		{
			get
			{
				if (dirty)
					BuildRows();
				return rows.ToArray();
			}
		}

		internal override View RowAt(int position)
		{
			View view = base.RowAt(position);
			if (view != null || position < 0 || position >= PositionCount)
				return view;
			ScrollToPosition(position);
			return base.RowAt(position);
		}

		internal override void PerformItemClick(int position)
		{
			if (Adapter == null || Adapter.IsEnabled(position))
				base.PerformItemClick(position);
		}

		public class ScrollEventArgs : EventArgs
		{
		}

	}

	/// <summary>The adapter a list with header or footer views hands out: headers, the wrapped adapter's rows, footers.</summary>
	public class HeaderViewListAdapter : Java.Lang.Object, IListAdapter
	{
		readonly IList<View> headers;
		readonly IList<View> footers;

		internal HeaderViewListAdapter(IList<View> headers, IList<View> footers, IListAdapter adapter)
		{
			this.headers = headers;
			this.footers = footers;
			WrappedAdapter = adapter;
		}

		public IListAdapter WrappedAdapter { get; }

		public int Count => headers.Count + WrappedAdapter.Count + footers.Count;

		/// <summary>
		/// A header or footer gives null here; Android gives the data passed with that header or
		/// footer.
		/// </summary>
		public Java.Lang.Object GetItem(int position)
		{
			int index = position - headers.Count;
			return index >= 0 && index < WrappedAdapter.Count ? WrappedAdapter.GetItem(index) : null;
		}

		public long GetItemId(int position)
		{
			int index = position - headers.Count;
			return index >= 0 && index < WrappedAdapter.Count ? WrappedAdapter.GetItemId(index) : -1;
		}

		public View GetView(int position, View convertView, ViewGroup parent)
		{
			int index = position - headers.Count;
			if (index < 0)
				return headers[position];
			if (index < WrappedAdapter.Count)
				return WrappedAdapter.GetView(index, convertView, parent);
			return footers[index - WrappedAdapter.Count];
		}

		public int GetItemViewType(int position)
		{
			int index = position - headers.Count;
			return index >= 0 && index < WrappedAdapter.Count ? WrappedAdapter.GetItemViewType(index) : -2;
		}

		public int ViewTypeCount => WrappedAdapter.ViewTypeCount;

		/// <summary>
		/// Headers and footers are always enabled here; Android answers with the isSelectable each
		/// was added with.
		/// </summary>
		public bool IsEnabled(int position)
		{
			int index = position - headers.Count;
			return index < 0 || index >= WrappedAdapter.Count || WrappedAdapter.IsEnabled(index);
		}

		public void RegisterDataSetObserver(DataSetObserver observer) => WrappedAdapter.RegisterDataSetObserver(observer);

		public void UnregisterDataSetObserver(DataSetObserver observer) => WrappedAdapter.UnregisterDataSetObserver(observer);
	}

	public class ListView : AbsListView
	{
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		internal override bool StacksVertically => true;
	}
}
