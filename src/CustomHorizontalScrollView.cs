/*
 * A horizontal scroll view that runs the normal scroll handling and then calls the
 * OnCustomScrollChanged delegate, if set, on every scroll change.
 */
using Android.Content;
using Android.Widget;

namespace LanviZa
{
    public class CustomHorizontalScrollView : HorizontalScrollView
    {
        public EventOnCustomScrollChanged OnCustomScrollChanged;
        public delegate void EventOnCustomScrollChanged();
        public CustomHorizontalScrollView(Context context) : base(context)
        {
        }

        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);
            OnCustomScrollChanged?.Invoke();
        }
    }
}
