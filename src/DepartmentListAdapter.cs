/*
 * Shows the departments as a list of full-width image cards and lets the user switch the current
 * department. DepartmentListForm reads an optional JSON list of available ids from its intent and
 * loads departments asynchronously. It greys out and moves to the end those not in that list, then
 * gives the list to DepartmentListAdapter, which binds each card and loads photos through Picasso.
 * Department image updates from AppDelegate.Sender are drawn at once while the form is visible, or
 * queued and replayed on resume. Picking an included department clears the basket, saves the
 * choice, raises the change event and closes the form, asking first when the basket is not empty.
 */
using System;
using System.Linq;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.OS;
using System.Collections.Generic;
using Square.Picasso;
using Java.IO;

namespace LanviZa
{
	/// <summary>
	/// Item ids are list positions, so an id follows the position, not the department, once the
	/// list is reordered.
	/// </summary>
	public class DepartmentListAdapter : BaseAdapter<Group>
	{
		private readonly List<Group> items;
		/// <summary>
		/// Pixel height of the status bar, used as top padding for the first card only so content
		/// starts below the translucent status bar; stays 0 when the platform dimension is missing.
		/// </summary>
		private readonly int vTopPadding;
		/// <summary>
		/// Pixel size that Picasso resizes photos to; the height also becomes the fixed layout
		/// height of each photo view.
		/// </summary>
		public int imageWidth = 0;
		public int imageHeight = 0;

		public DepartmentListAdapter(Activity context, List<Group> items, int imageWidth, int imageHeight)
		{
			this.items = items;
			this.imageWidth = imageWidth;
			this.imageHeight = imageHeight;

			this.vTopPadding = 0;
			// GetIdentifier returns 0 when the resource is not found, hence the positive check
			// before reading its size.
			int statusBarHeightResourceIndex = context.Resources.GetIdentifier("status_bar_height", "dimen", "android");
			if (statusBarHeightResourceIndex > 0)
			{
				int statusBarHeight = context.Resources.GetDimensionPixelSize(statusBarHeightResourceIndex);
				if (statusBarHeight > 0)
				{
					this.vTopPadding = statusBarHeight;
				}
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override Group this[int position]
		{
			get
			{
				return items[position];
			}
		}

		public override int Count
		{
			get
			{
				return items.Count;
			}
		}

		public override void NotifyDataSetChanged()
		{
			base.NotifyDataSetChanged();
		}

		/// <summary>
		/// Row views are recycled through the ViewHolder kept in Tag, so inflating, fonts and photo
		/// height run once per view, while everything after the if/else runs on every bind and must
		/// reset any per-item state.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			ViewHolder holder = null;
			if (convertView == null)
			{
				holder = new ViewHolder();
				var inflater = LayoutInflater.From(parent.Context);
				convertView = inflater.Inflate(Resource.Layout.DepartmentListItem, null);
				holder.vCard = convertView.FindViewById<LinearLayout>(Resource.Id.vCard);
				holder.imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.imgPhoto);
				holder.lblName = convertView.FindViewById<TextView>(Resource.Id.lblName);
				holder.lblDescription = convertView.FindViewById<TextView>(Resource.Id.lblDescription);

				// Copies the inflated layout params and overrides only Height, keeping the width
				// and margins from the layout file.
				holder.imgPhoto.LayoutParameters = new LinearLayout.LayoutParams(holder.imgPhoto.LayoutParameters)
				{ Height = this.imageHeight };
				holder.imgPhoto.RequestLayout();

				Util.SetTextFont(AppConfig.CaptionTextFont, true, holder.lblName);
				Util.SetTextFont(holder.lblDescription);
				if (AppConfig.External.DepartmentNameHidden)
				{
					holder.lblName.SetHidden(true);
				}

				convertView.Tag = holder;
			}
			else
			{
				holder = (ViewHolder)convertView.Tag;
			}

			Group dep = items[position];

			bool isPhotoExist = false;
			// A photo is shown only when the flag is set, a file name resolves and the file check
			// passes; otherwise the row gets the placeholder.
			if (dep.IsImageExist)
			{
				string photoFileName = DatabaseHelper.GetPhotoFileName(dep.Id, dep.ImageId);
				if (photoFileName != null && DatabaseHelper.CheckPhoto(photoFileName))
				{
					DepartmentListAdapter.LoadImage(holder.imgPhoto, photoFileName, this.imageWidth, this.imageHeight);
					isPhotoExist = true;
				}
			}
			if (!isPhotoExist)
			{
				// A recycled view may still have a pending load for its previous item; cancelling
				// it stops a late image from replacing the placeholder.
				Picasso.Get().CancelRequest(holder.imgPhoto);
				holder.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
				holder.imgPhoto.SetImageResource(Resource.Drawable.logo_placeholder_4x);
			}
			holder.lblName.Text = dep.Name;
			holder.lblDescription.Text = dep.Description;
			// Both the grayscale and the alpha are set on every bind because a recycled view may
			// come from an item with the other state.
			Util.SetGrayscale(holder.imgPhoto, !dep.IsIncludedInMenu);
			holder.vCard.Alpha = !dep.IsIncludedInMenu ? 0.5f : 1f;
			// Other positions get 0 explicitly, otherwise a view recycled from the first row would
			// keep its top padding.
			holder.vCard.SetPadding(0, position == 0 ? this.vTopPadding : 0, 0, 0);

			return convertView;
		}

