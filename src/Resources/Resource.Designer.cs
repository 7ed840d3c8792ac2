#pragma warning disable 1591

namespace LanviZa {
	
	
	/// <summary>
	///  Construção automática do Recurso a partir dos IDs dos recursos compilados.
	///  DESCRIÇÃO: Esta classe fornece acesso a recursos referenciados de uma forma fortemente tipada.
	///  Se você removeu ou moveu um arquivo de recurso você DEVE RECONSTRUIR o
	///  projeto Android para que os designadores sejam atualizados corretam.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Animation
		{
			
			// aapt resource value: 0x7f010020
			public const int AlphaIntroView = 2130772000;
			
			// aapt resource value: 0x7f010021
			public const int AlphaIntroView2 = 2130772001;
			
			// aapt resource value: 0x7f010022
			public const int ExitRightAnimation = 2130772002;
			
			// aapt resource value: 0x7f010023
			public const int RotateIntroImage = 2130772003;
			
			// aapt resource value: 0x7f010024
			public const int Slide_Close = 2130772004;
			
			// aapt resource value: 0x7f010025
			public const int abc_fade_out = 2130772005;
			
			// aapt resource value: 0x7f010026
			public const int abc_slide_in_bottom = 2130772006;
			
			// aapt resource value: 0x7f010027
			public const int abc_slide_in_right = 2130772007;
			
			// aapt resource value: 0x7f010028
			public const int abc_slide_out_bottom = 2130772008;
			
			// aapt resource value: 0x7f010029
			public const int abc_slide_out_left = 2130772009;
			
			// aapt resource value: 0x7f01002a
			public const int activity_anim_slide_up_from = 2130772010;
			
			// aapt resource value: 0x7f01002b
			public const int activity_anim_slide_up_to = 2130772011;
			
			// aapt resource value: 0x7f01002c
			public const int alpha_view_to_visible = 2130772012;
			
			// aapt resource value: 0x7f01002d
			public const int anim_fade_in = 2130772013;
			
			// aapt resource value: 0x7f01002e
			public const int connected = 2130772014;
			
			// aapt resource value: 0x7f01002f
			public const int delivery_fade_out_scale_down = 2130772015;
			
			// aapt resource value: 0x7f010030
			public const int disconnected = 2130772016;
			
			// aapt resource value: 0x7f010031
			public const int enter_from_right = 2130772017;
			
			// aapt resource value: 0x7f010032
			public const int enter_right_in = 2130772018;
			
			// aapt resource value: 0x7f010033
			public const int enter_right_left = 2130772019;
			
			// aapt resource value: 0x7f010034
			public const int fade_in = 2130772020;
			
			// aapt resource value: 0x7f010035
			public const int fade_out = 2130772021;
			
			// aapt resource value: 0x7f010036
			public const int fade_out_fast = 2130772022;
			
			// aapt resource value: 0x7f010037
			public const int form_close_left_right = 2130772023;
			
			// aapt resource value: 0x7f010038
			public const int form_hide = 2130772024;
			
			// aapt resource value: 0x7f010039
			public const int form_hide_to_left = 2130772025;
			
			// aapt resource value: 0x7f01003a
			public const int form_hide_to_right = 2130772026;
			
			// aapt resource value: 0x7f01003b
			public const int form_max_hide = 2130772027;
			
			// aapt resource value: 0x7f01003c
			public const int form_show = 2130772028;
			
			// aapt resource value: 0x7f01003d
			public const int form_show_from_left = 2130772029;
			
			// aapt resource value: 0x7f01003e
			public const int form_show_from_right = 2130772030;
			
			// aapt resource value: 0x7f01003f
			public const int hold = 2130772031;
			
			// aapt resource value: 0x7f010040
			public const int mod_group_out = 2130772032;
			
			// aapt resource value: 0x7f010041
			public const int mod_in_up = 2130772033;
			
			// aapt resource value: 0x7f010042
			public const int mod_out_up = 2130772034;
			
			// aapt resource value: 0x7f010043
			public const int move_left = 2130772035;
			
			// aapt resource value: 0x7f010044
			public const int move_right = 2130772036;
			
			// aapt resource value: 0x7f010045
			public const int nothing = 2130772037;
			
			// aapt resource value: 0x7f010046
			public const int popout = 2130772038;
			
			// aapt resource value: 0x7f010047
			public const int popup_hide = 2130772039;
			
			// aapt resource value: 0x7f010048
			public const int popup_show = 2130772040;
			
			// aapt resource value: 0x7f010049
			public const int push_bottom_out = 2130772041;
			
			// aapt resource value: 0x7f01004a
			public const int push_product_forvard = 2130772042;
			
			// aapt resource value: 0x7f01004b
			public const int push_shift_to_left = 2130772043;
			
			// aapt resource value: 0x7f01004c
			public const int push_shift_to_start = 2130772044;
			
			// aapt resource value: 0x7f01004d
			public const int push_top_out = 2130772045;
			
			// aapt resource value: 0x7f01004e
			public const int rightout = 2130772046;
			
			// aapt resource value: 0x7f01004f
			public const int slide_bottom_down = 2130772047;
			
			// aapt resource value: 0x7f010050
			public const int slide_bottom_up = 2130772048;
			
			// aapt resource value: 0x7f010051
			public const int slide_down = 2130772049;
			
			// aapt resource value: 0x7f010052
			public const int slide_from_right = 2130772050;
			
			// aapt resource value: 0x7f010053
			public const int slide_in_from_bottom = 2130772051;
			
			// aapt resource value: 0x7f010054
			public const int slide_in_from_top = 2130772052;
			
			// aapt resource value: 0x7f010055
			public const int slide_in_left = 2130772053;
			
			// aapt resource value: 0x7f010056
			public const int slide_in_right = 2130772054;
			
			// aapt resource value: 0x7f010057
			public const int slide_in_top = 2130772055;
			
			// aapt resource value: 0x7f010058
			public const int slide_left_in = 2130772056;
			
			// aapt resource value: 0x7f010059
			public const int slide_left_r = 2130772057;
			
			// aapt resource value: 0x7f01005a
			public const int slide_out_bottom = 2130772058;
			
			// aapt resource value: 0x7f01005b
			public const int slide_out_left = 2130772059;
			
			// aapt resource value: 0x7f01005c
			public const int slide_out_right = 2130772060;
			
			// aapt resource value: 0x7f01005d
			public const int slide_out_right2 = 2130772061;
			
			// aapt resource value: 0x7f01005e
			public const int slide_right_out = 2130772062;
			
			// aapt resource value: 0x7f01005f
			public const int slidedown = 2130772063;
			
			// aapt resource value: 0x7f010060
			public const int slideup = 2130772064;
			
			// aapt resource value: 0x7f010061
			public const int zoomin = 2130772065;
			
			static Animation()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation()
			{
			}
		}
		
