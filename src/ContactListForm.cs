/*
 * Lists contacts for the saved city. OnCreate styles the screen and starts a download, and the
 * Refresh button repeats it. DownloadContactAsync hides the list behind a spinner, fetches
 * contacts, installs a new adapter and always ends in StopRefreshAnimation, which shows either the
 * list or an empty-list label. A row tap, accepted at most once per 1.5 seconds, opens a bottom
 * popup offering a map search, a call or both.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DmCloud;
using Newtonsoft.Json;

namespace LanviZa
{
    [Activity(Label = "Контакты", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ContactListForm : Activity
    {
        /// <summary>
        /// Static reference to the most recently created instance, assigned at the end of OnCreate
        /// after the first download has started.
        /// </summary>
        public static ContactListForm self = null;
        private List<Contact> contactList = null;
        private ListView lvContact;
        private ImageView btnRefresh;
        private ImageView pbRefresh;
        private TextView lblEmptyList;
        /// <summary>
        /// Set while a row tap is handled and for 1.5 seconds afterwards, so quick repeated taps
        /// open only one popup.
        /// </summary>
        private bool clickItem = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ContactListForm);
            
            // A light status bar background gets the light-status-bar flag, which turns the system
            // icons dark so they stay readable.
            if (Util.IsLight(AppColor.StatusBarBG))
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
            
            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(Android.Graphics.Color.Transparent);
            Util.UtilContext = this;

            var btnBack = FindViewById<Button>(Resource.Id.btnBack);
            btnRefresh = FindViewById<ImageView>(Resource.Id.btnRefreshTop);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
            lvContact = FindViewById<ListView>(Resource.Id.lvContact);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);
            
            Overload.SetColor(pbRefresh, AppColor.FormTextListView);
            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(lblEmptyList);

            if (AppConfig.CaptionImageBG)
                FindViewById<ImageView>(Resource.Id.btnMainImage).Visibility = ViewStates.Visible;

            btnBack.Text = UtilShared.ToUpper("Контакты", AppConfig.CaptionTextUpper);    
            lblEmptyList.Text = "Список контактов пуст";

            // Нажатие по кнопке "Назад"
            btnBack.Click += delegate
            {
                Finish();
            };

            // Нажатие по кнопке "Обновить"
            btnRefresh.Click += delegate
            {
                DownloadContactAsync();
            };

            DownloadContactAsync();
            self = this;
        }

        // Загрузка и обработка контактов
        private async Task DownloadContactAsync()
        {
            // Скрыть список контактов, показать анимацию загрузки
            StartRefreshAnimation();

            // The outer finally runs StopRefreshAnimation on every path, including the early
            // return when no list arrives.
            try
            {
                try
                {
                    contactList = await ApiOtherWorker.GetContactListAsync(AppSettings.CityId);
                }
                catch
                {
                    // Any failure of the request is treated as no answer. contactList becomes
                    // null, so the previous list is dropped and the empty-list label appears.
                    contactList = null;
                }

                if (contactList == null)
                    return;

                // The new adapter wraps the same list object that the click handler indexes, so
                // e.Position maps straight into contactList.
                lvContact.Adapter = new ContactListAdapter(this, contactList);

                // При клике по элементу списка
                lvContact.ItemClick -= listView_ItemClick;
                // Removing before adding keeps a single click handler across repeated refreshes.
                lvContact.ItemClick += listView_ItemClick;
            }
            finally
            {
                // Показать список контактов, скрыть анимацию загрузки
                StopRefreshAnimation();
            }
        }

        // Скрыть список контактов, показать анимацию загрузки
        private void StartRefreshAnimation()
        {
            lblEmptyList.Visibility = ViewStates.Gone;
            lvContact.Visibility = ViewStates.Gone;
            Overload.StartProgressBar(pbRefresh);
            // Refresh is hidden while loading, so it cannot start a second, overlapping download.
            btnRefresh.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Остановить анимацию загрузки, обновить список
        /// </summary>
        public void StopRefreshAnimation()
        {
            Overload.StopProgressBar(pbRefresh);
            btnRefresh.Visibility = ViewStates.Visible;
            // A null list and an empty list both count as empty: the list is hidden and the label
            // is shown.
            lvContact.Visibility = (contactList == null || contactList.Count == 0) ? ViewStates.Gone : ViewStates.Visible;
            lblEmptyList.Visibility = (contactList == null || contactList.Count == 0) ? ViewStates.Visible : ViewStates.Gone;
        }

        private async void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (clickItem)
                return;
            clickItem = true;

            try
            {
                var contact = contactList[e.Position];
                OpenContact(contact.Name, contact.Phone, contact.MapSearch);
            }
            finally
            {
                // The delay sits in finally, so the tap lock is released 1.5 seconds later even if
                // opening the contact throws.
                await Task.Delay(1500);
                clickItem = false;
            }
        }

        private void OpenContact(string name, string phone, string mapSearch)
        {
            // A contact with neither a phone nor a map query has nothing to offer, so no popup
            // appears.
            if (string.IsNullOrEmpty(phone) && string.IsNullOrEmpty(mapSearch))
                return;

            // Dialog
            FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
            PopupOpenContactDialog alertDialog = new PopupOpenContactDialog(name, "Открыть место на карте", "Осуществить вызов", "Отмена", mapSearch, phone);
            PopupOpenContactDialog.eOnMaps openMaps = () =>
            {
                try
                {
                    // Откроем отображение на карте
                    Util.OpenMapsApp(mapSearch, this);
                }
                catch
                {
                    Util.ToastShow("Не удается отобразить место на карте", ToastLength.Short, this);
                }

            };
            PopupOpenContactDialog.eOnPhone callPhone = () =>
            {
                try
                {
                    // Звонок
                    string call = string.Empty;
                    // Reduces the number to digits, keeping only a plus in first place, and a
                    // number starting with 7 gets a plus prepended. Examples: '7 (912) 345-67-89'
                    // becomes '+79123456789', '+7 912 345' becomes '+7912345', and '8-912' becomes
                    // '8912'.
                    if (phone[0] == '7')
                        call = "+";
                    for (int charCount = 0; charCount < phone.Length; charCount++)
                    {
                        if (charCount == 0 && phone[charCount] == '+')
                            call += phone[charCount].ToString();
                        else if (phone[charCount] >= '0' && phone[charCount] <= '9')
                            call += phone[charCount].ToString();
                    }
                    // The tel: URI is sent with ActionView to whatever app handles it. Any
                    // failure, including no app to handle it, ends in a short toast.
                    Android.Net.Uri number = Android.Net.Uri.Parse("tel:" + call);
                    Intent intent = new Intent(Intent.ActionView, number);
                    StartActivity(intent);
                }
                catch
                {
                    Util.ToastShow("Не удается вызвать номер", ToastLength.Short, this);
                }
            };
            alertDialog.OnMaps -= openMaps;
            alertDialog.OnMaps += openMaps;
            alertDialog.OnPhone -= callPhone;
            alertDialog.OnPhone += callPhone;

            alertDialog.Cancelable = false;
            alertDialog.Show(fragmentTransaction, "dialog fragment");
        }
    }
}
