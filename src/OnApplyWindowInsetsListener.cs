/*
 * Calls OnUpdate, then pads the view by the left, right and bottom system window insets with the
 * top at zero, and returns the insets with the system window part consumed.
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
    class OnApplyWindowInsetsListener : Java.Lang.Object, IOnApplyWindowInsetsListener
    {
        public Action OnUpdate;

        #region IOnApplyWindowInsetsListener ...

        public WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets)
        {
            var bounds = insets.SystemWindowInsets;
            OnUpdate?.Invoke();
            v.SetPadding(bounds.Left, 0, bounds.Right, bounds.Bottom);
            return insets.ConsumeSystemWindowInsets();
        }

        #endregion
    }
}