		public partial class Color
		{
			
			// aapt resource value: 0x7f050000
			public const int darkBlue100 = 2131034112;
			
			// aapt resource value: 0x7f050001
			public const int px5_transparent = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int transparent = 2131034114;
		}
		
		public partial class Dimension
		{
			
			// aapt resource value: 0x7f060000
			public const int ListItemPhotoHeight = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int ListItemPhotoWidth = 2131099649;
			
			// aapt resource value: 0x7f060002
			public const int ProductImageHeight = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int ProductImageWidth = 2131099651;
			
			// aapt resource value: 0x7f060004
			public const int product_photo_temp_width = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int product_picture_height = 2131099653;
			
			static Dimension()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension()
			{
			}
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f070000
			public const int DefaultPhotoListRound = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int DefaultPhotoListRoundBottom = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int DefaultPhotoListRoundLeft = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int DefaultPhotoListRoundRight = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int DefaultPhotoListRoundTop = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int FixedSelector = 2131165189;
			
			// aapt resource value: 0x7f070006
			public const int GooglePay = 2131165190;
			
			// aapt resource value: 0x7f070007
			public const int GooglePayClick = 2131165191;
			
			// aapt resource value: 0x7f070008
			public const int PaymentTypeCard = 2131165192;
			
			// aapt resource value: 0x7f070009
			public const int PaymentTypeCardPayme = 2131165193;
			
			// aapt resource value: 0x7f07000a
			public const int SolidLine1 = 2131165194;
			
			// aapt resource value: 0x7f07000b
			public const int ToggleButton__activebox = 2131165195;
			
			// aapt resource value: 0x7f07000c
			public const int ToggleButton__activebutton = 2131165196;
			
			// aapt resource value: 0x7f07000d
			public const int ToggleButton__listbox_bonus = 2131165197;
			
			// aapt resource value: 0x7f07000e
			public const int ToggleButton__savegooglepaybutton = 2131165198;
			
			// aapt resource value: 0x7f07000f
			public const int ToggleButton__savegooglepaybuttonblack = 2131165199;
			
			// aapt resource value: 0x7f070010
			public const int back_listview_selector = 2131165200;
			
			// aapt resource value: 0x7f070011
			public const int background = 2131165201;
			
			// aapt resource value: 0x7f070012
			public const int backhints = 2131165202;
			
			// aapt resource value: 0x7f070013
			public const int bg_actionview_toggle_button = 2131165203;
			
			// aapt resource value: 0x7f070014
			public const int bg_product_header_button = 2131165204;
			
			// aapt resource value: 0x7f070015
			public const int bg_switcher = 2131165205;
			
			// aapt resource value: 0x7f070016
			public const int bg_switcher_group = 2131165206;
			
			// aapt resource value: 0x7f070017
			public const int bonusTextColor = 2131165207;
			
			// aapt resource value: 0x7f070018
			public const int button_minus = 2131165208;
			
			// aapt resource value: 0x7f070019
			public const int button_minus_ok = 2131165209;
			
			// aapt resource value: 0x7f07001a
			public const int button_plus = 2131165210;
			
			// aapt resource value: 0x7f07001b
			public const int button_plus_ok = 2131165211;
			
			// aapt resource value: 0x7f07001c
			public const int checkbox_checked = 2131165212;
			
			// aapt resource value: 0x7f07001d
			public const int checkbox_nocheck = 2131165213;
			
			// aapt resource value: 0x7f07001e
			public const int chk_off = 2131165214;
			
			// aapt resource value: 0x7f07001f
			public const int chk_on = 2131165215;
			
			// aapt resource value: 0x7f070020
			public const int ic_empty_medium = 2131165216;
			
			// aapt resource value: 0x7f070021
			public const int icon_check_off = 2131165217;
			
			// aapt resource value: 0x7f070022
			public const int icon_check_off_bonus = 2131165218;
			
			// aapt resource value: 0x7f070023
			public const int icon_check_on = 2131165219;
			
			// aapt resource value: 0x7f070024
			public const int icon_check_on_bonus = 2131165220;
			
			// aapt resource value: 0x7f070025
			public const int icon_radio_off = 2131165221;
			
			// aapt resource value: 0x7f070026
			public const int icon_radio_on = 2131165222;
			
			// aapt resource value: 0x7f070027
			public const int icon_rate_bottom_off = 2131165223;
			
			// aapt resource value: 0x7f070028
			public const int icon_rate_bottom_on = 2131165224;
			
			// aapt resource value: 0x7f070029
			public const int iconpush = 2131165225;
			
			// aapt resource value: 0x7f07002a
			public const int listitem_courier = 2131165226;
			
			// aapt resource value: 0x7f07002b
			public const int listitem_food = 2131165227;
			
			// aapt resource value: 0x7f07002c
			public const int listitem_html = 2131165228;
			
			// aapt resource value: 0x7f07002d
			public const int listitem_man = 2131165229;
			
			// aapt resource value: 0x7f07002e
			public const int logo_placeholder_4x = 2131165230;
			
			// aapt resource value: 0x7f07002f
			public const int loyalitymain_bg = 2131165231;
			
			// aapt resource value: 0x7f070030
			public const int menu_footer_icon1 = 2131165232;
			
