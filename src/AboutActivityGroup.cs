/*
 * Hosts a stack of child activities inside one tab, with AboutForm as the fixed root. idList
 * mirrors the LocalActivityManager stack by id. StartChildActivity pushes a screen and slides it
 * in from the right, FinishActivityFromChild pops the top and restores the one below, and
 * FinishChildActivity collapses back to the root. The back key pops one level while more than one
 * child exists; otherwise it defers to the parent TabHostForm.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.Animations;

namespace LanviZa
{
    [Activity(Label = "О Компании", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [Obsolete]
    public class AboutActivityGroup : ActivityGroup
    {
        /// <summary>
        /// Ids of started children, bottom to top: index 0 is the root, and the last entry is the
        /// child currently shown.
        /// </summary>
        private List<string> idList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            idList = new List<string>();
            // The root is started while the list is empty, so it gets no slide animation and
            // becomes idList[0].
            StartChildActivity(typeof(AboutForm).Name, new Intent(this, typeof(AboutForm)));
        }

        public void StartChildActivity(string id, Intent intent)
        {
            // Starting the id already on top reuses that child with SingleTop and leaves idList
            // unchanged; any other id gets ClearTop and is pushed. E.g. ["AboutForm"] plus "X"
            // gives ["AboutForm","X"], and starting "X" again keeps that list.
            bool finishPrevious = (idList.Count > 0) && (idList[idList.Count - 1] == id);
            if (finishPrevious)
                intent.AddFlags(ActivityFlags.SingleTop);
            else
                intent.AddFlags(ActivityFlags.ClearTop);

            if (idList.Count > 0)
            {
                Window window = LocalActivityManager.CurrentActivity?.Window;
                window?.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.form_hide_to_left));
            }

            Window wnd = LocalActivityManager.StartActivity(id, intent);
            // If the manager returns no window, nothing is pushed and the displayed content stays
            // as it was.
            if (wnd == null)
                return;

            if (idList.Count > 0 && wnd != null)
            {
                wnd.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.form_show_from_right));
            }

            if (!finishPrevious)
                idList.Add(id);

            SetContentView(wnd.DecorView);
        }

        public void FinishChildActivity()
        {
            if ((idList?.Count ?? 0) <= 1)
                return;

            while (idList?.Count > 1)
            {
                LocalActivityManager.DestroyActivity(idList[idList.Count - 1], true);
                idList.RemoveAt(idList.Count - 1);
            }
            Intent lastIntent = LocalActivityManager.GetActivity(idList[0])?.Intent;
            if (lastIntent == null)
                return;

            Window newWindow = LocalActivityManager.StartActivity(idList[0], lastIntent.AddFlags(ActivityFlags.SingleTop));
            if (newWindow == null)
                return;

            SetContentView(newWindow.DecorView);
        }

        /// <summary>
        /// When more than one entry exists, the top entry is removed whatever child is passed; with
        /// a single entry the whole group finishes instead.
        /// </summary>
        public override void FinishActivityFromChild(Android.App.Activity child, int requestCode)
        {
            if ((idList?.Count ?? 0) <= 0)
                return;

            int index = idList.Count - 1;
            if (index < 1)
            {
                Finish();
                return;
            }

            Window window = LocalActivityManager.CurrentActivity?.Window;
            window?.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.form_hide_to_right));

            LocalActivityManager.DestroyActivity(idList[index], true);
            idList.RemoveAt(index);
            index--;

            if (idList.Count <= 0)
                return;

            string id = idList[index];

            Intent lastIntent = LocalActivityManager.GetActivity(id)?.Intent;
            if (lastIntent == null)
                return;

            // The previous child is restarted with its own last intent so that its window can
            // become the content again.
            Window wnd = LocalActivityManager.StartActivity(id, lastIntent);
            if (wnd == null)
                return;

            if (wnd != null)
            {
                wnd.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.form_show_from_left));
            }

            SetContentView(wnd.DecorView);
        }

        public override void OnBackPressed()
        {
            int cnt = idList.Count;
            if (cnt > 1)
            {
                Android.App.Activity act = LocalActivityManager.GetActivity(idList[cnt - 1]);
                FinishActivityFromChild(act, 0);
            }
            else
            {
                TabHostForm parentTab = Parent as TabHostForm;
                parentTab?.OnBackPressed();
            }
        }
    }
}
