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

		/// <summary>
		/// Every event here sits at the centre of the view, while Android's touch events carry the
		/// finger's own coordinates.
		/// </summary>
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
				if (v.Clickable || v.HasOnClickListeners)
					return new Press { Target = v };
			}
			return null;
		}

		static bool HandlesTouch(View row)
		{
			return row.HasTouchListener || row.HasOnClickListeners;
		}

		public static void Tap(View view) => Up(Down(view), false);

		/// <summary>The finger lifted: the touch listener gets the touch-up, a list row its item (long) click, else the view clicks (a view has no long-click listeners).</summary>
		public static void Up(Press press, bool longPress)
		{
			if (press == null)
				return;
			if (press.ByListener)
				press.Target.DispatchTouchEvent(Event(press.Target, MotionEventActions.Up));
			else if (press.List != null && longPress)
				press.List.PerformItemLongClick(press.Position);
			else if (press.List != null)
				press.List.PerformItemClick(press.Position);
			else if (press.Target.Enabled)
				press.Target.PerformClick();
		}
	}
}