			// aapt resource value: 0x7f070031
			public const int menu_footer_icon2 = 2131165233;
			
			// aapt resource value: 0x7f070032
			public const int menu_footer_icon3 = 2131165234;
			
			// aapt resource value: 0x7f070033
			public const int menu_footer_icon4 = 2131165235;
			
			// aapt resource value: 0x7f070034
			public const int menu_footer_icon5 = 2131165236;
			
			// aapt resource value: 0x7f070035
			public const int panel_header_bottom = 2131165237;
			
			// aapt resource value: 0x7f070036
			public const int payment_mastercard = 2131165238;
			
			// aapt resource value: 0x7f070037
			public const int payment_mcard = 2131165239;
			
			// aapt resource value: 0x7f070038
			public const int payment_mir = 2131165240;
			
			// aapt resource value: 0x7f070039
			public const int payment_payme_mcard = 2131165241;
			
			// aapt resource value: 0x7f07003a
			public const int payment_visa = 2131165242;
			
			// aapt resource value: 0x7f07003b
			public const int penta = 2131165243;
			
			// aapt resource value: 0x7f07003c
			public const int ph_item = 2131165244;
			
			// aapt resource value: 0x7f07003d
			public const int rb_off = 2131165245;
			
			// aapt resource value: 0x7f07003e
			public const int rb_on = 2131165246;
			
			// aapt resource value: 0x7f07003f
			public const int ripple_white_rectangle = 2131165247;
			
			// aapt resource value: 0x7f070040
			public const int shape_busy_spiner = 2131165248;
			
			// aapt resource value: 0x7f070041
			public const int smile_disable = 2131165249;
			
			// aapt resource value: 0x7f070042
			public const int smile_enable = 2131165250;
			
			// aapt resource value: 0x7f070043
			public const int star = 2131165251;
			
			// aapt resource value: 0x7f070044
			public const int star_light = 2131165252;
			
			// aapt resource value: 0x7f070045
			public const int toast = 2131165253;
			
			// aapt resource value: 0x7f070046
			public const int web_bg_color = 2131165254;
			
			// aapt resource value: 0x7f070047
			public const int white_circle_gray = 2131165255;
			
			// aapt resource value: 0x7f070048
			public const int white_circle_green = 2131165256;
			
			// aapt resource value: 0x7f070049
			public const int white_circle_red = 2131165257;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f080508
			public const int DatePicker = 2131232008;
			
			// aapt resource value: 0x7f080509
			public const int TimePicker = 2131232009;
			
			// aapt resource value: 0x7f08050a
			public const int barcode = 2131232010;
			
			// aapt resource value: 0x7f08050b
			public const int barcodeCard = 2131232011;
			
			// aapt resource value: 0x7f08050c
			public const int blValvesBgEdit = 2131232012;
			
			// aapt resource value: 0x7f08050d
			public const int bottomDelimiter = 2131232013;
			
			// aapt resource value: 0x7f08050e
			public const int btnAdd = 2131232014;
			
			// aapt resource value: 0x7f08050f
			public const int btnApply = 2131232015;
			
			// aapt resource value: 0x7f080510
			public const int btnCancelVertical = 2131232016;
			
			// aapt resource value: 0x7f080511
			public const int btnCaptionBack = 2131232017;
			
			// aapt resource value: 0x7f080512
			public const int btnCaptionClose = 2131232018;
			
			// aapt resource value: 0x7f080513
			public const int btnClearLine = 2131232019;
			
			// aapt resource value: 0x7f080514
			public const int btnCoAddress = 2131232020;
			
			// aapt resource value: 0x7f080515
			public const int btnCoClose = 2131232021;
			
			// aapt resource value: 0x7f080516
			public const int btnCoDate = 2131232022;
			
			// aapt resource value: 0x7f080517
			public const int btnCoDelivery = 2131232023;
			
			// aapt resource value: 0x7f080518
			public const int btnCoMinus = 2131232024;
			
			// aapt resource value: 0x7f080519
			public const int btnCoPlus = 2131232025;
			
			// aapt resource value: 0x7f08051a
			public const int btnCoProfile = 2131232026;
			
			// aapt resource value: 0x7f08051b
			public const int btnCoPromoCode = 2131232027;
			
			// aapt resource value: 0x7f08051c
			public const int btnCoSelfInside = 2131232028;
			
			// aapt resource value: 0x7f08051d
			public const int btnCoSelfService = 2131232029;
			
			// aapt resource value: 0x7f08051e
			public const int btnCoSendOrder = 2131232030;
			
			// aapt resource value: 0x7f08051f
			public const int btnCoShowContactList = 2131232031;
			
			// aapt resource value: 0x7f080520
			public const int btnCoTerminal = 2131232032;
			
			// aapt resource value: 0x7f080521
			public const int btnCoTime = 2131232033;
			
			// aapt resource value: 0x7f080522
			public const int btnCoTimeManual = 2131232034;
			
			// aapt resource value: 0x7f080523
			public const int btnCoTimeNow = 2131232035;
			
			// aapt resource value: 0x7f080524
			public const int btnCoUpdateLoyality = 2131232036;
			
			// aapt resource value: 0x7f080525
			public const int btnEditLine = 2131232037;
			
			// aapt resource value: 0x7f080526
			public const int btnMainImage = 2131232038;
			
			// aapt resource value: 0x7f080527
			public const int btnOkVertical = 2131232039;
			
			// aapt resource value: 0x7f080528
			public const int btnOther = 2131232040;
			
			// aapt resource value: 0x7f080529
			public const int btnRefreshTop = 2131232041;
			
			// aapt resource value: 0x7f08052a
			public const int btnSearchIcon = 2131232042;
			
			// aapt resource value: 0x7f08052b
			public const int btnToolbarCaptionBG = 2131232043;
			
			// aapt resource value: 0x7f08052c
			public const int btn_cancel = 2131232044;
			
			// aapt resource value: 0x7f08052d
			public const int busy = 2131232045;
			
			// aapt resource value: 0x7f08052e
			public const int buttonCancel = 2131232046;
			
