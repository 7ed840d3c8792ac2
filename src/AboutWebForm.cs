/*
 * Shows an about page in a WebView hosted inside a tab screen. OnCreate wires the layout, styles
 * the caption and spinner, configures the WebView, and then either loads the configured URL or
 * finishes straight away. The WebView stays invisible behind a spinner until PageFinished reveals
 * it, whether that comes from the client's event or from a direct call when no URL is set. Back
 * presses are routed to the hosting TabHostForm.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Graphics;
using DmCloud;
using static Android.Widget.AdapterView;

namespace LanviZa
{
    [Activity(Label = "О нас", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AboutWebForm : Activity
    {
        private ImageView pbRefresh;
        private WebView wvMain;
        private CustomWebViewClient wvCustom;

        // Жизненный цикл активности - фаза создания активности
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Обязательный вызов метода предка
            base.OnCreate(savedInstanceState);

            // Загрузка из ресурсов файла с объявлением кнопок и создание View-элементов на его основе
            SetContentView(Resource.Layout.AboutWebForm);

            // Util.UtilContext is a shared static, and ContactListForm sets it in its own OnCreate
            // too, so it holds whichever of these activities was created last.
            Util.UtilContext = this;

            var layoutCaption = FindViewById<RelativeLayout>(Resource.Id.layoutCaption);
            var btnMain = FindViewById<TextView>(Resource.Id.btnMain);
            wvMain = FindViewById<WebView>(Resource.Id.wvMain);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);

            // Отступ снизу под панель вкладок
            wvMain.Post(() =>
            {
                // Runs after layout, so the TabWidget height is already measured. The host is
                // looked up two parents up, and if it is missing the height falls back to 0.
                // Example: a 56 px tab bar raises the bottom margin by 66 px, while without a host
                // only 10 px is added.
                var tabHost = Parent?.Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost);
                int tabHeight = tabHost?.TabWidget?.MeasuredHeight ?? 0;
                var layoutParams = (RelativeLayout.LayoutParams)wvMain.LayoutParameters;
                layoutParams.BottomMargin += tabHeight + 10;
                wvMain.LayoutParameters = layoutParams;
            });

            // Установка цвета текста спиннера
            Overload.SetColor(pbRefresh, AppColor.FormText);

            // Установка шрифта
            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnMain);

            // Отображение
            Overload.SetVisible(layoutCaption, true, true);
            Overload.SetText(btnMain, UtilShared.IsNull("") ? AppConfigMain.ApplicationName : UtilShared.ToUpper("", AppConfig.CaptionTextUpper));

            // Фон
            wvMain.SetBackgroundResource(Resource.Drawable.web_bg_color);

            // Загружать javascript
            wvMain.Settings.JavaScriptEnabled = true;
            // Отключить всплывающие окна
            wvMain.Settings.SetSupportMultipleWindows(false);
            // Без кэширования страниц
            wvMain.Settings.CacheMode = CacheModes.NoCache;
            // Не масштабировать страницу для размера экрана
            wvMain.Settings.UseWideViewPort = true;
            // Изначальная степень приближения
            wvMain.SetInitialScale(1);


            wvCustom = new CustomWebViewClient(Parent);
            wvCustom.IsTracePageStarted = false;
            wvCustom.IsTracePageFinished = true;
            wvMain.SetWebViewClient(wvCustom);

            // Removing before adding keeps exactly one subscription of this handler.
            wvCustom.PageFinished -= PageFinished;
            wvCustom.PageFinished += PageFinished;

            Overload.StartProgressBar(pbRefresh);
            wvMain.Visibility = ViewStates.Invisible;

            // With no URL configured, PageFinished is called directly with null, so the spinner
            // stops and the empty WebView is shown instead of waiting for a load that never
            // starts.
            if (UtilShared.IsNotNull(AppConfig.External.AboutFormUrl))
                wvMain.LoadUrl(AppConfig.External.AboutFormUrl);
            else
                PageFinished(null);
        }

        /// <summary>
        /// Acts only while the progress image is visible, so later finish events after the page has
        /// been revealed change nothing. IsExternalLoad on the client is switched on only at that
        /// reveal.
        /// </summary>
        private void PageFinished(string url)
        {
            if (pbRefresh.Visibility == ViewStates.Visible)
            {
                Overload.StopProgressBar(pbRefresh);
                wvMain.Visibility = ViewStates.Visible;
                wvCustom.IsExternalLoad = true;
            }
        }

        /// <summary>
        /// Base is not called, so the back press goes only to a TabHostForm parent and is ignored
        /// under any other parent.
        /// </summary>
        public override void OnBackPressed()
        {
            // In case it's TabHostForm but not something else
            (Parent as TabHostForm)?.OnBackPressed();
        }
    }
}
