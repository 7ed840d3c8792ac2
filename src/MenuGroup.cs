/*
 * Hosts the profile tab as a stack of child activities with MenuForm at the root, keeping idList
 * in step with LocalActivityManager. StartChildActivity pushes a screen with a slide from the
 * right, FinishActivityFromChild pops back with a slide from the left, and FinishChildActivity
 * collapses to the root. The Show methods first collapse to the root and then push one screen,
 * with its data packed into intent extras. Back is handled on key release, and activity results
 * are forwarded to the top child.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;

namespace LanviZa
{
    [Activity(Label = "Профиль", ScreenOrientation = ScreenOrientation.Portrait)]
    [Obsolete]
    public class MenuActivityGroup : ActivityGroup
    {
        /// <summary>
        /// Ids of started children, bottom to top: idList[0] is MenuForm's id, and the last entry
        /// is the child shown.
        /// </summary>
        List<string> idList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            idList = new List<string>();
            StartChildActivity(typeof(MenuForm).Name, new Intent(this, typeof(MenuForm)));
        }

        public void StartChildActivity(string id, Intent intent)
        {
            // If the id matches the top child, that child is reused with SingleTop and not pushed;
            // otherwise it is pushed with ClearTop.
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
            if (wnd == null)
                return;

            if (idList.Count > 0 && wnd != null)
            {
                wnd.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.form_show_from_right));
            }

            if (!finishPrevious)
                idList.Add(id);             // save child activities so we can do custom navigation when a user touches the hardware/actionbar back button

            SetContentView(wnd.DecorView);
        }

        public void FinishChildActivity()
        {
            // With zero or one entry there is nothing above the root to remove.
            if ((idList?.Count ?? 0) <= 1)
                return;

            // Destroys children from the top down until only the root is left, then restarts the
            // root with SingleTop using its last intent so that its window becomes the content
            // again.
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

        public override void FinishActivityFromChild(Android.App.Activity child, int requestCode)
        {
            if ((idList?.Count ?? 0) <= 0)
                return;

            // index is the top position; at 0 only the root remains, so the whole group finishes.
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
            int count = idList?.Count ?? 0;
            if (count > 1)
            {
                Android.App.Activity act = LocalActivityManager.GetActivity(idList[count - 1]);
                // If the top id has no live activity, the back press is ignored.
                if (act == null)
                    return;

                FinishActivityFromChild(act, 0);
            }
            else
            {
                TabHostForm parentTab = Parent as TabHostForm;
                parentTab?.OnBackPressed();
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Consuming Back on key down stops the default handling, so the action runs once, on
            // key up.
            if (keyCode == Keycode.Back)
                return true;
            
            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return base.OnKeyUp(keyCode, e);
        }
        // Локальные меню
        public void ShowHistoryList(Message message)
        {
            // Because each call collapses to the root first, ShowHistoryList, ShowHistory and
            // ShowMessageList leave at most two entries: the root and the new screen.
            FinishChildActivity();

            Intent intent = new Intent(this, typeof(HistoryListForm));

            if (message != null)
                intent.PutExtra("paramMessage", UtilShared.Serialized(message));

            intent.AddFlags(ActivityFlags.ClearTop);
            StartChildActivity(typeof(HistoryListForm).Name, intent);
        }

        public void ShowHistory(History history, Message message = null)
        {
            FinishChildActivity();

            Intent intent = new Intent(this, typeof(HistoryForm));

            // The history object travels as JSON under "paramHistory". A message, when given, adds
            // its serialized form plus its order state as an int and its status.
            intent.PutExtra("paramHistory", Newtonsoft.Json.JsonConvert.SerializeObject(history));

            if (message != null)
            {
                intent.PutExtra("paramMessage", UtilShared.Serialized(message));
                intent.PutExtra("orderState", (int)(message.OrderState));
                intent.PutExtra("orderStatus", message.OrderStatus);
            }

            intent.AddFlags(ActivityFlags.ClearTop);
            StartChildActivity(typeof(HistoryForm).Name, intent);
        }

        public void ShowMessageList(Message message)
        {
            FinishChildActivity();

            Intent intent = new Intent(this, typeof(MessageListForm));

            if (message != null)
                intent.PutExtra("paramMessage", UtilShared.Serialized(message));

            StartChildActivity(typeof(MessageListForm).Name, intent);
        }

        public void ShowBonusInfo()
        {
            FinishChildActivity();

            // Collapses to the root, then leaves the rest to MenuForm.ShowBonusInfo with this
            // group as the argument.
            MenuForm.ShowBonusInfo(this);
        }

        public Type GetCurrentActivityType()
        {
            int index = (idList?.Count ?? 0) - 1;

            Android.App.Activity currentActivity = null;
            if (index >= 0)
                currentActivity = LocalActivityManager.GetActivity(idList[index]);

            // Falls back to this group's own type when the stack is empty or the top id has no
            // live activity.
            return (currentActivity != null) ? currentActivity.GetType() : typeof(MenuActivityGroup);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            int index = (idList?.Count ?? 0) - 1;
            if (index < 0)
                return;
            Android.App.Activity currentActivity = LocalActivityManager.GetActivity(idList[index]);
            if (currentActivity == null)
                return;

            // The result is passed on by reflection to a non-public instance OnActivityResult
            // found on the top child's runtime type, with the same three arguments. When no such
            // method is found, nothing is called.
            var method = currentActivity.GetType().GetMethod("OnActivityResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            method?.Invoke(currentActivity, new object[] { requestCode, resultCode, data });
        }
    }
}
