/*
 * The Android application object. After OnCreate it is reachable through the static Sender. It
 * keeps the status of background processes and of the last changed order, and passes notifications
 * between forms through events and their Raise methods. Forms subscribe to the events, and the
 * order-processing part of the class raises them and updates the statuses.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Runtime;

namespace LanviZa
{
	/// <summary>
	/// Приложение: общие события форм и состояние фоновых процессов (работа с заказами - в другой части класса).
	/// </summary>
	[Application]
	public partial class AppDelegate : Application
	{
		/// <summary>
		/// Null until OnCreate runs. Callers use Sender?., so anything raised before then is
		/// dropped.
		/// </summary>
		public static AppDelegate Sender { get; private set; }

		/// <summary>
		/// Xamarin.Android needs this handle constructor to create the managed object for the Java
		/// application instance.
		/// </summary>
		public AppDelegate(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
		{
		}

		public override void OnCreate()
		{
			base.OnCreate();
			Sender = this;
		}

		#region Состояние фоновых процессов

		/// <summary>
		/// Each status keeps its default value until its process first runs; forms read these to
		/// restore progress indicators when they open.
		/// </summary>
		public AppProcessStatusType CalculateOrderLoyalityStatus { get; set; }
		public AppProcessStatusType ArchiveLoadingStatus { get; set; }
		public AppProcessStatusType ChangeHistoryUpdatingStatus { get; set; }

		/// <summary>Заказ, изменившийся последним, и состояние его обработки.</summary>
		public Guid ChangeOrderId { get; set; }
		public AppProcessStatusType ChangeOrderStatus { get; set; }

		#endregion

		#region События

		public delegate void EventChangeOrder(History history, AppProcessStatusType status);

		public event Action OnAppInitStart;
		public event Action OnAppInitFinish;
		public event Action OnChangeAuth;
		public event Action OnChangeProfile;
		public event Action<bool> OnChangeBasket;
		public event Action OnChangeOrderType;
		public event Action<Guid> OnChangeDepartment;
		public event Action OnRegionChanged;
		public event Action<TabHostForm.UpdateImageProgress.KindImage, Guid, string> OnUpdateImage;
		public event EventChangeOrder OnChangeOrder;
		public event Action<ApiDeliveryWorker.CheckinAndCheckCreateOrderResult> OnChangeOrderLoyality;
		public event Action OnHistoryUpdatingStart;
		public event Action OnHistoryUpdatingComplete;
		public event Action OnArchiveLoadingStart;
		public event Action OnArchiveLoadingComplete;
		public event Action OnMessageUpdate;
		public event Action<string> OnReceiveAuthConfirmCode;

		public void RaiseEventAppInitStart() => OnAppInitStart?.Invoke();

		public void RaiseEventAppInitFinish() => OnAppInitFinish?.Invoke();

		public void RaiseEventChangeAuth() => OnChangeAuth?.Invoke();

		public void RaiseEventChangeProfile() => OnChangeProfile?.Invoke();

		/// <summary>Корзина изменилась: формы обновляются, скидки и бонусы пересчитываются.</summary>
		public void RaiseEventChangeBasket(List<Basket> list = null, bool isUpdateOnlyFooter = false)
		{
			OnChangeBasket?.Invoke(isUpdateOnlyFooter);
			CalculateOrderLoyality(RequestSourceEnum.Basket);
		}

		public void RaiseEventChangeOrderType() => OnChangeOrderType?.Invoke();

		public void RaiseEventChangeDepartment(Guid departmentId) => OnChangeDepartment?.Invoke(departmentId);

		public void RaiseEventRegionChanged() => OnRegionChanged?.Invoke();

		public void RaiseEventUpdateImage(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName) => OnUpdateImage?.Invoke(kind, id, fileName);

		public void RaiseEventChangeOrder(History history, AppProcessStatusType status)
		{
			// A null history stores Guid.Empty, so the id never keeps pointing to an earlier
			// order.
			ChangeOrderId = history?.LocalId ?? Guid.Empty;
			ChangeOrderStatus = status;
			OnChangeOrder?.Invoke(history, status);
		}

		public void RaiseEventMessageUpdate() => OnMessageUpdate?.Invoke();

		public void RaiseEventReceiveAuthConfirmCode(string code) => OnReceiveAuthConfirmCode?.Invoke(code);

		#endregion
	}
}
