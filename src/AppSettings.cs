/*
 * Keeps application settings in shared preferences as named properties. Nearly every property
 * reads or writes its key on each access; the server configuration is the exception, held in a
 * static field after the first read. Strings go through GetString and SetString, which add the key
 * prefix and use the encrypted store when asked. Guid, date and JSON helpers are built on top and
 * return Guid.Empty, DateTime.MinValue or null when the text is absent or cannot be parsed. Nested
 * classes keep bonus-system and API-access values under their own prefixes, and both the migration
 * and logout go through the bonus key list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LanviZa
{
	/// <summary>
	/// Постоянные настройки приложения (SharedPreferences через Util.GetShared*/SetShared*).
	/// Ключи: "AppSettings.&lt;Имя&gt;", "BonusSystem.&lt;Имя&gt;", "Delivery.&lt;Имя&gt;", "BankCard.&lt;Id&gt;".
	/// Личные данные (владелец, бонусная система, токен, карты) хранятся зашифрованными.
	/// </summary>
	public static class AppSettings
	{
		/// <summary>
		/// Prefix of every key in this class; each nested class declares its own Key that shadows
		/// it.
		/// </summary>
		const string Key = "AppSettings.";
		const string KeyBankCard = "BankCard.";

		/// <summary>
		/// Cache of the server configuration; it is null until the first read or update.
		/// </summary>
		static ConfigExternal configExternal;

		#region Чтение и запись

		/// <summary>
		/// Encrypted names are read with decryption; either way a missing key gives null.
		/// </summary>
		static string GetString(string name, bool isEncrypt = false) => isEncrypt ? Util.GetSharedStringDecrypt(Key + name, null) : Util.GetSharedString(Key + name, null);

		static void SetString(string name, string value, bool isEncrypt = false)
		{
			// Plain writes remove the key for null; encrypted writes hand null on to the encrypted
			// store.
			if (isEncrypt) { Util.SetSharedValueEncrypt(Key + name, value); }
			else if (value == null) { Util.RemoveKey(Key + name); }
			else { Util.SetSharedValue(Key + name, value); }
		}

		/// <summary>
		/// A missing or unparseable id reads as Guid.Empty, so callers compare with Guid.Empty
		/// rather than null.
		/// </summary>
		static Guid GetGuid(string name) => Guid.TryParse(GetString(name), out Guid value) ? value : Guid.Empty;

		/// <summary>
		/// Dates are written in the round-trip "o" format and parsed with RoundtripKind, which
		/// keeps their DateTimeKind. A missing value gives DateTime.MinValue.
		/// </summary>
		static DateTime GetDateTime(string name) => DateTime.TryParse(GetString(name), null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime value) ? value : DateTime.MinValue;

		static T GetJson<T>(string name, bool isEncrypt = false) where T : class
		{
			string json = GetString(name, isEncrypt);
			if (UtilShared.IsNull(json)) { return null; }
			// Malformed JSON gives null instead of an exception, the same as a missing value.
			try { return JsonConvert.DeserializeObject<T>(json); }
			catch { return null; }
		}

		/// <summary>
		/// A null value removes the plain key instead of storing the text "null".
		/// </summary>
		static void SetJson(string name, object value, bool isEncrypt = false) => SetString(name, value == null ? null : JsonConvert.SerializeObject(value), isEncrypt);

		#endregion

		#region Запуск приложения

		public static bool DbIsInit { get => Util.GetSharedBoolean(Key + nameof(DbIsInit), false); set => Util.SetSharedValue(Key + nameof(DbIsInit), value); }

		/// <summary>Версия (VersionName), с которой приложение запущено.</summary>
		public static string Version { get => GetString(nameof(Version)); set => SetString(nameof(Version), value); }

		/// <summary>Код версии, записанный StartForm после миграций (до записи - код предыдущего запуска).</summary>
		public static int VersionCode { get => Util.GetSharedInt(Key + nameof(VersionCode), 0); set => Util.SetSharedValue(Key + nameof(VersionCode), value); }

		/// <summary>
		/// The setter is private, so the value changes only through UpdateConfigExternal.
		/// </summary>
		public static DateTime ConfigExternalLastUpdate { get => GetDateTime(nameof(ConfigExternalLastUpdate)); private set => SetString(nameof(ConfigExternalLastUpdate), value.ToString("o")); }

		public static bool StartAppWithoutInternet { get => Util.GetSharedBoolean(Key + nameof(StartAppWithoutInternet), false); set => Util.SetSharedValue(Key + nameof(StartAppWithoutInternet), value); }

		public static DateTime StartSuccessLastDateTime { get => GetDateTime(nameof(StartSuccessLastDateTime)); set => SetString(nameof(StartSuccessLastDateTime), value.ToString("o")); }

		public static string UserAgreement { get => GetString(nameof(UserAgreement)); set => SetString(nameof(UserAgreement), value); }

		public static bool IsDownloadNotification { get => Util.GetSharedBoolean(Key + nameof(IsDownloadNotification), false); set => Util.SetSharedValue(Key + nameof(IsDownloadNotification), value); }

		#endregion

		#region Настройки с сервера и ревизии справочников

		public static ConfigExternal GetConfigExternal()
		{
			// The stored JSON is parsed once and the object is cached; if parsing gives null, the
			// next call reads storage again.
			return configExternal ??= GetJson<ConfigExternal>("ConfigExternal");
		}

		public static void UpdateConfigExternal(ConfigExternal config)
		{
			configExternal = config;
			// The cache, the stored copy and the update time always change together.
			SetJson("ConfigExternal", config);
			ConfigExternalLastUpdate = DateTime.Now;
		}

		/// <summary>Ревизии справочников, сохраненных на клиенте (null - ничего не загружено).</summary>
		public static Dictionary<RevisionType, long> RevisionClient { get => GetJson<Dictionary<RevisionType, long>>(nameof(RevisionClient)); set => SetJson(nameof(RevisionClient), value); }

		/// <summary>Справочник нужно загрузить: на клиенте его нет или ревизия сервера (ConfigExternal.RevisionServer) другая.</summary>
		public static bool IsNeedUpdate(Dictionary<RevisionType, long> revisionClient, RevisionType type)
		{
			ConfigExternal.RevisionServerType server = AppConfig.External.RevisionServer;
			// Types without a server field map to null, and so does everything when RevisionServer
			// itself is null. A null server revision makes any type already loaded on the client
			// count as needing an update.
			long? revisionServer = server == null ? null : type switch
			{
				RevisionType.CityList => server.CityList,
				RevisionType.StreetList => server.StreetList,
				RevisionType.Nomenclature => server.Nomenclature,
				RevisionType.TerminalList => server.TerminalList,
				RevisionType.OrganizationInfo => server.OrganizationInfo,
				RevisionType.StopList => server.StopList,
				RevisionType.PaymentTypeList => server.PaymentTypeList,
				RevisionType.WorkBreakList => server.WorkBreakList,
				RevisionType.ActionList => server.ActionList,
				RevisionType.DeliveryIntervalList => server.DeliveryIntervalList,
				_ => null
			};

			// A missing dictionary or type means the directory was never loaded. Example: client 5
			// and server 5 give false; server 6 gives true; no server revision gives true.
			if (revisionClient == null || !revisionClient.TryGetValue(type, out long revision)) { return true; }
			return revisionServer == null || revisionServer != revision;
		}

		/// <summary>Запомнить ревизию загруженного справочника.</summary>
		public static void Update(Dictionary<RevisionType, long> revisionClient, RevisionType type, long revision)
		{
			// Null starts a new dictionary. The dictionary is written back whole, so entries
			// missing from the one passed in are also lost from storage.
			revisionClient ??= new Dictionary<RevisionType, long>();
			revisionClient[type] = revision;
			RevisionClient = revisionClient;
		}

		#endregion

		#region Регион, город, отдел, терминалы

		public static string Region { get => GetString(nameof(Region)); private set => SetString(nameof(Region), value); }

		public static Guid CityId => GetGuid(nameof(CityId));
		public static string CityName => GetString(nameof(CityName));
		public static string CityAlias => GetString(nameof(CityAlias));

		public static Guid DepartmentIdActive => GetGuid(nameof(DepartmentIdActive));

		public static bool IsRegionMulty { get => Util.GetSharedBoolean(Key + nameof(IsRegionMulty), false); set => Util.SetSharedValue(Key + nameof(IsRegionMulty), value); }
		public static bool IsCityMulty { get => Util.GetSharedBoolean(Key + nameof(IsCityMulty), false); set => Util.SetSharedValue(Key + nameof(IsCityMulty), value); }
		public static bool IsDepartmentMulty { get => Util.GetSharedBoolean(Key + nameof(IsDepartmentMulty), false); set => Util.SetSharedValue(Key + nameof(IsDepartmentMulty), value); }

		/// <summary>Терминалы, по которым считаются цены, стоп-лист и акции (null - все).</summary>
		public static List<Guid> TerminalIdActiveList { get => GetJson<List<Guid>>(nameof(TerminalIdActiveList)); set => SetJson(nameof(TerminalIdActiveList), value); }

		/// <summary>Терминалы по отделам, выбранные для активного типа заказа (адрес доставки или точка самовывоза).</summary>
		public static List<TerminalByDepartmentType> ChkTerminalIdByDepartment { get => GetJson<List<TerminalByDepartmentType>>(nameof(ChkTerminalIdByDepartment)); set => SetJson(nameof(ChkTerminalIdByDepartment), value); }

		public class TerminalByDepartmentType
		{
			public Guid? DepartmentId { get; set; }
			public Guid TerminalId { get; set; }
		}

		/// <summary>Сменить регион (null или пусто - регион не выбран): город и отдел приводятся к списку региона.</summary>
		public static async Task UpdateRegion(string region)
		{
			// The region is stored before the check, so a null or empty region is saved and city
			// and department keep their values.
			Region = region;
			if (UtilShared.IsNull(region)) { return; }

			List<City> cityList = await DatabaseHelper.GetCityListAsync(region);
			// A null or empty city list leaves the stored city and the multi-city flag untouched.
			if (cityList != null && cityList.Any())
			{
				IsCityMulty = cityList.Count > 1;
				// The current city is kept if it belongs to the region; otherwise the first city
				// in the list is chosen.
				City city = cityList.Find(x => x.Id == CityId) ?? cityList.First();
				UpdateCity(city.Id, city.Name, city.Alias);
			}

			List<Group> departmentList = await DatabaseHelper.GetDepartmentListAsync(region);
			// The active department stays when the list is null or contains it; otherwise the
			// first department becomes active, or Guid.Empty when the list is empty.
			await UpdateDepartmentAsync(departmentList == null || departmentList.Any(x => x.Id == DepartmentIdActive) ? DepartmentIdActive : departmentList.FirstOrDefault()?.Id ?? Guid.Empty);
		}

		public static void UpdateCity(Guid id, string name, string alias)
		{
			SetString(nameof(CityId), id.ToString());
			SetString(nameof(CityName), name);
			SetString(nameof(CityAlias), alias);
		}

		/// <summary>Сменить активный отдел; без выбранного типа заказа активны терминалы этого отдела в регионе.</summary>
		public static async Task UpdateDepartmentAsync(Guid departmentId)
		{
			SetString(nameof(DepartmentIdActive), departmentId.ToString());

			// With an order type chosen and terminals already picked per department, the active
			// terminal list is left as that order type set it.
			if (OrderTypeActive != OrderTypeEnum.None && ChkTerminalIdByDepartment?.Any() == true) { return; }

			List<DeliveryTerminal> terminalList = await DatabaseHelper.GetTerminalListAsync(Region);
			// Guid.Empty selects every terminal, and so does a terminal with no departments;
			// otherwise the terminal must list the department. A null terminal list stores null,
			// which means all terminals.
			TerminalIdActiveList = terminalList?
				.Where(x => departmentId == Guid.Empty || x.DepartmentIdList == null || !x.DepartmentIdList.Any() || x.DepartmentIdList.Contains(departmentId))
				.Select(x => x.Id).ToList();
		}

		/// <summary>Наибольшее время доставки по терминалам региона, мин.</summary>
		public static int DeliveryDurationInMinuteMax => DatabaseHelper.GetTerminalList(Region)?.SelectMany(x => x.OpeningHours?.Select(o => o.DeliveryDurationInMinutes) ?? Enumerable.Empty<int>()).DefaultIfEmpty(0).Max() ?? 0;

		/// <summary>Наибольшее время приготовления к самовывозу по терминалам региона, мин.</summary>
		public static int SelfServiceDurationInMinuteMax => DatabaseHelper.GetTerminalList(Region)?.Select(x => x.SelfServiceDurationInMinutes).DefaultIfEmpty(0).Max() ?? 0;

		#endregion

		#region Заказ

		/// <summary>
		/// Stored as an int; a missing key reads as 0 cast to OrderTypeEnum.
		/// </summary>
		public static OrderTypeEnum OrderTypeActive { get => (OrderTypeEnum)Util.GetSharedInt(Key + nameof(OrderTypeActive), 0); set => Util.SetSharedValue(Key + nameof(OrderTypeActive), (int)value); }

		public static Guid AddressId { get => GetGuid(nameof(AddressId)); set => SetString(nameof(AddressId), value.ToString()); }
		/// <summary>
		/// The address text is stored encrypted, while the address id is stored as plain text.
		/// </summary>
		public static string AddressName { get => GetString(nameof(AddressName), true); set => SetString(nameof(AddressName), value, true); }
		public static string OrderComment { get => GetString(nameof(OrderComment)); set => SetString(nameof(OrderComment), value); }
		public static string PromoCode { get => GetString(nameof(PromoCode)); set => SetString(nameof(PromoCode), value); }

		public static string OwnerPhone { get => GetString(nameof(OwnerPhone), true); set => SetString(nameof(OwnerPhone), value, true); }
		public static string OwnerName { get => GetString(nameof(OwnerName), true); set => SetString(nameof(OwnerName), value, true); }
		public static bool OwnerIsInit { get => Util.GetSharedBoolean(Key + nameof(OwnerIsInit), false); set => Util.SetSharedValue(Key + nameof(OwnerIsInit), value); }

		public static string OrganizationPhone { get => GetString(nameof(OrganizationPhone)); set => SetString(nameof(OrganizationPhone), value); }

		public static bool IsFeedbackAfterOrderSend { get => Util.GetSharedBoolean(Key + nameof(IsFeedbackAfterOrderSend), false); set => Util.SetSharedValue(Key + nameof(IsFeedbackAfterOrderSend), value); }

		public static DateTime OrderListStatusLastUpdate { get => GetDateTime(nameof(OrderListStatusLastUpdate)); set => SetString(nameof(OrderListStatusLastUpdate), value.ToString("o")); }

		/// <summary>Состояние отправки заказа / онлайн-оплаты, чтобы продолжить после сбоя (ConfigExternal.OrderSendCrashRestore).</summary>
		public class SavedState
		{
			public OrderRequest OrderRequest { get; set; }
		}

		/// <summary>
		/// Both saved states hold a whole order request and are stored as encrypted JSON.
		/// </summary>
		public static SavedState OrderSendSavedState { get => GetJson<SavedState>(nameof(OrderSendSavedState), true); set => SetJson(nameof(OrderSendSavedState), value, true); }
		public static SavedState OnlinePaySavedState { get => GetJson<SavedState>(nameof(OnlinePaySavedState), true); set => SetJson(nameof(OnlinePaySavedState), value, true); }

		#endregion

		#region Изображения и архив

		public static int ImageSizeFull { get => Util.GetSharedInt(Key + nameof(ImageSizeFull), 0); set => Util.SetSharedValue(Key + nameof(ImageSizeFull), value); }
		public static int ImageSizeSmall { get => Util.GetSharedInt(Key + nameof(ImageSizeSmall), 0); set => Util.SetSharedValue(Key + nameof(ImageSizeSmall), value); }
		public static bool IsRefreshImage { get => Util.GetSharedBoolean(Key + nameof(IsRefreshImage), false); set => Util.SetSharedValue(Key + nameof(IsRefreshImage), value); }

		public static string OrganizationLogoUrl { get => GetString(nameof(OrganizationLogoUrl)); set => SetString(nameof(OrganizationLogoUrl), value); }
		public static string LoyalityLogoUrl { get => GetString(nameof(LoyalityLogoUrl)); set => SetString(nameof(LoyalityLogoUrl), value); }
		public static string SplashScreenUrl { get => GetString(nameof(SplashScreenUrl)); set => SetString(nameof(SplashScreenUrl), value); }
		public static string PaymentCashPromoImageUrl { get => GetString(nameof(PaymentCashPromoImageUrl)); set => SetString(nameof(PaymentCashPromoImageUrl), value); }
		public static string PaymentCardCourierPromoImageUrl { get => GetString(nameof(PaymentCardCourierPromoImageUrl)); set => SetString(nameof(PaymentCardCourierPromoImageUrl), value); }
		public static string PaymentCardOnlinePromoImageUrl { get => GetString(nameof(PaymentCardOnlinePromoImageUrl)); set => SetString(nameof(PaymentCardOnlinePromoImageUrl), value); }

		/// <summary>Архив заказов клиента загружен.</summary>
		public static bool ArchiveIsload { get => Util.GetSharedBoolean(Key + nameof(ArchiveIsload), false); set => Util.SetSharedValue(Key + nameof(ArchiveIsload), value); }

		#endregion

		#region Push

		/// <summary>Токен устройства (Firebase).</summary>
		public static string PushTokenLocal { get => GetString(nameof(PushTokenLocal)); set => SetString(nameof(PushTokenLocal), value); }

		/// <summary>Токен, последним переданный на сервер.</summary>
		public static string PushTokenServer { get => GetString(nameof(PushTokenServer)); set => SetString(nameof(PushTokenServer), value); }

		#endregion

		#region Банковские карты

		public static string OnlinePayCardHash { get => GetString(nameof(OnlinePayCardHash)); set => SetString(nameof(OnlinePayCardHash), value); }

		// Карта, сохраненная версиями до 1620 (переносится в список карт, StartForm)
		public static string CardOnlineRebillIdLast => GetString(nameof(CardOnlineRebillIdLast), true);
		public static string CardOnlinePanLast => GetString(nameof(CardOnlinePanLast), true);
		public static OnlinePayType CardOnlineBankLast => (OnlinePayType)Util.GetSharedInt(Key + nameof(CardOnlineBankLast), 0);

		public static List<BankCard> GetBankCardList(OnlinePayType onlinePayType)
		{
			// Each card has its own encrypted key under the card prefix. All of them are read,
			// deserialized and filtered by payment type, and a null result from storage gives a
			// null list.
			return Util.GetSharedStringListDecrypt(KeyBankCard)?
				.Select(x => JsonConvert.DeserializeObject<BankCard>(x))
				.Where(x => x.OnlinePayType == onlinePayType)
				.ToList();
		}

		public static BankCard GetBankCard(Guid id, OnlinePayType onlinePayType)
		{
			// Searches only cards of the given payment type, so an id that belongs to another type
			// gives null.
			return GetBankCardList(onlinePayType).Find(x => x.Id == id);
		}

		/// <summary>
		/// The key includes the card Id, so saving a card with the same Id overwrites it.
		/// </summary>
		public static void SaveBankCard(BankCard card) => Util.SetSharedValueEncrypt(KeyBankCard + card.Id, JsonConvert.SerializeObject(card));

		public static void RemoveBankCard(Guid id)
		{
			Util.RemoveKey(KeyBankCard + id);
			// The default mark is removed together with the card it points to.
			if (GetBankCardDefault() == id) { SetString("BankCardDefault", null); }
		}

		public static Guid? GetBankCardDefault()
		{
			Guid id = GetGuid("BankCardDefault");
			// No stored default is returned as null instead of Guid.Empty.
			return id == Guid.Empty ? null : id;
		}

		public static void SetBankCardDefault(Guid id) => SetString("BankCardDefault", id.ToString());

		/// <summary>
		/// The caller's default applies until a value has been saved.
		/// </summary>
		public static bool GetCardOnlineSave(bool defaultValue) => Util.GetSharedBoolean(Key + "CardOnlineSave", defaultValue);

		public static void SetCardOnlineSave(bool value) => Util.SetSharedValue(Key + "CardOnlineSave", value);

		#endregion

		#region Миграции

		/// <summary>Зашифровать данные владельца и бонусной системы, хранившиеся версиями до 1229 открыто.</summary>
		public static void SharedPreferencesBonusAndOwnerEncrypt()
		{
			// Covers the owner phone, owner name and address keys plus every key in
			// BonusSystem.Keys.
			foreach (string key in new[] { Key + nameof(OwnerPhone), Key + nameof(OwnerName), Key + nameof(AddressName) }.Concat(BonusSystem.Keys))
			{
				string value = Util.GetSharedString(key, null);
				// A value is encrypted only when plain text is present and reading the key with
				// decryption gives null.
				if (UtilShared.IsNotNull(value) && Util.GetSharedStringDecrypt(key, null) == null) { Util.SetSharedValueEncrypt(key, value); }
			}
		}

		#endregion

		/// <summary>Бонусная система (личный кабинет клиента).</summary>
		public static class BonusSystem
		{
			const string Key = "BonusSystem.";

			/// <summary>
			/// ShouldReceivePromoActionsInfo and IsBonusWalletAvailable are stored unencrypted and
			/// are not in this list.
			/// </summary>
			internal static IEnumerable<string> Keys => new[] { nameof(CustomerId), nameof(Email), nameof(Birthday), nameof(UserCardNumber), nameof(UserCardTrack), nameof(BonusSum), nameof(BonusRankName), nameof(BonusRankPercent), nameof(WalletBalanceList) }.Select(x => Key + x);

			static string Get(string name) => Util.GetSharedStringDecrypt(Key + name, null);
			static void Set(string name, string value) => Util.SetSharedValueEncrypt(Key + name, value);

			/// <summary>Клиент авторизован в личном кабинете.</summary>
			public static bool IsActive => CustomerId != Guid.Empty && UtilShared.IsNotNull(OwnerPhone);

			/// <summary>
			/// Guid.Empty is written as null instead of as a Guid string.
			/// </summary>
			public static Guid CustomerId { get => Guid.TryParse(Get(nameof(CustomerId)), out Guid id) ? id : Guid.Empty; set => Set(nameof(CustomerId), value == Guid.Empty ? null : value.ToString()); }
			public static string Email { get => Get(nameof(Email)); set => Set(nameof(Email), value); }
			public static DateTime? Birthday { get => DateTime.TryParse(Get(nameof(Birthday)), null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime date) ? date : null; set => Set(nameof(Birthday), value?.ToString("o")); }
			public static bool ShouldReceivePromoActionsInfo { get => Util.GetSharedBoolean(Key + nameof(ShouldReceivePromoActionsInfo), false); set => Util.SetSharedValue(Key + nameof(ShouldReceivePromoActionsInfo), value); }
			public static string UserCardNumber { get => Get(nameof(UserCardNumber)); set => Set(nameof(UserCardNumber), value); }
			public static string UserCardTrack { get => Get(nameof(UserCardTrack)); set => Set(nameof(UserCardTrack), value); }
			/// <summary>
			/// Decimals use their own encrypted reader, which falls back to 0.
			/// </summary>
			public static decimal BonusSum { get => Util.GetSharedDecimalDecrypt(Key + nameof(BonusSum), 0); set => Util.SetSharedValueEncrypt(Key + nameof(BonusSum), value); }
			public static string BonusRankName { get => Get(nameof(BonusRankName)); set => Set(nameof(BonusRankName), value); }
			public static decimal BonusRankPercent { get => Util.GetSharedDecimalDecrypt(Key + nameof(BonusRankPercent), 0); set => Util.SetSharedValueEncrypt(Key + nameof(BonusRankPercent), value); }

			/// <summary>JSON списка List&lt;ApiDeliveryWorker.Bonus.WalletCodeInfo&gt;.</summary>
			public static string WalletBalanceList { get => Get(nameof(WalletBalanceList)); set => Set(nameof(WalletBalanceList), value); }

			/// <summary>Среди типов оплат есть оплата бонусами.</summary>
			public static bool IsBonusWalletAvailable { get => Util.GetSharedBoolean(Key + nameof(IsBonusWalletAvailable), false); set => Util.SetSharedValue(Key + nameof(IsBonusWalletAvailable), value); }

			/// <summary>Выйти из личного кабинета: данные клиента и признак загруженного архива заказов сбрасываются.</summary>
			public static void Logout()
			{
				// Every key in Keys is removed. The promo flag is not in that list, so it is reset
				// separately, and clearing the archive flag marks the order archive as not loaded.
				foreach (string key in Keys) { Util.RemoveKey(key); }
				ShouldReceivePromoActionsInfo = false;
				ArchiveIsload = false;
			}
		}

		/// <summary>Параметры обращения к API доставки.</summary>
		public static class Delivery
		{
			const string Key = "Delivery.";

			/// <summary>Таймаут запроса к API, мс.</summary>
			public static int RequestTimeout => 30000;

			/// <summary>Кэш токена доступа к API (JWT: заголовок.данные.подпись); null - нет или истек.</summary>
			public static string AccessTokenCash
			{
				get
				{
					string expires = Util.GetSharedString(Key + "AccessTokenExpires", null);
					// A token whose stored expiry has passed reads as null; when no expiry is
					// stored, the cached token is returned as it is.
					if (UtilShared.IsNotNull(expires) && DateTime.TryParse(expires, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime date) && date <= DateTime.Now) { return null; }
					return Util.GetSharedStringDecrypt(Key + nameof(AccessTokenCash), null);
				}
			}

			/// <summary>Запомнить токен доступа и срок его действия (null, null - сбросить кэш).</summary>
			public static void UpdateCashAccessToken(string accessToken, DateTime? expires)
			{
				// The token is written even when null. The expiry key is removed for null and
				// otherwise stored in round-trip format.
				Util.SetSharedValueEncrypt(Key + nameof(AccessTokenCash), accessToken);
				if (expires == null) { Util.RemoveKey(Key + "AccessTokenExpires"); }
				else { Util.SetSharedValue(Key + "AccessTokenExpires", expires.Value.ToString("o")); }
			}
		}
	}
}
