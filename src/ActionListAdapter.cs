/*
 * Binds a list of marketing actions to list rows. Each row view is inflated and sized once, then
 * reused through a ViewHolder kept in its Tag. The constructor works out the pixel height of the
 * card and reads the height of the parent tab bar, and every newly inflated row uses both. GetView
 * fills a row on each bind: it loads the photo from a local file or shows a placeholder, formats
 * the date range, sets the name and description, and shows the bottom padding only on the last
 * row. The static LoadImage picks one of four Picasso pipelines from the crop and rounding
 * settings, and other code can call it as well.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Square.Picasso;
using Java.IO;

namespace LanviZa
{
    public class ActionListAdapter : BaseAdapter<MarketingAction>
    {
        /// <summary>
        /// Count and the indexer read this list directly, so a caller that changes the same list
        /// should then call NotifyDataSetChanged.
        /// </summary>
        List<MarketingAction> items;

        readonly Activity context;

        /// <summary>
        /// A value of -1 for imageWidth or imageHeight means LoadImage falls back to the product
        /// image dimension resources. cardHeight and tabWidgetHeight are in pixels.
        /// </summary>
        readonly int imageWidth, imageHeight, cardHeight, tabWidgetHeight;

        public ActionListAdapter(Activity context, List<MarketingAction> items, int imageWidth = -1, int imageHeight = -1)
        {
            this.context = context;
            this.items = items;
            this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;

            // Density turns dp into pixels. With no explicit height, a photo height of 100 and
            // margins of 8 and 8 at density 2 give (100+8+8)*2 = 232 px. An explicit imageHeight
            // is added unscaled, so 300 with the same margins gives 300+32 = 332 px.
            var scale = context.Resources.DisplayMetrics.Density;
            if (imageHeight == -1)
            {
                cardHeight = (int)((AppConfig.ListItemPhotoHeight + AppConfig.ListItemPhotoMarginTop + AppConfig.ListItemPhotoMarginBottom) * scale);
            }
            else
            {
                cardHeight = imageHeight + (int)((AppConfig.ListItemPhotoMarginTop + AppConfig.ListItemPhotoMarginBottom) * scale);
            }

            // The null-conditional chain gives a height of 0 when there is no parent activity or
            // no TabHost. The height is read only once, here.
            var tabWidget = context?.Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost);
            tabWidgetHeight = tabWidget?.TabWidget?.MeasuredHeight ?? 0;
        }

        public override long GetItemId(int position)
        {
            // The id is the row position, not the item's Id.
            return position;
        }

        public override MarketingAction this[int position]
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
            ViewHolder holder;

            // Finding views, setting fonts and sizing run only for a new row. A recycled row skips
            // all of this and reuses the holder stored in its Tag.
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.LayoutListActionItem, null);

                holder = new ViewHolder();

                holder.vCard = convertView.FindViewById<RelativeLayout>(Resource.Id.vCard);
                holder.imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.imgPhoto);
                // The placeholder branch below may switch a recycled image to FitCenter. LoadImage
                // switches it back to CenterCrop.
                if (AppConfig.ListItemPhotoCenterCrop) { holder.imgPhoto.SetScaleType(ImageView.ScaleType.CenterCrop); }

                holder.lblDate = convertView.FindViewById<TextView>(Resource.Id.lblDate);
                Util.SetTextFont(holder.lblDate);
                holder.lblDate.SetTextColor(AppColor.DescriptionText);

                holder.lblName = convertView.FindViewById<TextView>(Resource.Id.lblName);
                Util.SetTextFont(AppConfig.ProductTextBold, AppConfig.ProductTextFont, holder.lblName);

                holder.lblDescription = convertView.FindViewById<TextView>(Resource.Id.lblDescription);
                Util.SetTextFont(holder.lblDescription);

                holder.lblSelector = convertView.FindViewById<TextView>(Resource.Id.lblSelector);
                holder.vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.vPaddingBottom);
                holder.separator = convertView.FindViewById<TextView>(Resource.Id.separator);

                // The card and the selector overlay get the same cardHeight, so the overlay covers
                // the whole card.
                holder.vCard.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, cardHeight);
                holder.lblSelector.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, cardHeight);
                holder.lblSelector.RequestLayout();
                holder.imgPhoto.RequestLayout();
                holder.vCard.RequestLayout();
                holder.lblSelector.RequestLayout();

                // The cast needs the parent of vPaddingBottom to be a LinearLayout in the row
                // layout. The margin leaves space as tall as the tab bar under the last row.
                var paddingBottom = (LinearLayout.LayoutParams)holder.vPaddingBottom.LayoutParameters;
                paddingBottom.BottomMargin = tabWidgetHeight;
                holder.vPaddingBottom.LayoutParameters = paddingBottom;

                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            var item = items[position];

            holder.vCard.Visibility = ViewStates.Visible;
            Overload.SetIdentity(holder.vCard, item.Id);

            holder = (ViewHolder)convertView.Tag;

            holder.imgPhoto.Tag = item.Name;
            // Cancelling any pending Picasso load for a recycled ImageView stops the image of an
            // earlier position from arriving after this bind.
            Picasso.Get().CancelRequest(holder.imgPhoto);
            // There are three cases. If the image is marked present and the file exists, it is
            // loaded. If it is marked present but the file is missing, a grey placeholder is
            // fitted. If there is no image, the view is cleared.
            if (item.IsImageExist)
            {
                var fileName = DatabaseHelper.GetPhotoFileName(item.Id, item.ImageId);
                if (DatabaseHelper.CheckPhoto(fileName))
                {
                    LoadImage(holder.imgPhoto, fileName, imageWidth, imageHeight);
                }
                else
                {
                    if (AppConfig.ListItemPhotoCenterCrop) { holder.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);}
                    holder.imgPhoto.SetImageResource(Resource.Mipmap.PhotoGrey);
                }
            }
            else
            {
                holder.imgPhoto.SetImageDrawable(null);
            }

            // With only a start date the text is "dd.MM.yyyy". With only an end date it is that
            // date alone. With both it is "from - to". With neither the string stays empty and the
            // label is hidden.
            var sDate = string.Empty;
            if (item.PeriodFrom.HasValue)
            {
                sDate += item.PeriodFrom.Value.ToString("dd.MM.yyyy");
            }
            if (item.PeriodTo.HasValue)
            {
                sDate = $"{(sDate.IsNotNull() ? sDate + " - " : string.Empty)}{item.PeriodTo.Value.ToString("dd.MM.yyyy")}";
            }
            holder.lblDate.SetVisible(sDate.IsNotNull(), true);
            holder.lblDate.SetText(sDate);

            // When there is a description, the name is capped at two lines and the description is
            // shown. Otherwise the name is set through EllipsizedText and the description is
            // removed from the layout. A null name stays null through ?.ToUpper().
            if (!string.IsNullOrEmpty(item.Description))
            {
                holder.lblName.SetMaxLines(2);
                holder.lblName.SetText(AppConfig.ProductTextUpper ? item.Name?.ToUpper() : item.Name);
                holder.lblDescription.Visibility = ViewStates.Visible;
                holder.lblDescription.EllipsizedText(item.Description);
            }
            else
            {
                holder.lblName.EllipsizedText(AppConfig.ProductTextUpper ? item.Name?.ToUpper() : item.Name);
                holder.lblDescription.Visibility = ViewStates.Gone;
            }
            
            // Bottom padding appears only on the last row. The separator appears only when the
            // setting allows it and the row is not the first, so no line is drawn above the first
            // row.
            holder.vPaddingBottom.SetVisible(position == items.Count - 1, true);
            holder.separator.SetVisible(AppConfig.ListItemSeparatorShow && position > 0, true);
            return convertView;
        }

        /// <summary>
        /// Returns without doing anything when the view is null. Width and height of -1 are
        /// replaced by dimension resources, which GetDimension returns in pixels and the cast
        /// truncates. Each of the four pipelines resizes to width by height. A positive
        /// ListItemPhotoRound adds a RoundTransform, and the crop setting chooses CenterCrop or
        /// CenterInside.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName, int width = -1, int height = -1)
        {
            if (imageView == null) { return; }
            if (width == -1) { width = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.ProductImageWidth); }
            if (height == -1) { height = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.ProductImageHeight); }

            if (AppConfig.ListItemPhotoCenterCrop) { imageView.SetScaleType(ImageView.ScaleType.CenterCrop); }

            if (AppConfig.ListItemPhotoRound > 0)
            {
                if (AppConfig.ListItemPhotoCenterCrop)
                {
                    Picasso.Get().Load(new File(fileName)).CenterCrop().Resize(width, height)
                        .Transform(new RoundTransform(AppConfig.ListItemPhotoRound, AppConfig.ListItemPhotoRoundType)).Into(imageView);
                }
                else
                {
                    Picasso.Get().Load(new File(fileName)).CenterInside().Resize(width, height)
                        .Transform(new RoundTransform(AppConfig.ListItemPhotoRound, AppConfig.ListItemPhotoRoundType)).Into(imageView);
                }
            }
            else
            {
                if (AppConfig.ListItemPhotoCenterCrop)
                {
                    Picasso.Get().Load(new File(fileName)).CenterCrop().Resize(width, height).Into(imageView);
                }
                else
                {
                    Picasso.Get().Load(new File(fileName)).CenterInside().Resize(width, height).Into(imageView);
                }
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public RelativeLayout vCard = null;
            public ImageView imgPhoto = null;
            public TextView lblDate = null;
            public TextView lblName = null;
            public TextView lblDescription = null;
            public TextView lblSelector = null;
            public TextView vPaddingBottom = null;
            public TextView separator = null;
        }
    }
}
