/*
 * A portrait activity that shows one stored photo full screen on a fixed background colour, with
 * pinch zoom between 1x and 4x. The file name comes from the "paramPhotoFileName" extra, and the
 * bitmap is loaded at the full image size setting. A tap on the photo closes the activity with a
 * fade.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using ImageViews.Photo;

namespace LanviZa
{
    [Activity(Label = "Photo", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PhotoZoomActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.form_photo_fullscreen);
            this.Window.AddFlags(WindowManagerFlags.TranslucentStatus);
            this.Window.SetStatusBarColor(AppColor.PhotoFullscreenBG);
            // Below API level 30 the status bar is hidden through system UI visibility flags. From
            // 30 on, the window insets controller is used instead.
            if ((int)Build.VERSION.SdkInt < 30)
            {
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.Fullscreen;
            }
            else
            {
                this.Window.InsetsController?.Hide(WindowInsets.Type.StatusBars());
            }
            this.Window.SetNavigationBarColor(AppColor.PhotoFullscreenBG);

            var image = FindViewById<PhotoView>(Resource.Id.form_photo_fullscreen_image);

            var imageFileName = Intent.GetStringExtra("paramPhotoFileName");
            // If the name or the bitmap is missing, the screen stays blank and no tap handler is
            // attached, so only back navigation leaves.
            if (imageFileName == null)
            {
                return;
            }
            var bitmap = DatabaseHelper.GetPhoto(imageFileName, AppSettings.ImageSizeFull);
            if (bitmap == null)
            {
                return;
            }
            image.SetImageBitmap(bitmap);
            image.MinimumScale = 1f;
            image.MaximumScale = 4f;

            void photoView_Click(object sender, EventArgs e)
            {
                Finish();
                // The transition override must come right after Finish to replace the exit
                // animation. 0 means no animation for the screen being returned to.
                OverridePendingTransition(0, Resource.Animation.fade_out);
            }
            image.Click -= photoView_Click;
            image.Click += photoView_Click;
        }
    }
}
