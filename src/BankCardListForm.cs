/*
 * Shows the user's saved bank cards and lets them pick a default card. When opened with
 * "paramIsSelectable", it instead returns a chosen card to the caller. It also starts linking a
 * new card through an online payment. OnCreate finds the views, wires the buttons and calls
 * OnCreateActivity, which sets captions and the linking amount and then calls LoadBankCardList;
 * that method sorts the shared bankCardList, repairs the default flag and hands the list to
 * SetAdapter. Taps, removals and dialog confirmations change bankCardList or settings and then
 * call LoadBankCardList again. A new card is added by building a one-item order in
 * ShowOnlinePayForm and reading the payment form's answer in OnActivityResult.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace LanviZa
{
    [Android.App.Activity(ScreenOrientation = ScreenOrientation.Portrait, Label = "Уведомления")]
    public class BankCardListForm : Android.App.Activity
    {
        #region Field ...

        /// <summary>
        /// Static handle to the live instance, set at the end of OnCreate and cleared in CloseForm.
        /// </summary>
        public static BankCardListForm self;

        private ConfigExternal configExternal;

        private List<BankCard> bankCardList;
        /// <summary>
        /// True when the caller asked to pick a card: taps then return the card instead of changing
        /// the default, and the add button returns a null card instead of starting a payment.
        /// </summary>
        private bool isSelectable;
        /// <summary>
        /// Set after a card is deleted; in selectable mode the back button then reports a Canceled
        /// result through OnUpdateEvent rather than just closing.
        /// </summary>
        private bool isChangeCardList = false;

        /// <summary>
        /// Amount charged to link a card, shown in the confirmation text and used as both the price
        /// and the sum of the single basket line.
        /// </summary>
        private decimal minSumTransaction;

        private Button btnBack;
        private Button btnAddCard;
        private ListView lvBankCard;
        private TextView lblEmptyList;

        /// <summary>
        /// The parent activity when the form is hosted inside an activity group, otherwise this
        /// activity; dialogs, the adapter and the payment form are opened against it.
        /// </summary>
        private Android.App.Activity context;

        /// <summary>
        /// Request code passed to OnlinePayForm.Show and matched in OnActivityResult to recognise
        /// the payment result.
        /// </summary>
        private const int REQUESTCODE_ONLINE_PAY = 3;

        #endregion

        #region CallProc ...

        private void OnCreateActivity()
        {
            configExternal = AppConfig.External;

            //---
            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, btnBack);
            Util.SetTextFont(AppConfig.FontSizeButtonListCell, btnAddCard);
            Util.SetTextFont(AppConfig.FontSizeMedium, lblEmptyList);

            btnBack.SetText(UtilShared.ToUpper("Мои карты", AppConfig.CaptionTextUpper));
            btnBack.SetTextColor(AppColor.CaptionText);

            btnAddCard.SetText("Добавить карту".ToUpper());
            lblEmptyList.SetText("Список карт пуст");

            var sValue = "1".Replace(",", ".");
            // Parsing with the invariant culture keeps the result independent of the device
            // locale: "1" becomes 1m, which then feeds the linking dialog and the order.
            minSumTransaction = decimal.Parse(sValue, CultureInfo.InvariantCulture);

            //---
            LoadBankCardList();
        }

        private void LoadBankCardList(bool isReload = false)
        {
            // Settings are read only on the first call or when isReload is set; other calls reuse
            // the in-memory list, which callers such as RemoveCard have already changed.
            if (bankCardList == null | isReload)
            {
                bankCardList = AppSettings.GetBankCardList(configExternal.OnlinePayType) ?? new List<BankCard>();
            }

            if (bankCardList?.Any() == true)
            {
                // The comparer swaps x and y, so the newest card comes first; given cards dated 1
                // March and 5 March, the 5 March card ends up at index 0.
                bankCardList.Sort((x, y) => y.Date.CompareTo(x.Date)); // -- по убыванию даты

                var defaultId = AppSettings.GetBankCardDefault(); // -- обновляем поле IsDefault
                if (defaultId != null)
                {
                    // Each card's flag is recomputed from the stored id; if that id matches no
                    // card in the list, every flag ends up false.
                    bankCardList.ForEach(x => x.IsDefault = x.Id == defaultId);
                }

                if (!bankCardList.Any(x => x.IsDefault)) // -- Если нет записи с дефолтом, то устанавливаем на первую запись
                {
                    // The newest card then becomes the default both in memory and in settings, so
                    // a non-empty list always leaves this block with a default card.
                    bankCardList.First().IsDefault = true;
                    AppSettings.SetBankCardDefault(bankCardList.First().Id);
                }
            }
            // Passing isReload through makes SetAdapter build a new adapter around the freshly
            // loaded list instead of only refreshing the old one.
            SetAdapter(isReload);

            // The empty-list label is shown only when there are no cards, the opposite of the list
            // view's visibility set in SetAdapter.
            lblEmptyList.SetVisible(!(bankCardList?.Any() == true), true);
        }

        /// <summary>
        /// Called by the adapter with a card id; an id not found in the current list is ignored.
        /// </summary>
        private void OnItemClick(Guid id)
        {
            var item = bankCardList?.Find(x => x.Id == id);
            if (item == null)
            {
                return;
            }

            if (!isSelectable)
            {
                SetDefaultCard(item);
            }
            else
            {
                OnSelectEvent(item);
            }
        }

        private void SetDefaultCard(BankCard item)
        {
            // Tapping the card that is already the default does nothing, so no dialog appears.
            if (!isSelectable && item.IsDefault)
            {
                return;
            }

            var dialog = new PopupSimpleDialog($"{"Карта"} {item.Pan}", "Выбрать карту по умолчанию?", "OK", "Отмена", null);
            dialog.OkClick += () =>
            {
                // Only the stored default id changes here; the non-reload LoadBankCardList then
                // recomputes every card's flag from it and refreshes the adapter.
                AppSettings.SetBankCardDefault(item.Id);
                LoadBankCardList();
            };
            dialog.Show(context);
        }

        private void AddCard(object sender, EventArgs e)
        {
            if (!isSelectable)
            {
                // Before linking, the user must confirm a charge of minSumTransaction; only OK
                // goes on to ShowOnlinePayForm. In selectable mode the caller instead gets an Ok
                // result with a serialized null card.
                var dialog = new PopupSimpleDialog("Привязка карты", UtilShared.ToFormat("Со счёта будет списана сумма в размере {0}. Мы автоматически вернём списанную сумму после привязки карты.", UtilShared.ToCurrencyShortStr(minSumTransaction, true)), "OK", "Отмена", null);
                dialog.OkClick += () =>
                {
                    ShowOnlinePayForm();
                };
                dialog.Show(context);
            }
            else
            {
                OnSelectEvent(null);
            }
        }

        private void RemoveCard(Guid id)
        {
            var item = bankCardList?.Find(x => x.Id == id);
            if (item == null)
            {
                return;
            }

            var dialog = new PopupSimpleDialog($"{"Карта"} {item.Pan}", "Вы уверены что хотите удалить карту?", "OK", "Отмена", null);
            dialog.OkClick += () =>
            {
                // The card leaves both settings and the in-memory list. The non-reload
                // LoadBankCardList then re-sorts the shortened list and marks the newest remaining
                // card as default if none matches the stored id.
                AppSettings.RemoveBankCard(id);
                bankCardList.RemoveAll(x => x.Id == id);
                LoadBankCardList();
                isChangeCardList = true;
            };
            dialog.Show(context);
        }

        private void ShowOnlinePayForm()
        {
            // The button stays disabled while the order is prepared, so repeated taps cannot start
            // a second linking; both the early return and ShowOnlinePayFormCall re-enable it.
            btnAddCard.SetEnabled(false);

            var terminalList = DatabaseHelper.GetTerminalList(AppSettings.Region);
            // Uses the first terminal of the region whose payment types are null or include the
            // online pay code; with no match the terminal stays null and is passed on as is.
            var terminal = terminalList?
                .Where(t => t.PaymentTypeList == null || t.PaymentTypeList.Any(p => p == configExternal.OnlinePayTypeCode)) // онлайн оплата по терминалам
                .FirstOrDefault();

            OrderRequest orderRequest = null;
            try
            {
                // The order holds one line of a generated product priced at minSumTransaction and
                // is tagged RequestSourceEnum.AddBankCard, so the charge equals the amount shown
                // in the confirmation dialog.
                var helper = new CreateOrderHelper
                {
                    Phone = AppSettings.OwnerPhone,
                    Name = AppSettings.OwnerName,
                    DeliveryDate = DateTime.Now,
                    PaymentTypeCode = configExternal.OnlinePayTypeCode,
                    PaymentTypeName = configExternal.OnlinePayTypeCode,

                    BasketList = new List<Basket>()
                    {
                        new Basket
                        {
                            Product = new Product { Id = Guid.NewGuid(), Name = "Привязка карты", Price = minSumTransaction },
                            Count = 1,
                            Sum = minSumTransaction
                        }
                    },
                    RequestSource = RequestSourceEnum.AddBankCard,
                    Terminal = terminal
                };

                orderRequest = helper.PrepareOrderRequest();
            }
            catch (Exception ex)
            {
                // A failure while preparing is shown to the user and leaves orderRequest null,
                // which the check below turns into an early return.
                Util.ShowPopupDialog(this, "Мои карты", ex.Message, false);
            }

            if (orderRequest == null)
            {
                btnAddCard.SetEnabled(true);
                return;
            }

            // Each linking attempt gets a fresh external id.
            orderRequest.Order.ExternalId = Guid.NewGuid();
            ShowOnlinePayFormCall(orderRequest);
        }

        #endregion

        #region SimpleEventHandler ...

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.FormBankCardList);

            context = Parent ?? this;
            Util.UtilContext = context;

            // Inside a parent, the tab host activity colours the status bar. Standalone, the form
            // sets the light status and navigation bar flags itself when those bar colours are
            // light, then applies the colours.
            if (Parent != null)
            {
                Overload.TabHostActivity(this)?.SetStatusBarColor(AppColor.StatusBarBG, true);
            }
            else
            {
                if (Util.IsLight(AppColor.StatusBarBG))
                {
                    int uiOptions = (int)Window.DecorView.SystemUiVisibility;
                    uiOptions |= 8192; // (int)SystemUiFlags.LightStatusBar
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
                }

#pragma warning disable CS0618
                if ((int)Build.VERSION.SdkInt >= 27) // Android 8.1 (API level 27)
                {
                    if (Util.IsLight(AppColor.ListItemBottomPanelBG))
                    {
                        int uiNavOptions = (int)Window.DecorView.SystemUiVisibility;
                        uiNavOptions |= 16; // (int)SystemUiFlags.LightNavigationBar;
                        Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiNavOptions;
                    }
                }
#pragma warning restore CS0618

                Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
                Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);
            }

            //---
            isSelectable = Intent.GetBooleanExtra("paramIsSelectable", false);

            //---
            btnBack = FindViewById<Button>(Resource.Id.btnBack);
            btnAddCard = FindViewById<Button>(Resource.Id.btnAddCard);
            lvBankCard = FindViewById<ListView>(Resource.Id.lvBankCard);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);

            //---
            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);

            // In selectable mode after a deletion, the caller is told through a Canceled result;
            // otherwise back simply closes the form.
            btnBack.Click += (object sender, EventArgs b) =>
            {
                if (isSelectable && isChangeCardList)
                {
                    OnUpdateEvent();
                }
                else
                {
                    CloseForm();
                }
            };

            btnAddCard.Click += AddCard;

            //---
            var notificationHeight = context?.Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;
            lvBankCard.SetPadding(lvBankCard.Left, lvBankCard.Top, lvBankCard.Right, lvBankCard.Bottom + notificationHeight); //для того, что бы на последний элемент можно было кликать, когда открыта панель действий

            // Must run after the views are found, since OnCreateActivity styles them and fills the
            // list.
            OnCreateActivity();

            //---
            self = this;
        }

        private void SetAdapter(bool isReload)
        {
            // A new adapter is created on first load and on reload, because reload points
            // bankCardList at a new list; otherwise the existing adapter is only told the data
            // changed.
            if (lvBankCard.Adapter == null | isReload)
            {
                var menuAdapter = new BankCardListAdapter(context, bankCardList);
                menuAdapter.OnItemClick += OnItemClick;
                menuAdapter.OnRemoveClick += RemoveCard;
                lvBankCard.Adapter = menuAdapter;
            }
            else
            {
                (lvBankCard.Adapter as BankCardListAdapter).NotifyDataSetChanged();
            }

            lvBankCard.SetVisible(bankCardList?.Any() == true, true);
        }

        private void OnUpdateEvent()
        {
            var intent = new Intent();
            SetResult(Android.App.Result.Canceled, intent);
            CloseForm();
        }

        private void OnSelectEvent(BankCard bankCard)
        {
            var intent = new Intent();
            // The chosen card, or null when adding is requested in selectable mode, goes back
            // serialized under "paramBankCard" with an Ok result.
            intent.PutExtra("paramBankCard", UtilShared.Serialized(bankCard));
            SetResult(Android.App.Result.Ok, intent);
            CloseForm();
        }

        public void CloseForm()
        {
            self = null;

            // A hosted form asks its MenuActivityGroup to go back instead of finishing itself.
            if (Parent != null)
            {
                (Parent as MenuActivityGroup)?.OnBackPressed();
            }
            else
            {
                Finish();
            }
            this.OverridePendingTransition(0, Resource.Animation.Slide_Close);
        }

        public override void OnBackPressed()
        {
            CloseForm();
            this.OverridePendingTransition(0, Resource.Animation.Slide_Close);
        }

        /// <summary>
        /// The pay form is opened and the add button is re-enabled 300 ms later, without waiting
        /// for the payment result.
        /// </summary>
        private async void ShowOnlinePayFormCall(OrderRequest orderRequest)
        {
            OnlinePayForm.Show(context, REQUESTCODE_ONLINE_PAY, orderRequest, true, null, OnlinePaySubtypeEnum.BankCard, null, null, false);
            await Task.Delay(300);
            btnAddCard.SetEnabled(true);
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Results are handled only for the payment request code and only when data is present;
            // any other result just re-enables the button.
            if (data != null && requestCode == REQUESTCODE_ONLINE_PAY) // -- Оплата
            {
                if (resultCode == Android.App.Result.Ok)
                {
                    // Reload re-reads the cards from settings so the newly linked card appears,
                    // and the adapter is rebuilt.
                    LoadBankCardList(true);
                    ShowResultDialog("Карта успешно добавлена", false);
                }
                else
                {
                    // On failure, the payment form's message and its flag for whether to offer a
                    // call are forwarded to the popup.
                    var message = data.GetStringExtra("paramMessage");
                    var isCall = data.GetBooleanExtra("paramIsCall", false);

                    ShowResultDialog(message, isCall);
                }
            }

            btnAddCard.SetEnabled(true);
        }

        private void ShowResultDialog(string message, bool isCall)
        {
            Util.ShowPopupDialog(context, "Привязка карты", message, isCall);
        }

        #endregion
    }
}
