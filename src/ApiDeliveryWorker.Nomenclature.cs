/*
 * Fetches the app settings and reference lists (cities, menu, points, promotions, organization
 * info, delivery intervals, stop list, streets, payment types, work breaks) through SendAsync GET
 * calls with no extra arguments and no body, and declares their response types. Each result passes
 * through Ok, so a caller gets null both when no verified response arrives and when the API
 * reports a non-Ok ErrorCode. Every list response derives from RevisionResponse, which adds a
 * Revision number next to the data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanviZa
{
	public static partial class ApiDeliveryWorker
	{
		#region Настройки и справочники

		/// <summary>
		/// Получить настройки приложения
		/// </summary>
		/// <returns>Настройки, null - не удалось получить</returns>
		public static async Task<ConfigExternal> GetConfigAsync()
		{
			// Unlike the other getters, this one unwraps the response and returns only Config. The
			// null-conditional turns a failed call into null rather than an exception.
			return Ok(await SendAsync<GetConfigResponse>("GET", "getConfig", null, null, "Ошибка при получении настроек приложения"))?.Config;
		}

		/// <summary>
		/// The whole response is returned, so the caller gets the Revision along with the list.
		/// </summary>
		public static async Task<GetCityListResponse> GetCityListAsync()
		{
			return Ok(await SendAsync<GetCityListResponse>("GET", "getCityList", null, null, "Ошибка при получении списка городов"));
		}

		/// <summary>
		/// With no post object, SendAsync signs only the canonical request string, not a body.
		/// </summary>
		public static async Task<GetNomenclatureResponse> GetNomenclatureAsync()
		{
			return Ok(await SendAsync<GetNomenclatureResponse>("GET", "getNomenclature", null, null, "Ошибка при получении меню"));
		}

		public static async Task<GetTerminalListResponse> GetTerminalListAsync()
		{
			return Ok(await SendAsync<GetTerminalListResponse>("GET", "getTerminalList", null, null, "Ошибка при получении списка точек"));
		}

		public static async Task<GetActionListResponse> GetActionListAsync()
		{
			return Ok(await SendAsync<GetActionListResponse>("GET", "getActionList", null, null, "Ошибка при получении списка акций"));
		}

		public static async Task<GetOrganizationInfoResponse> GetOrganizationInfoAsync()
		{
			return Ok(await SendAsync<GetOrganizationInfoResponse>("GET", "getOrganizationInfo", null, null, "Ошибка при получении информации об организации"));
		}

		public static async Task<GetDeliveryIntervalListListResponse> GetDeliveryIntervalListAsync()
		{
			return Ok(await SendAsync<GetDeliveryIntervalListListResponse>("GET", "getDeliveryIntervalList", null, null, "Ошибка при получении интервалов доставки"));
		}

		public static async Task<GetStopListResponse> GetStopListAsync()
		{
			// The stop list arrives as a plain reference list with its own Revision. Any filtering
			// of the menu by it happens outside this file.
			return Ok(await SendAsync<GetStopListResponse>("GET", "getStopList", null, null, "Ошибка при получении стоп-листа"));
		}

		public static async Task<GetStreetListResponse> GetStreetListAsync()
		{
			return Ok(await SendAsync<GetStreetListResponse>("GET", "getStreetList", null, null, "Ошибка при получении списка улиц"));
		}

		public static async Task<GetPaymentTypeListResponse> GetPaymentTypeListAsync()
		{
			return Ok(await SendAsync<GetPaymentTypeListResponse>("GET", "getPaymentTypeList", null, null, "Ошибка при получении типов оплаты"));
		}

		public static async Task<GetWorkBreakListResponse> GetWorkBreakListAsync()
		{
			return Ok(await SendAsync<GetWorkBreakListResponse>("GET", "getWorkBreakList", null, null, "Ошибка при получении перерывов в работе точек"));
		}

		#endregion

		#region Ответы

		/// <summary>
		/// Derives directly from DeliveryResponse, so settings carry no Revision.
		/// </summary>
		public class GetConfigResponse : DeliveryResponse
		{
			public ConfigExternal Config { get; set; }
		}

		/// <summary>
		/// Ответ со справочником и его ревизией
		/// </summary>
		public class RevisionResponse : DeliveryResponse
		{
			/// <summary>
			/// Sent with each reference list. Nothing in this file reads or compares it.
			/// </summary>
			public long Revision { get; set; }
		}

		public class GetCityListResponse : RevisionResponse
		{
			public List<City> CityList { get; set; }
		}

		/// <summary>
		/// Departments and groups share the Group type and arrive as two separate lists next to the
		/// products.
		/// </summary>
		public class Nomenclature
		{
			public List<Group> DepartmentList { get; set; }
			public List<Group> GroupList { get; set; }
			public List<Product> ProductList { get; set; }
		}

		public class GetNomenclatureResponse : RevisionResponse
		{
			public Nomenclature Nomenclature { get; set; }
		}

		public class GetTerminalListResponse : RevisionResponse
		{
			public List<DeliveryTerminal> TerminalList { get; set; }
		}

		public class GetActionListResponse : RevisionResponse
		{
			public List<MarketingAction> ActionList { get; set; }
		}

		public class GetOrganizationInfoResponse : RevisionResponse
		{
			public OrganizationInfo OrganizationInfo { get; set; }
		}

		public class GetDeliveryIntervalListListResponse : RevisionResponse
		{
			public List<DeliveryInterval> DeliveryIntervalList { get; set; }
		}

		public class GetStopListResponse : RevisionResponse
		{
			public List<StopListItem> StopList { get; set; }
		}

		public class GetStreetListResponse : RevisionResponse
		{
			public List<Street> StreetList { get; set; }
		}

		public class GetPaymentTypeListResponse : RevisionResponse
		{
			public List<PaymentType> PaymentTypeList { get; set; }
		}

		/// <summary>
		/// Перерыв в работе точки: начало по времени сервера и длительность в минутах
		/// </summary>
		public class WorkBreak
		{
			/// <summary>
			/// Ties the break to a point by its id from the terminal list.
			/// </summary>
			public Guid TerminalId { get; set; }
			public DateTime ServerBreakStart { get; set; }
			public int Pause { get; set; }
		}

		public class GetWorkBreakListResponse : RevisionResponse
		{
			/// <summary>
			/// The server's current time comes in the same response as the breaks, which are also
			/// given in server time.
			/// </summary>
			public DateTime ServerTime { get; set; }
			public List<WorkBreak> WorkBreakList { get; set; }
		}

		#endregion
	}
}
