/*
 * Activity where the user picks a delivery address from three pages: saved addresses, a map whose
 * centre is reverse-geocoded, and a manual entry form. OnCreate wires the views and the map. The
 * async OnCreateView then loads cities and streets, seeds newAddress from the current city setting
 * and chooses the starting page. Each path ends in SelectAddress, which returns the address as
 * JSON in the activity result and closes the form. When the caller asks for confirmation,
 * ConfirmAddressAsync must first find at least one terminal that delivers to the address. The
 * pages share addressList, cityList, newAddress and the page indices, which change when maps are
 * unavailable.
 */
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanviZa {
	[Activity(Label = "Адреса", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class AddressListForm : Activity, IOnMapReadyCallback {
		/// <summary>
		/// Static reference to the latest instance, assigned as the last step of OnCreate; OnResume
		/// checks it before pushing a location into the map.
		/// </summary>
		public static AddressListForm self;

		/// <summary>
		/// Zoom used when no usable zoom is stored and when jumping to the device location.
		/// </summary>
		const float DEFAULT_MAP_ZOOM = 17;
		/// <summary>
		/// Page indices compared with currentPage; only the list index is fixed.
		/// </summary>
		const int PAGE_LIST = 0;
		/// <summary>
		/// Not const because OnCreate remaps these when maps are unavailable: PAGE_NEW takes the
		/// value 1 and PAGE_MAP becomes -1, so the form page occupies the map's slot.
		/// </summary>
		int PAGE_MAP = 1;
		int PAGE_NEW = 2;

		/// <summary>
		/// Assigned once in OnMapReady and null until then, or for good when maps are unavailable;
		/// every method that touches the map checks it first.
		/// </summary>
		private GoogleMap mapView;
		
		Button btnBack;
		ToggleButton btnList, btnMaps, btnNew;

		RelativeLayout vBusy;
		ImageView pbBusy;
		LinearLayout vLocationSettings;
		TextView lblLocationSettings;
		Button btnLocationSettings;

		RelativeLayout vList;
		ListView lvAddress;
		TextView lblEmptyList;

		RelativeLayout vMaps;
		ImageView imgCitySelect;
		Button btnSelect;

		/// <summary>
		/// isAnimateFromDown selects the exit animation in CloseForm and OnBackPressed; clickItem
		/// blocks repeated taps on the list while a selection is in progress.
		/// </summary>
		bool isAnimateFromDown, clickItem;

		ConfigExternal configExternal;
		/// <summary>
		/// Every saved address as read from DatabaseHelper, unfiltered; the list adapter shows only
		/// a filtered copy, so adapter positions do not map to indices here.
		/// </summary>
		List<Address> addressList;
		/// <summary>
		/// Address being built on the form page; seeded with the current city in OnCreateView and
		/// replaced by a geocoded address when the user accepts one.
		/// </summary>
		Address newAddress;
		CustomLocationManager locationManager;

		int currentPage;
		/// <summary>
		/// Zoom restored from shared storage and used for the first camera move and as the last
		/// fallback in MoveLocation.
		/// </summary>
		float repairZoom;
		/// <summary>
		/// isMapsReady guards one-time map setup, isMapsCamInit records that the camera was
		/// positioned, isConfirmNeed comes from the caller and turns on server confirmation.
		/// </summary>
		bool isMapsAvailable, isMapsReady, isMapsCamInit, isConfirmNeed;

		LinearLayout vNew, vStreet, vHome, vHousing, vAppartment, vEntrance, vFloor, vDoorphone;
		ScrollView svNew;
		RelativeLayout btnCity, btnStreet;
		TextView lblCity, lblCityCaption, lblCityDetail, lblStreet, lblStreetCaption, lblStreetDetail,
			lblAddressCaption, lblHome, lblHousing, lblAppartment, lblEntrance, lblFloor, lblDoorphone, lblCommentCaption;
		EditText eHome, eHousing, eAppartment, eEntrance, eFloor, eDoorphone, eComment;
		Button btnSave;
		
		List<Street> streetList;
		List<City> cityList;

		/// <summary>
		/// Holds the token for the in-flight order check so that a new check can cancel the
		/// previous one.
		/// </summary>
		System.Threading.CancellationTokenSource ctSource;

		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.AddressListForm);

			// Dark status bar icons are requested when the status bar background is light, so the
			// icons stay readable.
			if (Util.IsLight(AppColor.StatusBarBG)) {
				int flags = (int)Window.DecorView.SystemUiVisibility;
				flags |= (int)SystemUiFlags.LightStatusBar;
				Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
			}
			// The light navigation bar flag is applied only on API level 27 and above.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 27) {
				if (Util.IsLight(AppColor.ListViewBottomPanelBG)) {
					int flags = (int)Window.DecorView.SystemUiVisibility;
					flags |= (int)SystemUiFlags.LightNavigationBar;
					Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
				}
			}
			Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
			Window.SetNavigationBarColor(AppColor.ListViewBottomPanelBG);

			Util.UtilContext = this;
			configExternal = AppConfig.External;
			// Both extras default to false when the caller does not set them.
			isConfirmNeed = Intent.GetBooleanExtra("paramInIsConfirmNeed", false);
			isAnimateFromDown = Intent.GetBooleanExtra("paramInAnimateSlideFromDown", false);

			btnBack = FindViewById<Button>(Resource.Id.btnBack);

			vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);
			pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);
			vLocationSettings = FindViewById<LinearLayout>(Resource.Id.vLocationSettings);
			lblLocationSettings = FindViewById<TextView>(Resource.Id.lblLocationSettings);
			btnLocationSettings = FindViewById<Button>(Resource.Id.btnLocationSettings);

			btnList = FindViewById<ToggleButton>(Resource.Id.btnList);
			btnMaps = FindViewById<ToggleButton>(Resource.Id.btnMaps);
			btnNew = FindViewById<ToggleButton>(Resource.Id.btnNew);

			vList = FindViewById<RelativeLayout>(Resource.Id.vList);
			lvAddress = FindViewById<ListView>(Resource.Id.lvAddress);
			lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);

			vMaps = FindViewById<RelativeLayout>(Resource.Id.vMaps);
			btnSelect = FindViewById<Button>(Resource.Id.btnSelect);

			vNew = FindViewById<LinearLayout>(Resource.Id.vNew);
			svNew = FindViewById<ScrollView>(Resource.Id.svNew);
			var svNewContent = FindViewById<LinearLayout>(Resource.Id.svNewContent);
			lblCityCaption = FindViewById<TextView>(Resource.Id.lblCityCaption);
			lblCity = FindViewById<TextView>(Resource.Id.lblCity);
			lblCityDetail = FindViewById<TextView>(Resource.Id.lblCityDetail);
			imgCitySelect = FindViewById<ImageView>(Resource.Id.imgCitySelect);
			btnCity = FindViewById<RelativeLayout>(Resource.Id.btnCity);
			vStreet = FindViewById<LinearLayout>(Resource.Id.vStreet);
			lblStreetCaption = FindViewById<TextView>(Resource.Id.lblStreetCaption);
			lblStreet = FindViewById<TextView>(Resource.Id.lblStreet);
			lblStreetDetail = FindViewById<TextView>(Resource.Id.lblStreetDetail);
			btnStreet = FindViewById<RelativeLayout>(Resource.Id.btnStreet);
			lblAddressCaption = FindViewById<TextView>(Resource.Id.lblAddressCaption);
			vHome = FindViewById<LinearLayout>(Resource.Id.vHome);
			lblHome = FindViewById<TextView>(Resource.Id.lblHome);
			eHome = FindViewById<EditText>(Resource.Id.eHome);
			vHousing = FindViewById<LinearLayout>(Resource.Id.vHousing);
			lblHousing = FindViewById<TextView>(Resource.Id.lblHousing);
			eHousing = FindViewById<EditText>(Resource.Id.eHousing);
			vAppartment = FindViewById<LinearLayout>(Resource.Id.vAppartment);
			lblAppartment = FindViewById<TextView>(Resource.Id.lblAppartment);
			eAppartment = FindViewById<EditText>(Resource.Id.eAppartment);
			vEntrance = FindViewById<LinearLayout>(Resource.Id.vEntrance);
			lblEntrance = FindViewById<TextView>(Resource.Id.lblEntrance);
			eEntrance = FindViewById<EditText>(Resource.Id.eEntrance);
			vFloor = FindViewById<LinearLayout>(Resource.Id.vFloor);
			lblFloor = FindViewById<TextView>(Resource.Id.lblFloor);
			eFloor = FindViewById<EditText>(Resource.Id.eFloor);
			vDoorphone = FindViewById<LinearLayout>(Resource.Id.vDoorphone);
			lblDoorphone = FindViewById<TextView>(Resource.Id.lblDoorphone);
			eDoorphone = FindViewById<EditText>(Resource.Id.eDoorphone);
			lblCommentCaption = FindViewById<TextView>(Resource.Id.lblCommentCaption);
			eComment = FindViewById<EditText>(Resource.Id.eComment);
			btnSave = FindViewById<Button>(Resource.Id.btnSave);

			Util.SetTextFont(lblLocationSettings, btnLocationSettings, btnSelect);
			Util.SetTextFont(btnList, btnMaps, btnNew);
			Util.SetTextFont(AppConfig.FieldCaptionTextBold, lblCityCaption, lblStreetCaption, lblAddressCaption,
				lblCommentCaption);
			Util.SetTextFont(lblCityDetail, lblStreet, lblStreetDetail, lblHome, eHome, lblHousing, eHousing, 
				lblAppartment, lblEntrance, eEntrance, lblFloor, eFloor, lblDoorphone, eDoorphone, eComment, btnSave);
			Util.SetTextFontBold(lblCity);

			Overload.SetColor(pbBusy, AppColor.FormTextListView);

			if (AppConfig.CaptionImageBG) {
				FindViewById<ImageView>(Resource.Id.vLogo).Visibility = ViewStates.Visible;
			}

			btnBack.Text = UtilShared.ToUpper("Адреса", AppConfig.CaptionTextUpper);
			// Tapping empty space in the form hides the keyboard and drops focus from whichever
			// field holds it.
			svNewContent.Click += (object sender, EventArgs e) => {
				Util.HideKeyboard(this);
				svNewContent.FindFocus()?.ClearFocus();
			};
			btnBack.Click += (object sender, EventArgs e) => CloseForm();
			// Opens this app's system details page, where the user can grant location access.
			btnLocationSettings.Click += (object sender, EventArgs e) => {
				Android.Content.Intent intent = new Android.Content.Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
				intent.AddCategory(Android.Content.Intent.CategoryDefault);
				intent.SetData(Android.Net.Uri.Parse("package:" + PackageName));
				StartActivity(intent);
			};
			
			Overload.SetText(btnList, "Список");
			Overload.SetText(btnMaps, "Карта");
			Overload.SetText(btnNew, "Новый");
			btnList.Click += btnList_Click;
			btnMaps.Click += btnMaps_Click;
			btnNew.Click += btnNew_Click;

			lvAddress.ItemClick += listView_ItemClick;
			lvAddress.ItemLongClick += listView_ItemLongClick;

			isMapsReady = false;
			isMapsCamInit = false;

			// The map page exists only if the external config does not disable it and the Google
			// Play Services check passes.
			isMapsAvailable = !configExternal.AddressOnMapDisable && Util.CheckGooglePlayServiceAvailability(this);
			if (isMapsAvailable) {
				// Both location permissions are requested together, with request code 1, if either
				// one is denied.
				if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Denied ||
					AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Denied) {
					AndroidX.Core.App.ActivityCompat.RequestPermissions(this, new string[] {
						Android.Manifest.Permission.AccessFineLocation,
						Android.Manifest.Permission.AccessCoarseLocation
					}, 1);
				}

				// A missing stored value reads as -1, which fails the check below and becomes 17;
				// a stored zoom of 12.5 is kept as is.
				repairZoom = (float)Util.GetSharedDouble("addressListMapsCameraPositionZoom", -1);
				if (repairZoom < 3)
					repairZoom = DEFAULT_MAP_ZOOM;

				// The location manager is created only on this branch, so a null locationManager
				// elsewhere means maps are off.
				locationManager = new CustomLocationManager(this);
				locationManager?.StartListener();

				((MapFragment)FragmentManager.FindFragmentById(Resource.Id.mMap)).GetMapAsync(this);

				// Reverse-geocodes the point under the centre of the map panel; on a 1080 by 1600
				// panel that is pixel (540, 800), converted to latitude and longitude through the
				// map projection.
				btnSelect.Click += async (object sender, EventArgs e) => {
					if (mapView == null)
						return;

					var point = new Android.Graphics.Point(vMaps.Width / 2, vMaps.Height / 2);
					var location = mapView.Projection.FromScreenLocation(point);
						
					await GetAddressByLocation(new LocationInfo() {
						Longitude = location.Longitude,
						Latitude = location.Latitude
					});
				};
			} else {
				// Without maps, the tab and panel are hidden and the page indices are remapped, so
				// the form becomes the second page.
				Overload.SetHidden(btnMaps, true);
				Overload.SetHidden(vMaps, true);
				PAGE_NEW = PAGE_MAP;
				PAGE_MAP = -1;
			}

			// The city picker preselects the current city; FindIndex returns -1 when the current
			// city is absent from cityList.
			btnCity.Click += (object sender, EventArgs e) => {
				int cityIndex = cityList.FindIndex(x => x.Id == AppSettings.CityId);
				PopupMenuListDialog pDialog = new PopupMenuListDialog("Выберите город",
					cityList.Select(x => x.Alias).ToList(), cityIndex);
				pDialog.OnButtonClick += async (int index) => {
					// Picking the city that is already selected changes nothing. A different city
					// updates the global setting, the label and the filtered list, then reloads
					// its streets.
					if (AppSettings.CityId != cityList[index].Id) {
						newAddress.CityId = cityList[index].Id;
						newAddress.City = cityList[index].Name;
						newAddress.CityAlias = cityList[index].Alias;

						AppSettings.UpdateCity(newAddress.CityId.Value, newAddress.City, newAddress.CityAlias);
						
						UpdateCity(newAddress.CityAlias);
						UpdateAddressList();
						streetList = await DatabaseHelper.GetStreetListByCityAsync(newAddress.CityId.Value);
						// A city with exactly one street gets that street filled in automatically.
						// The street row is then hidden if config says so; otherwise focus moves
						// to the house number.
						if (streetList != null && streetList.Count == 1) {
							newAddress.StreetId = streetList.First().Id;
							newAddress.Street = streetList.First().Name;

							UpdateStreet(newAddress.StreetId.Value, newAddress.Street);
							if (AppConfig.AddressStreetHidden)
								Overload.SetHidden(vStreet, true);
							else
								SetFocusHome();
						} else {
							// In every other case the street is cleared so that it cannot belong
							// to the previous city.
							newAddress.StreetId = null;
							newAddress.Street = null;
							UpdateStreet();
						}
					}
				};
				pDialog.Show(this);
			};

			// Opens the street picker with request code 0; the chosen street comes back through
			// OnActivityResult.
			btnStreet.Click += (object sender, EventArgs e) => {
				StartActivityForResult(new Intent(this, typeof(StreetListForm)), 0);
				OverridePendingTransition(Resource.Animation.slide_from_right, Resource.Animation.hold);
			};

			btnSave.Click += btnSave_Click;

			// The comment caption follows the visibility of the comment field.
			Overload.SetVisible(eComment, !AppConfig.AddressCommentHidden, true);
			Overload.SetVisible(lblCommentCaption, Overload.IsVisible(eComment), true);

			// When a field gains focus, the form scrolls so that the field's row sits 10 pixels
			// below the top of the scroll view.
			eHome.FocusChange += (object sender, View.FocusChangeEventArgs e) => {
				if (e.HasFocus)
					svNew.SmoothScrollTo(0, (((sender as TextView).Parent as LinearLayout)?.Top ?? 0) - 10);
			};
			eHousing.FocusChange += (object sender, View.FocusChangeEventArgs e) => {
				if (e.HasFocus)
					svNew.SmoothScrollTo(0, ((sender as TextView).Parent as LinearLayout).Top - 10);
			};
			eAppartment.FocusChange += (object sender, View.FocusChangeEventArgs e) => {
				if (e.HasFocus)
					svNew.SmoothScrollTo(0, ((sender as TextView).Parent as LinearLayout).Top - 10);
			};
			eFloor.FocusChange += (object sender, View.FocusChangeEventArgs e) => {
				if (e.HasFocus)
					svNew.SmoothScrollTo(0, ((sender as TextView).Parent as LinearLayout).Top - 10);
			};
			eEntrance.FocusChange += (object sender, View.FocusChangeEventArgs e) => {
				if (e.HasFocus)
					svNew.SmoothScrollTo(0, ((sender as TextView).Parent as LinearLayout).Top - 10);
			};
			eDoorphone.FocusChange += (object sender, View.FocusChangeEventArgs e) => {
				if (e.HasFocus)
					svNew.SmoothScrollTo(0, ((sender as TextView).Parent as LinearLayout).Top - 10);
			};
			// The comment field is scrolled by its own top rather than by a parent row's top.
			eComment.FocusChange += (object sender, View.FocusChangeEventArgs e) => {
				if (e.HasFocus)
					svNew.SmoothScrollTo(0, ((sender as TextView)?.Top ?? 0) - 10);
			};

			// OnCreateView is async void and returns at its first await, so self is assigned
			// before the data loading finishes.
			OnCreateView();

			self = this;
		}

		/// <summary>
		/// The guard makes map setup run only once, even if the callback fires again.
		/// </summary>
		public void OnMapReady(GoogleMap mapView) {
			if (isMapsReady)
				return;

			isMapsReady = true;
			this.mapView = mapView;
			mapView.MapType = GoogleMap.MapTypeNormal;
			mapView.UiSettings.ZoomControlsEnabled = true;
			mapView.UiSettings.CompassEnabled = true;
			mapView.UiSettings.MyLocationButtonEnabled = true;
			mapView.UiSettings.MapToolbarEnabled = false;

			mapView.MyLocationButtonClick += mapView_MyLocationButtonClick;
			mapView.CameraMoveStarted += mapView_CameraMoveStarted;

			// The camera is positioned once, on the first ready map.
			if (!isMapsCamInit)
				MapsCameraInit();
		}

		/// <summary>
		/// Restarts location updates if a camera gesture had stopped them, then centres on the last
		/// known fix at the default zoom. Nothing moves when there is no fix yet.
		/// </summary>
		void mapView_MyLocationButtonClick(object sender, GoogleMap.MyLocationButtonClickEventArgs e) {
			if (locationManager == null)
				return;

			if (!locationManager.IsListener)
				locationManager.StartListener();

			LocationInfo location = locationManager?.GetLastKnownLocation;
			if (location != null)
				MoveLocation(location.Latitude, location.Longitude, DEFAULT_MAP_ZOOM);
		}

		/// <summary>
		/// Reason 1 is the Maps SDK code for a user gesture; dragging the map stops location
		/// updates so that LocationChanged no longer pulls the camera back.
		/// </summary>
		void mapView_CameraMoveStarted(object sender, GoogleMap.CameraMoveStartedEventArgs e) {
			if (locationManager != null && locationManager.IsListener && e.Reason == 1)
				locationManager.StopListener();
		}

		/// <summary>
		/// Write-only switch for the map's my-location layer. Setting MyLocationEnabled throws when
		/// location permission is missing, and the empty catch discards that error.
		/// </summary>
		bool MyLocationButtonVisible {
			set {
				if (mapView != null && locationManager != null)
					try {
						mapView.MyLocationEnabled = value;
					} catch {
					}
			}
		}

		/// <summary>
		/// Jumps the camera without animation. The zoom falls back from the argument to the current
		/// camera zoom to repairZoom, and tilt is reset to 0.
		/// </summary>
		void MoveLocation(double latitude, double longitude, float? zoom = null) {
			if (mapView == null) {
				return;
			}
			var builder = CameraPosition.InvokeBuilder();
			builder.Target(new LatLng(latitude, longitude))
				.Zoom(zoom ?? mapView?.CameraPosition?.Zoom ?? repairZoom)
				.Tilt(0);
			mapView.MoveCamera(CameraUpdateFactory.NewCameraPosition(builder.Build()));
		}
		
		/// <summary>
		/// Rebuilds the list from storage. Only addresses with a CityId whose id or name matches an
		/// entry of cityList are shown, so nothing is listed while cityList is null.
		/// </summary>
		public void UpdateAddressList() {
			lvAddress.Adapter = null;
			addressList = DatabaseHelper.GetAddressList(true);
			if (addressList.Count > 0) {
				lvAddress.Adapter = new AddressListAdapter(this,
					addressList.Where(a => (cityList != null) && a.CityId.HasValue &&
					(cityList.Select(c => c.Id).Contains(a.CityId.Value) || cityList.Select(c => c.Name).Contains(a.City))).ToList());
			}
			// The empty-list label shows both when there is no adapter and when filtering left no
			// rows.
			Overload.SetVisible(lblEmptyList, lvAddress.Adapter == null || lvAddress.Adapter.Count == 0, true);
		}

		/// <summary>
		/// The three tab handlers keep exactly one toggle checked and bold, store the page and
		/// switch panels through rbSwitcher_Change.
		/// </summary>
		private void btnList_Click(object sender, EventArgs e) {
			currentPage = PAGE_LIST;
			btnList.Checked = true;
			btnMaps.Checked = false;
			btnNew.Checked = false;
			Util.SetTextFont(true, btnList);
			Util.SetTextFont(false, btnMaps, btnNew);
			rbSwitcher_Change(currentPage);
		}

		private void btnMaps_Click(object sender, EventArgs e) {
			currentPage = PAGE_MAP;
			btnMaps.Checked = true;
			btnList.Checked = false;
			btnNew.Checked = false;
			Util.SetTextFont(true, btnMaps);
			Util.SetTextFont(false, btnList, btnNew);
			rbSwitcher_Change(currentPage);
		}

		private void btnNew_Click(object sender, EventArgs e) {
			currentPage = PAGE_NEW;
			btnNew.Checked = true;
			btnList.Checked = false;
			btnMaps.Checked = false;
			Util.SetTextFont(true, btnNew);
			Util.SetTextFont(false, btnList, btnMaps);
			rbSwitcher_Change(currentPage);
		}

		/// <summary>
		/// clickItem blocks a second tap until one second after this one finishes. A failed
		/// confirmation clears it at once, and the delayed reset still runs afterwards.
		/// </summary>
		async void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e) {
			if (clickItem)
				return;
			
			clickItem = true;
			try {
				// The item is read from the adapter, because its positions refer to the filtered
				// copy.
				Address address = ((AddressListAdapter)lvAddress.Adapter)[e.Position];
				List<AppSettings.TerminalByDepartmentType> terminalByDepartmentList = null;
				// With confirmation on, a null result means the address was rejected and the user
				// has already seen a message, so nothing is selected.
				if (isConfirmNeed) {
					terminalByDepartmentList = await ConfirmAddressAsync(address);
					if (terminalByDepartmentList == null) {
						clickItem = false;
						return;
					}
				}
				SelectAddress(address, terminalByDepartmentList);
			} finally {
				await Task.Delay(1000).ContinueWith(t => {
					clickItem = false;
				});
			}
		}

		/// <summary>
		/// Packs the address as JSON, plus the confirmed terminal list when there is one, into an
		/// OK result and closes the form.
		/// </summary>
		void SelectAddress(Address address, List<AppSettings.TerminalByDepartmentType> terminalByDepartmentList = null) {
			if (address == null)
				return;

			var data = new Android.Content.Intent();
			data.PutExtra("ResultFromActivity", "AddressList");
			data.PutExtra("paramAddress", Newtonsoft.Json.JsonConvert.SerializeObject(address));
			if (terminalByDepartmentList != null)
				data.PutExtra("paramTerminalByDepartmentList", UtilShared.Serialized(terminalByDepartmentList));
			SetResult(Android.App.Result.Ok, data);
			CloseForm();
		}

		/// <summary>
		/// Long press offers to delete the pressed address after a haptic pulse.
		/// </summary>
		void listView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e) {
			if (addressList == null || addressList.Count == 0)
				return;

			Util.VibrateHeavy(this);

			// The entry is identified by LocalId because the adapter position does not index
			// addressList.
			Guid? localId = ((AddressListAdapter)lvAddress.Adapter)[e.Position].LocalId;

			var addressText = addressList.Find(x => x.LocalId == localId).Name;
			var pDialog = new PopupMenuDialog(addressText, "Удалить все");
			pDialog.OnRemove += () => {
				// Removes every entry sharing that LocalId, saves the whole list and redraws it.
				addressList.RemoveAll(x => x.LocalId == localId);
				DatabaseHelper.SaveAddressList(addressList);
				UpdateAddressList();
				Toast.MakeText(this, $"Адрес \"{addressText}\" удален.", ToastLength.Short).Show();
			};
			pDialog.Cancelable = false;

			pDialog.Show(this);
		}

		/// <summary>
		/// Receives the street picker result; -1 is the platform's OK result code.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {
			base.OnActivityResult(requestCode, resultCode, data);

			if ((int)resultCode == -1) {
				// A missing street id turns into Guid.Empty, and the check below ignores that
				// result.
				Guid spStreetId = new Guid(data.GetStringExtra("paramStreetId") ?? Guid.Empty.ToString());
				string spStreetName = data.GetStringExtra("paramStreetName");

				// The result is also dropped if newAddress has not been created yet by
				// OnCreateView.
				if (spStreetId == Guid.Empty || newAddress == null)
					return;

				newAddress.StreetId = spStreetId;
				newAddress.Street = spStreetName;

				UpdateStreet(newAddress.StreetId.Value, newAddress.Street);

				// The house number field is focused only when it is visible and still empty.
				if (Overload.IsVisible(vHome) && UtilShared.IsNull(Overload.GetText(eHome)))
					SetFocusHome();
			}
		}

		/// <summary>
		/// Shows the keyboard on the house field on the UI thread, unless config hides that field.
		/// </summary>
		void SetFocusHome() {
			if (!AppConfig.AddressHomeHidden)
				RunOnUiThread(() => Util.ShowKeyboard(eHome));
		}

		/// <summary>
		/// Posts a smooth scroll to the given offset 300 milliseconds later on the scroll view's
		/// queue.
		/// </summary>
		void ScrollGoDown(int top) {
			svNew.PostDelayed(() => {
				svNew.SmoothScrollTo(0, top);
			}, 300);
		}

		/// <summary>
		/// ShowBusy and HideBusy pair an overlay with the spinner animation; callers wrap work in
		/// try/finally so that the overlay is removed on every exit.
		/// </summary>
		void ShowBusy() {
			Overload.StartProgressBar(pbBusy);
			Overload.SetVisible(vBusy, true, true);
		}

		void HideBusy() {
			Overload.SetHidden(vBusy, true);
			Overload.StopProgressBar(pbBusy);
		}

		/// <summary>
		/// On return to the screen, location updates restart, the my-location layer is re-enabled
		/// and the last fix is applied through LocationChanged.
		/// </summary>
		protected override void OnResume() {
			base.OnResume();

			if (locationManager != null) {
				locationManager.StartListener();
				MyLocationButtonVisible = true;
				if(self != null) LocationChanged(locationManager.GetLastKnownLocation);
			}
		}

		/// <summary>
		/// Location updates are stopped while the activity is not in the foreground.
		/// </summary>
		protected override void OnPause() {
			base.OnPause();
			if (locationManager != null)
				locationManager.StopListener();
		}

		/// <summary>
		/// Before teardown, the map's zoom and the coordinate under the panel centre are written to
		/// shared storage. OnCreate reads the zoom back as repairZoom.
		/// </summary>
		protected override void OnDestroy() {
			if (locationManager != null) {
				locationManager.Dispose();
				locationManager = null;
			}
			if (isMapsAvailable) {
				if (mapView?.CameraPosition != null) {
					Util.SetSharedValue("addressListMapsCameraPositionZoom", mapView.CameraPosition.Zoom);
				
					var point = new Android.Graphics.Point(vMaps.Width / 2, vMaps.Height / 2);
					var location = mapView.Projection.FromScreenLocation(point);
						
					var lastLocation = new LocationInfo() {
						Longitude = location.Longitude,
						Latitude = location.Latitude
					};

					Util.SetSharedValue("addressListMapsLastLocation", UtilShared.Serialized(lastLocation));
				}
			}
			base.OnDestroy();
		}

		/// <summary>
		/// The exit animation slides toward the bottom or the top, depending on how the caller
		/// opened the form.
		/// </summary>
		public override void OnBackPressed() {
			base.OnBackPressed();
			OverridePendingTransition(0, isAnimateFromDown ? Resource.Animation.slide_in_from_bottom : Resource.Animation.slide_in_from_top);
		}

		void CloseForm() {
			Finish();
			OverridePendingTransition(0, isAnimateFromDown ? Resource.Animation.slide_in_from_bottom : Resource.Animation.slide_in_from_top);
		}
		/// <summary>
		/// Applies all texts and field visibility, then loads data while the busy overlay is shown.
		/// cityList must be loaded before UpdateAddressList, because the list filter depends on it.
		/// </summary>
		async void OnCreateView() {
			Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle,
				AppConfig.CaptionTextBold, btnBack);
			Overload.SetText(btnBack, UtilShared.ToUpper("Адреса", AppConfig.CaptionTextUpper));
			Overload.SetText(lblEmptyList, "Список адресов пуст");

			Util.SetTextColor(Util.IsTransparent(AppColor.ListViewBottomPanelText) ? 
				AppColor.FormTextListView : AppColor.ListViewBottomPanelText, lblLocationSettings);
			Overload.SetText(lblLocationSettings, 
				"Для определения своих координат, необходимо включить определение местоположения");
			Overload.SetText(btnLocationSettings, "Включить".ToUpper());

			Overload.SetText(btnSelect, "Выбрать");

			Overload.SetText(lblCityCaption, UtilShared.ToUpper("Населенный пункт", AppConfig.FieldCaptionTextUpper));
			Overload.SetText(lblCityDetail, "Нажмите для смены населенного пункта");
			Overload.SetText(lblAddressCaption, UtilShared.ToUpper("Адрес", AppConfig.FieldCaptionTextUpper));
			Overload.SetText(lblHome, "*Дом");
			Overload.SetHint(eHome, "Введите текст...");
			Overload.SetText(lblHousing, "Корпус");
			Overload.SetHint(eHousing, "Введите текст...");
			Overload.SetText(lblAppartment, "Кв./Офис");
			Overload.SetHint(eAppartment, "Введите текст...");
			Overload.SetText(lblEntrance, "Подъезд");
			Overload.SetHint(eEntrance, "Введите текст...");
			Overload.SetText(lblFloor, "Этаж");
			Overload.SetHint(eFloor, "Введите текст...");
			Overload.SetText(lblDoorphone, "Домофон");
			Overload.SetHint(eDoorphone, "Введите текст...");
			Overload.SetText(lblCommentCaption, UtilShared.ToUpper("Дополнительная информация", AppConfig.FieldCaptionTextUpper));
			Overload.SetHint(eComment, "Введите текст...");
			Overload.SetText(btnSave, "Сохранить".ToUpper());

			Util.SetTextFont(AppConfig.FontSizeButtonListCell, lblLocationSettings);
			Util.SetTextFont(AppConfig.FontSizeButtonListCell, btnLocationSettings);

			ShowBusy();

			Overload.SetVisible(vHome, !AppConfig.AddressHomeHidden, true);
			// When config hides the house field, it is prefilled with "1" so that the house-number
			// check in btnSave_Click still passes.
			Overload.SetText(eHome, AppConfig.AddressHomeHidden ? "1" : string.Empty);
			Overload.SetVisible(vHousing, !AppConfig.AddressHousingHidden, true);
			Overload.SetText(eHousing, string.Empty);
			Overload.SetVisible(vEntrance, !AppConfig.AddressEntranceHidden, true);
			Overload.SetText(eEntrance, string.Empty);
			Overload.SetVisible(vFloor, !AppConfig.AddressFloorHidden, true);
			Overload.SetText(eFloor, string.Empty);
			Overload.SetVisible(vAppartment, !AppConfig.AddressAppartmentHidden, true);
			Overload.SetText(eAppartment, string.Empty);
			Overload.SetVisible(vDoorphone, !AppConfig.AddressDoorphoneHidden, true);
			Overload.SetText(eDoorphone, string.Empty);

			Overload.SetHidden(lblAddressCaption, true);

			cityList = await DatabaseHelper.GetCityListAsync(AppSettings.Region);

			// The form starts from the city currently stored in AppSettings.
			newAddress = new Address() {
				CityId = AppSettings.CityId,
				City = AppSettings.CityName,
				CityAlias = AppSettings.CityAlias
			};
			UpdateCity(newAddress.CityAlias);

			UpdateAddressList();

			// In Auto mode the map wins when it is available, then the list if any addresses are
			// saved, otherwise the form. For example, with maps off and two saved addresses, the
			// list page opens.
			switch (configExternal.AddressListFormPageDefault) {
				case ConfigExternal.AddressListFormPageDefaultType.Auto:
					if (isMapsAvailable) {
						currentPage = PAGE_MAP;
					} else if (addressList != null && addressList.Count > 0) {
						currentPage = PAGE_LIST;
					} else {
						currentPage = PAGE_NEW;
					}
					break;
				case ConfigExternal.AddressListFormPageDefaultType.List:
					currentPage = PAGE_LIST;
					break;
				case ConfigExternal.AddressListFormPageDefaultType.Maps:
					if (isMapsAvailable) {
						currentPage = PAGE_MAP;
					} else {
						currentPage = PAGE_NEW;
					}
					break;
				case ConfigExternal.AddressListFormPageDefaultType.New:
					currentPage = PAGE_NEW;
					break;
			}
			ChangeSwitcher(currentPage);

			// Removing the handler before adding it keeps a single subscription if this method
			// runs more than once.
			if (locationManager != null) {
				locationManager.LocationChanged -= LocationChanged;
				locationManager.LocationChanged += LocationChanged;
			}
			
			// As with the city picker, a city with exactly one street fills it in; otherwise the
			// street shows its "not selected" state.
			streetList = await DatabaseHelper.GetStreetListByCityAsync(AppSettings.CityId);
			if (streetList != null && streetList.Count == 1) {
				if (AppConfig.AddressStreetHidden)
					Overload.SetHidden(vStreet, true);
				
				newAddress.StreetId = streetList.First().Id;
				newAddress.Street = streetList.First().Name;

				UpdateStreet(newAddress.StreetId, newAddress.Street);
				// Keyboard focus goes to the house field only when the form page is the one
				// showing.
				if (currentPage == PAGE_NEW && Overload.IsVisible(vHome) && UtilShared.IsNull(Overload.GetText(eHome)))
					SetFocusHome();
			} else {
				UpdateStreet();
			}

			HideBusy();
		}

		/// <summary>
		/// The city row is clickable, and shows its hint and arrow, only when several cities are
		/// configured.
		/// </summary>
		void UpdateCity(string cityAlias) {
			Overload.SetEnabled(btnCity, AppSettings.IsCityMulty);
			Overload.SetVisible(lblCityDetail, AppSettings.IsCityMulty, true);
			Overload.SetVisible(imgCitySelect, AppSettings.IsCityMulty, true);
			Overload.SetText(lblCity, cityAlias);
		}

		/// <summary>
		/// With neither an id nor a name, the street row shows a placeholder in the warning colour;
		/// any id or name shows the name in the normal text colour.
		/// </summary>
		void UpdateStreet(Guid? streetId, string streetName) {
			if (!streetId.HasValue && UtilShared.IsNull(streetName)) {
				Overload.SetText(lblStreetCaption, UtilShared.ToUpper("Улица", AppConfig.FieldCaptionTextUpper));
				Overload.SetText(lblStreet, "Улица не выбрана");
				lblStreet.SetTextColor(AppColor.WarningText);
				Overload.SetText(lblStreetDetail, "Нажмите для выбора улицы");
			} else {
				Overload.SetText(lblStreet, streetName);
				lblStreet.SetTextColor(AppColor.FormText);
			}
		}

		void UpdateStreet() {
			UpdateStreet(null, null);
		}

		/// <summary>
		/// Routes a page index to the matching tab handler, so the toggles, fonts and panels all
		/// update together.
		/// </summary>
		void ChangeSwitcher(int index) {
			if (index == PAGE_LIST)
				btnList_Click(btnList, null);
			if (index == PAGE_MAP)
				btnMaps_Click(btnMaps, null);
			if (index == PAGE_NEW)
				btnNew_Click(btnNew, null);
		}
		
		/// <summary>
		/// Shows one of the three panels. The location-settings banner appears when a location
		/// manager exists but location is unavailable, and the my-location layer is enabled only
		/// while that banner is hidden.
		/// </summary>
		void rbSwitcher_Change(int index) {
			if (index == PAGE_MAP) {
				Overload.SetVisible(vMaps, true, true);
				Overload.SetHidden(vList, true);
				Overload.SetHidden(vNew, true);
			} else if (index == PAGE_LIST) {
				Overload.SetVisible(vList, true, true);
				Overload.SetHidden(vMaps, true);
				Overload.SetHidden(vNew, true);
			} else if (index == PAGE_NEW) {
				Overload.SetVisible(vNew, true, true);
				Overload.SetHidden(vMaps, true);
				Overload.SetHidden(vList, true);
			}
			Overload.SetVisible(vLocationSettings, locationManager != null && !locationManager.IsAvailable, true);
			MyLocationButtonVisible = !Overload.IsVisible(vLocationSettings);
		}
		
		/// <summary>
		/// The first camera target is the last device fix; without one it falls back to the
		/// organization's stored location. Both use repairZoom.
		/// </summary>
		void MapsCameraInit() {
			if (!isMapsReady)
				return;
			
			isMapsCamInit = true;
			if (locationManager?.GetLastKnownLocation != null) {
				MoveLocation(locationManager.GetLastKnownLocation.Latitude, locationManager.GetLastKnownLocation.Longitude, repairZoom);
			} else {
				OrganizationInfo organization = DatabaseHelper.GetOrganization();
				if (organization.Location != null)
					MoveLocation(organization.Location.Latitude, organization.Location.Longitude, repairZoom);
			}
		}

		/// <summary>
		/// Each location update refreshes the banner and recentres on the last fix at the current
		/// zoom, because no zoom is passed.
		/// </summary>
		void LocationChanged(LocationInfo location) {
			Overload.SetVisible(vLocationSettings, locationManager != null && !locationManager.IsAvailable, true);
			MyLocationButtonVisible = !Overload.IsVisible(vLocationSettings);

			if (locationManager?.GetLastKnownLocation != null)
				MoveLocation(locationManager.GetLastKnownLocation.Latitude, locationManager.GetLastKnownLocation.Longitude);
		}

		/// <summary>
		/// Choosing OK in the failure dialog sends the user to the manual entry page.
		/// </summary>
		void ShowGeocodingFail(string message) {
			var alert = new PopupSimpleDialog("Адрес доставки",
				message, "OK", "Отмена");
			alert.OkClick += () => {
				ChangeSwitcher(PAGE_NEW);
				rbSwitcher_Change(PAGE_NEW);
			};
			alert.Show(this);
		}

		/// <summary>
		/// Reverse-geocodes a point through the delivery API. The city must match cityList by exact
		/// name and a street must be present, otherwise the failure dialog is shown. The busy
		/// overlay is removed before the confirmation dialog appears.
		/// </summary>
		async Task GetAddressByLocation(LocationInfo location) {
			int index = -1;
			Address searchAddress;
			Guid? newCityId = null, newStreetId = null;
			string newCityAlias = string.Empty; 

			ShowBusy();
			try {
				var result = await ApiDeliveryWorker.GetAddressByLocation(
					location.Longitude, location.Latitude);

				string message = "Мы не смогли распознать ваш адрес. Пожалуйста введите адрес вручную";
				// A missing address or an error code counts as failure; the server's display
				// message replaces the default text when it is not empty.
				if (result?.Address == null || result.ErrorCode == ApiDeliveryWorker.ErrorCode.Error) {
					if (result?.DisplayMessage != null && UtilShared.IsNotNull(result.DisplayMessage))
						message = result.DisplayMessage;
					ShowGeocodingFail(message);
					return;
				}
				if (cityList == null)
					cityList = await DatabaseHelper.GetCityListAsync(AppSettings.Region);

				index = cityList.FindIndex(x => x.Name == result.Address.City);
				if (index >= 0) {
					newCityId = cityList[index].Id;
					newCityAlias = cityList[index].Alias;
				}
				if (!newCityId.HasValue || UtilShared.IsNull(result.Address.Street)) {
					ShowGeocodingFail(message);
					return;
				}

				// The street id is looked up by exact name and stays null if the street is not in
				// the local list; the name alone is still kept.
				List<Street> l = await DatabaseHelper.GetStreetListByCityAsync(newCityId.Value);
				index = l.FindIndex(x => x.Name == result.Address.Street);
				if (index >= 0) {
					newStreetId = l[index].Id;
				}

				// A saved address with the same city id and name, street, house and housing is
				// reused, with a null housing treated as empty. From here on, index holds this
				// match and is captured by the dialog handler.
				index = addressList.FindIndex(a => {
					return a.CityId == newCityId && a.City == result.Address.City && a.Street == result.Address.Street && a.Home == result.Address.Home && (a.Housing ?? string.Empty) == (result.Address.Housing ?? string.Empty);
				});
				// Without a match, a new address with a fresh LocalId is built from the geocoder
				// fields and the tapped location.
				if (index < 0) {
					searchAddress = new Address() {
						LocalId = Guid.NewGuid(),
						CityId = newCityId,
						City = result.Address.City,
						CityAlias = newCityAlias,
						Street = result.Address.Street,
						Home = result.Address.Home,
						Housing = result.Address.Housing,
						Location = location
					};
					if (newStreetId.HasValue) {
						searchAddress.StreetId = newStreetId;
					}
					searchAddress.InitName();
				}
				else
					searchAddress = addressList[index];
			} finally {
				HideBusy();
			}
			// The user confirms the recognised address before anything changes.
			var alert = new PopupSimpleDialog("Адрес доставки", searchAddress.Name, "Да", "Нет");
			alert.OkClick += async () => {
				newAddress = searchAddress;

				// Accepting an address in another city switches the global city, the label, the
				// list filter and the street list.
				if (!(AppSettings.CityId == newCityId)) {
					newAddress.CityId = newCityId;
					AppSettings.UpdateCity(newAddress.CityId.Value, newAddress.City, newAddress.CityAlias);
					UpdateCity(newAddress.CityAlias);
					
					UpdateAddressList();
					streetList = await DatabaseHelper.GetStreetListByCityAsync(newAddress.CityId.Value);
				}
				
				// A reused saved address is confirmed if required, gets the new coordinates, is
				// saved unless saving is disabled, and is returned at once.
				if (index >= 0) {
					List<AppSettings.TerminalByDepartmentType> terminalByDepartmentList = null;
					if (isConfirmNeed) {
						terminalByDepartmentList = await ConfirmAddressAsync(newAddress);
						if (terminalByDepartmentList == null)
							return;
					}

					addressList[index].Location = location;

					if (!AppConfig.External.SaveAddressDisable)
						DatabaseHelper.SaveAddressList(addressList);
					
					SelectAddress(newAddress, terminalByDepartmentList);
					return;
				}

				// A new address is loaded into the form with house and housing filled in and floor
				// and doorphone cleared, so the user can finish it.
				UpdateStreet(newAddress.StreetId, newAddress.Street);

				Overload.SetText(eHome, newAddress.Home);
				Overload.SetText(eHousing, newAddress.Housing);

				Overload.SetText(eFloor, string.Empty);
				Overload.SetText(eDoorphone, string.Empty);

				currentPage = PAGE_NEW;
				ChangeSwitcher(currentPage);
			};
			alert.Show(this);
		}

		/// <summary>
		/// Validates that a street is chosen and a house number entered, copies the form fields
		/// into newAddress and confirms it if required. It then merges it into the saved list
		/// unless saving is disabled, and returns it.
		/// </summary>
		private async void btnSave_Click(object sender, EventArgs e) {
			string errorMessage = string.Empty;

			if (newAddress == null || UtilShared.IsNull(newAddress.Street))
				errorMessage = "Необходимо выбрать улицу";
			else if (string.IsNullOrEmpty(eHome.Text))
				errorMessage = "Необходимо ввести № дома";
			
			if (!string.IsNullOrEmpty(errorMessage)) {
				Util.ToastShow(errorMessage, ToastLength.Short, this);
				return;
			}

			// An address without a LocalId, or with an empty one, gets a new id before being
			// stored.
			if (newAddress.LocalId == null || newAddress.LocalId == Guid.Empty)
				newAddress.LocalId = Guid.NewGuid();

			newAddress.Home = eHome.Text;
			newAddress.Housing = eHousing.Text;
			newAddress.Apartment = eAppartment.Text;
			newAddress.Entrance = eEntrance.Text;
			newAddress.Floor = eFloor.Text;
			newAddress.Doorphone = eDoorphone.Text;
			newAddress.Comment = eComment.Text;
			newAddress.InitName();
			Util.HideKeyboard(this);

			List<AppSettings.TerminalByDepartmentType> terminalByDepartmentList = null;
			if (isConfirmNeed) {
				terminalByDepartmentList = await ConfirmAddressAsync(newAddress);
				if (terminalByDepartmentList == null) return;
			}

			if (!AppConfig.External.SaveAddressDisable) {
				int index = addressList.FindIndex(x => x.LocalId == newAddress.LocalId);
				if (index < 0) {
					// An address with an unknown LocalId that UtilShared.Compare finds equal to a
					// saved one takes that entry's id instead of being added, so no duplicate is
					// stored.
					index = addressList.FindIndex(a => UtilShared.Compare(a, newAddress));
					if (index < 0)
						addressList.Add(newAddress);
					else
						newAddress.LocalId = addressList[index].LocalId;
				} else {
					// An address with a known LocalId overwrites the stored entry in place.
					addressList[index] = newAddress;
				}
				DatabaseHelper.SaveAddressList(addressList);
			}

			SelectAddress(newAddress, terminalByDepartmentList);
		}

		/// <summary>
		/// Asks the server, department by department, whether a test delivery order to the address
		/// can be placed, and collects department and terminal pairs. It returns null when none
		/// qualify, after showing a message, and also on any exception.
		/// </summary>
		async Task<List<AppSettings.TerminalByDepartmentType>> ConfirmAddressAsync(Address address) {
			var terminalByDepartmentList = new List<AppSettings.TerminalByDepartmentType>();
			try {
				var departmentList = DatabaseHelper.GetDepartmentList(AppSettings.Region);
				var terminalList = await DatabaseHelper.GetTerminalListAsync(AppSettings.Region);
				var stopDepartmentList = DatabaseHelper.GetStopListByTerminal(null);

				CheckCreateOrderResult result;
				OrderRequest orderRequest;

				orderRequest = new OrderRequest() {
					RequestSource = Enum.GetName(typeof(RequestSourceEnum), RequestSourceEnum.Address),
					Order = new Order() {
						OrderType = OrderType.DeliveryOrder, //Доставка
						Address = address,
						Items = new List<OrderItem>()
					},
					Customer = new Customer() {
						Phone = AppSettings.OwnerPhone,
						Name = AppSettings.OwnerName,
						Id = AppSettings.BonusSystem.CustomerId
					}
				};
				orderRequest.Order.Phone = orderRequest.Customer.Phone;
				string problemOnOrder = string.Empty;

				ShowBusy();
				try {
					foreach (Group department in departmentList) {
						// A terminal with no department list counts as serving every department;
						// departments without terminals are skipped.
						var terminalDepartmentList = terminalList?.Where(t => t.DepartmentIdList == null || t.DepartmentIdList
								.Exists(d => d == department.Id)).ToList();
						if (terminalDepartmentList == null || terminalDepartmentList.Count == 0) {
							continue;
						}
						// Stop-list entries are limited to this department's terminals.
						var stopList = stopDepartmentList.Where(s => terminalDepartmentList.Exists(t => t.Id == s.TerminalId)).ToList();
						// Candidate products are delivery products of the department that are
						// neither prohibited for sale at one of its terminals nor on the stop
						// list.
						var productList = (await DatabaseHelper.GetProductListByDepartmentAsync(AppSettings.Region, department.Id, OrderTypeEnum.Delivery))
							?.Where(p => p.ProhibitedToSaleOn == null || !p.ProhibitedToSaleOn.Exists(ps =>
								terminalDepartmentList.Exists(t => t.Id == ps.TerminalId)))
							.Where(p => !stopList.Exists(s => s.ProductId == p.Id)).ToList();
						Product product = null;
						decimal itemPrice = 0;
						// The first product with a positive base price wins; otherwise the first
						// with a positive price at one of the department's terminals. Departments
						// with neither are skipped.
						foreach (var item in productList) {
							if (item.Price > 0) {
								product = item;
								itemPrice = item.Price;
								break;
							}
							itemPrice = item.DifferentPricesOn?.FirstOrDefault(dp => dp.Price > 0 && terminalDepartmentList.Exists(d => d.Id == dp.TerminalId))?.Price ?? 0;
							if (itemPrice > 0) {
								product = item;
								break;
							}
						}
						if (product == null) {
							continue;
						}
						// The test order holds one item of 1000 units, so a price of 250 gives a
						// sum of 250000.
						orderRequest.Order.Items.Clear();
						orderRequest.Order.Items.Add(new OrderItem() {
							Id = product.Id,
							Amount = 1000.0M,
							Sum = itemPrice * 1000.0M
						});
						var selectedDepartment = new { department.Id, department.Name };
						var terminalNames = terminalDepartmentList.Select(x => new { x.Id, x.Name });
						// Trace data names the department and its terminals for the server
						// request.
						orderRequest.TraceData = UtilShared.Serialized(new { selectedDepartment, terminalNames });

						// Any earlier check still in flight is cancelled before a new token source
						// is created.
						if (ctSource != null) {
							ctSource.Cancel();
							ctSource = null;
						}
						ctSource = new System.Threading.CancellationTokenSource();

						// A failed request is treated as a null result, which the check below
						// reads as no delivery.
						try {
							result = await ApiDeliveryWorker.CheckCreateOrderAsync(orderRequest, ctSource.Token);
						} catch {
							result = null;
						}
						ctSource = null;

						// Delivery counts only when the server names a terminal, reports no
						// problem, and that terminal belongs to this department and supports
						// delivery orders.
						bool isCanDeliver = result?.DeliveryRestriction?.DeliveryTerminalId != null &&
								UtilShared.IsNull(result.Problem) &&
								terminalDepartmentList.Any(t =>
									t.Id == result.DeliveryRestriction.DeliveryTerminalId &&
									t.OrderTypeList.Any(o => o == OrderTypeEnum.Delivery)
								);
						if (isCanDeliver) {
							terminalByDepartmentList.Add(new AppSettings.TerminalByDepartmentType() {
								DepartmentId = department.Id,
								TerminalId = result.DeliveryRestriction.DeliveryTerminalId.Value
							});
						} else if (UtilShared.IsNull(problemOnOrder)) {
							if (result?.Problem != null && UtilShared.IsNotNull(result.Problem)) {
								problemOnOrder = result?.Problem;
							}
						}
					}
				} finally {
					HideBusy();
				}
				// With no department able to deliver, the user sees the server's problem text or a
				// generic refusal, and null tells the caller to stop.
				if (!terminalByDepartmentList.Any()) {
					if (UtilShared.IsNotNull(problemOnOrder)) {
						new PopupSimpleDialog("Адрес доставки", problemOnOrder, "OK", null).Show(this);
					}
					else {
						new PopupSimpleDialog("Адрес доставки", "Доставка по данному адресу не осуществляется", "OK", null).Show(this);
					}
					return null;
				}
				return terminalByDepartmentList;
			} catch (Exception error) {
				// Any exception is logged at debug level and reported to the caller as null, the
				// same as a rejection.
				Android.Util.Log.Debug("ConfirmAddressViaApi", error.Message);
				return null;
			}
		}
	}
}
