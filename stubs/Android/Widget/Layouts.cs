// Stand-in for the Android host (Mono.Android): layout containers of Android.Widget (they keep children and layout params; nothing is drawn).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public Orientation Orientation { get; set; }

		public void SetGravity(GravityFlags gravity)
		{
			// The value is kept as given; Android's setGravity adds Start or Top when the
			// horizontal or vertical part is missing, so Gravity can read back differently there.
			Gravity = gravity;
		}

		public GravityFlags Gravity { get; set; }

		internal override bool StacksVertically => Orientation == Orientation.Vertical;

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => Orientation == Orientation.Horizontal ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
				if (source is LayoutParams l)
				{
					Weight = l.Weight;
					Gravity = l.Gravity;
				}
			}

			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
				if (source is LayoutParams f)
					Gravity = f.Gravity;
			}

			public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
		}
	}

	public enum LayoutRules
	{
		RightOf = 1,
		Below = 3,
		AlignLeft = 5,
		AlignRight = 7,
		AlignBottom = 8,
		AlignParentLeft = 9,
		AlignParentTop = 10,
		AlignParentRight = 11,
		CenterInParent = 13,
		CenterHorizontal = 14,
		CenterVertical = 15,
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

		public new class LayoutParams : MarginLayoutParams
		{
			readonly int[] rules = new int[22];

			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
				if (source is LayoutParams r)
					Array.Copy(r.rules, rules, rules.Length);
			}

			public void AddRule(LayoutRules verb) => rules[(int)verb] = -1;

			public void AddRule(LayoutRules verb, int subject) => rules[(int)verb] = subject;

			public void RemoveRule(LayoutRules verb) => rules[(int)verb] = 0;
		}
	}
}
