/*
 * Caps a LinearLayout at a width set through SetMaximumWidth by shrinking the width it is offered
 * before normal measuring.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace LanviZa
{
    public class LinearLayoutWithMaxWidth : LinearLayout
    {
        private int maxWidth;

        public LinearLayoutWithMaxWidth(Context context) : base(context)
        {
        }

        public LinearLayoutWithMaxWidth(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LinearLayoutWithMaxWidth(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public void SetMaximumWidth(int maxWidth)
        {
            this.maxWidth = maxWidth;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // A maxWidth of zero, the default, means no cap. Otherwise a larger offered size is
            // cut down and the mode is kept: 1080 offered with a cap of 600 is measured as 600.
            if (maxWidth > 0)
            {
                int widthSize = MeasureSpec.GetSize(widthMeasureSpec);
                MeasureSpecMode widthMode = MeasureSpec.GetMode(widthMeasureSpec);

                if (widthSize > maxWidth)
                {
                    widthSize = maxWidth;
                }

                widthMeasureSpec = MeasureSpec.MakeMeasureSpec(widthSize, widthMode);
            }

            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
    }
}
