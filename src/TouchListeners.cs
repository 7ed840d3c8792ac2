/*
 * Touch helpers for pressed-state feedback. AlphaTouchListener dims a view and ScaleTouchListener
 * shrinks it while pressed; both restore it after a delay and fire their click event only when the
 * finger lifts inside the touched view. ScaleTouchListener also runs a long-press timer on the
 * main looper that, once fired, replaces the click. RotationAnimator spins a view without end and
 * can stop it at a cycle boundary.
 */
using Android.Views;
using Android.Views.Animations;
using System;
using System.Threading.Tasks;

namespace LanviZa
{
    public class AlphaTouchListener : Java.Lang.Object, View.IOnTouchListener 
    {
        /// <summary>
        /// Default delay in milliseconds before the look is restored; clicks fire at 70% of the
        /// current delay.
        /// </summary>
        const int delayDefault = 200;

        private int delayMs = delayDefault;
             
        public int Delay
        {
            set
            {
                delayMs = value;
            }
        }

        private readonly View view;
        private readonly float alphaDown;
        private bool isInside;

        public EventHandler Completed;

        public AlphaTouchListener(View view, int alphaDown = 50)
        {
            this.view = view;
            // The percentage becomes an alpha value: 50 gives 0.5.
            this.alphaDown = alphaDown / 100.0f;
        }