			// aapt resource value: 0x7f08052f
			public const int buttonClear = 2131232047;
			
			// aapt resource value: 0x7f080530
			public const int buttonOk = 2131232048;
			
			// aapt resource value: 0x7f080531
			public const int camera = 2131232049;
			
			// aapt resource value: 0x7f080532
			public const int caption = 2131232050;
			
			// aapt resource value: 0x7f080533
			public const int captionImageBG = 2131232051;
			
			// aapt resource value: 0x7f080534
			public const int checkinOrdder = 2131232052;
			
			// aapt resource value: 0x7f080535
			public const int checkinOrderButton = 2131232053;
			
			// aapt resource value: 0x7f080536
			public const int checkinOrderTitle = 2131232054;
			
			// aapt resource value: 0x7f080537
			public const int client = 2131232055;
			
			// aapt resource value: 0x7f080538
			public const int close = 2131232056;
			
			// aapt resource value: 0x7f080539
			public const int code128 = 2131232057;
			
			// aapt resource value: 0x7f08053a
			public const int description = 2131232058;
			
			// aapt resource value: 0x7f08053b
			public const int divider = 2131232059;
			
			// aapt resource value: 0x7f08053c
			public const int eCoBookTable = 2131232060;
			
			// aapt resource value: 0x7f08053d
			public const int eCoComm = 2131232061;
			
			// aapt resource value: 0x7f08053e
			public const int eCoContactless = 2131232062;
			
			// aapt resource value: 0x7f08053f
			public const int eCoCustomCheckFirst = 2131232063;
			
			// aapt resource value: 0x7f080540
			public const int eCoName = 2131232064;
			
			// aapt resource value: 0x7f080541
			public const int eCoPhone = 2131232065;
			
			// aapt resource value: 0x7f080542
			public const int form_ordertype_bg = 2131232066;
			
			// aapt resource value: 0x7f080543
			public const int form_ordertype_btnback = 2131232067;
			
			// aapt resource value: 0x7f080544
			public const int form_ordertype_btnbackcontrol = 2131232068;
			
			// aapt resource value: 0x7f080545
			public const int form_ordertype_delivery = 2131232069;
			
			// aapt resource value: 0x7f080546
			public const int form_ordertype_deliverydescr = 2131232070;
			
			// aapt resource value: 0x7f080547
			public const int form_ordertype_deliveryimg = 2131232071;
			
			// aapt resource value: 0x7f080548
			public const int form_ordertype_deliveryitem = 2131232072;
			
			// aapt resource value: 0x7f080549
			public const int form_ordertype_deliveryitembtn = 2131232073;
			
			// aapt resource value: 0x7f08054a
			public const int form_ordertype_root = 2131232074;
			
			// aapt resource value: 0x7f08054b
			public const int form_ordertype_selfinside = 2131232075;
			
			// aapt resource value: 0x7f08054c
			public const int form_ordertype_selfinsidedescr = 2131232076;
			
			// aapt resource value: 0x7f08054d
			public const int form_ordertype_selfinsideimg = 2131232077;
			
			// aapt resource value: 0x7f08054e
			public const int form_ordertype_selfinsideitem = 2131232078;
			
			// aapt resource value: 0x7f08054f
			public const int form_ordertype_selfinsideitembtn = 2131232079;
			
			// aapt resource value: 0x7f080550
			public const int form_ordertype_selfservice = 2131232080;
			
			// aapt resource value: 0x7f080551
			public const int form_ordertype_selfservicedescr = 2131232081;
			
			// aapt resource value: 0x7f080552
			public const int form_ordertype_selfserviceimg = 2131232082;
			
			// aapt resource value: 0x7f080553
			public const int form_ordertype_selfserviceitem = 2131232083;
			
			// aapt resource value: 0x7f080554
			public const int form_ordertype_selfserviceitembtn = 2131232084;
			
			// aapt resource value: 0x7f080555
			public const int form_ordertype_title = 2131232085;
			
			// aapt resource value: 0x7f080556
			public const int form_photo_fullscreen_image = 2131232086;
			
			// aapt resource value: 0x7f080558
			public const int imageViewBackground = 2131232088;
			
			// aapt resource value: 0x7f080559
			public const int imgBG = 2131232089;
			
			// aapt resource value: 0x7f08055a
			public const int imgCaption = 2131232090;
			
			// aapt resource value: 0x7f08055b
			public const int imgCaptionImageBG = 2131232091;
			
			// aapt resource value: 0x7f08055c
			public const int imgCardOnlineSave = 2131232092;
			
			// aapt resource value: 0x7f08055d
			public const int imgCheckbox = 2131232093;
			
			// aapt resource value: 0x7f08055e
			public const int imgCoAddress = 2131232094;
			
			// aapt resource value: 0x7f08055f
			public const int imgCoContactless = 2131232095;
			
			// aapt resource value: 0x7f080560
			public const int imgCoCustomCheckFirst = 2131232096;
			
			// aapt resource value: 0x7f080561
			public const int imgCoCustomCheckSecond = 2131232097;
			
			// aapt resource value: 0x7f080562
			public const int imgCoDate = 2131232098;
			
			// aapt resource value: 0x7f080563
			public const int imgCoNoCall = 2131232099;
			
			// aapt resource value: 0x7f080564
			public const int imgCoTerminal = 2131232100;
			
			// aapt resource value: 0x7f080565
			public const int imgCoTime = 2131232101;
			
			// aapt resource value: 0x7f080567
			public const int imgStar1 = 2131232103;
			
			// aapt resource value: 0x7f080568
			public const int imgStar2 = 2131232104;
			
			// aapt resource value: 0x7f080569
			public const int imgStar3 = 2131232105;
			
			// aapt resource value: 0x7f08056a
			public const int imgStar4 = 2131232106;
			
			// aapt resource value: 0x7f08056b
			public const int imgStar5 = 2131232107;
			
			// aapt resource value: 0x7f08056f
			public const int ivCaptionLogo = 2131232111;
			
			// aapt resource value: 0x7f080570
			public const int ivDelete = 2131232112;
			
