/*
 * Shows a dialog at the bottom of the screen where the user enters how many bonus points to spend
 * on an order. The constructor stores the wallet, limits and order total and works out the
 * rounding remainder. OnCreateView fills the labels from these and wires the handlers, and OnStart
 * sizes the window and focuses the amount field. Each edit recomputes the amount left to pay, the
 * two preset rows fill the field with the maximum or the rounding amount, and OK parses the field.
 * It rejects a sum above the maximum with a toast, or raises OkClick with the sum and dismisses.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace LanviZa
{
	public class PopupBonusSumChangeDialog : DialogFragment
	{
		/// <summary>
		/// Receives the parsed amount that passed the maximum check.
		/// </summary>
		public delegate void eOnOk(decimal sum);
		public event eOnOk OkClick;

		private readonly string wallet;
		private readonly int programType;
		private readonly decimal maxSum;
		private readonly decimal sumOrder;
		private readonly OrderCheckoutPayForm.BonusPayment bonusPayment;
		/// <summary>
		/// Remainder of the order total over the rounding unit; e.g. total 1234.50 with unit 100
		/// truncates 12.345 to 12, giving 1200 and a remainder of 34.50, and spending it leaves
		/// 1200 to pay; stays 0 when the unit is not positive.
		/// </summary>
		private decimal roundSum = 0M;

		private EditText eSum;
		private RelativeLayout vFullSum;
		private RelativeLayout vRoundSum;
		private TextView lblFullSumTitle;
		private TextView lblFullSum;
		private TextView lblFullSumDetail;
		private TextView lblRoundSumTitle;
		private TextView lblRoundSum;
		private TextView lblRoundSumDetail;
		private TextView lblTotalSum;

		/// <summary>
		/// Leaves bonusPayment null, so OnCreateView dismisses at once and OnStart returns early.
		/// </summary>
		public PopupBonusSumChangeDialog()
		{
		}

		public PopupBonusSumChangeDialog(string wallet, int programType, decimal maxSum, decimal sumOrder, OrderCheckoutPayForm.BonusPayment bonusPayment, decimal bonusRoundSumUnit)
		{
			this.wallet = wallet;
			this.programType = programType;
			this.maxSum = maxSum;
			this.sumOrder = sumOrder;
			this.bonusPayment = bonusPayment;

			if (bonusRoundSumUnit > 0)
			{
				this.roundSum = this.sumOrder - ((decimal)Math.Truncate(this.sumOrder / bonusRoundSumUnit) * bonusRoundSumUnit);
			}
		}

		public void Show(object context)
		{
			// The context must be an Activity; the null check covers only a null context or a
			// missing FragmentManager.
			if (((Activity)context)?.FragmentManager != null)
			{
				this.Show(((Activity)context).FragmentManager.BeginTransaction(), string.Empty);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			if (this.bonusPayment == null)
			{
				this.Dismiss();
				return null;
			}
			View view = inflater.Inflate(Resource.Layout.PopupBonusSumChangeDialog, container, false);

			TextView lblWallet = view.FindViewById<TextView>(Resource.Id.lblWallet);
			TextView lblBallance = view.FindViewById<TextView>(Resource.Id.lblBallance);
			this.eSum = view.FindViewById<EditText>(Resource.Id.eSum);
			this.vFullSum = view.FindViewById<RelativeLayout>(Resource.Id.vFullSum);
			lblFullSumTitle = view.FindViewById<TextView>(Resource.Id.lblFullSumTitle);
			lblFullSum = view.FindViewById<TextView>(Resource.Id.lblFullSum);
			lblFullSumDetail = view.FindViewById<TextView>(Resource.Id.lblFullSumDetail);
			this.vRoundSum = view.FindViewById<RelativeLayout>(Resource.Id.vRoundSum);
			lblRoundSumTitle = view.FindViewById<TextView>(Resource.Id.lblRoundSumTitle);
			lblRoundSum = view.FindViewById<TextView>(Resource.Id.lblRoundSum);
			lblRoundSumDetail = view.FindViewById<TextView>(Resource.Id.lblRoundSumDetail);
			lblTotalSum = view.FindViewById<TextView>(Resource.Id.lblTotalSum);
			var btnOk = view.FindViewById<Button>(Resource.Id.btnOk);
			var btnBack = view.FindViewById<ImageButton>(Resource.Id.btnBack);

			Util.SetTextFontBold(lblWallet, lblBallance, lblFullSum, lblRoundSum);
			Util.SetTextFont(eSum, lblFullSumTitle, lblRoundSumTitle, lblFullSumDetail, lblRoundSumDetail, btnOk);

			lblWallet.SetText($"«{wallet}»");
			lblBallance.SetText("Баланс {0}".ToFormat(UtilShared.ToCurrencyStr(this.bonusPayment.Balance, true)));
			// The balance line is shown only for program type 1.
			lblBallance.SetVisible(this.programType == 1);
			this.eSum.SetText(UtilShared.ToCurrencyStr(this.bonusPayment.Sum));
			this.eSum.SetHint("Введите сумму списания");
			lblFullSumTitle.SetText("Доступно к списанию");
			lblFullSumDetail.SetText("Максимально доступная сумма к списанию");
			lblFullSum.SetText(UtilShared.ToCurrencyStr(this.maxSum, true));
			// The rounding row appears only when there is a positive remainder to spend.
			vRoundSum.SetVisible(this.roundSum > 0);
			if (vRoundSum.IsVisible())
			{
				lblRoundSumTitle.SetText("Округлить сумму оплаты");
				lblRoundSumDetail.SetText("Округлить сумму оплаты до {0}".ToFormat(UtilShared.ToCurrencyStr(this.sumOrder - this.roundSum, true)));
				lblRoundSum.SetText(UtilShared.ToCurrencyStr(this.roundSum, true));
			}
			// The decimal key is offered only when bonus amounts allow decimal places.
			this.eSum.InputType = AppConfig.External.BonusDecimalPlaces > 0 ? (InputTypes.ClassNumber | InputTypes.NumberFlagDecimal) : InputTypes.ClassNumber;
			this.eSum.TextChanged -= eSum_TextChanged;
			this.eSum.TextChanged += eSum_TextChanged;
			// Called once by hand so the total is shown before any typing; the handler does not
			// read its event args.
			this.eSum_TextChanged(this.eSum, null);
			vFullSum.Click -= vFullSum_Click;
			vFullSum.Click += vFullSum_Click;
			vRoundSum.Click -= vRoundSum_Click;
			vRoundSum.Click += vRoundSum_Click;
			btnOk.Click -= btnOk_Click;
			btnOk.Click += btnOk_Click;
			btnBack.Click -= btnBack_Click;
			btnBack.Click += btnBack_Click;

			if (!Util.IsTransparent(AppColor.BackButtonProductText))
			{
				((ImageView)btnBack).SetColor(AppColor.BackButtonProductText);
			}

			return view;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			// Window features must be requested before the content is set, which happens in
			// base.OnActivityCreated, so these calls come first.
			Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
			Dialog.Window.SetGravity(GravityFlags.Bottom);
			Dialog.SetCanceledOnTouchOutside(true);
			Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
			base.OnActivityCreated(savedInstanceState);
		}

		public override void OnStart()
		{
			base.OnStart();
			if (this.bonusPayment == null)
			{
				return;
			}

			Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			Dialog.Window.SetBackgroundDrawableResource(global::Android.Resource.Color.Transparent);
			// Deferred by 50 ms through the field's message queue so focus, the cursor at the end
			// and the keyboard apply after the dialog is laid out.
			this.eSum.PostDelayed(
				() =>
				{
					this.eSum.RequestFocus();
					this.eSum.SetSelection(this.eSum.Text.Length);
					Util.ShowKeyboard(this.Dialog.Context);
				}, 50);
		}

		void eSum_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Both '.' and ',' are turned into the current culture's decimal separator, so "12,5"
			// and "12.5" both parse as 12.5; unparsable text counts as 0.
			if (!decimal.TryParse(this.eSum.Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out decimal decimalSum))
			{
				decimalSum = 0;
			}

			// Clamped at zero, so spending 600 on a 500 order shows 0 to pay.
			decimal decimalToPaySum = this.sumOrder - decimalSum;
			if (decimalToPaySum < 0)
			{
				decimalToPaySum = 0;
			}

			this.lblTotalSum.SetText("{0} {1}".ToFormat("К оплате".ToUpper(), UtilShared.ToCurrencyStr(decimalToPaySum, true)));
		}

		void vFullSum_Click(object sender, EventArgs e)
		{
			this.eSum.SetText(UtilShared.ToCurrencyStr(maxSum));
			this.eSum.SetSelection(this.eSum.Text.Length);
		}

		void vRoundSum_Click(object sender, EventArgs e)
		{
			this.eSum.SetText(UtilShared.ToCurrencyStr(this.roundSum));
			this.eSum.SetSelection(this.eSum.Text.Length);
		}

		void btnOk_Click(object sender, EventArgs e)
		{
			// Uses the same separator handling as the total; unparsable text leaves the dialog
			// open without a message.
			if (!decimal.TryParse(this.eSum.Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out decimal decimalSum))
			{
				return;
			}

			if (decimalSum > this.maxSum)
			{
				Util.ToastShow("{0} {1}".ToFormat("Максимально доступная сумма к списанию", UtilShared.ToCurrencyStr(maxSum, true)), ToastLength.Short, this.Activity);

				return;
			}

			this.OkClick?.Invoke(decimalSum);

			this.Dismiss();
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			this.Dismiss();
		}
	}
}
