/*
 * Fetches news, reviews and contacts by calling ApiDeliveryWorker.SendAsync with a GET method
 * name, an optional query fragment and an error text. Each response goes through
 * ApiDeliveryWorker.Ok, and the list is taken from the typed response. When Ok gives null, the
 * method returns a null list and does not throw.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DmCloud;

namespace LanviZa
{
	/// <summary>
	/// Прочие данные API доставки: новости, отзывы, контакты
	/// </summary>
	public static class ApiOtherWorker
	{
		public static async Task<List<News>> GetNewsListAsync()
		{
			return ApiDeliveryWorker.Ok(await ApiDeliveryWorker.SendAsync<GetNewsListResponse>("GET", "getNewsList", null, null, "Ошибка при получении новостей"))?.NewsList;
		}

		public static async Task<List<Review>> GetReviewListAsync()
		{
			return ApiDeliveryWorker.Ok(await ApiDeliveryWorker.SendAsync<GetReviewListResponse>("GET", "getReviewList", null, null, "Ошибка при получении отзывов"))?.ReviewList;
		}

		public static async Task<List<Contact>> GetContactListAsync(Guid cityId)
		{
			// The city filter is passed as a ready query fragment starting with '&'. The news and
			// review calls pass null here.
			return ApiDeliveryWorker.Ok(await ApiDeliveryWorker.SendAsync<GetContactListResponse>("GET", "getContactList", $"&cityId={cityId}", null, "Ошибка при получении контактов"))?.ContactList;
		}

		public class GetNewsListResponse : ApiDeliveryWorker.DeliveryResponse
		{
			public List<News> NewsList { get; set; }
		}

		public class GetReviewListResponse : ApiDeliveryWorker.DeliveryResponse
		{
			public List<Review> ReviewList { get; set; }
		}

		public class GetContactListResponse : ApiDeliveryWorker.DeliveryResponse
		{
			public List<Contact> ContactList { get; set; }
		}
	}
}
