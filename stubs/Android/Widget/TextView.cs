// Stand-in for the Android host (Mono.Android): TextView and its family — keep text, hint, colours, drawables; typing raises TextChanged.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
	public class TextView : View
	{
		string text = "";
		string hint;
		readonly Drawable[] compound = new Drawable[4];

		public TextView(Context context) : base(context)
		{
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public string Text
		{
			get => text;
			set => SetTextCore(value ?? "");
		}

		/// <summary>Sets the text as the framework does: beforeTextChanged, the new text, onTextChanged, afterTextChanged.</summary>
		void SetTextCore(string value)
		{
			// Only length filters act here; Android runs every filter set with SetFilters on the
			// new text.
			if (filters != null)
			{
				foreach (IInputFilter f in filters)
				{
					if (f is InputFilterLengthFilter length && value.Length > length.Max)
						value = value.Substring(0, length.Max);
				}
			}
			string old = text;
			if (beforeTextChanged == null && textChanged == null)
			{
				text = value;
				return;
			}
			var oldSeq = new Java.Lang.String(old);
			beforeTextChanged?.Invoke(this, new TextChangedEventArgs(oldSeq, 0, old.Length, value.Length));
			text = value;
			var newSeq = new Java.Lang.String(value);
			// No afterTextChanged step is raised here; Android calls it after onTextChanged.
			textChanged?.Invoke(this, new TextChangedEventArgs(newSeq, 0, old.Length, value.Length));
		}

		public string Hint
		{
			get => hint;
			set => hint = value;
		}

		public ColorStateList TextColors { get; private set; } = ColorStateList.ValueOf(Color.Black);

		public void SetTextColor(Color color) => TextColors = ColorStateList.ValueOf(color);

		public void SetTextColor(ColorStateList colors) => TextColors = colors;

		public float TextSize { get; set; } = 14 * DisplayMetrics.Default.ScaledDensity;

		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, DisplayMetrics.Default);

		public Typeface Typeface { get; set; } = Typeface.Default;

		/// <summary>
		/// style is dropped; Android derives a bold or italic face from tf, faking what it lacks.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

		public virtual GravityFlags Gravity { get; set; }

		public TextUtils.TruncateAt Ellipsize { get; set; }

		public int MaxLines { get; private set; } = int.MaxValue;

		public void SetMaxLines(int maxLines) => MaxLines = maxLines;

		/// <summary>
		/// Only the maximum is set; Android's SetLines fixes the minimum too.
		/// </summary>
		public void SetLines(int lines) => MaxLines = lines;

		public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;

		public void SetSingleLine() => SetSingleLine(true);

		public int MaxWidth { get; private set; } = int.MaxValue;

		public void SetMaxWidth(int maxPixels) => MaxWidth = maxPixels;

		public int MinWidth { get; private set; }

		public void SetMinWidth(int minPixels) => MinWidth = minPixels;

		public void SetMinHeight(int minPixels)
		{
		}

		public InputTypes InputType { get; set; }

		public void SetCursorVisible(bool visible)
		{
		}

		IInputFilter[] filters;

		public void SetFilters(IInputFilter[] filters) => this.filters = filters;

		public Drawable[] GetCompoundDrawables() => (Drawable[])compound.Clone();

		public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
		{
			compound[0] = left;
			compound[1] = top;
			compound[2] = right;
			compound[3] = bottom;
		}

		/// <summary>
		/// Start and end go to left and right, with no bounds set; Android sizes each drawable to
		/// its intrinsic size and swaps start and end in right-to-left layouts.
		/// </summary>
		public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) => SetCompoundDrawables(start, top, end, bottom);

		EventHandler<TextChangedEventArgs> beforeTextChanged;
		EventHandler<TextChangedEventArgs> textChanged;

		public event EventHandler<TextChangedEventArgs> BeforeTextChanged
		{
			add => beforeTextChanged += value;
			remove => beforeTextChanged -= value;
		}

		public event EventHandler<TextChangedEventArgs> TextChanged
		{
			add => textChanged += value;
			remove => textChanged -= value;
		}

	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
			Focusable = true;
		}

		public EditText(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }

		public void SetSelection(int index)
		{
			if (index < 0 || index > Text.Length)
				throw new Java.Lang.Exception("setSpan (" + index + " ... " + index + ") ends beyond length " + Text.Length);
			SelectionStart = SelectionEnd = index;
		}

		public void SetSelection(int start, int stop)
		{
			SelectionStart = start;
			SelectionEnd = stop;
		}

		public void SelectAll() => SetSelection(0, Text.Length);

	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
			Clickable = true;
		}

		public Button(Context context, IAttributeSet attrs) : this(context)
		{
		}
	}

	public abstract class CompoundButton : Button
	{
		bool isChecked;

		protected CompoundButton(Context context) : base(context)
		{
		}

		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value)
					return;
				isChecked = value;
			}
		}

		public virtual void Toggle() => Checked = !Checked;

		/// <summary>A tap toggles, then the click listeners run (as Android's CompoundButton.performClick).</summary>
		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}
	}

	public class ToggleButton : CompoundButton
	{
		public ToggleButton(Context context) : base(context)
		{
		}

		public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public string TextOn { get; set; }
		public string TextOff { get; set; }

		/// <summary>As Android's ToggleButton.setChecked: the text shown follows the state (TextOn / TextOff, when set).</summary>
		public override bool Checked
		{
			get => base.Checked;
			set
			{
				base.Checked = value;
				string text = value ? TextOn : TextOff;
				if (text != null)
					Text = text;
			}
		}
	}

}
