/*
 * Confirms a phone login through a chain of confirmation channels: push, incoming call, SMS,
 * outgoing call, Telegram, or a code the user already holds. OnCreate reads the intent extras,
 * wires the handlers and calls OnCreateView, which either requests a push activation or draws the
 * screen for the given type. Each *Force method asks the server to start one channel; success
 * redraws the screen through ActivationChangeState, and failure moves on through
 * ActivationNextTypeForce. Typed or pushed codes are checked by CheckCode, while outgoing-call and
 * Telegram confirmation is polled in CheckCodeCallback. The countdown and the polling share
 * ctsCallbackTimeout, which CancelDelayTimeout cancels and clears.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.OS;
using Android.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanviZa
{
	[Activity(Label = "Авторизация", ScreenOrientation = ScreenOrientation.Portrait)]
	public class ProfileLoginConfirmForm : Activity
	{
		#region Constants
		/// <summary>
		/// Request code for starting ProfileForm; OnActivityResult matches it to pass ProfileForm's
		/// result on to this form's caller and finish.
		/// </summary>
		const int REQUESTCODE_LOGIN_CONFIRM = 2;

		/// <summary>
		/// Seconds the channel-switch button stays disabled and shows a countdown before the user
		/// may ask for another channel.
		/// </summary>
		const int waitingPauseSec = 20;
		/// <summary>
		/// Fallback polling limit used when the intent gives no timeout or gives 0, so a missing
		/// extra still allows 300 seconds of waiting.
		/// </summary>
		const int TIMEOUT_FLOW_SEC = 300;
		#endregion

		#region AppDelegate.Event
		/// <summary>
		/// Shared by CountDown and the CheckCodeCallback polling loop; null means nothing is
		/// running, and CancelDelayTimeout cancels, disposes and nulls it.
		/// </summary>
		System.Threading.CancellationTokenSource ctsCallbackTimeout = null;
		#endregion

		#region Values
		string userPhone = string.Empty;
		string phoneOutgoingCall = string.Empty;
		/// <summary>
		/// Set from the configured authorization types; decides whether push and SMS fall back to
		/// call channels or to SMS and a toast.
		/// </summary>
		bool isCallAvailable = false;
		/// <summary>
		/// Fixed in OnCreate from the starting type; on success a push start raises change events
		/// and closes, any other start opens ProfileForm, and it also picks the close animation.
		/// </summary>
		bool isLoadingActivationTypePush = false;

		bool isFormVisible = false;
		/// <summary>
		/// A code that arrives while the form is stopped is kept here with this flag so
		/// OnResumeForm can replay it.
		/// </summary>
		bool isReceiveAuthConfirmCode = false;
		string receiveAuthConfirmCode = string.Empty;
		/// <summary>
		/// Set once a typed-code check begins, so OnCreateView does not refocus the field and
		/// PushForce leaves the busy overlay to CheckCode.
		/// </summary>
		bool isCheckCodeStarted = false;
		ApiDeliveryWorker.Bonus.ActivationType activationType = ApiDeliveryWorker.Bonus.ActivationType.Push;
		/// <summary>
		/// Polling limit in seconds for CheckCodeCallback; each successful activation replaces it
		/// with the server's TimeoutFlowSec, or 0 when the server sends none.
		/// </summary>
		int timeoutFlowSec = 0;
		/// <summary>
		/// CheckCode waits on this flag so a typed push code is not checked before the push
		/// activation request has finished.
		/// </summary>
		bool isPushForceCompleate = false;
		#endregion

		#region Controls
		RelativeLayout vBusy = null;
		RelativeLayout rlMain = null;
		ImageView pbBusy = null;
		ImageView pbWaiting = null;
		EditText eCode = null;
		TextView lblConfirmCaption = null;
		TextView lblCodeFooter = null;
		TextView btnTypeSwitch = null;
		TextView btnLogout = null;
		Button btnNext = null;
		Button btnOutgoingCall = null;
		#endregion

		#region AppDelegate Event
		/// <summary>
		/// Unsubscribing first keeps a second call from attaching the handler twice.
		/// </summary>
		void SubscribeEvent()
		{
			UnSubscribeEvent();

			AppDelegate.Sender.OnReceiveAuthConfirmCode += ReceiveAuthConfirmCodeIfNeeded;
			isFormVisible = true;
		}

		void UnSubscribeEvent()
		{
			AppDelegate.Sender.OnReceiveAuthConfirmCode -= ReceiveAuthConfirmCodeIfNeeded;
		}

		/// <summary>
		/// The event is marshalled with RunOnUiThread before it touches eCode; while hidden, the
		/// code is stored instead, and the flag becomes true because isFormVisible is false there.
		/// </summary>
		void ReceiveAuthConfirmCodeIfNeeded(string code)
		{
			if (isFormVisible)
			{
				RunOnUiThread(() =>
				{
					this.ReceiveAuthConfirmCode(code);
				});
			}
			else
			{
				receiveAuthConfirmCode = code;
				isReceiveAuthConfirmCode = !isFormVisible;
				return;
			}
		}

		/// <summary>
		/// Acts only on a change from hidden to visible, then replays a code stored while the form
		/// was stopped.
		/// </summary>
		private void OnResumeForm()
		{
			if (isFormVisible)
				return;

			isFormVisible = true;

			if (isReceiveAuthConfirmCode)
				this.ReceiveAuthConfirmCodeIfNeeded(receiveAuthConfirmCode);
		}

		private void OnStopForm()
		{
			isFormVisible = false;
		}
		#endregion

		#region OnCreateView
		/// <summary>
		/// Hides the optional controls and works out call availability before the first state is
		/// drawn, because the state logic reads isCallAvailable. A push start goes to the server
		/// first; other types draw their state straight away. After two seconds the code field
		/// takes focus, but only if no check has started and the field is still shown.
		/// </summary>
		async void OnCreateView()
		{
			Overload.SetHidden(lblCodeFooter, true);
			Overload.SetText(btnOutgoingCall, "Позвонить".ToUpper());
			Overload.SetText(btnLogout, "Выйти");
			Overload.SetColor(pbBusy, AppColor.FormText);
			Overload.SetColor(pbWaiting, AppColor.FormText);

			Overload.SetHidden(btnTypeSwitch, true);
			Overload.SetHidden(btnLogout, true);
			Overload.SetHidden(btnOutgoingCall, true);
			Overload.SetHidden(pbWaiting, true);

			var list = AppConfig.External.GetAuthorizationTypeList(Util.AppExternalTelegramAvailable(this));
			isCallAvailable = list.Any(x => x == AuthorizationTypeEnum.Call);

			SubscribeEvent();

			if (activationType == ApiDeliveryWorker.Bonus.ActivationType.Push)
				PushForce();
			else
				ActivationChangeState();

			await Task.Delay(2000);

			if (!isCheckCodeStarted && Overload.IsVisible(eCode))
				Overload.SetFocus(eCode);
		}

		/// <summary>
		/// Redraws the screen for the current activationType. Push, IncomingCall, and Sms when
		/// calls are available, await a 20-second CountDown on btnTypeSwitch and then relabel it,
		/// so a tap moves on to the next channel. If the countdown is cancelled it hides the button
		/// before returning, and the label is still set afterwards.
		/// </summary>
		async void ActivationChangeState()
		{
			switch (activationType)
			{
				case ApiDeliveryWorker.Bonus.ActivationType.Push:
					{
						Overload.SetVisible(btnNext, true);
						Overload.SetVisible(eCode, true);
						Overload.SetHidden(lblCodeFooter, true);
						Overload.SetHidden(btnOutgoingCall, true);

						Overload.SetText(lblConfirmCaption, "Для подтверждения авторизации, введите код из Push-уведомления и нажмите \"ДАЛЕЕ\"");
						Overload.SetVisible(btnTypeSwitch, true);
						Overload.SetVisible(btnLogout, true);

						await CountDown(btnTypeSwitch, waitingPauseSec);

						if (isCallAvailable)
							Overload.SetText(btnTypeSwitch, "Получить код по звонку");
						else
							Overload.SetText(btnTypeSwitch, "Получить код по СМС");
					}
					break;
				case ApiDeliveryWorker.Bonus.ActivationType.IncomingCall:
					{
						Overload.SetVisible(btnNext, true);
						Overload.SetVisible(eCode, true);
						Overload.SetHidden(lblCodeFooter, true);
						Overload.SetHidden(btnOutgoingCall, true);
						Overload.SetHidden(btnLogout, true);

						Overload.SetText(lblConfirmCaption, "Для завершения авторизации, введите код полученный во входящем звонке и нажмите \"ДАЛЕЕ\"");
						Overload.SetVisible(btnTypeSwitch, true);

						await CountDown(btnTypeSwitch, waitingPauseSec);

						Overload.SetText(btnTypeSwitch, "Получить код по СМС");
					}
					break;
				case ApiDeliveryWorker.Bonus.ActivationType.Sms:
					{
						Overload.SetVisible(btnNext, true);
						Overload.SetVisible(eCode, true);
						Overload.SetHidden(lblCodeFooter, true);
						Overload.SetHidden(btnOutgoingCall, true);
						Overload.SetHidden(btnLogout, true);

						Overload.SetText(lblConfirmCaption, "Для завершения авторизации, введите код из SMS и нажмите \"ДАЛЕЕ\"");

						if (isCallAvailable)
						{
							Overload.SetVisible(btnTypeSwitch, true);

							await CountDown(btnTypeSwitch, waitingPauseSec);

							Overload.SetText(btnTypeSwitch, "Не получили код?");
						}
						else
						{
							Overload.SetHidden(btnTypeSwitch, true);
						}
					}
					break;
				case ApiDeliveryWorker.Bonus.ActivationType.OutgoingCall:
					{
						HideKeyboard();

						Overload.SetHidden(btnNext, true);
						Overload.SetHidden(eCode, true);
						Overload.SetHidden(lblCodeFooter, true);
						Overload.SetVisible(btnOutgoingCall, true);
						Overload.SetText(btnOutgoingCall, "Позвонить".ToUpper());
						Overload.SetHidden(btnLogout, true);

						// The server-supplied number from OutgoingCallForce or the intent is shown
						// in the caption; the code field and Next button are hidden because
						// confirmation comes from the call itself.
						Overload.SetText(lblConfirmCaption, "Для завершения авторизации, необходимо осуществить бесплатный подтверждающий звонок на номер {0}.\nНажмите \"ПОЗВОНИТЬ\"".ToFormat(phoneOutgoingCall));
						Overload.SetHidden(btnTypeSwitch, true);
					}
					break;
				case ApiDeliveryWorker.Bonus.ActivationType.Telegram:
					{
						HideKeyboard();

						Overload.SetHidden(btnNext, true);
						Overload.SetHidden(eCode, true);
						Overload.SetHidden(lblCodeFooter, true);
						Overload.SetHidden(btnTypeSwitch, true);
						Overload.SetHidden(btnLogout, true);

						Overload.SetText(lblConfirmCaption, "Ожидайте подтверждения авторизации через Telegram");
						Overload.SetVisible(pbWaiting, true);
						Overload.StartProgressBar(pbWaiting);

						// A non-zero identity makes btnOutgoingCall_Click close the form instead
						// of opening the dialer, so this button serves as Cancel.
						Overload.SetIdentity(btnOutgoingCall, 1);
						Overload.SetText(btnOutgoingCall, "Отмена".ToUpper());
						Overload.SetVisible(btnOutgoingCall, true);

						TelegramForce();
					}
					break;
				case ApiDeliveryWorker.Bonus.ActivationType.HaveCode:
					{
						Overload.SetVisible(btnNext, true);
						Overload.SetVisible(eCode, true);
						Overload.SetHidden(lblCodeFooter, true);
						Overload.SetHidden(btnOutgoingCall, true);
						Overload.SetHidden(btnLogout, true);

						Overload.SetText(lblConfirmCaption, "Для завершения авторизации, введите код из SMS и нажмите \"ДАЛЕЕ\"");
						Overload.SetHidden(btnTypeSwitch, true);
					}
					break;
			}
		}

		/// <summary>
		/// Polling starts before the external app is opened so the confirmation is caught. The
		/// token is split on dots, and only a three-part token has its third part Base64-decoded
		/// and passed to the Telegram call.
		/// </summary>
		async void TelegramForce()
		{
			CheckCodeCallback(ApiDeliveryWorker.Bonus.ActivationType.Telegram);

			{
				var accessTokenSplit = AppSettings.Delivery.AccessTokenCash.Split('.');
				if (accessTokenSplit.Length == 3)
					await Util.AppExternalTelegramCallAsync(accessTokenSplit[2].Base64Decode(), this);
			}
		}

		/// <summary>
		/// Fallback chain, also run when the switch button is tapped. With calls available, Push
		/// goes to IncomingCall, then Sms, then OutgoingCall, then a toast; without calls, Push
		/// goes to Sms and then a toast. Any countdown or polling is cancelled first so its late
		/// result cannot act.
		/// </summary>
		void ActivationNextTypeForce(string errorMessage = null)
		{
			CancelDelayTimeout();
			
			switch (activationType)
			{
				case ApiDeliveryWorker.Bonus.ActivationType.Push:
					{
						if (isCallAvailable)
							IncomingCallForce();
						else
							SmsForce();
					}
					break;
				case ApiDeliveryWorker.Bonus.ActivationType.IncomingCall:
					{
						SmsForce();
					}
					break;
				case ApiDeliveryWorker.Bonus.ActivationType.Sms:
					{
						if (isCallAvailable)
						{
							OutgoingCallForce();
						}
						else
						{
							Util.ToastShow(
								errorMessage ?? "Сервис временно недоступен",
								ToastLength.Short,
								this);

							// Logout is offered only when the bonus system is inactive but a
							// customer id is already stored.
							Overload.SetVisible(btnLogout, (!AppSettings.BonusSystem.IsActive && AppSettings.BonusSystem.CustomerId != Guid.Empty));
						}
					}
					break;
				case ApiDeliveryWorker.Bonus.ActivationType.OutgoingCall:
					{
						Util.ToastShow(
							errorMessage ?? "Сервис временно недоступен",
							ToastLength.Short,
							this);

						Overload.SetVisible(btnLogout, (!AppSettings.BonusSystem.IsActive && AppSettings.BonusSystem.CustomerId != Guid.Empty));
					}
					break;
				// Leaving Telegram takes the same next step as a push start.
				case ApiDeliveryWorker.Bonus.ActivationType.Telegram:
					{
						if (isCallAvailable)
							IncomingCallForce();
						else
							SmsForce();
					}
					break;
			}
		}

		/// <summary>
		/// Requests a push. If the server reports the bonus system already active, the login is
		/// complete and the form closes at once; otherwise the push state is drawn. A failed
		/// request falls back with no server message. The finally block releases a waiting
		/// CheckCode and hides the overlay only if no check owns it.
		/// </summary>
		async void PushForce()
		{
			Overload.SetText(lblConfirmCaption, "Для подтверждения авторизации, введите код из Push-уведомления и нажмите \"ДАЛЕЕ\"");

			activationType = ApiDeliveryWorker.Bonus.ActivationType.Push;
			Overload.SetHidden(btnTypeSwitch, true);
			isPushForceCompleate = false;

			ShowBusy();
			try
			{
				var response = await ApiDeliveryWorker.Bonus.Activation(userPhone, ApiDeliveryWorker.Bonus.ActivationType.Push);
				if (response != null && response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Success)
				{
					if (AppSettings.BonusSystem.IsActive)
					{
						AppDelegate.Sender?.RaiseEventChangeAuth();
						AppDelegate.Sender?.RaiseEventChangeProfile();
						AppDelegate.Sender?.RaiseEventChangeBasket();

						CloseForm();
					}
					else
					{
						timeoutFlowSec = response?.TimeoutFlowSec ?? 0;
						ActivationChangeState();
					}
				}
				else
				{
					ActivationNextTypeForce();
				}
			}
			finally
			{
				isPushForceCompleate = true;

				if (!isCheckCodeStarted)
					HideBusy();
			}
		}

		/// <summary>
		/// Requests an incoming-call code; failure passes the server's DisplayMessage along so a
		/// later toast can show it.
		/// </summary>
		async void IncomingCallForce()
		{
			activationType = ApiDeliveryWorker.Bonus.ActivationType.IncomingCall;
			Overload.SetHidden(btnTypeSwitch, true);

			ShowBusy();
			try
			{
				var response = await ApiDeliveryWorker.Bonus.Activation(userPhone, ApiDeliveryWorker.Bonus.ActivationType.IncomingCall);
				if (response != null && response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Success)
				{
					timeoutFlowSec = response?.TimeoutFlowSec ?? 0;
					ActivationChangeState();
				}
				else
				{
					ActivationNextTypeForce(response?.DisplayMessage);
				}
			}
			finally
			{
				HideBusy();
			}
		}

		/// <summary>
		/// Requests an SMS code and follows the same success and failure handling as
		/// IncomingCallForce.
		/// </summary>
		async void SmsForce()
		{
			activationType = ApiDeliveryWorker.Bonus.ActivationType.Sms;
			Overload.SetHidden(btnTypeSwitch, true);

			ShowBusy();
			try
			{
				var response = await ApiDeliveryWorker.Bonus.Activation(userPhone, ApiDeliveryWorker.Bonus.ActivationType.Sms);
				if (response != null && response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Success)
				{
					timeoutFlowSec = response?.TimeoutFlowSec ?? 0;
					ActivationChangeState();
				}
				else
					ActivationNextTypeForce(response?.DisplayMessage);
			}
			finally
			{
				HideBusy();
			}
		}

		/// <summary>
		/// Requests an outgoing-call activation, which succeeds only when the server also returns
		/// the number to call. Clearing phoneOutgoingCall first means a failed request leaves no
		/// stale number behind.
		/// </summary>
		async void OutgoingCallForce()
		{
			activationType = ApiDeliveryWorker.Bonus.ActivationType.OutgoingCall;
			Overload.SetHidden(btnTypeSwitch, true);
			phoneOutgoingCall = string.Empty;

			ShowBusy();
			try
			{
				var response = await ApiDeliveryWorker.Bonus.Activation(userPhone, ApiDeliveryWorker.Bonus.ActivationType.OutgoingCall);
				if (response != null && response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Success && response.PhoneWaitCall.IsNotNull())
				{
					phoneOutgoingCall = response.PhoneWaitCall;
					timeoutFlowSec = response?.TimeoutFlowSec ?? 0;
					ActivationChangeState();
				}
				else
					ActivationNextTypeForce(response?.DisplayMessage);
			}
			finally
			{
				HideBusy();
			}
		}
		
		/// <summary>
		/// Does nothing for an empty number; otherwise it opens the dialer and then polls until the
		/// server sees the call.
		/// </summary>
		async void ShowPhoneDialer()
		{
			var outgoingPhone = phoneOutgoingCall?.Trim();
			if (outgoingPhone.IsNotNull())
			{
				await Util.OpenPhoneAppAsync(outgoingPhone, this);

				CheckCodeCallback(ApiDeliveryWorker.Bonus.ActivationType.OutgoingCall, outgoingPhone);
			}
		}

		/// <summary>
		/// Accepts only text that parses to a non-zero int. For example, "0000" and "" are rejected
		/// with a toast, while "0123" passes as 123.
		/// </summary>
		bool CheckForm()
		{
			var code = eCode.Text.Trim();
			var codeInt = 0;
			bool codeParseResult = false;

			try
			{
				codeParseResult = int.TryParse(code, out codeInt);
			}
			catch
			{
				codeParseResult = false;
				codeInt = 0;
			}

			if (!codeParseResult || codeInt == 0)
			{
				Util.ToastShow("Неверный код авторизации", ToastLength.Short, this);
				Overload.SetFocus(eCode);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Turns the call button into a cancel button and shows the waiting spinner. The lambda
		/// polls on a worker thread, calling the server once at least a second has passed since the
		/// last call; lastDT starts at MinValue, so the first call happens at once. The parameter
		/// shadows the field, so the channel passed in is the one checked.
		/// </summary>
		async void CheckCodeCallback(ApiDeliveryWorker.Bonus.ActivationType activationType, string phoneOutgoing = null)
		{
			Overload.SetIdentity(btnOutgoingCall, 1.ToString());

			Overload.SetVisible(pbWaiting, true);
			Overload.StartProgressBar(pbWaiting);

			if (phoneOutgoing.IsNotNull())
			{
				Overload.SetText(btnOutgoingCall, "Отменить".ToUpper());
				Overload.SetText(lblConfirmCaption, "Ожидание подтверждения исходящего звонка на номер {0}".ToFormat(phoneOutgoing));
			}

			var response = await Task.Run(async () =>
			{
				ctsCallbackTimeout = new System.Threading.CancellationTokenSource();

				var checkCodeResponse = new ApiDeliveryWorker.Bonus.CheckCodeResponse
				{
					IsWaitCall = true,
					ErrorCode = ApiDeliveryWorker.Bonus.ErrorCode.NotAuthorization
				};

				var dtNow = DateTime.Now;
				var lastDT = DateTime.MinValue;

				do
				{
					if ((DateTime.Now - lastDT).TotalSeconds >= 1)
					{
						lastDT = DateTime.Now;

						try
						{
							checkCodeResponse = await ApiDeliveryWorker.Bonus.CheckCode(userPhone, null, null, activationType, ctsCallbackTimeout.Token);
						}
						catch
						{
							// A failed request counts as "no answer yet", and polling continues.
							checkCodeResponse = null;
						}
					}

					// Stops when timeoutFlowSec has elapsed, when the shared token source has been
					// cleared, or on Success; the loop condition also stops on Error.
					if ((DateTime.Now - dtNow).TotalSeconds >= timeoutFlowSec || ctsCallbackTimeout == null || (checkCodeResponse != null && checkCodeResponse.ErrorCode.In(ApiDeliveryWorker.Bonus.ErrorCode.Success)))
						break;
				} while (checkCodeResponse == null || checkCodeResponse.ErrorCode != ApiDeliveryWorker.Bonus.ErrorCode.Error);

				return checkCodeResponse;
			});


			// Only a Success that is no longer waiting for a call completes the login; the two
			// completion paths match CheckCode's.
			if (response != null && response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Success && response.IsWaitCall == false)
			{
				if (isLoadingActivationTypePush)
				{
					AppDelegate.Sender?.RaiseEventChangeAuth();
					AppDelegate.Sender?.RaiseEventChangeProfile();
					AppDelegate.Sender?.RaiseEventChangeBasket();

					CloseForm();
				}
				else
					ShowProfileForm();
			}
			else
			{
				// A cleared or cancelled token source means CancelDelayTimeout ran because the
				// user moved on, so the form stays open; any other failure closes it as an error.
				if (ctsCallbackTimeout == null || ctsCallbackTimeout.IsCancellationRequested)
					return;

				CloseForm(isError: true, response?.DisplayMessage);
			}
		}

		/// <summary>
		/// Validates the code, checks connectivity, then spins in 1 ms steps until a push request
		/// in flight has finished. The customer id is sent only for push. A null response or a
		/// non-abort Error keeps the user on the form, an aborting Error closes it with a message,
		/// and any other code counts as success. The returns inside try still run the finally that
		/// hides the busy overlay.
		/// </summary>
		async void CheckCode(string phone, string code)
		{
			if (!CheckForm())
				return;

			if (!Util.IsOnline(this))
			{
				Util.ToastShow("Отсутствует подключение", ToastLength.Short, this);
				return;
			}

			isCheckCodeStarted = true;
			HideKeyboard();

			while (activationType == ApiDeliveryWorker.Bonus.ActivationType.Push && !isPushForceCompleate)
				await Task.Delay(1);

			ShowBusy();
			try
			{
				Guid? customerId = activationType == ApiDeliveryWorker.Bonus.ActivationType.Push ? AppSettings.BonusSystem.CustomerId : (Guid?)null;
				var checkCodeResponse = await ApiDeliveryWorker.Bonus.CheckCode(phone, customerId, code, activationType);
				if (checkCodeResponse == null)
				{
					Overload.SetFocus(eCode);
					Util.ToastShow("Произошла ошибка на сервере", ToastLength.Short, this);
					return;
				}
				else if (checkCodeResponse.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Error)
				{
					if (checkCodeResponse.IsAbort)
					{
						CloseForm(true, checkCodeResponse?.DisplayMessage ?? "Произошла ошибка на сервере");
						return;
					}
					else
					{
						Overload.SetFocus(eCode);
						Util.ToastShow(checkCodeResponse?.DisplayMessage ?? "Произошла ошибка на сервере", ToastLength.Short, this);
						return;
					}
				}

				CancelDelayTimeout();
			}
			finally
			{
				HideBusy();
			}

			if (isLoadingActivationTypePush)
			{
				AppDelegate.Sender?.RaiseEventChangeAuth();
				AppDelegate.Sender?.RaiseEventChangeProfile();
				AppDelegate.Sender?.RaiseEventChangeBasket();

				// For a push start the push token is refreshed before closing.
				await FirebaseShared.UpdatePushToken(this);

				CloseForm();
			}
			else
				ShowProfileForm();
		}

		/// <summary>
		/// Cancel comes before Dispose so awaiters observe cancellation; any exception is
		/// swallowed, and the field ends null either way.
		/// </summary>
		void CancelDelayTimeout()
		{
			try
			{
				ctsCallbackTimeout?.Cancel();
				ctsCallbackTimeout?.Dispose();

				ctsCallbackTimeout = null;
			}
			catch
			{
				ctsCallbackTimeout = null;
			}
		}

		/// <summary>
		/// Index 0 is the first menu item, the confirming answer; logging out closes the form as
		/// cancelled with no message.
		/// </summary>
		void Logout()
		{
			void dialog_OnButtonClick(int index)
			{
				if (index == 0)
				{
					TabHostForm.ProfileLogout();
					CloseForm(true);

				}
			}

			var menuText = "Вы действительно хотите выйти из личного кабинета?";
			var menuList = new List<string> { "Да", "Нет" };

			var dialog = new PopupMenuListDialog(menuText, menuList);

			dialog.OnButtonClick -= dialog_OnButtonClick;
			dialog.OnButtonClick += dialog_OnButtonClick;
			dialog.ShowCancel = false;
			dialog.Show(this);
		}

		#endregion

		#region Event
		/// <summary>
		/// The local handlers capture the form's fields. The activation type defaults to Sms when
		/// the extra is missing, and a timeout of 0 becomes TIMEOUT_FLOW_SEC, so 0 reaches polling
		/// only through a server response.
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			void rlMain_Click(object sender, EventArgs e)
			{
				Util.HideKeyboard(this);
				rlMain.FindFocus()?.ClearFocus();
			}

			void btnClose_Click(object sender, EventArgs e)
			{
				CloseForm(true);
			}

			void btnBack_Click(object sender, EventArgs e)
			{
				CloseForm(true);
			}

			void eCode_TextChanged(object sender, TextChangedEventArgs e)
			{
				// Submits automatically as soon as four characters are present, whether typed or
				// filled in by ReceiveAuthConfirmCode.
				if ((sender as EditText).Text.Length == 4)
					btnNext.PerformClick();
			}

			void btnNext_Click(object sender, EventArgs e)
			{
				CheckCode(userPhone, eCode.Text);
			}

			void btnTypeSwitch_Click(object sender, EventArgs e)
			{
				ActivationNextTypeForce();
			}

			void btnOutgoingCall_Click(object sender, EventArgs e)
			{
				// Identity 0, set in OnCreate and kept for the outgoing-call state, means "dial";
				// any other value set by CheckCodeCallback or the Telegram state closes the form.
				if (Overload.GetIdentity(btnOutgoingCall) == 0.ToString())
					ShowPhoneDialer();
				else
					CloseForm(true);
			}

			void btnLogout_Click(object sender, EventArgs e)
			{
				Logout();
			}

			base.OnCreate(savedInstanceState);

			userPhone = Intent.GetStringExtra("paramUserPhone") ?? string.Empty;
			activationType = (ApiDeliveryWorker.Bonus.ActivationType)Intent.GetIntExtra("paramActivationType", (int)ApiDeliveryWorker.Bonus.ActivationType.Sms);
			phoneOutgoingCall = Intent.GetStringExtra("paramPhoneOutgoingCall") ?? string.Empty;
			timeoutFlowSec = Intent.GetIntExtra("paramTimeoutFlowSec", 0);
			if (timeoutFlowSec == 0)
				timeoutFlowSec = TIMEOUT_FLOW_SEC;

			SetContentView(Resource.Layout.profile_login_confirm_form);

			#region SetupTheme
			if (Util.IsLight(AppColor.StatusBarBG))
			{
				var flags = Window.DecorView.SystemUiVisibility;
				flags |= (Android.Views.StatusBarVisibility)Android.Views.SystemUiFlags.LightStatusBar;

				Window.DecorView.SystemUiVisibility = flags;
			}

			// The light navigation bar flag is applied only from SDK level 27.
			if ((int)Build.VERSION.SdkInt >= 27)
			{
				if (Util.IsLight(AppColor.ListItemBottomPanelBG))
				{
					var flags = Window.DecorView.SystemUiVisibility;
					flags |= (Android.Views.StatusBarVisibility)Android.Views.SystemUiFlags.LightNavigationBar;

					Window.DecorView.SystemUiVisibility = flags;
				}
			}

			Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
			Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);
			#endregion

			Util.UtilContext = this;

			vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);
			rlMain = FindViewById<RelativeLayout>(Resource.Id.rlMain);
			pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);
			pbWaiting = FindViewById<ImageView>(Resource.Id.pbWaiting);

			var btnCaptionBack = FindViewById<Button>(Resource.Id.btnCaptionBack);
			var btnCaptionClose = FindViewById<ImageButton>(Resource.Id.btnCaptionClose);
			var lblCaptionText = FindViewById<TextView>(Resource.Id.lblCaptionText);

			lblConfirmCaption = FindViewById<TextView>(Resource.Id.lblConfirmCaption);
			lblCodeFooter = FindViewById<TextView>(Resource.Id.lblCodeFooter);
			eCode = FindViewById<EditText>(Resource.Id.eCode);
			btnNext = FindViewById<Button>(Resource.Id.btnNext);
			btnLogout = FindViewById<TextView>(Resource.Id.btnLogout);
			btnTypeSwitch = FindViewById<TextView>(Resource.Id.btnTypeSwitch);
			btnOutgoingCall = FindViewById<Button>(Resource.Id.btnOutgoingCall);

			Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnCaptionBack, lblCaptionText);
			Util.SetTextFont(lblConfirmCaption, eCode, btnNext, lblCodeFooter, btnTypeSwitch, btnOutgoingCall, btnLogout);

			if (AppConfig.CaptionImageBG)
				FindViewById<ImageView>(Resource.Id.vLogo).Visibility = ViewStates.Visible;

			Overload.SetText(btnNext, "Далее".ToUpper());

			rlMain.Click -= rlMain_Click;
			rlMain.Click += rlMain_Click;

			// A push start gets a close button and a fade-out exit, while other types get a back
			// caption and a slide-down exit; both close as cancelled.
			isLoadingActivationTypePush = activationType == ApiDeliveryWorker.Bonus.ActivationType.Push;

			if (isLoadingActivationTypePush)
			{
				Overload.SetHidden(btnCaptionBack, true);
				Overload.SetVisible(lblCaptionText, true, true);
				Overload.SetVisible(btnCaptionClose, true, true);
				Overload.SetText(lblCaptionText, "Подтверждение".ToUpper(AppConfig.CaptionTextUpper));

				btnCaptionClose.Click -= btnClose_Click;
				btnCaptionClose.Click += btnClose_Click;
			}
			else
			{
				Overload.SetVisible(btnCaptionBack, true, true);

				Overload.SetHidden(lblCaptionText, true);
				Overload.SetHidden(btnCaptionClose, true);
				Overload.SetText(btnCaptionBack, "Подтверждение".ToUpper(AppConfig.CaptionTextUpper));

				btnCaptionBack.Click -= btnBack_Click;
				btnCaptionBack.Click += btnBack_Click;
			}

			eCode.TextChanged -= eCode_TextChanged;
			eCode.TextChanged += eCode_TextChanged;

			btnNext.Click -= btnNext_Click;
			btnNext.Click += btnNext_Click;

			#region Busy
			Overload.SetHidden(vBusy, true);
			#endregion

			#region btnTypeSwitch
			btnTypeSwitch.Click -= btnTypeSwitch_Click;
			btnTypeSwitch.Click += btnTypeSwitch_Click;
			#endregion

			#region btnOutgoingCall
			Overload.SetIdentity(btnOutgoingCall, 0);

			btnOutgoingCall.Click -= btnOutgoingCall_Click;
			btnOutgoingCall.Click += btnOutgoingCall_Click;
			#endregion

			#region btnLogout
			btnLogout.Click -= btnLogout_Click;
			btnLogout.Click += btnLogout_Click;
			#endregion

			// Runs last because it relies on every control found above.
			OnCreateView();
		}

		/// <summary>
		/// Moves the caret to the end so further typing appends.
		/// </summary>
		void ReceiveAuthConfirmCode(string code)
		{
			eCode.Text = code;
			eCode.SetSelection(eCode.Text.Length);
		}

		void HideKeyboard()
		{
			Util.HideKeyboard(this);
			eCode.FindFocus()?.ClearFocus();
		}

		/// <summary>
		/// Disables the label and shows the remaining seconds once per second; for example, 20
		/// counts down to 1 over twenty seconds, then the label is enabled. A previous countdown or
		/// poll is cancelled first, and a cancel during the wait hides the label and returns
		/// without enabling it.
		/// </summary>
		async Task CountDown(TextView lbl, int second)
		{
			CancelDelayTimeout();
			if (lbl == null) return;

			ctsCallbackTimeout = new System.Threading.CancellationTokenSource();

			lbl?.Do(x => Overload.SetEnabled(x, false));

			while (second > 0)
			{
				lbl?.Do(x => Overload.SetText(x, "Осталось подождать {0} сек".ToFormat(second)));

				try
				{
					if (ctsCallbackTimeout == null)
						return;

					await Task.Delay(1000, ctsCallbackTimeout.Token);
				}
				catch (OperationCanceledException)
				{
					lbl?.Do(x => Overload.SetHidden(x, true));
					return;
				}

				second--;
			}

			lbl?.Do(x => Overload.SetEnabled(x, true));
		}
		#endregion

		#region EventClose
		/// <summary>
		/// An error result is Canceled, with the message in "paramMessage" only when one is given;
		/// otherwise the result is Ok. The exit animation depends on how the form was started.
		/// </summary>
		void CloseForm(bool isError = false, string message = null)
		{
			CancelDelayTimeout();

			if (isError)
			{
				if (message.IsNotNull())
				{
					var intent = new Intent();
					intent.PutExtra("paramMessage", message);

					SetResult(Result.Canceled, intent);
				}
				else
					SetResult(Result.Canceled);
			}
			else
				SetResult(Result.Ok);

			Finish();
			OverridePendingTransition(0, isLoadingActivationTypePush ? Resource.Animation.abc_fade_out : Resource.Animation.abc_slide_out_bottom);

		}

		/// <summary>
		/// The base call finishes the activity; timers are then stopped so a pending countdown or
		/// poll cannot act on a closed form.
		/// </summary>
		public override void OnBackPressed()
		{
			base.OnBackPressed();

			CancelDelayTimeout();
			OverridePendingTransition(0, Resource.Animation.abc_slide_out_bottom);
		}


		/// <summary>
		/// Waits until the form is visible again, checking every 100 ms, because polling can
		/// succeed while the form is stopped.
		/// </summary>
		async void ShowProfileForm()
		{
			while (!isFormVisible)
			{
				await Task.Delay(100);
			}

			var intent = new Intent(this, typeof(ProfileForm));
			intent.PutExtra("paramUserPhone", userPhone);

			StartActivityForResult(intent, REQUESTCODE_LOGIN_CONFIRM, Android.App.ActivityOptions.MakeCustomAnimation(this, Resource.Animation.abc_slide_in_bottom, Resource.Animation.abc_slide_out_bottom).ToBundle());
		}

		/// <summary>
		/// Passes ProfileForm's result code, without its data, to this form's caller and finishes.
		/// </summary>
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == REQUESTCODE_LOGIN_CONFIRM)
			{
				SetResult(resultCode);
				Finish();
			}
		}

		/// <summary>
		/// Stops timers and the event subscription before the base teardown so no code or poll
		/// result reaches a destroyed form.
		/// </summary>
		protected override void OnDestroy()
		{
			CancelDelayTimeout();
			UnSubscribeEvent();

			base.OnDestroy();
		}
		#endregion

		#region Busy
		/// <summary>
		/// Shows the overlay and starts its spinner; HideBusy undoes both, and each activation
		/// request and check wraps its call between them.
		/// </summary>
		void ShowBusy()
		{
			Overload.SetVisible(vBusy, true);
			Overload.StartProgressBar(pbBusy);
		}

		void HideBusy()
		{
			Overload.SetHidden(vBusy, true);
			Overload.StopProgressBar(pbBusy);
		}
		#endregion

		/// <summary>
		/// Resume and stop toggle isFormVisible, which governs code replay and the wait in
		/// ShowProfileForm.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			OnResumeForm();
		}

		protected override void OnStop()
		{
			base.OnStop();
			OnStopForm();
		}
	}
}
