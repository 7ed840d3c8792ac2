/*
 * Static helpers shared across the app: string extensions, comma-decimal formatting of sums and
 * distances, rounding of money and times, Json.NET wrappers that return default instead of
 * throwing, field-by-field address comparison, store links and minimum builds for updates,
 * HMAC-SHA256 request signing and checking, and image download. No method keeps state of its own
 * beyond one shared number format. Formatting reads AppConfig and AppLocalization, update checks
 * read AppConfig.External, and signing reads Secret.Key. The response check is built on the same
 * signing call, so requests and responses are signed in one form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LanviZa
{
	/// <summary>
	/// Общие функции приложения (строки, суммы, даты, JSON, подпись запросов, загрузка изображений).
	/// </summary>
	public static class UtilShared
	{
		public static class ToastLength
		{
			public const Android.Widget.ToastLength Short = Android.Widget.ToastLength.Short;
			public const Android.Widget.ToastLength Long = Android.Widget.ToastLength.Long;
		}

		#region Строки

		public static bool IsNull(this string value) => string.IsNullOrEmpty(value);

		public static bool IsNotNull(this string value) => !string.IsNullOrEmpty(value);

		public static string ToUpper(this string value, bool isUpper) => isUpper ? value?.ToUpper() : value;

		public static string ToFormat(this string format, params object[] args) => format == null ? null : string.Format(format, args);

		public static string ReverseString(string value) => value == null ? null : new string(value.Reverse().ToArray());

		public static string GetUUID() => Guid.NewGuid().ToString("N");

		/// <summary>Текст из Base64 (и Base64url, как в сегментах токена).</summary>
		public static string Base64Decode(this string value)
		{
			if (value == null) { return null; }
			string base64 = value.Replace('-', '+').Replace('_', '/');
			// Pads to a multiple of four: a 6-character segment gets (4 - 6 % 4) % 4 = 2 '='
			// signs, and an 8-character one gets none.
			base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
			// Text that is still not valid Base64 gives null rather than throwing.
			try { return Encoding.UTF8.GetString(Convert.FromBase64String(base64)); }
			catch (FormatException) { return null; }
		}

		/// <summary>
		/// A null list gives false, and the comparison uses the default equality of T.
		/// </summary>
		public static bool In<T>(this T value, params T[] values) => values != null && values.Contains(value);

		public static void Do<T>(this T value, Action<T> action) => action?.Invoke(value);

		#endregion

		#region Суммы, расстояние, время

		static readonly NumberFormatInfo numberFormat = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = " " };

		/// <summary>
		/// With the zero-visible setting 99.5 gives "99,50", otherwise "99,5"; in the second mode a
		/// whole sum prints with no decimals, as "1250".
		/// </summary>
		static string ToSumStr(decimal value) => value.ToString(AppConfig.DecimalPlacesZeroVisible ? "0.00" : "0.##", numberFormat);

		/// <summary>Сумма: "1250", "99,5"; со знаком валюты - "1250 ₽".</summary>
		public static string ToCurrencyStr(this decimal value, bool isWithCurrency = false) => isWithCurrency ? $"{ToSumStr(value)} {AppLocalization.Common.CurrencyStr}" : ToSumStr(value);

		public static string ToCurrencyShortStr(decimal value, bool isWithCurrency = false) => isWithCurrency ? $"{ToSumStr(value)} {AppLocalization.Common.CurrencyShortStr}" : ToSumStr(value);

		/// <summary>Расстояние в метрах: "850 м", "2,4 км".</summary>
		public static string ToDistanceStr(this float meters) => meters < 1000 ? $"{Math.Round(meters)} м" : $"{Math.Round(meters / 1000, 1).ToString("0.#", numberFormat)} км";

		/// <summary>Округление вниз до заданного числа знаков.</summary>
		public static decimal RoundFloor(decimal value, int decimals)
		{
			// Negative decimals count as 0, and the floor goes toward minus infinity, so 1.239 to
			// 2 places is 1.23 and -1.231 is -1.24.
			decimal factor = (decimal)Math.Pow(10, Math.Max(decimals, 0));
			return Math.Floor(value * factor) / factor;
		}

		/// <summary>Время, округленное вверх до 5 минут.</summary>
		public static DateTime RoundTo5Minute(this DateTime value)
		{
			// Drops seconds and milliseconds and keeps the Kind.
			DateTime time = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Kind);
			// Any dropped part bumps the time to the next minute, so 10:07:30 becomes 10:08 and
			// then 10:10, while exactly 10:10:00 stays as it is.
			if (time < value) { time = time.AddMinutes(1); }
			return time.AddMinutes((5 - time.Minute % 5) % 5);
		}

		/// <summary>
		/// Seconds since 1970 UTC, kept to milliseconds as three decimal places.
		/// </summary>
		public static double GetUnixTimeStamp() => Math.Round((DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds, 3);

		#endregion

		#region JSON, адреса

		public static string Serialized(this object value) => JsonConvert.SerializeObject(value);

		public static T DeserializeJson<T>(string json)
		{
			if (IsNull(json)) { return default; }
			try { return JsonConvert.DeserializeObject<T>(json); }
			catch (JsonException) { return default; }
		}

		/// <summary>Адреса совпадают по всем полям, которые вводит клиент.</summary>
		public static bool Compare(Address a, Address b)
		{
			// Two nulls count as equal, while one null against an address does not.
			if (a == null || b == null) { return a == b; }
			static string Norm(string value) => (value ?? string.Empty).Trim().ToLower();
			// The city matches by id or by name, and every text field is compared trimmed and
			// lower-cased with null read as empty, so " Flat 5" equals "flat 5".
			return (a.CityId == b.CityId || Norm(a.City) == Norm(b.City))
				&& Norm(a.Street) == Norm(b.Street) && Norm(a.Home) == Norm(b.Home) && Norm(a.Housing) == Norm(b.Housing)
				&& Norm(a.Apartment) == Norm(b.Apartment) && Norm(a.Entrance) == Norm(b.Entrance) && Norm(a.Floor) == Norm(b.Floor)
				&& Norm(a.Doorphone) == Norm(b.Doorphone) && Norm(a.Comment) == Norm(b.Comment);
		}

		#endregion

		#region Обновление приложения

		/// <summary>Ссылка на приложение в магазине, из которого оно установлено (неизвестный магазин - Google Play).</summary>
		public static string GetUpdateLink(AppStoreType appStoreType)
		{
			if (appStoreType == AppStoreType.AppGallery)
			{
				// Without a Huawei app id there is no AppGallery link, so the result is null.
				return IsNotNull(AppConfig.HuaweiAppId) ? $"https://appgallery.huawei.com/app/C{AppConfig.HuaweiAppId}" : null;
			}
			return $"https://play.google.com/store/apps/details?id={AppConfig.PackageName}";
		}

		/// <summary>
		/// A missing dictionary or a store with no entry gives 0.
		/// </summary>
		public static int GetUpdateMinBuild(AppStoreType appStoreType) => AppConfig.External.UpdateMinBuild?.GetValueOrDefault(appStoreType) ?? 0;

		public static int GetUpdateMinBuildRecommended(AppStoreType appStoreType) => AppConfig.External.UpdateMinBuildRecommended?.GetValueOrDefault(appStoreType) ?? 0;

		#endregion

		#region Подпись запросов

		/// <summary>Base64(HMAC-SHA256) канонической строки запроса ключом Secret.Key.</summary>
		public static string SignRequest(string canonical)
		{
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret.Key)))
			{
				// A null canonical string is signed as if it were empty.
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(canonical ?? string.Empty)));
			}
		}

		/// <summary>
		/// The body follows the canonical string after a newline, and CheckSignature uses this same
		/// form for responses.
		/// </summary>
		public static string SignRequest(string canonical, string json) => SignRequest($"{canonical}\n{json}");

		/// <summary>Ответ подписан сервером: подпись = SignRequest(канонич. строка запроса, тело ответа).</summary>
		public static bool CheckSignature(string requestCanonical, string content, string signature) => signature == SignRequest(requestCanonical, content);

		#endregion

		#region Изображения

		public static async Task<byte[]> GetImage(string url, string name)
		{
			if (IsNull(url)) { return null; }
			try
			{
				using (HttpClientCustom client = new HttpClientCustom(AppSettings.Delivery.RequestTimeout))
				{
					HttpResponseMessage response = await client.GetAsync(url);
					// A non-success status gives null, and so does any exception below.
					return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : null;
				}
			}
			catch (Exception ex)
			{
				// Failures are reported to the server only when full logging is on, and the caller
				// gets null either way.
				if (AppConfig.External.LoggingFullEnable)
				{
					ApiDeliveryWorker.SendError("Ошибка загрузки изображения", "UtilShared.GetImage", name, url, ex.Message);
				}
				return null;
			}
		}

		#endregion
	}
}
