// Stand-in for the Android host (Mono.Android): view animations and animators — they reach their end at once (a repeating one repeats while its view is shown).
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Host;
using Android.Runtime;
using Android.Views;

namespace Android.Views.Animations
{
	public enum Dimension
	{
		RelativeToSelf = 1,
	}

	public interface IInterpolator : IJavaObject
	{
	}

	public class LinearInterpolator : Java.Lang.Object, IInterpolator
	{
	}

	public class Animation : Java.Lang.Object
	{
		public const int Infinite = -1;

		IAnimationListener listener;
		int run;

		public long Duration { get; set; }
		public int RepeatCount { get; set; }
		public IInterpolator Interpolator { get; set; }

		public void SetAnimationListener(IAnimationListener listener) => this.listener = listener;

		/// <summary>Started on a view: the start callback on the next frame, then the end at once; a repeating animation repeats each Duration while its view is shown.</summary>
		internal void RunOn(View view)
		{
			int current = ++run;
			AndroidHost.Loop.Post(() =>
			{
				if (current != run || view.Animation != this)
					return;
				listener?.OnAnimationStart(this);
				if (RepeatCount == 0)
					End(view);
				else
					Repeat(view, current, RepeatCount);
			});
		}

		void Repeat(View view, int current, int left)
		{
			AndroidHost.Loop.Post(() =>
			{
				if (current != run || view.Animation != this || !ViewDrawn(view))
					return;
				listener?.OnAnimationRepeat(this);
				if (left == Infinite || left > 1)
					Repeat(view, current, left == Infinite ? Infinite : left - 1);
				else
					End(view);
			}, Math.Max(100, Duration));
		}

		static bool ViewDrawn(View view) => view.IsShown && AndroidHost.IsInShownWindow(view);

		void End(View view)
		{
			listener?.OnAnimationEnd(this);
			if (view.Animation == this)
				view.ClearAnimation();
		}

		public interface IAnimationListener : IJavaObject
		{
			void OnAnimationStart(Animation animation);
			void OnAnimationEnd(Animation animation);
			void OnAnimationRepeat(Animation animation);
		}



	}

	public class RotateAnimation : Animation
	{
		public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
		{
		}
	}

	public class AlphaAnimation : Animation
	{
		public AlphaAnimation(float fromAlpha, float toAlpha)
		{
		}
	}

	public static class AnimationUtils
	{
		/// <summary>An animation resource: its XML is not shipped, so it is a plain animation of no length.</summary>
		public static Animation LoadAnimation(Context context, int id) => new Animation();
	}
}

namespace Android.Animation
{
	public abstract class Animator : Java.Lang.Object
	{
		public virtual Animator SetDuration(long duration) => this;

		public void SetInterpolator(Android.Views.Animations.IInterpolator interpolator)
		{
		}

		public abstract void Start();
	}

	public class ValueAnimator : Animator
	{
		public override void Start()
		{
		}
	}

	/// <summary>Sets the animated property of its target to the last value at once (by the property's setter).</summary>
	public sealed class ObjectAnimator : ValueAnimator
	{
		readonly object target;
		readonly string property;
		readonly object value;

		ObjectAnimator(object target, string property, object value)
		{
			this.target = target;
			this.property = property;
			this.value = value;
		}

		public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) => new ObjectAnimator(target, propertyName, values[values.Length - 1]);

		public static ObjectAnimator OfArgb(Java.Lang.Object target, string propertyName, params int[] values) => new ObjectAnimator(target, propertyName, new Android.Graphics.Color(values[values.Length - 1]));

		public override void Start()
		{
			AndroidHost.Loop.Post(() =>
			{
				string name = char.ToUpperInvariant(property[0]) + property.Substring(1);
				Type type = target.GetType();
				PropertyInfo p = type.GetProperty(name);
				if (p != null && p.CanWrite)
				{
					p.SetValue(target, value);
					return;
				}
				type.GetMethod("Set" + name, new[] { value.GetType() })?.Invoke(target, new[] { value });
			});
		}
	}

	public sealed class AnimatorSet : Animator
	{
		readonly List<Animator> items = new List<Animator>();

		public void PlayTogether(params Animator[] items) => this.items.AddRange(items);

		public override Animator SetDuration(long duration) => this;

		public override void Start()
		{
			foreach (Animator a in items)
				a.Start();
		}
	}
}
