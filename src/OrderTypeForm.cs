/*
 * A full-screen view where the user picks one of the Delivery, SelfService or SelfInside order
 * types. The layout is inflated in the constructor, but InitView must then be called to bind
 * subviews, wire the taps, style everything from the current AppSettings and fade the panel in.
 * Tapping an option first asks to clear a non-empty basket, then opens an address or terminal
 * picker activity for a result (request codes 3 and 4). The results must be handed to
 * AddressListFormCallback or TerminalListFormCallback, which parse the returned JSON and pass it
 * to UpdateOrderType. UpdateOrderType stores the choice in AppSettings, raises OnSelect and
 * OnClose, and broadcasts the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.OS;
using Android.Content.PM;
using System.Threading.Tasks;
using Square.Picasso;
using Android.Content;
using Android.Runtime;
using Android.Graphics;
using Java.Lang;
using Newtonsoft.Json;
using static LanviZa.AppSettings;

namespace LanviZa
{
    public class OrderTypeForm : LinearLayout
    {
        private readonly Activity context;

        private RelativeLayout vBase;
        private RelativeLayout btnClose;
        private TextView lblTitle;
        private TextView lblDelivery, lblDeliveryDescription;
        private TextView lblSelfService, lblSelfServiceDescription;
        private TextView lblSelfInside, lblSelfInsideDescription;

        private LinearLayout vDelivery, vSelfService, vSelfInside;
        private RelativeLayout btnDelivery, btnSelfService, btnSelfInside;

        /// <summary>
        /// A configured colour with alpha 0 counts as unset and falls back to a general theme
        /// colour. The selected item background falls back to the form text colour at alpha 25 of
        /// 255, a faint tint of the text colour.
        /// </summary>
        private readonly Color orderTypeFormBG = AppColor.OrderTypeFormBG.A.Equals(0) ? AppColor.PopupBG : AppColor.OrderTypeFormBG;
        private readonly Color orderTypeFormText = AppColor.OrderTypeFormText.A.Equals(0) ? AppColor.FormText : AppColor.OrderTypeFormText;

        private readonly Color orderTypeFormItemBG = AppColor.OrderTypeFormItemBG.A.Equals(0) ? AppColor.PopupBG : AppColor.OrderTypeFormItemBG;
        private readonly Color orderTypeFormItemText = AppColor.OrderTypeFormItemText.A.Equals(0) ? AppColor.FormText : AppColor.OrderTypeFormItemText;

        private readonly Color orderTypeFormItemSelectBG = AppColor.OrderTypeFormItemSelectBG.A.Equals(0) ? Color.Argb(25, AppColor.FormText.R, AppColor.FormText.G, AppColor.FormText.B) : AppColor.OrderTypeFormItemSelectBG;
        private readonly Color orderTypeFormItemSelectText = AppColor.OrderTypeFormItemSelectText.A.Equals(0) ? AppColor.FormText : AppColor.OrderTypeFormItemSelectText;
        private readonly Color orderTypeFormItemSelectDescription = AppColor.OrderTypeFormItemSelectDescription.A.Equals(0) ? AppColor.ButtonSelectBG : AppColor.OrderTypeFormItemSelectDescription;

        /// <summary>
        /// A single lock shared by all three option handlers. Once one tap is being handled, taps
        /// on any option are ignored until its 1500 ms delay ends.
        /// </summary>
        private bool clickItem = false;
        private ConfigExternal configExternal;

        /// <summary>
        /// Raised by the close button and again by UpdateOrderType after a selection has been
        /// stored.
        /// </summary>
        public System.Action OnClose;
        public System.Action<OrderTypeEnum> OnSelect;

        public OrderTypeForm(Activity context) : base(context)
        {
            this.context = context;
            // The layout is attached at once, but no subview is looked up until InitView runs.
            this.AddView(LayoutInflater.From(context).Inflate(Resource.Layout.FormOrderType, null));
        }

        public void InitView()
        {
            // Read once per InitView. OnCreateForm uses it for the eat-in label text and for which
            // options are offered.
            configExternal = AppConfig.External;

            this.SetGravity(GravityFlags.Center);
            this.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            this.RequestLayout();

            var vRoot = this.FindViewById<LinearLayout>(Resource.Id.form_ordertype_root);
            vRoot.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            vRoot.RequestLayout();

            vBase = this.FindViewById<RelativeLayout>(Resource.Id.form_ordertype_bg);
            btnClose = this.FindViewById<RelativeLayout>(Resource.Id.form_ordertype_btnbackcontrol);
            var imgBtnClose = this.FindViewById<ImageView>(Resource.Id.form_ordertype_btnback);

            lblTitle = this.FindViewById<TextView>(Resource.Id.form_ordertype_title);
            lblDelivery = this.FindViewById<TextView>(Resource.Id.form_ordertype_delivery);
            lblDeliveryDescription = this.FindViewById<TextView>(Resource.Id.form_ordertype_deliverydescr);
            lblSelfService = this.FindViewById<TextView>(Resource.Id.form_ordertype_selfservice);
            lblSelfServiceDescription = this.FindViewById<TextView>(Resource.Id.form_ordertype_selfservicedescr);
            lblSelfInside = this.FindViewById<TextView>(Resource.Id.form_ordertype_selfinside);
            lblSelfInsideDescription = this.FindViewById<TextView>(Resource.Id.form_ordertype_selfinsidedescr);

            vDelivery = this.FindViewById<LinearLayout>(Resource.Id.form_ordertype_deliveryitem);
            var imgBtnDelivery = this.FindViewById<ImageView>(Resource.Id.form_ordertype_deliveryimg);

            vSelfService = this.FindViewById<LinearLayout>(Resource.Id.form_ordertype_selfserviceitem);
            var imgBtnSelfService = this.FindViewById<ImageView>(Resource.Id.form_ordertype_selfserviceimg);

            vSelfInside = this.FindViewById<LinearLayout>(Resource.Id.form_ordertype_selfinsideitem);
            var imgBtnSelfInside = this.FindViewById<ImageView>(Resource.Id.form_ordertype_selfinsideimg);

            btnDelivery = this.FindViewById<RelativeLayout>(Resource.Id.form_ordertype_deliveryitembtn);
            btnSelfService = this.FindViewById<RelativeLayout>(Resource.Id.form_ordertype_selfserviceitembtn);
            btnSelfInside = this.FindViewById<RelativeLayout>(Resource.Id.form_ordertype_selfinsideitembtn);

            // The handler is a local function that captures this, so the -= before += matches an
            // earlier subscription. Calling InitView again therefore does not add a second close
            // handler.
            void btnClose_Click(object sender, System.EventArgs l)
            {
                CloseForm();
            }
            btnClose.Click -= btnClose_Click;
            btnClose.Click += btnClose_Click;
            if (!Util.IsTransparent(AppColor.BackButtonProductText))
            {
                Overload.SetColor(imgBtnClose, AppColor.BackButtonProductText);
            }

            // Each option gets a new ScaleTouchListener given the option's image, so the -= here
            // has nothing to remove. The button forwards touches to the listener, and the
            // listener's OnClick reaches the matching handler.
            ScaleTouchListener touchListener_Delivery = new ScaleTouchListener(imgBtnDelivery, 90);
            touchListener_Delivery.OnClick -= btnDelivery_Click;
            touchListener_Delivery.OnClick += btnDelivery_Click;
            btnDelivery.SetOnTouchListener(touchListener_Delivery);

            ScaleTouchListener touchListener_SelfService = new ScaleTouchListener(imgBtnSelfService, 90);
            touchListener_SelfService.OnClick -= btnSelfService_Click;
            touchListener_SelfService.OnClick += btnSelfService_Click;
            btnSelfService.SetOnTouchListener(touchListener_SelfService);

            ScaleTouchListener touchListener_SelfInside = new ScaleTouchListener(imgBtnSelfInside, 90);
            touchListener_SelfInside.OnClick -= btnSelfInside_Click;
            touchListener_SelfInside.OnClick += btnSelfInside_Click;
            btnSelfInside.SetOnTouchListener(touchListener_SelfInside);

            // OnCreateForm runs after the lookups above because it styles and fills the views they
            // stored in fields.
            OnCreateForm();

            ViewInitAnimate();
        }
        /// <summary>
        /// Both helpers tint the button's background drawable through a SrcIn colour filter. Only
        /// buttonSelect recolours the label, which is why OnCreateForm sets all label colours
        /// before calling these.
        /// </summary>
        private void buttonSelect(RelativeLayout button, TextView label)
        {
            button.Background.SetColorFilter(orderTypeFormItemSelectBG, PorterDuff.Mode.SrcIn);
            label.SetTextColor(orderTypeFormItemSelectText);
        }
        private void buttonUnSelect(RelativeLayout button)
        {
            button.Background.SetColorFilter(orderTypeFormItemBG, PorterDuff.Mode.SrcIn);
        }
        /// <summary>
        /// The delay in finally keeps clickItem set for 1.5 s after the tap, even when
        /// ShowOrderTypeForm throws. ShowOrderTypeForm may just show a confirmation dialog and
        /// return, so the lock ends on this timer rather than on the user's answer.
        /// </summary>
        private async void btnDelivery_Click(object sender, System.EventArgs e)
        {
            if (clickItem)
            {
                return;
            }
            clickItem = true;
            try
            {
                ShowOrderTypeForm(() =>
                {
                    ShowAddressListForm();
                });
            }
            finally
            {
                await Task.Delay(1500);
                clickItem = false;
            }
        }
        private async void btnSelfService_Click(object sender, System.EventArgs e)
        {
            if (clickItem)
            {
                return;
            }
            clickItem = true;
            try
            {
                ShowOrderTypeForm(() =>
                {
                    ShowTerminalListForm(false);
                });
            }
            finally
            {
                await Task.Delay(1500);
                clickItem = false;
            }
        }
        private async void btnSelfInside_Click(object sender, System.EventArgs e)
        {
            if (clickItem)
            {
                return;
            }
            clickItem = true;
            try
            {
                ShowOrderTypeForm(() =>
                {
                    ShowTerminalListForm(true);
                });
            }
            finally
            {
                await Task.Delay(1500);
                clickItem = false;
            }
        }
        private void ShowAddressListForm()
        {
            // The current address is passed only when one is stored. The picker is started under
            // request code 3, whose result AddressListFormCallback expects to receive.
            Intent intent = new Intent(context, typeof(AddressListForm));
            if (AppSettings.AddressId != Guid.Empty)
            {
                intent.PutExtra("paramInAddress", UtilShared.Serialized(DatabaseHelper.GetAddress(AppSettings.AddressId)));
            }
            intent.PutExtra("paramInIsConfirmNeed", true);
            intent.PutExtra("paramInAnimateSlideFromDown", true);
            context.StartActivityForResult(intent, 3, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.abc_slide_in_bottom, Resource.Animation.fade_out_fast).ToBundle());
        }
        /// <summary>
        /// Every missing or unparsable extra ends the method quietly and leaves settings untouched.
        /// Only a valid address together with a valid terminal-by-department list reaches
        /// UpdateOrderType, always as Delivery.
        /// </summary>
        public void AddressListFormCallback(Intent data)
        {
            if (data == null)
            {
                return;
            }
            string seriaAddress = data.GetStringExtra("paramAddress");
            if (UtilShared.IsNull(seriaAddress))
            {
                return;
            }
            Address address;
            try
            {
                address = JsonConvert.DeserializeObject<Address>(seriaAddress);
            }
            catch
            {
                address = null;
            }
            if (address == null)
            {
                return;
            }
            string seriaTerminalByDepartmentList = data.GetStringExtra("paramTerminalByDepartmentList");
            if (UtilShared.IsNull(seriaTerminalByDepartmentList))
            {
                return;
            }
            List<AppSettings.TerminalByDepartmentType> terminalByDepartmentList;
            try
            {
                terminalByDepartmentList = JsonConvert.DeserializeObject<List<AppSettings.TerminalByDepartmentType>>(seriaTerminalByDepartmentList);
            }
            catch
            {
                terminalByDepartmentList = null;
            }
            if (terminalByDepartmentList == null)
            {
                return;
            }
            UpdateOrderType(terminalByDepartmentList, OrderTypeEnum.Delivery, address);
        }
        /// <summary>
        /// paramIsSelfService is true for both self options. The paramOrderType extra tells them
        /// apart, and TerminalListFormCallback reads it back from the result delivered under
        /// request code 4.
        /// </summary>
        private void ShowTerminalListForm(bool isSelfInside)
        {
            Intent intent = new Intent(context, typeof(TerminalListForm));
            intent.PutExtra("paramIsSelfService", true);
            if (isSelfInside)
            {
                intent.PutExtra("paramOrderType", (int)OrderTypeEnum.SelfInside);
            }
            else
            {
                intent.PutExtra("paramOrderType", (int)OrderTypeEnum.SelfService);
            }
            intent.PutExtra("paramInAnimateSlideFromDown", true);
            context.StartActivityForResult(intent, 4, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.abc_slide_in_bottom, Resource.Animation.fade_out_fast).ToBundle());
        }
        public void TerminalListFormCallback(Intent data)
        {
            if (data == null)
            {
                return;
            }
            string seriaTerminal = data.GetStringExtra("paramTerminal");
            if (UtilShared.IsNull(seriaTerminal))
            {
                return;
            }
            DeliveryTerminal terminal;
            try
            {
                terminal = JsonConvert.DeserializeObject<DeliveryTerminal>(seriaTerminal);
            }
            catch
            {
                terminal = null;
            }
            if (terminal == null)
            {
                return;
            }
            // If the result lacks the order type extra, SelfService is assumed. The single chosen
            // terminal is wrapped as a one-entry list with no department, so UpdateOrderType gets
            // the same shape the address path provides.
            OrderTypeEnum orderType = (OrderTypeEnum)data.GetIntExtra("paramOrderType", (int)OrderTypeEnum.SelfService);
            UpdateOrderType(new List<AppSettings.TerminalByDepartmentType>() { new AppSettings.TerminalByDepartmentType() { DepartmentId = null, TerminalId = terminal.Id } }, orderType);
        }
        private void ViewInitAnimate()
        {
            vBase.StartAnimation(AnimationUtils.LoadAnimation(context, Resource.Animation.alpha_view_to_visible));
        }
        void CloseForm()
        {
            OnClose?.Invoke();
        }
        private void OnCreateForm()
        {
            // Each option label's font call takes whether that option is the active type, so the
            // current choice is styled differently from the others.
            Util.SetTextFont(AppConfig.FontSizeSmall, lblDeliveryDescription, lblSelfServiceDescription, lblSelfInsideDescription);
            Util.SetTextFont(AppConfig.FontSizeSmall, AppSettings.OrderTypeActive == OrderTypeEnum.Delivery, lblDelivery);
            Util.SetTextFont(AppConfig.FontSizeSmall, AppSettings.OrderTypeActive == OrderTypeEnum.SelfService, lblSelfService);
            Util.SetTextFont(AppConfig.FontSizeSmall, AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside, lblSelfInside);

            Overload.SetBGColor(vBase, orderTypeFormBG);
            Overload.SetBGColor(btnClose, AppColor.BackButtonProductBG);

            Util.SetTextColor(orderTypeFormText, lblTitle);
            Util.SetTextColor(orderTypeFormItemText, lblDelivery, lblSelfService, lblSelfInside);
            Util.SetTextColor(orderTypeFormItemSelectDescription, lblDeliveryDescription, lblSelfServiceDescription, lblSelfInsideDescription);

            // All three buttons are reset first so that at most one ends up highlighted. No
            // highlight is applied when the active type is None.
            buttonUnSelect(btnDelivery);
            buttonUnSelect(btnSelfService);
            buttonUnSelect(btnSelfInside);
            if (AppSettings.OrderTypeActive == OrderTypeEnum.Delivery)
            {
                buttonSelect(btnDelivery, lblDelivery);
            }
            else if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfService)
            {
                buttonSelect(btnSelfService, lblSelfService);
            }
            else if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside)
            {
                buttonSelect(btnSelfInside, lblSelfInside);
            }

            Overload.SetText(lblDelivery, "Доставка".ToUpper());
            Overload.SetText(lblSelfService, "С собой".ToUpper());
            Overload.SetText(lblSelfInside, configExternal.SelfServiceInsideText.ToUpper());

            // The regional terminal list drives both which options are offered and the description
            // text for the self options.
            List<DeliveryTerminal> terminals = DatabaseHelper.GetTerminalList(AppSettings.Region, Guid.Empty);
            // An option is offered only when the config lists it and some regional terminal
            // supports it. A terminal with no OrderTypeList counts as supporting every type, and a
            // null terminal list allows the option, but an empty list hides it. Example: terminals
            // A supporting only SelfService and B with a null list make Delivery visible through
            // B.
            Overload.SetVisible(vDelivery, configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.Delivery) && (terminals?.Any(t => (t.OrderTypeList?.Any(o => o == OrderTypeEnum.Delivery) ?? true)) ?? true), true);
            Overload.SetVisible(lblDeliveryDescription, AppSettings.OrderTypeActive == OrderTypeEnum.Delivery, true);
            if (Overload.IsVisible(vDelivery))
            {
                Overload.SetText(lblDeliveryDescription, AppSettings.AddressName);
            }

            Overload.SetVisible(vSelfService, configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.SelfService) && (terminals?.Any(t => (t.OrderTypeList?.Any(o => o == OrderTypeEnum.SelfService) ?? true)) ?? true), true);
            Overload.SetVisible(lblSelfServiceDescription, AppSettings.OrderTypeActive == OrderTypeEnum.SelfService, true);
            if (Overload.IsVisible(vSelfService))
            {
                // Shows the name of the terminal whose Id equals the first active terminal id, or
                // null when nothing matches. SelfInside below uses the same lookup.
                Overload.SetText(lblSelfServiceDescription, terminals?.Find(x => x.Id == AppSettings.TerminalIdActiveList?.FirstOrDefault())?.Name);
            }

            Overload.SetVisible(vSelfInside, configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.SelfInside) && (terminals?.Any(t => (t.OrderTypeList?.Any(o => o == OrderTypeEnum.SelfInside) ?? true)) ?? true), true);
            Overload.SetVisible(lblSelfInsideDescription, AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside, true);
            if (Overload.IsVisible(vSelfInside))
            {
                Overload.SetText(lblSelfInsideDescription, terminals?.Find(x => x.Id == AppSettings.TerminalIdActiveList?.FirstOrDefault())?.Name);
            }

            // The close button stays hidden while no order type is active, so the form cannot be
            // dismissed through it before a first choice.
            Overload.SetVisible(btnClose, AppSettings.OrderTypeActive != OrderTypeEnum.None, true);
        }
        /// <summary>
        /// With an empty basket the callback runs straight away. Otherwise it runs only after OK,
        /// which first clears the basket and raises the basket-change event. Cancel does nothing,
        /// and the picker is not opened.
        /// </summary>
        private void ShowOrderTypeForm(System.Action callback)
        {
            System.Action dlg = () =>
            {
                DatabaseHelper.ClearBasket();
                AppDelegate.Sender?.RaiseEventChangeBasket(null, false);
                callback?.Invoke();
            };

            if (DatabaseHelper.GetBasketCount() == 0)
            {
                callback?.Invoke();
                return;
            }

            PopupSimpleDialog dialog = new PopupSimpleDialog("Тип заказа", "При смене типа заказа или изменении адреса корзина будет очищена. Вы хотите продолжить?", "OK", "Отмена", null);
            dialog.OkClick -= new PopupSimpleDialog.eOnOk(dlg);
            dialog.OkClick += new PopupSimpleDialog.eOnOk(dlg);
            dialog.Show(context);
        }
        /// <summary>
        /// A non-null list is stored along with the type and, for delivery, the address, using a
        /// fresh Guid when the address has no LocalId. The form then raises OnSelect and OnClose
        /// and broadcasts the change.
        /// </summary>
        private void UpdateOrderType(List<AppSettings.TerminalByDepartmentType> terminalByDepartmentList, OrderTypeEnum orderType, Address address = null)
        {
            if (terminalByDepartmentList != null)
            {
                AppSettings.ChkTerminalIdByDepartment = terminalByDepartmentList;
                AppSettings.OrderTypeActive = orderType;

                if (address != null)
                {
                    AppSettings.AddressId = address.LocalId ?? Guid.NewGuid();
                    AppSettings.AddressName = address.Name;
                }

                OnSelect?.Invoke(orderType);
                CloseForm();
                AppDelegate.Sender?.RaiseEventChangeOrderType();
            }
            // Runs whether or not the block above did. An empty list still raises OnSelect with
            // the requested type first, and only then is the active type reset to None here.
            if (AppSettings.ChkTerminalIdByDepartment == null || !AppSettings.ChkTerminalIdByDepartment.Any())
            {
                AppSettings.OrderTypeActive = OrderTypeEnum.None;
            }
            // Refreshes the label fonts so they match the active type as it stands after any reset
            // above.
            Util.SetTextFont(AppSettings.OrderTypeActive == OrderTypeEnum.Delivery, lblDelivery); 
            Util.SetTextFont(AppSettings.OrderTypeActive == OrderTypeEnum.SelfService, lblSelfService);
            Util.SetTextFont(AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside, lblSelfInside);
        }
    }
}
