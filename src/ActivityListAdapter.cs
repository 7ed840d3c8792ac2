/*
 * Exposes a caller-supplied list to an Android list view by position. Subclasses build the row
 * views, and this class supplies the item lookup, the count and a position-based id.
 */
using System.Collections.Generic;
using Android.App;
using Android.Widget;

namespace LanviZa
{
    // Список элементов формы: общее для списков банковских карт и меню профиля
    public abstract class ActivityListAdapter<T> : BaseAdapter<T>
    {
        /// <summary>
        /// The list is kept by reference, so Count and the indexer reflect items the owner adds or
        /// removes later.
        /// </summary>
        protected readonly List<T> items;
        protected readonly Activity context;

        protected ActivityListAdapter(Activity context, List<T> items)
        {
            this.context = context;
            this.items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override T this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }
    }
}
