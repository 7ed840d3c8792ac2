// Stand-in for the Android host (Mono.Android): notifications keep their title, text and tap action; posting one prints "NOTIFICATION: <title> <text>"; the host taps the newest one (OpenNotification).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.Runtime;

namespace Android.App
{
	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 0x08000000,
		Mutable = 0x02000000,
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		PendingIntent(Context context, Intent intent)
		{
			Context = context;
			Intent = intent;
		}

		internal Context Context { get; }
		internal Intent Intent { get; }

		/// <summary>
		/// requestCode and flags are ignored: every call wraps a fresh copy of the intent, while
		/// Android hands back a matching existing PendingIntent and, with UpdateCurrent, updates
		/// its extras.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, new Intent(intent));

		/// <summary>Fires the intent (as tapping the notification does).</summary>
		public void Send() => Context.StartActivity(Intent);
	}

	public enum NotificationImportance
	{
		Default = 3,
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
		}
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title;
		internal string Text;
		internal bool AutoCancel;
		internal PendingIntent ContentIntent;

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();

			public Builder(Context context)
			{
			}

			public Builder(Context context, string channelId)
			{
			}

			public Builder SetSmallIcon(int icon) => this;

			public Builder SetContentTitle(string title)
			{
				n.Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				n.Text = text;
				return this;
			}

			public Builder SetAutoCancel(bool autoCancel)
			{
				n.AutoCancel = autoCancel;
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				n.ContentIntent = intent;
				return this;
			}

			public Builder SetSound(Android.Net.Uri sound) => this;

			public Notification Build() => n;
		}
	}

	public sealed class NotificationManager : Java.Lang.Object
	{
		static readonly NotificationManager instance = new NotificationManager();
		readonly List<KeyValuePair<string, Notification>> active = new List<KeyValuePair<string, Notification>>();

		public static NotificationManager FromContext(Context context) => instance;

		public void CreateNotificationChannel(NotificationChannel channel)
		{
		}

		/// <summary>
		/// Posts even without a small icon, which SetSmallIcon never records here; Android rejects
		/// a notification with no valid small icon.
		/// </summary>
		public void Notify(string tag, int id, Notification notification)
		{
			active.RemoveAll(n => n.Key == tag + "/" + id);
			active.Add(new KeyValuePair<string, Notification>(tag + "/" + id, notification));
			AndroidHost.Print("NOTIFICATION: " + notification.Title + " " + notification.Text);
		}

		/// <summary>The user taps the newest notification shown: an auto-cancel one goes away, its content intent fires; false when none is shown.</summary>
		internal static bool OpenNewest()
		{
			if (instance.active.Count == 0)
				return false;
			Notification notification = instance.active[instance.active.Count - 1].Value;
			if (notification.AutoCancel)
				instance.active.RemoveAt(instance.active.Count - 1);
			notification.ContentIntent?.Send();
			return true;
		}
	}
}

namespace Android.Media
{
	public enum RingtoneType
	{
		Notification = 2,
	}

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
	}
}
