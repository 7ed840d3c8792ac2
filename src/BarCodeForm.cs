/*
 * Shows the user's bonus card as a QR or Code 128 image and lets them open an order by entering or
 * scanning a short code of the form "1234-5678". OnCreate binds views and handlers, then
 * OnCreateView fills texts and either draws the stored card track or fetches one from the server
 * first via UpdateCardNumber. ShowBarCode renders the image off the UI thread through
 * GetBarcodeAsync and BarcodeInitAsync and tags the view with the track it shows. Order codes come
 * from the two four-character fields e1 and e2 or from the camera, and all paths end in
 * CheckinOrder. The static self points to the live form from the end of OnCreate until it closes.
 */
using Android.App;
using static LanviZa.ApiDeliveryWorker;
using ZXing;
using ZXing.Mobile;
using System;
using System.Threading.Tasks;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Java.IO;
using ZXing.Common;
using ZXing.Rendering;
using Android.Views.Animations;
using Android.Content;
using Android.Media;
using LanviZa;

namespace LanviZa
{
	/// <summary>
	/// Locked to portrait; the barcode image sizes below are derived from the screen width in this
	/// orientation.
	/// </summary>
	[Activity(Label = "", ScreenOrientation = ScreenOrientation.Portrait)]
	public class BarCodeForm : Activity, View.IOnTouchListener
	{
		private ImageButton btnClose = null;
		private Button btnRefresh = null;
		private Button btnCheckinOrder = null;

		private ImageView imgCaptionBG = null;
		private ImageView imgBarCode = null;
		private ImageView imgCode128 = null;
		private ImageView imgQR = null;
		private TextView lblTitle = null;
		private TextView lblDescription = null;
		private TextView lblBarCode = null;
		private TextView lblCheckinOrder = null;
		private TextView lblDivider = null;
		private ImageView pbBusy = null;
		private RelativeLayout vBusy = null;
		private RelativeLayout rlClient = null;
		private RelativeLayout rlCaption = null;
		private RelativeLayout svBaseContent = null;
		private LinearLayout vCheckinOrder = null;
		private LinearLayout vMain = null;
		private LinearLayout vBarcodeCard = null;
		private EditText e1 = null;
		private EditText e2 = null;
		private ImageButton btnClear = null;
		private ImageButton btnCamera = null;
		private ScrollView svBase = null;

		private ConfigExternal configExternal = null;
		/// <summary>
		/// Created once per form instance and reused by every refresh, so repeated card-creation
		/// requests from one open form share the same key.
		/// </summary>
		private Guid idempotenceKey = Guid.NewGuid();
		/// <summary>
		/// Assigned only after OnCreateView finishes and cleared on back or close, so it is null
		/// while the first load is still running.
		/// </summary>
		public static BarCodeForm self = null;

		private float viewWidth = 0;
		/// <summary>
		/// Raised while camera results are written into e1 and e2 so the TextChanged handlers skip
		/// their auto-focus and auto-submit logic.
		/// </summary>
		private bool shortCodeIsCamera = false;

		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.barcode_form);

