/*
 * An Android screen where the user leaves a review for one order. It collects an overall 0–5
 * rating, plus/minus marks on questions fetched from the server, a comment and up to four photos.
 * OnCreate wires the views and reads the order id, order number and any saved opinion from the
 * intent, then OnCreateView restores that opinion, loads the questions, builds the survey rows and
 * lays out the photo slots. Photos are picked through OnActivityResult into imageList, which is
 * kept packed from the front. SendReviewAsync stores the opinion in the local order history before
 * sending it, and again after a successful send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace LanviZa
{
    [Activity (Label = "Отзыв", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ReviewOrderForm : Activity
    {			
        EditText eComment;
		Button btnSend;
		ImageButton btnClose;

		TextView lblTitle, lblRate;

		ImageView imgRate1, imgRate2, imgRate3, imgRate4, imgRate5;
		LinearLayout vSurveyList;
		ScrollView svBase;

		LinearLayout vImage12, vImage34;

		LinearLayout vImageDesc1, vImageDesc2, vImageDesc3, vImageDesc4;

		TextView lblImageCaption;

		RelativeLayout vImage1, vImage2, vImage3, vImage4;
		ImageView imgImage1, imgImage2,   imgImage3, imgImage4;
		ImageView imgImageRemove1, imgImageRemove2, imgImageRemove3, imgImageRemove4;
		RelativeLayout btnImageRemove1, btnImageRemove2, btnImageRemove3, btnImageRemove4;

		TextView lblImageDesc1, lblImageDesc2, lblImageDesc3, lblImageDesc4;

		View vRate;

		/// <summary>
		/// Photo slots 1–4 map to indexes 0–3. UpdateImage assumes the filled entries come first
		/// with no gaps, and ImageRemove_Click keeps it that way.
		/// </summary>
		Bitmap[] imageList = new Bitmap[4];

        /// <summary>
        /// Longest side a picked photo may keep. OnActivityResult scales larger photos down to fit
        /// this box.
        /// </summary>
        const int IMAGE_MAX_WIDTH = 720;
		const int IMAGE_MAX_HEIGHT = 720;

		/// <summary>
		/// The numeric values matter: GetImageView uses (int)Positive = 0 and (int)Negative = 1 as
		/// child indexes inside a survey row.
		/// </summary>
		enum ImageKind 
		{ 
			Positive,
			Negative
		}

		public static ReviewOrderForm self;

		// Order
		Guid orderId;
		string orderNumber;
        List<ReviewQuestionItem> reviewList;

		/// <summary>
		/// Overall score from 0 to 5. The rating click handlers change it, and SetRate redraws the
		/// five icons from it.
		/// </summary>
		int rate = 0;
		/// <summary>
		/// Opinion passed in through the intent. It is null when the extra is missing or can't be
		/// parsed. When set, it supplies the initial comment, rating, marks and photos, and its
		/// IsSend flag turns the send button into a close button.
		/// </summary>
		ReviewOrderOpinion opinionSave;

		protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.review_order_form);

            // Set Status bar
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                int uiVisibility = (int)Window.DecorView.SystemUiVisibility;
                uiVisibility |= (int)SystemUiFlags.LightStatusBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiVisibility;
            }

            // The light navigation bar flag only exists from API 27 on, hence the SDK check before
            // adding it for a light bottom panel colour.
            if ((int)Build.VERSION.SdkInt >= 27 && Util.IsLight(AppColor.ListItemBottomPanelBG))
            {
                int uiVisibility = (int)Window.DecorView.SystemUiVisibility;
                uiVisibility |= (int)SystemUiFlags.LightNavigationBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiVisibility;
            }

            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);

            Util.UtilContext = this;

			svBase = FindViewById<ScrollView>(Resource.Id.svBase);

			btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);
			lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
			vSurveyList = FindViewById<LinearLayout>(Resource.Id.vSurveyList);
            eComment = FindViewById<EditText>(Resource.Id.eComment);
			vRate = FindViewById<View>(Resource.Id.vRate);
			lblRate = FindViewById<TextView>(Resource.Id.lblRate);
			imgRate1 = FindViewById<ImageView>(Resource.Id.imgRate1);
			imgRate2 = FindViewById<ImageView>(Resource.Id.imgRate2);
			imgRate3 = FindViewById<ImageView>(Resource.Id.imgRate3);
			imgRate4 = FindViewById<ImageView>(Resource.Id.imgRate4);
			imgRate5 = FindViewById<ImageView>(Resource.Id.imgRate5);
			btnSend = FindViewById<Button>(Resource.Id.btnSend);

			var svBaseContent = FindViewById<LinearLayout>(Resource.Id.svBaseContent);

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

            // Tapping empty space in the scroll content hides the keyboard and drops focus from
            // whichever field holds it.
            svBaseContent.Click += (s, e) =>
            {
                Util.HideKeyboard(this);

                var view = svBaseContent.FindFocus();
                view?.ClearFocus();
            };

			// Get Order Id
			try
			{
				// A missing or malformed extra makes the Guid constructor throw. That case ends up
				// as Guid.Empty, which the next check treats as having no order.
				orderId = new Guid(Intent.GetStringExtra("paramOrderId"));
			}
			catch
			{
				orderId = Guid.Empty;
			}

			if (orderId == Guid.Empty)
			{
				CloseForm(false);
			}

			orderNumber = Intent.GetStringExtra("paramOrderNumber");

			try
			{
				opinionSave = JsonConvert.DeserializeObject<ReviewOrderOpinion>(Intent.GetStringExtra("paramOpinion"));
			}
			catch
			{
				opinionSave = null;
			}

			// Each rating icon sets the score to its own position. Tapping the icon that already
			// matches the score lowers it by one. For example, with rate 3, tapping icon 3 gives
			// 2, and tapping icon 5 gives 5. Tapping icon 1 at rate 1 clears the score to 0.
			imgRate1.Click += (s, e) =>
			{
				rate = rate == 1 ? 0 : 1;
				SetRate();
			};

			imgRate2.Click += (s, e) =>
			{
				rate = rate == 2 ? 1 : 2;
				SetRate();
			};

			imgRate3.Click += (s, e) =>
			{
				rate = rate == 3 ? 2 : 3;
				SetRate();
			};

			imgRate4.Click += (s, e) =>
			{
				rate = rate == 4 ? 3 : 4;
				SetRate();
			};

			imgRate5.Click += (s, e) =>
			{
				rate = rate == 5 ? 4 : 5;
				SetRate();
			};

            btnClose.Click += (s, e) => 
            { 
                CloseForm(false); 
            };

			btnSend.Click += SendReviewAsync;

			vSurveyList.RequestFocus();

			// When the comment field gains focus, it waits 400 ms and then scrolls so the rating
			// block sits at the top of the view.
			eComment.FocusChange += (s, e) =>
			{
				if (e.HasFocus)
				{
					svBase.PostDelayed(() => svBase.SmoothScrollTo(0, vRate.Top), 400);
				}
			};

			Overload.SetHint(eComment, "Комментарий…");

			float density = ApplicationContext.Resources.DisplayMetrics.Density;

			// Each photo slot's height is three quarters of half the screen width, less 60 dp. For
			// example, 1080 px wide at density 3 gives (1080 − 180) / 2 = 450, and a height of 337
			// px.
			float marginH = (ApplicationContext.Resources.DisplayMetrics.WidthPixels - (60 * density)) / 2;
			int imageSize = (int)((marginH / 4) * 3);

			int imageMargin = (int)(10 * density);

			// All four slots share this one LayoutParams instance. Weight 1 splits each two-slot
			// row evenly, and the 10 dp margin goes on every side.
			LinearLayout.LayoutParams imageParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, imageSize)
			{
				Weight = 1f,
				LeftMargin = imageMargin,
				RightMargin = imageMargin,
				TopMargin = imageMargin,
				BottomMargin = imageMargin
			};

			vImage1.LayoutParameters = imageParams;
			vImage1.RequestLayout();

			vImage2.LayoutParameters = imageParams;
			vImage2.RequestLayout();

			vImage3.LayoutParameters = imageParams;
			vImage3.RequestLayout();

			vImage4.LayoutParameters = imageParams;
			vImage4.RequestLayout();

			// The identity 1–4 set on each image view becomes the request code in Image_Click, and
			// OnActivityResult uses it to choose the imageList slot.
			imgImage1.Click += Image_Click;
			Overload.SetIdentity(imgImage1, 1);

			imgImage2.Click += Image_Click;
			Overload.SetIdentity(imgImage2, 2);   

			imgImage3.Click += Image_Click;
			Overload.SetIdentity(imgImage3, 3);

			imgImage4.Click += Image_Click;
			Overload.SetIdentity(imgImage4, 4);

			vImage1.OutlineProvider = new RoundedOutlineProvider(8f * Resources.DisplayMetrics.Density);
			vImage2.OutlineProvider = new RoundedOutlineProvider(8f * Resources.DisplayMetrics.Density);
			vImage3.OutlineProvider = new RoundedOutlineProvider(8f * Resources.DisplayMetrics.Density);
			vImage4.OutlineProvider = new RoundedOutlineProvider(8f * Resources.DisplayMetrics.Density);

			// The remove buttons carry the same 1–4 identities, and ImageRemove_Click reads them
			// back.
			btnImageRemove1.Click += ImageRemove_Click;
			Overload.SetIdentity(btnImageRemove1, 1);

			btnImageRemove2.Click += ImageRemove_Click;
			Overload.SetIdentity(btnImageRemove2, 2);

			btnImageRemove3.Click += ImageRemove_Click;
			Overload.SetIdentity(btnImageRemove3, 3);

			btnImageRemove4.Click += ImageRemove_Click;
			Overload.SetIdentity(btnImageRemove4, 4);

            // OnCreateView is async void, so OnCreate returns before the question list has loaded.
            OnCreateView();
        }

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// A cancelled picker or an empty result leaves the photos unchanged. So does a URI
			// that can't be decoded into a bitmap, because it gives null and the method returns
			// early.
			if (resultCode == Result.Ok && data != null)
			{
				var uri = data.Data;
				Bitmap bitmap;

				try
				{
					bitmap = MediaStore.Images.Media.GetBitmap(this.ContentResolver, uri);
				}
				catch
				{
					bitmap = null;
				}

				if (bitmap == null)
				{
					return;
				}

				float width = (float)bitmap.Width;
				float height = (float)bitmap.Height;

				// Only the target width is computed here. When the photo is wider than tall, the
				// width becomes 720. Otherwise the width is scaled by the aspect ratio so the
				// height lands at 720. For example, 1600×1200 gives 720, 1000×2000 gives 720 / 2 =
				// 360, and a 600×400 photo keeps its width of 600.
				if (width > IMAGE_MAX_WIDTH || height > IMAGE_MAX_HEIGHT)
				{
					if (width > height)
					{
						width = IMAGE_MAX_WIDTH;

					}
					else
					{
						width = IMAGE_MAX_WIDTH / (height / width);
					}
				}

				// The request code is the slot identity 1–4, so subtracting one gives the array
				// index. Picking into a slot that already holds a photo replaces that photo.
				imageList[requestCode - 1] = Util.ResizeBitmap(bitmap, (int)width);

				UpdateImage();

				// Scrolls down after a short delay so the updated photo area stays in view.
				svBase.PostDelayed(() => svBase.SmoothScrollBy(0, 1000), 100);
			}
		}

		#region UI

		/// <summary>
		/// Shows or hides slot 1 and its row. When visible, isLoaded switches between showing the
		/// stored bitmap with its remove button and showing the empty "add photo" caption. Hiding
		/// slot 1 also hides slots 2–4, since later slots never appear without earlier ones.
		/// </summary>
		private void Image1UpdateUI(bool isVisible, bool isLoaded)
		{
			if (isVisible)
			{
				Overload.SetVisible(vImage12, true, true);
				Overload.SetVisible(vImage1, true, true);

				if (isLoaded)
				{
					imgImage1.SetImageBitmap(imageList[0]);
					Overload.SetHidden(vImageDesc1, true);
					Overload.SetVisible(btnImageRemove1, true, true);
					Overload.SetVisible(imgImageRemove1, true, true);
				}
				else
				{
					imgImage1.SetImageBitmap(null);
					Overload.SetVisible(vImageDesc1, true, true);
					Overload.SetHidden(btnImageRemove1, true);
					Overload.SetHidden(imgImageRemove1, true);
				}
			}
			else
			{
				Overload.SetHidden(vImage12, true);
				Overload.SetHidden(vImage1, false);

				Image2UpdateUI(false, false);
				Image3UpdateUI(false, false);
				Image4UpdateUI(false, false);
			}
		}

		private void Image2UpdateUI(bool isVisible, bool isLoaded)
		{
			if (isVisible)
			{
				Overload.SetVisible(vImage12, true, true);
				Overload.SetVisible(vImage2, true, true);

				if (isLoaded)
				{
					imgImage2.SetImageBitmap(imageList[1]);
					Overload.SetHidden(vImageDesc2, true);
					Overload.SetVisible(btnImageRemove2, true, true);
					Overload.SetVisible(imgImageRemove2, true, true);
				}
				else
				{
					imgImage2.SetImageBitmap(null);
					Overload.SetVisible(vImageDesc2, true, true);
					Overload.SetHidden(btnImageRemove2, true);
					Overload.SetHidden(imgImageRemove2, true);
				}
			}
			else
			{
				// The first row stays visible only while slot 1 is still visible. Hiding slot 2
				// cascades to slots 3 and 4.
				Overload.SetVisible(vImage12, Overload.IsVisible(vImage1), true);
				Overload.SetHidden(vImage2, false);

				Image3UpdateUI(false, false);
				Image4UpdateUI(false, false);
            }
		}

		private void Image3UpdateUI(bool isVisible, bool isLoaded)
		{
			if (isVisible)
			{
				Overload.SetVisible(vImage34, true, true);
				Overload.SetVisible(vImage3, true, true);

				if (isLoaded)
				{
					imgImage3.SetImageBitmap(imageList[2]);
					Overload.SetHidden(vImageDesc3, true);
					Overload.SetVisible(btnImageRemove3, true, true);
					Overload.SetVisible(imgImageRemove3, true, true);
				}
				else
				{
					imgImage3.SetImageBitmap(null);
					Overload.SetVisible(vImageDesc3, true, true);
					Overload.SetHidden(btnImageRemove3, true);
					Overload.SetHidden(imgImageRemove3, true);
				}
			}
			else
			{
				// Hiding slot 3 hides the whole second row and cascades to slot 4.
				Overload.SetHidden(vImage34, true);
				Overload.SetHidden(vImage3, false);

				Image4UpdateUI(false, false);
            }
		}

		private void Image4UpdateUI(bool isVisible, bool isLoaded)
		{
			if (isVisible)
			{
				Overload.SetVisible(vImage34, true, true);
				Overload.SetVisible(vImage4, true, true);

				if (isLoaded)
				{
					imgImage4.SetImageBitmap(imageList[3]);
					Overload.SetHidden(vImageDesc4, true);
					Overload.SetVisible(btnImageRemove4, true, true);
					Overload.SetVisible(imgImageRemove4, true, true);
				}
				else
				{
					imgImage4.SetImageBitmap(null);
					Overload.SetVisible(vImageDesc4, true, true);
					Overload.SetHidden(btnImageRemove4, true);
					Overload.SetHidden(imgImageRemove4, true);
				}
			}
			else
			{
				// The second row stays visible only while slot 3 is visible.
				Overload.SetVisible(vImage34, Overload.IsVisible(vImage3), true);
				Overload.SetHidden(vImage4, false);
            }
		}

		#endregion

        #region Actions

        /// <summary>
        /// Reports OK or Canceled to the calling activity before finishing, and plays the
        /// slide-out-right exit animation.
        /// </summary>
        private void CloseForm(bool result)
        {
			if (result)
			{
				SetResult(Result.Ok);
			}
			else
			{
				SetResult(Result.Canceled);
			}

            Finish();

			OverridePendingTransition(0, Resource.Animation.slide_out_right);
		}

		/// <summary>
		/// Icon n is drawn enabled when rate ≥ n. For example, rate 3 lights icons 1–3 and dims
		/// 4–5.
		/// </summary>
		private void SetRate()
		{
			imgRate1.SetImageResource((rate < 1) ? Resource.Drawable.smile_disable : Resource.Drawable.smile_enable);
			imgRate2.SetImageResource((rate < 2) ? Resource.Drawable.smile_disable : Resource.Drawable.smile_enable);
			imgRate3.SetImageResource((rate < 3) ? Resource.Drawable.smile_disable : Resource.Drawable.smile_enable);
			imgRate4.SetImageResource((rate < 4) ? Resource.Drawable.smile_disable : Resource.Drawable.smile_enable);
			imgRate5.SetImageResource((rate < 5) ? Resource.Drawable.smile_disable : Resource.Drawable.smile_enable);
		}

        /// <summary>
        /// Appends one question to vSurveyList. A type header (icon plus caption) is inserted only
        /// when the question's Type differs from the previous one, so questions of the same type
        /// are expected to sit next to each other in reviewList.
        /// </summary>
        private void AddReview(int index)
        {
			float density = this.Resources.DisplayMetrics.Density;

			if (index == 0 || reviewList[index - 1].Type != reviewList[index].Type)
			{
				ImageView typeImage = new ImageView(this);
				var typeImageSize = (int)(24 * density);
				typeImage.LayoutParameters = new ViewGroup.LayoutParams(typeImageSize, typeImageSize);
				typeImage.SetPadding(5, 5, 5, 5);

				TextView typeCaption = new TextView(this);

				typeCaption.SetPadding(5, 0, 0, 0);
				typeCaption.Alpha = 0.7f;
				Util.SetTextFontBold(AppConfig.FontSizeButtonListCell, typeCaption);

				Util.SetTextColor(AppColor.FormText, typeCaption);

				switch (reviewList[index].Type)
				{
					case "Courier":
						Overload.SetImage(typeImage, Resource.Drawable.listitem_courier);
						typeCaption.Text = "Курьер".ToUpper();
					break;

					case "DeliveryOperator":
						Overload.SetImage(typeImage, Resource.Drawable.listitem_man);
						typeCaption.Text = "Оператор".ToUpper();
					break;

					case "DeliveryFood":
						Overload.SetImage(typeImage, Resource.Drawable.listitem_food);
						typeCaption.Text = "Кухня".ToUpper();
					break;

					// Any type other than the three named ones gets the generic icon and caption.
					default:
						Overload.SetImage(typeImage, Resource.Drawable.listitem_html);
						typeCaption.Text = "Общие".ToUpper();
					break;
				}

				LinearLayout typeBase = new LinearLayout(this) { Orientation = Orientation.Horizontal };
				typeBase.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				typeBase.SetGravity(GravityFlags.CenterVertical);
				typeBase.AddView(typeImage);
				typeBase.AddView(typeCaption);

				vSurveyList.AddView(typeBase);
			}

			TextView question = new TextView(this)
			{
				Text = reviewList[index].Question,
				Alpha = 0.6f
			};

			question.SetPadding(5, 5, 0, 0);
			Util.SetTextFont(AppConfig.FontSizeSmall, question);
			Util.SetTextColor(AppColor.FormText, question);

			vSurveyList.AddView(question);

            // The row layout here is what GetImageView looks for: a LinearLayout tagged with the
            // question index, holding two LinearLayouts that each wrap exactly one ImageView (plus
            // first, minus second). The type header carries no tag, so the search skips it.
            LinearLayout item = new LinearLayout(this);
            item.SetPadding(0, 5, 0, 15);
            item.Orientation = Orientation.Horizontal;
            item.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            item.Tag = index;

			LinearLayout.LayoutParams layoutRowParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
			{
				Weight = 1f
			};

			LinearLayout imageBaseP = new LinearLayout(this)
			{
				Orientation = Orientation.Horizontal
			};
			imageBaseP.SetGravity(GravityFlags.CenterHorizontal);
			imageBaseP.LayoutParameters = layoutRowParam;
			imageBaseP.RequestLayout();

			LinearLayout imageBaseN = new LinearLayout(this)
			{
				Orientation = Orientation.Horizontal
			};
			imageBaseN.SetGravity(GravityFlags.CenterHorizontal);
			imageBaseN.LayoutParameters = layoutRowParam;
			imageBaseN.RequestLayout();

			int imageSize = (int)(42 * density);

			ImageView imageP = new ImageView(this)
			{
				LayoutParameters = new ViewGroup.LayoutParams(imageSize, imageSize)
			};

			if (reviewList[index].Positive)
				Overload.SetImage(imageP, Resource.Drawable.button_plus_ok);
			else
				Overload.SetImage(imageP, Resource.Drawable.button_plus);
			
			// Both buttons carry the question index as their Tag, so the click handlers can find
			// the matching reviewList entry.
			imageP.Click += imgPositiveClick;
            imageP.Tag = index;

			ImageView imageN = new ImageView(this)
			{
				LayoutParameters = new ViewGroup.LayoutParams(imageSize, imageSize)
			};

			if (reviewList[index].Negative)
				Overload.SetImage(imageN, Resource.Drawable.button_minus_ok);
			else
				Overload.SetImage(imageN, Resource.Drawable.button_minus);
			
			imageN.Click += imgNegativeClick;
			imageN.Tag = index;

			imageBaseP.AddView(imageP);
			imageBaseN.AddView(imageN);

			item.AddView(imageBaseP);
			item.AddView(imageBaseN);

			vSurveyList.AddView(item);
        }
        
        /// <summary>
        /// Toggles the plus mark for the tapped question. Turning it on also clears the minus mark
        /// and its icon, so a question never holds both marks. Turning it off leaves the minus mark
        /// alone.
        /// </summary>
        private void imgPositiveClick(object sender, EventArgs e)
        {
            ImageView imgView = (ImageView)sender;
            short index = 0;

			index = Convert.ToInt16(imgView.Tag);

			if (!reviewList[index].Positive)
			{
				reviewList[index].Positive = true;
				Overload.SetImage(imgView, Resource.Drawable.button_plus_ok);

				ImageView imgNegative = GetImageView(index, ImageKind.Negative);

				if (imgNegative != null)
				{
					reviewList[index].Negative = false;
					Overload.SetImage(imgNegative, Resource.Drawable.button_minus);
				}
			}
			else
			{
				reviewList[index].Positive = false;
				Overload.SetImage(imgView, Resource.Drawable.button_plus);
			}
        }

        /// <summary>
        /// Mirror of imgPositiveClick: setting minus clears plus, and clearing minus leaves plus
        /// unchanged.
        /// </summary>
        private void imgNegativeClick(object sender, EventArgs e)
        {
			ImageView imgView = (ImageView)sender;
			short index = 0;

			index = Convert.ToInt16(imgView.Tag);

			if (!reviewList[index].Negative)
			{
				reviewList[index].Negative = true;
				Overload.SetImage(imgView, Resource.Drawable.button_minus_ok);

				ImageView imgPositive = GetImageView(index, ImageKind.Positive);

				if (imgPositive != null)
				{
					reviewList[index].Positive = false;
					Overload.SetImage(imgPositive, Resource.Drawable.button_plus);
				}
			}
			else
			{
				reviewList[index].Negative = false;
				Overload.SetImage(imgView, Resource.Drawable.button_minus);
			}
        }

        /// <summary>
        /// Linear search of vSurveyList for the row whose Tag equals index, checking the
        /// two-wrapper structure built in AddReview. It returns the plus or minus ImageView picked
        /// by the enum value, or null when no matching row is found.
        /// </summary>
        private ImageView GetImageView(int index, ImageKind markType)
        {
            for (int iOrder = 0; iOrder < vSurveyList.ChildCount; iOrder++)
            {
                if (vSurveyList.GetChildAt(iOrder) is LinearLayout && vSurveyList.GetChildAt(iOrder).Tag != null && Convert.ToInt16(vSurveyList.GetChildAt(iOrder).Tag) == index) // Is Item
                {
                    if ((vSurveyList.GetChildAt(iOrder) as LinearLayout).ChildCount == 2 && (vSurveyList.GetChildAt(iOrder) as LinearLayout).GetChildAt(0) is LinearLayout && (vSurveyList.GetChildAt(iOrder) as LinearLayout).GetChildAt(1) is LinearLayout && (((vSurveyList.GetChildAt(iOrder) as LinearLayout).GetChildAt(0) as LinearLayout)).ChildCount == 1 && (((vSurveyList.GetChildAt(iOrder) as LinearLayout).GetChildAt(1) as LinearLayout)).ChildCount == 1 && ((vSurveyList.GetChildAt(iOrder) as LinearLayout).GetChildAt(0) as LinearLayout).GetChildAt(0) is ImageView && ((vSurveyList.GetChildAt(iOrder) as LinearLayout).GetChildAt(1) as LinearLayout).GetChildAt(0) is ImageView)
                    {
						return (((vSurveyList.GetChildAt(iOrder) as LinearLayout).GetChildAt((int)markType) as LinearLayout)).GetChildAt(0) as ImageView;
                    }
                }
            }

            return null;
        }

		async void OnCreateView()
		{
			Util.SetTextFont(AppConfig.FontSizeFormTitle, lblTitle);
			Util.SetTextFont(AppConfig.FontSizeMedium, eComment);
			Util.SetTextFont(AppConfig.FontSizeSmall, btnSend);
			Util.SetTextFont(AppConfig.FontSizeSmall, lblRate);
			Util.SetTextFont(AppConfig.FontSizeSmall, lblImageCaption);
			Util.SetTextFont(AppConfig.FontSizeListItemMod, lblImageDesc1, lblImageDesc2, lblImageDesc3, lblImageDesc4);

			Overload.SetText(lblTitle, "Оставить отзыв".ToUpper(AppConfig.CaptionTextUpper));
			Overload.SetText(lblRate, "Общая оценка");
			Overload.SetText(lblImageCaption, "Фото");
			Overload.SetText(lblImageDesc1, "Добавить фото");
			Overload.SetText(lblImageDesc2, "Добавить фото");
			Overload.SetText(lblImageDesc3, "Добавить фото");
			Overload.SetText(lblImageDesc4, "Добавить фото");

			// An opinion already marked as sent turns the send button into a close button.
			// SendReviewAsync checks the same flag.
			Overload.SetText(btnSend, (opinionSave?.IsSend ?? false) ? "Закрыть".ToUpper() : "Отправить".ToUpper());

			if (opinionSave != null && opinionSave.Comment.IsNotNull())
			{
				this.eComment.Text = opinionSave.Comment;
			}

			// With no saved opinion, the starting score comes from the configured feedback
			// default.
			if (opinionSave != null)
			{
				this.rate = opinionSave.Rate;
			}
			else
			{
                this.rate = AppConfig.External.FeedbackRankDefault;
            }

			SetRate();

            // The wait dialog covers the question request. The finally block hides it even if the
            // request throws, but the exception still leaves this method.
            ShowBusy();

            try
            {
				reviewList = await ApiDeliveryWorker.GetReviewQuestionListAsync();
			}
			finally
            {
				await HideBusy();
            }

			LoadReviewList();

			// Saved photos fill slots from index 0 in order. A string that fails to decode is
			// skipped without taking a slot, so the array stays packed.
			if (opinionSave?.Image64List?.Any() ?? false)
			{
				int index = 0;

				foreach (var base64 in opinionSave.Image64List)
				{
					Bitmap bitmap = Util.Base64ToImage(base64);

					if (bitmap != null)
					{
						imageList[index] = bitmap;
						index++;
                    }
                }
			}

			UpdateImage();
		}

		/// <summary>
		/// Walks the slots in order. Every filled slot is shown with its photo, the first empty
		/// slot is shown as "add photo", and all slots after it are hidden. For example, with two
		/// photos, slots 1–2 show images, slot 3 offers adding, and slot 4 is hidden. At most one
		/// empty slot is offered at a time.
		/// </summary>
		private void UpdateImage()
		{
			if (imageList[0] == null)
			{
				Image1UpdateUI(true, false);
				Image2UpdateUI(false, false);
				Image3UpdateUI(false, false);
				Image4UpdateUI(false, false);

				return;
			}

			Image1UpdateUI(true, true);

			if (imageList[1] == null)
			{
				Image2UpdateUI(true, false);
				Image3UpdateUI(false, false);
				Image4UpdateUI(false, false);

				return;
			}

			Image2UpdateUI(true, true);

			if (imageList[2] == null)
			{
				Image3UpdateUI(true, false);
				Image4UpdateUI(false, false);

				return;
			}

			Image3UpdateUI(true, true);

			if (imageList[3] == null)
			{
				Image4UpdateUI(true, false);

				return;
			}

			Image4UpdateUI(true, true);
		}

		private void LoadReviewList()
		{
			// The survey block is shown only when at least one question arrived. Otherwise no rows
			// are built.
			Overload.SetVisible(vSurveyList, reviewList != null && reviewList.Count > 0, true);

			if (Overload.IsVisible(vSurveyList))
			{
				for (int i = 0; i < reviewList.Count; i++)
				{
					if (opinionSave != null && opinionSave.Marks != null)
					{
						// Restores saved marks by question id. A saved positive mark wins, and the
						// negative mark is looked up only when no positive one exists.
						reviewList[i].Positive = opinionSave.Marks.Exists(x => x.ReviewItemId == reviewList[i].Id && x.Mark == ReviewOrderOpinionMark.MarkType.Positive);

						if (!reviewList[i].Positive)
						{
							reviewList[i].Negative = opinionSave.Marks.Exists(x => x.ReviewItemId == reviewList[i].Id && x.Mark == ReviewOrderOpinionMark.MarkType.Negative);
						}
					}

					AddReview(i);
				}
			}
		}

		/// <summary>
		/// Opens the system chooser for any image type. The slot identity is used as the request
		/// code so OnActivityResult knows which slot to fill.
		/// </summary>
		private void Image_Click(object sender, EventArgs e)
		{
			this.eComment.ClearFocus();
			svBase.PostDelayed(() => svBase.SmoothScrollBy(0, 1000), 100);

			Intent intent;
			intent = new Intent();
			intent.SetType("image/*");
			intent.SetAction(Intent.ActionGetContent);

			this.StartActivityForResult(Intent.CreateChooser(intent, "Select image"), Convert.ToInt16(Overload.GetIdentity(sender as ImageView)));
		}

		/// <summary>
		/// Removes a photo and shifts later ones forward, keeping the array packed. For example,
		/// removing slot 2 from [A,B,C,D] gives [A,null,C,D], then [A,C,D,D] after the shift, then
		/// [A,C,D,null].
		/// </summary>
		private void ImageRemove_Click(object sender, EventArgs e)
		{
			this.eComment.ClearFocus();
			svBase.PostDelayed(() => svBase.SmoothScrollBy(0, 1000), 100);

			var index = Convert.ToInt16(Overload.GetIdentity(sender as RelativeLayout));

			imageList[index - 1] = null;

			for (var i = index; i < 4; i++)
			{
				imageList[i - 1] = imageList[i];
			}

			imageList[4 - 1] = null;

			UpdateImage();
		}

		/// <summary>
		/// Builds the opinion from the current marks, comment and rating. At least one question
		/// must be marked. The opinion is written into the locally stored order history before the
		/// connectivity check, so it is kept even when offline. Only after a successful send is it
		/// flagged IsSend and saved again.
		/// </summary>
		private async void SendReviewAsync(object sender, EventArgs e)
		{
			// An opinion that was already sent only closes the form with an OK result.
			if (opinionSave?.IsSend ?? false)
			{
				CloseForm(true);

				return;
			}

			List<ReviewOrderOpinionMark> marks = new List<ReviewOrderOpinionMark>();

			// A null question list is treated as empty, which leaves no marks and ends in the
			// "answer a question" message.
			foreach (ReviewQuestionItem item in reviewList ?? new List<ReviewQuestionItem>())
			{
				if (item.Positive == true)
				{
					marks.Add(new ReviewOrderOpinionMark(item.Id, ReviewOrderOpinionMark.MarkType.Positive, item));
				}
				else if (item.Negative == true)
				{
					marks.Add(new ReviewOrderOpinionMark(item.Id, ReviewOrderOpinionMark.MarkType.Negative, item));
				}
			}

			if (marks.Count == 0)
			{
				Util.ToastShow("Необходимо ответить на один из вопросов", ToastLength.Short, this);

				return;
			}

			var opinion = new ReviewOrderOpinion(orderId, marks)
			{
				Comment = eComment.Text,
				Rate = rate,
				Phone = AppSettings.OwnerPhone,
				Name = AppSettings.OwnerName,
				OrderNumber = orderNumber
			};

			List<History> historyList = DatabaseHelper.GetHistoryList(true);

			// index stays −1 when the order isn't in the stored history. Both history updates are
			// then skipped, but the send still goes ahead.
			int index = historyList.FindIndex(x => x.OrderId == orderId);

			if (index >= 0)
			{
				historyList[index].Opinion = opinion;
				DatabaseHelper.SaveHistoryList(historyList);
				AppDelegate.Sender?.RaiseEventChangeOrder(historyList[index], AppProcessStatusType.Success);
            }

			if (!Util.IsOnline(this))
			{
				Util.ToastShow("Отсутствует подключение", ToastLength.Short, this);

				return;
			}

			// Photos are encoded to base64 only once the device is online. Image64List stays null
			// when no photo was added.
			foreach (Bitmap bitmap in imageList)
			{
				if (bitmap != null)
				{
					if (opinion.Image64List == null)
					{
						opinion.Image64List = new List<string>();
					}

					opinion.Image64List.Add(Util.ImageToBase64(bitmap));
				}
			}

			ShowBusy();

			bool res;

			try
			{
				// A thrown exception counts as a failed send. The wait dialog is hidden either way
				// before the result is checked.
				res = await ApiDeliveryWorker.SendReviewOrderAsync(opinion);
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

			if (index >= 0)
			{
				// Changes the Opinion object that was just sent, the same one stored into this
				// history entry above, so the saved record shows it as sent.
				historyList[index].Opinion.IsSend = true;
				DatabaseHelper.SaveHistoryList(historyList);
				AppDelegate.Sender?.RaiseEventChangeOrder(historyList[index], AppProcessStatusType.Success);
			}

			CloseForm(true);
		}

		#endregion

		/// <summary>
		/// Holds the wait dialog from the latest ShowBusy call so HideBusy can close it.
		/// </summary>
		PopupWaitDialogHelper onlinePayWaitDialog;

		private void ShowBusy()
        {
			onlinePayWaitDialog =  new PopupWaitDialogHelper(this, "Ожидайте", null, false);
			onlinePayWaitDialog.Show();
		}

		/// <summary>
		/// Does nothing when ShowBusy was never called. Otherwise it waits for the dialog's Hide
		/// task to complete.
		/// </summary>
		private async Task HideBusy()
		{
			if (onlinePayWaitDialog == null)
            {
				return;
            }

			await onlinePayWaitDialog?.Hide();
        }
    }
}
