/*
 * Delivery terminal data with its weekly opening hours and the checks built on them: whether a
 * terminal can take an order at a given moment, the combined hours of several terminals on a date,
 * and the order in which terminals are listed. Hours are minutes from midnight for each weekday. A
 * shift that runs past midnight is checked against the previous day's entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LanviZa
{
	/// <summary>
	/// Часы работы на день недели (минуты от начала суток; To может быть больше 1440 - работа после полуночи)
	/// </summary>
	public class OpeningHourInfo
	{
		public DayOfWeek Day { get; set; }
		public bool Closed { get; set; }
		public bool AllDay { get; set; }
		public int From { get; set; }
		public int To { get; set; }
		public int DeliveryDurationInMinutes { get; set; }

		public override string ToString()
		{
			if (Closed) return "Закрыто";
			if (AllDay) return "Круглосуточно";
			// Hours wrap at 24 for display, so From 570 and To 1530 give "09:30 - 01:30".
			return $"{From / 60 % 24:00}:{From % 60:00} - {To / 60 % 24:00}:{To % 60:00}";
		}
	}

	/// <summary>
	/// Точка (кафе): доставка, самовывоз, бронирование
	/// </summary>
	public class DeliveryTerminal
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Address { get; set; }
		public string Region { get; set; }
		public string DeliveryGroupName { get; set; }
		public LocationInfo LocationInfo { get; set; }
		public List<OrderTypeEnum> OrderTypeList { get; set; }

		/// <summary>Разделы меню, которые готовит точка; null - все</summary>
		public List<Guid> DepartmentIdList { get; set; }
		public List<string> PhoneList { get; set; }
		public List<string> PaymentTypeList { get; set; }
		public List<OpeningHourInfo> OpeningHours { get; set; }
		public int SelfServiceDurationInMinutes { get; set; }
		public bool IsBookProhibited { get; set; }
		public bool IsOrderProhibited { get; set; }
		public bool? IsSelfInsideBookTable { get; set; }
		public bool OrderDateIsChange { get; set; }
		public DateTime? WorkBreakExpired { get; set; }

		// расчетные поля списка точек
		public float? Distance { get; set; }
		public string DistanceStr { get; set; }
		public string NotAvailableDescription { get; set; }
		public bool AvailableByProduct { get; set; }
		public bool AvailableByDistance { get; set; }
		public bool AvailableByWorkTime { get; set; }
		public bool AvailableByOrderType { get; set; }
		public bool IsWorkBreak { get; set; }

		[JsonIgnore]
		public string OpeningHoursStr => OpeningHour(DateTime.Now)?.ToString();

		/// <summary>
		/// Returns the first entry for that weekday, or null when the list is missing or has no
		/// entry for that day.
		/// </summary>
		public OpeningHourInfo OpeningHour(DateTime date) => OpeningHours?.Find(o => o.Day == date.DayOfWeek);

		/// <summary>
		/// Общие часы работы точек на дату: от самого раннего открытия до самого позднего закрытия
		/// </summary>
		public static OpeningHourInfo GetOpenHourAverage(List<DeliveryTerminal> terminalList, DateTime date)
		{
			List<OpeningHourInfo> hours = terminalList?.Select(t => t.OpeningHour(date)).Where(h => h != null).ToList();
			if (hours == null || hours.Count == 0)
			{
				return null;
			}
			List<OpeningHourInfo> open = hours.Where(h => !h.Closed).ToList();
			// Closed only if every found entry is closed. Otherwise it takes the earliest From,
			// the latest To and the shortest delivery time among the open entries; for example,
			// 600–1320 and 540–1260 give 540–1320.
			return new OpeningHourInfo
			{
				Day = date.DayOfWeek,
				Closed = open.Count == 0,
				AllDay = open.Any(h => h.AllDay),
				From = open.Count == 0 ? 0 : open.Min(h => h.From),
				To = open.Count == 0 ? 0 : open.Max(h => h.To),
				DeliveryDurationInMinutes = open.Count == 0 ? 0 : open.Min(h => h.DeliveryDurationInMinutes)
			};
		}

		/// <summary>
		/// Точка работает в указанное время и успевает выполнить заказ (приготовить или доставить) до закрытия
		/// </summary>
		public bool IsOpenByWorkTime(DateTime date, bool isSelfService)
		{
			// A terminal with no opening hours counts as always open.
			if (OpeningHours?.Any() != true)
			{
				return true;
			}
			OpeningHourInfo today = OpeningHour(date);
			OpeningHourInfo yesterday = OpeningHour(date.AddDays(-1));
			int minute = (int)(date - date.Date).TotalMinutes;

			bool IsOpen(OpeningHourInfo hour, int time)
			{
				if (hour == null || hour.Closed) return false;
				// An all-day entry covers only its own day: for yesterday the time is at least
				// 1440, so it never matches.
				if (hour.AllDay) return time < 1440;
				int duration = isSelfService ? SelfServiceDurationInMinutes : hour.DeliveryDurationInMinutes;
				// The order must also finish by closing time. With From 600, To 1380 and a
				// 60-minute delivery, 22:30 (1350) fails because 1410 exceeds 1380.
				return time >= hour.From && time + duration <= hour.To;
			}

			// Checks yesterday's hours with the time shifted by a day, so at 01:00 a shift with To
			// 1560 and a 30-minute delivery still accepts the order (1530 ≤ 1560).
			return IsOpen(today, minute) || IsOpen(yesterday, minute + 1440);
		}

		public DeliveryTerminal GetCopy() => JsonConvert.DeserializeObject<DeliveryTerminal>(JsonConvert.SerializeObject(this));

		/// <summary>
		/// Сначала доступные точки (тип заказа, блюда, расстояние, время работы), затем ближайшие
		/// </summary>
		public class AvialableComparer : IComparer<DeliveryTerminal>
		{
			private readonly bool byDistance;

			public AvialableComparer(bool byDistance)
			{
				this.byDistance = byDistance;
			}

			public int Compare(DeliveryTerminal x, DeliveryTerminal y)
			{
				// The arguments are swapped so that a higher rank sorts first.
				int result = Rank(y).CompareTo(Rank(x));
				if (result == 0 && byDistance)
				{
					// A missing distance sorts after every known one.
					result = (x.Distance ?? float.MaxValue).CompareTo(y.Distance ?? float.MaxValue);
				}
				// Ties fall back to the name in the current culture.
				return result != 0 ? result : string.Compare(x.Name, y.Name, StringComparison.CurrentCulture);
			}

			private static int Rank(DeliveryTerminal t)
			{
				// The weights make order type outweigh the other checks combined: a terminal that
				// passes only the order type check (4) ranks above one that passes products,
				// distance and work time (3).
				return (t.AvailableByOrderType ? 4 : 0)
					+ (t.AvailableByProduct && t.AvailableByDistance ? 2 : 0)
					+ (t.AvailableByWorkTime && !t.IsWorkBreak ? 1 : 0);
			}
		}
	}

	public class StopListItem
	{
		public Guid TerminalId { get; set; }
		public Guid ProductId { get; set; }
		public decimal Balance { get; set; }
	}
}
