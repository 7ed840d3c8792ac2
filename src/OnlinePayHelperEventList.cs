/*
 * Delegate signatures for the events that online payment helpers raise: an error, a completed
 * payment with its order id and confirmation flag, and commands that drive the web view and the
 * payment form state.
 */
namespace LanviZa
{
    /// <summary>
    /// События помощников онлайн-оплаты (IOnlinePayHelper)
    /// </summary>
    public static class OnlinePayHelperEventList
    {
        public delegate void EventOnError(string message, bool isCall);
        public delegate void EventOnComplete(string payOrderId, bool isConfirmed);
        public delegate void EventForceWebViewLoadUrl(string url, string body, string contentType);
        public delegate void EventForceWebViewStopLoading();
        public delegate void EventForceStateToCard(string message);
        public delegate void EventForceStateToProcess();
        public delegate void EventForceStateToPayment();
    }
}
