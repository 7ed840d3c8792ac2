// Stand-in for the Android host (Mono.Android): TimePicker and DatePicker keep the chosen time/date.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
	public class TimePicker : FrameLayout
	{
		/// <summary>
		/// Both start at 0 here; Android's TimePicker starts at the current time.
		/// </summary>
		int hour;
		int minute;

		public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public Java.Lang.Integer CurrentHour
		{
			get => Java.Lang.Integer.ValueOf(hour);
			set => SetTime(value.IntValue(), minute);
		}

		public Java.Lang.Integer CurrentMinute
		{
			get => Java.Lang.Integer.ValueOf(minute);
			set => SetTime(hour, value.IntValue());
		}

		bool is24HourView;

		public void SetIs24HourView(Java.Lang.Boolean is24HourView) => this.is24HourView = is24HourView.BooleanValue();

		void SetTime(int h, int m)
		{
			hour = h;
			minute = m;
		}

		public interface IOnTimeChangedListener : IJavaObject
		{
			void OnTimeChanged(TimePicker view, int hourOfDay, int minute);
		}
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		DateTime date = DateTime.Today;

		/// <summary>The chosen date, kept within MinDate..MaxDate (milliseconds since 1970, as Android keeps them).</summary>
		public DateTime DateTime
		{
			get => date;
			set => date = Clamp(value.Date);
		}

		/// <summary>
		/// Unset bounds mean no limit here; Android defaults to 1 January 1900 through 31 December
		/// 2100.
		/// </summary>
		public long MinDate { get; set; } = long.MinValue;

		public long MaxDate { get; set; } = long.MaxValue;

		DateTime Clamp(DateTime d)
		{
			var epoch = new DateTime(1970, 1, 1);
			if (MinDate != long.MinValue && d < epoch.AddMilliseconds(MinDate).Date)
				return epoch.AddMilliseconds(MinDate).Date;
			if (MaxDate != long.MaxValue && d > epoch.AddMilliseconds(MaxDate).Date)
				return epoch.AddMilliseconds(MaxDate).Date;
			return d;
		}
	}
}