			// aapt resource value: 0x7f080571
			public const int ivPhoto = 2131232113;
			
			// aapt resource value: 0x7f080572
			public const int ivPhotoAction = 2131232114;
			
			// aapt resource value: 0x7f080573
			public const int ivSearchBG = 2131232115;
			
			// aapt resource value: 0x7f080574
			public const int landMenu = 2131232116;
			
			// aapt resource value: 0x7f080575
			public const int layParBack = 2131232117;
			
			// aapt resource value: 0x7f080576
			public const int layoutCaption = 2131232118;
			
			// aapt resource value: 0x7f080577
			public const int lbl100g = 2131232119;
			
			// aapt resource value: 0x7f080578
			public const int lblBallance = 2131232120;
			
			// aapt resource value: 0x7f080579
			public const int lblCaptionText = 2131232121;
			
			// aapt resource value: 0x7f08057a
			public const int lblCoAddressCaption = 2131232122;
			
			// aapt resource value: 0x7f08057b
			public const int lblCoAddressDetail = 2131232123;
			
			// aapt resource value: 0x7f08057c
			public const int lblCoAddressName = 2131232124;
			
			// aapt resource value: 0x7f08057d
			public const int lblCoBookTableCaption = 2131232125;
			
			// aapt resource value: 0x7f08057e
			public const int lblCoCheckCreateMessage = 2131232126;
			
			// aapt resource value: 0x7f08057f
			public const int lblCoCommentCaption = 2131232127;
			
			// aapt resource value: 0x7f080580
			public const int lblCoContactless = 2131232128;
			
			// aapt resource value: 0x7f080581
			public const int lblCoCustomCheckFirst = 2131232129;
			
			// aapt resource value: 0x7f080582
			public const int lblCoCustomCheckSecond = 2131232130;
			
			// aapt resource value: 0x7f080583
			public const int lblCoIsSelfServiceOnlyMarker = 2131232131;
			
			// aapt resource value: 0x7f080584
			public const int lblCoNoCall = 2131232132;
			
			// aapt resource value: 0x7f080585
			public const int lblCoPayDivider = 2131232133;
			
			// aapt resource value: 0x7f080586
			public const int lblCoPerson = 2131232134;
			
			// aapt resource value: 0x7f080587
			public const int lblCoPersonCaption = 2131232135;
			
			// aapt resource value: 0x7f080588
			public const int lblCoRecipientCaption = 2131232136;
			
			// aapt resource value: 0x7f080589
			public const int lblCoServiceFee = 2131232137;
			
			// aapt resource value: 0x7f08058a
			public const int lblCoServiceFeeTitle = 2131232138;
			
			// aapt resource value: 0x7f08058b
			public const int lblCoSum = 2131232139;
			
			// aapt resource value: 0x7f08058c
			public const int lblCoSumBonus = 2131232140;
			
			// aapt resource value: 0x7f08058d
			public const int lblCoSumBonusTitle = 2131232141;
			
			// aapt resource value: 0x7f08058e
			public const int lblCoSumDelivery = 2131232142;
			
			// aapt resource value: 0x7f08058f
			public const int lblCoSumDeliveryTitle = 2131232143;
			
			// aapt resource value: 0x7f080590
			public const int lblCoSumDiscount = 2131232144;
			
			// aapt resource value: 0x7f080591
			public const int lblCoSumDiscountPromocode = 2131232145;
			
			// aapt resource value: 0x7f080592
			public const int lblCoSumDiscountPromocodeTitle = 2131232146;
			
			// aapt resource value: 0x7f080593
			public const int lblCoSumDiscountTitle = 2131232147;
			
			// aapt resource value: 0x7f080594
			public const int lblCoSumPay = 2131232148;
			
			// aapt resource value: 0x7f080595
			public const int lblCoSumPayTitle = 2131232149;
			
			// aapt resource value: 0x7f080596
			public const int lblCoSumTitle = 2131232150;
			
			// aapt resource value: 0x7f080597
			public const int lblCoSumWithDiscount = 2131232151;
			
			// aapt resource value: 0x7f080598
			public const int lblCoTerminalCaption = 2131232152;
			
			// aapt resource value: 0x7f080599
			public const int lblCoTerminalDetail = 2131232153;
			
			// aapt resource value: 0x7f08059a
			public const int lblCoTerminalName = 2131232154;
			
			// aapt resource value: 0x7f08059b
			public const int lblCoTitle = 2131232155;
			
			// aapt resource value: 0x7f08059c
			public const int lblCoTypeCaption = 2131232156;
			
			// aapt resource value: 0x7f08059d
			public const int lblDiscountCaption = 2131232157;
			
			// aapt resource value: 0x7f08059e
			public const int lblDuration = 2131232158;
			
			// aapt resource value: 0x7f08059f
			public const int lblDurationCaption = 2131232159;
			
			// aapt resource value: 0x7f0805a0
			public const int lblGroupCategory = 2131232160;
			
			// aapt resource value: 0x7f0805a1
			public const int lblPortValueCaption = 2131232161;
			
			// aapt resource value: 0x7f0805a2
			public const int lblPortion = 2131232162;
			
			// aapt resource value: 0x7f0805a3
			public const int lblProductName = 2131232163;
			
			// aapt resource value: 0x7f0805a4
			public const int lblReciepient = 2131232164;
			
			// aapt resource value: 0x7f0805a5
			public const int lblReciepientCaption = 2131232165;
			
			// aapt resource value: 0x7f0805a6
			public const int lblSeparatorTop = 2131232166;
			
			// aapt resource value: 0x7f0805a7
			public const int lblSeparatorTopCancel = 2131232167;
			
			// aapt resource value: 0x7f0805a8
			public const int lblSeparatorTopOk = 2131232168;
			
			// aapt resource value: 0x7f0805aa
			public const int list_bonustrans_date = 2131232170;
			
			// aapt resource value: 0x7f0805ab
			public const int list_bonustrans_description = 2131232171;
			
			// aapt resource value: 0x7f0805ac
			public const int list_bonustrans_header_dec = 2131232172;
			
