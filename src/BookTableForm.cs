/*
 * A portrait activity where the user books a table. The form collects name, phone, place, date,
 * time, number of guests, table number and comment, and sends them through
 * ApiDeliveryWorker.BookTableAsync. OnCreate finds the views and attaches handlers, then
 * OnCreateView styles and prefills the form. It auto-selects the single bookable place if there is
 * one, fills in the saved owner name and phone, sets the date to today and the time to one hour
 * from now, and sets the guest count to one. Date and time are kept apart and combined only in
 * validation and in the request. A place picked in TerminalListForm comes back as JSON in
 * OnActivityResult.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Text;
using Newtonsoft.Json;
using System.Threading;

namespace LanviZa
{
    [Activity(Label = "Забронировать стол", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BookTableForm : Activity
    {
        TextView lblTitle = null;
        TextView lblTerminalCaption = null, lblTerminalName = null, lblTerminalDetail = null;
        TextView lblDateTimeCaption = null;
        TextView lblPersonCaption = null, lblPerson;
        TextView lblTableCaption = null;
        TextView lblCommentCaption = null;

        Button btnDate, btnTime, btnMinus, btnPlus, btnBook;
        RelativeLayout btnTerminal;
        ImageButton btnClose = null;

        EditText eName, ePhone;
        EditText eTable;
        EditText eComment;

        ScrollView svMain;

        RelativeLayout vBusy = null;
        ImageView pbBusy = null;

        ImageView imgTerminalSelect;

        /// <summary>
        /// Matched in OnActivityResult to recognise the result of the place list.
        /// </summary>
        const int REQUEST_CODE_TERMINALLISTFORM = 1;

        /// <summary>
        /// Set at the end of OnCreate and cleared only in CloseForm.
        /// </summary>
        public static BookTableForm self = null;

        DeliveryTerminal terminal = null;
        /// <summary>
        /// date holds just the day. time holds hour and minute on some day, and only those two
        /// fields are used.
        /// </summary>
        DateTime date;
        DateTime time;
        /// <summary>
        /// Starts at 0 and becomes 1 when OnCreateView calls btnPlus_Click.
        /// </summary>
        int person = 0;
        OrganizationInfo organization = null;

        /// <summary>
        /// Source for the booking request in flight. CloseFormRequestAbort sets it to null, so a
        /// response that arrives afterwards is dropped.
        /// </summary>
        CancellationTokenSource tokenBookTable = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.booktable_layout);

            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);
            svMain = FindViewById<ScrollView>(Resource.Id.svMain);
            eName = FindViewById<EditText>(Resource.Id.eName);
            ePhone = FindViewById<EditText>(Resource.Id.ePhone);
            lblTerminalCaption = FindViewById<TextView>(Resource.Id.lblTerminalCaption);
            btnTerminal = FindViewById<RelativeLayout>(Resource.Id.btnTerminal);
            lblTerminalName = FindViewById<TextView>(Resource.Id.lblTerminalName);
            lblTerminalDetail = FindViewById<TextView>(Resource.Id.lblTerminalDetail);
            imgTerminalSelect = FindViewById<ImageView>(Resource.Id.imgTerminalSelect);
            lblDateTimeCaption = FindViewById<TextView>(Resource.Id.lblDateTimeCaption);
            btnDate = FindViewById<Button>(Resource.Id.btnDate);
            btnTime = FindViewById<Button>(Resource.Id.btnTime);
            lblPersonCaption = FindViewById<TextView>(Resource.Id.lblPersonCaption);
            btnMinus = FindViewById<Button>(Resource.Id.btnMinus);
            lblPerson = FindViewById<TextView>(Resource.Id.lblPerson);
            btnPlus = FindViewById<Button>(Resource.Id.btnPlus);
            lblTableCaption = FindViewById<TextView>(Resource.Id.lblTableCaption);
            eTable = FindViewById<EditText>(Resource.Id.eTable);
            lblCommentCaption = FindViewById<TextView>(Resource.Id.lblCommentCaption);
            eComment = FindViewById<EditText>(Resource.Id.eComment);
            btnBook = FindViewById<Button>(Resource.Id.btnBook);
            vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);
            pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);

            btnClose.Click += (sender, e) => CloseForm();
            btnTerminal.Click += (sender, e) =>
            {
                // Выбор места бронирования
                Intent intent = new Intent(this, typeof(TerminalListForm));
                // These extras give the list form its caption and mark it as opened from booking.
                intent.PutExtra("paramCaption", "Где");
                intent.PutExtra("paramIsFromBookingForm", true);
                StartActivityForResult(intent, REQUEST_CODE_TERMINALLISTFORM);
            };
            btnDate.Click += btnDate_Click;
            btnTime.Click += btnTime_Click;
            btnMinus.Click += btnMinus_Click;
            btnPlus.Click += btnPlus_Click;
            btnBook.Click += btnBook_Click;

            // Runs after every view field is found, because it calls btnPlus_Click and
            // UpdateTerminal, which use those fields.
            OnCreateView();
            self = this;
        }

        void btnDate_Click(object sender, EventArgs e)
        {
            FragmentTransaction transaction = FragmentManager.BeginTransaction();
            // The dialog starts at the current date. Its clear action, bound to btnDate_Clear,
            // resets the date to today.
            PopupOrderDateDialog dlg = new PopupOrderDateDialog("Отмена", "Сейчас", date);
            dlg.OnOk -= btnDate_Change; dlg.OnOk += btnDate_Change;
            dlg.OnClear -= btnDate_Clear; dlg.OnClear += btnDate_Clear;
            // Sets the dialog's lower bound to the current moment.
            dlg.MinDate = DateTime.Now;
            dlg.Show(transaction, "");
        }

        void btnTime_Click(object sender, EventArgs e)
        {
            FragmentTransaction transaction = FragmentManager.BeginTransaction();
            PopupOrderTimeDialog dlg = new PopupOrderTimeDialog("Отмена", "Сейчас", time);
            dlg.OnOk -= btnTime_Change; dlg.OnOk += btnTime_Change;
            dlg.OnClear -= btnTime_Clear; dlg.OnClear += btnTime_Clear;
            dlg.Show(transaction, "");
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only an Ok result from the place list is handled. An empty string deserializes to
            // null, and UpdateTerminal ignores null. Malformed JSON throws, the empty catch
            // swallows it, and the earlier place stays selected.
            if (resultCode == Result.Ok && requestCode == REQUEST_CODE_TERMINALLISTFORM)
            {
                var paramTerminal = data.GetStringExtra("paramTerminal") ?? string.Empty;
                try
                {
                    UpdateTerminal(JsonConvert.DeserializeObject<DeliveryTerminal>(paramTerminal));
                }
                catch
                {
                }
            }
        }

        void ShowBusy()
        {
            vBusy.SetVisible(true, true);
            pbBusy.StartProgressBar();
        }

        void HideBusy()
        {
            pbBusy.StopProgressBar();
            vBusy.SetHidden(true);
        }

        /// <summary>
        /// Clears the static self before finishing, then plays the slide-down exit.
        /// </summary>
        public void CloseForm()
        {
            self = null;
            Finish();
            OverridePendingTransition(0, Resource.Animation.slide_down);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            OverridePendingTransition(0, Resource.Animation.slide_down);
        }

        void OnCreateView()
        {
            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, lblTitle);
            Util.SetTextFont(AppConfig.FieldCaptionTextFontSize, AppConfig.FieldCaptionTextBold,
                lblTerminalCaption, lblDateTimeCaption, lblPersonCaption, lblTableCaption, lblCommentCaption);
            Util.SetTextFont(AppConfig.FontSizeSmall, lblTerminalName, btnTime, btnDate, btnBook);
            Util.SetTextFont(AppConfig.FontSizeListItemDesc, lblTerminalDetail);
            Util.SetTextFont(AppConfig.FontSizeMedium, eName, ePhone, eTable, eComment, lblPerson);

            lblTitle.SetText(UtilShared.ToUpper("Забронировать стол", AppConfig.CaptionTextUpper));
            eName.SetHint("Имя*");
            ePhone.SetHint("+7***********");

            lblTerminalCaption.SetText(UtilShared.ToUpper("Где", AppConfig.FieldCaptionTextUpper));
            lblTerminalName.SetText("Место не выбрано");
            lblTerminalDetail.SetText("Нажмите для выбора места");

            lblDateTimeCaption.SetText(UtilShared.ToUpper("Когда", AppConfig.FieldCaptionTextUpper));
            btnDate.SetText("Сегодня");

            lblPersonCaption.SetText(UtilShared.ToUpper("Сколько вас", AppConfig.FieldCaptionTextUpper));

            lblTableCaption.SetText(UtilShared.ToUpper("№ стола", AppConfig.FieldCaptionTextUpper));
            eTable.SetHint("№ стола");

            lblCommentCaption.SetText(UtilShared.ToUpper("Комментарий", AppConfig.FieldCaptionTextUpper));

            btnBook.SetText("Забронировать".ToUpper());

            // Only places not marked as booking-prohibited count. With exactly one, it is chosen
            // and the picker is locked, with its hint and arrow hidden. With none or several, the
            // user must pick a place. A null list from the helper is skipped.
            var terminalList = DatabaseHelper.GetTerminalList(AppSettings.Region)?.Where(t => !t.IsBookProhibited)?.ToList();
            if (terminalList != null && terminalList.Count == 1)
            {
                UpdateTerminal(terminalList.First());

                lblTerminalDetail.SetHidden(true);
                imgTerminalSelect.SetHidden(true);
                btnTerminal.SetEnabled(false);
            }

            if (UtilShared.IsNotNull(AppSettings.OwnerName))
            {
                eName.SetText(AppSettings.OwnerName);
            }

            if (UtilShared.IsNotNull(AppSettings.OwnerPhone))
            {
                ePhone.SetText(AppSettings.OwnerPhone);
            }
            else
            {
                // Without a saved phone, the field starts with the country prefix matching its
                // hint.
                ePhone.SetText("+7");
            }

            // Fills in the defaults. btnPlus_Click raises the count from 0 to 1 only if the plus
            // button starts enabled, and then disables minus.
            btnDate_Clear();
            btnTime_Clear();
            btnPlus_Click(btnPlus, null);
        }

        void UpdateTerminal(DeliveryTerminal term)
        {
            if (term == null) { return; }

            terminal = term;

            // Shows the address, or the name when there is no address.
            lblTerminalName.SetText(UtilShared.IsNull(term.Address) ? term.Name ?? term.Name ?? string.Empty : term.Address);
            lblTerminalName.SetTextColor(AppColor.FormText);
            Util.SetTextColor(term == null ? AppColor.WarningText : AppColor.FormText, lblTerminalName);
        }

        void btnDate_Clear()
        {
            date = DateTime.Now.Date;
            btnDate.SetText($"{"Сегодня"} ({date.ToString("dd.MM")})");
        }

        void btnTime_Clear()
        {
            // For example, 18:40 now gives 19:40.
            time = DateTime.Now.AddHours(1);
            btnTime.SetText(time.ToString("HH:mm"));
        }

        void btnDate_Change(DateTime newDate)
        {
            date = newDate.Date;
            if (date == DateTime.Now.Date)
            {
                btnDate.SetText($"{"Сегодня"} ({date.ToString("dd.MM")})");
            }
            else
            {
                btnDate.SetText(date.ToString("dd.MM"));
            }
        }

        void btnTime_Change(DateTime newDate)
        {
            // Only the hour and minute of the pick are kept, placed on today. The day comes from
            // the separate date field.
            time = DateTime.Now.Date.AddHours(newDate.Hour).AddMinutes(newDate.Minute);
            btnTime.SetText(time.ToString("HH:mm"));
        }

        void btnMinus_Click(object sender, EventArgs e)
        {
            // The IsEnabled guard matters because OnCreateView calls these handlers directly. The
            // count stays between 1 and 30.
            if (btnMinus.IsEnabled())
            {
                person--;
                lblPerson.SetText(person.ToString());
                btnMinus.SetEnabled(person > 1);
                btnPlus.SetEnabled(person < 30);
            }
        }

        void btnPlus_Click(object sender, EventArgs e)
        {
            if (btnPlus.IsEnabled())
            {
                person++;
                // For example, 29 becomes 30 here, and plus is then disabled until minus is
                // pressed.
                lblPerson.SetText(person.ToString());
                btnMinus.SetEnabled(person > 1);
                btnPlus.SetEnabled(person < 30);
            }
        }

        /// <summary>
        /// Checks run in this order: connection, name, phone, place, time not in the past. The
        /// first failure shows a toast, focuses its field if there is one, and returns false.
        /// </summary>
        bool CheckForm()
        {
            if (!this.IsOnline())
            {
                "Отсутствует подключение".ToastShow(0, this);
                return false;
            }

            if (string.IsNullOrEmpty(eName.Text))
            {
                "Необходимо ввести имя получателя".ToastShow(0, this);
                eName.SetFocus();

                return false;
            }

            if (string.IsNullOrEmpty(ePhone.Text))
            {
                "Необходимо ввести телефон получателя".ToastShow(0, this);
                ePhone.SetFocus();

                return false;
            }

            if (terminal == null)
            {
                "Необходимо выбрать ресторан".ToastShow(0, this);

                return false;
            }

            // The day plus hour plus minute is compared with now. For example, today with 12:30
            // chosen at 13:00 is rejected.
            var date = this.date.Date.AddHours(time.Hour);
            if (date.AddMinutes(time.Minute) < DateTime.Now)
            {
                "Указано некорректное время".ToastShow(0, this);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the form and shows the busy overlay, then cancels any earlier request before
        /// starting a new one. Any exception from the request becomes a null response. The finally
        /// block hides the overlay on every path, including the early return.
        /// </summary>
        async void btnBook_Click(object sender, EventArgs e)
        {
            if (CheckForm() == false) { return; }

            ShowBusy();
            try
            {
                this.HideKeyboard();

                tokenBookTable?.Cancel();
                tokenBookTable = null;

                tokenBookTable = new CancellationTokenSource();
                ApiDeliveryWorker.DeliveryResponse response;
                try
                {
                    response = await ApiDeliveryWorker.BookTableAsync(eName.Text, ePhone.Text, terminal.Id, 
                        date.Date.AddHours(time.Hour).AddMinutes(time.Minute), person, eTable.Text, eComment.Text, tokenBookTable.Token);
                }
                catch
                {
                    response = null;
                }

                // A null source here means CloseFormRequestAbort ran while the request was
                // awaited, so no dialog is shown.
                var token = tokenBookTable;
                if (token == null) { return; }

                if (response == null || response.ErrorCode == ApiDeliveryWorker.ErrorCode.Error)
                {
                    // A null response or an error code counts as failure. The second button offers
                    // a call only when the place or the organization has a phone, and it is wired
                    // to OpenPhoneList.
                    var dialog = new PopupSimpleDialog("Забронировать стол", response?.DisplayMessage ?? "Не удалось забронировать стол. Попробуйте повторить позднее",
                        "OK", (terminal.PhoneList != null || AppSettings.OrganizationPhone.IsNotNull()) ? "Позвонить" : null);
                    dialog.CancelClick -= OpenPhoneList; dialog.CancelClick += OpenPhoneList;
                    dialog.Show(this);
                }
                else
                {
                    var dialog = new PopupSimpleDialog("Забронировать стол", response?.DisplayMessage ?? "Спасибо! Ваша заявка на бронь стола принята",
                    "OK", null);
                    // On success, OK cancels the token and closes the form.
                    dialog.OkClick -= CloseFormRequestAbort; dialog.OkClick += CloseFormRequestAbort;
                    dialog.Show(this);
                }
            }
            finally
            {
                HideBusy();
            }
        }

        void CloseFormRequestAbort()
        {
            tokenBookTable?.Cancel();
            tokenBookTable = null;
            CloseForm();
        }

        void OpenPhoneList()
        {
            // The place's phones take priority. Otherwise the organization is loaded once, cached
            // in the field, and its phones are passed, possibly as null if the organization is
            // null.
            if (terminal.PhoneList == null)
            {
                if (organization == null)
                {
                    organization = DatabaseHelper.GetOrganization();
                }
                Util.OpenPhoneList(organization?.PhoneList, organization?.PhoneOriginalList, this);
            }
            else
            {
                Util.OpenPhoneList(terminal.PhoneList, terminal.PhoneList, this);
            }
        }
    }
}
