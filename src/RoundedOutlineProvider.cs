/*
 * Gives a view a rounded-rectangle outline covering its current width and height, using the pixel
 * corner radius passed to the constructor.
 */
using Android.Graphics;
using Android.Views;

namespace LanviZa
{
    public class RoundedOutlineProvider : ViewOutlineProvider
    {
        private readonly float radiusPx;

        public RoundedOutlineProvider(float radiusPx)
        {
            this.radiusPx = radiusPx;
        }

        public override void GetOutline(Android.Views.View view, Outline outline)
        {
            var rect = new Rect(0, 0, view.Width, view.Height);
            outline.SetRoundRect(rect, radiusPx);
        }
    }
}
