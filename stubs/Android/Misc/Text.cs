// Stand-in for the Android host (Mono.Android): Android.Text — text-change event args, input types, filters.
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Lang;

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(ICharSequence text, int start, int beforeCount, int afterCount)
		{
			Text = text?.ToString() ?? "";
			Start = start;
			BeforeCount = beforeCount;
			AfterCount = afterCount;
		}

		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	[Flags]
	public enum InputTypes
	{
		ClassNumber = 2,
		NumberFlagDecimal = 8192,
	}

	public interface IInputFilter : IJavaObject
	{
	}

	/// <summary>A maximum length for typed text (kept; the host types whole texts).</summary>
	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		/// <summary>
		/// Nothing is cut to Max here, unlike Android's LengthFilter, which trims input longer than
		/// Max.
		/// </summary>
		public InputFilterLengthFilter(int max)
		{
			Max = max;
		}

		public int Max { get; }
	}

	public static class TextUtils
	{
		public enum TruncateAt
		{
			Middle,
			End,
		}
	}
}
