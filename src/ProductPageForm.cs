/*
 * Shows products as swipeable pages in a ViewPager built by ProductForm from the launching intent,
 * starting at "paramPosition". Product and Sticker image updates from
 * AppDelegate.Sender.OnUpdateImage are applied at once while the form is visible. Updates that
 * arrive while paused are held and replayed with their kind on the next resume. On close, the
 * activity returns the final page to its caller when that page differs from the start page. On
 * creation it can send a product-select event to Metrica, using the intent's name and code.
 */
using System;
using Android.App;
using Android.Runtime;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Android.OS;
using Android.Content;
using Android.Graphics;

namespace LanviZa
{
    [ActivityAttribute(Label = "Продукт", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ProductPageForm : Android.App.Activity
    {
        public static ProductPageForm self;

        ViewPager vPager;

        /// <summary>
        /// Page index the form opened on; CloseForm compares against it to decide whether to return
        /// a result.
        /// </summary>
        int position;

        bool isFormVisible;
        bool isUpdateImage;
        /// <summary>
        /// Keeps only the latest update received while paused, together with its kind, so the
        /// replay targets the right Product or Sticker image.
        /// </summary>
        TabHostForm.UpdateImageProgress updateImage;

        void SubscribeEvent()
        {
            // Detaching first means a repeated call still leaves a single handler attached.
            UnSubscribeEvent();
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
            // Marks the form visible from creation, so the first OnResume returns without a
            // replay.
            isFormVisible = true;
        }
        void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
        }

        void OnResumeForm()
        {
            if (isFormVisible)
                return;
            isFormVisible = true;
            if (isUpdateImage && updateImage != null)
                UpdateImage(updateImage.ItemId, updateImage.FileName, updateImage.Kind);
        }

        void OnStopForm()
        {
            isFormVisible = false;
            // Clearing on pause means a resume replays only updates that arrived during this
            // pause.
            updateImage = null;
        }

        void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            if (kind == TabHostForm.UpdateImageProgress.KindImage.Product || kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
            {
                if (isFormVisible)
                {
                    // RunOnUiThread runs the pager change on the UI thread, whichever thread
                    // raised the event. The kind is passed through to ProductForm.UpdateImage.
                    RunOnUiThread(() => UpdateImage(id, fileName, kind));
                }
                else
                {
                    updateImage = new TabHostForm.UpdateImageProgress(kind, id, fileName);
                }
                isUpdateImage = !isFormVisible;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.viewpager);
            Window.AddFlags(WindowManagerFlags.TranslucentStatus);

            if (Util.IsLight(AppColor.ProductPhotoEmptyBG))
            {
                var flags = (int)Window.DecorView.SystemUiVisibility;
                flags |= (int)SystemUiFlags.LightStatusBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }
            // LightNavigationBar takes effect only from API level 27.
            if ((int)Build.VERSION.SdkInt >= 27)
            {
                if (Util.IsLight(AppColor.ListItemBottomPanelBG))
                {
                    var flags = (int)Window.DecorView.SystemUiVisibility;
                    flags |= (int)SystemUiFlags.LightNavigationBar;
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
                }
            }
            Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);
            Window.SetStatusBarColor(Color.Transparent);

            position = Intent.GetIntExtra("paramPosition", 0);
            // Name and code are read only for the Metrica event below.
            string name = Intent.GetStringExtra("paramName");
            string code = Intent.GetStringExtra("paramCode");
            // A negative position falls back to the first page.
            if (position < 0)
                position = 0;

            vPager = FindViewById<ViewPager>(Resource.Id.vPager);
            // Page gap converted from dp to pixels; e.g. 8 at density 3.0 gives 24 px.
            vPager.PageMargin = Convert.ToInt16(AppConfig.ActionCellMarginLeft * ApplicationContext.Resources.DisplayMetrics.Density);
            vPager.Adapter = new ProductForm(this, Intent);
            vPager.SetCurrentItem(position, false);

            SubscribeEvent();
            // The product-select event is sent only when the bonus system is active and the config
            // enables it.
            if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListProductSelect)
            {
                Metrica.EventProductSelect(AppSettings.OwnerPhone, name, code);
            }
            self = this;
        }

        void VPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            ProductForm.ViewHolder holder = null;
            for (int i = 0; i < vPager.ChildCount; i++)
            {
                if (vPager.GetChildAt(i).Tag != null &&
                    vPager.GetChildAt(i).Tag is ProductForm.ViewHolder &&
                    ((ProductForm.ViewHolder)vPager.GetChildAt(i).Tag).Position == e.Position)
                    holder = (ProductForm.ViewHolder)vPager.GetChildAt(i).Tag;
            }
            if (holder == null)
                return;
            holder.sv.Post(() =>
            {
                holder.sv.ScrollTo(0, 0);
            });
        }

        public void UpdateImage(Guid productId, string fileName, TabHostForm.UpdateImageProgress.KindImage kind)
        {
            ProductForm.UpdateImage(vPager, productId, fileName, kind);
        }

        public override void OnBackPressed()
        {
            // Back skips the base handler and goes through CloseForm with the page currently
            // shown, so the result logic runs.
            CloseForm(vPager.CurrentItem);
        }

        public void CloseForm(int position)
        {
            ProductPageForm.self = null;
            // No result is set when the user is back on the opening page. E.g. opened at 3 and
            // closed at 5 returns paramPosition 5, which the hosting group uses to scroll its list
            // to that product.
            if (this.position != position)
            {
                Intent intent = new Intent();
                intent.PutExtra("paramPosition", position);
                SetResult(Result.Ok, intent);
            }
            // SetResult is called before Finish, since the result is delivered when the activity
            // finishes.
            Finish();
            OverridePendingTransition(0, Resource.Animation.slide_out_right);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                vPager?.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void OnResume()
        {
            base.OnResume();
            OnResumeForm();
        }

        protected override void OnPause()
        {
            base.OnPause();
            OnStopForm();
        }

        protected override void OnDestroy()
        {
            UnSubscribeEvent();
            base.OnDestroy();
        }
    }
}