			// aapt resource value: 0x7f0805ad
			public const int list_bonustrans_header_dectitle = 2131232173;
			
			// aapt resource value: 0x7f0805ae
			public const int list_bonustrans_header_inc = 2131232174;
			
			// aapt resource value: 0x7f0805af
			public const int list_bonustrans_header_inctitle = 2131232175;
			
			// aapt resource value: 0x7f0805b0
			public const int list_bonustrans_header_wallet = 2131232176;
			
			// aapt resource value: 0x7f0805b1
			public const int list_bonustrans_name = 2131232177;
			
			// aapt resource value: 0x7f0805b2
			public const int list_bonustrans_paddingbottom = 2131232178;
			
			// aapt resource value: 0x7f0805b3
			public const int list_bonustrans_sum = 2131232179;
			
			// aapt resource value: 0x7f0805b4
			public const int list_item_bonustrans_header = 2131232180;
			
			// aapt resource value: 0x7f0805b5
			public const int ll = 2131232181;
			
			// aapt resource value: 0x7f0805b6
			public const int llCoPerson = 2131232182;
			
			// aapt resource value: 0x7f0805b7
			public const int llPopupSimpleDialogBorder = 2131232183;
			
			// aapt resource value: 0x7f0805b8
			public const int llThreeButtonVertical = 2131232184;
			
			// aapt resource value: 0x7f0805b9
			public const int llTwoButton = 2131232185;
			
			// aapt resource value: 0x7f0805ba
			public const int loyalityAuth = 2131232186;
			
			// aapt resource value: 0x7f0805bb
			public const int loyalityBarCode = 2131232187;
			
			// aapt resource value: 0x7f0805bc
			public const int loyalityBarCodeRefresh = 2131232188;
			
			// aapt resource value: 0x7f0805bd
			public const int loyalityBarcode128 = 2131232189;
			
			// aapt resource value: 0x7f0805be
			public const int loyalityBarcodeQR = 2131232190;
			
			// aapt resource value: 0x7f0805bf
			public const int loyalityButtonDownload = 2131232191;
			
			// aapt resource value: 0x7f0805c0
			public const int loyalityButtonLogin = 2131232192;
			
			// aapt resource value: 0x7f0805c1
			public const int loyalityCheckin = 2131232193;
			
			// aapt resource value: 0x7f0805c2
			public const int loyalityCheckinButton = 2131232194;
			
			// aapt resource value: 0x7f0805c3
			public const int loyalityCheckinCamera = 2131232195;
			
			// aapt resource value: 0x7f0805c4
			public const int loyalityCheckinClear = 2131232196;
			
			// aapt resource value: 0x7f0805c5
			public const int loyalityCheckinCode1 = 2131232197;
			
			// aapt resource value: 0x7f0805c6
			public const int loyalityCheckinCode2 = 2131232198;
			
			// aapt resource value: 0x7f0805c7
			public const int loyalityContentLayout = 2131232199;
			
			// aapt resource value: 0x7f0805c8
			public const int loyalityImageLogo = 2131232200;
			
			// aapt resource value: 0x7f0805c9
			public const int loyalityInfoDownload = 2131232201;
			
			// aapt resource value: 0x7f0805ca
			public const int loyalityLabelActionCaption = 2131232202;
			
			// aapt resource value: 0x7f0805cb
			public const int loyalityLabelBarCode = 2131232203;
			
			// aapt resource value: 0x7f0805cc
			public const int loyalityLabelBarcodeExpires = 2131232204;
			
			// aapt resource value: 0x7f0805cd
			public const int loyalityLabelCheckinOrder = 2131232205;
			
			// aapt resource value: 0x7f0805ce
			public const int loyalityLabelDownload = 2131232206;
			
			// aapt resource value: 0x7f0805cf
			public const int loyalityMainForm = 2131232207;
			
			// aapt resource value: 0x7f0805d0
			public const int loyalityMainList = 2131232208;
			
			// aapt resource value: 0x7f0805d1
			public const int loyalityNoAuth = 2131232209;
			
			// aapt resource value: 0x7f0805d2
			public const int loyalityNoAuthText = 2131232210;
			
			// aapt resource value: 0x7f0805d3
			public const int loyalityProgressBarBusy = 2131232211;
			
			// aapt resource value: 0x7f0805d4
			public const int loyalityVLoaderBusy = 2131232212;
			
			// aapt resource value: 0x7f0805d5
			public const int loyalityWallet = 2131232213;
			
			// aapt resource value: 0x7f0805d6
			public const int loyalityWalletBonusList = 2131232214;
			
			// aapt resource value: 0x7f0805d7
			public const int loyalityprogressBarDownload = 2131232215;
			
			// aapt resource value: 0x7f0805d8
			public const int loyaltyButtonWalletBonusInfo = 2131232216;
			
			// aapt resource value: 0x7f0805d9
			public const int loyaltyButtonWalletBonusRefresh = 2131232217;
			
			// aapt resource value: 0x7f0805da
			public const int loyaltyProgressBarWalletBonusRefresh = 2131232218;
			
			// aapt resource value: 0x7f0805db
			public const int loyaltyWalletBonusRankName = 2131232219;
			
			// aapt resource value: 0x7f0805dc
			public const int lvBasket = 2131232220;
			
			// aapt resource value: 0x7f0805dd
			public const int mMap = 2131232221;
			
			// aapt resource value: 0x7f0805de
			public const int main = 2131232222;
			
			// aapt resource value: 0x7f0805df
			public const int mainView = 2131232223;
			
			// aapt resource value: 0x7f0805e0
			public const int map = 2131232224;
			
			// aapt resource value: 0x7f0805e1
			public const int panelCaption = 2131232225;
			
			// aapt resource value: 0x7f0805e2
			public const int pb = 2131232226;
			
			// aapt resource value: 0x7f0805e3
			public const int pbCoBusy = 2131232227;
			
			// aapt resource value: 0x7f0805e4
			public const int pbCoUpdateLoyality = 2131232228;
			
