/*
 * Shows the customer's bonus account: rank and percent, a description, a link to the bonus terms
 * and, unless AppConfig.External.BonusHistoryDisable is set, a list of bonus transactions for a
 * selectable number of months. OnCreate binds views and handlers, then OnCreateView fills in the
 * texts and starts the first load for the default one-month period. Each load goes through
 * LoadTransactionList, which shows a spinner, fetches the list from ApiDeliveryWorker.Bonus, marks
 * per-wallet totals on the rows and hands them to BonusTransactionListAdapter. Choosing another
 * period in the popup menu replaces the period and reloads.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Net;
using Static = Android.Provider.Settings;

namespace LanviZa
{
    [Activity(Label = "Бонусы", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class BonusInfoForm : Activity
    {
        /// <summary>
        /// The values are month counts: they are cast to int both to move the start date back and
        /// to build the button caption.
        /// </summary>
        private enum PeriodEnumType
        { 
            Month1 = 1, 
            Month3 = 3, 
            Month6 = 6, 
            Month12 = 12 
        }
        private TextView lblTitle;
        private LinearLayout vBottomLayout;
        private ToggleButton rbTransaction;
        private ToggleButton rbInfo;
        private RelativeLayout vTransaction;
        private ScrollView vBonusInfo;
        private LinearLayout vLink;
        private TextView lblTransactionPeriodTitle;
        private TextView lblEmptyTransactionList;
        private Button btnTransactionPeriod;
        private ImageView pbTransactionRefresh;
        private ListView lvTransaction;
        private TextView lblSum;
        private TextView lblRankName;
        private TextView lblRankDescription;
        private TextView lblBonusDescription;
        private TextView btnBonusUrl;
        private LinearLayout vRank;

        /// <summary>
        /// Static reference to a form instance; both ways of closing the form set it to null.
        /// </summary>
        public static BonusInfoForm self;

        /// <summary>
        /// periodList and periodStrList are parallel. The index picked in the period dialog is
        /// looked up in periodList, so both lists must keep the same order and length.
        /// </summary>
        List<PeriodEnumType> periodList;
        List<string> periodStrList;

        /// <summary>
        /// The default range is one month; only alb changes it.
        /// </summary>
        PeriodEnumType period = PeriodEnumType.Month1;

        public BonusInfoForm()
        {
            periodList = new List<PeriodEnumType>();

            periodList.Add(PeriodEnumType.Month1);
            periodList.Add(PeriodEnumType.Month3);
            periodList.Add(PeriodEnumType.Month6);
            periodList.Add(PeriodEnumType.Month12);

            periodStrList = new List<string>();
            periodStrList.Add(string.Format("{0} {1}", 1, "мес"));
            periodStrList.Add(string.Format("{0} {1}", 3, "мес"));
            periodStrList.Add(string.Format("{0} {1}", 6, "мес"));
            periodStrList.Add(string.Format("{0} {1}", 12, "мес"));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.bonusinfo);

            // When the status bar background is light, the light-status-bar flag is OR-ed into the
            // existing flags so the system icons turn dark. The same is done for the navigation
            // bar on API 27 and above.
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                int flags = (int)this.Window.DecorView.SystemUiVisibility;
                flags |= (int)SystemUiFlags.LightStatusBar;
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }
            if ((int)Build.VERSION.SdkInt >= 27 && Util.IsLight(AppColor.ListItemBottomPanelBG))
            {
                int flags = (int)this.Window.DecorView.SystemUiVisibility;
                flags |= (int)SystemUiFlags.LightNavigationBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }

            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);
            Util.UtilContext = this;

            View btnClose = (View)FindViewById<ImageButton>(Resource.Id.btnClose);
            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);

            vBottomLayout = FindViewById<LinearLayout>(Resource.Id.vBottomLayout);
            rbTransaction = FindViewById<ToggleButton>(Resource.Id.rbTransaction);
            rbInfo = FindViewById<ToggleButton>(Resource.Id.rbInfo);

            vTransaction = FindViewById<RelativeLayout>(Resource.Id.vTransaction);
            vLink = FindViewById<LinearLayout>(Resource.Id.vLink);
            lblTransactionPeriodTitle = FindViewById<TextView>(Resource.Id.lblTransactionPeriodTitle);
            btnTransactionPeriod = FindViewById<Button>(Resource.Id.btnTransactionPeriod);
            lblEmptyTransactionList = FindViewById<TextView>(Resource.Id.lblEmptyTransactionList);
            pbTransactionRefresh = FindViewById<ImageView>(Resource.Id.pbTransactionRefresh);
            lvTransaction = FindViewById<ListView>(Resource.Id.lvTransaction);

            vBonusInfo = FindViewById<ScrollView>(Resource.Id.vBonusInfo);

            lblSum = FindViewById<TextView>(Resource.Id.lblSum);
            btnBonusUrl = FindViewById<TextView>(Resource.Id.btnBonusUrl);
            vRank = FindViewById<LinearLayout>(Resource.Id.vRank);
            lblRankName = FindViewById<TextView>(Resource.Id.lblRankName);
            lblRankDescription = FindViewById<TextView>(Resource.Id.lblRankDescription);
            lblBonusDescription = FindViewById<TextView>(Resource.Id.lblBonusDescription);

            Overload.SetColor(pbTransactionRefresh, AppColor.FormTextListView);

            // Removing each handler before adding it keeps at most one copy attached.
            btnClose.Click -= new EventHandler(btnClose_Click);
            btnClose.Click += new EventHandler(btnClose_Click);

            if (!AppConfig.External.BonusHistoryDisable)
            {
                Overload.SetText(rbTransaction, "Операции");
                Overload.SetText(rbInfo, "Информация");

                rbTransaction.Click -= new EventHandler(rbTransaction_Click);
                rbTransaction.Click += new EventHandler(rbTransaction_Click);

                rbInfo.Click -= new EventHandler(rbInfo_Click);
                rbInfo.Click += new EventHandler(rbInfo_Click);

                Util.SetTextFont(new TextView[] { rbTransaction, rbInfo });

                Overload.SetVisible(vBottomLayout, true);
                Overload.SetVisible(vTransaction, true);

                btnTransactionPeriod.Click -= new EventHandler(btnTransactionPeriod_Click);
                btnTransactionPeriod.Click += new EventHandler(btnTransactionPeriod_Click);

                // Selects the Operations tab at start, which shows vTransaction and hides
                // vBonusInfo.
                rbTransaction_Click(rbTransaction, null);
            }
            else
            {
                // With history disabled the tab bar and the transaction panel stay hidden, and
                // OnCreateView skips the load as well.
                Overload.SetHidden(vBottomLayout);
                Overload.SetHidden(vTransaction);
            }

            vLink.Click -= new EventHandler(btnBonusUrl_Click);
            vLink.Click += new EventHandler(btnBonusUrl_Click);

            // Opens the URL stored as the identity of btnBonusUrl through a view intent. If
            // starting it throws, a short toast is shown instead of crashing.
            void btnBonusUrl_Click(object sender, EventArgs e)
            {
                try
                {
                    Intent browserIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(Overload.GetIdentity(btnBonusUrl)));
                    StartActivity(browserIntent);
                }
                catch
                {
                    Util.ToastShow("Не удается открыть ссылку", ToastLength.Short, this);
                }
            }

            // загрузка информации о бонусах
            OnCreateView();

            void btnClose_Click(object sender, EventArgs e)
            {
                CloseForm();
            }
        }

        private void rbTransaction_Click(object sender, EventArgs e)
        {
            // The tabs are exclusive: rbInfo is always set to the opposite of rbTransaction, and
            // vBonusInfo to the opposite of vTransaction's visibility.
            rbTransaction.Checked = true;
            rbInfo.Checked = !rbTransaction.Checked;
            Util.SetTextFont(true, new TextView[] { rbTransaction });
            Util.SetTextFont(false, new TextView[] { rbInfo });

            Overload.SetVisible(vTransaction, true);
            Overload.SetVisible(vBonusInfo, !Overload.IsVisible(vTransaction));
        }

        private void rbInfo_Click(object sender, EventArgs e)
        {
            rbTransaction.Checked = false;
            rbInfo.Checked = !rbTransaction.Checked;
            Util.SetTextFont(false, new TextView[] { rbTransaction });
            Util.SetTextFont(true, new TextView[] { rbInfo });

            Overload.SetHidden(vTransaction);
            Overload.SetVisible(vBonusInfo, !Overload.IsVisible(vTransaction));
        }

        private void SetTransactionSource(List<BonusTransaction> transactionList)
        {
            // A null list clears the adapter; an empty list still gets an adapter, with no rows.
            if (transactionList != null)
                lvTransaction.Adapter = new BonusTransactionListAdapter(this, transactionList);
            else
                lvTransaction.Adapter = null;
        }

        private void ShowBusyTransaction()
        {                   
            Overload.StartProgressBar(pbTransactionRefresh);

            // During a load the old rows and the empty-list label are hidden, so neither stale
            // data nor the empty message shows under the spinner.
            lvTransaction.Adapter = null;
            Overload.SetHidden(lvTransaction);
            Overload.SetHidden(lblEmptyTransactionList);
        }

        private void HideBusyTransaction()
        {
            Overload.StopProgressBar(pbTransactionRefresh);

            // Only the list is restored here; LoadTransactionList decides afterwards whether the
            // empty label shows.
            Overload.SetVisible(lvTransaction, true);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();

            // self is cleared after the base handling, and the exit animation slides the form out
            // to the right.
            self = null;
            OverridePendingTransition(0, Resource.Animation.form_hide_to_right);
        }

        private void CloseForm()
        {
            self = null;
            Finish();
            OverridePendingTransition(0, Resource.Animation.form_hide_to_right);
        }

        // ---------------------------------------------------------------------------------
        private async void OnCreateView()
        {
            // Called from OnCreate after the handlers are set. Being async void, it can let
            // OnCreate return while the first transaction load is still awaiting.
            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, new TextView[] { lblTitle });
            Util.SetTextFontBold(AppConfig.FontSizeLarge, new TextView[] { lblTransactionPeriodTitle, btnTransactionPeriod });
            Util.SetTextFont(AppConfig.FontSizeMedium, new TextView[] { lblEmptyTransactionList });
            Util.SetTextFontBold(AppConfig.FontSizeMedium, new TextView[] { btnBonusUrl, lblRankName });
            Util.SetTextFont(AppConfig.FontSizeMedium, new TextView[] { lblRankDescription, lblBonusDescription });
            Util.SetTextFont(AppConfig.FontSizeMedium, new TextView[] { lblRankDescription });

            Overload.SetText(lblTitle, UtilShared.ToUpper("Бонусы", AppConfig.CaptionTextUpper));
            Overload.SetText(lblTransactionPeriodTitle, string.Format("{0} ", "Операции за"));
            Overload.SetText(lblEmptyTransactionList, "Список операций пуст"); 

            Overload.SetText(btnBonusUrl, "Условия бонусной системы");
            Overload.SetIdentity(btnBonusUrl, AppConfig.External.BonusInfoUrl);

            // The rank label adds the percent only when it is positive: name "Gold" with percent 5
            // gives "Gold - 5%", and with percent 0 just "Gold".
            string rankStr = AppSettings.BonusSystem.BonusRankName;
            if (AppSettings.BonusSystem.BonusRankPercent > 0)
                rankStr += string.Format(" - {0}%", AppSettings.BonusSystem.BonusRankPercent);

            Overload.SetText(lblRankName, rankStr);
            Overload.SetText(lblRankDescription, "Процент бонусов, который Вы получаете с каждого заказа");
            
            // vRank shows only when UtilShared.IsNotNull accepts the combined label text; vLink
            // likewise depends on the configured URL.
            Overload.SetVisible(vRank, UtilShared.IsNotNull(Overload.GetText(lblRankName)));

            Overload.SetText(lblBonusDescription, AppConfig.External.BonusDescription);
            Overload.SetVisible(vLink, UtilShared.IsNotNull(AppConfig.External.BonusInfoUrl));

            if (!AppConfig.External.BonusHistoryDisable)
            {
                // The range ends at today's date at midnight and starts period months earlier;
                // e.g. Month3 starts three calendar months before that.
                DateTime dateTo = DateTime.Now.Date;
                DateTime dateFrom = dateTo.AddMonths(-(int)period);

                Overload.SetText(btnTransactionPeriod, string.Format("{0} {1}", (int)period, "мес"));

                await LoadTransactionList(dateFrom, dateTo);
            }
        }

        private async Task LoadTransactionList(DateTime dateFrom, DateTime dateTo)
        {
            // Declared outside the try so the finally block can test it even if the request
            // throws.
            List<BonusTransaction> transactionList = null;

            ShowBusyTransaction();
            try
            {
                transactionList = await ApiDeliveryWorker.Bonus.GetBonusTransactionListAsync(
                    AppSettings.BonusSystem.CustomerId, AppSettings.OwnerPhone, dateFrom, dateTo);
                // Consecutive rows with the same WalletName form a run. The first row of each run
                // keeps its WalletName and receives the run's totals, and the later rows in the
                // run get WalletName null. Positive sums add to FooterSumInc, while zero and
                // negative sums add to FooterSumDec. E.g. wallets A, A, B with sums 10, -4, 7: row
                // 0 gets 10 and -4, row 1 loses its name, and row 2 gets 7 and 0. Only adjacent
                // rows merge, so a wallet name that reappears later starts a new run.
                if (transactionList?.Any() == true)
                {
                    // подсчет суммы списаний и начислений по каждому Wallet
                    int j = 0;
                    string name = transactionList[0].WalletName;

                    decimal sumInc = 0, sumDec = 0;

                    for (int i = 0; i < transactionList.Count; i++)
                    {
                        // A name change closes the run that started at j: its totals are stored,
                        // the sums are reset and j moves to the current row.
                        if (name != transactionList[i].WalletName)
                        {
                            transactionList[j].FooterSumInc = sumInc;
                            transactionList[j].FooterSumDec = sumDec;
                            sumInc = 0;
                            sumDec = 0;

                            j = i;
                            name = transactionList[i].WalletName;
                        }
                        else if (i > 0)
                            transactionList[i].WalletName = null;

                        if (transactionList[i].Sum > 0)
                            sumInc += transactionList[i].Sum;
                        else
                            sumDec += transactionList[i].Sum;
                    }

                    // The last run is never closed inside the loop, so its totals are written
                    // here.
                    transactionList[j].FooterSumInc = sumInc;
                    transactionList[j].FooterSumDec = sumDec;
                }

                SetTransactionSource(transactionList);
            }
            finally
            {
                HideBusyTransaction();
                // Runs even when the request throws, so the spinner always stops. The empty label
                // shows when the list is null or has no rows.
                Overload.SetVisible(lblEmptyTransactionList, !(transactionList?.Any() == true));
            }
        }

        private void btnTransactionPeriod_Click(object sender, EventArgs e)
        {
            // The dialog lists periodStrList, and the selected index is passed to alb.
            PopupMenuListDialog dialog = new PopupMenuListDialog("Операции за", periodStrList, -1);
            dialog.OnButtonClick -= new PopupMenuListDialog.eOnButtonClick(alb);
            dialog.OnButtonClick += new PopupMenuListDialog.eOnButtonClick(alb);
            dialog.Show(this);
        }

        private async void alb(int index)
        {
            // index is used directly on periodList, so it must fall within 0 to 3, matching the
            // four captions.
            period = periodList[index];

            DateTime dateTo = DateTime.Now.Date;
            DateTime dateFrom = dateTo.AddMonths(-(int)period);

            Overload.SetText(btnTransactionPeriod, string.Format("{0} {1}", (int)periodList[index], "мес"));

            // Each selection starts a new load, and ShowBusyTransaction clears the current rows
            // first.
            await LoadTransactionList(dateFrom, dateTo);
        }
    }
}
