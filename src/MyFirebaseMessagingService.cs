/*
 * Handles incoming push messages along two paths. The messaging service posts a system
 * notification for any message with a notification part. It reads fields from the data map, falls
 * back to the notification's own title and body, and packs everything into an intent for
 * TabHostForm. Auth-confirmation messages instead raise an event with their code and show nothing.
 * The broadcast receiver turns incoming extras into a Message through GetMessageExtras, stores it
 * in the database and raises the message-update event. New tokens are passed on to
 * FirebaseShared.UpdatePushToken.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;

using static Android.OS.Build.VERSION;

namespace LanviZa
{
  /// <summary>
  /// Firebase подписывается на работающее приложение.
  /// </summary>
  [Service(Exported = false)]
  [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
  public class MyFirebaseMessagingService : FirebaseMessagingService
  {
    public async override void OnNewToken(string p0)
    {
      base.OnNewToken(p0);

      // The new token is passed to FirebaseShared.UpdatePushToken only when the messaging instance
      // exists.
      if (FirebaseMessaging.Instance == null) { return; }

      await FirebaseShared.UpdatePushToken(ApplicationContext);
    }

    /// <summary>
    /// Получтение сообщения в переднем плане.
    /// </summary>
    /// <param name="message"></param>
    public override void OnMessageReceived(RemoteMessage message)
    {
      SendNotification(message);
    }

    private void SendNotification(RemoteMessage message)
    {
      try
      {
        // Data-only messages without a notification part produce nothing here.
        if (message == null || message.GetNotification() == null) { return; }

        var type = string.Empty;
        // Each optional data key becomes an empty string when absent or empty. Title and body are
        // the exception and fall back to the notification's own title and body.
        if (!message.Data.TryGetValue("type", out type) || string.IsNullOrEmpty(type))
        {
          type = string.Empty;
        }

        // The type match ignores case, and a confirmation without a code is dropped silently.
        if (type.ToLower() == "authconfirm")
        {
          var code = string.Empty;
          if (!message.Data.TryGetValue("code", out code) || string.IsNullOrEmpty(code)) { return; }

          AppDelegate.Sender?.RaiseEventReceiveAuthConfirmCode(code);
          return;
        }

        var title = string.Empty;
        if (!message.Data.TryGetValue("title", out title) || string.IsNullOrEmpty(title))
        {
          title = message.GetNotification().Title;
        }
        var body = string.Empty;
        if (!message.Data.TryGetValue("body", out body) || string.IsNullOrEmpty(body))
        {
          body = message.GetNotification().Body;
        }
        var date = string.Empty;
        if (!message.Data.TryGetValue("date", out date) || string.IsNullOrEmpty(date))
        {
          date = string.Empty;
        }
        var orderId = string.Empty;
        if (!message.Data.TryGetValue("orderId", out orderId) || string.IsNullOrEmpty(orderId))
        {
          orderId = string.Empty;
        }
        var id = string.Empty;
        if (!message.Data.TryGetValue("id", out id) || string.IsNullOrEmpty(id))
        {
          id = string.Empty;
        }
        var orderState = string.Empty;
        if (!message.Data.TryGetValue("orderState", out orderState) || string.IsNullOrEmpty(orderState))
        {
          orderState = string.Empty;
        }
        var orderStatus = string.Empty;
        if (!message.Data.TryGetValue("orderStatus", out orderStatus) || string.IsNullOrEmpty(orderStatus))
        {
          orderStatus = string.Empty;
        }
        var url = string.Empty;
        if (!message.Data.TryGetValue("url", out url) || string.IsNullOrEmpty(url))
        {
          url = string.Empty;
        }

        var tag = message.GetNotification().Tag;

        //Научить ваше приложение открывать определенное действие при нажатии на уведомление.
        var intent = new Intent(this, typeof(TabHostForm));
        // ClearTop with SingleTop reuses an existing TabHostForm at the top and hands these extras
        // to its OnNewIntent instead of creating a new instance.
        intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
        intent.PutExtra("title", title);
        intent.PutExtra("body", body);
        intent.PutExtra("date", date);
        intent.PutExtra("type", type);
        intent.PutExtra("orderId", orderId);
        intent.PutExtra("id", id);
        intent.PutExtra("orderState", orderState);
        intent.PutExtra("orderStatus", orderStatus);
        intent.PutExtra("url", url);

        PendingIntent pendingIntent = null;
        // A random request code gives each notification its own PendingIntent in practice, so
        // UpdateCurrent does not overwrite the extras of an earlier notification that is still
        // shown.
        var requestCode = Guid.NewGuid().GetHashCode();
        // From API 31 onward a PendingIntent must state its mutability explicitly.
        if ((int)SdkInt >= (int)BuildVersionCodes.S)
        {
          pendingIntent = PendingIntent.GetActivity(this, requestCode, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
        }
        else
        {
          pendingIntent = PendingIntent.GetActivity(this, requestCode, intent, PendingIntentFlags.UpdateCurrent);
        }

        var notificationManager = NotificationManager.FromContext(this);

        Notification.Builder builder = null;
        if ((int)SdkInt >= (int)BuildVersionCodes.O)
        {
          // Creating a channel that already exists with the same values does nothing, so it is
          // done for each message.
          var channelId = "default";
          //Для версий начиная с 8.0(API = 26) необходимо явно создавать канал уведомлений.
          notificationManager.CreateNotificationChannel(new NotificationChannel(channelId, "Уведомления", NotificationImportance.Default));
          builder = new Notification.Builder(this, channelId);
        }
        else
        {
          builder = GetNotificationBuilderObsolete(message);
        }

        builder.SetSmallIcon(Resource.Drawable.iconpush);
        builder.SetContentTitle(title);
        builder.SetContentText(body);
        builder.SetAutoCancel(true);
        builder.SetContentIntent(pendingIntent);

        // An icon name in the notification replaces the default icon and is looked up as a mipmap
        // resource of this package.
        if (!string.IsNullOrEmpty(message.GetNotification().Icon))
        {
          builder.SetSmallIcon(Resources.GetIdentifier(message.GetNotification().Icon, "mipmap", PackageName));
        }

        // Every notification uses id 0, so only the tag tells them apart: a new one with the same
        // tag, or with no tag like the old one, replaces it.
        notificationManager.Notify(tag, 0, builder.Build());
      }
      catch (Exception exc)
      {
        var extras = string.Empty;
        // Builds one "key: value" line per data entry, separated by newlines, for the error
        // report.
        if (message?.Data?.Keys?.Count > 0)
        {
          for (int i = 0; i < message.Data.Keys.Count; i++)
          {
            extras += string.Format("{0}{1}: {2}", UtilShared.IsNotNull(extras) ? "\n" : "", message.Data.Keys.ToList()[i], message.Data.Values.ToList()[i]);
          }
        }

        //Отправка отчета об ошибке.
        ApiDeliveryWorker.SendError("Ошибка обработки push-уведомления", "SendNotification", extras, exc.Message);
      }
    }

    [Obsolete]
    private Notification.Builder GetNotificationBuilderObsolete(RemoteMessage message)
    {
      var builder = new Notification.Builder(this);

      // Before API 26 the builder plays the default notification sound only when the
      // notification's sound field equals "default", ignoring case.
      if (!string.IsNullOrEmpty(message.GetNotification().Sound) && message.GetNotification().Sound.ToLower() == "default".ToLower())
      {
        //Уведомление будет использовать звук по умолчанию.
        builder.SetSound(global::Android.Media.RingtoneManager.GetDefaultUri(global::Android.Media.RingtoneType.Notification));
      }

      return builder;
    }

    public static Message GetMessageExtras(Bundle extras)
    {
      if (extras == null) { return null; }

      // A missing or unknown order state leaves the enum at its default value.
      Enum.TryParse(extras.GetString("orderState"), out ApiDeliveryWorker.State orderState);

      //Обязательные поля.
      var message = new Message()
      {
        Type = "news",
        Date = DateTime.Now,
        Title = extras.GetString("title"),
        Body = extras.GetString("body"),
        OrderState = orderState,
        OrderStatus = extras.GetString("orderStatus"),
        Url = extras.GetString("url")
      };

      // Type starts as news and Date as now. The optional fields below replace them only when
      // present and parseable, e.g. a date "bad" keeps the current time and an id that is not a
      // Guid leaves Id untouched.
      var value = extras.GetString("type");
      if (UtilShared.IsNotNull(value))
      {
        message.Type = value;
      }

      value = extras.GetString("date");
      var val = DateTime.Now;
      if (UtilShared.IsNotNull(value) && DateTime.TryParse(value, out val))
      {
        message.Date = val;
      }

      value = extras.GetString("orderId");
      var guid = Guid.Empty;
      if (UtilShared.IsNotNull(value) && Guid.TryParse(value, out guid))
      {
        message.OrderId = guid;
      }

      value = extras.GetString("id");
      if (UtilShared.IsNotNull(value) && Guid.TryParse(value, out guid))
      {
        message.Id = guid;
      }

      return message;
    }
  }

  /// <summary>
  /// Firebase получает уведомление работа которого не зависит от состояния работы приложения.
  /// </summary>
  [BroadcastReceiver(Exported = true, Permission = "com.google.android.c2dm.permission.SEND")]
  [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
  public class BroadcastReceiverFirebase : BroadcastReceiver
  {
    public override void OnReceive(Context context, Intent intent)
    {
      //Получение информации.
      var bundle = intent.Extras;
      if (bundle == null) { return; }

      //Сохранение информации в базу.
      SaveMessage(bundle);
    }

    private async void SaveMessage(Bundle extras)
    {
      if (extras == null) { return; }

      // GoAsync keeps the broadcast alive while the async save runs, and Finish in finally
      // releases it whether or not saving failed.
      var pendingResult = GoAsync();
      try
      {
        var message = MyFirebaseMessagingService.GetMessageExtras(extras);
        if (message != null)
        {
          await DatabaseHelper.AddMessageAsync(message);

          // Raised after the insert, so listeners reload a list that already contains the message.
          AppDelegate.Sender?.RaiseEventMessageUpdate();
        }
      }
      catch (Exception exc)
      {
        //Отправка отчета об ошибке.
        ApiDeliveryWorker.SendError("Ошибка сохранения push-уведомления", "SaveMessage", string.Empty, exc.Message);
      }
      finally
      {
        pendingResult?.Finish();
      }
    }
  }
}
