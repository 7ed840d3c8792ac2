/*
 * Hosts a stack of child activities inside one ActivityGroup through LocalActivityManager, and
 * shows only the top child's window as its content. idList holds the child ids in order, with the
 * GroupListForm started in OnCreate at index 0. StartChildActivity pushes a child,
 * FinishActivityFromChild pops one, and FinishChildActivity pops back to the root. A back press is
 * turned into a pop, or passed to a parent TabHostForm at the root. Activity results are forwarded
 * to the child on top of the stack.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Runtime;
using Android.Graphics;
using Android.Views.Animations;
using Android.OS;

namespace LanviZa
{
    [System.ObsoleteAttribute]
    [ActivityAttribute(Label = "Группы", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class GroupListActivityGroup : ActivityGroup
    {
        /// <summary>
        /// Stack of child ids with the root first; the last entry is the visible child.
        /// </summary>
        private List<string> idList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            idList = new List<string>();
            StartChildActivity(typeof(GroupListForm).Name, new Intent(this, typeof(GroupListForm)));
        }

        /// <summary>
        /// True when id is already on top of the stack, so the same screen is being started again.
        /// </summary>
        private bool isFirstProductForm(string id)
        {
            return idList.Count > 0 && idList[idList.Count - 1] == id;
        }

        public void StartChildActivity(string id, Intent intent)
        {
            // Restarting the top screen uses SingleTop so the manager keeps the existing activity
            // and hands it the new intent, and the id is not pushed again. Any other id uses
            // ClearTop, which makes the manager destroy and recreate an activity already
            // registered under that id.
            bool isFirst = isFirstProductForm(id);
            if (isFirst)
                intent.AddFlags(ActivityFlags.SingleTop);
            else
                intent.AddFlags(ActivityFlags.ClearTop);
            // The root start from OnCreate has no previous child to animate.
            if (idList.Count > 0)
            {
                LocalActivityManager.CurrentActivity?.Window?.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.slide_in_right));
            }
            Window window = LocalActivityManager.StartActivity(id, intent);
            // With no window returned, nothing is pushed and the current content view stays.
            if (window == null)
                return;
            if (idList.Count > 0 && window != null)
            {
                window.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.slide_out_left));
            }
            // Only a new id is pushed. E.g. with stack [GroupListForm], starting X gives
            // [GroupListForm, X]; starting X again leaves the stack unchanged.
            if (!isFirst)
            {
                idList.Add(id);
            }

            // Replacing the group's content with the child's decor view is what makes the child
            // visible.
            SetContentView(window.DecorView);
        }

        /// <summary>
        /// Pops every child above the root and shows the root again; e.g. [A, B, C] destroys C,
        /// then B. With only the root on the stack, it scrolls the root GroupListForm to its top
        /// instead.
        /// </summary>
        public void FinishChildActivity()
        {
            if ((idList?.Count ?? 0) <= 1)
            {
                GroupListForm activity = LocalActivityManager.GetActivity(idList[0]) as GroupListForm;
                activity?.ScrollToTop();
                return;
            }
            while (idList.Count > 1)
            {
                LocalActivityManager.DestroyActivity(idList[idList.Count - 1], true);
                idList.RemoveAt(idList.Count - 1);
            }
            Intent lastIntent = LocalActivityManager.GetActivity(idList[0])?.Intent;
            if (lastIntent == null)
                return;
            // The root is restarted with its own earlier intent plus SingleTop, so the manager
            // reuses the existing root activity rather than recreating it.
            Window newWindow = LocalActivityManager.StartActivity(idList[0], lastIntent.AddFlags(ActivityFlags.SingleTop));
            if (newWindow == null)
                return;
            SetContentView(newWindow.DecorView);
        }

        /// <summary>
        /// Pops the top child. With only the root left (count 1 gives length 0), the whole group
        /// finishes. Otherwise the top child is animated out, destroyed and removed, and the child
        /// below is shown again; e.g. [A, B] destroys B and shows A.
        /// </summary>
        public override void FinishActivityFromChild(Activity child, int requestCode)
        {
            if ((idList?.Count ?? 0) <= 0)
                return;
            int length = idList.Count - 1;
            if (length < 1)
            {
                Finish();
                return;
            }
            LocalActivityManager.CurrentActivity?.Window?.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.slide_out_right));
            LocalActivityManager.DestroyActivity(idList[length], true);
            idList.RemoveAt(length);
            length--;
            if (idList.Count <= 0)
                return;
            string id = idList[length];
            var lastIntent = LocalActivityManager.GetActivity(id)?.Intent;
            if (lastIntent == null)
                return;
            // The intent is the one this child was started with, so the manager keeps the existing
            // activity and returns its window.
            Window newWindow = LocalActivityManager.StartActivity(id, lastIntent);
            if (newWindow == null)
                return;
            if (newWindow != null)
            {
                newWindow.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.slide_in_left));
            }

            SetContentView(newWindow.DecorView);
        }

        /// <summary>
        /// With more than one child, back pops the top one. At the root, back goes to the enclosing
        /// TabHostForm if that is the parent.
        /// </summary>
        public override void OnBackPressed()
        {
            int count = idList?.Count ?? 0;
            if (count > 1)
            {
                var activity = LocalActivityManager.GetActivity(idList[count - 1]);
                if (activity == null) return;
                FinishActivityFromChild(activity, 0);
            }
            else
            {
                (Parent as TabHostForm)?.OnBackPressed();
            }
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back is swallowed on key down, so default handling never runs there; the pop happens
            // once, on key up.
            if (keyCode == Keycode.Back)
                return true;
            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return base.OnKeyUp(keyCode, e);
        }


        /// <summary>
        /// Request codes that children use when started for a result; OnActivityResult switches on
        /// them.
        /// </summary>
        public const int REQUEST_CODE_PRODUCT_FORM = 1, REQUEST_CODE_PROFILELOGINFORM = 2, REQUESTCODE_ORDERTYPE_ADDRESS_LIST = 3, REQUESTCODE_ORDERTYPE_TERMINAL_LIST = 4;

        /// <summary>
        /// Results arrive at the group and are routed to the child on top of the stack; with an
        /// empty stack they are ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if ((idList?.Count ?? 0) <= 0)
                return;
            switch (requestCode)
            {
                case REQUEST_CODE_PRODUCT_FORM:
                    if (data == null)
                        return;
                    // ProductPageForm sends paramPosition only when the user closed it on a
                    // different page than it opened on. The default -1 marks its absence and
                    // leaves the list where it is.
                    int position = data.GetIntExtra("paramPosition", -1);
                    if (position < 0)
                        return;
                    var activity1 = LocalActivityManager.GetActivity(idList[idList.Count - 1]);
                    if (activity1 == null) return;
                    if (activity1 is GroupListForm currentForm2)
                    {
                        currentForm2?.ScrollToProductPosition(position);
                    }
                    else if (activity1 is ProductListForm form)
                    {
                        form?.ScrollToProductPosition(position);
                    }
                    break;
                case REQUEST_CODE_PROFILELOGINFORM:
                    if (AppConfig.External.OrderSendAuthorizationRequired && !AppSettings.BonusSystem.IsActive)
                        return;
                    var acivity = LocalActivityManager.GetActivity(idList[idList.Count - 1]);
                    if (acivity == null) return;
                    break;
                case REQUESTCODE_ORDERTYPE_ADDRESS_LIST:
                    // Address and terminal picks are applied only when the picker returned Ok with
                    // data, and only a GroupListForm on top receives them.
                    if (resultCode != Result.Ok || data == null)
                        return;
                    var lastActivity = LocalActivityManager.GetActivity(idList[idList.Count - 1]);
                    if (lastActivity == null) return;
                    if (lastActivity is GroupListForm gListForm)
                    {
                        gListForm.AddressListFormCallback(data);
                    }
                    break;
                case REQUESTCODE_ORDERTYPE_TERMINAL_LIST:
                    if (resultCode != Result.Ok || data == null)
                        return;
                    var lastActivity1 = LocalActivityManager.GetActivity(idList[idList.Count - 1]);
                    if (lastActivity1 == null) return;
                    if (lastActivity1 is GroupListForm gListForm1)
                    {
                        gListForm1.TerminalListFormCallback(data);
                    }
                    break;
            }
        }
    }
}
