/*
 * Data shapes for organization contacts, promotions, news, stored push messages, bonus
 * transactions and guest cards, as received from the server and shown in lists. Only
 * MarketingAction and News compute anything: whether an image is present, and whether a promotion
 * is active at a given moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LanviZa
{
	public class OrganizationInfo
	{
		public Guid Id { get; set; }
		public string LogoUrl { get; set; }
		public string LoyalityLogoUrl { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }
		public string HomePage { get; set; }
		public string Address { get; set; }
		public string Description { get; set; }
		public List<string> PhoneList { get; set; }

		/// <summary>Телефоны для показа (PhoneList - для набора)</summary>
		public List<string> PhoneOriginalList { get; set; }
		public List<string> EmailList { get; set; }
		public List<string> HomePageList { get; set; }
		public LocationInfo Location { get; set; }
	}

	/// <summary>
	/// Акция
	/// </summary>
	public class MarketingAction
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public Guid SmallImageId { get; set; }
		public string SmallImageUrl { get; set; }
		public Guid ImageId { get; set; }
		public string ImageUrl { get; set; }
		public string UploadDate { get; set; }

		/// <summary>
		/// Computed and excluded from JSON; true when either the large or the small image id is
		/// set, even if the matching URL is empty.
		/// </summary>
		[JsonIgnore]
		public bool IsImageExist => ImageId != Guid.Empty || SmallImageId != Guid.Empty;

		public decimal Price { get; set; }
		public DateTime? PeriodFrom { get; set; }

		/// <summary>Дата окончания включительно (без времени - до конца дня)</summary>
		public DateTime? PeriodTo { get; set; }
		public List<string> LinkList { get; set; }
		public List<Guid> ProductIdList { get; set; }

		/// <summary>Разделы меню и точки, где действует акция; null - все</summary>
		public List<Guid> DepartmentIdList { get; set; }
		public List<Guid> TerminalIdList { get; set; }

		/// <summary>
		/// Both ends are inclusive and a missing end leaves that side open. A PeriodTo whose time
		/// is exactly midnight is stretched to the last tick of that day, so a moment at 23:59 on
		/// that day still counts; a PeriodTo with a time such as 18:00 is compared as it is.
		/// </summary>
		public bool IsActive(DateTime date)
		{
			return (PeriodFrom == null || date >= PeriodFrom.Value)
				&& (PeriodTo == null || date <= (PeriodTo.Value.TimeOfDay == TimeSpan.Zero ? PeriodTo.Value.AddDays(1).AddTicks(-1) : PeriodTo.Value));
		}
	}

	public class News
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string Date { get; set; }
		public string FullUrl { get; set; }
		public Guid? ImageId { get; set; }
		public string ImageUrl { get; set; }

		/// <summary>
		/// Needs a non-empty id and a URL that UtilShared.IsNotNull accepts, whereas
		/// MarketingAction checks only the ids.
		/// </summary>
		[JsonIgnore]
		public bool IsImageExist => ImageId != null && ImageId != Guid.Empty && UtilShared.IsNotNull(ImageUrl);
	}

	/// <summary>
	/// Push-сообщение, сохраненное на телефоне
	/// </summary>
	public class Message
	{
		public Guid Id { get; set; }

		/// <summary>"news", "order", "balance"</summary>
		public string Type { get; set; }
		public string Title { get; set; }
		public string Body { get; set; }
		public string Url { get; set; }
		public DateTime Date { get; set; }
		public Guid? OrderId { get; set; }
		public ApiDeliveryWorker.State OrderState { get; set; }
		public string OrderStatus { get; set; }
	}

	public class BonusTransaction
	{
		public string WalletName { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Measure { get; set; }
		public decimal Sum { get; set; }
		public DateTime? Date { get; set; }

		// итоги для строки-подвала списка
		public decimal FooterSumInc { get; set; }
		public decimal FooterSumDec { get; set; }
	}

	public class GuestCardInfo
	{
		public string Number { get; set; }
		public string Track { get; set; }
	}
}
