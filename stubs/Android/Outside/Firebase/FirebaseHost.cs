// Stand-in for Google Play services' side of Firebase Cloud Messaging: what arrives at the app when a new token is delivered (push messages: ActivityThread.DeliverPush).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Firebase.Messaging;

namespace Android.Host
{
	public static class FirebaseHost
	{
		const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

		/// <summary>The device gets a registration token (null: none); a running app's messaging service hears of it in OnNewToken.</summary>
		public static void NewToken(string token)
		{
			FirebaseMessaging.Token = token;
			if (token == null || AndroidHost.Application == null)
				return;
			foreach (FirebaseMessagingService service in StartServices())
			{
				service.OnNewToken(token);
				service.OnDestroy();
			}
		}

		/// <summary>Creates the app's [Service]s that take the messaging event, as Android starts them.</summary>
		static IEnumerable<FirebaseMessagingService> StartServices()
		{
			Type[] types;
			try
			{
				types = AndroidHost.AppAssembly?.GetTypes() ?? Type.EmptyTypes;
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t != null).ToArray();
			}
			foreach (Type type in types.Where(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ServiceAttribute>() != null
				&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(MessagingEvent))))
			{
				var service = (FirebaseMessagingService)Activator.CreateInstance(type, true);
				service.AttachHost();
				service.OnCreate();
				yield return service;
			}
		}
	}
}
