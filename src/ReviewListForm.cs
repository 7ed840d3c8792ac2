/*
 * Shows reviews fetched from the API as a list. Each row shows the reviewer's name, the date, a
 * five-star rating and the comment text. OnCreate sets up the views and awaits DownloadReview,
 * which shows a spinner, loads reviewList and binds it through ReviewListAdapter. The refresh
 * button repeats that same download. The static self is set only after the first load has
 * finished.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanviZa
{
    [Activity(Label = "Отзывы", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ReviewListForm : Activity
    {
        /// <summary>
        /// Stays null until OnCreate's first DownloadReview has completed.
        /// </summary>
        public static ReviewListForm self;

        List<Review> reviewList;
        ListView lvReview;
        ImageView btnRefresh;
        ImageView pbRefresh;
        TextView lblEmptyList;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ReviewListForm);

            if (Util.IsLight(AppColor.StatusBarBG))
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LightStatusBar);
            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(Color.Transparent);
            Util.UtilContext = this;

            var btnBack = FindViewById<Button>(Resource.Id.btnBack);
            btnRefresh = FindViewById<ImageView>(Resource.Id.btnRefresh);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
            lvReview = FindViewById<ListView>(Resource.Id.lvReview);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);
            // This button gets a font and a label here but no click handler.
            Button btnAdd = FindViewById<Button>(Resource.Id.btnAdd);

            pbRefresh.SetColor(AppColor.FormTextListView);
            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(btnAdd, lblEmptyList);
            if (AppConfig.CaptionImageBG)
                FindViewById<ImageView>(Resource.Id.btnToolbarCaptionBG).Visibility = ViewStates.Visible;
            btnBack.Text = UtilShared.ToUpper("Отзывы", AppConfig.CaptionTextUpper);
            lblEmptyList.Text = "Список отзывов пуст";
            btnAdd.Text = "Оставить отзыв".ToUpper();

            btnBack.Click -= BtnBack_Click;
            btnBack.Click += BtnBack_Click;
            btnRefresh.Click -= BtnRefresh_Click;
            btnRefresh.Click += BtnRefresh_Click;

            // self is assigned only after this await, so it is null while the first download runs.
            await DownloadReview();
            self = this;
        }

        /// <summary>
        /// Loads reviews and binds them, with the refresh spinner shown for the whole fetch.
        /// </summary>
        private async Task DownloadReview()
        {
            StartRefreshAnimation();
            try
            {
                try
                {
                    reviewList = await ApiOtherWorker.GetReviewListAsync();
                }
                catch
                {
                    // A failure is stored as null rather than keeping the old list, so a failed
                    // refresh shows the empty label instead of stale reviews.
                    reviewList = null;
                }
                // Clearing the adapter first means nothing from the previous load stays bound when
                // the fetch returned no list.
                lvReview.Adapter = null;
                if (reviewList == null)
                    return;

                lvReview.Adapter = new ReviewListAdapter(this, reviewList);
            } finally
            {
                StopRefreshAnimation();
            }
        }

        private async void BtnRefresh_Click(object sender, EventArgs e)
        {
            await DownloadReview();
        }

        private void StartRefreshAnimation()
        {
            lblEmptyList.Visibility = ViewStates.Gone;
            lvReview.Visibility = ViewStates.Gone;
            btnRefresh.Visibility = ViewStates.Gone;
            pbRefresh.StartProgressBar();
            pbRefresh.Visibility = ViewStates.Visible;
        }

        public void StopRefreshAnimation()
        {
            // Unlike the news form, this one also hides the spinner view itself, so that view is
            // visible only during a fetch.
            pbRefresh.Visibility = ViewStates.Gone;
            pbRefresh.StopProgressBar();
            btnRefresh.Visibility = ViewStates.Visible;
            // Either the list or the empty label is shown, never both; a null or empty reviewList
            // selects the label.
            lvReview.Visibility = reviewList == null || reviewList.Count == 0 ? ViewStates.Gone : ViewStates.Visible;
            lblEmptyList.Visibility = reviewList == null || reviewList.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            (Parent as MenuActivityGroup)?.OnBackPressed();
        }
    }

    /// <summary>
    /// Binds a list of reviews to ReviewListRow views, recycling the rows the ListView passes back.
    /// </summary>
    public class ReviewListAdapter : BaseAdapter<Review>
    {
        List<Review> items;
        Activity context;

        public ReviewListAdapter(Activity context, List<Review> items)
        {
            this.context = context;
            this.items = items;
        }

        public override long GetItemId(int position)
        {
            // Row ids are just positions, so they change whenever the list is replaced.
            return position;
        }

        public override Review this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];

            var view = convertView;
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.ReviewListRow, null);
            var lblName = view.FindViewById<TextView>(Resource.Id.lblName);
            var lblDate = view.FindViewById<TextView>(Resource.Id.lblDate);
            var img1 = view.FindViewById<ImageView>(Resource.Id.imgStar1);
            var img2 = view.FindViewById<ImageView>(Resource.Id.imgStar2);
            var img3 = view.FindViewById<ImageView>(Resource.Id.imgStar3);
            var img4 = view.FindViewById<ImageView>(Resource.Id.imgStar4);
            var img5 = view.FindViewById<ImageView>(Resource.Id.imgStar5);
            var txtComment = view.FindViewById<TextView>(Resource.Id.txtComment);

            // The rows are recycled, so every field is set again on each call; nothing may be left
            // from the review this view showed before.
            Util.SetTextFont(false, AppConfig.ProductTextFont, lblName);
            Util.SetTextFont(lblDate, txtComment);
            lblName.Text = item.Name;
            lblDate.Text = item.Date.ToString("dd.MM.yyyy");
            // Invisible rather than Gone keeps the date's space in the layout, so rows without a
            // date stay aligned.
            lblDate.Visibility = item.Date == DateTime.MinValue ? ViewStates.Invisible : ViewStates.Visible;
            // Star n is filled when Rate is at least n. For example, Rate 3 fills stars 1 to 3 and
            // leaves 4 and 5 light. A Rate of 0 or less leaves all five light, and a Rate above 5
            // fills all five.
            img1.SetImageResource(item.Rate < 1 ? Resource.Drawable.star_light : Resource.Drawable.star);
            img2.SetImageResource(item.Rate < 2 ? Resource.Drawable.star_light : Resource.Drawable.star);
            img3.SetImageResource(item.Rate < 3 ? Resource.Drawable.star_light : Resource.Drawable.star);
            img4.SetImageResource(item.Rate < 4 ? Resource.Drawable.star_light : Resource.Drawable.star);
            img5.SetImageResource(item.Rate < 5 ? Resource.Drawable.star_light : Resource.Drawable.star);
            txtComment.Text = item.Text;
            // The bottom delimiter is requested only for the last row, so the list ends with one
            // closing line.
            view.FindViewById<TextView>(Resource.Id.bottomDelimiter).SetVisible(position == items.Count - 1);
            // The top delimiter depends on the config flag and is never shown on the first row, so
            // separators appear only between rows.
            view.FindViewById<TextView>(Resource.Id.topDelimiter).SetVisible(AppConfig.ListItemSeparatorShow && position > 0);

            return view;
        }
    }
}
