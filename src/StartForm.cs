/*
 * Runs the launcher splash screen: it styles the window, applies data migrations keyed to the
 * previously stored app version code, and then loads startup data before opening TabHostForm.
 * OnCreate ends by calling LoadBackgroundData, which resets the splash labels and hands the work
 * to the static LoadBackgroundDataAsync on a worker thread. That method fetches remote config and
 * then refreshes each cached dataset whose revision is outdated. It returns a LoadResult whose
 * status picks one of three outcomes on the UI thread: a retry dialog, an update dialog, or the
 * main screen. The retry and update dialogs both feed back into LoadBackgroundData, so startup
 * repeats until it reaches the Start status.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Views.Animations;
using System;
using System.Threading.Tasks;
using static LanviZa.ApiDeliveryWorker;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using Android.Content.PM;
using AndroidX.Core.View;
using static Android.Views.View;
using System.Runtime.CompilerServices;

namespace LanviZa
{
	[Activity(Label = "@string/applicationName", MainLauncher = true, Theme = "@android:style/Theme.Wallpaper.NoTitleBar", ScreenOrientation = ScreenOrientation.Portrait)]
	public class StartForm : Activity
	{
		/// <summary>
		/// Outcome of one startup load pass; LoadBackgroundData maps each value to a dialog or to
		/// opening the main screen.
		/// </summary>
		public enum LoadStatus { Error = 0, Update = 1, Start = 2 }

		public class LoadResult
		{
			public StartForm.LoadStatus Status { get; set; }
			public string Message { get; set; }
			/// <summary>
			/// Only meaningful for Update results: true means the update is only recommended, so
			/// the dialog gets a "not now" button; false means the update is required.
			/// </summary>
			public bool IsExtended { get; set; }
		}

		private string className = string.Empty;

		private ImageView pbPreloader = null;
		private TextView lblDescription = null;
		private TextView lblVersion = null;
		private TextView lblLicense = null;
		private TextView lblWelcome = null;
		/// <summary>
		/// Cleared when the user declines a recommended update, so later load passes check only the
		/// minimum required build.
		/// </summary>
		private bool IsCheckRecommendedUpdate = true;

		/// <summary>
		/// Set once the region picker has been shown; it stops ShowTabHostForm from resetting the
		/// region that the user just chose.
		/// </summary>
		private bool regionSelected = false;
		/// <summary>
		/// Reset at the start of each load pass; ShowTabHostForm waits until at least five seconds
		/// have passed since this moment.
		/// </summary>
		private DateTime startTime;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

#pragma warning disable CA1416
			AesCryptoServiceProvider mAesCryptoServiceProvider = new AesCryptoServiceProvider();
#pragma warning restore CA1416

			SetContentView(Resource.Layout.StartForm);
			FindViewById<TextView>(Resource.Id.blValvesBgEdit).Visibility = ViewStates.Visible;

			// Translucent bars plus transparent colours let the layout draw behind the status and
			// navigation bars; the insets listener below pads content back above the navigation
			// bar.
			Window.AddFlags(WindowManagerFlags.TranslucentStatus);
			Window.AddFlags(WindowManagerFlags.TranslucentNavigation);

			// LightStatusBar makes the status bar icons dark; they are turned dark only when the
			// splash text colour is not light.
			if (!Util.IsLight(AppColor.StartActivityTextVersion))
			{
				var flags = (int)Window.DecorView.SystemUiVisibility;
				flags |= (int)SystemUiFlags.LightStatusBar;
				Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
			}
			// LightNavigationBar is applied only from API level 27, and only when the splash text
			// colour is not light.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 27 && !Util.IsLight(AppColor.StartActivityText))
			{
				var flags = (int)Window.DecorView.SystemUiVisibility;
				flags |= (int)SystemUiFlags.LightNavigationBar;
				Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
			}

			Window.SetStatusBarColor(Android.Graphics.Color.Transparent);
			Window.SetNavigationBarColor(Android.Graphics.Color.Transparent);

			var myListener = new SimpleOnApplyWindowInsetsListener();
			ViewCompat.SetOnApplyWindowInsetsListener(Window.DecorView.RootView, myListener);

			className = this.GetType().Name;
			// Stores this activity as the shared context for Util before any Util helper below
			// runs.
			Util.UtilContext = this;

			//Bind to view model
			lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);
			lblVersion = FindViewById<TextView>(Resource.Id.lblVersion);
			lblLicense = FindViewById<TextView>(Resource.Id.lblLicense);
			lblWelcome = FindViewById<TextView>(Resource.Id.lblWelcome);
			ImageView ivPhoto = FindViewById<ImageView>(Resource.Id.ivPhoto);
			pbPreloader = FindViewById<ImageView>(Resource.Id.pbPreloader);
			// Removing before adding keeps UpdatePadding from being subscribed twice on the same
			// listener.
			myListener.OnUpdate -= UpdatePadding;
			myListener.OnUpdate += UpdatePadding;

			// Moves the description label above the navigation bar by setting its bottom padding
			// to the inset the listener reports.
			void UpdatePadding(int bottomInset)
			{
				lblDescription.SetPadding(lblDescription.PaddingLeft, lblDescription.PaddingTop, lblDescription.PaddingRight, bottomInset);
			}

			if (!AppConfig.StartActivityCustomPreloader)
			{
				Overload.SetColor(pbPreloader, AppColor.StartActivityText);
			}

			float density = ApplicationContext.Resources.DisplayMetrics.Density;

			AppSettings.ImageSizeFull = this.ApplicationContext.Resources.DisplayMetrics.WidthPixels;
			// Converts the configured list photo width from dp to pixels; for example, 80 dp at
			// density 2.75 gives 220 px.
			AppSettings.ImageSizeSmall = Convert.ToInt16(Math.Round(AppConfig.ListItemPhotoWidth * density));

			// The cached splash image is read only when the database was filled on an earlier run
			// and a splash URL is configured; otherwise the layout's default image remains.
			if (AppSettings.DbIsInit && AppConfig.External != null && UtilShared.IsNotNull(AppConfig.External.SplashScreenUrl))
			{
				OrganizationInfo organizationInfo = DatabaseHelper.GetOrganization();
				Android.Graphics.Bitmap splashScreenPhoto = DatabaseHelper.GetPhoto(DatabaseHelper.GetPhotoFileName("splashScreen", organizationInfo.Id, 0), AppSettings.ImageSizeFull);
				if (splashScreenPhoto != null) { ivPhoto.SetImageBitmap(splashScreenPhoto); }
			}

			// The aspect setting is compared without regard to case; any value other than
			// centerCrop or center falls back to FitCenter.
			if (AppConfig.StartActivityImageAspect.ToLower() == "centerCrop".ToLower()) { ivPhoto.SetScaleType(ImageView.ScaleType.CenterCrop); }
			else if (AppConfig.StartActivityImageAspect.ToLower() == "center".ToLower()) { ivPhoto.SetScaleType(ImageView.ScaleType.Center); }
			else { ivPhoto.SetScaleType(ImageView.ScaleType.FitCenter); ivPhoto.SetAdjustViewBounds(false); }
			ivPhoto.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.AlphaIntroView));

			// Migrations must run with the version code stored by the previous launch, so this
			// call has to come before the stored version code is overwritten with the installed
			// one.
			CheckDatabaseRebuild(AppSettings.VersionCode);
			AppSettings.VersionCode = this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionCode;

			AppSettings.Version = this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionName;
			lblVersion.Visibility = ViewStates.Visible;
			if (AppConfig.License) { lblLicense.Visibility = ViewStates.Gone; }
			else { lblLicense.Visibility = ViewStates.Visible; }

			// Starts the first load pass; the retry and update dialogs call this method again
			// later.
			LoadBackgroundData();
		}

		/// <summary>
		/// Shows or hides the spinner and the description label together, and runs the rotation
		/// animation only while they are visible.
		/// </summary>
		private void ProgressStatus(bool isVisible)
		{
			Overload.SetVisible(pbPreloader, isVisible, true);
			Overload.SetVisible(lblDescription, isVisible, false);
			if (isVisible) { pbPreloader.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.RotateIntroImage)); }
			else { pbPreloader.ClearAnimation(); }
		}

		private void ForceClose(string message)
		{ 
			// Both buttons restart the load pass, and the dialog cannot be cancelled, so the only
			// way onward is another attempt.
			var popup = new PopupSimpleDialog("Запуск приложения", message, null, "Повторить");
			popup.OkClick -= LoadBackgroundData;
			popup.OkClick += LoadBackgroundData;
			popup.CancelClick -= LoadBackgroundData;
			popup.CancelClick += LoadBackgroundData;
			popup.Cancelable = false;
			popup.Show(this);
		}

		private void ShowUpdateNotification(string message, bool isRecommended)
		{
			// A required update shows no cancel button, which leaves the user with only the update
			// action; a recommended one also offers a way to continue.
			var popup = new PopupSimpleDialog("Обновление", message, "Обновить", isRecommended ? "Не сейчас" : null);
			popup.CancelClick += () =>
			{
				// Declining turns off the recommended-build check, so the reload that follows does
				// not show this dialog again.
				IsCheckRecommendedUpdate = false;
				LoadBackgroundData();
			};
			popup.OkClick += () =>
			{
				string uri = UtilShared.GetUpdateLink(Util.GetAppStore(this));
				if (UtilShared.IsNotNull(uri))
				{
					// If no activity can open the store link, a toast is shown and the same dialog
					// is shown again.
					try
					{
						StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));
					}
					catch
					{
						Util.ToastShow("Не удается обновить приложение. Попробуйте удалить приложение и установить его заново", ToastLength.Short, this);
						ShowUpdateNotification(message, isRecommended);
					}
				}
			};
			popup.Show(this);
		}

		/// <summary>
		/// Builds the picker from the distinct regions of the cached cities; an empty or missing
		/// list falls back to the retry dialog.
		/// </summary>
		private async void ShowRegionList()
		{
			List<string> regionList = (await DatabaseHelper.GetCityListAsync(null))?.Select(x => x.Region).Distinct().ToList();

			if (regionList == null || regionList.Count == 0)
			{
				ForceClose("Ошибка обновления регионов. Проверьте подключение к интернету"); return;
			}

			PopupMenuListDialog popup = new PopupMenuListDialog("Выберите регион", regionList, -1) { ShowCancel = false };
			popup.OnButtonClick -= OnButtonClick;
			popup.OnButtonClick += OnButtonClick;
			// Stores the chosen region and then re-enters ShowTabHostForm, which now finds a
			// region and continues on to the main screen.
			async void OnButtonClick(int index)
			{
				await AppSettings.UpdateRegion(regionList[index]);
				ShowTabHostForm();
			};

			RunOnUiThread(() => popup.Show(this));
		}

		private async void ShowTabHostForm()
		{
			// Keeps the splash screen visible for at least five seconds after the load pass
			// started, polling every 100 ms.
			while ((DateTime.Now - startTime).TotalSeconds < 5) { await Task.Delay(100); }

			if (AppConfig.External.MetricaEventListStartApp) { Metrica.EventStartApp(); }

			// With no region stored, the picker is shown; its callback calls this method again
			// once a region is chosen.
			if (UtilShared.IsNull(AppSettings.Region))
			{
				ShowRegionList();
				// The picker call returns at its first await, so this flag is set before the user
				// chooses; the re-entry then skips the region reset below.
				regionSelected = true;
				return;
			}

			// When the config asks for region selection after start, the basket is cleared and the
			// region is reset, but only when the picker was not just shown in this session.
			if (!regionSelected && AppConfig.External.RegionSelectAfterStart)
			{
				DatabaseHelper.ClearBasket();
				await AppSettings.UpdateRegion(null);
			}

			Intent intent = new Intent(this, typeof(TabHostForm));
			intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

			// The launch extras are forwarded, together with a reload flag, only when they parse
			// as a message with both a title and a body.
			if (Intent.Extras != null)
			{
				Message message = MyFirebaseMessagingService.GetMessageExtras(Intent.Extras);
				if (message != null && UtilShared.IsNotNull(message.Title) && UtilShared.IsNotNull(message.Body))
				{ intent.PutExtras(Intent.Extras).PutExtra("reload", true); }
			}

			StartActivity(intent);
			// Closing the splash screen removes it from the back stack, so the user cannot return
			// to it.
			Finish();
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (Overload.IsVisible(lblWelcome)) { lblWelcome.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.AlphaIntroView2)); }
		}

		/// <summary>
		/// Applies one-time data migrations for every threshold above the previous version code;
		/// for example, an upgrade from 1200 runs the 1229, 1470, 1600 and 1620 steps in order. A
		/// code of 0, meaning a first install, skips them all.
		/// </summary>
		private void CheckDatabaseRebuild(int previosVersionCode)
		{
			if (previosVersionCode == 0) { return; }
			// Setting the nomenclature revision to 0 makes the next load pass download the menu
			// again.
			if (previosVersionCode < 1041) { AppSettings.Update(AppSettings.RevisionClient, RevisionType.Nomenclature, 0); }
			if (previosVersionCode < 1229)
			{
				AppSettings.SharedPreferencesBonusAndOwnerEncrypt();
				if (AppSettings.DbIsInit) { DatabaseHelper.AddressAndHistoryEncrypt(); }
			}

			// Fills in a missing status on each stored history entry: entries with no order info
			// and no request become failed, entries with only a request become new, and the rest
			// take their state from the order info.
			if (previosVersionCode < 1470)
			{
				List<History> historyList = DatabaseHelper.GetHistoryList(true);
				if (historyList != null && historyList.Any())
				{
					for (int i = 0; i < historyList.Count; i++)
					{
						if (UtilShared.IsNull(historyList[i].Status))
						{
							if (historyList[i].OrderInfo == null && historyList[i].OrderRequest == null)
							{
								historyList[i].State = ApiDeliveryWorker.State.Fail;
								historyList[i].Status = "Не отправлен";
							}
							else if (historyList[i].OrderInfo == null)
							{
								historyList[i].State = ApiDeliveryWorker.State.New;
								historyList[i].Status = "Новый";
							}
							else
							{
								historyList[i].State = History.GetState(historyList[i].OrderInfo.Status);
								historyList[i].Status = History.GetStatus(historyList[i].State, historyList[i].IsSelfService);
							}
						}
					}
					DatabaseHelper.SaveHistoryList(historyList);
				}
			}

			// Prepends the +7 country prefix to the stored owner phone once, for upgrades from
			// before 1600.
			if (previosVersionCode < 1600) { AppSettings.OwnerPhone = $"+7{AppSettings.OwnerPhone}"; }

			// Moves the last saved online card into the bank card list and makes it the default.
			// The masked number keeps the part after "***", so "1234***5678" becomes "****5678".
			if (previosVersionCode < 1620 && UtilShared.IsNotNull(AppSettings.CardOnlineRebillIdLast))
			{
				string pan = AppSettings.CardOnlinePanLast;
				string[] split = pan.Split("***");
				if (split.Length > 1) { pan = $"****{split[1]}"; }

				BankCard card = new BankCard() { Id = Guid.NewGuid(), Pan = pan, Type = BankCardTypeEnum.Undefined, OnlinePayType = AppSettings.CardOnlineBankLast, Token = AppSettings.CardOnlineRebillIdLast };
				AppSettings.SaveBankCard(card);
				AppSettings.SetBankCardDefault(card.Id);
			}
		}

		/// <summary>
		/// Runs on the UI thread up to Task.Run: it resets the labels and the timer, shows the
		/// progress spinner, and checks the database. The load itself runs on a worker thread, and
		/// its result is marshalled back with RunOnUiThread.
		/// </summary>
		private async void LoadBackgroundData()
		{
			startTime = DateTime.Now;
			lblVersion.Text = $"Версия {AppSettings.Version}";
			lblLicense.Text = "Не для коммерческого использования. Демонстрационная версия";
			lblDescription.Text = "Загрузка меню";
			Overload.SetHidden(lblWelcome, true);
			// The welcome line is shown only when both an owner name and a welcome template are
			// known.
			if (UtilShared.IsNotNull(AppSettings.OwnerName) && UtilShared.IsNotNull(AppConfig.External.SplashScreenWelcome))
			{
				Overload.SetText(lblWelcome, $"{AppConfig.External.SplashScreenWelcome.ToFormat(AppSettings.OwnerName)}");
				Overload.SetVisible(lblWelcome);
			}

			Util.SetTextFont(lblVersion, lblDescription, lblLicense);
			Util.SetTextFontBold(lblWelcome);
			
			Util.SetTextColor(AppColor.StartActivityTextVersion, lblVersion);
			Util.SetTextColor(AppColor.StartActivityText, lblDescription, lblLicense, lblWelcome);

			ProgressStatus(true);

			// When the database check fails, the cached settings are reset so that the load below
			// treats this run as a first install and downloads everything again.
			if (!await DatabaseHelper.CheckDatabase())
			{
				AppSettings.DbIsInit = false;
				AppSettings.AddressId = Guid.Empty;
				AppSettings.AddressName = null;
				AppSettings.ArchiveIsload = false;
				AppSettings.RevisionClient = null;
				await GetTokenAsync(IsPushRegistration: true);
			}

			await Task.Run(async () =>
			{
				LoadResult result = await LoadBackgroundDataAsync(this, IsCheckRecommendedUpdate);
				switch (result.Status)
				{
					case LoadStatus.Error: RunOnUiThread(() => ForceClose(result.Message)); break;
					case LoadStatus.Update: RunOnUiThread(() => ShowUpdateNotification(result.Message, result.IsExtended)); break;
					case LoadStatus.Start: RunOnUiThread(ShowTabHostForm); break;
				}
			});
		}

		/// <summary>
		/// Static and given only a sender, so it can run outside this activity. Online, it
		/// refreshes the config and then each dataset whose revision is outdated. Before the first
		/// full initialization, any failed download is fatal; afterwards, failures are tolerated
		/// and cached data is kept, except for a menu update the config forces. Offline, startup
		/// continues only when a config is already loaded.
		/// </summary>
		public static async Task<LoadResult> LoadBackgroundDataAsync(object sender, bool isCheckRecommendedUpdate)
		{
			// Captures the initialization flag before the loads set it to true, so the
			// first-install analytics event below can still tell that this run initialized the
			// database.
			bool isDbInit = AppSettings.DbIsInit;

			if (Util.IsOnline(sender))
			{
				bool downloadConfig = await DownloadConfigAsync();

				if (!downloadConfig || AppConfig.External == null)
				{
					return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка настройки приложения. Проверьте подключение к интернету" };
				}

				if (AppConfig.External.IsLockAppTask)
				{
					return new LoadResult { Status = LoadStatus.Error, Message = AppConfig.External.LockAppText };
				}

				if (AppSettings.DbIsInit && AppConfig.External.IsDeleteAllPhotoTask)
				{
					DatabaseHelper.DeleteAllPhoto();
					AppSettings.IsRefreshImage = true;
				}

				// The build number is the last dot-separated part of the version name; for
				// example, "2.4.1650" gives 1650. It is compared with the store's required and
				// recommended minimums.
				int minBuild = Convert.ToInt32(AppSettings.Version.Substring(AppSettings.Version.LastIndexOf('.') + 1));
				AppStoreType appStoreType = Util.GetAppStore(sender);
				if (appStoreType != AppStoreType.None)
				{
					// The required minimum is checked first, so a version below both minimums gets
					// the update dialog with no cancel button.
					if (UtilShared.GetUpdateMinBuild(appStoreType) > minBuild) { return new LoadResult { Status = LoadStatus.Update, Message = AppConfig.External.UpdateNotification, IsExtended = false }; }
					if (isCheckRecommendedUpdate && UtilShared.GetUpdateMinBuildRecommended(appStoreType) > minBuild) { return new LoadResult { Status = LoadStatus.Update, Message = AppConfig.External.UpdateNotification, IsExtended = true }; }
				}

				if (AppSettings.DbIsInit && AppConfig.External.IsDeleteAllAddressTask) { DatabaseHelper.SaveAddressList(new List<Address>()); }

				if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.CityList) || UtilShared.IsNull(AppSettings.Region))
				{
					if (!await DownloadCityListAsync() && !AppSettings.DbIsInit)
					{
						return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления регионов. Проверьте подключение к интернету" };
					}
				}

				if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.Nomenclature) || AppConfig.External.IsUpdateNomenclatureTask)
				{
					if (!await DownloadNomenclatureAsync())
					{
						if (!AppSettings.DbIsInit || AppConfig.External.IsUpdateNomenclatureTask)
						{
							return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления меню. Проверьте подключение к интернету" };
						}
					}
				}

				if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.TerminalList))
				{
					if (!await DownloadTerminalListAsync() && !AppSettings.DbIsInit)
					{
						return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
					}
				}

				if (AppConfig.External.MarketingActionAvailable)
				{
					if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.ActionList))
					{
						if (!await DownloadActionListAsync() && !AppSettings.DbIsInit)
						{
							return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
						}
					}
				}

				if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.OrganizationInfo))
				{
					if (!await DownloadOrganizationInfoAsync() && !AppSettings.DbIsInit)
					{
						return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
					}
				}

				if (AppConfig.AppType == "befit")
				{
					if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.DeliveryIntervalList))
					{
						if (!await DownloadDeliveryIntervalListAsync() && !AppSettings.DbIsInit)
						{
							return new LoadResult { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
						}
					}
				}

				// Marks the database as initialized only after every required download has
				// succeeded.
				AppSettings.DbIsInit = true;
				AppSettings.StartAppWithoutInternet = false;
			}
			else
			{
				if (AppConfig.External == null)
				{
					return new LoadResult { Status = LoadStatus.Error, Message = "Отсутствует доступ к интернету" };
				}
				else { AppSettings.StartAppWithoutInternet = true; }
			}

			List<City> cityList = DatabaseHelper.GetCityList(null);

			// With no region stored and no cached cities, startup cannot continue; the error is
			// reported and a retry is offered.
			if (UtilShared.IsNull(AppSettings.Region))
			{
				if (cityList == null || cityList.Count == 0)
				{
					ApiDeliveryWorker.SendError("Ошибка. Пустой Region из настроек", new string[] { typeof(StartForm).GetType().ToString(), "LoadBackgroundAsync" });
					return new LoadResult { Status = LoadStatus.Error, Message = "Сервер недоступен. Попробуйте повторить позднее" };
				}
			}
			else
			{
				// A stored region that no cached city belongs to is reset to empty, so
				// ShowTabHostForm then asks the user to pick a region.
				if (!cityList.Any(x => x.Region == AppSettings.Region)) { await AppSettings.UpdateRegion(string.Empty); }
			}

			if (AppConfig.External.FirebaseAnalitycs || UtilShared.IsNotNull(AppConfig.FacebookAppId) || UtilShared.IsNotNull(AppConfig.External.AppsFlyerDevKey)) { Metrica.Init(AppDelegate.Sender); }

			// The init event fires only on the run that first initialized the database, judged by
			// the flag captured at entry.
			if (!isDbInit && AppConfig.External.MetricaEventListInitApp) { Metrica.EventInitApp(); }
			Maps.Init(AppConfig.External.GoogleMapsApiKey);

			if (AppConfig.External.OrderTypeRequired) { AppSettings.OrderTypeActive = OrderTypeEnum.None; }
			if (AppConfig.External.FreeProductAddBasketAuto) { DatabaseHelper.ClearRejectFreeProduct(); }
			// The order comment and promo code are cleared so that each launch starts with empty
			// values.
			AppSettings.OrderComment = string.Empty;
			AppSettings.PromoCode = string.Empty;

			return new LoadResult { Status = LoadStatus.Start };
		}

		/// <summary>
		/// Returns true while the loaded config is younger than its own ConfigDownloadGap in
		/// minutes. The check that the last update time is in the past forces a download again if
		/// the device clock moved backwards. When a download fails, it falls back on any config
		/// already loaded.
		/// </summary>
		public static async Task<bool> DownloadConfigAsync()
		{
			if (AppConfig.External != null)
			{
				if ((DateTime.Now - AppSettings.ConfigExternalLastUpdate).TotalMinutes <= AppConfig.External.ConfigDownloadGap
					&& DateTime.Now > AppSettings.ConfigExternalLastUpdate)
				{ return true; }
			}

			ConfigExternal configExternal = await ApiDeliveryWorker.GetConfigAsync();
			if (configExternal != null)
			{
				AppSettings.UpdateConfigExternal(configExternal);
				return true;
			}

			return AppConfig.External != null;
		}

		/// <summary>
		/// Saves the cities and then reconciles the stored region and city with them: an unknown
		/// region is cleared, and a single region is chosen automatically. The stored city is kept
		/// if it still exists; otherwise the first city is used. The revision is stored last, so
		/// any failure earlier makes the next pass download again.
		/// </summary>
		public static async Task<bool> DownloadCityListAsync()
		{
			GetCityListResponse response = await ApiDeliveryWorker.GetCityListAsync();

			if (response == null || !DatabaseHelper.SaveCityList(response.CityList)) { return false; }

			List<string> regionList = response.CityList.Where(x => UtilShared.IsNotNull(x.Region)).Select(x => x.Region).Distinct().ToList();

			if (regionList == null || regionList.Count == 0) { return false; }

			if (UtilShared.IsNotNull(AppSettings.Region))
			{ if (!regionList.Any(x => x == AppSettings.Region)) { await AppSettings.UpdateRegion(string.Empty); } }

			AppSettings.IsRegionMulty = regionList.Count > 1;

			if (UtilShared.IsNull(AppSettings.Region) && regionList.Count == 1) { await AppSettings.UpdateRegion(regionList.First()); }

			IEnumerable<City> cityList = response.CityList.Where(x => x.Id == AppSettings.CityId);
			if (cityList != null && cityList.Any())
			{
				// A region from the stored city replaces the current region, keeping region and
				// city consistent.
				string region = cityList.First()?.Region;
				if (UtilShared.IsNotNull(region)) { await AppSettings.UpdateRegion(region); }
				AppSettings.UpdateCity(cityList.First().Id, cityList.First().Name, cityList.First().Alias);
			}
			else if (response.CityList?.Any() == true)
			{
				AppSettings.UpdateCity(response.CityList.First().Id, response.CityList.First().Name, response.CityList.First().Alias);
			}

			// More than one city in the current region enables choosing a city.
			AppSettings.IsCityMulty = response.CityList.Count(x => UtilShared.IsNotNull(x.Region) && x.Region == AppSettings.Region) > 1;

			AppSettings.Update(AppSettings.RevisionClient, RevisionType.CityList, response.Revision);

			return true;
		}

		/// <summary>
		/// Saves departments, groups and products in that order and stops at the first failed save.
		/// An exception counts as a failure, and the revision is then left unchanged so the next
		/// pass retries.
		/// </summary>
		private static async Task<bool> DownloadNomenclatureAsync()
		{
			GetNomenclatureResponse response = await ApiDeliveryWorker.GetNomenclatureAsync();

			if (response == null) { return false; }

			try
			{
				if (!await DatabaseHelper.SaveDepartmentListAsync(response.Nomenclature.DepartmentList)) { return false; }
				AppSettings.IsDepartmentMulty = response.Nomenclature.DepartmentList?.Count > 1;

				if (!await DatabaseHelper.SaveGroupListAsync(response.Nomenclature.GroupList)) { return false; }

				if (!await DatabaseHelper.SaveProductAsync(response.Nomenclature.ProductList)) { return false; }
			}
			catch (Exception ex) { System.Console.WriteLine(ex.ToString()); return false; }

			AppSettings.IsRefreshImage = true;

			// The basket is cleared after new menu data is saved.
			DatabaseHelper.ClearBasket();

			// Because the result of Any is nullable here, a missing department list skips this
			// step; a list without the active department switches to its first department, or to
			// Guid.Empty when the list is empty.
			if (!response.Nomenclature?.DepartmentList?.Any(x => x.Id == AppSettings.DepartmentIdActive) == true)
			{ await AppSettings.UpdateDepartmentAsync(response.Nomenclature?.DepartmentList.FirstOrDefault()?.Id ?? Guid.Empty); }

			AppSettings.Update(AppSettings.RevisionClient, RevisionType.Nomenclature, response.Revision);

			return true;
		}

		public static async Task<bool> DownloadTerminalListAsync()
		{
			GetTerminalListResponse response = await ApiDeliveryWorker.GetTerminalListAsync();

			if (response == null || !DatabaseHelper.SaveTerminalList(response.TerminalList)) { return false; }

			// The current region is applied again after the new terminal list is saved.
			if (UtilShared.IsNotNull(AppSettings.Region)) { await AppSettings.UpdateRegion(AppSettings.Region); }

			AppSettings.Update(AppSettings.RevisionClient, RevisionType.TerminalList, response.Revision);
			return true;
		}

		public static async Task<bool> DownloadActionListAsync()
		{
			GetActionListResponse response = await ApiDeliveryWorker.GetActionListAsync();

			if (response == null || !DatabaseHelper.SaveActionList(response.ActionList)) { return false; }

			// New promotions can bring new images, so an image refresh is flagged just as after a
			// menu update.
			AppSettings.IsRefreshImage = true;

			AppSettings.Update(AppSettings.RevisionClient, RevisionType.ActionList, response.Revision);
			return true;
		}

		public static async Task<bool> DownloadOrganizationInfoAsync()
		{
			GetOrganizationInfoResponse response = await ApiDeliveryWorker.GetOrganizationInfoAsync();

			if (response == null || !DatabaseHelper.SaveOrganization(response.OrganizationInfo)) { return false; }

			// The organization phone is copied into settings before the revision is recorded.
			AppSettings.OrganizationPhone = response.OrganizationInfo.Phone;
			AppSettings.Update(AppSettings.RevisionClient, RevisionType.OrganizationInfo, response.Revision);
			return true;
		}

		/// <summary>
		/// The revision is stored only after the interval list is saved, so a failed save leaves
		/// the old revision and the next pass retries.
		/// </summary>
		public static async Task<bool> DownloadDeliveryIntervalListAsync()
		{
			GetDeliveryIntervalListListResponse response = await ApiDeliveryWorker.GetDeliveryIntervalListAsync();

			if (response == null || !DatabaseHelper.SaveDeliveryIntervalList(response.DeliveryIntervalList)) { return false; }

			AppSettings.Update(AppSettings.RevisionClient, RevisionType.DeliveryIntervalList, response.Revision);
			return true;
		}
	}
}
