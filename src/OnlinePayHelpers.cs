/*
 * Online payment helpers, one per provider, each a thin subclass of OnlinePayHelper that only
 * passes its constructor arguments to the base class. The cloud helper is the one that differs: it
 * drops the saved-card arguments and asks for the card form.
 */
namespace LanviZa
{
    // Помощники онлайн-оплаты по платежным системам; платеж проводится через облако (OnlinePayHelper)

    public class CloudPaymentsHelper : OnlinePayHelper
    {
        /// <summary>
        /// Passes null as the rebill id and false for saving the card, so this helper never starts
        /// from a saved card and never asks to keep one, whatever the caller holds.
        /// </summary>
        public CloudPaymentsHelper(string description, decimal sum, OrderRequest orderRequest) : base(description, sum, null, false, orderRequest) { }

        /// <summary>
        /// Overridden to true so that the base flow shows the card entry form for this provider.
        /// </summary>
        protected override bool IsCardFormRequired => true;
    }

    public class TinkoffHelper : OnlinePayHelper
    {
        /// <summary>
        /// Passes every argument on unchanged; the helpers below follow the same pattern and differ
        /// only in type.
        /// </summary>
        public TinkoffHelper(string description, decimal sum, string cardOnlineRebillId, bool saveCardOnline, OrderRequest orderRequest) : base(description, sum, cardOnlineRebillId, saveCardOnline, orderRequest) { }
    }

    public class BepaidHelper : OnlinePayHelper
    {
        public BepaidHelper(string description, decimal sum, string cardOnlineRebillId, bool saveCardOnline, OrderRequest orderRequest) : base(description, sum, cardOnlineRebillId, saveCardOnline, orderRequest) { }
    }

    public class SberbankHelper : OnlinePayHelper
    {
        public SberbankHelper(string description, decimal sum, string cardOnlineRebillId, bool saveCardOnline, OrderRequest orderRequest) : base(description, sum, cardOnlineRebillId, saveCardOnline, orderRequest) { }
    }

    public class PayseraHelper : OnlinePayHelper
    {
        public PayseraHelper(string description, decimal sum, string cardOnlineRebillId, bool saveCardOnline, OrderRequest orderRequest) : base(description, sum, cardOnlineRebillId, saveCardOnline, orderRequest) { }
    }

    public class YandexKassaHelper : OnlinePayHelper
    {
        public YandexKassaHelper(string description, decimal sum, string cardOnlineRebillId, bool saveCardOnline, OrderRequest orderRequest) : base(description, sum, cardOnlineRebillId, saveCardOnline, orderRequest) { }
    }

    public class EcommpayHelper : OnlinePayHelper
    {
        public EcommpayHelper(string description, decimal sum, string cardOnlineRebillId, bool saveCardOnline, OrderRequest orderRequest) : base(description, sum, cardOnlineRebillId, saveCardOnline, orderRequest) { }
    }
}
