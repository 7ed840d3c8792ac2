/*
 * Supplies the pages of a ViewPager, one per marketing action in the list passed in.
 * InstantiateItem inflates a page, stores the action id as a string in view tags, sizes the image
 * and loads it through GroupListCell.LoadImage, then adds the page to the pager. The returned view
 * doubles as the page key that IsViewFromObject and DestroyItem rely on. A tap on the page's
 * action text parses the tag back into a Guid and raises OnItemClick.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Java.Lang;

namespace LanviZa
{
    public class ActionPageAdapter : PagerAdapter
    {
        public delegate void eOnItemClick(Guid id);
        public event eOnItemClick OnItemClick;

        private readonly Android.Content.Context context;
        private readonly List<MarketingAction> actionList;
        /// <summary>
        /// Fraction of the pager width that each page takes; GetPageWidth returns it unchanged for
        /// every position.
        /// </summary>
        private readonly float scale;

        public int ViewPhotoWidth { get; }
        public int ViewPhotoHeight { get; }

        public ActionPageAdapter(Android.Content.Context context, List<MarketingAction> actionList, int viewPhotoWidth, int viewPhotoHeight, float scale)
        {
            this.context = context;
            this.actionList = actionList;
            this.ViewPhotoWidth = viewPhotoWidth;
            this.ViewPhotoHeight = viewPhotoHeight;
            this.scale = scale;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // A null list or a position past the end yields no page instead of throwing; Count
            // reports 0 for a null list, so the pager normally never asks for such a position.
            if (actionList == null || actionList.Count <= position)
            {
                return null;
            }

            var action = actionList[position];
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.actions_itempage, container, false);

            TextView actionItem = itemView.FindViewById<TextView>(Resource.Id.vAction);
            actionItem.Tag = action.Id.ToString();

            LinearLayout vPhotoBack = itemView.FindViewById<LinearLayout>(Resource.Id.vPhotoBack);
            vPhotoBack.Tag = action.Id.ToString();

            TextView txtActionName = itemView.FindViewById<TextView>(Resource.Id.txtActionName);
            Util.SetTextFont(txtActionName);
            txtActionName.Text = action.Name;

            ImageView imageView = itemView.FindViewById<ImageView>(Resource.Id.ivPhotoAction);
            imageView.Tag = action.SmallImageId.ToString();

            // Only the height is fixed here, and the width follows the parent; ViewPhotoWidth only
            // reaches the image loader as the resize width.
            var layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, ViewPhotoHeight);
            imageView.LayoutParameters = layoutParams;
            imageView.RequestLayout();

            void OnClick(object sender, EventArgs l)
            {
                // The sender's tag holds the action id written above, so parsing it gives back the
                // Guid; a tag that isn't a Guid string would make the constructor throw.
                OnItemClick?.Invoke(new Guid(((TextView)sender).Tag.ToString()));
            }

            actionItem.Click -= OnClick;
            actionItem.Click += OnClick;

            // An image is loaded only when the action has one and its file is present locally; in
            // every other case the bitmap is cleared, so the page shows no picture.
            if (action.IsImageExist)
            {
                string photoFileName = DatabaseHelper.GetPhotoFileName(action.Id, action.SmallImageId, 0);
                if (DatabaseHelper.CheckPhoto(photoFileName))
                {
                    GroupListCell.LoadImage(imageView, photoFileName, ViewPhotoWidth, ViewPhotoHeight, AppConfig.ActionCellRound, "all");
                }
                else
                {
                    imageView.SetImageBitmap(null);
                }
            }
            else
            {
                imageView.SetImageBitmap(null);
            }

            ((ViewPager)container).AddView(itemView);
            return itemView;
        }

        [Obsolete]
        public override void DestroyItem(View container, int position, Java.Lang.Object @object)
        {
            ((ViewPager)container).RemoveView(@object as View);
        }

        public override float GetPageWidth(int position)
        {
            // For example, 0.85 makes each page 85% of the pager width, so part of the next page
            // stays visible.
            return scale;
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            // InstantiateItem returns the page view itself as the key, so reference equality is
            // enough to match them.
            return view == @object;
        }

        public override int Count => actionList?.Count ?? 0;

        /// <summary>
        /// Loads a file into an existing image view with the action rounding; when the file is
        /// missing locally it shows a drawable, whereas InstantiateItem clears the bitmap instead.
        /// </summary>
        public static void ReloadImage(ImageView imgPhoto, string fileName, int viewPhotoWidth, int viewPhotoHeight)
        {
            if (DatabaseHelper.CheckPhoto(fileName))
            {
                GroupListCell.LoadImage(imgPhoto, fileName, viewPhotoWidth, viewPhotoHeight, AppConfig.ActionCellRound, "all");
            }
            else
            {
                imgPhoto.SetImageResource(Resource.Drawable.panel_header_bottom);
            }
        }
    }
}
