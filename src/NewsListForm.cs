/*
 * Shows a list of news items fetched from the API, opens an item's link through a view intent when
 * it is tapped, and then fills in missing thumbnails in the background. OnCreate wires the views
 * and awaits DownloadNews. DownloadNews swaps the list for a spinner, loads newsList and binds it
 * through NewsListAdapter; when data arrived, it starts LoadNewsImage without awaiting it.
 * newsList is the shared state: the adapter, the click handler and the image loop all index it by
 * list position. The static self is set only after the first download has finished.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Android.Webkit.WebSettings;

namespace LanviZa
{
    [Activity(Label = "Новости", ScreenOrientation = ScreenOrientation.Portrait)]
    public class NewsListForm : Activity
    {
        /// <summary>
        /// Stays null until OnCreate's first DownloadNews completes, so code reading it before then
        /// sees no instance.
        /// </summary>
        public static NewsListForm self;

        List<News> newsList;
        ListView lvNews;

        ImageView btnRefresh;
        ImageView pbRefresh;
        ImageView pbStatus;
        TextView lblEmptyList;
        /// <summary>
        /// Guard flag that turns every item tap after the first into a no-op for 1.5 seconds.
        /// </summary>
        bool clickItem;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.NewsListForm);

            if (Util.IsLight(AppColor.StatusBarBG))
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LightStatusBar);
            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(Color.Transparent);
            Util.UtilContext = this;

            var btnBack = FindViewById<Button>(Resource.Id.btnBack);
            btnRefresh = FindViewById<ImageView>(Resource.Id.btnRefresh);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
            pbStatus = FindViewById<ImageView>(Resource.Id.pbStatus);
            lvNews = FindViewById<ListView>(Resource.Id.lvProduct);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);

            pbRefresh.SetColor(AppColor.FormTextListView);
            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(lblEmptyList);
            if (AppConfig.CaptionImageBG)
                FindViewById<ImageView>(Resource.Id.btnToolbarCaptionBG).Visibility = ViewStates.Visible;
            btnBack.Text = UtilShared.ToUpper("Новости", AppConfig.CaptionTextUpper);
            lblEmptyList.Text = "Список новостей пуст";

            // Removing before adding keeps exactly one handler attached even if the subscription
            // runs more than once.
            btnBack.Click -= BtnBack_Click;
            btnBack.Click += BtnBack_Click;
            btnRefresh.Click -= BtnRefresh_Click;
            btnRefresh.Click += BtnRefresh_Click;

            pbStatus.Visibility = ViewStates.Gone;
            pbStatus.StopProgressBar();

            // self is assigned only after this await returns, so it is null while the first
            // download is in progress.
            await DownloadNews();
            self = this;
        }

        /// <summary>
        /// Fetches the news list and binds it to the ListView, with the refresh spinner shown for
        /// the whole fetch.
        /// </summary>
        private async Task DownloadNews()
        {
            StartRefreshAnimation();
            try
            {
                try
                {
                    // A failed fetch is swallowed and leaves newsList at its previous value, so a
                    // failed refresh still shows the last list that loaded.
                    newsList = await ApiOtherWorker.GetNewsListAsync();
                }
                catch { }

                if (newsList == null)
                    return;

                lvNews.Adapter = new NewsListAdapter(this, newsList);
                // Detach before attach so that repeated refreshes do not stack click handlers.
                lvNews.ItemClick -= listView_ItemClick;
                lvNews.ItemClick += listView_ItemClick;
            } finally
            {
                StopRefreshAnimation();
            }

            // Fire-and-forget: LoadNewsImage is async void, so DownloadNews returns while
            // thumbnails are still downloading.
            LoadNewsImage();
        }

        private void StartRefreshAnimation()
        {
            lblEmptyList.Visibility = ViewStates.Gone;
            lvNews.Visibility = ViewStates.Gone;
            pbRefresh.StartProgressBar();
            btnRefresh.Visibility = ViewStates.Gone;
        }

        private void StopRefreshAnimation()
        {
            pbRefresh.StopProgressBar();
            btnRefresh.Visibility = ViewStates.Visible;
            // The list and the empty label are mutually exclusive: a null or empty newsList shows
            // only the label.
            lvNews.Visibility = newsList == null || newsList.Count == 0 ? ViewStates.Gone : ViewStates.Visible;
            lblEmptyList.Visibility = newsList == null || newsList.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        private async void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (clickItem)
                return;
            clickItem = true;
            try
            {
                var item = newsList[e.Position];
                OpenNews(item.FullUrl, item.Name);
            }
            finally
            {
                // The delay runs even if opening the link throws, so the guard is always released
                // 1.5 seconds after the tap.
                await Task.Delay(1500);
                clickItem = false;
            }
        }

        private void OpenNews(string url, string name)
        {
            // A null or empty URL makes the tap do nothing.
            if (!string.IsNullOrEmpty(url))
                try
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse(url);
                    var intent = new Intent(Intent.ActionView, uri);
                    StartActivity(intent);
                }
                catch
                {
                    // Any exception from parsing the URI or starting the activity is turned into a
                    // short toast instead of a crash.
                    Util.ToastShow("Не удается открыть ссылку", ToastLength.Short, this);
                }
        }

        private async void LoadNewsImage()
        {
            // The status spinner replaces the refresh button while thumbnails load, so a new
            // refresh cannot be started until the loop finishes.
            pbStatus.StartProgressBar();
            pbStatus.Visibility = ViewStates.Visible;
            btnRefresh.Visibility = ViewStates.Gone;
            try
            {
                for (int i = 0; i < newsList.Count; i++)
                {
                    if (newsList[i].IsImageExist)
                    {
                        // Items whose image is already stored under the "news" key are skipped, so
                        // only missing thumbnails are downloaded.
                        var isDownload = DatabaseHelper.CheckPhoto("news", newsList[i].ImageId.Value);

                        if (!isDownload)
                        {
                            byte[] b;
                            try
                            {
                                b = await UtilShared.GetImage(newsList[i].ImageUrl, newsList[i].Name);
                            }
                            catch
                            {
                                // A failed download skips just this item; the loop carries on with
                                // the next one.
                                continue;
                            }

                            if (b != null)
                            {

                                try
                                {
                                    await DatabaseHelper.AddImageAsync("news", newsList[i].ImageId.Value, newsList[i].ImageUrl, string.Empty, b, AppSettings.ImageSizeSmall, false);
                                }
                                catch
                                {
                                    // A failed save also skips only this item, and its row is not
                                    // refreshed.
                                    continue;
                                }
                                // Converts the list position into an index among the visible child
                                // views; for example, item 7 with first visible position 5 is
                                // child 2. Off-screen rows give null and are left for the adapter
                                // to draw.
                                var container = lvNews.GetChildAt(i - lvNews.FirstVisiblePosition);
                                if (container != null)
                                {
                                    var fileName = DatabaseHelper.GetPhotoFileName("news", newsList[i].ImageId.Value, AppSettings.ImageSizeFull);
                                    ProductListAdapter.LoadImage(container.FindViewById<ImageView>(Resource.Id.imgPhoto), fileName, -1, -1);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // The finally block restores the refresh button even if the loop throws.
                pbStatus.Visibility = ViewStates.Gone;
                pbStatus.StopProgressBar();
                btnRefresh.Visibility = ViewStates.Visible;
            }
            try
            {
                // Passes, as strings, the image ids of every news item that has one. The call is
                // not awaited, and any exception thrown synchronously is swallowed.
                DatabaseHelper.DeletePhotoAsync("news", newsList.Where(n => n.ImageId.HasValue).Select(x => x.ImageId.ToString()).ToList());
            }
            catch { }
        }

        private async Task<Bitmap> DownloadImageAsync(string url, Guid id)
        {
            byte[] b;
            try
            {
                b = await UtilShared.GetImage(url, "Изображение новости");
            }
            catch
            {
                b = null;
            }
            if (b != null)
            {
                try
                {
                    return await DatabaseHelper.AddImageAsync("news", id, url, string.Empty, b, AppSettings.ImageSizeSmall, false);
                }
                catch
                {
                    return null;
                }
            }
            else
                return null;
        }

        private async void BtnRefresh_Click(object sender, EventArgs e)
        {
            await DownloadNews();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            (Parent as MenuActivityGroup)?.OnBackPressed();
        }
    }
}