			// aapt resource value: 0x7f0805e5
			public const int pbStatusBG = 2131232229;
			
			// aapt resource value: 0x7f0805e6
			public const int photo = 2131232230;
			
			// aapt resource value: 0x7f0805e7
			public const int qr = 2131232231;
			
			// aapt resource value: 0x7f0805e8
			public const int rbInfo = 2131232232;
			
			// aapt resource value: 0x7f0805e9
			public const int rbTransaction = 2131232233;
			
			// aapt resource value: 0x7f0805ea
			public const int refresh = 2131232234;
			
			// aapt resource value: 0x7f0805eb
			public const int ruller = 2131232235;
			
			// aapt resource value: 0x7f0805ec
			public const int separatorMaps = 2131232236;
			
			// aapt resource value: 0x7f0805ed
			public const int separatorPhone = 2131232237;
			
			// aapt resource value: 0x7f0805ee
			public const int separatorTop = 2131232238;
			
			// aapt resource value: 0x7f0805ef
			public const int shortCodeClear = 2131232239;
			
			// aapt resource value: 0x7f0805f0
			public const int svCoMainContent = 2131232240;
			
			// aapt resource value: 0x7f0805f1
			public const int svProductForm = 2131232241;
			
			// aapt resource value: 0x7f0805f2
			public const int textViewCount = 2131232242;
			
			// aapt resource value: 0x7f0805f3
			public const int titleCaption = 2131232243;
			
			// aapt resource value: 0x7f0805f4
			public const int topDelimiter = 2131232244;
			
			// aapt resource value: 0x7f0805f8
			public const int txtActionName = 2131232248;
			
			// aapt resource value: 0x7f0805f9
			public const int txtAddress = 2131232249;
			
			// aapt resource value: 0x7f0805fa
			public const int txtComment = 2131232250;
			
			// aapt resource value: 0x7f0805fb
			public const int txtDescription = 2131232251;
			
			// aapt resource value: 0x7f0805fc
			public const int txtLastLine = 2131232252;
			
			// aapt resource value: 0x7f0805fd
			public const int txtLine = 2131232253;
			
			// aapt resource value: 0x7f0805fe
			public const int txtTitle = 2131232254;
			
			// aapt resource value: 0x7f0805ff
			public const int vAction = 2131232255;
			
			// aapt resource value: 0x7f080600
			public const int vBorder = 2131232256;
			
			// aapt resource value: 0x7f080601
			public const int vCaptionImageBG = 2131232257;
			
			// aapt resource value: 0x7f080602
			public const int vCoAddress = 2131232258;
			
			// aapt resource value: 0x7f080603
			public const int vCoBookTable = 2131232259;
			
			// aapt resource value: 0x7f080604
			public const int vCoBusy = 2131232260;
			
			// aapt resource value: 0x7f080605
			public const int vCoCommentCaption = 2131232261;
			
			// aapt resource value: 0x7f080606
			public const int vCoContactless = 2131232262;
			
			// aapt resource value: 0x7f080607
			public const int vCoCustomCheckFirst = 2131232263;
			
			// aapt resource value: 0x7f080608
			public const int vCoCustomCheckSecond = 2131232264;
			
			// aapt resource value: 0x7f080609
			public const int vCoDeliveryType = 2131232265;
			
			// aapt resource value: 0x7f08060a
			public const int vCoNoCall = 2131232266;
			
			// aapt resource value: 0x7f08060b
			public const int vCoTerminal = 2131232267;
			
			// aapt resource value: 0x7f08060c
			public const int vCoTime = 2131232268;
			
			// aapt resource value: 0x7f08060d
			public const int vOverlayWhite = 2131232269;
			
			// aapt resource value: 0x7f08060e
			public const int vPhotoBack = 2131232270;
			
			// aapt resource value: 0x7f08060f
			public const int vRoundCorner = 2131232271;
			
			// aapt resource value: 0x7f080610
			public const int vSpace = 2131232272;
			
			// aapt resource value: 0x7f080611
			public const int vSwitcherPlus = 2131232273;
			
			// aapt resource value: 0x7f080612
			public const int viewNavigationBar = 2131232274;
			
			// aapt resource value: 0x7f080613
			public const int viewStatusBar = 2131232275;
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f0b00bf
			public const int AboutWebForm = 2131427519;
			
			// aapt resource value: 0x7f0b00c0
			public const int AdapterMessageList = 2131427520;
			
			// aapt resource value: 0x7f0b00c1
			public const int AddressListForm = 2131427521;
			
			// aapt resource value: 0x7f0b00c2
			public const int Android_ProductListForm = 2131427522;
			
			// aapt resource value: 0x7f0b00c3
			public const int BasketForm = 2131427523;
			
			// aapt resource value: 0x7f0b00c4
			public const int ContactListForm = 2131427524;
			
			// aapt resource value: 0x7f0b00c5
			public const int ContactListViewItem = 2131427525;
			
			// aapt resource value: 0x7f0b00c6
			public const int ContentNewOrderCheckout = 2131427526;
			
			// aapt resource value: 0x7f0b00c7
			public const int DepartmentList = 2131427527;
			
			// aapt resource value: 0x7f0b00c8
			public const int DepartmentListItem = 2131427528;
			
			// aapt resource value: 0x7f0b00c9
			public const int DishProductItem = 2131427529;
			
			// aapt resource value: 0x7f0b00ca
			public const int FormBankCardList = 2131427530;
			
			// aapt resource value: 0x7f0b00cb
			public const int FormOrderType = 2131427531;
			
			// aapt resource value: 0x7f0b00cc
			public const int GroupListForm = 2131427532;
			
			// aapt resource value: 0x7f0b00cd
			public const int HistoryItem = 2131427533;
			
			// aapt resource value: 0x7f0b00ce
			public const int HistoryList = 2131427534;
			
			// aapt resource value: 0x7f0b00cf
			public const int LayoutListActionItem = 2131427535;
			
			// aapt resource value: 0x7f0b00d0
			public const int LayoutPopupMenuListDialog = 2131427536;
			
