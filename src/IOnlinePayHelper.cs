/*
 * Defines the contract for an online payment flow: registering a payment, reacting to web view
 * page loads, finishing authorization with encrypted data, refunding, attaching an order number
 * and cancelling a timer. Its events let the implementation push errors, completion and UI state
 * changes back to the caller.
 */
using System.Threading.Tasks;
namespace LanviZa
{
    public interface IOnlinePayHelper
    {
        /// <summary>
        /// cardHash defaults to null, so callers may invoke Register with no argument.
        /// </summary>
        void Register(string cardHash = null);
        Task<bool> FinishAuthorize(string encryptedPaymentData);
        void OnPageStarted(string url);
        void OnPageFinished(string url);
        Task PaymentFinish(bool? result = null);
        Task<bool> RefundAsync(decimal sum);
        Task AddOrderNumberAsync(string iikoOrderNum);
        void CancelTimerPaymentFlow();
        event OnlinePayHelperEventList.EventOnError OnError;
        event OnlinePayHelperEventList.EventOnComplete OnComplete;
        event OnlinePayHelperEventList.EventForceWebViewLoadUrl ForceWebViewLoadUrl;
        event OnlinePayHelperEventList.EventForceWebViewStopLoading ForceWebViewStopLoading;
        event OnlinePayHelperEventList.EventForceStateToCard ForceStateToCard;
        event OnlinePayHelperEventList.EventForceStateToProcess ForceStateToProcess;
        event OnlinePayHelperEventList.EventForceStateToPayment ForceStateToWebView;
        bool IsCheckRequired { get; }
    }
}
