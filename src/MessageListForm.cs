/*
 * Activity that lists stored push messages in two tabs, news items and all other types, loaded
 * asynchronously from the local database. OnCreate wires the views, then OnCreateActivity selects
 * the news tab, loads the list, rebinds the adapter and may offer to open a link passed in the
 * launch intent. A message-update event from AppDelegate.Sender reloads the list while the form is
 * visible; while it is paused, a flag records the missed update so OnResume can reload. Taps open
 * a link dialog or the order history, long presses copy or delete messages, and the static self
 * field points at the live instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using static Android.OS.Build;

namespace LanviZa
{
  [Activity(Label = "Уведомления", ScreenOrientation = ScreenOrientation.Portrait)]
  public class MessageListForm : Activity
  {
    private ListView lvMessage;
    private ImageView pbRefresh;
    private TextView lblEmptyList;
    private ToggleButton btnNews;
    private ToggleButton btnNotification;
    private LinearLayout vBottomPanel;

    private Activity context;

    /// <summary>
    /// Guard against repeated taps: set while an item click is being handled and cleared one second
    /// after handling ends.
    /// </summary>
    private bool clickItem = false;

    public static MessageListForm self;

    /// <summary>
    /// Set when an update event arrives while the form is not visible, so OnResumeForm can run the
    /// reload that was skipped.
    /// </summary>
    private bool isMesageUpdate = false;
    private bool isFormVisible = false;

    private List<Message> messageList;

    private Message message;

    private bool isTabNews = true;

    private List<string> popupList = new List<string>()
    {
      "Скопировать текст",
      "Удалить",
      "Удалить все"
    };

    /// <summary>
    /// Переход.
    /// </summary>
    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      SetContentView(Resource.Layout.MessageListForm);
      // Inside a tab host the parent activity serves as the context for adapters, dialogs and
      // Util.
      context = Parent ?? this;
      Util.UtilContext = context;

      Overload.TabHostActivity(this)?.SetStatusBarColor(AppColor.StatusBarBG);

      // Malformed JSON in the extra is caught and leaves message null instead of breaking
      // creation.
      try { message = JsonConvert.DeserializeObject<Message>(Intent.GetStringExtra("paramMessage") ?? string.Empty); }
      catch { message = null; }

      var btnBack = FindViewById<Button>(Resource.Id.btnBack);
      btnNews = FindViewById<ToggleButton>(Resource.Id.btnNews);
      lvMessage = FindViewById<ListView>(Resource.Id.lvMessage);
      lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);
      vBottomPanel = FindViewById<LinearLayout>(Resource.Id.vBottomPanel);
      btnNotification = FindViewById<ToggleButton>(Resource.Id.btnNotification);
      pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
      Overload.SetColor(pbRefresh, AppColor.FormTextListView);

      //Шрифт.
      Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
      Util.SetTextFont(lblEmptyList, btnNews, btnNotification);

      //Заголовки.
      Overload.SetText(btnBack, UtilShared.ToUpper("Уведомления", AppConfig.CaptionTextUpper));

      Overload.SetText(btnNews, "Новости");
      Overload.SetText(btnNotification, "Сообщения");

      //Логотип в заголовке формы.
      if (AppConfig.CaptionImageBG)
      {
        FindViewById<ImageView>(Resource.Id.ivCaptionLogo).Visibility = ViewStates.Visible;
      }

      lblEmptyList.Text = "Список пуст";

      btnBack.Click -= btnBack_Click;
      btnBack.Click += btnBack_Click;
      btnNews.Click -= btnNews_Click;
      btnNews.Click += btnNews_Click;
      btnNotification.Click -= btnNotification_Click;
      btnNotification.Click += btnNotification_Click;

      // Raises the bottom panel by the tab bar height so the bar does not cover it; the height is
      // 0 when the form is not hosted in tabs.
      var height = Parent?.Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? default;
      var layoutParams = (RelativeLayout.LayoutParams)vBottomPanel.LayoutParameters;
      layoutParams.BottomMargin = layoutParams.BottomMargin + height;
      vBottomPanel.LayoutParameters = layoutParams;
      vBottomPanel.RequestLayout();

      OnCreateActivity();

      void btnBack_Click(object sender, EventArgs e)
      {
        CloseForm();
      }
    }

    /// <summary>
    /// Does nothing without a URL. Otherwise it asks for confirmation, then opens the URL with an
    /// ACTION_VIEW intent and shows a toast if starting that activity throws.
    /// </summary>
    public static void ShowUrlDialog(Activity context, Message message)
    {
      if (message == null || UtilShared.IsNull(message.Url)) { return; }

      var dialog = new PopupSimpleDialog("Открыть ссылку?", message.Body, "Да", "Нет", null);
      PopupSimpleDialog.eOnOk openUrl = () =>
      {
        try
        {
          var uri = Android.Net.Uri.Parse(message.Url);
          var intent = new Intent(Intent.ActionView, uri);
          context.StartActivity(intent);
        }
        catch
        {
          Util.ToastShow("Не удается открыть ссылку", 0, context);
        }
      };
      dialog.OkClick -= openUrl;
      dialog.OkClick += openUrl;
      dialog.Show(context);
    }

    private void btnNews_Click(object sender, EventArgs e)
    {
      isTabNews = true;

      btnNews.Checked = true;
      btnNotification.Checked = false;

      Util.SetTextFont(true, btnNews);
      Util.SetTextFont(false, btnNotification);

      SetAdapter();
    }

    private void btnNotification_Click(object sender, EventArgs e)
    {
      isTabNews = false;

      btnNotification.Checked = true;
      btnNews.Checked = false;

      Util.SetTextFont(true, btnNotification);
      Util.SetTextFont(false, btnNews);

      SetAdapter();
    }

    private void SetAdapter()
    {
      // Filters the cached list for the current tab: news items, or every other type. A null
      // messageList after a failed load builds no new adapter, hides the list and shows the empty
      // label.
      var messageType = messageList?.Where(m => isTabNews ? m.Type == "news" : m.Type != "news").ToList();

      // Handlers are detached from the previous adapter before it is replaced, so the old adapter
      // no longer calls back into the form.
      if (lvMessage.Adapter != null)
      {
        (lvMessage.Adapter as MessageListAdapter).OnLongItemClick -= OnLongItemClick;
        (lvMessage.Adapter as MessageListAdapter).OnItemClick -= adapter_OnItemClick;
      }

      if (messageType != null)
      {
        var adapter = new MessageListAdapter(context, messageType);
        adapter.OnItemClick -= adapter_OnItemClick;
        adapter.OnItemClick += adapter_OnItemClick;
        adapter.OnLongItemClick -= OnLongItemClick;
        adapter.OnLongItemClick += OnLongItemClick;
        lvMessage.Adapter = adapter;
      }

      Overload.SetVisible(lvMessage, messageType?.Any() == true);
      Overload.SetVisible(lblEmptyList, !Overload.IsVisible(lvMessage));
    }

    private bool ListIsEmpty()
    {
      // Expects an adapter to be set already; the count covers only the current tab's items.
      return (lvMessage.Adapter as MessageListAdapter).Count == 0;
    }

    private async void adapter_OnItemClick(Guid id)
    {
      if (clickItem) { return; }
      clickItem = true;

      try
      {
        await OnItemClick(id);
      }
      finally
      {
        // The reset runs as a continuation one second after handling ends, so taps during handling
        // and for one second afterwards are ignored.
        Task.Delay(1000).ContinueWith(t => clickItem = false);
      }
    }

    /// <summary>
    /// Passes the history as JSON plus the order state and status, and the message only when it has
    /// a URL. Parent is cast to MenuActivityGroup, so the form must be hosted in one.
    /// </summary>
    private void PushHistoryForm(History history, Message item)
    {
      var paramHistory = new Intent(this, typeof(HistoryForm));
      paramHistory.PutExtra("paramHistory", JsonConvert.SerializeObject(history));
      paramHistory.PutExtra("orderState", (int)item.OrderState);
      paramHistory.PutExtra("orderStatus", item.OrderStatus);
      if (UtilShared.IsNotNull(item.Url))
      {
        paramHistory.PutExtra("paramMessage", UtilShared.Serialized(item));
      }

      paramHistory.AddFlags(ActivityFlags.ClearTop);
      ((MenuActivityGroup)Parent).StartChildActivity(typeof(HistoryForm).Name, paramHistory);
    }

    private void StartRefreshAnimation()
    {
      Overload.SetHidden(lblEmptyList, true);
      Overload.SetHidden(lvMessage, true);
      Overload.SetVisible(vBottomPanel, Overload.IsVisible(lvMessage));
      Overload.StartProgressBar(pbRefresh);
    }

    private void StopRefreshAnimation()
    {
      Overload.StopProgressBar(pbRefresh);
      Overload.SetVisible(vBottomPanel, true);
      Overload.SetVisible(lblEmptyList, !Overload.IsVisible(lvMessage));
    }

    /// <summary>
    /// Запускается при возврате приложения или возврата к форме.
    /// </summary>
    protected override void OnResume()
    {
      base.OnResume();

      OnResumeForm();
    }

    /// <summary>
    /// Запускается при закрытии приложения или закрытии формы.
    /// </summary>
    protected override void OnPause()
    {
      base.OnPause();

      OnStopForm();
    }

    /// <summary>
    /// Уничтожение формы.
    /// </summary>
    protected override void OnDestroy()
    {
      base.OnDestroy();

      UnSubscribeEvent();
    }

    /// <summary>
    /// Перезапуск.
    /// </summary>
    protected async override void OnNewIntent(Intent intent)
    {
      base.OnNewIntent(intent);

      // Reloads the list first, then offers the link dialog for a message in the new intent that
      // has a URL.
      await LoadMessageAsync();

      //Диалог перехода по ссылке.
      Message newMessage;
      try { newMessage = JsonConvert.DeserializeObject<Message>(intent.GetStringExtra("paramMessage") ?? string.Empty); }
      catch { newMessage = null; }

      if (newMessage != null && UtilShared.IsNotNull(newMessage.Url))
      {
        ShowUrlDialog(context, newMessage);
      }
    }

    #region Overload

    /// <summary>
    /// Закрытие формы.
    /// </summary>
    public void CloseForm()
    {
      // Clears the static instance before leaving; back navigation goes to the MenuActivityGroup
      // host when there is one.
      self = null;

      if ((Parent as MenuActivityGroup) != null)
      {
        (Parent as MenuActivityGroup)?.OnBackPressed();
      }

      OverridePendingTransition(0, Resource.Animation.form_close_left_right);
    }

    /// <summary>
    /// Системная клавиша Назад.
    /// </summary>
    public override void OnBackPressed()
    {
      CloseForm();

      OverridePendingTransition(0, Resource.Animation.form_close_left_right);
    }

    #endregion Overload

    private void SubscribeEvent()
    {
      UnSubscribeEvent();

      // Unsubscribing first keeps a single subscription, since LoadMessageAsync calls this after
      // every load.
      AppDelegate.Sender.OnMessageUpdate += MessageUpdateIfNeeded;

      isFormVisible = true;
    }

    private void UnSubscribeEvent()
    {
      AppDelegate.Sender.OnMessageUpdate -= MessageUpdateIfNeeded;
    }

    private void MessageUpdateIfNeeded()
    {
      if (isFormVisible)
      {
        // The reload touches views, so it is posted to the UI thread.
        RunOnUiThread(async () => await LoadMessageAsync());
      }

      // When visible, the reload runs now and the flag is cleared; when hidden, the missed update
      // is remembered for OnResumeForm.
      isMesageUpdate = !isFormVisible; //Запомнить флаг для последующего обновления.
    }

    /// <summary>
    /// Запуск формы.
    /// </summary>
    private void OnResumeForm()
    {
      // Skips when the form is already marked visible, for example right after SubscribeEvent set
      // the flag during the first load.
      if (isFormVisible) { return; }

      isFormVisible = true;

      // Replays an update missed while paused; isFormVisible is now true, so MessageUpdateIfNeeded
      // reloads and clears the flag.
      if (isMesageUpdate) // Аварийный запуск обновления базы в случае произошедших ошибок.
      {
        MessageUpdateIfNeeded();
      }
    }

    /// <summary>
    /// При закрытии формы.
    /// </summary>
    private void OnStopForm()
    {
      isFormVisible = false;
    }

    private async void OnCreateActivity()
    {
      // Selecting the news tab binds the adapter to whatever messageList holds, which is null
      // before the first load; the list is then loaded and bound again.
      btnNews_Click(btnNews, EventArgs.Empty);

      await LoadMessageAsync();

      SetAdapter();

      self = this;

      //Диалог перехода по ссылке.
      if (message != null && UtilShared.IsNotNull(message.Url))
      {
        ShowUrlDialog(this, message);
      }
    }

    private async Task LoadMessageAsync()
    {
      // A failed load leaves messageList null so the empty label shows. The animation stops in
      // finally, and the event subscription is renewed after each load.
      StartRefreshAnimation();
      try
      {
        try { messageList = await DatabaseHelper.GetMessageListAsync(); }
        catch { messageList = null; }
        SetAdapter();
      }
      finally
      {
        StopRefreshAnimation();
      }

      SubscribeEvent();
    }

    /// <summary>
    /// Короткое нажатие на пункт меню.
    /// </summary>
    private async Task OnItemClick(Guid id)
    {
      // Looks the item up in the full list, not only the current tab. News with a URL opens the
      // link dialog. Only order messages with a non-empty OrderId go on to history, and a missing
      // history still opens the form when the message has a URL.
      if (ListIsEmpty()) { return; }

      var item = messageList.Find(m => m.Id == id);
      if (item == null) { return; }

      if (item.Type == "news" && UtilShared.IsNotNull(item.Url))
      {
        ShowUrlDialog(context, item);
        return;
      }

      if (item.Type != "order" || item.OrderId == null || item.OrderId == Guid.Empty) { return; }

      var history = await DatabaseHelper.GetHistoryAsync((Guid)item.OrderId);
      if (history == null && UtilShared.IsNull(item.Url)) { return; }

      PushHistoryForm(history, item);
    }

    private void OnLongItemClick(Guid id)
    {
      if (ListIsEmpty()) { return; }

      var item = messageList.Find(m => m.Id == id);
      if (item == null) { return; }

      Util.VibrateHeavy(context);

      // Menu indices follow popupList: 0 copies the body and returns without saving, 1 deletes
      // this message, 2 deletes every message of the current tab.
      var dialog = new PopupMenuListDialog(item.Title, popupList) { ShowCancel = true };
      PopupMenuListDialog.eOnButtonClick buttonClick = index =>
      {
        switch (index)
        {
          case 0: //Скопировать.
            Util.SetClipboard(item.Body, context);
            Util.ToastShow("Скопировано", 0, context);
            return;
          case 1: //Удалить выбранный.
            if (isTabNews) { messageList.RemoveAll(m => m.Type == "news" && m.Id == id); }
            else { messageList.RemoveAll(m => m.Type != "news" && m.Id == id); }
            break;
          case 2: //Удалить все.
            if (isTabNews) { messageList.RemoveAll(m => m.Type == "news"); }
            else { messageList.RemoveAll(m => m.Type != "news"); }
            break;
        }

        // Saves the whole list, then raises the update event, which reloads this form through
        // MessageUpdateIfNeeded and rebinds the adapter.
        DatabaseHelper.SaveMessageList(messageList);

        AppDelegate.Sender?.RaiseEventMessageUpdate();
      };
      dialog.OnButtonClick -= buttonClick;
      dialog.OnButtonClick += buttonClick;
      dialog.Show(context);
    }
  }
}
