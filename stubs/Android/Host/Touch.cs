// Stand-in for the Android host: the user's finger — a touch goes to the innermost view that takes it, as Android's touch dispatch does.
using Android.Views;
using Android.Widget;

namespace Android.Host
{
	internal static class Touch
	{
		internal sealed class Press
		{
			public View Target;
			public bool ByListener;
			public AdapterView List;
			public int Position;
		}

		static MotionEvent Event(View v, MotionEventActions action) => new MotionEvent(action, v.Width / 2f, v.Height / 2f);

		/// <summary>Finds the view that takes a touch at <paramref name="view"/> and sends it the touch-down.</summary>
		public static Press Down(View view)
		{
			for (View v = view; v != null; v = v.Parent as View)
			{
				if (v.Parent is AdapterView list)
				{
					int position = -1;
					foreach (var row in list.Rows)
					{
						if (row.Value == v)
							position = row.Key;
					}
					if (position >= 0 && !HandlesTouch(v))
						return new Press { Target = v, List = list, Position = position };
				}
				if (v.HasTouchListener && v.Enabled && v.DispatchTouchEvent(Event(v, MotionEventActions.Down)))
					return new Press { Target = v, ByListener = true };
				if (v.Clickable || v.LongClickable || v.HasOnClickListeners)
					return new Press { Target = v };
			}
			return null;
		}

		static bool HandlesTouch(View row)
		{
			return row.HasTouchListener || row.HasOnClickListeners;
		}

		public static string Tap(View view)
		{
			Press press = Down(view);
			if (press == null)
				return "nothing takes a tap on " + view;
			if (press.ByListener)
			{
				press.Target.DispatchTouchEvent(Event(press.Target, MotionEventActions.Up));
				return "touched " + press.Target;
			}
			if (press.List != null)
			{
				press.List.PerformItemClick(press.Target, press.Position, press.List.GetItemIdAtPosition(press.Position));
				return "item " + press.Position + " of " + press.List;
			}
			if (!press.Target.Enabled)
				return press.Target + " is disabled";
			press.Target.PerformClick();
			return "clicked " + press.Target;
		}

		public static string LongUp(Press press)
		{
			if (press == null)
				return "nothing takes a long press";
			if (press.ByListener)
			{
				press.Target.DispatchTouchEvent(Event(press.Target, MotionEventActions.Up));
				return "long-touched " + press.Target;
			}
			if (press.List != null)
			{
				press.List.PerformItemLongClick(press.Target, press.Position, press.List.GetItemIdAtPosition(press.Position));
				return "long item " + press.Position + " of " + press.List;
			}
			if (!press.Target.Enabled)
				return press.Target + " is disabled";
			if (!press.Target.PerformLongClick())
				press.Target.PerformClick();
			return "long-clicked " + press.Target;
		}
	}
}
