// Stand-in for the AppsFlyer binding (Com.Appsflyer): sends nothing.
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

		public AppsFlyerLib Init(string devKey, IAppsFlyerConversionListener conversionDataListener, Context context) => this;

		public void AnonymizeUser(bool shouldAnonymize)
		{
		}

		public void Start(Context context, string devKey)
		{
		}

		public void UpdateServerUninstallToken(Context context, string token)
		{
		}

		/// <summary>
		/// Nothing is sent; the AppsFlyer SDK reports events to its servers.
		/// </summary>
		public void LogEvent(Context context, string eventName, IDictionary<string, Java.Lang.Object> eventValues)
		{
		}
	}
}
