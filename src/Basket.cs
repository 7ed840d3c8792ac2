/*
 * Models one row of the basket list: either a product line with count, sum and modifiers, or a
 * service row whose ItemType decides which footer or hint fields matter. Every instance gets a
 * fresh Guid when constructed, so rows without a product can still be told apart. IsSaleByTerminal
 * and GetModifierStr derive availability and display text from the stored data on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanviZa
{
	/// <summary>
	/// Строка корзины: блюдо (Product) либо служебная строка списка корзины (итог, подсказка, подарок, допродажа)
	/// </summary>
	public class Basket
	{
		public Basket()
		{
			// The typed constructor chains here, so every row gets an id whichever constructor is
			// used.
			Id = Guid.NewGuid();
		}

		public Basket(BasketItemType ItemType) : this()
		{
			this.ItemType = ItemType;
		}

		public Guid Id { get; set; }
		public BasketItemType ItemType { get; set; }
		public Product Product { get; set; }
		public int Count { get; set; }
		public decimal Sum { get; set; }
		public int Order { get; set; }
		public List<OrderItemModifier> ModifierList { get; set; }

		/// <summary>Подарок добавлен в корзину автоматически</summary>
		public bool IsAutoAdd { get; set; }
		/// <summary>Блюдо продается в активных точках (AppSettings.TerminalIdActiveList): запрещено к продаже не во всех</summary>
		public bool IsSaleByTerminal
		{
			get
			{
				List<Guid> terminalIdList = AppSettings.TerminalIdActiveList;
				// A row without a Product is never saleable, and a missing active-terminal list or
				// prohibition list counts as saleable. Example: active terminals {A, B} and
				// prohibited {A}: Except leaves {B}, so the result is true. With prohibited {A, B}
				// nothing remains, so the result is false.
				return Product != null && (terminalIdList == null || Product.ProhibitedToSaleOn == null || terminalIdList.Except(Product.ProhibitedToSaleOn.Select(t => t.TerminalId)).Any());
			}
		}

		public Guid? ProgramId { get; set; }
		public Guid? SourceActionId { get; set; }

		// итог корзины (Footer)
		public List<ApiDeliveryWorker.Bonus.WalletCodeInfo> BonusAvailableList { get; set; }
		public decimal Discount { get; set; }
		public decimal? DiscountByPromoCode { get; set; }
		public decimal ServiceFee { get; set; }
		public string ServiceFeeName { get; set; }
		public decimal DeliverySum { get; set; }
		public string CheckinResultProblem { get; set; }
		public string CheckCreateOrderProblem { get; set; }
		public string Hint { get; set; }

		/// <summary>
		/// Модификаторы строкой: "Группа: модификатор x2, ..."
		/// </summary>
		public string GetModifierStr(bool showGroupName)
		{
			if (ModifierList == null)
			{
				// A null modifier list gives an empty string rather than null.
				return string.Empty;
			}
			// Modifiers with an amount of zero or less are skipped. The amount is shown only above
			// 1, with up to three decimals. Example: group "Sauce", name "Cheese", amount 2 gives
			// "Sauce: Cheese x2", and amount 1.5 gives "x1.5".
			return string.Join(", ", ModifierList.Where(m => m.Amount > 0).Select(m =>
				(showGroupName && UtilShared.IsNotNull(m.GroupName) ? $"{m.GroupName}: " : string.Empty)
				+ m.Name + (m.Amount > 1 ? $" x{m.Amount:0.###}" : string.Empty)));
		}
	}

	public class OrderItemModifier
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Code { get; set; }
		public string Category { get; set; }
		public Guid OrderItemId { get; set; }
		public Guid? GroupId { get; set; }
		public string GroupName { get; set; }
		public decimal Amount { get; set; }
		public decimal FreeQuantity { get; set; }
		public decimal Price { get; set; }
		public decimal Sum { get; set; }
		public string VatCode { get; set; }
	}
}
