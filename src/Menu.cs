using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LanviZa
{
	/// <summary>
	/// Общее для блюда и модификатора: цены по терминалам, запреты продажи, пищевая ценность
	/// </summary>
	public abstract class NomenclatureItem
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Code { get; set; }
		public string Category { get; set; }
		public string Description { get; set; }
		public decimal Price { get; set; }
		public decimal Weight { get; set; }
		public decimal FiberFullAmount { get; set; }
		public decimal FatFullAmount { get; set; }
		public decimal CarbohydrateFullAmount { get; set; }
		public decimal EnergyFullAmount { get; set; }
		public string VatCode { get; set; }

		/// <summary>Терминалы, в которых продажа запрещена</summary>
		public List<TerminalItem> ProhibitedToSaleOn { get; set; }

		/// <summary>Цены, отличные от базовой, по терминалам</summary>
		public List<TerminalItem> DifferentPricesOn { get; set; }

		public bool Unavailable { get; set; }
		public decimal PriceByTerminalCalc { get; set; }

		/// <summary>
		/// Цена для активных терминалов (AppSettings.TerminalIdActiveList), иначе базовая
		/// </summary>
		public decimal GetPriceByTerminal()
		{
			List<Guid> terminalIdList = AppSettings.TerminalIdActiveList;
			if (terminalIdList?.Any() == true && DifferentPricesOn != null)
			{
				// Takes the first positive price whose terminal is active, in list order. Zero or
				// negative prices are passed over, falling back to the base Price.
				TerminalItem price = DifferentPricesOn.FirstOrDefault(p => p.Price > 0 && terminalIdList.Contains(p.TerminalId));
				if (price != null)
				{
					return price.Price;
				}
			}
			// Also reached when no terminal is active or there are no special prices.
			return Price;
		}
	}

	public class TerminalItem
	{
		public Guid TerminalId { get; set; }
		public decimal Price { get; set; }
	}

	/// <summary>
	/// Окно времени, в которое блюдо можно заказать (минуты от начала суток; Day = null - каждый день)
	/// </summary>
	public class OrderTimeItem
	{
		public DayOfWeek? Day { get; set; }
		public int From { get; set; }
		public int To { get; set; }

		/// <summary>
		/// A null Day matches every day of the week.
		/// </summary>
		public bool IsDay(DateTime date) => Day == null || Day == date.DayOfWeek;
	}

	public class Product : NomenclatureItem
	{
		public Guid ImageId { get; set; }
		public string ImageUrl { get; set; }
		public string UploadDate { get; set; }
		public Guid StickerImageId { get; set; }
		public string StickerImageUrl { get; set; }
		public string StickerImageUploadDate { get; set; }

		/// <summary>
		/// Guid.Empty means there is no image. The value is computed, so it is left out of JSON.
		/// </summary>
		[JsonIgnore]
		public bool IsImageExist => ImageId != Guid.Empty;

		[JsonIgnore]
		public bool IsStickerImageExist => StickerImageId != Guid.Empty;

		/// <summary>Группа меню (категория), к которой относится блюдо</summary>
		public Guid? ParentGroup { get; set; }
		public string ParentGroupName { get; set; }

		/// <summary>Категория для заголовков списка (заполняется при чтении меню)</summary>
		public Guid Key { get; set; }
		public string KeyName { get; set; }

		public bool IsIncludedInMenu { get; set; }
		public bool WithModifierSwitcher { get; set; }
		public bool OpenCardBeforeBasket { get; set; }
		public bool IsExcise { get; set; }
		public bool IsPriceModifier { get; set; }
		public bool IsDeliveryService { get; set; }
		public bool IsServiceFee { get; set; }
		public bool WeightHidden { get; set; }
		/// <summary>
		/// Defaults to 1 so that a missing value leaves the weight unchanged.
		/// </summary>
		public decimal WeightScale { get; set; } = 1;
		public MeasureTypeEnum? MeasureType { get; set; }

		/// <summary>0 - без ограничения</summary>
		public int MaxCountInOrder { get; set; }
		public List<OrderTypeEnum> OrderTypeTagList { get; set; }

		/// <summary>Метки блюда (острое, вегетарианское...): фильтры списка блюд</summary>
		public List<string> TagList { get; set; }

		public string KodIkpu { get; set; }
		public string PackageCode { get; set; }

		public List<OrderTimeItem> OrderTimeAvailable { get; set; }
		public string OrderTimeRejectMessage { get; set; }

		/// <summary>Модификаторы блюда; Count - количество по умолчанию</summary>
		public List<ModifierEx> ModifierExList { get; set; }

		public decimal ModifierDefaultSumByTerminalCalc { get; set; }

		/// <summary>Вес с модификаторами по умолчанию для списка ("300 г")</summary>
		[JsonIgnore]
		public string WeightWithModifier
		{
			get
			{
				// Modifiers with zero count or no Modifier add nothing. WeightScale, 1 by default,
				// multiplies the total: (0.25 + 2 × 0.05) × 1 = 0.35.
				decimal weight = (Weight + (ModifierExList?.Where(m => m.Count > 0).Sum(m => m.Modifier?.Weight * m.Count) ?? 0)) * WeightScale;
				switch (MeasureType)
				{
					// With no measure type the weight is read as kilograms, so 0.35 shows as "350
					// г" and 1.2 shows as "1.2 кг".
					case null: return weight >= 1 ? $"{weight:0.###} кг" : $"{Math.Round(weight * 1000):0} г";
					case MeasureTypeEnum.Kilogram: return $"{weight:0.###} кг";
					case MeasureTypeEnum.Milliliter: return $"{weight:0.###} мл";
					case MeasureTypeEnum.Liter: return $"{weight:0.###} л";
					default: return $"{weight:0.###} г";
				}
			}
		}

		public void PriceByTerminalUpdate() => PriceByTerminalCalc = GetPriceByTerminal();

		/// <summary>
		/// Сумма модификаторов, выбранных по умолчанию, по ценам активных терминалов
		/// </summary>
		public decimal GetModifierDefaultSumByTerminal()
		{
			// Only units above FreeQuantity are charged: Count 3, FreeQuantity 1 and price 50 give
			// 100. Max keeps a larger free quantity from making the sum negative.
			return ModifierExList?.Where(m => m.Count > 0 && m.Modifier != null)
				.Sum(m => m.Modifier.GetPriceByTerminal() * Math.Max(0, m.Count - m.FreeQuantity)) ?? 0;
		}

		public void ModifierDefaultSumByTerminalUpdate() => ModifierDefaultSumByTerminalCalc = GetModifierDefaultSumByTerminal();

		public bool IsOrderTimeAvailable(DateTime date)
		{
			// A null or empty list means the product can be ordered at any time.
			if (OrderTimeAvailable?.Any() != true)
			{
				return true;
			}
			// Minutes since midnight, so 13:45 gives 825. Both window bounds are inclusive.
			int minute = (int)(date - date.Date).TotalMinutes;
			return OrderTimeAvailable.Any(t => t.IsDay(date) && minute >= t.From && minute <= t.To);
		}

		public string GetOrderTimeAvailableStr(DateTime date)
		{
			// Windows for other days are left out. From 600 and To 1290 read "с 10:00 до 21:30". A
			// null list yields an empty string.
			return string.Join(", ", OrderTimeAvailable?.Where(t => t.IsDay(date))
				.Select(t => $"с {t.From / 60:00}:{t.From % 60:00} до {t.To / 60:00}:{t.To % 60:00}") ?? Enumerable.Empty<string>());
		}
	}

	public class ProductEx
	{
		public enum ItemType
		{
			FooterByCategory = 1
		}

		public ProductEx(Product product, Group group = null)
		{
			Product = product;
			Group = group;
		}

		public Product Product { get; set; }

		/// <summary>null - строка блюда</summary>
		public Group Group { get; set; }
		public ItemType Kind { get; set; }
		public bool IsFirstInGroup { get; set; }
	}

	/// <summary>
	/// Раздел меню (департамент) или группа меню (ParentGroup - раздел)
	/// </summary>
	public class Group
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Code { get; set; }
		public string Description { get; set; }
		public Guid ImageId { get; set; }
		public string ImageUrl { get; set; }
		public string UploadDate { get; set; }

		[JsonIgnore]
		public bool IsImageExist => ImageId != Guid.Empty;

		public int Order { get; set; }
		public Guid? ParentGroup { get; set; }
		public List<string> LinkList { get; set; }
		public bool IsIncludedInMenu { get; set; }
		public bool IsActionList { get; set; }

		/// <summary>Закрытое меню - только для авторизованных клиентов</summary>
		public bool IsPrivateMenu { get; set; }
	}

	public enum ModifierType
	{
		Switcher = 0,
		Radio = 1,
		Check = 2,
		Count = 3
	}

	public class Modifier : NomenclatureItem
	{
		/// <summary>Группа модификаторов (null - одиночный модификатор)</summary>
		public Guid? GroupId { get; set; }

		/// <summary>
		/// Stores this modifier's terminal price in PriceByTerminalCalc.
		/// </summary>
		public void ModifierDefaultSumByTerminalUpdate() => PriceByTerminalCalc = GetPriceByTerminal();
	}

	/// <summary>
	/// Модификатор в карточке блюда: одиночный или элемент группы (IsGroup), с ограничениями количества
	/// </summary>
	public class ModifierEx
	{
		public Modifier Modifier { get; set; }
		public ModifierType Type { get; set; }
		public Guid GroupId { get; set; }
		public string GroupName { get; set; }

		[JsonIgnore]
		public string Name => Modifier?.Name;

		public bool IsGroup { get; set; }
		public bool Required { get; set; }
		public bool IsChecked { get; set; }
		public decimal Count { get; set; }
		public decimal FreeQuantity { get; set; }

		/// <summary>Для элемента группы - ограничения группы</summary>
		public int MinAmount { get; set; }
		public int MaxAmount { get; set; }
	}
}
