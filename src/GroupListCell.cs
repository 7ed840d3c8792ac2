/*
 * Renders one group tile: a sized, tagged card with a photo and an optional styled caption, and
 * raises OnItemClick with the group id when the card is tapped. UpdateCell binds a group and
 * stores the sizes and rounding in a ViewHolder on the photo's tag; ReloadImage later reads that
 * holder to load a new file with the same settings. The static LoadImage does the actual Picasso
 * load and is also used by ActionPageAdapter. UpdateCell decides the caption's visibility first,
 * and the load callbacks decide it again once the image arrives or fails.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Views;
using Java.Lang;
using Square.Picasso;
using Java.IO;

namespace LanviZa
{
    public class GroupListCell : LinearLayout
    {
        public delegate void eOnItemClick(Guid id);
        public event eOnItemClick OnItemClick;

        private readonly Activity context;

        public GroupListCell(Activity context) : base(context)
        {
            this.context = context;
            // The inflated layout becomes this cell's child, so the FindViewById calls below
            // search inside it.
            this.AddView(LayoutInflater.From(context).Inflate(Resource.Layout.grouplistcell, null));
        }

        /// <summary>
        /// Writes the ViewHolder that ReloadImage depends on, so it has to run before ReloadImage;
        /// it can run again on the same cell to rebind it to another group.
        /// </summary>
        public void UpdateCell(Group group, int viewPhotoWidth, int viewPhotoHeight, int marginLeft, int marginRight)
        {
            this.SetGravity(GravityFlags.CenterHorizontal);

            LayoutParams layoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            this.LayoutParameters = layoutParameters;
            this.RequestLayout();

            void vCard_Click(object sender, EventArgs v)
            {
                // The card tag holds the group id as a string (set below), which is parsed back
                // into a Guid here.
                OnItemClick?.Invoke(new Guid(((RelativeLayout)sender).Tag.ToString()));
            }

            View vCard = FindViewById<RelativeLayout>(Resource.Id.vCard);
            // The card takes the photo size in pixels with horizontal margins only, so
            // neighbouring tiles are spaced by marginLeft plus marginRight.
            layoutParameters = new LayoutParams(viewPhotoWidth, viewPhotoHeight);
            layoutParameters.SetMargins(marginLeft, 0, marginRight, 0);
            vCard.LayoutParameters = layoutParameters;
            vCard.RequestLayout();
            vCard.Tag = group.Id.ToString();
            // Removing before adding keeps a single handler when the cell is rebound. The local
            // function captures only this cell, so the delegate built from it compares equal each
            // time.
            vCard.Click -= vCard_Click;
            vCard.Click += vCard_Click;

            var lblName = FindViewById<TextView>(Resource.Id.lblName);
            var photo = FindViewById<ImageView>(Resource.Id.photo);
            // The holder keeps what ReloadImage needs to repeat the load with the same size and
            // rounding. It derives from Java.Lang.Object because a view tag must be a Java object.
            photo.Tag = new ViewHolder()
            {
                id = group.Id,
                viewPhotoWidth = viewPhotoWidth,
                viewPhotoHeight = viewPhotoHeight,
                marginLeft = marginLeft,
                marginRight = marginRight,
                round = AppConfig.ListItemGroupPhotoRound,
                roundType = AppConfig.ListItemGroupPhotoRoundType
            };

            // Set to true once a load has been started for a locally present file. It does not
            // mean the load succeeded, because Picasso reports that later through the callbacks.
            bool isImageLoaded = false;
            if (group.IsImageExist)
            {
                string photoFileName = DatabaseHelper.GetPhotoFileName(group.Id, group.ImageId, 0);
                if (DatabaseHelper.CheckPhoto(photoFileName))
                {
                    LoadImage(photo, photoFileName, viewPhotoWidth, viewPhotoHeight, AppConfig.ListItemGroupPhotoRound, AppConfig.ListItemGroupPhotoRoundType, lblName);
                    isImageLoaded = true;
                }
                else
                {
                    // With center crop in use, the placeholder switches to FitCenter so it isn't
                    // cropped.
                    if (AppConfig.ListItemGroupPhotoCenterCrop)
                    {
                        photo.SetScaleType(ImageView.ScaleType.FitCenter);
                    }

                    photo.SetImageResource(Resource.Mipmap.picts);
                }
            }

            // The caption is shown unless group names are hidden and the image file was found. For
            // example, names hidden plus a missing file still shows the name, so the tile isn't
            // blank.
            if (!AppConfig.External.GroupNameHidden || !group.IsImageExist || !isImageLoaded)
            {
                // Rules are added to the caption's existing RelativeLayout parameters, placing it
                // at the photo's bottom edge or centring it vertically; any other value keeps the
                // placement from the layout file.
                if (AppConfig.ListItemCaptionVerticalAlign == "bottom")
                {
                    RelativeLayout.LayoutParams alignParams = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                    alignParams.AddRule(LayoutRules.AlignBottom, photo.Id);
                    lblName.LayoutParameters = alignParams;
                }
                else if (AppConfig.ListItemCaptionVerticalAlign == "center")
                {
                    RelativeLayout.LayoutParams alignParams = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                    alignParams.AddRule(LayoutRules.CenterVertical);
                    lblName.LayoutParameters = alignParams;
                }

                // Right alignment ties the caption to the photo's right edge; center centres it
                // horizontally in the parent; other values add no rule.
                if (AppConfig.ListItemCaptionHorizontalAlign == "right")
                {
                    RelativeLayout.LayoutParams alignParams = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                    alignParams.AddRule(LayoutRules.AlignRight, photo.Id);
                    lblName.LayoutParameters = alignParams;
                }
                else if (AppConfig.ListItemCaptionHorizontalAlign == "center")
                {
                    RelativeLayout.LayoutParams alignParams = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                    alignParams.AddRule(LayoutRules.CenterHorizontal);
                    lblName.LayoutParameters = alignParams;
                }

                // Only -1 and -2 change the width, because these are the MatchParent and
                // WrapContent values; any other setting keeps the width from the layout.
                if (AppConfig.ListItemCaptionWidth.Equals(-1))
                {
                    RelativeLayout.LayoutParams alignParams = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                    alignParams.Width = LayoutParams.MatchParent;
                    lblName.LayoutParameters = alignParams;
                }
                else if (AppConfig.ListItemCaptionWidth.Equals(-2))
                {
                    RelativeLayout.LayoutParams alignParams = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                    alignParams.Width = LayoutParams.WrapContent;
                    lblName.LayoutParameters = alignParams;
                }

                lblName.RequestLayout();

                Util.SetTextFont(AppConfig.ListItemCaptionTextFont, AppConfig.FontSizeListItemCaptionText,
                    AppConfig.ListItemCaptionTextBold, lblName);

                // The comparison ignores case, and any value other than center or right falls back
                // to left.
                if (AppConfig.ListItemCaptionTextAlign.ToLower() == "center")
                {
                    lblName.Gravity = GravityFlags.CenterHorizontal;
                }
                else if (AppConfig.ListItemCaptionTextAlign.ToLower() == "right")
                {
                    lblName.Gravity = GravityFlags.Right;
                }
                else
                {
                    lblName.Gravity = GravityFlags.Left;
                }

                // The null-conditional leaves the text null when the group has no name, instead of
                // throwing.
                lblName.Text = group.Name?.ToUpper(AppConfig.CategoryTextUpper);

                if (AppConfig.ListItemCaptionRound > 0)
                {
                    // Despite its name, this is the corner radius in pixels: the configured radius
                    // in dp times the screen density, e.g. 4 × 2.75 = 11 px.
                    float density = Resources.DisplayMetrics.Density * AppConfig.ListItemCaptionRound;
                    PaintDrawable shape = new PaintDrawable(AppColor.ListItemCaptionBG);
                    // The radii array holds an x and a y radius for each corner, in the order
                    // top-left, top-right, bottom-right, bottom-left. So "top" rounds only the
                    // first two corners and "bottom" only the last two, while unknown types round
                    // all four equally.
                    switch (AppConfig.ListItemCaptionRoundType)
                    {
                        case "top":
                            shape.SetCornerRadii(new[] { density, density, density, density, 0, 0, 0, 0 });
                            break;
                        case "bottom":
                            shape.SetCornerRadii(new[] { 0, 0, 0, 0, density, density, density, density });
                            break;
                        case "left":
                            shape.SetCornerRadii(new[] { density, density, 0, 0, density, density, 0, 0 });
                            break;
                        case "right":
                            shape.SetCornerRadii(new[] { 0, 0, density, density, density, density, 0, 0 });
                            break;
                        default:
                            shape.SetCornerRadius(density);
                            break;
                    }
                    lblName.Background = shape;
                }

                lblName.SetVisible(true);

                lblName.RequestLayout();
            }
            else
            {
                // Reached when names are hidden and the photo file was found. The load callbacks
                // show the caption again only on failure, since on success they follow the
                // hide-names setting.
                lblName.SetHidden(true);
            }
        }

        /// <summary>
        /// Starts an asynchronous Picasso load of a local file, resized to width by height pixels,
        /// and returns before the load finishes; a null view is ignored. Whether a RoundTransform
        /// is added depends on AppConfig.ListItemGroupPhotoRound; the round argument only sets that
        /// transform's radius, and roundType sets its corners. CenterCrop fills the box and trims
        /// the overflow, while CenterInside fits the whole image within it.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName, int width, int height, float round, string roundType, TextView lblName = null)
        {
            if (imageView == null)
            {
                return;
            }

            try
            {
                if (AppConfig.ListItemGroupPhotoRound > 0)
                {
                    if (AppConfig.ListItemGroupPhotoCenterCrop)
                    {
                        Picasso.Get()
                            .Load(new File(fileName))
                            .Resize(width, height)
                            .CenterCrop()
                            .Transform(new RoundTransform(round, roundType))
                            .Into(imageView, () =>
                            {
                                // On success the background is cleared so no placeholder shows
                                // behind the image, and the caption follows the hide-names
                                // setting.
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                                }

                                imageView.SetBackgroundResource(Android.Resource.Color.Transparent);

                                if (lblName != null)
                                {
                                    lblName.SetVisible(!AppConfig.External.GroupNameHidden);
                                }
                            }, (Java.Lang.Exception exception) =>
                            {
                                // On failure the placeholder picture and background replace the
                                // image, and the caption is always shown so the tile can still be
                                // identified.
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                                }

                                imageView.SetBackgroundResource(Resource.Drawable.panel_header_bottom);
                                imageView.SetImage(Resource.Mipmap.picts);

                                if (lblName != null)
                                {
                                    lblName.SetVisible(true);
                                }
                            });
                    }
                    else
                    {
                        // Same callbacks as above, but the whole image is fitted inside the box
                        // before rounding.
                        Picasso.Get()
                            .Load(new File(fileName))
                            .Resize(width, height)
                            .CenterInside()
                            .Transform(new RoundTransform(round, roundType))
                            .Into(imageView, () =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                                }

                                imageView.SetBackgroundResource(Android.Resource.Color.Transparent);

                                if (lblName != null)
                                {
                                    lblName.SetVisible(!AppConfig.External.GroupNameHidden);
                                }
                            }, (Java.Lang.Exception exception) =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                                }

                                imageView.SetBackgroundResource(Resource.Drawable.panel_header_bottom);
                                imageView.SetImage(Resource.Mipmap.picts);

                                if (lblName != null)
                                {
                                    lblName.SetVisible(true);
                                }
                            });
                    }
                }
                else
                {
                    if (AppConfig.ListItemGroupPhotoCenterCrop)
                    {
                        // No rounding is configured here, so the image is only resized and cropped
                        // to fill the box.
                        Picasso.Get()
                            .Load(new File(fileName))
                            .Resize(width, height)
                            .CenterCrop()
                            .Into(imageView, () =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                                }

                                imageView.SetBackgroundResource(Android.Resource.Color.Transparent);

                                if (lblName != null)
                                {
                                    lblName.SetVisible(!AppConfig.External.GroupNameHidden);
                                }
                            }, (Java.Lang.Exception exception) =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                                }

                                imageView.SetBackgroundResource(Resource.Drawable.panel_header_bottom);
                                imageView.SetImage(Resource.Mipmap.picts);

                                if (lblName != null)
                                {
                                    lblName.SetVisible(true);
                                }
                            });
                    }
                    else
                    {
                        // No rounding and no cropping: the image is resized to fit inside the box.
                        Picasso.Get()
                            .Load(new File(fileName))
                            .Resize(width, height)
                            .CenterInside()
                            .Into(imageView, () =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                                }

                                imageView.SetBackgroundResource(Android.Resource.Color.Transparent);

                                if (lblName != null)
                                {
                                    lblName.SetVisible(!AppConfig.External.GroupNameHidden);
                                }
                            }, (Java.Lang.Exception exception) =>
                            {
                                if (AppConfig.ListItemGroupPhotoCenterCrop)
                                {
                                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                                }

                                imageView.SetBackgroundResource(Resource.Drawable.panel_header_bottom);
                                imageView.SetImage(Resource.Mipmap.picts);

                                if (lblName != null)
                                {
                                    lblName.SetVisible(true);
                                }
                            });
                    }
                }
            }
            catch
            {
                // Errors thrown while building or starting the request get the same fallback as
                // the failure callback.
                if (AppConfig.ListItemGroupPhotoCenterCrop)
                {
                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                }

                imageView.SetBackgroundResource(Resource.Drawable.panel_header_bottom);
                imageView.SetImage(Resource.Mipmap.picts);

                if (lblName != null)
                {
                    lblName.SetVisible(true);
                }
            }
        }

        /// <summary>
        /// Per-photo settings kept on the photo view's tag between UpdateCell and ReloadImage;
        /// ReloadImage reads the size and rounding from it.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public Guid id;
            public int viewPhotoWidth;
            public int viewPhotoHeight;
            public int marginLeft;
            public int marginRight;

            public float round;
            public string roundType;
        }

        /// <summary>
        /// Loads a new file into the photo with the size and rounding saved by the last UpdateCell,
        /// passing the caption so the callbacks can update it. It returns quietly if the photo view
        /// or its holder is missing.
        /// </summary>
        public void ReloadImage(string fileName)
        {
            var photo = FindViewById<ImageView>(Resource.Id.photo);
            if (photo == null)
            {
                return;
            }

            // The cast expects the tag to be a ViewHolder or null; UpdateCell is the code here
            // that sets it.
            var holder = (ViewHolder)photo.Tag;
            if (holder == null)
            {
                return;
            }

            LoadImage(photo, fileName, holder.viewPhotoWidth, holder.viewPhotoHeight,
                holder.round, holder.roundType, FindViewById<TextView>(Resource.Id.lblName));
        }
    }
}
