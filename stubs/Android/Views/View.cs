// Stand-in for the Android host (Mono.Android): Android.Views.View — keeps what is set, raises its events when the host acts on it; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public interface IViewParent : IJavaObject
	{
		IViewParent Parent { get; }
		void RequestLayout();
	}

	public partial class View : Java.Lang.Object
	{
		Context context;
		ViewStates visibility = ViewStates.Visible;
		Drawable background;
		Java.Lang.Object tag;
		Action<View> clickAction;
		IOnTouchListener touchListener;
		ViewGroup.LayoutParams layoutParams;

		public View(Context context)
		{
			this.context = context;
		}

		/// <summary>
		/// The attribute set is ignored, unlike Android, where the constructor applies the styled
		/// attributes it holds.
		/// </summary>
		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
		{
		}

		public Context Context => context;

		public virtual int Id { get; set; } = -1;

		public IViewParent Parent { get; internal set; }

		public virtual ViewStates Visibility
		{
			get => visibility;
			set => visibility = value;
		}

		public bool IsShown
		{
			get
			{
				for (View v = this; v != null; v = v.Parent as View)
				{
					if (v.Visibility != ViewStates.Visible)
						return false;
				}
				return true;
			}
		}

		public virtual bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public bool Focusable { get; set; }
		public virtual bool Selected { get; set; }
		public bool ClipToOutline { get; set; }
		public ViewOutlineProvider OutlineProvider { get; set; }
		public float Alpha { get; set; } = 1f;
		public float Elevation { get; set; }
		public float TranslationY { get; set; }
		public float ScaleX { get; set; } = 1f;
		public float ScaleY { get; set; } = 1f;
		public void SetY(float y) => TranslationY = y - Top;
		public virtual StatusBarVisibility SystemUiVisibility { get; set; }

		public Java.Lang.Object Tag
		{
			get => tag;
			set => tag = value;
		}

		// Layout

		public virtual ViewGroup.LayoutParams LayoutParameters
		{
			get => layoutParams;
			set
			{
				layoutParams = value;
				RequestLayout();
			}
		}

		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }

		public virtual void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }

		internal void SetScroll(int x, int y)
		{
			ScrollX = x;
			ScrollY = y;
		}

		internal void OnScrollChangedInternal(int l, int t, int oldl, int oldt)
		{
			OnScrollChanged(l, t, oldl, oldt);
		}

		protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
		}

		public sealed class ScrollChangeEventArgs : EventArgs
		{
		}

		public virtual void RequestLayout()
		{
			AndroidHost.ScheduleLayout(this);
		}

		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		/// <summary>Sizes: a given exact size, else the layout parameters' pixels, else a full-width row of 48dp (nothing is drawn).</summary>
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// The minimum width and height kept by SetMinimumWidth and SetMinimumHeight play no
			// part in measuring here, unlike Android, where they set the suggested minimum size.
			SetMeasuredDimension(Resolve(widthMeasureSpec, LayoutParameters?.Width ?? -1, DisplayMetrics.Default.WidthPixels), Resolve(heightMeasureSpec, LayoutParameters?.Height ?? -2, (int)(48 * DisplayMetrics.Default.Density)));
		}

		static int Resolve(int spec, int wanted, int fallback)
		{
			int size = MeasureSpec.GetSize(spec);
			switch (MeasureSpec.GetMode(spec))
			{
				case MeasureSpecMode.Exactly:
					return size;
				case MeasureSpecMode.AtMost:
					return wanted >= 0 ? Math.Min(wanted, size) : Math.Min(fallback, size);
				default:
					return wanted >= 0 ? wanted : fallback;
			}
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		public void Layout(int l, int t, int r, int b)
		{
			bool changed = l != Left || t != Top || r != Right || b != Bottom;
			int ol = Left, ot = Top, or = Right, ob = Bottom;
			Left = l;
			Top = t;
			Right = r;
			Bottom = b;
			OnLayout(changed, l, t, r, b);
			if (changed)
			{
				foreach (IOnLayoutChangeListener listener in layoutListeners.ToArray())
					listener.OnLayoutChange(this, l, t, r, b, ol, ot, or, ob);
			}
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
		}

		/// <summary>The host's layout pass: measures at the phone's size and places the view at the origin.</summary>
		internal virtual void PerformLayoutPass(int width, int height)
		{
			Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
			Layout(Left, Top, Left + MeasuredWidth, Top + MeasuredHeight);
		}

		// Background and colours

		public Drawable Background
		{
			get => background;
			set => background = value;
		}

		public virtual void SetBackgroundColor(Color color)
		{
			background = new ColorDrawable(color);
		}

		public void SetBackgroundResource(int resid)
		{
			background = resid == 0 ? null : Drawable.FromResource(resid);
		}

		public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;

		int minimumWidth;
		int minimumHeight;

		public void SetMinimumWidth(int minWidth) => minimumWidth = minWidth;

		public void SetMinimumHeight(int minHeight) => minimumHeight = minHeight;

		public bool HorizontalScrollBarEnabled { get; set; }

		public bool VerticalScrollBarEnabled { get; set; }

		/// <summary>Moves the view to the end of its parent's children (drawn last, on top).</summary>
		public void BringToFront()
		{
			if (Parent is ViewGroup parent)
				parent.MoveToEnd(this);
		}

		static int nextGeneratedId = 1;

		/// <summary>
		/// The first id handed out here is 2, since the counter starts at 1 and is incremented
		/// before it is returned; Android returns 1 first.
		/// </summary>
		public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref nextGeneratedId);

		public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

		// Finding views

		public View FindViewById(int id) => FindViewTraversal(id);

		public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);

		internal virtual View FindViewTraversal(int id) => id == Id && id != -1 ? this : null;

		public View FindViewWithTag(Java.Lang.Object tag) => FindViewWithTagTraversal(tag);

		internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => tag != null && tag.Equals(this.tag) ? this : null;

		/// <summary>The focused view within this view (itself or a descendant), else null.</summary>
		public View FindFocus()
		{
			for (View f = AndroidHost.FocusedView; f != null; f = f.Parent as View)
			{
				if (f == this)
					return AndroidHost.FocusedView;
			}
			return null;
		}

		/// <summary>
		/// Each view gets its own token, and it exists even before the view is attached, unlike
		/// Android, where views share their window's token and get null while detached.
		/// </summary>
		readonly Android.OS.IBinder windowToken = new Android.OS.Binder();

		public Android.OS.IBinder WindowToken => windowToken;

		public View RootView
		{
			get
			{
				View v = this;
				while (v.Parent is View p)
					v = p;
				return v;
			}
		}

		// Focus

		public bool IsFocused => AndroidHost.FocusedView == this;

		public virtual bool HasFocus => IsFocused;

		public bool RequestFocus()
		{
			// The Focusable flag and the visibility of ancestors are not checked here, unlike
			// Android, which refuses focus to a view that is not focusable.
			if (!Enabled || Visibility != ViewStates.Visible)
				return false;
			View old = AndroidHost.FocusedView;
			if (old == this)
				return true;
			AndroidHost.FocusedView = this;
			old?.OnFocusChanged(false);
			OnFocusChanged(true);
			return true;
		}

		public void ClearFocus()
		{
			if (AndroidHost.FocusedView == this)
			{
				AndroidHost.FocusedView = null;
				OnFocusChanged(false);
			}
		}

		void OnFocusChanged(bool hasFocus)
		{
			focusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
		}

		// Listeners and events: as Xamarin's events, subscribing to Click sets the view's listener (replacing one the framework set)

		public interface IOnTouchListener : IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public interface IOnLayoutChangeListener : IJavaObject
		{
			void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom);
		}

		EventHandler click;
		EventHandler<FocusChangeEventArgs> focusChange;
		readonly List<IOnLayoutChangeListener> layoutListeners = new List<IOnLayoutChangeListener>();

		/// <summary>The framework's own click action (a tab indicator selects its tab); the app's Click handlers replace it.</summary>
		internal void SetClickAction(Action<View> action)
		{
			clickAction = action;
			Clickable = true;
		}

		public event EventHandler Click
		{
			add
			{
				click += value;
				clickAction = v => click?.Invoke(v, EventArgs.Empty);
				Clickable = true;
			}
			remove => click -= value;
		}

		public event EventHandler<FocusChangeEventArgs> FocusChange
		{
			add => focusChange += value;
			remove => focusChange -= value;
		}

		public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

		public void AddOnLayoutChangeListener(IOnLayoutChangeListener l) => layoutListeners.Add(l);

		internal bool HasOnClickListeners => clickAction != null;

		internal bool HasTouchListener => touchListener != null;

		public virtual bool PerformClick()
		{
			if (clickAction == null)
				return false;
			clickAction(this);
			return true;
		}

		/// <summary>The host's touch: the touch listener first, then the view's own handling.</summary>
		internal bool DispatchTouchEvent(MotionEvent e)
		{
			if (touchListener != null && Enabled && touchListener.OnTouch(this, e))
				return true;
			return OnTouchEvent(e);
		}

		/// <summary>
		/// The default gives false for every event, so a touch never triggers a click here, unlike
		/// Android, where a clickable view performs its click when the touch ends.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent e) => false;

		public sealed class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; }
		}

		// Posting to the main thread

		public bool Post(Action action)
		{
			AndroidHost.Loop.Post(action, 0, this, action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			AndroidHost.Loop.Post(action, delayMillis, this, action);
			return true;
		}

		// Animations end at once

		public Android.Views.Animations.Animation Animation { get; private set; }

		public void StartAnimation(Android.Views.Animations.Animation animation)
		{
			Animation = animation;
			animation?.RunOn(this);
		}

		public void ClearAnimation()
		{
			Animation = null;
		}

		public class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
			public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
		}

		public override string ToString() => GetType().Name + (Id != -1 ? "#" + ResourceMap.IdName(Id) : "");
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 0x40000000,
		AtMost = unchecked((int)0x80000000),
	}

	/// <summary>
	/// This enum has no members, unlike the Xamarin enum, which names Visible and Hidden.
	/// </summary>
	[Flags]
	public enum StatusBarVisibility
	{
	}

	[Flags]
	public enum SystemUiFlags
	{
		Fullscreen = 4,
		LightNavigationBar = 16,
		LayoutStable = 256,
		LightStatusBar = 8192,
	}

	public class ViewOutlineProvider : Java.Lang.Object
	{
		public virtual void GetOutline(View view, Outline outline)
		{
		}
	}

}
