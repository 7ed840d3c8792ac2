/*
 * Holds one saved bank card for payment: its number, bank, token and online-pay settings, with a
 * display name built from the bank name and the number.
 */
namespace LanviZa
{
    using System;

    public class BankCard
    {
        public Guid Id { get; set; }
        public DateTime Date { get; set; }
        public string Pan { get; set; }
        public bool IsDefault { get; set; }
        public BankCardTypeEnum Type { get; set; }
        public string BankName { get; set; }
        public string Token { get; set; }
        public OnlinePayType OnlinePayType { get; set; }
        public string ApplePayMerchantIdentifier { get; set; }
        public string GooglePayGateway { get; set; }
        public string GooglePayMerchantId { get; set; }

        /// <summary>
        /// When UtilShared.IsNull reports no bank name, the Russian word for "Card" is used
        /// instead; for example, bank "X" with Pan "1234" gives "X 1234".
        /// </summary>
        public string Name => $"{(UtilShared.IsNull(BankName) ? "Карта" : BankName)} {Pan}";
    }
}
