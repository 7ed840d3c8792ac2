/*
 * Sends named analytics events with string parameters to AppsFlyer. Init decides once whether
 * AppsFlyer is used. Every Event method builds its parameter dictionary and goes through NewEvent,
 * which drops the event while AppsFlyer is off. Calls made before Init, or without a key,
 * therefore do nothing.
 */
using System.Collections.Generic;
using System.Globalization;
using Android.Content;

namespace LanviZa
{
	/// <summary>
	/// События аналитики: передаются в AppsFlyer, если в настройках задан его ключ (других служб аналитики в приложении нет).
	/// </summary>
	public static class Metrica
	{
		/// <summary>
		/// False until Init succeeds; it stays false when the key is empty or AppsFlyer.Init
		/// returns false.
		/// </summary>
		static bool isAppsFlyer;

		public static void Init(Context context)
		{
			string devKey = AppConfig.External.AppsFlyerDevKey;
			// The && short-circuits, so AppsFlyer.Init is not called at all without a key.
			isAppsFlyer = UtilShared.IsNotNull(devKey) && AppsFlyer.Init(context, devKey);
		}

		static void NewEvent(string eventName, Dictionary<string, string> paramList = null)
		{
			if (isAppsFlyer)
			{
				// An event without parameters still gets an empty dictionary rather than null.
				AppsFlyer.NewEvent(eventName, paramList ?? new Dictionary<string, string>());
			}
		}

		/// <summary>
		/// Invariant culture keeps the decimal point fixed: 1234.5m becomes "1234.5" even where the
		/// device locale writes "1234,5".
		/// </summary>
		static string Sum(decimal value) => value.ToString(CultureInfo.InvariantCulture);

		/// <summary>
		/// Event names come from AppLocalization.Metrica, not from literals here.
		/// </summary>
		public static void EventInitApp() => NewEvent(AppLocalization.Metrica.AppMetricaInitApp);

		public static void EventStartApp() => NewEvent(AppLocalization.Metrica.AppMetricaStartApp);

		public static void EventLoginUser(string phone) => NewEvent(AppLocalization.Metrica.AppMetricaLoginUser, new Dictionary<string, string> { { "phone", phone } });

		public static void EventGroupSelect(string phone, string name, string code) => NewEvent(AppLocalization.Metrica.AppMetricaGroupSelect, new Dictionary<string, string> { { "phone", phone }, { "name", name }, { "code", code } });

		public static void EventActionSelect(string phone, string name) => NewEvent(AppLocalization.Metrica.AppMetricaActionSelect, new Dictionary<string, string> { { "phone", phone }, { "name", name } });

		public static void EventProductSelect(string phone, string name, string code) => NewEvent(AppLocalization.Metrica.AppMetricaProductSelect, new Dictionary<string, string> { { "phone", phone }, { "name", name }, { "code", code } });

		public static void EventAddBasket(string phone, string name, decimal sum) => NewEvent(AppLocalization.Metrica.AppMetricaAddBasket, new Dictionary<string, string> { { "phone", phone }, { "name", name }, { "sum", Sum(sum) } });

		public static void EventCheckoutOrder(string phone, decimal sum) => NewEvent(AppLocalization.Metrica.AppMetricaCheckoutOrder, new Dictionary<string, string> { { "phone", phone }, { "sum", Sum(sum) } });

		/// <summary>
		/// The prepare and send events carry the same parameter set, built by OrderParamList.
		/// </summary>
		public static void EventSendOrderPrepare(string phone, string number, decimal fullSum, decimal discount, decimal bonus, bool isSelfService, string paymentTypeCode, bool isBonus)
			=> NewEvent(AppLocalization.Metrica.AppMetricaSendOrderPrepare, OrderParamList(phone, number, fullSum, discount, bonus, isSelfService, paymentTypeCode, isBonus));

		public static void EventSendOrder(string phone, string number, decimal fullSum, decimal discount, decimal bonus, bool isSelfService, string paymentTypeCode, bool isBonus)
			=> NewEvent(AppLocalization.Metrica.AppMetricaSendOrder, OrderParamList(phone, number, fullSum, discount, bonus, isSelfService, paymentTypeCode, isBonus));

		static Dictionary<string, string> OrderParamList(string phone, string number, decimal fullSum, decimal discount, decimal bonus, bool isSelfService, string paymentTypeCode, bool isBonus)
		{
			// Booleans go through bool.ToString, giving "True" or "False"; amounts go through Sum.
			return new Dictionary<string, string>
			{
				{ "phone", phone }, { "number", number }, { "sum", Sum(fullSum) }, { "discount", Sum(discount) }, { "bonus", Sum(bonus) },
				{ "selfService", isSelfService.ToString() }, { "paymentType", paymentTypeCode }, { "isBonus", isBonus.ToString() }
			};
		}
	}
}
