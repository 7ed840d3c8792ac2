/*
 * Thin static wrappers over the Firebase Messaging singleton that read the device push token and
 * subscribe to or unsubscribe from topics.
 */
using System;
using System.Threading.Tasks;
using Android.Gms.Extensions;
using Firebase.Messaging;

namespace LanviZa
{
  public static class FirebaseHelper
  {
    public static async Task<string> GetTokenAsync()
    {
      // Returns null instead of throwing when messaging is unavailable or reading the token fails,
      // so callers must handle null.
      if (FirebaseMessaging.Instance == null) { return null; }

      try
      {
        var res = await FirebaseMessaging.Instance.GetToken();
        return res.ToString();
      }
      catch
      {
        return null;
      }
    }

    public static void SubscribeToTopic(string topic)
    {
      FirebaseMessaging.Instance.SubscribeToTopic(topic);
    }

    public static void UnsubscribeFromTopic(string topic)
    {
      FirebaseMessaging.Instance.UnsubscribeFromTopic(topic);
    }
  }
}
