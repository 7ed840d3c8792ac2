/*
 * Reports the bottom system-bar inset to OnUpdate and returns insets with the system bars set to
 * zero, so the view does not pass those insets on.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using System;

namespace LanviZa
{
    class SimpleOnApplyWindowInsetsListener : Java.Lang.Object, IOnApplyWindowInsetsListener
    {
        public Action<int> OnUpdate;

        #region IOnApplyWindowInsetsListener ...

        public WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets)
        {
            int size;
            // Below API level 30 the older whole-window bottom inset is read; from 30 on, only the
            // system-bars inset type is queried.
            if ((int)Build.VERSION.SdkInt < 30)
            {
                size = insets.SystemWindowInsetBottom;
            }
            else
            {
                size = insets.GetInsets(WindowInsetsCompat.Type.SystemBars()).Bottom;
            }
            OnUpdate?.Invoke(size);
            return new WindowInsetsCompat.Builder()
                .SetInsets(WindowInsetsCompat.Type.SystemBars(), Insets.Of(0, 0, 0, 0))
                .Build();
        }

        #endregion
    }
}
