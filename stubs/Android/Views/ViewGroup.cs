// Stand-in for the Android host (Mono.Android): Android.Views.ViewGroup — keeps its children and their layout parameters.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum DescendantFocusability
	{
		BeforeDescendants = 0x20000,
		BlockDescendants = 0x60000,
	}

	public partial class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public int ChildCount => children.Count;

		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		public virtual void AddView(View child) => AddView(child, -1);

		public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());

		public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			if (child == null)
				throw new ArgumentNullException(nameof(child));
			if (child.Parent != null)
				throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
			// A null params argument leaves the child with null LayoutParameters here, because
			// GenerateLayoutParams hands the null back; Android throws on null layout params.
			child.LayoutParameters = CheckLayoutParams(@params) ? @params : GenerateLayoutParams(@params);
			if (index < 0 || index > children.Count)
				children.Add(child);
			else
				children.Insert(index, child);
			child.Parent = this;
			RequestLayout();
		}

		public virtual void RemoveView(View view)
		{
			if (view != null && children.Remove(view))
				Detach(view);
		}

		public virtual void RemoveViewAt(int index)
		{
			View view = children[index];
			children.RemoveAt(index);
			Detach(view);
		}

		public virtual void RemoveAllViews()
		{
			foreach (View view in children.ToArray())
				RemoveView(view);
		}

		void Detach(View view)
		{
			view.Parent = null;
			if (Android.Host.AndroidHost.FocusedView is View focused && IsDescendant(view, focused))
				Android.Host.AndroidHost.FocusedView = null;
			RequestLayout();
		}

		static bool IsDescendant(View ancestor, View v)
		{
			for (; v != null; v = v.Parent as View)
			{
				if (v == ancestor)
					return true;
			}
			return false;
		}

		public override bool HasFocus => IsFocused || (Android.Host.AndroidHost.FocusedView is View f && f != this && IsDescendant(this, f));

		internal void MoveToEnd(View child)
		{
			if (children.Remove(child))
			{
				children.Add(child);
				RequestLayout();
			}
		}

		public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;

		internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
		{
			View found = base.FindViewWithTagTraversal(tag);
			for (int i = 0; found == null && i < children.Count; i++)
				found = children[i].FindViewWithTagTraversal(tag);
			return found;
		}

		internal override View FindViewTraversal(int id)
		{
			if (id == Id && id != -1)
				return this;
			foreach (View child in children)
			{
				View found = child.FindViewTraversal(id);
				if (found != null)
					return found;
			}
			return null;
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

		protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

		protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;

		protected virtual bool CheckLayoutParams(LayoutParams p) => p != null;

		/// <summary>Layout params for a child inflated from XML with the given width and height.</summary>
		internal virtual LayoutParams GenerateInflatedLayoutParams(int width, int height)
		{
			LayoutParams lp = GenerateDefaultLayoutParams();
			lp.Width = width;
			lp.Height = height;
			return lp;
		}

		/// <summary>Children are measured at the group's width; the group is as tall as its tallest child (LinearLayout stacks them).</summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified ? Android.Util.DisplayMetrics.Default.WidthPixels : MeasureSpec.GetSize(widthMeasureSpec);
			int height = 0;
			foreach (View child in children)
			{
				if (child.Visibility == ViewStates.Gone)
					continue;
				child.Measure(MeasureSpec.MakeMeasureSpec(Math.Max(0, width - PaddingLeft - PaddingRight), MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
				height = StacksVertically ? height + child.MeasuredHeight : Math.Max(height, child.MeasuredHeight);
			}
			height += PaddingTop + PaddingBottom;
			if (LayoutParameters != null && LayoutParameters.Height >= 0)
				height = LayoutParameters.Height;
			if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Exactly)
				height = MeasureSpec.GetSize(heightMeasureSpec);
			SetMeasuredDimension(width, height);
		}

		internal virtual bool StacksVertically => false;

		/// <summary>
		/// Children are placed one under another (or all at the top left) at their measured sizes,
		/// with margins and gravity ignored; in Android, ViewGroup.onLayout is abstract and each
		/// layout class places its own children.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int top = PaddingTop;
			foreach (View child in children)
			{
				if (child.Visibility == ViewStates.Gone)
					continue;
				child.Layout(PaddingLeft, top, PaddingLeft + child.MeasuredWidth, top + child.MeasuredHeight);
				if (StacksVertically)
					top += child.MeasuredHeight;
			}
		}

		public partial class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public LayoutParams(LayoutParams source)
			{
				Width = source.Width;
				Height = source.Height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public partial class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public MarginLayoutParams(LayoutParams source) : base(source)
			{
				if (source is MarginLayoutParams m)
					SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}
}
