/*
 * Lets the user pick a street of the current city from a searchable list and returns the chosen
 * street's id and name to the calling activity as the result. Streets are read from the local
 * database first. Only when that comes back empty is the list downloaded from the API and saved,
 * and then read from the database again. Typing in the search box filters the in-memory streetList
 * into searchList. The item click handler relies on searchList being null to tell that no filter
 * is active. The static self is set only after the first load has finished.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanviZa
{
    [Activity(Label = "Улицы", ScreenOrientation = ScreenOrientation.Portrait)]
    public class StreetListForm : Activity
    {
        public static StreetListForm self;

        List<Street> streetList;
        /// <summary>
        /// Null while no filter is applied. After any text change it holds the filtered copy, even
        /// when the search text is empty.
        /// </summary>
        List<Street> searchList;
        ListView lvStreet;
        TextView lblEmptyList;
        Button btnRefresh;
        EditText eSearch;
        ImageView pbRefresh;
        ImageView btnClear;
        bool clickItem;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Util.UtilContext = this;
            SetContentView(Resource.Layout.StreetListForm);

            if (Util.IsLight(AppColor.StatusBarBG))
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)((int)Window.DecorView.SystemUiVisibility | (int)SystemUiFlags.LightStatusBar);
            // The light navigation bar flag is set only on SDK 27 or newer, and only when the
            // bottom panel colour is light.
            if ((int)Build.VERSION.SdkInt >= 27 && Util.IsLight(AppColor.ListItemBottomPanelBG))
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)((int)Window.DecorView.SystemUiVisibility | (int)SystemUiFlags.LightNavigationBar);
            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);

            ImageView btnBack = FindViewById<ImageView>(Resource.Id.btnBack);
            lvStreet = FindViewById<ListView>(Resource.Id.lvStreet);
            eSearch = FindViewById<EditText>(Resource.Id.eSearch);
            btnRefresh = FindViewById<Button>(Resource.Id.btnRefresh);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);
            btnClear = FindViewById<ImageView>(Resource.Id.btnClear);
            pbRefresh.SetColor(AppColor.FormTextListView);
            Util.SetTextFont(eSearch, lblEmptyList, btnRefresh);
            if (AppConfig.CaptionImageBG)
                FindViewById<ImageView>(Resource.Id.btnToolbarCaptionBG).Visibility = ViewStates.Visible;
            ((Button)btnRefresh).Text = "Обновить".ToUpper();
            lblEmptyList.Text = "Список улиц пуст";
            eSearch.Hint = $"{"Поиск..."} ({AppSettings.CityAlias})";

            btnBack.Click -= BtnBack_Click;
            btnBack.Click += BtnBack_Click;

            eSearch.TextChanged -= ESearch_TextChanged;
            eSearch.TextChanged += ESearch_TextChanged;

            btnClear.Click -= BtnClear_Click;
            btnClear.Click += BtnClear_Click;
            btnRefresh.SetHidden(true);
            // The lambda does not await LoadStreetList, so the click returns as soon as the reload
            // starts.
            btnRefresh.Click += (sender, e) =>
            {
                LoadStreetList(true);
            };

            // The search box gets focus and the keyboard only after the first load has finished.
            await LoadStreetList();

            eSearch.RequestFocus();
            btnClear.Visibility = ViewStates.Gone;
            Util.ShowKeyboard(this);

            self = this;

        }

        /// <summary>
        /// Reads streets from the database and, if isDownload is true, downloads and saves them
        /// first. All controls are hidden until the outcome is known.
        /// </summary>
        private async Task LoadStreetList(bool isDownload = false)
        {
            pbRefresh.StartProgressBar();
            pbRefresh.Visibility = ViewStates.Visible;
            btnRefresh.Visibility = ViewStates.Gone;
            lblEmptyList.Visibility = ViewStates.Gone;
            lvStreet.Visibility = ViewStates.Gone;
            eSearch.Visibility = ViewStates.Gone;
            btnClear.Visibility = ViewStates.Gone;

            // Clearing the text fires ESearch_TextChanged. On the first load streetList is still
            // null, so that handler returns at once.
            eSearch.Text = string.Empty;

            if (isDownload)
            {
                // Exceptions from the download are not caught here; they leave this method, and
                // the progress spinner is not stopped.
                await DownloadStreetList();
                streetList = await DatabaseHelper.GetStreetListByCityAsync(AppSettings.CityId);
            }
            else
            {


                streetList = await DatabaseHelper.GetStreetListByCityAsync(AppSettings.CityId);
            }

            if (streetList == null || streetList.Count == 0)
            {
                if (isDownload == false)
                {
                    // A local database with no streets triggers one download pass. The recursion
                    // stops there because the nested call has isDownload set to true.
                    await LoadStreetList(true);
                    return;
                }
                // Reached only after a download that still produced no streets, so only the empty
                // label and the refresh button are left on screen.
                lblEmptyList.Visibility = ViewStates.Visible;
                btnRefresh.Visibility = ViewStates.Visible;
                pbRefresh.StopProgressBar();
                pbRefresh.Visibility = ViewStates.Gone;
                lvStreet.Visibility = ViewStates.Gone;
                eSearch.Visibility = ViewStates.Gone;
                btnClear.Visibility = ViewStates.Gone;
                return;
            }
            // Resets the filter so that taps read from the full list adapter.
            searchList = null;
            lvStreet.Adapter = new StreetListAdapter(this, streetList);
            lvStreet.ItemClick -= listView_ItemClick;
            lvStreet.ItemClick += listView_ItemClick;
            lvStreet.Visibility = ViewStates.Visible;
            eSearch.Visibility = ViewStates.Visible;
            btnClear.Visibility = ViewStates.Gone;
            lblEmptyList.Visibility = ViewStates.Gone;
            pbRefresh.StopProgressBar();
            pbRefresh.Visibility = ViewStates.Gone;
            btnRefresh.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Downloads the street list and stores it locally. The saved revision is updated only when
        /// the save succeeds, so the stored revision never points to data that was not written.
        /// </summary>
        private async Task DownloadStreetList()
        {
            var result = await ApiDeliveryWorker.GetStreetListAsync();
            // A null API result leaves both the database and the revision unchanged.
            if (result == null)
                return;
            var isSave = DatabaseHelper.SaveStreetList(result.StreetList);
            if (!isSave)
                return;
            AppSettings.Update(AppSettings.RevisionClient, RevisionType.StreetList, result.Revision);
        }

        protected async void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (clickItem)
                return;
            clickItem = true;
            try
            {
                // With no active filter, the item comes from the bound adapter. With a filter, it
                // comes from searchList, which is the list that adapter holds.
                var strId = searchList == null ? ((StreetListAdapter)((AdapterView)sender).Adapter)[e.Position].Id : searchList[e.Position].Id;
                var strName = searchList == null ? ((StreetListAdapter)((AdapterView)sender).Adapter)[e.Position].Name : searchList[e.Position].Name;

                var intent = new Intent(this, typeof(AddressListForm));
                intent.PutExtra("ResultFromActivity", "StreetList");
                intent.PutExtra("paramUpdateActivityType", "street");
                intent.PutExtra("paramStreetId", strId.ToString());
                intent.PutExtra("paramStreetName", strName);
                // Only this Ok result carries the street back to the caller. Leaving by the back
                // button or the back arrow returns no street.
                SetResult(Result.Ok, intent);

                CloseForm();
            }
            finally
            {
                // The guard stays set for 1.5 seconds, even though the form is already finishing.
                await Task.Delay(1500);
                clickItem = false;
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Back navigation uses the same slide-out-right exit animation as CloseForm, with no
            // enter animation.
            OverridePendingTransition(0, Resource.Animation.slide_out_right);
        }

        private void CloseForm()
        {
            Finish();
            OverridePendingTransition(0, Resource.Animation.slide_out_right);
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            CloseForm();
        }

        private void ESearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Does nothing before the first database load has produced a list.
            if (streetList == null)
                return;
            // The match is a case-insensitive substring test; for example, "main" matches "Main
            // Street". Empty text matches every street, so clearing the box restores the full
            // list.
            searchList = streetList.Where(x => x.Name.ToLower().Contains(eSearch.Text.ToLower())).ToList();
            lvStreet.Adapter = new StreetListAdapter(this, searchList);

            // The clear button appears only while there is text to clear.
            btnClear.Visibility = string.IsNullOrEmpty(eSearch.Text) ? ViewStates.Gone : ViewStates.Visible;
        }

        private void BtnClear_Click(object sender, EventArgs e)
        {
            // Setting empty text fires ESearch_TextChanged, which restores the full list and hides
            // this button.
            eSearch.Text = string.Empty;
            Util.ShowKeyboard(this);
        }
    }
}