			// aapt resource value: 0x7f0b00d1
			public const int ListItem_BonusTransactions = 2131427537;
			
			// aapt resource value: 0x7f0b00d2
			public const int LoyalityMainForm = 2131427538;
			
			// aapt resource value: 0x7f0b00d3
			public const int LoyalityStatusForm = 2131427539;
			
			// aapt resource value: 0x7f0b00d4
			public const int MenuFooter_View = 2131427540;
			
			// aapt resource value: 0x7f0b00d5
			public const int MenuForm = 2131427541;
			
			// aapt resource value: 0x7f0b00d6
			public const int MessageListForm = 2131427542;
			
			// aapt resource value: 0x7f0b00d7
			public const int NewsListForm = 2131427543;
			
			// aapt resource value: 0x7f0b00d8
			public const int NewsListItem = 2131427544;
			
			// aapt resource value: 0x7f0b00d9
			public const int OnlinePayForm = 2131427545;
			
			// aapt resource value: 0x7f0b00da
			public const int OrderCheckoutPayForm = 2131427546;
			
			// aapt resource value: 0x7f0b00db
			public const int OrderSendForm = 2131427547;
			
			// aapt resource value: 0x7f0b00dc
			public const int OrderSendNewForm = 2131427548;
			
			// aapt resource value: 0x7f0b00dd
			public const int PopupBonusSumChangeDialog = 2131427549;
			
			// aapt resource value: 0x7f0b00de
			public const int PopupBottomSheet = 2131427550;
			
			// aapt resource value: 0x7f0b00df
			public const int PopupSimpleDialog = 2131427551;
			
			// aapt resource value: 0x7f0b00e0
			public const int ProductFilterCustomView = 2131427552;
			
			// aapt resource value: 0x7f0b00e1
			public const int ProductFilterLayoutItem = 2131427553;
			
			// aapt resource value: 0x7f0b00e2
			public const int ProductListHeader = 2131427554;
			
			// aapt resource value: 0x7f0b00e3
			public const int ProductListItem = 2131427555;
			
			// aapt resource value: 0x7f0b00e4
			public const int ProductSearchForm = 2131427556;
			
			// aapt resource value: 0x7f0b00e5
			public const int ReviewForm = 2131427557;
			
			// aapt resource value: 0x7f0b00e6
			public const int ReviewListForm = 2131427558;
			
			// aapt resource value: 0x7f0b00e7
			public const int ReviewListRow = 2131427559;
			
			// aapt resource value: 0x7f0b00e8
			public const int StartForm = 2131427560;
			
			// aapt resource value: 0x7f0b00e9
			public const int StreetListForm = 2131427561;
			
			// aapt resource value: 0x7f0b00ea
			public const int TabHostForm = 2131427562;
			
			// aapt resource value: 0x7f0b00eb
			public const int TerminalListForm = 2131427563;
			
			// aapt resource value: 0x7f0b00ec
			public const int actions_itempage = 2131427564;
			
			// aapt resource value: 0x7f0b00ed
			public const int barcode_form = 2131427565;
			
			// aapt resource value: 0x7f0b00ee
			public const int basket_list_row = 2131427566;
			
			// aapt resource value: 0x7f0b00ef
			public const int bonusinfo = 2131427567;
			
			// aapt resource value: 0x7f0b00f0
			public const int form_history = 2131427568;
			
			// aapt resource value: 0x7f0b00f1
			public const int form_photo_fullscreen = 2131427569;
			
			// aapt resource value: 0x7f0b00f2
			public const int fragmentaction = 2131427570;
			
			// aapt resource value: 0x7f0b00f3
			public const int fragmentactioncard = 2131427571;
			
			// aapt resource value: 0x7f0b00f4
			public const int frmAbout = 2131427572;
			
			// aapt resource value: 0x7f0b00f5
			public const int grouplistcell = 2131427573;
			
			// aapt resource value: 0x7f0b00f6
			public const int include_product_form = 2131427574;
			
			// aapt resource value: 0x7f0b00f7
			public const int modifiderrow = 2131427575;
			
			// aapt resource value: 0x7f0b00f8
			public const int popup_dialog_menu = 2131427576;
			
			// aapt resource value: 0x7f0b00f9
			public const int popup_order_date_dialog = 2131427577;
			
			// aapt resource value: 0x7f0b00fa
			public const int popup_order_time_dialog = 2131427578;
			
			// aapt resource value: 0x7f0b00fb
			public const int popup_promo_code = 2131427579;
			
			// aapt resource value: 0x7f0b00fc
			public const int popup_user_agreement_dialog = 2131427580;
			
			// aapt resource value: 0x7f0b00fd
			public const int profile_form = 2131427581;
			
			// aapt resource value: 0x7f0b00fe
			public const int profile_login_confirm_form = 2131427582;
			
			// aapt resource value: 0x7f0b00ff
			public const int review_order_form = 2131427583;
			
			// aapt resource value: 0x7f0b0100
			public const int streetrow = 2131427584;
			
			// aapt resource value: 0x7f0b0101
			public const int terminallistrow = 2131427585;
			
			// aapt resource value: 0x7f0b0102
			public const int viewpager = 2131427586;
		}
		
		public partial class Mipmap
		{
			
			// aapt resource value: 0x7f0e0056
			public const int Active = 2131624022;
			
			// aapt resource value: 0x7f0e0057
			public const int ActiveGray = 2131624023;
			
			// aapt resource value: 0x7f0e0058
			public const int DefaultPhotoList = 2131624024;
			
			// aapt resource value: 0x7f0e0059
			public const int PhotoGrey = 2131624025;
			
			// aapt resource value: 0x7f0e005a
			public const int picts = 2131624026;
		}
		
		public partial class String
		{
			
			// aapt resource value: 0x7f110000
			public const int applicationName = 2131820544;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public partial class Style
		{
			
			// aapt resource value: 0x7f120000
			public const int AppTheme_Light_PopupDialog = 2131886080;
			
			// aapt resource value: 0x7f120001
			public const int AppTheme_PopupDialog = 2131886081;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