        /// <summary>
        /// Returns true for every event so the listener keeps receiving the gesture through Up.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    view.Alpha = alphaDown;
                    // Whether the finger is inside is taken on Down and updated on each Move,
                    // using coordinates local to the touched view with inclusive edges.
                    isInside = IsInsideView(v, e);
                    break;
                case MotionEventActions.Cancel:
                    // A cancelled gesture restores the alpha but never raises Completed.
                    isInside = false;
                        AnimationAlphaUp();
                    break;
                case MotionEventActions.Move:
                    bool newIsInside = IsInsideView(v, e);
                    if (newIsInside != isInside)
                    {
                        isInside = newIsInside;
                    }
                    break;
                case MotionEventActions.Up:
                    AnimationAlphaUp();
                    if (isInside)
                    {
                        // With the default 200 ms, Completed fires after 140 ms, before the alpha
                        // returns to 1 at 200 ms.
                        OnComplete();
                    }
                    break;

            }
            return true;
        }

        private async void AnimationAlphaUp()
        {
            await Task.Delay(delayMs);
            view.Alpha = 1;
        }

        private async void OnComplete()
        {
            await Task.Delay((int)(delayMs * 0.7f));
            Completed?.Invoke(view, EventArgs.Empty);
        }

        private bool IsInsideView(View v, MotionEvent e)
        {
            float x = e.GetX();
            float y = e.GetY();
            return x >= 0 && x <= v.Width && y >= 0 && y <= v.Height;
        }
    }

    public class ScaleTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        const int delayDefault = 200;

        private int delayMs = delayDefault;

        public int Delay
        {
            set
            {
                delayMs = value;
            }
        }

        private readonly View view;
        /// <summary>
        /// Scale percentage passed to Util.AnimationScale while pressed; 100 is passed to restore.
        /// </summary>
        private readonly int scaleDown;
        private bool isInside = false;
        private bool isLongClick = false;
        private Android.OS.Handler handler;
        private Action longClickAction;

        public EventHandler OnClick;
        public EventHandler OnLongClick;

        public ScaleTouchListener(View view, int scaleDown = 90)
        {
            this.view = view;
            this.scaleDown = scaleDown;
            // Bound to the main looper so the long-press callback runs on the UI thread.
            handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    Util.AnimationScale(view, scaleDown);
                    isInside = IsInsideView(v, e);
                    // Each Down starts a fresh long-press timer and resets isLongClick.
                    StartLongClickCheck();
                    break;
                case MotionEventActions.Cancel:
                    isInside = false;
                    AnimationScaleUp();
                    // Both Cancel and Up drop a pending long-press callback, so a release before
                    // the timeout stops it from firing.
                    handler.RemoveCallbacks(longClickAction);
                    break;
                case MotionEventActions.Move:
                    bool newIsInside = IsInsideView(v, e);
                    if (newIsInside != isInside)
                    {
                        isInside = newIsInside;
                    }
                    break;
                case MotionEventActions.Up:
                    handler.RemoveCallbacks(longClickAction);
                    // After a long press the callback has already restored the scale, so Up only
                    // clears the flag and raises no click.
                    if (isLongClick)
                    {
                        isLongClick = false;
                    }
                    else
                    {
                        AnimationScaleUp();
                        if (isInside)
                        {
                            Click();
                        }
                    }
                    break;
            }
            return true;
        }

        private void StartLongClickCheck()
        {
            isLongClick = false;

            longClickAction = () =>
            {
                isLongClick = true;

                OnLongClick?.Invoke(view, EventArgs.Empty);
                AnimationScaleUp();
            };
            // The callback fires only if the finger stays down for the system long-press timeout.
            handler.PostDelayed(longClickAction, ViewConfiguration.LongPressTimeout);
        }

        private async void AnimationScaleUp()
        {
            await Task.Delay(delayMs);
            Util.AnimationScale(view, 100);
        }

        private async void Click()
        {
            await Task.Delay((int)(delayMs * 0.7f));
            OnClick?.Invoke(view, EventArgs.Empty);
        }

        private bool IsInsideView(View v, MotionEvent e)
        {
            float x = e.GetX();
            float y = e.GetY();
            return  x >= 0 && x <= v.Width && y >= 0 && y <= v.Height;
        }
    }

    public class RotationAnimator
    {
        private readonly View view;
        private RotateAnimation rotateAnimation;
        private TaskCompletionSource<bool> cycleCompletionSource;

        public RotationAnimator(View view)
        {
            this.view = view;
            InitializeAnimation();
        }

        private void InitializeAnimation()
        {
            // One full turn about the view's centre per second at constant speed, repeating
            // without end.
            rotateAnimation = new RotateAnimation(0, 360, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f)
            {
                Duration = 1000,
                Interpolator = new LinearInterpolator(),
                RepeatCount = Animation.Infinite
            };
            rotateAnimation.SetAnimationListener(new AnimationListener(this));
        }

        public void StartAnimation()
        {
            // A new completion source per start; each repeat completes it and puts a new one in
            // its place.
            cycleCompletionSource = new TaskCompletionSource<bool>();
            view.StartAnimation(rotateAnimation);
        }

        public async Task StopAnimationAsync()
        {
            // Stop waits for the next cycle boundary, but no longer than one duration of 1000 ms.
            // Without a prior StartAnimation the source is null and the animation is cleared at
            // once.
            if (cycleCompletionSource != null)
            {
                // Ждем завершения последнего цикла
                await Task.WhenAny(cycleCompletionSource.Task, Task.Delay(TimeSpan.FromMilliseconds(rotateAnimation.Duration)));
                cycleCompletionSource = null;
            }
            view.ClearAnimation();
        }

        private void OnCycleCompleted()
        {
            // Completing and then replacing the source means a later StopAnimationAsync waits for
            // the next boundary instead of finding an already finished task.
            cycleCompletionSource.TrySetResult(true);

            cycleCompletionSource = new TaskCompletionSource<bool>();
        }

        private class AnimationListener : Java.Lang.Object, Animation.IAnimationListener
        {
            private readonly RotationAnimator animator;

            public AnimationListener(RotationAnimator animator)
            {
                this.animator = animator;
            }

            public void OnAnimationStart(Animation animation)
            {
            }

            public void OnAnimationEnd(Animation animation)
            {
            }

            /// <summary>
            /// Only repeats are handled; each one marks the end of a full turn.
            /// </summary>
            public void OnAnimationRepeat(Animation animation)
            {
                animator.OnCycleCompleted();
            }
        }
    }
}
