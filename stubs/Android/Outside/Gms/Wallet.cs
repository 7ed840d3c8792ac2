// Stand-in for the Google Pay binding (Xamarin.GooglePlayServices.Wallet): a billing stand-in. The device is not ready to pay
// and the payment sheet never pays: the activity gets Result.Canceled without payment data.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Host;

namespace Android.Gms.Wallet
{
	public static class WalletConstants
	{
		public const int EnvironmentProduction = 1;
		public const int EnvironmentTest = 3;
		public const int PaymentMethodCard = 1;
		public const int PaymentMethodTokenizedCard = 2;
		public const int CardNetworkMastercard = 4;
		public const int CardNetworkVisa = 5;
		public const int TotalPriceStatusFinal = 3;
		public const int PaymentMethodTokenizationTypePaymentGateway = 1;
	}

	public static class WalletClass
	{
		public static PaymentsClient GetPaymentsClient(Activity activity, WalletOptions options) => new PaymentsClient();

		public sealed class WalletOptions : Java.Lang.Object
		{
			public sealed class Builder : Java.Lang.Object
			{
				public Builder SetEnvironment(int environment) => this;

				public WalletOptions Build() => new WalletOptions();
			}
		}
	}

	public class PaymentsClient : Java.Lang.Object
	{
		internal PaymentsClient()
		{
		}

		/// <summary>No payment card can be used on the stand-in device.</summary>
		public System.Threading.Tasks.Task<Java.Lang.Boolean> IsReadyToPayAsync(IsReadyToPayRequest request) => System.Threading.Tasks.Task.FromResult(Java.Lang.Boolean.False);

		/// <summary>The payment sheet is closed without paying.</summary>
		public Tasks.Task LoadPaymentData(PaymentDataRequest request) => Tasks.Task.FromCanceled();
	}

	public static class AutoResolveHelper
	{
		/// <summary>The payment sheet of the stand-in ends without paying: OnActivityResult gets Result.Canceled once the task is done.</summary>
		public static void ResolveTask(Tasks.Task task, Activity activity, int requestCode)
		{
			task.Work.ContinueWith(done => AndroidHost.Post(() => activity.DispatchActivityResult(null, requestCode, Result.Canceled, null)), System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
		}

		/// <summary>A canceled sheet carries no error status.</summary>
		public static Common.Apis.Status GetStatusFromIntent(Intent data) => null;
	}

	// The requests: the stand-in never pays, so what they ask for is not kept.

	public sealed class IsReadyToPayRequest : Java.Lang.Object
	{
		public static Builder NewBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			public Builder AddAllowedPaymentMethod(int paymentMethod) => this;

			public IsReadyToPayRequest Build() => new IsReadyToPayRequest();
		}
	}

	public sealed class PaymentDataRequest : Java.Lang.Object
	{
		public static Builder NewBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			public Builder SetTransactionInfo(TransactionInfo transactionInfo) => this;

			public Builder AddAllowedPaymentMethod(int paymentMethod) => this;

			public Builder SetCardRequirements(CardRequirements cardRequirements) => this;

			public Builder SetPaymentMethodTokenizationParameters(PaymentMethodTokenizationParameters parameters) => this;

			public PaymentDataRequest Build() => new PaymentDataRequest();
		}
	}

	public sealed class TransactionInfo : Java.Lang.Object
	{
		public static Builder NewBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			public Builder SetTotalPriceStatus(int totalPriceStatus) => this;

			public Builder SetTotalPrice(string totalPrice) => this;

			public Builder SetCurrencyCode(string currencyCode) => this;

			public TransactionInfo Build() => new TransactionInfo();
		}
	}

	public sealed class CardRequirements : Java.Lang.Object
	{
		public static Builder NewBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			public Builder AddAllowedCardNetworks(ICollection<Java.Lang.Integer> allowedCardNetworks) => this;

			public CardRequirements Build() => new CardRequirements();
		}
	}

	public sealed class PaymentMethodTokenizationParameters : Java.Lang.Object
	{
		public static Builder NewBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			public Builder SetPaymentMethodTokenizationType(int tokenizationType) => this;

			public Builder AddParameter(string name, string value) => this;

			public PaymentMethodTokenizationParameters Build() => new PaymentMethodTokenizationParameters();
		}
	}

	public sealed class PaymentData : Java.Lang.Object
	{
		public PaymentMethodToken PaymentMethodToken { get; }

		/// <summary>The stand-in never pays, so no result carries payment data.</summary>
		public static PaymentData GetFromIntent(Intent data) => null;
	}

	public sealed class PaymentMethodToken : Java.Lang.Object
	{
		public string Token { get; }
	}
}

namespace Android.Gms.Common.Apis
{
	public sealed class Status : Java.Lang.Object
	{
	}
}
