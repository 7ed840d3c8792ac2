/*
 * Fetches the current push token, records it locally and passes it to AppsFlyer when it changes,
 * then registers it on the server for the owner's phone along with the previous server token.
 * PushTokenServer is updated only after the server accepts, so a failed call is retried on the
 * next run.
 */
using System.Threading.Tasks;
using Android.Content;

namespace LanviZa
{
	/// <summary>
	/// Push-токен устройства: запоминается на телефоне и передается на сервер, когда он изменился.
	/// </summary>
	public static class FirebaseShared
	{
		public static async Task UpdatePushToken(Context context)
		{
			string token = await FirebaseHelper.GetTokenAsync();
			if (UtilShared.IsNull(token))
			{
				return;
			}

			if (token != AppSettings.PushTokenLocal)
			{
				AppSettings.PushTokenLocal = token;
				if (UtilShared.IsNotNull(AppConfig.External?.AppsFlyerDevKey))
				{
					AppsFlyer.UpdateToken(context.ApplicationContext, token);
				}
			}

			if (token == AppSettings.PushTokenServer || UtilShared.IsNull(AppSettings.OwnerPhone))
			{
				return;
			}

			string tokenServer = AppSettings.PushTokenServer;
			if (await ApiDeliveryWorker.UpdatePushTokenAsync(AppSettings.OwnerPhone, token, UtilShared.IsNotNull(tokenServer) ? tokenServer : null))
			{
				AppSettings.PushTokenServer = token;
			}
		}
	}
}
