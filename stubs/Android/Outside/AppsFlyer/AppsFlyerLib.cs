// Stand-in for the AppsFlyer binding (Com.Appsflyer): keeps what the app gives it, sends nothing.
using System.Collections.Generic;
using Android.Content;

namespace Com.Appsflyer
{
	public interface IAppsFlyerConversionListener
	{
	}

	public class AppsFlyerLib : Java.Lang.Object
	{
		public static AppsFlyerLib Instance { get; } = new AppsFlyerLib();

		public string DevKey { get; private set; }
		public bool IsAnonymized { get; private set; }
		public bool IsStarted { get; private set; }
		public string UninstallToken { get; private set; }

		/// <summary>Events logged so far: name and values.</summary>
		public List<KeyValuePair<string, IDictionary<string, Java.Lang.Object>>> Events { get; } = new List<KeyValuePair<string, IDictionary<string, Java.Lang.Object>>>();

		public AppsFlyerLib Init(string devKey, IAppsFlyerConversionListener conversionDataListener, Context context)
		{
			DevKey = devKey;
			return this;
		}

		public void AnonymizeUser(bool shouldAnonymize) => IsAnonymized = shouldAnonymize;

		public void Start(Context context, string devKey)
		{
			DevKey = devKey;
			IsStarted = true;
		}

		public void UpdateServerUninstallToken(Context context, string token) => UninstallToken = token;

		public void LogEvent(Context context, string eventName, IDictionary<string, Java.Lang.Object> eventValues)
		{
			lock (Events)
				Events.Add(new KeyValuePair<string, IDictionary<string, Java.Lang.Object>>(eventName, eventValues));
		}
	}
}
