/*
 * Runs a portrait screen where the user writes a review text, picks a star rating from 0 to 5 and
 * attaches up to four photos, then sends them and returns the rating to the caller. OnCreate binds
 * the views and handlers, and OnCreateView then applies fonts, texts and the default rating.
 * Picked photos arrive in OnActivityResult, keyed by the request code of the tapped slot, are
 * downscaled into imageList, and UpdateImage redraws the four slots from that array. btnSend_Click
 * checks the input, encodes the photos as Base64 and sends everything in one call while a wait
 * dialog is shown, then closes with the rating on success.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Graphics;

namespace LanviZa
{
    [Activity(Label = "Оставить отзыв", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ReviewForm : Activity
    {
        private EditText eText;
        private ImageView imgRate1;
        private ImageView imgRate2;
        private ImageView imgRate3;
        private ImageView imgRate4;
        private ImageView imgRate5;
        private Button btnSend;
        private LinearLayout vImage12;
        private LinearLayout vImage34;
        private LinearLayout vImageDesc1;
        private LinearLayout vImageDesc2;
        private LinearLayout vImageDesc3;
        private LinearLayout vImageDesc4;
        private TextView lblTitle;
        private TextView lblRate;
        private TextView lblTextCaption;
        private TextView lblDescription;
        private TextView lblImageCaption;
        private RelativeLayout vImage1;
        private RelativeLayout vImage2;
        private RelativeLayout vImage3;
        private RelativeLayout vImage4;
        private ImageView imgImage1;
        private ImageView imgImage2;
        private ImageView imgImage3;
        private ImageView imgImage4;
        private ImageView imgImageRemove1;
        private ImageView imgImageRemove2;
        private ImageView imgImageRemove3;
        private ImageView imgImageRemove4;
        private RelativeLayout btnImageRemove1;
        private RelativeLayout btnImageRemove2;
        private RelativeLayout btnImageRemove3;
        private RelativeLayout btnImageRemove4;
        private TextView lblImageDesc1;
        private TextView lblImageDesc2;
        private TextView lblImageDesc3;
        private TextView lblImageDesc4;
        private ScrollView svBase;

        /// <summary>
        /// Photo slots 1 to 4 map to indices 0 to 3. Removal shifts later photos forward, so filled
        /// entries stay packed at the front with nulls after them; UpdateImage depends on this
        /// because it stops at the first null.
        /// </summary>
        private Bitmap[] imageList = new Bitmap[4];

        /// <summary>
        /// Bound for incoming photos: if either side exceeds 720 px the bitmap is scaled down in
        /// OnActivityResult, and smaller photos keep their size.
        /// </summary>
        private const int IMAGE_MAX_WIDTH = 720;
        private const int IMAGE_MAX_HEIGHT = 720;

        /// <summary>
        /// Star count from 0 to 5. The star handlers either set it to the tapped star or lower it
        /// by one. OnCreateView overwrites this initial value with the configured default, and a
        /// successful send returns it as paramRate.
        /// </summary>
        private int rate = 1;

        private string title;
        private string description;

        /// <summary>
        /// Wait dialog created anew by each ShowBusy call; it stays null until the first send, so
        /// HideBusy does nothing before that.
        /// </summary>
        private PopupWaitDialogHelper onlinePayWaitDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ReviewForm);

            // A light status bar colour needs dark icons, so the light-status-bar flag is OR-ed
            // into the existing visibility flags rather than replacing them.
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                int uiVisibility = (int)Window.DecorView.SystemUiVisibility;
                uiVisibility |= (int)SystemUiFlags.LightStatusBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiVisibility;
            };
            // The same treatment for the navigation bar, applied only on API 27 and above.
            if ((int)Build.VERSION.SdkInt >= 27 && Util.IsLight(AppColor.ListItemBottomPanelBG))
            {
                int uiVisibility = (int)Window.DecorView.SystemUiVisibility;
                uiVisibility |= (int)SystemUiFlags.LightNavigationBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiVisibility;
            };
            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);

            // Stores this activity in Util's shared UtilContext before the Util helpers below are
            // called.
            Util.UtilContext = this;

            // A missing extra becomes an empty string, and any exception while reading it falls
            // back the same way, so title and description are never null afterwards.
            try
            {
                title = Intent.GetStringExtra("paramTitle") ?? string.Empty;
            }
            catch
            {
                title = string.Empty;
            }
            try
            {
                description = Intent.GetStringExtra("paramDescription") ?? string.Empty;
            }
            catch
            {
                description = string.Empty;
            }

            svBase = FindViewById<ScrollView>(Resource.Id.svBase);
            LinearLayout svBaseContent = FindViewById<LinearLayout>(Resource.Id.svBaseContent);
            // Tapping the blank content area hides the keyboard and drops focus from whichever
            // field holds it.
            svBaseContent.Click += (sender, e) => {
                Util.HideKeyboard(this);
                svBaseContent.FindFocus()?.ClearFocus();
            };
            View btnBack = FindViewById<ImageButton>(Resource.Id.btnBack);
            btnBack.Click += (sender, e) => {
                Finish();
            };

            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);

            eText = FindViewById<EditText>(Resource.Id.eText);

            lblRate = FindViewById<TextView>(Resource.Id.lblRate);
            imgRate1 = FindViewById<ImageView>(Resource.Id.imgRate1);
            imgRate2 = FindViewById<ImageView>(Resource.Id.imgRate2);
            imgRate3 = FindViewById<ImageView>(Resource.Id.imgRate3);
            imgRate4 = FindViewById<ImageView>(Resource.Id.imgRate4);
            imgRate5 = FindViewById<ImageView>(Resource.Id.imgRate5);
            // Tapping star n sets the rating to n; tapping it again when the rating already equals
            // n lowers it to n - 1. Example: with rating 3, tapping star 3 gives 2 and tapping
            // star 5 gives 5; with rating 1, tapping star 1 gives 0, which is the only way to
            // reach zero.
            imgRate1.Click += (sender, e) => {
                rate = rate == 1 ? 0 : 1;
                SetRate(); 
            };
            imgRate2.Click += (sender, e) => {
                rate = rate == 2 ? 1 : 2;
                SetRate();
            };
            imgRate3.Click += (sender, e) => {
                rate = rate == 3 ? 2 : 3;
                SetRate();
            };
            imgRate4.Click += (sender, e) => {
                rate = rate == 4 ? 3 : 4;
                SetRate();
            };
            imgRate5.Click += (sender, e) => {
                rate = rate == 5 ? 4 : 5;
                SetRate();
            };

            lblTextCaption = FindViewById<TextView>(Resource.Id.lblTextCaption);

            eText.Hint = "Текст...";
            // The keyboard is opened and the text field focused so the user can start typing at
            // once.
            Util.ShowKeyboard(this);

            btnSend = FindViewById<Button>(Resource.Id.btnSend);
            btnSend.Click += btnSend_Click;

            eText.RequestFocus();

            lblImageCaption = FindViewById<TextView>(Resource.Id.lblImageCaption);
            vImage12 = FindViewById<LinearLayout>(Resource.Id.vImage12);
            vImage1 = FindViewById<RelativeLayout>(Resource.Id.vImage1);
            imgImage1 = FindViewById<ImageView>(Resource.Id.imgImage1);
            imgImageRemove1 = FindViewById<ImageView>(Resource.Id.imgImageRemove1);
            btnImageRemove1 = FindViewById<RelativeLayout>(Resource.Id.btnImageRemove1);
            vImageDesc1 = FindViewById<LinearLayout>(Resource.Id.vImageDesc1);
            lblImageDesc1 = FindViewById<TextView>(Resource.Id.lblImageDesc1);
            vImage2 = FindViewById<RelativeLayout>(Resource.Id.vImage2);
            imgImage2 = FindViewById<ImageView>(Resource.Id.imgImage2);
            imgImageRemove2 = FindViewById<ImageView>(Resource.Id.imgImageRemove2);
            btnImageRemove2 = FindViewById<RelativeLayout>(Resource.Id.btnImageRemove2);
            vImageDesc2 = FindViewById<LinearLayout>(Resource.Id.vImageDesc2);
            lblImageDesc2 = FindViewById<TextView>(Resource.Id.lblImageDesc2);
            vImage34 = FindViewById<LinearLayout>(Resource.Id.vImage34);
            vImage3 = FindViewById<RelativeLayout>(Resource.Id.vImage3);
            imgImage3 = FindViewById<ImageView>(Resource.Id.imgImage3);
            imgImageRemove3 = FindViewById<ImageView>(Resource.Id.imgImageRemove3);
            btnImageRemove3 = FindViewById<RelativeLayout>(Resource.Id.btnImageRemove3);
            vImageDesc3 = FindViewById<LinearLayout>(Resource.Id.vImageDesc3);
            lblImageDesc3 = FindViewById<TextView>(Resource.Id.lblImageDesc3);
            vImage4 = FindViewById<RelativeLayout>(Resource.Id.vImage4);
            imgImage4 = FindViewById<ImageView>(Resource.Id.imgImage4);
            imgImageRemove4 = FindViewById<ImageView>(Resource.Id.imgImageRemove4);
            btnImageRemove4 = FindViewById<RelativeLayout>(Resource.Id.btnImageRemove4);
            vImageDesc4 = FindViewById<LinearLayout>(Resource.Id.vImageDesc4);
            lblImageDesc4 = FindViewById<TextView>(Resource.Id.lblImageDesc4);

            // Each photo tile is sized for two tiles per row at a 4:3 width-to-height ratio: 60 dp
            // is taken from the screen width, the rest is halved and then multiplied by 3/4.
            // Example: 1080 px wide at density 3 gives (1080 - 180) / 2 = 450, and 450 / 4 * 3 =
            // 337.5, truncated to a 337 px height, with 30 px margins on every side.
            float density = ApplicationContext.Resources.DisplayMetrics.Density;
            float imageHeight = ((ApplicationContext.Resources.DisplayMetrics.WidthPixels - 60 * density) / 2) / 4 * 3;
            int imageMargin = (int)(10 * density);
            LinearLayout.LayoutParams imageLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)imageHeight) { Weight = 1 };
            imageLayoutParams.LeftMargin = imageMargin;
            imageLayoutParams.RightMargin = imageMargin;
            imageLayoutParams.TopMargin = imageMargin;
            imageLayoutParams.BottomMargin = imageMargin;

            // All four tiles share one LayoutParams instance; Weight 1 splits each row's width
            // evenly between its two tiles.
            vImage1.LayoutParameters = imageLayoutParams;
            vImage1.RequestLayout();
            vImage2.LayoutParameters = imageLayoutParams;
            vImage2.RequestLayout();
            vImage3.LayoutParameters = imageLayoutParams;
            vImage3.RequestLayout();
            vImage4.LayoutParameters = imageLayoutParams;
            vImage4.RequestLayout();

            // SetIdentity stores the slot number 1 to 4 on each tile. imgImage_Click later uses it
            // as the activity request code, and OnActivityResult turns it back into an imageList
            // index.
            imgImage1.Click += imgImage_Click;
            imgImage1.SetIdentity(1);
            imgImage2.Click += imgImage_Click;
            imgImage2.SetIdentity(2);
            imgImage3.Click += imgImage_Click;
            imgImage3.SetIdentity(3);
            imgImage4.Click += imgImage_Click;
            imgImage4.SetIdentity(4);

            // Each tile gets an outline provider with an 8 dp radius, converted to pixels through
            // the display density.
            vImage1.OutlineProvider = new RoundedOutlineProvider(8 * Resources.DisplayMetrics.Density);
            vImage2.OutlineProvider = new RoundedOutlineProvider(8 * Resources.DisplayMetrics.Density);
            vImage3.OutlineProvider = new RoundedOutlineProvider(8 * Resources.DisplayMetrics.Density);
            vImage4.OutlineProvider = new RoundedOutlineProvider(8 * Resources.DisplayMetrics.Density);

            // The remove buttons carry the same slot numbers, which btnImageRemove_Click reads to
            // know which photo to drop.
            btnImageRemove1.Click += btnImageRemove_Click;
            btnImageRemove1.SetIdentity(1);
            btnImageRemove2.Click += btnImageRemove_Click;
            btnImageRemove2.SetIdentity(2);
            btnImageRemove3.Click += btnImageRemove_Click;
            btnImageRemove3.SetIdentity(3);
            btnImageRemove4.Click += btnImageRemove_Click;
            btnImageRemove4.SetIdentity(4);

            // Draws the initial state. With imageList still empty, only slot 1 is shown, as an
            // empty add tile.
            UpdateImage();

            OnCreateView();
        }

        /// <summary>
        /// Only a successful send (res true) sets Result.Ok with the rating in paramRate; otherwise
        /// the activity finishes without setting a result. The exit slide animation is applied
        /// after Finish.
        /// </summary>
        private void CloseForm(bool res)
        {
            if (res)
            {
                SetResult(Result.Ok, new Intent().PutExtra("paramRate", rate));
            }
            Finish();
            OverridePendingTransition(0, Resource.Animation.slide_out_right2);
        }

        /// <summary>
        /// Back navigation uses the same exit animation as CloseForm.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            OverridePendingTransition(0, Resource.Animation.slide_out_right2);
        }

        /// <summary>
        /// Any Ok result with data is treated as a picked photo. The request code is the slot
        /// number 1 to 4 set in imgImage_Click, so the bitmap lands in imageList[requestCode - 1]
        /// and replaces whatever that slot held. If the bitmap cannot be loaded, the result is
        /// ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok && data != null)
            {
                var bitmapUri = data.Data;
                Bitmap imageBitmap;
                try
                {
                    imageBitmap = MediaStore.Images.Media.GetBitmap(ContentResolver, bitmapUri);
                }
                catch
                {
                    imageBitmap = null;
                }
                if (imageBitmap == null)
                {
                    return;
                }
                // Only the target width is computed; the height is passed to Util.ResizeBitmap as
                // 0. Wider photos over the bound get width 720, while taller or square ones get
                // 720 divided by the height-to-width ratio. Examples: 1440x1080 gives 720,
                // 1080x1440 gives 720 / 1.333 = 540, 2000x2000 gives 720, and 600x400 keeps 600.
                float width = imageBitmap.Width;
                float height = imageBitmap.Height;
                if (width > IMAGE_MAX_WIDTH || height > IMAGE_MAX_HEIGHT)
                {
                    if (width > height)
                    {
                        width = IMAGE_MAX_WIDTH;
                    }
                    else
                    {
                        width = IMAGE_MAX_WIDTH / (height / width);
                    };
                };
                imageList[requestCode - 1] = Util.ResizeBitmap(imageBitmap, (int)width, 0);

                UpdateImage();

                // Posts a 1000 px downward scroll to the scroll view, to run 100 ms later.
                svBase.PostDelayed(() => {
                    svBase.SmoothScrollBy(0, 1000);
                }, 100);
            }
        }

        /// <summary>
        /// Runs at the end of OnCreate to apply fonts, colours and texts. The title falls back to
        /// the default caption when the extra was empty, and the description line is visible only
        /// when the description is non-empty. Because it is async void, OnCreate does not wait for
        /// it; the closing HideBusy returns at once because no dialog exists yet.
        /// </summary>
        async private void OnCreateView()
        {
            //Инициализация и установка начального состояния элементов
            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.CaptionTextBold, new TextView[] { lblTitle });
            Util.SetTextFont(AppConfig.FontSizeSmall, new TextView[] { lblImageCaption });
            Util.SetTextFont(AppConfig.FontSizeListItemMod, new TextView[] { lblImageDesc1, lblImageDesc2, lblImageDesc3, lblImageDesc4 });
            Util.SetTextFont(AppConfig.FontSizeSmall, new TextView[] { eText, btnSend, lblRate });
            Util.SetTextFont(AppConfig.FieldCaptionTextFontSize, AppConfig.FieldCaptionTextBold, new TextView[] { lblTextCaption });
            Overload.SetText(lblImageCaption, "Фото");
            Overload.SetText(lblImageDesc1, "Добавить фото");
            Overload.SetText(lblImageDesc2, "Добавить фото");
            Overload.SetText(lblImageDesc3, "Добавить фото");
            Overload.SetText(lblImageDesc4, "Добавить фото");

            lblTitle.SetTextColor(AppColor.CaptionText);
            Overload.SetText(lblTitle, (title.IsNull() ? "Оставить отзыв".ToUpper(AppConfig.CaptionTextUpper) : title).ToUpper(AppConfig.CaptionTextUpper));
            Overload.SetVisible(lblDescription, description.IsNotNull(), true);
            Overload.SetText(lblDescription, description);

            Overload.SetText(lblRate, "Оценка");
            lblRate.SetTextColor(AppColor.FormText);

            lblTextCaption.SetTextColor(AppColor.FieldCaptionText);
            Overload.SetText(lblTextCaption, "Текст отзыва".ToUpper(AppConfig.FieldCaptionTextUpper));

            eText.SetTextColor(AppColor.FormText);
            Overload.SetText(btnSend, "Отправить".ToUpper());

            // Replaces the initial rate of 1 with the configured default before the stars are
            // drawn.
            rate = AppConfig.External.FeedbackRankDefault;
            SetRate();

            await HideBusy();
        }

        /// <summary>
        /// Creates and shows a new wait dialog on each call, replacing the reference to any earlier
        /// one.
        /// </summary>
        void ShowBusy()
        {
            onlinePayWaitDialog = new PopupWaitDialogHelper(this, "Ожидайте", null, false);
            onlinePayWaitDialog.Show();
        }

        /// <summary>
        /// Returns at once when no dialog was ever shown; otherwise awaits the dialog's Hide.
        /// </summary>
        async System.Threading.Tasks.Task HideBusy()
        {
            if (onlinePayWaitDialog == null) return;
            await onlinePayWaitDialog?.Hide();
        }

        /// <summary>
        /// Star n is drawn as on when rate &gt;= n, so rate 3 lights stars 1 to 3 and rate 0 lights
        /// none.
        /// </summary>
        void SetRate()
        {
            Overload.SetImage(imgRate1, rate < 1 ? Util.ResourceRateOff : Util.ResourceRateOn);
            Overload.SetImage(imgRate2, rate < 2 ? Util.ResourceRateOff : Util.ResourceRateOn);
            Overload.SetImage(imgRate3, rate < 3 ? Util.ResourceRateOff : Util.ResourceRateOn);
            Overload.SetImage(imgRate4, rate < 4 ? Util.ResourceRateOff : Util.ResourceRateOn);
            Overload.SetImage(imgRate5, rate < 5 ? Util.ResourceRateOff : Util.ResourceRateOn);
        }

        /// <summary>
        /// Sends the review in a fixed order. A non-blank text and a network connection are
        /// required, and each failed check shows a toast and leaves the form open. The text is
        /// prefixed with the description and the stored photos are encoded. Any exception from the
        /// send counts as a failure, and the finally block hides the wait dialog in both cases. The
        /// form closes with the rating only on success.
        /// </summary>
        async private void btnSend_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(eText.Text.Trim()))
            {
                Util.ToastShow("Необходимо ввести текст отзыва", ToastLength.Short, this);
                Overload.SetFocus(eText);
                return;
            }

            if (!Util.IsOnline(this))
            {
                Util.ToastShow("Отсутствует подключение", ToastLength.Short, this);
                return;
            }

            //Уакрываем клаввиатуру
            Util.HideKeyboard(this);

            // With description "Pizza" and text "Tasty", the sent comment becomes "Pizza. Tasty".
            string comment = Overload.GetText(eText);
            if (description.IsNotNull())
            {
                comment = string.Format("{0}. {1}", description, comment);
            }
            // Photos are encoded in slot order and empty slots are skipped, so the list holds 0 to
            // 4 entries; an empty list is still sent.
            var imageListBase64 = new List<string>();
            foreach (var image in imageList)
            {
                if (image != null)
                {
                    if (imageListBase64 == null)
                    {
                        imageListBase64 = new List<string>();
                    }
                    imageListBase64.Add(Util.ImageToBase64(image));
                }
            }

            ShowBusy();
            bool res;
            try
            {
                res = await ApiDeliveryWorker.SendReviewAsync(AppSettings.OwnerPhone, AppSettings.OwnerName, rate, comment, imageListBase64);
            }
            catch
            {
                res = false;
            }
            finally
            {
                await HideBusy();
            }
            if (!res)
            {
                Util.ToastShow("Не удалось отправить отзыв. Попробуйте повторить позднее", ToastLength.Short, this);
                return;
            }
            Util.ToastShow("Ваш отзыв принят. Спасибо", ToastLength.Short, this);
            CloseForm(true);
        }

        /// <summary>
        /// The tapped tile's slot number becomes the request code, so OnActivityResult knows which
        /// slot to fill. A chooser for any image type is opened through ACTION_GET_CONTENT, and
        /// tapping a tile that already holds a photo replaces that photo.
        /// </summary>
        void imgImage_Click(object sender, EventArgs eventArgs)
        {
            eText.ClearFocus();
            svBase.PostDelayed(() => {
                svBase.SmoothScrollBy(0, 1000);
            }, 100);

            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(intent, "Select image"), Convert.ToInt16((sender as ImageView).GetIdentity()));
        }

        /// <summary>
        /// Clears the slot and shifts every later photo one index forward, then clears the last
        /// index, which keeps the filled slots packed. Example: [A, B, C, D] with slot 2 removed
        /// becomes [A, C, D, null]; removing slot 4 only clears index 3.
        /// </summary>
        void btnImageRemove_Click(object _sender, EventArgs eventArgs)
        {
            eText.ClearFocus();
            svBase.PostDelayed(() => {
                svBase.SmoothScrollBy(0, 1000);
            }, 100);

            var sender = _sender as RelativeLayout;
            short imageIndex = Convert.ToInt16(sender.GetIdentity());
            imageList[imageIndex - 1] = null;
            for (short i = imageIndex; i < 4; i++)
            {
                imageList[i -1] = imageList[i];
            }
            imageList[3] = null;

            UpdateImage();
        }

        /// <summary>
        /// Draws slot 1. Hiding it also hides the first row and, through the cascade, slots 2 to 4.
        /// When shown, an empty slot shows its add caption and hides the remove button, and a
        /// loaded slot shows imageList[0] with the remove button and no caption.
        /// </summary>
        void Image1UpdateUI(bool isVisible, bool isLoaded)
        {
            if (!isVisible)
            {
                vImage12.SetHidden(true);
                vImage1.SetHidden(false);
                Image2UpdateUI(false, false);
                Image3UpdateUI(false, false);
                Image4UpdateUI(false, false);
            }
            else
            {
                vImage12.SetVisible(true, true);
                vImage1.SetVisible(true, true);
                if (!isLoaded)
                {
                    imgImage1.ClearImage();
                    vImageDesc1.SetVisible(true, true);
                    btnImageRemove1.SetHidden(false);
                    imgImageRemove1.SetHidden(false);
                }
                else
                {
                    imgImage1.SetImage(imageList[0]);
                    vImageDesc1.SetHidden(true);
                    btnImageRemove1.SetVisible(true, true);
                    imgImageRemove1.SetVisible(true, true);
                };
            };
        }

        /// <summary>
        /// Works like slot 1 for slot 2, but on hide the shared first row stays visible as long as
        /// slot 1 is visible, and the cascade covers slots 3 and 4.
        /// </summary>
        void Image2UpdateUI(bool isVisible, bool isLoaded)
        {
            if (!isVisible)
            {
                vImage12.SetVisible(vImage1.IsVisible(), true);
                vImage2.SetHidden(false);
                Image3UpdateUI(false, false);
                Image4UpdateUI(false, false);
            }
            else
            {
                vImage12.SetVisible(true, true);
                vImage2.SetVisible(true, true);
                if (!isLoaded)
                {
                    imgImage2.ClearImage();
                    vImageDesc2.SetVisible(true, true);
                    btnImageRemove2.SetHidden(false);
                    imgImageRemove2.SetHidden(false);
                }
                else
                {
                    imgImage2.SetImage(imageList[1]);
                    vImageDesc2.SetHidden(true);
                    btnImageRemove2.SetVisible(true, true);
                    imgImageRemove2.SetVisible(true, true);
                };
            };
        }

        /// <summary>
        /// Slot 3 opens the second row, so hiding it hides that whole row and, through the cascade,
        /// slot 4.
        /// </summary>
        void Image3UpdateUI(bool isVisible, bool isLoaded)
        {
            if (!isVisible)
            {
                vImage34.SetHidden(true);
                vImage3.SetHidden(false);
                Image4UpdateUI(false, false);
            }
            else
            {
                vImage34.SetVisible(true, true);
                vImage3.SetVisible(true, true);
                if (!isLoaded)
                {
                    imgImage3.ClearImage();
                    vImageDesc3.SetVisible(true, true);
                    btnImageRemove3.SetHidden(false);
                    imgImageRemove3.SetHidden(false);
                }
                else
                {
                    imgImage3.SetImage(imageList[2]);
                    vImageDesc3.SetHidden(true);
                    btnImageRemove3.SetVisible(true, true);
                    imgImageRemove3.SetVisible(true, true);
                };
            };
        }

        /// <summary>
        /// Ends the cascade. On hide, the second row stays visible as long as slot 3 is visible.
        /// </summary>
        void Image4UpdateUI(bool isVisible, bool isLoaded)
        {
            if (!isVisible)
            {
                vImage34.SetVisible(vImage3.IsVisible(), true);
                vImage4.SetHidden(false);
            }
            else
            {
                vImage34.SetVisible(true, true);
                vImage4.SetVisible(true, true);
                if (!isLoaded)
                {
                    imgImage4.ClearImage();
                    vImageDesc4.SetVisible(true, true);
                    btnImageRemove4.SetHidden(false);
                    imgImageRemove4.SetHidden(false);
                }
                else
                {
                    imgImage4.SetImage(imageList[3]);
                    vImageDesc4.SetHidden(true);
                    btnImageRemove4.SetVisible(true, true);
                    imgImageRemove4.SetVisible(true, true);
                };
            }
        }

        /// <summary>
        /// Shows every filled slot plus the first empty one as an add tile, and hides the slots
        /// after it. Example: with two photos stored, slots 1 and 2 show images, slot 3 appears as
        /// an empty tile in the now visible second row, and slot 4 is hidden; with four photos no
        /// add tile remains.
        /// </summary>
        void UpdateImage()
        {
            if (imageList[0] == null)
            {
                Image1UpdateUI(true, false);
                Image2UpdateUI(false, false);
                Image3UpdateUI(false, false);
                Image4UpdateUI(false, false);
            }
            else
            {
                Image1UpdateUI(true, true);
                if (imageList[1] == null)
                {
                    Image2UpdateUI(true, false);
                    Image3UpdateUI(false, false);
                    Image4UpdateUI(false, false);
                }
                else
                {
                    Image2UpdateUI(true, true);
                    if (imageList[2] == null)
                    {
                        Image3UpdateUI(true, false);
                        Image4UpdateUI(false, false);

                    }
                    else
                    {
                        Image3UpdateUI(true, true);
                        if (imageList[3] == null)
                        {
                            Image4UpdateUI(true, false);
                        }
                        else
                        {
                            Image4UpdateUI(true, true);
                        };
                    };
                };
            };
        }
    }
}
