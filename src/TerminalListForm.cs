/*
 * An activity that lists pickup terminals and, when Google Play services are available, also shows
 * them on a map, then returns the chosen terminal to its caller. On create it reads the intent
 * extras, starts the location manager and asks for the map, while OnCreateView loads terminals on
 * a worker thread. Loading works out availability by basket contents, distance, work time and
 * order type, sorts the list and computes map bounds. OnMapReady, OnMapLoaded and the end of
 * loading can come in any order, so marker and camera setup each check shared flags and are
 * retried from every one of these paths. After loading, location updates recompute distances and
 * refresh the list. A tap on a list item or the Select button runs CheckSelect, may ask for
 * confirmation, then sets an Ok result carrying the terminal as JSON and closes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Maps;
using Android.OS;
using Android.Widget;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Content;
using Android.Net;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Views;
using System.Linq;
using Newtonsoft.Json;

namespace LanviZa
{
   [Activity(Label = "Точки самовывоза", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
   public class TerminalListForm : Activity, IOnMapReadyCallback, GoogleMap.IOnMapLoadedCallback
   {
       private ListView lvTerminal;
       private ImageView imgCaptionBG;
       private Button btnBack;
       private Button btnLocationSettings;
       private Button btnSelect;
       private ToggleButton btnList;
       private ToggleButton btnMaps;
       private TextView lblEmptyList;
       private TextView lblLocationSettings;
       private ImageView pbBusy;
       private LinearLayout vLocationSettings;
       private LinearLayout vList;
       private LinearLayout vBottomPanel;
       private RelativeLayout vMaps;
       private RelativeLayout vBusy;
       /// <summary>
       /// Activity used to show dialogs and request permissions: the AboutActivityGroup's own
       /// parent when hosted there, otherwise this activity.
       /// </summary>
       private Activity context;

       private GoogleMap mapView;
       /// <summary>
       /// Chooses the exit animation, push_top_out when true and push_bottom_out otherwise.
       /// </summary>
       private bool isAnimateFromDown;
       /// <summary>
       /// Debounce flag for list taps, held for 1.5 s after each accepted tap.
       /// </summary>
       private bool clickItem;

       /// <summary>
       /// Static instance pointer, cleared at the start of OnCreate and set at the very end of
       /// OnCreateView; OnResume pushes a location into LocationChanged only while it is set, that
       /// is, once loading has finished.
       /// </summary>
       public static TerminalListForm self;
       /// <summary>
       /// Taken from AppConfig.External in OnCreateView before loading, and read by
       /// LoadTerminalList, UpdateDistance, SelectTerminal and CheckSelect.
       /// </summary>
       private ConfigExternal configExternal;
       private CustomLocationManager locationManager;
       private string btnBackCaption;
       /// <summary>
       /// Filled on a worker thread and sorted in place by loading and by distance updates; the
       /// same reference is handed to the list adapter.
       /// </summary>
       private List<DeliveryTerminal> terminalList;
       /// <summary>
       /// Position used for the last distance calculation; LocationChanged compares new positions
       /// against it to skip work when nothing moved.
       /// </summary>
       private LocationInfo lastLocation;
       /// <summary>
       /// Passed to IsOpenByWorkTime; defaults to true when the extra is missing.
       /// </summary>
       private bool isSelfService;
       private OrderTypeEnum orderType;
       private bool isFromBookingForm;
       private bool isFromAboutForm;
       /// <summary>
       /// Department filter for the terminal query; null when the extra is missing or not a valid
       /// Guid, and then default(Guid) is passed.
       /// </summary>
       private Guid? departmentId;
       /// <summary>
       /// True when Play services are present; without it there is no map request, no bottom panel
       /// and only the list view.
       /// </summary>
       private bool isMapsAvailable;
       /// <summary>
       /// Set once in OnMapReady; marker and camera setup both require it.
       /// </summary>
       private bool isMapsReady;
       /// <summary>
       /// Set once in OnMapLoaded; camera setup waits for it before fitting bounds.
       /// </summary>
       private bool isMapsLoaded;
       /// <summary>
       /// Set when MapsCameraInit gets past its guard, so the initial fit happens at most once.
       /// </summary>
       private bool isMapsCamInit;
       /// <summary>
       /// Set when markers have been added, so they are not added twice from OnMapReady and
       /// SetAdapter.
       /// </summary>
       private bool isMapsMarkerInit;
       /// <summary>
       /// Set as the last step of LoadTerminalList, so MapsMarkerInit only builds markers from a
       /// complete list.
       /// </summary>
       private bool isTerminalListInit;
       /// <summary>
       /// Saved camera from the previous session, read in OnCreate and written in OnDestroy; -1
       /// means no saved value.
       /// </summary>
       private float repairZoom;
       private double repairCameraLongitude;
       private double repairCameraLatitude;

       private const int PAGE_LIST = 0;
       private const int PAGE_MAP = 1;
       /// <summary>
       /// Used by the my-location button and whenever no zoom has been saved.
       /// </summary>
       private const float DEFAULT_MAP_ZOOM = 13;
       
       protected override void OnCreate(Bundle savedInstanceState)
       {
            // Being hosted in AboutActivityGroup switches off the form's own status bar styling,
            // selection handlers and exit animation, opens the map page first and routes dialogs
            // to the group's parent.
            isFromAboutForm = Parent is AboutActivityGroup;
            base.OnCreate(savedInstanceState);
            Util.UtilContext = this;
            // Cleared so OnResume does not push locations before this instance has finished
            // loading.
            self = null;
            SetContentView(Resource.Layout.TerminalListForm);

            if (!isFromAboutForm)
            {
                // A light status bar colour needs dark system icons so they stay visible.
                if (Util.IsLight(AppColor.StatusBarBG))
                {
                    //Делаем системные элементы темными
                    var flags = (int)Window.DecorView.SystemUiVisibility;
                    flags |= (int)Android.Views.SystemUiFlags.LightStatusBar;
                    Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)flags;
                }

                // Dark navigation icons are only requested on SDK 27 and above, and only when the
                // bottom panel colour is light.
                if ((int) Android.OS.Build.VERSION.SdkInt >= 27 && Util.IsLight(AppColor.ListViewBottomPanelBG))
                {
                    //Делаем системные элементы темными
                    var flags = (int)Window.DecorView.SystemUiVisibility;
                    flags |= (int)Android.Views.SystemUiFlags.LightNavigationBar;
                    Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)flags;

                    Window.SetNavigationBarColor(AppColor.ListViewBottomPanelBG);
                    Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
                }
                // The navigation bar colour is applied in every standalone case, not only in the
                // light-colour branch.
                Window.SetNavigationBarColor(AppColor.ListViewBottomPanelBG);
            }
            else
            {
                // When hosted in a tab, the status bar colour goes to the tab host activity, if
                // one is found.
                Overload.TabHostActivity(this)?.SetStatusBarColor(AppColor.StatusBarBG);
            }

            btnBack = FindViewById<Button>(Resource.Id.btnBack);
            imgCaptionBG = FindViewById<ImageView>(Resource.Id.imgCaptionBG);
            vLocationSettings = FindViewById<LinearLayout>(Resource.Id.vLocationSettings);
            lblLocationSettings = FindViewById<TextView>(Resource.Id.lblLocationSettings);
            btnLocationSettings = FindViewById<Button>(Resource.Id.btnLocationSettings);
            vList = FindViewById<LinearLayout>(Resource.Id.vList);
            vBottomPanel = FindViewById<LinearLayout>(Resource.Id.vBottomPanel);
            lvTerminal = FindViewById<ListView>(Resource.Id.lvTerminal);
            vMaps = FindViewById<RelativeLayout>(Resource.Id.vMaps);
            btnSelect = FindViewById<Button>(Resource.Id.btnSelect);
            btnList = FindViewById<ToggleButton>(Resource.Id.btnList);
            btnMaps = FindViewById<ToggleButton>(Resource.Id.btnMaps);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);
            vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);
            pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);
            Overload.SetColor(pbBusy, AppColor.FormTextListView);

            // Used as the back button text and as the confirmation dialog title in SelectTerminal.
            btnBackCaption = Intent.GetStringExtra("paramCaption");
            if (string.IsNullOrEmpty(btnBackCaption))
            {
                btnBackCaption = "Где забрать";
            }
            isSelfService = Intent.GetBooleanExtra("paramIsSelfService", true);
            // Defaults to 1 when missing; it is matched against each terminal's OrderTypeList and
            // sent back in the result intent.
            orderType = (OrderTypeEnum)Intent.GetIntExtra("paramOrderType", 1);
            isFromBookingForm = Intent.GetBooleanExtra("paramIsFromBookingForm", false);
            isAnimateFromDown = Intent.GetBooleanExtra("paramInAnimateSlideFromDown", false);

            departmentId = null;
            var deptId = Intent.GetStringExtra("paramDepartmentId");
            // Any string that new Guid rejects falls back to null, which means no department
            // filter.
            if (UtilShared.IsNotNull(deptId))
            {
                try
                {
                    departmentId = new Guid(deptId);
                }
                catch
                {
                    departmentId = null;
                }
            }

            void btnBack_Click(object sender, EventArgs d)
            {
                CloseForm();
            }
            // Removing before adding keeps a single handler attached if this code runs again on
            // the same view; the same pattern is used for every handler below.
            btnBack.Click -= btnBack_Click;
            btnBack.Click += btnBack_Click;

            vLocationSettings.SetBackgroundColor(AppColor.ListViewBottomPanelBG);
            // The listener is started here and again in OnResume, and stopped in OnPause; the
            // instance is disposed in OnDestroy.
            locationManager = new CustomLocationManager(this);
            locationManager?.StartListener();
            void btnLocationSettings_Click(object sender, EventArgs l)
            {
                // Opens this app's system details page, where the user can grant location
                // permission.
                Intent intent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS");
                intent.AddCategory(Intent.CategoryDefault);
                intent.SetData(Android.Net.Uri.Parse("package:" + PackageName));
                StartActivity(intent);
            }
            btnLocationSettings.Click -= btnLocationSettings_Click;
            btnLocationSettings.Click += btnLocationSettings_Click;

            //Кнопки списка
            Overload.SetText(btnList, "Список");
            Overload.SetText(btnMaps, "Карта");

            btnList.Click -= new EventHandler(btnList_Click);
            btnList.Click += new EventHandler(btnList_Click);
            btnMaps.Click -= new EventHandler(btnMaps_Click);
            btnMaps.Click += new EventHandler(btnMaps_Click);

            // Resetting all map flags means markers and camera wait until the map is ready, the
            // map is loaded and the terminals are loaded, whatever order these happen in.
            isMapsReady = false;
            isMapsLoaded = false;
            isMapsCamInit = false;
            isMapsMarkerInit = false;
            isTerminalListInit = false;
            camPosition1 = null;
            camPosition2 = null;

            isMapsAvailable = Util.CheckGooglePlayServiceAvailability(this);
            if (isMapsAvailable)
            {
                // These keys, including the spelling of the longitude key, must match the ones
                // written in OnDestroy or the saved camera is never restored.
                repairCameraLongitude = Util.GetSharedDouble("terminalListMapsCameraPositionLongitute", -1);
                repairCameraLatitude = Util.GetSharedDouble("terminalListMapsCameraPositionLatitude", -1);
                repairZoom = (float)Util.GetSharedDouble("terminalListMapsCameraPositionZoom", -1);
                // -1 marks a zoom that was never saved, for example on first launch, and
                // DEFAULT_MAP_ZOOM (13) is used instead.
                if(repairZoom.Equals(-1))
                {
                    repairZoom = DEFAULT_MAP_ZOOM;
                }
                var mapFragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
                // OnMapReady is called later, asynchronously, with the map instance.
                mapFragment.GetMapAsync(this);
            }

            //Открываем на карте только в главном окне
            if (isFromAboutForm && isMapsAvailable)
                btnMaps_Click(btnMaps, null);
            else
                btnList_Click(btnList, null);

            // The list/map toggle panel only makes sense when a map can be shown.
            vBottomPanel.SetVisible(isMapsAvailable, true);

            // The button's identity holds the Id of the terminal whose marker info window is open,
            // as set by Customize_OnSelect in MapsMarkerInit.
            void btnSelect_Click(object sender, EventArgs o)
            {
                // No marker is selected, so there is nothing to choose.
                if (UtilShared.IsNull(btnSelect.GetIdentity()))
                {
                    return;
                }

                // The Id is looked up in the current list; a terminal that is no longer there is
                // ignored.
                Guid terminalId = new Guid(btnSelect.GetIdentity());
                int index = terminalList.FindIndex(x => x.Id == terminalId);
                if (index >= 0)
                {
                    SelectTerminal(terminalList[index]);
                }
            }
            btnSelect.Click -= btnSelect_Click;
            btnSelect.Click += btnSelect_Click;
            // Hidden until a marker's info window opens.
            btnSelect.SetHidden(true);
            if (vBottomPanel.IsVisible())
            {
                // Inside a TabHost the bottom panel is lifted by the tab widget's measured height
                // so the tabs do not cover it; with no TabHost the height is 0.
                var height = ((TabHost)Parent?.Parent?.FindViewById
                    (global::Android.Resource.Id.TabHost))?.TabWidget?.MeasuredHeight ?? 0;
                var lptList = vBottomPanel.LayoutParameters as RelativeLayout.LayoutParams;
                lptList.BottomMargin += height;
                vBottomPanel.LayoutParameters = lptList;
            }

            context = isFromAboutForm ? (Parent as AboutActivityGroup).Parent : this;
            // Asks for both location permissions, with request code 1, if either one is not
            // granted.
            if (ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessFineLocation) != 
                Android.Content.PM.Permission.Granted || 
                ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessCoarseLocation) != 
                Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(context,new[] {
                    Android.Manifest.Permission.AccessFineLocation,
                    Android.Manifest.Permission.AccessCoarseLocation,
                }, 1);
            }

            // Starts the async load; OnCreate returns before the terminals are loaded.
            OnCreateView();
        }

        /// <summary>
        /// Отображение карты
        /// </summary>
        public void OnMapReady(GoogleMap mapView)
        {
            // Guards against a second callback so handlers and the camera restore run once.
            if (isMapsReady)
            {
                return;
            }
            isMapsReady = true;

            this.mapView = mapView;
            //Особенности отображения
            this.mapView.MapType = GoogleMap.MapTypeNormal;
            this.mapView.UiSettings.ZoomControlsEnabled = true;
            this.mapView.UiSettings.CompassEnabled = true;
            this.mapView.UiSettings.MyLocationButtonEnabled = true;
            this.mapView.UiSettings.MapToolbarEnabled = false;
            
            
            // Moves to the last known position at the default zoom instead of relying on the map's
            // own location source.
            void mapView_MyLocationButtonClick(object sender, GoogleMap.MyLocationButtonClickEventArgs e)
            {
                var locationmap = locationManager?.GetLastKnownLocation;
                if(locationmap != null)
                {
                    MoveLocation(locationmap.Latitude, locationmap.Longitude, DEFAULT_MAP_ZOOM);
                }
            }
            this.mapView.MyLocationButtonClick -= mapView_MyLocationButtonClick;
            this.mapView.MyLocationButtonClick += mapView_MyLocationButtonClick;

            
            // Asks for OnMapLoaded, which is where the camera is fitted to the terminals.
            this.mapView.SetOnMapLoadedCallback(this);
            // Restores the saved camera at once; MapsCameraInit may later replace it by fitting
            // the terminal bounds.
            if (!repairCameraLatitude.Equals(-1) && !repairCameraLongitude.Equals(-1))
            {
                MoveLocation(repairCameraLatitude, repairCameraLongitude, repairZoom);
            }
            // Adds markers now if terminals are already loaded; otherwise SetAdapter does it after
            // loading.
            if (!isMapsMarkerInit)
            {
                MapsMarkerInit();
            }
        }

        private void SetLocationSettingsVisible(bool isVisible)
        {
            vLocationSettings.SetVisible(isVisible, true);
        }

        /// <summary>
        /// Событие на то когда карта загрузилась
        /// </summary>
        public void OnMapLoaded()
        {            
            // Runs once; a second loaded callback would otherwise refit the camera over the user's
            // panning.
            if (isMapsLoaded)
            {
                return;
            }
            isMapsLoaded = true;
            // MapsCameraInit still returns early if terminal positions are not computed yet, in
            // which case SetAdapter retries it.
            if (!isMapsCamInit)
            {
                MapsCameraInit();
            }
        }

        /// <summary>
        /// Инициализация позиции камеры карты
        /// </summary>
        private void MapsCameraInit()
        {
            // Needs the map ready, laid out (signalled by OnMapLoaded) and at least one computed
            // corner; bounds-based camera updates need a map that has been laid out.
            if (!isMapsReady || !isMapsLoaded || camPosition1 == null)
            {
                return;
            }
            isMapsCamInit = true;            
            if (camPosition1 != null && camPosition2 != null)
            {
                // camPosition1 holds the minimum latitude and longitude and camPosition2 the
                // maximum, as LatLngBounds needs south-west then north-east; for example terminals
                // at (55.70, 37.50) and (55.80, 37.70) are fitted with 200 px padding.
                mapView.MoveCamera(CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(new LatLng(camPosition1.Latitude, camPosition1.Longitude),
                    new LatLng(camPosition2.Latitude, camPosition2.Longitude)), 200));
            }
            else if (camPosition1 != null)
            {
                // A single terminal is centred with the saved or default zoom.
                MoveLocation(camPosition1.Latitude, camPosition1.Longitude, repairZoom);
            }
        }

        /// <summary>
        /// Инициализация маркеров на карте
        /// </summary>
        private void MapsMarkerInit()
        {
            // Markers need both the loaded list and a ready map; whichever arrives last triggers
            // this.
            if (!isTerminalListInit || !isMapsReady)
            {
                return;
            }
            isMapsMarkerInit = true;

            // Maps each added marker to its terminal Id, and is captured by Customize_OnSelect to
            // resolve the tapped marker.
            var markerList = new Dictionary<Marker, Guid>();
            var customMapView = new CustomMapView();
            // Raised through CustomMapView.GetInfoWindow when an info window is about to open; it
            // stores the terminal Id on the Select button and shows it.
            void Customize_OnSelect(Marker markerSelect)
            {
                if (markerList == null || markerList.Count == 0)
                {
                    btnSelect.SetHidden(true);
                    return;
                }

                foreach (var mark in markerList)
                {
                    if (mark.Key.Equals(markerSelect))
                    {
                        btnSelect.SetIdentity(mark.Value);
                        btnSelect.SetVisible(true, true);
                    }
                }
            }

            // In the About form, markers only show info windows and cannot be chosen.
            if(isFromAboutForm == false)
            {
                customMapView.OnSelect -= Customize_OnSelect;
                customMapView.OnSelect += Customize_OnSelect;

                // Closing the info window clears the stored Id, so Select never acts on a stale
                // marker.
                void mapView_InfoWindowClose(object sender, GoogleMap.InfoWindowCloseEventArgs e)
                {
                    btnSelect.SetIdentity(null);
                    btnSelect.SetHidden(true);
                }

                mapView.InfoWindowClose -= mapView_InfoWindowClose;
                mapView.InfoWindowClose += mapView_InfoWindowClose;
            }

            // Terminals without LocationInfo get no marker.
            for (int i = 0; i < terminalList.Count; ++i)
            {
                var terminal = terminalList[i];
                if (terminal.LocationInfo != null)
                {
                    // The active icon means available by product, distance and work time; order
                    // type does not affect the icon.
                    MarkerOptions markerOption = new MarkerOptions()
                        .SetTitle(terminal.Name)
                        .SetSnippet($"{terminal.Address}\r\n{terminal.OpeningHoursStr}")
                        .SetPosition(new LatLng(terminal.LocationInfo.Latitude, terminal.LocationInfo.Longitude))
                        .SetIcon(BitmapDescriptorFactory.FromResource(terminal.AvailableByProduct && terminal.AvailableByDistance && terminal.AvailableByWorkTime ? Resource.Mipmap.Active : Resource.Mipmap.ActiveGray));

                    // AddMarker returns the marker object, which is the key later compared in
                    // Customize_OnSelect.
                    markerList.Add(mapView.AddMarker(markerOption), terminal.Id);
                }
            }

            mapView.SetInfoWindowAdapter(customMapView);
        }
        /// <summary>
        /// Видимость кнопки "Мое местоположение"
        /// </summary>
        bool MyLocationButtonVisible { set {
                // Enabling my-location needs location permission; any exception is swallowed, so
                // the layer simply stays as it was.
                if (mapView != null && locationManager != null)
                {
                    try
                    {
                        mapView.MyLocationEnabled = value;
                    }
                    catch
                    {
                    }
                }
            } }

        /// <summary>
        /// Передвижение на указанную позицию карты
        /// </summary>
        void MoveLocation(double latitude, double longitude, float zoom)
        {
            // No-op before OnMapReady has stored the map.
            if (mapView == null)
            {
                return;
            }

            //Перемещение камеры
            CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
            builder.Target(new LatLng(latitude, longitude));
            builder.Zoom(zoom);
            builder.Tilt(0);
            // MoveCamera jumps without animation, with tilt reset to 0.
            mapView.MoveCamera(CameraUpdateFactory.NewCameraPosition(builder.Build()));
        }

        /// <summary>
        /// Нажатие кнопки получения списка точек
        /// </summary>
        private void btnList_Click(object sender, EventArgs e)
        {
            // Both toggle states are set explicitly because a ToggleButton flips itself on click;
            // this keeps exactly one checked even when the active one is tapped again.
            btnList.Checked = true;
            btnMaps.Checked = false;
            vList.SetVisible(true, true);
            vMaps.SetHidden(true);

            Util.SetTextFont(true, btnList);
            Util.SetTextFont(false, btnMaps);
        }

        /// <summary>
        /// Нажатие кнопки показа карты точек
        /// </summary>
        private void btnMaps_Click(object sender, EventArgs e)
        {
            // Mirrors btnList_Click for the map page.
            btnMaps.Checked = true;
            btnList.Checked = false;
            vMaps.SetVisible(true, true);
            vList.SetHidden(true);

            Util.SetTextFont(true, btnMaps);
            Util.SetTextFont(false, btnList);
        }

        private async void OnItemClick(Guid id)
        {
            // Taps within 1.5 s of an accepted tap are ignored.
            if (clickItem)
            {
                return;
            }

            clickItem = true;
            try
            {
                if (terminalList != null && terminalList.Count > 0)
                {
                    // SelectTerminal receives a copy made by GetCopy, not the list's own object.
                    var terminal = terminalList.Find(t => t.Id == id)?.GetCopy();
                    SelectTerminal(terminal);
                }
            }
            finally
            {
                // The delay is in finally, so the 1.5 s lock-out applies whatever SelectTerminal
                // did.
                await Task.Delay(1500);
                clickItem = false;
            }
        }

        private void SelectTerminal(DeliveryTerminal terminal)
        {
            //При возвращении устанавливаем выбранную точку
            void _PopupSimpleDialog_OnOk_Click()
            {
                // The result carries a "TerminalList" marker, the order type and the terminal
                // serialized by Newtonsoft.Json.
                Intent intent = new Intent();
                intent.PutExtra("ResultFromActivity", "TerminalList");
                intent.PutExtra("paramOrderType", (int)orderType);
                intent.PutExtra("paramTerminal", JsonConvert.SerializeObject(terminal));
                SetResult(Result.Ok, intent);
                CloseForm();
            }

            // CheckSelect shows its own message when it refuses.
            if (!CheckSelect(terminal))
            {
                return;
            }

            // Confirmation is asked only when a positive maximum distance is configured; when
            // DeliveryAvailableMaxDistance is null the comparison is false and the result is set
            // at once.
            if (configExternal.DeliveryAvailableMaxDistance > 0)
            {
                // The question differs for booking and pickup and names the terminal as "Name
                // (Address)".
                var mess = string.Format(isFromBookingForm ? "Вы хотите забронировать стол на точке {0}?" : "Вы хотите забрать заказ на точке {0}?", string.Format("{0} ({1})", terminal.Name, terminal.Address));
                var PopupSimpleDialog = new PopupSimpleDialog(btnBackCaption, mess, "Да", "Нет");
                PopupSimpleDialog.OkClick -= _PopupSimpleDialog_OnOk_Click;
                PopupSimpleDialog.OkClick += _PopupSimpleDialog_OnOk_Click;
                PopupSimpleDialog.Show(context);
            }
            else
            {
                _PopupSimpleDialog_OnOk_Click();
            }
        }

        private void ShowMessage(string title, string message)
        {
            // One-button informational dialog, shown on the shared context.
            var PopupSimpleDialog = new PopupSimpleDialog(title, message, "OK");
            PopupSimpleDialog.Show(context);
        }

        private void SetAdapter()
        {
            //Установим данные списка
            if (lvTerminal.Adapter == null)
            {
                // The adapter is created once; later changes go through NotifyDataSetChanged in
                // UpdateAdapter.
                var listAdapter = new TerminalListAdapter(this, terminalList, locationManager);
                // In the About form list items cannot be chosen, so no click handler is attached.
                if(isFromAboutForm == false)
                {
                    listAdapter.OnItemClick -= OnItemClick;
                    listAdapter.OnItemClick += OnItemClick;
                }

                lvTerminal.Adapter = listAdapter;
            }

            // This is the after-loading retry for markers and camera, alongside the OnMapReady and
            // OnMapLoaded paths.
            if (isMapsAvailable && !isMapsMarkerInit)
            {
                MapsMarkerInit();
            }

            if (isMapsAvailable && !isMapsCamInit)
            {
                MapsCameraInit();
            }
        }

        private void UpdateAdapter()
        {
            // Called only from LocationChanged, whose callers start after OnCreateView has set the
            // adapter.
            RunOnUiThread(() => {
                ((TerminalListAdapter)lvTerminal.Adapter).NotifyDataSetChanged();
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (locationManager != null)
            {
                // Restarts updates stopped in OnPause and turns the my-location layer back on.
                locationManager.StartListener();
                MyLocationButtonVisible = true;
                // Only after loading has finished; it pushes the current position so distances
                // catch up with any movement during the pause.
                if(TerminalListForm.self != null)
                {
                    LocationChanged(locationManager.GetLastKnownLocation);
                }
            }
        }

        private void ShowBusy()
        {
            pbBusy.StartProgressBar();
            vBusy.SetVisible(true, true);
        }

        private void HideBusy()
        {
            vBusy.SetHidden(true);
            pbBusy.StopProgressBar();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (locationManager != null)
            {
                // Paired with StartListener in OnResume.
                locationManager.StopListener();
            }
        }

        protected override void OnDestroy()
        {
            if (locationManager != null)
            {
                // Nulled after disposal; LocationChanged, UpdateDistance and the my-location
                // setter all check for null.
                locationManager.Dispose();
                locationManager = null;
            }
            if (isMapsAvailable)
            {
                if(mapView?.CameraPosition != null)
                {
                    // Saves the camera for the next opening, under the same keys OnCreate reads.
                    Util.SetSharedValue("terminalListMapsCameraPositionLatitude", mapView.CameraPosition.Target.Latitude);
                    Util.SetSharedValue("terminalListMapsCameraPositionLongitute", mapView.CameraPosition.Target.Longitude);
                    // Zoom is stored as a double and cast back to float when read.
                    Util.SetSharedValue("terminalListMapsCameraPositionZoom", (double)mapView.CameraPosition.Zoom);
                }
            }

            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            // Exit animation only when standalone; a hosting group handles its own transitions.
            if (!isFromAboutForm)
                OverridePendingTransition(0, this.isAnimateFromDown ? Resource.Animation.push_top_out : Resource.Animation.push_bottom_out);
        }

        private void CloseForm()
        {
            // Inside AboutActivityGroup, closing is delegated to the group's back handling instead
            // of finishing this activity.
            if (isFromAboutForm)
            { (Parent as AboutActivityGroup)?.OnBackPressed(); }
            else
            { Finish(); }
            if (!isFromAboutForm)
                OverridePendingTransition(0, this.isAnimateFromDown ? Resource.Animation.push_top_out : Resource.Animation.push_bottom_out);
        }
        #region Загрузка списка

        private async void OnCreateView()
        {
            // Must be assigned before loading, since LoadTerminalList reads it on the worker
            // thread.
            this.configExternal = AppConfig.External;

            imgCaptionBG.SetVisible(AppConfig.CaptionImageBG, true);
            Overload.SetText(btnBack, UtilShared.ToUpper(btnBackCaption, AppConfig.CaptionTextUpper));

            Overload.SetText(lblEmptyList, "Список точек пуст");
            Overload.SetText(lblLocationSettings, "Для отображения доступности точек, необходимо включить определение местоположения");
            Overload.SetText(btnLocationSettings, "Включить".ToUpper());
            Overload.SetText(btnSelect, "Выбрать");

            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, btnBack);
            Util.SetTextFont(AppConfig.FontSizeButtonListCell, lblLocationSettings);
            Util.SetTextFont(AppConfig.FontSizeButtonListCell, btnLocationSettings);

            Util.SetTextColor(AppColor.FormGrayListView, lblEmptyList);
            Util.SetTextColor(AppColor.CaptionText, btnBack);
            // A transparent panel text colour falls back to the form text colour.
            Util.SetTextColor(Util.IsTransparent(AppColor.ListViewBottomPanelText) ? AppColor.FormTextListView : AppColor.ListViewBottomPanelText, lblLocationSettings);

            // The empty label and the location banner stay hidden until loading ends, when the
            // finally block decides.
            SetLocationSettingsVisible(false);
            lblEmptyList.SetVisible(false, true);
            ShowBusy();
            try
            {
                //Загрузка данных
                await LoadTerminalListAsync();

                //Отображение данных
                SetAdapter();
            }
            finally
            {
                // Runs even if loading throws, so the busy overlay never stays up.
                HideBusy();
                // A null list counts as empty.
                lblEmptyList.SetVisible(terminalList == null || terminalList.Count == 0, true);
                // The banner asks to enable location only when location is unavailable and there
                // are terminals whose availability depends on it.
                SetLocationSettingsVisible(locationManager != null && !locationManager.IsAvailable && terminalList != null && terminalList.Count > 0);
            }

            if (locationManager != null)
            {
                // Seeds the pending position with the one used during loading.
                newLocation = lastLocation;
                // Subscribing only after the adapter exists means UpdateAdapter always finds an
                // adapter.
                void LocationChanged_Event(LocationInfo location)
                {
                    LocationChanged(location);
                }
                locationManager.LocationChanged -= LocationChanged_Event;
                locationManager.LocationChanged += LocationChanged_Event;
            }

            // The my-location button is hidden while the banner asks the user to enable location.
            MyLocationButtonVisible = !vLocationSettings.IsVisible();
            // Set last, which lets OnResume start pushing locations.
            TerminalListForm.self = this;
        }

        /// <summary>
        /// Runs LoadTerminalList on the thread pool; the fields it writes are read back on the UI
        /// thread after the await.
        /// </summary>
        public async Task LoadTerminalListAsync()
        {
            //Запускаем в отдельном потоке, чтобы не зависал UI
            await Task.Run(() => LoadTerminalList());
        }

        private void LoadTerminalList()
        {
            // About form shows every terminal with no region filter; booking excludes
            // IsBookProhibited; ordering filters by region and department and excludes
            // IsOrderProhibited.
            if (isFromAboutForm)
            {
                terminalList = DatabaseHelper.GetTerminalList(null, default);
            }
            else
            {
                if (isFromBookingForm)
                {
                    //Отображение точек для бронирования
                    terminalList = DatabaseHelper.GetTerminalList(AppSettings.Region, default)?.Where(t => !t.IsBookProhibited).ToList();
                }
                else
                {
                    //Отображение точек для самовывоза и доставки
                    terminalList = DatabaseHelper.GetTerminalList(AppSettings.Region, departmentId ?? default)?.ToList();

                    //Скрываем кафе по медотам заказа 
                    terminalList = terminalList?.Where(t => !t.IsOrderProhibited).ToList();
                }
            }
            
            // Availability and distance are worked out only for a non-empty list.
            if (terminalList != null && terminalList.Count > 0)
            {
                //Определим позицию пользователя
                if (locationManager != null && locationManager.IsAvailable)
                {
                    // Distances use the last known position only when location is available;
                    // otherwise they are computed against null.
                    lastLocation = locationManager.GetLastKnownLocation;
                }
                else
                {
                    lastLocation = null;
                }

                //Определяем доступность блюд
                var basketList = DatabaseHelper.GetBasketList();
                // Stop-list entries (balance 0 or below) for these terminals are fetched only for
                // ordering with a non-empty basket; an empty result becomes null so later checks
                // need just one null test.
                List<StopListItem> stopList = null;
                if (!isFromBookingForm && !isFromAboutForm && basketList != null && basketList.Count > 0)
                {
                    stopList = DatabaseHelper.GetStopListByTerminal(terminalList.Select(t => t.Id).ToList())?.Where(s => s.Balance <= 0).ToList();
                    if (stopList != null && stopList.Count == 0)
                    {
                        stopList = null;
                    }
                }
                foreach (var terminal in terminalList)
                {
                    // A basket line blocks a terminal if its product is prohibited there, if the
                    // product is on that terminal's stop list, or if any modifier with Amount > 0
                    // is; for example a pizza with cheese amount 1 is blocked at T when the stop
                    // list has cheese's Id for T.
                    if (!isFromBookingForm && !isFromAboutForm && basketList != null && basketList.Count > 0)
                    {
                        var notAvailable = basketList.Where(b =>
                            {
                                if (b.Product != null)
                                {
                                    //Проверка доступности типов заказов
                                    if (b.Product.ProhibitedToSaleOn != null && b.Product.ProhibitedToSaleOn.Any(p => p.TerminalId == terminal.Id))
                                    {
                                        return true;
                                    }

                                    //Проверка стоп-листа
                                    if (stopList == null || !stopList.Any(s => s.TerminalId == terminal.Id && s.ProductId == b.Product.Id))
                                    {
                                        return stopList != null && b.ModifierList != null && b.ModifierList.Any(m =>
                                              m.Amount > 0 && stopList.Any(sm =>
                                                            sm.TerminalId == terminal.Id && sm.ProductId == m.Id)); ;
                                    }
                                    return true;
                                }
                                return false;
                            })?.ToList();

                        // Each blocked line appends "\nProduct (Modifier)"; with no stopped
                        // modifier this becomes "\nPizza (" + ")" and the " ()" is removed,
                        // leaving "\nPizza".
                        notAvailable?.ForEach(b =>
                        {
                            //Проверка доступности типов заказов
                            terminal.NotAvailableDescription += string.Format("\n{0} ({1})", b.Product?.Name ?? string.Empty, b.ModifierList?.Find(m =>
                                {
                                    if(m.Amount > 0 && stopList != null)
                                    {
                                        return stopList.Any(sm =>
                                                            sm.TerminalId == terminal.Id && sm.ProductId == m.Id);
                                    }
                                    return false;
                                })?.Name ?? string.Empty);
                            terminal.NotAvailableDescription = terminal.NotAvailableDescription?.Replace(" ()", "");
                        });
                        // Available by product only when UtilShared.IsNull reports no description
                        // text.
                        terminal.AvailableByProduct = UtilShared.IsNull(terminal.NotAvailableDescription);
                    }
                    else
                    {
                        // Booking, the About form and an empty basket never block by product.
                        terminal.AvailableByProduct = true;
                    }

                    //Расчет расстояния
                    terminal.Distance = lastLocation.DistanceTo(terminal.LocationInfo);
                    // A null distance gives empty text; below, booking, About and unknown distance
                    // count as available, with no max distance DeliveryAvailableDistanceNegative
                    // decides, and otherwise, for example, 2500 against a max of 3000 passes.
                    terminal.DistanceStr = terminal.Distance == null ? string.Empty : terminal.Distance.Value.ToDistanceStr();

                    //Доступность по расстоянию
                    terminal.AvailableByDistance = isFromBookingForm || isFromAboutForm || terminal.Distance == null ||
                        (configExternal.DeliveryAvailableMaxDistance == null ?
                        !configExternal.DeliveryAvailableDistanceNegative : terminal.Distance < configExternal.DeliveryAvailableMaxDistance);

                    //Доступность по рабочему времени
                    terminal.IsWorkBreak = terminal.WorkBreakExpired == null ? false : terminal.WorkBreakExpired > DateTime.Now;

                    // IsWorkBreak is set just above from a WorkBreakExpired later than now; order
                    // type availability below is always true in the About form.
                    terminal.AvailableByWorkTime = terminal.IsOpenByWorkTime(DateTime.Now, isSelfService);

                    //Доступность по типу заказа
                    terminal.AvailableByOrderType = isFromAboutForm ? true : terminal.OrderTypeList.Any(x => x == orderType);
                }
                // The comparer is told whether distance ranking applies, which is when a maximum
                // distance is configured and location is available.
                terminalList.Sort(new DeliveryTerminal.AvialableComparer(
                    configExternal.DeliveryAvailableMaxDistance != null
                    && locationManager != null && locationManager.IsAvailable));
            }

            // Bounds are computed from the final list, still on the worker thread.
            if (isMapsAvailable)
            {
                MapsCamPositionCalc();
            }
            // Set last so MapsMarkerInit only ever sees a finished list.
            isTerminalListInit = true;
        }
        /// <summary>
        /// South-west and north-east camera corners built from terminal coordinates; camPosition2
        /// is set only when the list has more than one terminal.
        /// </summary>
        private LocationInfo camPosition1;
        private LocationInfo camPosition2;

        /// <summary>
        /// Расчет необходимой позиции камеры карты
        /// </summary>
        private void MapsCamPositionCalc()
        {
            // A 0,0 fallback is used only if no terminal has coordinates.
            var myLocation = locationManager?.GetLastKnownLocation;
            if (myLocation == null)
            {
                myLocation = new LocationInfo();
                myLocation.Latitude = 0;
                myLocation.Longitude = 0;
            }

            if (terminalList != null && terminalList.Count > 0)
            {
                // -1 marks a bound not yet taken from any terminal.
                double latMin = -1;
                double latMax = -1;
                double lonMin = -1;
                double lonMax = -1;

                //Находим наиболее удаленные от точки местоположения кафе
                for (int i = 0; i < terminalList.Count; ++i)
                {
                    var terminal = terminalList[i];
                    if (terminal.LocationInfo != null)
                    {
                        if (latMin.Equals(-1) || terminal.LocationInfo.Latitude < latMin)
                        {
                            latMin = terminal.LocationInfo.Latitude;
                        }
                        if (latMax.Equals(-1) || terminal.LocationInfo.Latitude > latMax)
                        {
                            latMax = terminal.LocationInfo.Latitude;
                        }
                        if (lonMin.Equals(-1) || terminal.LocationInfo.Longitude < lonMin)
                        {
                            lonMin = terminal.LocationInfo.Longitude;
                        }
                        if (lonMax.Equals(-1) || terminal.LocationInfo.Longitude > lonMax)
                        {
                            lonMax = terminal.LocationInfo.Longitude;
                        }
                    }
                }

                // Without any terminal coordinates the bounds collapse to the user's position, or
                // to 0,0.
                if (latMin.Equals(-1))
                {
                    latMin = myLocation.Latitude;
                }
                if (latMax.Equals(-1))
                {
                    latMax = myLocation.Latitude;
                }
                if (lonMin.Equals(-1))
                {
                    lonMin = myLocation.Longitude;
                }
                if (lonMax.Equals(-1))
                {
                    lonMax = myLocation.Longitude;
                }

                //Определяем точку камеры для 1й точки
                camPosition1 = new LocationInfo() { Latitude = latMin, Longitude = lonMin };
                // For example (55.75, 37.60), (55.70, 37.65) and (55.80, 37.55) give corners
                // (55.70, 37.55) and (55.80, 37.65); if only one of several terminals has
                // coordinates both corners are the same point.
                if (terminalList.Count > 1)
                {
                    //Определяем точку камеры для 2й точки
                    camPosition2 = new LocationInfo() { Latitude = latMax, Longitude = lonMax };
                }
            }
        }

        #region Расчет расстояния

        /// <summary>
        /// Расчет расстояния до точек
        /// </summary>
        private async Task UpdateDistanceAsync(LocationInfo location)
        {
            //Запускаем в отдельном потоке, чтобы не зависал UI
            await Task.Run(() => UpdateDistance(location));
        }

        private void UpdateDistance(LocationInfo location)
        {
            // Live updates happen only when a maximum distance is configured and a position is
            // known.
            if (configExternal.DeliveryAvailableMaxDistance == null || terminalList == null || terminalList.Count == 0 || locationManager == null || location == null)
            {
                return;
            }

            // Puts the list into a fixed order by Id text before the ranking sort, so the result
            // does not depend on the order left by the previous sort.
            terminalList.Sort((x, y) => string.Compare(x.Id.ToString(), y.Id.ToString()));
            for (int i = 0; i < terminalList.Count; i++)
            {
                terminalList[i].Distance = location.DistanceTo(terminalList[i].LocationInfo);
                terminalList[i].DistanceStr = terminalList[i].Distance == null ? string.Empty : terminalList[i].Distance.Value.ToDistanceStr();

                // Unlike loading, a null distance here falls back to
                // !DeliveryAvailableDistanceNegative; for example 1200 against a max of 1000 is
                // unavailable.
                terminalList[i].AvailableByDistance = terminalList[i].Distance == null || configExternal.DeliveryAvailableMaxDistance == null ? 
                    !configExternal.DeliveryAvailableDistanceNegative : terminalList[i].Distance < configExternal.DeliveryAvailableMaxDistance;
            }
            // location is non-null here, so distance ranking is always on.
            terminalList.Sort(new DeliveryTerminal.AvialableComparer(location != null));
        }
        #endregion

        /// <summary>
        /// Re-entrancy guard that spans the await in LocationChanged.
        /// </summary>
        private bool isDistanceUpdateProcess;
        /// <summary>
        /// Latest position received, including positions that arrive while a calculation runs.
        /// </summary>
        private LocationInfo newLocation;

        /// <summary>
        /// Событие смены геопозиции
        /// </summary>
        private async void LocationChanged(LocationInfo location)
        {
            // The banner and button are refreshed on every call, even when the list is empty.
            SetLocationSettingsVisible(locationManager != null && !locationManager.IsAvailable && terminalList != null && terminalList.Count > 0);
            MyLocationButtonVisible = !vLocationSettings.IsVisible();
            
            if (terminalList == null || terminalList.Count == 0)
            {
                return;
            }

            // Recorded before the guard so a position that arrives during a calculation is picked
            // up when it ends.
            newLocation = location;
            if (isDistanceUpdateProcess)
            {
                //Защита от повторного входа
                return;
            }

            //Не вычисляем расстояние, если позиция не изменилась
            if ((lastLocation == null && location == null) || (lastLocation != null && !lastLocation.IsChange(location)))
            {
                return;
            }

            // Reached when lastLocation is null and location is not, or when IsChange reports
            // movement from lastLocation.
            isDistanceUpdateProcess = true;
            //Запуск вычислений в отдельном потоке, чтобы не тормозить UI
            await UpdateDistanceAsync(location);
            // Cleared after the await, whose continuation runs back on the calling context.
            isDistanceUpdateProcess = false;

            lastLocation = location;
            // If positions B then C arrived while A was being computed, newLocation is C, which
            // differs from A, so C is computed next and B is skipped; otherwise the list is
            // refreshed.
            if ((newLocation == null && location == null) || (newLocation != null && !newLocation.IsChange(location)))
            {
                //Обновим визуализацию расстояния в списке
                UpdateAdapter();
            }
            else
            {
                LocationChanged(newLocation);
            }
        }
        #endregion

        #region Выбор ресторана

        private bool CheckSelect(DeliveryTerminal terminal)
        {
            // Booking skips every check; otherwise order type, products and distance are checked
            // in that order, the first failure shows its message, and work time is not checked
            // here.
            if (isFromBookingForm)
            {
                return true;
            }

            if (!terminal.AvailableByOrderType)
            {
                ShowMessage("Недоступно!", "Приносим свои извинения!\nКафе недоступно для выбранного типа заказа.");
                return false;
            }

            if (!terminal.AvailableByProduct)
            {
                ShowMessage("Недоступно!", UtilShared.ToFormat("Приносим свои извинения!\nНекоторые позиции (добавки) недоступны в данном кафе: {0}", terminal.NotAvailableDescription));
                return false;
            }

            if (!terminal.AvailableByDistance)
            {
                ShowMessage("Недоступно!", UtilShared.ToFormat("Приносим свои извинения!\nЗаказ можно сделать в ближайшем кафе, не более {0} от Вашего местоположения.", UtilShared.ToDistanceStr(configExternal.DeliveryAvailableMaxDistance.GetValueOrDefault())));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Info window adapter for the markers: returning null from GetInfoWindow makes the map
        /// fall back to GetInfoContents, and GetInfoWindow doubles as the marker-selection hook
        /// through OnSelect.
        /// </summary>
        public class CustomMapView : Java.Lang.Object, GoogleMap.IInfoWindowAdapter
        {
            public event EventOnSelect OnSelect;

            public delegate void EventOnSelect(Marker marker);

            public Guid TerminalId { get; set; }

            public View GetInfoContents(Marker p0)
            {
                // Builds the view from the application context, not from the activity.
                var context = global::Android.App.Application.Context;
                var viewUI = new LinearLayout(context) { Orientation = Orientation.Vertical };
                viewUI.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                viewUI.RequestLayout();

                // Centred bold black title over a gray snippet holding the address and opening
                // hours on separate lines.
                var lblUI = new TextView(context) { Gravity = GravityFlags.Center, Text = p0.Title };
                lblUI.SetTextColor(Color.Black);
                Util.SetTextFontBold(lblUI);

                var comminUIgUI = new TextView(context) { Text = p0.Snippet };
                comminUIgUI.SetTextColor(Color.Gray);
                comminUIgUI.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                comminUIgUI.RequestLayout();

                viewUI.AddView(lblUI);
                viewUI.AddView(comminUIgUI);

                return viewUI;
            }

            public View GetInfoWindow(Marker p0)
            {
                // The map asks for the info window each time one is about to open, so this fires
                // on every marker selection.
                OnSelect?.Invoke(p0);
                return null;
            }
        }
        #endregion
    }
}
