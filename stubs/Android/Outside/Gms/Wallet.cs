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
		public static PaymentsClient GetPaymentsClient(Activity activity, WalletOptions options) => new PaymentsClient(options);

		public sealed class WalletOptions : Java.Lang.Object
		{
			WalletOptions(int environment)
			{
				Environment = environment;
			}

			internal int Environment { get; }

			public sealed class Builder : Java.Lang.Object
			{
				int environment = WalletConstants.EnvironmentProduction;

				public Builder SetEnvironment(int environment)
				{
					this.environment = environment;
					return this;
				}

				public WalletOptions Build() => new WalletOptions(environment);
			}
		}
	}

	public class PaymentsClient : Java.Lang.Object
	{
		internal PaymentsClient(WalletClass.WalletOptions options)
		{
			Options = options;
		}

		internal WalletClass.WalletOptions Options { get; }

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

	public sealed class IsReadyToPayRequest : Java.Lang.Object
	{
		IsReadyToPayRequest(List<int> allowedPaymentMethods)
		{
			AllowedPaymentMethods = allowedPaymentMethods;
		}

		internal List<int> AllowedPaymentMethods { get; }

		public static Builder NewBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			readonly List<int> allowedPaymentMethods = new List<int>();

			public Builder AddAllowedPaymentMethod(int paymentMethod)
			{
				allowedPaymentMethods.Add(paymentMethod);
				return this;
			}

			public IsReadyToPayRequest Build() => new IsReadyToPayRequest(allowedPaymentMethods);
		}
	}

	public sealed class PaymentDataRequest : Java.Lang.Object
	{
		internal TransactionInfo TransactionInfo { get; private set; }
		internal List<int> AllowedPaymentMethods { get; } = new List<int>();
		internal CardRequirements CardRequirements { get; private set; }
		internal PaymentMethodTokenizationParameters TokenizationParameters { get; private set; }

		public static Builder NewBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			readonly PaymentDataRequest request = new PaymentDataRequest();

			public Builder SetTransactionInfo(TransactionInfo transactionInfo)
			{
				request.TransactionInfo = transactionInfo;
				return this;
			}

			public Builder AddAllowedPaymentMethod(int paymentMethod)
			{
				request.AllowedPaymentMethods.Add(paymentMethod);
				return this;
			}

			public Builder SetCardRequirements(CardRequirements cardRequirements)
			{
				request.CardRequirements = cardRequirements;
				return this;
			}

			public Builder SetPaymentMethodTokenizationParameters(PaymentMethodTokenizationParameters parameters)
			{
				request.TokenizationParameters = parameters;
				return this;
			}

			public PaymentDataRequest Build() => request;
		}
	}

	public sealed class TransactionInfo : Java.Lang.Object
	{
		internal int TotalPriceStatus { get; private set; }
		internal string TotalPrice { get; private set; }
		internal string CurrencyCode { get; private set; }

		public static Builder NewBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			readonly TransactionInfo info = new TransactionInfo();

			public Builder SetTotalPriceStatus(int totalPriceStatus)
			{
				info.TotalPriceStatus = totalPriceStatus;
				return this;
			}

			public Builder SetTotalPrice(string totalPrice)
			{
				info.TotalPrice = totalPrice;
				return this;
			}

			public Builder SetCurrencyCode(string currencyCode)
			{
				info.CurrencyCode = currencyCode;
				return this;
			}

			public TransactionInfo Build() => info;
		}
	}

	public sealed class CardRequirements : Java.Lang.Object
	{
		internal List<int> AllowedCardNetworks { get; } = new List<int>();

		public static Builder NewBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			readonly CardRequirements requirements = new CardRequirements();

			public Builder AddAllowedCardNetworks(ICollection<Java.Lang.Integer> allowedCardNetworks)
			{
				foreach (Java.Lang.Integer network in allowedCardNetworks)
					requirements.AllowedCardNetworks.Add(network.IntValue());
				return this;
			}

			public CardRequirements Build() => requirements;
		}
	}

	public sealed class PaymentMethodTokenizationParameters : Java.Lang.Object
	{
		internal int TokenizationType { get; private set; }
		internal Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

		public static Builder NewBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			readonly PaymentMethodTokenizationParameters parameters = new PaymentMethodTokenizationParameters();

			public Builder SetPaymentMethodTokenizationType(int tokenizationType)
			{
				parameters.TokenizationType = tokenizationType;
				return this;
			}

			public Builder AddParameter(string name, string value)
			{
				parameters.Parameters[name] = value;
				return this;
			}

			public PaymentMethodTokenizationParameters Build() => parameters;
		}
	}

	public sealed class PaymentData : Java.Lang.Object
	{
		PaymentData()
		{
		}

		public PaymentMethodToken PaymentMethodToken { get; }

		/// <summary>The stand-in never pays, so no result carries payment data.</summary>
		public static PaymentData GetFromIntent(Intent data) => null;
	}

	public sealed class PaymentMethodToken : Java.Lang.Object
	{
		PaymentMethodToken()
		{
		}

		public string Token { get; }
	}
}

namespace Android.Gms.Common.Apis
{
	public sealed class Status : Java.Lang.Object
	{
		Status()
		{
		}
	}
}
