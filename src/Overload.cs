/*
 * Extension helpers that wrap single Android view and activity calls: visibility, text, colour,
 * images, tags, focus, the status bar and raising the basket-change event. Most are one-line
 * pass-throughs. The status bar colour, the animated background, corner clipping and the tab host
 * lookup add a little logic of their own.
 */
using System.Collections.Generic;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace LanviZa
{
	/// <summary>
	/// Короткие операции над представлениями и формами (почти все - методы расширения).
	/// </summary>
	public static class Overload
	{
		#region Видимость, текст

		/// <summary>Показать или скрыть (isGone: скрыть совсем, иначе оставить место).</summary>
		public static void SetVisible(this View view, bool isVisible = true, bool isGone = true)
		{
			// Visible when isVisible; otherwise Gone removes the view from layout and Invisible
			// keeps its space.
			view.Visibility = isVisible ? ViewStates.Visible : (isGone ? ViewStates.Gone : ViewStates.Invisible);
		}

		public static void SetHidden(this View view, bool isGone = true) => SetVisible(view, false, isGone);

		/// <summary>
		/// A null view counts as not visible, and Invisible and Gone both count as hidden.
		/// </summary>
		public static bool IsVisible(this View view) => view != null && view.Visibility == ViewStates.Visible;

		/// <summary>
		/// Non-extension form of IsVisible with the same null handling.
		/// </summary>
		public static bool GetVisible(View view) => IsVisible(view);

		public static void SetText(this TextView view, string text) => view.Text = text;

		public static string GetText(this TextView view) => view.Text;

		public static void SetHint(this TextView view, string hint) => view.Hint = hint;

		public static void EllipsizedText(this TextView view, string text)
		{
			view.Ellipsize = TextUtils.TruncateAt.End;
			view.Text = text;
		}

		#endregion

		#region Цвет, изображение, форма

		/// <summary>Окрасить изображение цветом.</summary>
		public static void SetColor(this ImageView view, Color color) => view.SetColorFilter(color);

		/// <summary>
		/// A null drawable is ignored because the call is conditional.
		/// </summary>
		public static void SetColor(Drawable drawable, Color color) => drawable?.SetTint(color);

		public static void SetBGColor(this View view, Color color) => view.SetBackgroundColor(color);

		public static void SetBackgroundColorWithAnimation(this View view, Color color, int duration)
		{
			// Animates from the current colour only when the background is a plain ColorDrawable;
			// any other background, or none, starts from transparent.
			Color colorFrom = (view.Background as ColorDrawable)?.Color ?? Color.Transparent;
			// OfArgb interpolates each ARGB channel and drives the view's backgroundColor property
			// through its setter.
			ObjectAnimator animator = ObjectAnimator.OfArgb(view, "backgroundColor", colorFrom, color);
			animator.SetDuration(duration);
			animator.Start();
		}

		public static void SetImage(this ImageView view, int resId) => view.SetImageResource(resId);

		public static void SetImage(this ImageView view, Bitmap bitmap) => view.SetImageBitmap(bitmap);

		public static void ClearImage(this ImageView view) => view.SetImageDrawable(null);

		public static void SetCornerRadius(View view, float radius)
		{
			view.OutlineProvider = new RoundedOutlineProvider(radius);
			// Without clipping, the outline would only shape the shadow; with clipping, the
			// content is cut to the rounded outline.
			view.ClipToOutline = true;
		}

		/// <summary>Вращение изображения-индикатора загрузки.</summary>
		public static void StartProgressBar(this ImageView view) => view.AnimationRotateStart();

		public static void StopProgressBar(this ImageView view) => view.AnimationRotateStop();

		#endregion

		#region Идентификатор, фокус, доступность

		/// <summary>Сохранить на представлении значение (строкой) для последующего чтения GetIdentity.</summary>
		public static void SetIdentity(this View view, object value) => view.Tag = value?.ToString();

		public static string GetIdentity(this View view) => view.Tag?.ToString();

		public static void SetFocus(this View view) => view.RequestFocus();

		public static bool IsFocused(EditText view) => view.IsFocused;

		public static void SetEnabled(this View view, bool isEnabled) => view.Enabled = isEnabled;

		public static bool IsEnabled(this View view) => view.Enabled;

		#endregion

		#region Форма

		/// <summary>Цвет строки состояния; текст строки темный на светлом цвете.</summary>
		public static void SetStatusBarColor(this Activity activity, Color color)
		{
			activity.Window.SetStatusBarColor(color);
			int flags = (int)activity.Window.DecorView.SystemUiVisibility;
			// Sets the light-status-bar flag when Util.IsLight reports a light colour, so the
			// system draws dark icons, and clears it otherwise; other flags are left untouched.
			flags = Util.IsLight(color) ? flags | (int)SystemUiFlags.LightStatusBar : flags & ~(int)SystemUiFlags.LightStatusBar;
			activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
		}

		public static int GetStatusBarHeight(Activity activity)
		{
			int resourceId = activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
			// GetIdentifier returns 0 when the resource is not found, so the height falls back to
			// 0.
			return resourceId > 0 ? activity.Resources.GetDimensionPixelSize(resourceId) : 0;
		}

		/// <summary>Форма с вкладками, в которой открыта форма (null - открыта не во вкладке).</summary>
		public static TabHostForm TabHostActivity(Activity activity)
		{
			// Walks up the Parent chain until it finds a TabHostForm or the chain ends.
			while (activity != null && !(activity is TabHostForm))
			{
				activity = activity.Parent;
			}
			return activity as TabHostForm;
		}

		/// <summary>
		/// Forwards to AppDelegate.Sender; when Sender is null, nothing is raised.
		/// </summary>
		public static void RaiseEventChangeBasket(Context context, List<Basket> list = null, bool isUpdateOnlyFooter = false) => AppDelegate.Sender?.RaiseEventChangeBasket(list, isUpdateOnlyFooter);

		public static void RaiseEventChangeBasket(Context context, bool isUpdateOnlyFooter) => AppDelegate.Sender?.RaiseEventChangeBasket(null, isUpdateOnlyFooter);

		#endregion
	}
}
