// Stand-in for the Firebase Cloud Messaging binding (Firebase.Messaging): no token unless the host gives one; messages come from the host's push lines.
using System.Collections.Generic;
using Android.App;
using Android.Gms.Tasks;

namespace Firebase.Messaging
{
	public class FirebaseMessaging : Java.Lang.Object
	{
		readonly HashSet<string> topics = new HashSet<string>();

		FirebaseMessaging()
		{
		}

		public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

		/// <summary>The device's registration token, given by the host (FirebaseHost.NewToken); null: the device has none, GetToken fails.</summary>
		internal static string Token { get; set; }

		public Task GetToken() => Token == null ? Task.FromException("SERVICE_NOT_AVAILABLE") : Task.FromResult(Token);

		public Task SubscribeToTopic(string topic)
		{
			lock (topics)
				topics.Add(topic);
			return Task.FromResult(null);
		}

		public Task UnsubscribeFromTopic(string topic)
		{
			lock (topics)
				topics.Remove(topic);
			return Task.FromResult(null);
		}
	}

	public class FirebaseMessagingService : Service
	{
		public virtual void OnMessageReceived(RemoteMessage message)
		{
		}

		public virtual void OnNewToken(string token)
		{
		}
	}

	/// <summary>A push message: every key/value is data; "title", "body", "icon", "tag", "sound" also make its notification part (none when neither title nor body is given).</summary>
	public sealed class RemoteMessage : Java.Lang.Object
	{
		readonly Notification notification;

		public RemoteMessage(IDictionary<string, string> values)
		{
			Data = new Dictionary<string, string>(values);
			if (Data.ContainsKey("title") || Data.ContainsKey("body"))
				notification = new Notification(Data);
		}

		public IDictionary<string, string> Data { get; }

		public Notification GetNotification() => notification;

		public sealed class Notification : Java.Lang.Object
		{
			internal Notification(IDictionary<string, string> values)
			{
				values.TryGetValue("title", out string title);
				values.TryGetValue("body", out string body);
				values.TryGetValue("icon", out string icon);
				values.TryGetValue("tag", out string tag);
				values.TryGetValue("sound", out string sound);
				Title = title;
				Body = body;
				Icon = icon;
				Tag = tag;
				Sound = sound;
			}

			public string Title { get; }
			public string Body { get; }
			public string Icon { get; }
			public string Tag { get; }
			public string Sound { get; }
		}
	}
}
