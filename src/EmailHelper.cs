/*
 * Formats an order as a short HTML body and sends it through the configured email service,
 * returning the service's result. A local Line helper appends caption-and-value lines only for
 * non-empty values and HTML-encodes each value. The item lines and the totals follow.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace LanviZa
{
	/// <summary>
	/// Резервный канал заказа: письмо с заказом через почтовый сервис (ConfigExternal.EmailServiceExternal).
	/// </summary>
	public class EmailHelper
	{
		/// <summary>Отправить заказ письмом; true - письмо отправлено.</summary>
		public async Task<bool> SendOrderEmail(OrderRequest orderRequest, OrderInfo orderInfo)
		{
			// The order must be set, while customer, info, items, modifiers and payments may be
			// null.
			Order order = orderRequest.Order;
			StringBuilder html = new StringBuilder();
			void Line(string caption, string value)
			{
				if (UtilShared.IsNotNull(value)) { html.Append($"{caption}: {WebUtility.HtmlEncode(value)}<br>"); }
			}

			Line("Номер", orderInfo?.Number);
			Line("Клиент", orderRequest.Customer?.Name);
			Line("Телефон", orderRequest.Customer?.Phone ?? order.Phone);
			Line("Тип заказа", order.IsSelfService ? (orderRequest.IsSelfInside ? AppConfig.External.SelfServiceInsideText : "Самовывоз") : "Доставка");
			Line("Адрес", order.IsSelfService ? orderRequest.DeliveryRestaurantName : order.Address?.Name);
			Line("Дата", order.Date);
			Line("Комментарий", order.Comment);
			html.Append("<br>");
			foreach (OrderItem item in order.Items ?? Enumerable.Empty<OrderItem>())
			{
				string modifiers = string.Join(", ", item.Modifiers?.Select(x => x.Name) ?? Enumerable.Empty<string>());
				// Each item reads name, modifiers in brackets, x amount, then the sum. The amount
				// shows at most two decimals, e.g. 1.5 or 2.
				html.Append($"{WebUtility.HtmlEncode(item.Name)}{(UtilShared.IsNotNull(modifiers) ? $" ({WebUtility.HtmlEncode(modifiers)})" : string.Empty)} x {item.Amount:0.##} = {UtilShared.ToCurrencyStr(item.Sum, true)}<br>");
			}
			html.Append("<br>");
			Line("Сумма", UtilShared.ToCurrencyStr(order.FullSum, true));
			// Discount and bonus lines appear only when they are non-zero.
			if (orderRequest.Discount != 0) { Line("Скидка", UtilShared.ToCurrencyStr(orderRequest.Discount, true)); }
			if (orderRequest.Bonus != 0) { Line("Бонусы", UtilShared.ToCurrencyStr(orderRequest.Bonus, true)); }
			Line("Оплата", string.Join(", ", order.PaymentItems?.Select(x => $"{x.PaymentType?.Name} {UtilShared.ToCurrencyStr(x.Sum, true)}") ?? Enumerable.Empty<string>()));

			return await ApiEmailWorker.Send(AppConfig.External.EmailServiceExternal, AppLocalization.EmailHelper.SubjectOrderNew, html.ToString());
		}
	}
}
