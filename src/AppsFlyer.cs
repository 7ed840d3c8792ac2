/*
 * Wraps the AppsFlyer SDK singleton in static calls that catch SDK exceptions and report success
 * as a bool. Init must run first with an Application context. It initializes the SDK, turns on
 * user anonymization, starts tracking, and then sends any locally stored push token through
 * UpdateToken. UpdateToken can also be called on its own later.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.App;
using Com.Appsflyer;
using Java.Lang;

namespace LanviZa
{
    public static class AppsFlyer
    {
        public static bool Init(object context, string devKey)
        {
            if (context == null || devKey == null)
            {
                return false;
            }

            // The cast sits outside the try, so a context that is not an Application throws
            // instead of returning false.
            Application contextApp = (Application)context;
            try
            {
                AppsFlyerLib.Instance.Init(devKey, null, contextApp);
                AppsFlyerLib.Instance.AnonymizeUser(true);
                AppsFlyerLib.Instance.Start(contextApp, devKey);
                if (UtilShared.IsNotNull(AppSettings.PushTokenLocal))
                {
                    UpdateToken(contextApp, AppSettings.PushTokenLocal);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        public static void UpdateToken(object context, string token)
        {
            try
            {
                // A null context falls back to the application context of AppDelegate.Sender. Any
                // exception here is swallowed and does not reach the caller.
                AppsFlyerLib.Instance.UpdateServerUninstallToken(((Application)(context ?? AppDelegate.Sender?.ApplicationContext)), token);
            }
            catch
            {

            }
        }
        public static bool NewEvent(string eventName, Dictionary<string, string> paramList)
        {
            if (eventName == null)
            {
                return false;
            }

            var mapParam = new Dictionary<string, Java.Lang.Object>();
            // paramList must be non-null, because this loop runs before the try. Each string value
            // becomes a Java object through the binding's implicit conversion, which gives the SDK
            // the map type it expects.
            foreach (var fld in paramList)
            {
                mapParam.Add(fld.Key, fld.Value);
            }
            try
            {
                AppsFlyerLib.Instance.LogEvent(AppDelegate.Sender, eventName, mapParam);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