			// The light flags switch system bar icons to dark so they stay readable on light bar
			// colours.
			if (Util.IsLight(AppColor.StatusBarBG))
			{
				int statusBarColorLight = (int)Window.DecorView.SystemUiVisibility;
				statusBarColorLight |= (int)SystemUiFlags.LightStatusBar;
				Window.DecorView.SystemUiVisibility = (StatusBarVisibility)statusBarColorLight;
			}
			// The light navigation bar flag is only applied from API 27.
			if ((int)Build.VERSION.SdkInt >= 27 && Util.IsLight(AppColor.ListItemBottomPanelBG))
			{
				int navigationColorLight = (int)Window.DecorView.SystemUiVisibility;
				navigationColorLight |= (int)SystemUiFlags.LightNavigationBar;
				Window.DecorView.SystemUiVisibility = (StatusBarVisibility)navigationColorLight;
			}

			Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
			Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);

			Util.UtilContext = this;
			rlClient = FindViewById<RelativeLayout>(Resource.Id.client);
			rlCaption = FindViewById<RelativeLayout>(Resource.Id.caption);
			vMain = FindViewById<LinearLayout>(Resource.Id.main);
			vBusy = FindViewById<RelativeLayout>(Resource.Id.busy);
			btnClose = FindViewById<ImageButton>(Resource.Id.close);
			lblTitle = FindViewById<TextView>(Resource.Id.titleCaption);
			imgCaptionBG = FindViewById<ImageView>(Resource.Id.panelCaption);
			lblDescription = FindViewById<TextView>(Resource.Id.description);
			imgCode128 = FindViewById<ImageView>(Resource.Id.code128);
			imgQR = FindViewById<ImageView>(Resource.Id.qr);
			lblBarCode = FindViewById<TextView>(Resource.Id.barcode);
			btnRefresh = FindViewById<Button>(Resource.Id.refresh);
			pbBusy = FindViewById<ImageView>(Resource.Id.pb);
			vBarcodeCard = FindViewById<LinearLayout>(Resource.Id.barcodeCard);
			lblDivider = FindViewById<TextView>(Resource.Id.divider);
			vCheckinOrder = FindViewById<LinearLayout>(Resource.Id.checkinOrdder);
			lblCheckinOrder = FindViewById<TextView>(Resource.Id.checkinOrderTitle);
			btnCheckinOrder = FindViewById<Button>(Resource.Id.checkinOrderButton);
			e1 = FindViewById<EditText>(Resource.Id.e1);
			e2 = FindViewById<EditText>(Resource.Id.e2);
			btnClear = FindViewById<ImageButton>(Resource.Id.shortCodeClear);
			btnCamera = FindViewById<ImageButton>(Resource.Id.camera);
			svBase = FindViewById<ScrollView>(Resource.Id.svBase);
			svBaseContent = FindViewById<RelativeLayout>(Resource.Id.svBaseContent);

			Overload.SetColor(pbBusy, AppColor.FormText);

			// Each handler is removed before it is added so a repeated OnCreate on the same
			// instance cannot attach it twice.
			svBaseContent.Click -= BaseContent_Click;
			svBaseContent.Click += BaseContent_Click;

			btnClose.Click -= BtnClose_Click;
			btnClose.Click += BtnClose_Click;
			btnRefresh.Click -= BtnRefresh_Click;
			btnRefresh.Click += BtnRefresh_Click;
			btnCheckinOrder.Click -= btnCheckinOrder_Click;
			btnCheckinOrder.Click += btnCheckinOrder_Click;
			e1.TextChanged -= E1_TextChanged;
			e1.TextChanged += E1_TextChanged;
			e2.TextChanged -= E2_TextChanged;
			e2.TextChanged += E2_TextChanged;
			e1.FocusChange -= E_FocusChange;
			e1.FocusChange += E_FocusChange;
			e2.FocusChange -= E_FocusChange;
			e2.FocusChange += E_FocusChange;
			btnClear.Click -= BtnClear_Click;
			btnClear.Click += BtnClear_Click;
			btnClear.SetOnTouchListener(this);
			Overload.SetHidden(btnClear, !false);
			btnCamera.Click -= btnCamera_Click;
			btnCamera.Click += btnCamera_Click;
			btnCamera.SetOnTouchListener(this);

			viewWidth = 0;
			// Post defers the resize until the view is attached and its layout parameters are in
			// place.
			if (!AppConfig.BarcodeQRSizeScale.Equals(1))
			{
				imgQR.Post(() =>
				{
					var layout = imgQR.LayoutParameters;
					layout.Width = (int)(layout.Width * AppConfig.BarcodeQRSizeScale);
					layout.Height = (int)(layout.Height * AppConfig.BarcodeQRSizeScale);
					imgQR.LayoutParameters = layout;
					imgQR.RequestLayout();
				});
			}
			imgQR.OutlineProvider = new RoundedOutlineProvider(AppConfig.ListItemRound * Resources.DisplayMetrics.Density);
			imgCode128.OutlineProvider = new RoundedOutlineProvider(AppConfig.ListItemRound * Resources.DisplayMetrics.Density);
			// The 100 ms delay lets the first layout pass set MeasuredWidth; the height then uses
			// the same 2.6 width-to-height ratio as the generated Code 128 bitmap, e.g. 1000 px
			// wide gives 384 px high.
			imgCode128.PostDelayed(() =>
			{
				int imageWidth = imgCode128.MeasuredWidth;
				LinearLayout.LayoutParams layoutParams = (LinearLayout.LayoutParams)imgCode128.LayoutParameters;
				layoutParams.Height = (int)(imageWidth / 2.6f);
				imgCode128.LayoutParameters = layoutParams;
				imgCode128.RequestLayout();
			}, 100);

			await OnCreateView();
			self = this;
		}

		/// <summary>
		/// Handles presses of the clear and camera buttons: dims the button to half opacity while
		/// pressed and restores it on release or cancel. Returning true consumes every event, so
		/// the click is fired by hand with PerformClick on release.
		/// </summary>
		public bool OnTouch(View v, MotionEvent e)
		{
			if (v is ImageButton)
			{
				switch (e.Action)
				{
					case MotionEventActions.Down:
						v.Alpha = 0.5f;
						break;
					case MotionEventActions.Up:
						v.Alpha = 1;
						v.PerformClick();
						break;
					case MotionEventActions.Cancel:
						v.Alpha = 1;
						break;
				}
			}
			return true;
		}

		/// <summary>
		/// Fades the new image in from transparent over 600 ms.
		/// </summary>
		private static void SetBarcodeImage(ImageView imageView, Bitmap bitmap)
		{
			Overload.SetImage(imageView, bitmap);
			AlphaAnimation animation = new AlphaAnimation(0, 1);
			animation.Duration = 600;
			imageView.StartAnimation(animation);
		}

		private void StartRefresh()
		{
			Overload.SetVisible(vBusy, true, true);
			Overload.StartProgressBar(pbBusy);
		}

		private void StopRefresh()
		{
			Overload.SetHidden(vBusy, true);
			Overload.StopProgressBar(pbBusy);
		}

		/// <summary>
		/// Sizes the barcode from the screen width. For QR the image is a square of half the width,
		/// so 1080 px gives 540 by 540; otherwise the full width by width / 2.6, so 1080 by 415.
		/// The margin is 25 dp, which at density 2.75 is 68 px on each side.
		/// </summary>
		private static async Task<Bitmap> GetBarcodeAsync(object context, string text, float viewWidth)
		{
			View view = (ImageView)context;
			int width = view.Resources.DisplayMetrics.WidthPixels;
			float density = view.Resources.DisplayMetrics.Density;
			int height;
			if (AppConfig.External.BarCodeType == BarCodeTypeEnum.QR)
			{
				width = Convert.ToInt16((float)width / 2f);
				height = width;
			}
			else
			{
				height = Convert.ToInt16((float)width / 2.6f);
			}
			int margin = (int)(25 * density);
			return await BarcodeInitAsync(text, width, height, margin);
		}

		/// <summary>
		/// Renders on a worker thread with a zero library margin, then copies the result onto a
		/// white bitmap enlarged by the margin on every side, so a 540 px QR with a 68 px margin
		/// becomes 676 by 676.
		/// </summary>
		private static async Task<Bitmap> BarcodeInitAsync(string text, int width, int height, int margin)
		{
			return await Task.Run(() =>
			{
				BarcodeWriter writer = new BarcodeWriter();
				writer.Format = AppConfig.External.BarCodeType == BarCodeTypeEnum.QR ? BarcodeFormat.QR_CODE : BarcodeFormat.CODE_128;
				writer.Options = new EncodingOptions { Width = width, Height = height, Margin = 0 };

				Bitmap bitmapSource = writer.Write(text);
				int w = bitmapSource.Width + (margin * 2);
				int h = bitmapSource.Height + (margin * 2);
				Bitmap bitmap = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
				Canvas canvas = new Canvas(bitmap);
				canvas.DrawColor(Android.Graphics.Color.White);
				canvas.DrawBitmap(bitmapSource, margin, margin, null);

				return bitmap;
			});
		}

		private static MobileBarcodeScanner GetZXingScanner(object context)
		{
			return new MobileBarcodeScanner()
			{
				UseCustomOverlay = false,
				CancelButtonText = "Отмена",
				FlashButtonText = string.Empty
			};
		}

		/// <summary>
		/// Returns false right after issuing the permission request (request code 1), so the
		/// current scan attempt ends without opening the camera. When the system asks for a
		/// rationale, a dialog with the camera usage description is shown first.
		/// </summary>
		private static async Task<bool> CheckCameraPermission(object context)
		{
			Activity activity = (Activity)context;
			if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.Camera) == Permission.Denied)
			{
				if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Android.Manifest.Permission.Camera))
				{
					PopupSimpleDialog dialog = new PopupSimpleDialog("Открыть заказ", AppConfig.NsCameraUsageDescription, "OK", null, null);
					dialog.Show(activity);
				}
				ActivityCompat.RequestPermissions(activity, new String[] { Android.Manifest.Permission.Camera }, 1);

				return false;
			}
			// The scanner is initialised only once the permission is already held.
			MobileBarcodeScanner.Initialize(activity.Application);

			return true;
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
			self = null;
			OverridePendingTransition(0, Resource.Animation.popout);
		}

		private void CloseForm()
		{
			self = null;
			Finish();
			OverridePendingTransition(0, Resource.Animation.popout);
		}

		/// <summary>
		/// The card fields are reset and hidden before the load, so the image and number become
		/// visible only if ShowBarCode succeeds.
		/// </summary>
		private async Task OnCreateView()
		{
			Overload.SetVisible(imgCaptionBG, AppConfig.CaptionImageBG, true);
			Overload.SetText(lblTitle, "Бонусная карта".ToUpper(AppConfig.CaptionTextUpper));
			lblDescription.Text = "Поднесите код к сканеру";
			Overload.SetText(btnRefresh, "Обновить".ToUpper());
			Overload.SetText(lblCheckinOrder, "Введите код с вашего чека");
			Overload.SetText(btnCheckinOrder, "Открыть заказ".ToUpper());

			Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, lblTitle);
			Util.SetTextFont(AppConfig.FontSizeSmall, lblDescription, btnRefresh, lblCheckinOrder, btnCheckinOrder);
			Util.SetTextFont(AppConfig.FontSizeMedium, lblBarCode);
			Util.SetTextColor(AppColor.FormText, lblDescription);

			string cardNumber = AppSettings.BonusSystem.UserCardNumber;
			// With no stored card number the description stays hidden while the card is fetched.
			Overload.SetVisible(lblDescription, UtilShared.IsNotNull(cardNumber), false);

			configExternal = AppConfig.External;

			imgBarCode = configExternal.BarCodeType == BarCodeTypeEnum.QR ? imgQR : imgCode128;
			Overload.SetHidden(imgCode128, true);
			Overload.SetHidden(imgQR, true);

			StopRefresh();

			Overload.SetVisible(vBarcodeCard, configExternal.BarcodeCardAvailable, true);
			Overload.SetVisible(vCheckinOrder, configExternal.CheckinOrderAvailable, true);
			Overload.SetVisible(btnCamera, false, true);
			// The divider appears only when both the card section and the check-in section are
			// shown.
			Overload.SetVisible(lblDivider, Overload.IsVisible(vBarcodeCard) && Overload.IsVisible(vCheckinOrder), true);
			Overload.SetText(e1, string.Empty);
			Overload.SetText(e2, string.Empty);

			bool res = false;
			StartRefresh();
			try
			{
				if (UtilShared.IsNotNull(cardNumber))
				{
					res = await ShowBarCode(imgBarCode, viewWidth, AppSettings.BonusSystem.UserCardTrack);
					Overload.SetVisible(lblDescription, Overload.IsVisible(imgBarCode), false);
				}
				else
				{
					// When a card number is already stored no server call is made; otherwise res
					// reflects only the fetch, not whether the image could be drawn.
					res = await UpdateCardNumber(this, idempotenceKey);
					if (res)
					{
						await ShowBarCode(imgBarCode, viewWidth, AppSettings.BonusSystem.UserCardTrack);
					}
				}
			}
			finally
			{
				// The busy overlay is removed even if the fetch or rendering throws.
				StopRefresh();
			}

			Overload.SetVisible(lblBarCode, Overload.IsVisible(imgBarCode) && configExternal.BarcodeCardShowNumber, true);
			Overload.SetText(lblBarCode, AppSettings.BonusSystem.UserCardNumber);

			lblDescription.Text = res ? "Поднесите код к сканеру" : "Не удалось сформировать код. Нажмите кнопку \"ОБНОВИТЬ\"";
		}

		/// <summary>
		/// Returns false when the bonus system is inactive, the device is offline, or the customer
		/// lookup fails or has no id. If the customer has no card, one is requested with the given
		/// idempotence key. The method still returns true when that request fails or returns null,
		/// storing empty strings as number and track, which ShowBarCode then treats as nothing to
		/// show.
		/// </summary>
		public static async Task<bool> UpdateCardNumber(object context, Guid idempotenceKey)
		{
			if (!AppSettings.BonusSystem.IsActive)
			{
				return false;
			}

			if (!Util.IsOnline(context))
			{
				Util.ToastShow("Отсутствует подключение", ToastLength.Short, context);
				return false;
			}

			Bonus.GetCustomerResponse getCustomerResponse = await Bonus.GetCustomer(AppSettings.OwnerPhone, AppSettings.BonusSystem.CustomerId, null);
			if (getCustomerResponse == null || !getCustomerResponse.Id.HasValue)
			{
				Util.ToastShow("Произошла ошибка на сервере", ToastLength.Short, context);
				return false;
			}

			string cardNumber = string.Empty;
			string cardTrack = string.Empty;

			if (getCustomerResponse.Card == null)
			{
				Bonus.AddCustomerCardNewResponse addCustomerCardResponse = await Bonus.AddCustomerCard(getCustomerResponse.Id.Value, AppSettings.OwnerPhone, idempotenceKey);
				if (addCustomerCardResponse != null)
				{
					if (addCustomerCardResponse.ErrorCode == Bonus.ErrorCode.Error)
					{
						if (UtilShared.IsNotNull(addCustomerCardResponse.Problem))
						{
							Util.ToastShow(addCustomerCardResponse.Problem, ToastLength.Short, context);
						}
					}
					else if (addCustomerCardResponse.ErrorCode == Bonus.ErrorCode.Ok)
					{
						cardNumber = addCustomerCardResponse.CardNumber;
						cardTrack = addCustomerCardResponse.CardTrack;
					}
				}
			}
			else
			{
				cardNumber = getCustomerResponse.Card.Number;
				cardTrack = getCustomerResponse.Card.Track;
			}

			// Null values from the server are stored as empty strings.
			AppSettings.BonusSystem.UserCardNumber = cardNumber != null ? cardNumber : string.Empty;
			AppSettings.BonusSystem.UserCardTrack = cardTrack != null ? cardTrack : string.Empty;

			return true;
		}

		/// <summary>
		/// Skips rendering when the view is already tagged with the same track, returning true. An
		/// empty track returns false and leaves the view unchanged. On success the view is shown
		/// and tagged with the track; if no bitmap is produced, the tag is cleared and false is
		/// returned.
		/// </summary>
		public static async Task<bool> ShowBarCode(ImageView imageView, float viewWidth, string track)
		{
			if (Overload.GetIdentity(imageView) == track)
			{
				return true;
			}
			if (UtilShared.IsNotNull(track))
			{
				Bitmap bitmap = await GetBarcodeAsync(imageView, track, viewWidth);
				if (bitmap != null)
				{
					SetBarcodeImage(imageView, bitmap);
					Overload.SetVisible(imageView, true, true);
					Overload.SetIdentity(imageView, track);
					return true;
				}
				else
				{
					Overload.SetHidden(imageView, false);
					Overload.SetIdentity(imageView, null);
					return false;
				}
			}
			return false;
		}

		private async void btnCamera_Click(object sender, EventArgs e)
		{
			StartRefresh();
			try
			{
				string code = await GetCodeByCamera(this);
				if (UtilShared.IsNull(code))
				{
					return;
				}

				// A valid code has exactly 9 characters with the hyphen at index 4, e.g.
				// "1234-5678", which is split into "1234" and "5678" below.
				if (code.Length != 9 || code.IndexOf('-') != 4)
				{
					new PopupSimpleDialog("Заказ", "Ваш код неверный", "OK", null, null).Show(this);
					return;
				}

				// The flag is set around both writes. Without it, filling e1 would move focus to
				// e2, and filling e2 would submit on its own, on top of the explicit submit below.
				shortCodeIsCamera = true;
				Overload.SetText(e1, code.Substring(0, 4));
				Overload.SetText(e2, code.Substring(5, 4));
				shortCodeIsCamera = false;
				Overload.SetVisible(btnClear, UtilShared.IsNotNull(e1.Text) || UtilShared.IsNotNull(e2.Text), false);

				btnCheckinOrder_Click(btnCheckinOrder, null);
			}
			finally
			{
				StopRefresh();
			}
		}

		/// <summary>
		/// Returns null when permission is missing or the scan yields no result, and otherwise
		/// returns the scanned text trimmed and with every space removed.
		/// </summary>
		public static async Task<string> GetCodeByCamera(object context)
		{
			if (!await CheckCameraPermission(context))
			{
				return null;
			}
			return (await (GetZXingScanner(context)?.Scan()))?.Text?.Trim().Replace(" ", string.Empty);
		}

		private async void btnCheckinOrder_Click(object sender, EventArgs e)
		{
			e1.ClearFocus();
			e2.ClearFocus();
			StartRefresh();
			try
			{
				// Joins the two fields with a hyphen, so "1234" and "5678" become "1234-5678" and
				// pass the format check in CheckinOrder.
				await CheckinOrder((e1.Text ?? string.Empty) + "-" + (e2.Text ?? string.Empty), this);
			}
			finally
			{
				StopRefresh();
			}
		}

		/// <summary>
		/// Applies the same 9-character, hyphen-at-index-4 check as the camera path and shows an
		/// error dialog without calling the server when it fails. A missing or failed response
		/// shows a generic failure message. On success the title gains the order number when one is
		/// given, and the server's display message is used when present.
		/// </summary>
		public static async Task CheckinOrder(string shortCode, object context)
		{
			if (UtilShared.IsNull(shortCode) || shortCode.Length != 9 || shortCode.IndexOf('-') != 4)
			{
				new PopupSimpleDialog("Заказ", "Ваш код неверный", "OK", null, null).Show(context);
				return;
			}
			string message = "Не удалось открыть заказ";
			Bonus.CheckinOrderResponse response = await Bonus.CheckinOrder(AppSettings.OwnerPhone, shortCode);
			string title = "Заказ";
			if (response != null && response.ErrorCode == Bonus.CheckinOrderErrorCode.Ok)
			{
				if (UtilShared.IsNotNull(response.Number))
				{
					title += $" {"№"}{response.Number}";
				}
				message = UtilShared.IsNotNull(response.DisplayMessage) ? response.DisplayMessage : "Вы успешно авторизовались в заказе";
			}

			new PopupSimpleDialog(title, message, "OK", null, null).Show(context);
		}

		/// <summary>
		/// Tapping the empty background hides the keyboard and removes focus from whichever field
		/// holds it.
		/// </summary>
		private void BaseContent_Click(object sender, EventArgs e)
		{
			Util.HideKeyboard(this);
			svBaseContent.FindFocus()?.ClearFocus();
		}

		private void BtnClose_Click(object sender, EventArgs e)
		{
			CloseForm();
		}

		/// <summary>
		/// Unlike OnCreateView, this shows no busy overlay and leaves the description and number
		/// visibility unchanged.
		/// </summary>
		private async void BtnRefresh_Click(object sender, EventArgs e)
		{
			if (await UpdateCardNumber(this, idempotenceKey))
			{
				await ShowBarCode(imgBarCode, viewWidth, AppSettings.BonusSystem.UserCardTrack);
				Overload.SetText(lblBarCode, AppSettings.BonusSystem.UserCardNumber);
			}
		}

		/// <summary>
		/// After each edit the clear button is shown while either field has text. When e1 reaches 4
		/// characters, the form submits if e2 is also full; otherwise focus moves to e2 with the
		/// cursor at its end.
		/// </summary>
		private void E1_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			if (shortCodeIsCamera)
			{
				return;
			}
			Overload.SetVisible(btnClear, UtilShared.IsNotNull(e1.Text) || UtilShared.IsNotNull(e2.Text), false);
			if (e1.Text.Length == 4)
			{
				if (e2.Text.Length == 4)
				{
					Util.HideKeyboard(this);
					btnCheckinOrder_Click(btnCheckinOrder, null);
				}
				else
				{
					Overload.SetFocus(e2);
					e2.SetSelection(e2.Text.Length);
				}
			}
		}

		/// <summary>
		/// Mirror of E1_TextChanged: a full e2 submits when e1 is also full, otherwise focus moves
		/// back to e1.
		/// </summary>
		private void E2_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			if (shortCodeIsCamera)
			{
				return;
			}
			Overload.SetVisible(btnClear, UtilShared.IsNotNull(e1.Text) || UtilShared.IsNotNull(e2.Text), false);
			if (e2.Text.Length == 4)
			{
				if (e1.Text.Length == 4)
				{
					Util.HideKeyboard(this);
					btnCheckinOrder_Click(btnCheckinOrder, null);
				}
				else
				{
					Overload.SetFocus(e1);
					e1.SetSelection(e1.Text.Length);
				}
			}
		}

		/// <summary>
		/// Half a second after either field gains focus, the scroll view scrolls to its bottom so
		/// the input section is brought into view.
		/// </summary>
		private void E_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (e.HasFocus)
			{
				svBase.PostDelayed(() =>
				{
					svBase.SmoothScrollTo(0, svBase.Height);
				}, 500);
			}
		}

		/// <summary>
		/// Empties both fields, hides the clear button, and puts focus and the keyboard back on the
		/// first field.
		/// </summary>
		private void BtnClear_Click(object sender, EventArgs e)
		{
			Overload.SetText(e1, string.Empty);
			Overload.SetText(e2, string.Empty);
			Overload.SetFocus(e1);
			Overload.SetHidden(btnClear, false);
			Util.ShowKeyboard(this);
		}
	}
}
