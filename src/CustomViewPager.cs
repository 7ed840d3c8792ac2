/*
 * A ViewPager whose finger swiping can be switched off. While swiping is disabled, both touch
 * overrides return false without calling the base, so the pager neither intercepts nor consumes
 * gestures.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace LanviZa
{
    // ViewPager с отключаемым листанием пальцем
    public class CustomViewPager : ViewPager
    {
        /// <summary>
        /// Swiping starts enabled until SetPagingEnabled(false) is called.
        /// </summary>
        private bool isPagingEnabled = true;

        public CustomViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetPagingEnabled(bool enabled)
        {
            isPagingEnabled = enabled;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // The && short-circuits, so the base handler is not called at all while swiping is
            // disabled.
            return isPagingEnabled && base.OnTouchEvent(e);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return isPagingEnabled && base.OnInterceptTouchEvent(ev);
        }
    }
}