		/// <summary>
		/// A width or height of -1 falls back to dimension resources, truncated from float pixels;
		/// the image is center-cropped to exactly width by height and then corner-rounded.
		/// </summary>
		public static void LoadImage(ImageView imageView, string fileName, int width = -1, int height = -1)
		{
			if (imageView == null)
			{
				return;
			}

			if (width == -1)
			{
				width = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.product_photo_temp_width);
			}
			if (height == -1)
			{
				height = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.product_picture_height);
			}
			imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
			Picasso.Get()
				.Load(new File(fileName))
				.CenterCrop().Resize(width, height)
				.Transform(new RoundTransform(AppConfig.ActionCellRound, "all"))
				.Into(imageView);
		}

		/// <summary>
		/// Derives from Java.Lang.Object so an instance can be stored in View.Tag.
		/// </summary>
		public class ViewHolder : Java.Lang.Object
		{
			public LinearLayout vCard;
			public ImageView imgPhoto;
			public TextView lblName;
			public TextView lblDescription;
		}
	}

	[Activity(Label = "Рестораны", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class DepartmentListForm : Activity
	{
		private int imageWidth;
		private int imageHeight;
		private ListView lvDepartment;
		private ImageView pbRefresh;
		/// <summary>
		/// Set on a tap and reset one second later, so taps within that second are ignored.
		/// </summary>
		private bool clickItem = false;
		/// <summary>
		/// Set at the end of OnCreate and cleared in CloseForm.
		/// </summary>
		public static DepartmentListForm self = null;
		private bool isFormVisible = false;
		/// <summary>
		/// True when the latest department image update arrived while the form was hidden, telling
		/// OnResumeForm to replay the queue.
		/// </summary>
		private bool isUpdateImage = false;
		private List<TabHostForm.UpdateImageProgress> updateImageList = new List<TabHostForm.UpdateImageProgress>();
		private List<Group> departmentList;
		/// <summary>
		/// Null when the extra is absent or fails to parse; when null or empty, departments keep
		/// their loaded flags and order.
		/// </summary>
		private List<Guid> departmenAvalableIdList;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			this.SetContentView(Resource.Layout.DepartmentList);

			// The status bar is translucent, so content draws under it; the adapter offsets the
			// first card by the status bar height.
			Window.AddFlags(WindowManagerFlags.TranslucentStatus);
			var vDecorView = Window.DecorView;
			if (Util.IsLight(AppColor.ProductPhotoEmptyBG))
			{
				int flags = (int)vDecorView.SystemUiVisibility;
				flags |= (int)Android.Views.SystemUiFlags.LightStatusBar;
				vDecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)flags;
			}
			// Light navigation bar icons are only requested on SDK 27 and above, when the bottom
			// panel color is light.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 27)
			{
				if (Util.IsLight(AppColor.ListViewBottomPanelBG))
				{
					int flags = (int)vDecorView.SystemUiVisibility;
					flags |= (int)Android.Views.SystemUiFlags.LightNavigationBar;
					vDecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)flags;
				}
			}
			Window.SetStatusBarColor(Android.Graphics.Color.Transparent);
			Window.SetNavigationBarColor(AppColor.ListViewBottomPanelBG);

			try
			{
				this.departmenAvalableIdList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Guid>>(this.Intent.GetStringExtra("paramDepartmentIdList") ?? string.Empty);
			}
			catch
			{
				this.departmenAvalableIdList = null;
			}

			var btnBack = FindViewById<ImageButton>(Resource.Id.btnBack);
			lvDepartment = FindViewById<ListView>(Resource.Id.lvDepartment);
			this.pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
			btnBack.Click -= btnBack_Click;
			btnBack.Click += btnBack_Click;

			if (!Util.IsTransparent(AppColor.BackButtonProductText))
			{
				((ImageView)btnBack).SetColor(AppColor.BackButtonProductText);
			}
			pbRefresh.SetColor(AppColor.FormTextListView);

			float density = this.Resources.DisplayMetrics.Density;
			// The photo spans the screen width minus 30 dp; e.g. 1080 px at density 3 gives 990
			// px, and an aspect of 2 gives a height of 495 px.
			float fltWidth = (this.ApplicationContext.Resources.DisplayMetrics.WidthPixels - 30 * density);
			imageWidth = (int)fltWidth;
			imageHeight = (int)((float)fltWidth / AppConfig.External.DepartmentItemWidthToHeightAspect);

			this.OnCreateActivity();

			self = this;
		}

		private void CloseForm()
		{
			self = null;
			this.Finish();
			this.OverridePendingTransition(0, Resource.Animation.ExitRightAnimation);
		}

		void btnBack_Click(object sender, EventArgs e)
		{
			this.CloseForm();
		}

		private void SetAdapter()
		{
			// A new adapter is built on each load; removing the handler before adding it keeps
			// exactly one ItemClick subscription.
			lvDepartment.Adapter = new DepartmentListAdapter(this, this.departmentList, imageWidth, imageHeight);
			lvDepartment.ItemClick -= lvDepartment_ItemClick;
			lvDepartment.ItemClick += lvDepartment_ItemClick;
		}

		private async void lvDepartment_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (clickItem)
			{
				return;
			}
			clickItem = true;

			try
			{
				// e.Position indexes departmentList directly, which matches the adapter because
				// both hold the same list instance.
				Group dep = departmentList[e.Position];
				if (dep != null)
				{
					DepartmentSelect(dep);
				}
			}
			finally
			{
				await System.Threading.Tasks.Task.Delay(1000).ContinueWith((t) =>
				{
					clickItem = false;
				});
			}
		}

		/// <summary>
		/// Converts a list index to a child index of the visible rows, e.g. index 7 with first
		/// visible position 5 gives child 2; rows off screen give null and are skipped.
		/// </summary>
		private void UpdateImage(Guid departmentId, string fileName)
		{
			if (this.departmentList == null || this.departmentList.Count == 0)
			{
				return;
			}

			int iIndex = this.departmentList.FindIndex(x => x.Id == departmentId);

			if (iIndex >= 0)
			{
				View view = this.lvDepartment.GetChildAt(iIndex - this.lvDepartment.FirstVisiblePosition);
				if (view == null)
				{
					return;
				}

				ImageView imgPhoto = view.FindViewById<ImageView>(Resource.Id.imgPhoto);
				DepartmentListAdapter.LoadImage(imgPhoto, fileName, this.imageWidth, this.imageHeight);
			}
		}

		private void ShowBusy()
		{
			this.pbRefresh.StartProgressBar();
		}

		private void HideBusy()
		{
			this.pbRefresh.StopProgressBar();
		}

		protected override void OnResume()
		{
			base.OnResume();

			this.OnResumeForm();
		}

		protected override void OnPause()
		{
			base.OnPause();

			this.OnStopForm();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.UnSubscribeEvent();
		}

		/// <summary>
		/// Unsubscribing first keeps a single subscription; marking the form visible here makes the
		/// first OnResume after OnCreate a no-op.
		/// </summary>
		private void SubscribeEvent()
		{
			this.UnSubscribeEvent();
			AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
			isFormVisible = true;
		}

		private void UnSubscribeEvent()
		{
			AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
		}

		private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
		{
			if (kind == TabHostForm.UpdateImageProgress.KindImage.Department)
			{
				if (isFormVisible)
				{
					// The handler may be raised off the UI thread, so the view update is posted to
					// it.
					this.RunOnUiThread(() => UpdateImage(id, fileName));
				}
				else
				{
					this.updateImageList.Add(new TabHostForm.UpdateImageProgress(kind, id, fileName));
				}
				// After a queued update this is true; after an immediate update it is false.
				isUpdateImage = !isFormVisible;
			}
		}

		/// <summary>
		/// Replays queued updates from the newest to the oldest, removing each one, until the queue
		/// is empty.
		/// </summary>
		private void UpdateResumeImageList()
		{
			if (updateImageList == null)
			{
				return;
			}

			int i = updateImageList.Count - 1;
			while (updateImageList.Count > 0)
			{
				UpdateImage(updateImageList[i].ItemId, updateImageList[i].FileName);
				updateImageList.RemoveAt(i);
				i--;
			}
		}

		private void OnResumeForm()
		{
			if (isFormVisible)
			{
				return;
			}

			isFormVisible = true;
			if (isUpdateImage)
			{
				UpdateResumeImageList();
			}
		}

		/// <summary>
		/// The queue is cleared on pause, so only updates raised while paused are replayed on
		/// resume.
		/// </summary>
		private void OnStopForm()
		{
			this.isFormVisible = false;
			this.updateImageList.Clear();
		}

		private void OnCreateActivity()
		{
			this.LoadDepartmentList();
			this.SubscribeEvent();
		}

		private async void LoadDepartmentList(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality = null)
		{
			this.ShowBusy();
			try
			{
				this.departmentList = await DatabaseHelper.GetDepartmentListAsync();
				// Included departments keep their index as Order and excluded ones get index +
				// 1000; e.g. included, excluded, included gets 0, 1001, 2 and sorts to the first,
				// the third, then the second.
				if (this.departmenAvalableIdList?.Any() == true)
				{
					for (int i = 0; i < this.departmentList.Count; i++)
					{
						this.departmentList[i].IsIncludedInMenu = this.departmenAvalableIdList.Contains(this.departmentList[i].Id);
						this.departmentList[i].Order = this.departmentList[i].IsIncludedInMenu ? i : (i + 1000);
					}
					this.departmentList = this.departmentList.OrderBy(d => d.Order).ToList();
				}
			}
			finally
			{
				this.HideBusy();
			}

			// The adapter is set only after a load that did not throw.
			this.SetAdapter();
		}

		/// <summary>
		/// Excluded departments ignore taps. With items in the basket, the switch runs only from
		/// the dialog's OK handler; otherwise it runs at once.
		/// </summary>
		private void DepartmentSelect(Group department)
		{
			if (!department.IsIncludedInMenu)
			{
				return;
			}

			async void action()
			{
				DatabaseHelper.ClearBasket();

				await AppSettings.UpdateDepartmentAsync(department.Id);

				AppDelegate.Sender?.RaiseEventChangeDepartment(department.Id);

				this.CloseForm();
			};

			if (DatabaseHelper.GetBasketCount() > 0)
			{
				PopupSimpleDialog popupWindow = new PopupSimpleDialog(department?.Name?.ToUpper(), "При смене заведения корзина будет очищена. Вы хотите продолжить?", "Да", "Нет");
				popupWindow.OkClick -= action;
				popupWindow.OkClick += action;
				popupWindow.Cancelable = true;
				popupWindow.Show(this);
			}
			else
			{
				action();
			}
		}
	}
}
