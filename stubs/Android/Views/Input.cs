// Stand-in for the Android host (Mono.Android): key and touch events, gravity and key codes of Android.Views.
using System;
using Android.Runtime;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags
	{
		Top = 48,
		Bottom = 80,
		Left = 3,
		Right = 5,
		CenterVertical = 16,
		CenterHorizontal = 1,
		Center = 17,
	}

	public enum Keycode
	{
		Back = 4,
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
	}

	/// <summary>
	/// Holds one pointer's action and position; Android's MotionEvent also carries other pointers,
	/// times and raw coordinates.
	/// </summary>
	public sealed class MotionEvent : Java.Lang.Object
	{
		readonly float x;
		readonly float y;

		internal MotionEvent(MotionEventActions action, float x, float y)
		{
			Action = action;
			this.x = x;
			this.y = y;
		}

		public MotionEventActions Action { get; }
		public float GetX() => x;
		public float GetY() => y;
	}
}
