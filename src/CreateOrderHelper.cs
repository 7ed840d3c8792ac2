/*
 * Collects checkout choices (customer, delivery or pickup, terminal, basket, bonuses and payment)
 * and turns them into an OrderRequest in PrepareOrderRequest. That method reads and writes the
 * shared AppSettings. It may store the current address and owner, then builds one order item per
 * basket line and appends delivery and service-fee lines. After that it applies bonus discounts
 * from a check-in result and adds a single payment item for whatever amount remains. Set the
 * properties before the call; BasketList is loaded from the database if it is left null.
 */
using static LanviZa.ApiDeliveryWorker.Bonus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanviZa
{
    public class CreateOrderHelper
    {
        public string Phone { get; set; }

        public string Name { get; set; }

        public bool IsSelfService { get; set; }
        public bool IsSelfInside { get; set; }

        public Address Address { get; set; }

        public DeliveryTerminal Terminal { get; set; }

        public int PersonsCount { get; set; }

        public string Comment { get; set; }

        public bool IsManualDeliveryDate { get; set; }

        public DateTime DeliveryDate { get; set; }

        public string PaymentTypeCode { get; set; }

        public string PaymentTypeName { get; set; }

        public bool PromocodeApplied { get; set; }
        public bool NoCall { get; set; }
        public string ContactlessDescription { get; set; }
        public string BookTable { get; set; }
        public DeliveryServiceProductInfo DeliveryServiceProduct { get; set; }
        public DeliveryServiceProductInfo ServiceFeeProduct { get; set; }

        /// <summary>
        /// Result of an earlier bonus check-in. The discounts in its OrderItemList are matched to
        /// order items by OrderItemId.
        /// </summary>
        public CheckinResultResponse CheckinResult { get; set; }

        /// <summary>
        /// Wallet payments that are copied into the request. Their Sum values add up to
        /// request.Bonus, but only when CheckinResult is set.
        /// </summary>
        public List<WalletCodeInfo> BonusPaymentList { get; set; }

        /// <summary>
        /// Sent to the server as the enum member's name, not its number.
        /// </summary>
        public RequestSourceEnum RequestSource { get; set; }

        public List<Basket> BasketList { get; set; }

        public string CustomCheckFirst { get; set; }

        public string CustomCheckSecond { get; set; }

        /// <summary>
        /// Throws when the basket produces no items. Side effects: it may call Address.InitName,
        /// update the address and owner fields in AppSettings, and fill BasketList.
        /// </summary>
        public OrderRequest PrepareOrderRequest()
        {
            OrderRequest request = new OrderRequest { VerClient = AppSettings.VersionCode };
            Guid? terminalId = null;

            // Delivery only. A missing address name is generated, and an address that has a
            // LocalId is saved in AppSettings as the current one.
            if (!IsSelfService && Address != null)
            {
                if (UtilShared.IsNull(Address.Name))
                {
                    Address.InitName(true);
                }
                if (Address.LocalId.HasValue)
                {
                    AppSettings.AddressId = new Guid(Address.LocalId.ToString());
                    AppSettings.AddressName = Address.Name;
                }
            }
            if (Terminal != null)
            {
                terminalId = Terminal.Id;
            }

            // Without an active bonus system, the phone and name entered here become the stored
            // owner. With one, the stored owner details are kept and sent instead.
            if (!AppSettings.BonusSystem.IsActive)
            {
                AppSettings.OwnerPhone = Phone;
                AppSettings.OwnerName = Name;
            }
            request.Customer = new Customer { Phone = AppSettings.OwnerPhone, Name = AppSettings.OwnerName, Email = AppSettings.BonusSystem.Email };
            if (AppSettings.BonusSystem.Birthday != null)
            {
                // Formats the birthday as year-month-day, for example 1990-05-17.
                request.Customer.BirthdayStr = $"{AppSettings.BonusSystem.Birthday:yyyy-MM-dd}";
            }

            // Also sends the bonus customer id. The birthday and email repeat what was already set
            // above.
            if (AppSettings.BonusSystem.IsActive)
            {
                if (AppSettings.BonusSystem.Birthday != null)
                {
                    request.Customer.BirthdayStr = $"{AppSettings.BonusSystem.Birthday:yyyy-MM-dd}";
                }
                request.Customer.Email = AppSettings.BonusSystem.Email;
                request.Customer.Id = AppSettings.BonusSystem.CustomerId;
            }
            if (BasketList == null)
            {
                BasketList = DatabaseHelper.GetBasketList();
            }

            decimal sum = 0;
            List<OrderItem> items = new List<OrderItem>();
            // Amount is the count times the weight scale, and Sum is the terminal price times
            // Amount. For example, 2 × 0.5 at a price of 300 gives Amount 1 and Sum 300. The
            // running total adds basket.Sum, not this item Sum.
            foreach (Basket basket in BasketList)
            {
                OrderItem orderItem = new OrderItem
                {
                    Id = basket.Product.Id,
                    OrderItemId = basket.Id,
                    Code = basket.Product.Code ?? string.Empty,
                    Category = basket.Product.Category ?? string.Empty,
                    Name = basket.Product.Name,
                    Amount = basket.Count * basket.Product.WeightScale,
                    Modifiers = basket.ModifierList,
                };
                orderItem.Sum = basket.Product.GetPriceByTerminal() * orderItem.Amount;

                // Optional tax and classification codes are copied only when the product has them.
                if (basket.Product?.VatCode != null)
                {
                    orderItem.VatCode = basket.Product.VatCode;
                }
                if (!string.IsNullOrEmpty(basket.Product?.KodIkpu))
                {
                    orderItem.KodIkpu = basket.Product.KodIkpu;
                }
                if (!string.IsNullOrEmpty(basket.Product?.PackageCode))
                {
                    orderItem.PackageCode = basket.Product.PackageCode;
                }

                items.Add(orderItem);

                sum += basket.Sum;
            }

            // The list is never null here, so only an empty basket reaches the throw.
            if (items == null || items.Count == 0)
            {
                throw new Exception("Exception. Отсутствуют блюда для отправки заказа");
            }

            // FullSum starts as the basket total. The delivery and service-fee lines below raise
            // it.
            Order order = new Order
            {
                FullSum = sum,
                Phone = AppSettings.OwnerPhone,
                DateCreate = DateTime.Now,
                Items = items,
                IsSelfService = IsSelfService,
                OrderType = OrderType.DeliveryOrder,
                PersonsCount = PersonsCount,
                Comment = Comment
            };

            // A positive delivery charge becomes a separate item with Amount 1. Its OrderItemId is
            // the product id, so check-in discounts can match it. Codes come from the local
            // product when one is found.
            if ((DeliveryServiceProduct?.ProductSum ?? 0) > 0)
            {
                sum += DeliveryServiceProduct.ProductSum;
                order.FullSum = sum;

                OrderItem orderItem = new OrderItem
                {
                    Id = DeliveryServiceProduct.ProductId,
                    Code = DeliveryServiceProduct.ProductCode,
                    Category = DeliveryServiceProduct.ProductCategory,
                    Sum = DeliveryServiceProduct.ProductSum,
                    Name = DeliveryServiceProduct.ProductName,
                    Amount = 1,
                    IsDeliveryService = true,
                    OrderItemId = DeliveryServiceProduct.ProductId
                };

                Product sProduct = DatabaseHelper.GetProduct(DeliveryServiceProduct.ProductId);
                if (sProduct != null)
                {
                    orderItem.KodIkpu = sProduct.KodIkpu;
                    orderItem.PackageCode = sProduct.PackageCode;
                }
                order.Items.Add(orderItem);
            }

            // The service fee is handled the same way as the delivery charge: a positive sum adds
            // one flagged item and raises the total.
            if ((ServiceFeeProduct?.ProductSum ?? 0) > 0)
            {
                sum += ServiceFeeProduct.ProductSum;
                order.FullSum = sum;

                OrderItem orderItem = new OrderItem
                {
                    Id = ServiceFeeProduct.ProductId,
                    Code = ServiceFeeProduct.ProductCode,
                    Category = ServiceFeeProduct.ProductCategory,
                    Sum = ServiceFeeProduct.ProductSum, 
                    Name = ServiceFeeProduct.ProductName, 
                    Amount = 1,
                    IsServiceFee = true,
                    OrderItemId = ServiceFeeProduct.ProductId
                };

                Product sfProduct = DatabaseHelper.GetProduct(ServiceFeeProduct.ProductId);
                if (sfProduct != null)
                {
                    orderItem.KodIkpu = sfProduct.KodIkpu;
                    orderItem.PackageCode = sfProduct.PackageCode;
                }
                order.Items.Add(orderItem);
            }

            // Written with seconds and the local UTC offset, in the form yyyy-MM-dd HH:mm:ss
            // +03:00.
            order.Date = $"{DeliveryDate:yyyy-MM-dd HH:mm:ss zzz}";

            // Keeps the customer's own comment before any warning is appended.
            order.CommentOriginal = order.Comment;

            // If the client's nomenclature revision needs an update, the configured warning is
            // appended. It is joined with ". " when a comment already exists, or used alone when
            // there is none.
            if (AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.Nomenclature))
            {
                string warningText = AppConfig.External.NomenclatureRevisionWarning;
                if (UtilShared.IsNotNull(warningText))
                {
                    order.Comment = $"{order.Comment}" + (UtilShared.IsNotNull(order.Comment) ? ". " : "") + $"{warningText}";
                }
            }
            request.Order = order;

            request.IsManualDeliveryDate = IsManualDeliveryDate;

            // The terminal id was captured earlier; the name is sent alongside it.
            if (Terminal != null)
            {
                request.DeliveryTerminalId = terminalId;
                request.DeliveryRestaurantName = Terminal.Name;
            }

            // Pickup orders get an Address with an empty name rather than null.
            if (!IsSelfService && Address != null)
            {
                order.Address = Address;
                order.AddressTemp = Address;
            }
            else
            {
                order.Address = new Address { Name = "" };
            }

            // The promo code is sent only when it was applied and the configuration allows promo
            // codes.
            if (PromocodeApplied && AppConfig.External.PromoCodeAvailable)
            {
                request.PromoCode = AppSettings.PromoCode;
            }

            // Defaults for the case with no check-in: no wallet list and no discount.
            request.BonusPaymentList = null;
            request.Discount = 0;
            if (CheckinResult != null)
            {
                int decimalPlaces = AppConfig.External.BonusDecimalPlaces;
                decimal bonusSum = 0;

                // Each check-in item's discount is passed through UtilShared.RoundFloor with the
                // configured decimal places. It is stored on the first order item with the same
                // OrderItemId and added to bonusSum. Check-in items that match no order item are
                // ignored.
                if (CheckinResult.OrderItemList != null)
                {
                    foreach (OrderItem item in CheckinResult.OrderItemList)
                    {
                        foreach (OrderItem orderItem in request.Order.Items)
                        {
                            if (orderItem.OrderItemId == item.OrderItemId)
                            {
                                orderItem.Discount = UtilShared.RoundFloor(item.Discount, decimalPlaces);
                                bonusSum = bonusSum + orderItem.Discount;
                                break;
                            }
                        }
                    }
                }

                request.Discount = bonusSum;

                // The wallet list is copied into a new list, so the request does not share this
                // helper's list object.
                if (BonusPaymentList?.Any() == true)
                {
                    request.BonusPaymentList = new List<WalletCodeInfo>();
                    foreach (WalletCodeInfo b in BonusPaymentList)
                    {
                        request.BonusPaymentList.Add(b);
                    }

                    request.Bonus = BonusPaymentList.Sum(b => b.Sum);
                }
            }

            // IsBonus is true exactly when the wallet list was copied, which needs both a check-in
            // result and at least one wallet payment.
            request.IsBonus = request.BonusPaymentList != null;
            // Sets FullSum again to the total including any delivery and service-fee lines.
            request.Order.FullSum = sum;

            PaymentItem paymentItem = new PaymentItem();
            // Amount left to pay. For example, FullSum 1000 with Bonus 200 and Discount 50 leaves
            // 750. A result of zero or below adds no payment item, so PaymentItems stays empty.
            decimal itemSum = request.Order.FullSum - request.Bonus - request.Discount;

            order.PaymentItems = new List<PaymentItem>();
            if (itemSum > 0)
            {
                paymentItem.Sum = itemSum;
                // Marked as processed externally only when the chosen payment code equals the
                // configured online-pay code.
                paymentItem.IsProcessedExternally = PaymentTypeCode == AppConfig.External.OnlinePayTypeCode;
                paymentItem.PaymentType = new PaymentType { Code = PaymentTypeCode, Name = PaymentTypeName };
                paymentItem.IsPreliminary = false;
                paymentItem.IsExternal = true;

                order.PaymentItems.Add(paymentItem);
            }

            // No online payment exists yet at this point, so its id is cleared and it is marked
            // unconfirmed.
            request.OnlinePayOrderId = null;
            request.IsOnlinePayConfirmed = false;
            request.TerminalAvailableList = AppSettings.TerminalIdActiveList;
            request.RequestSource = Enum.GetName(typeof(RequestSourceEnum), RequestSource);
            // Optional flags and texts are set only when true or non-empty. Otherwise the request
            // keeps its own defaults.
            if (NoCall == true)
            {
                request.NoCall = NoCall;
            }
            if (IsSelfInside)
            {
                request.IsSelfInside = IsSelfInside;
            }
            if (UtilShared.IsNotNull(CustomCheckFirst))
            {
                request.CustomCheckFirst = CustomCheckFirst;
            }
            if (UtilShared.IsNotNull(CustomCheckSecond))
            {
                request.CustomCheckSecond = CustomCheckSecond;
            }
            if (UtilShared.IsNotNull(ContactlessDescription))
            {
                request.ContactlessDesc = ContactlessDescription;
            }
            if (UtilShared.IsNotNull(BookTable))
            {
                request.BookTable = BookTable;
            }

            return request;
        }
    }
}
