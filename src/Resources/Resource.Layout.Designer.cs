#pragma warning disable 1591

namespace LanviZa
{
	public partial class Resource
	{
		
		public partial class Id
		{
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public partial class Integer
		{
			
			// aapt resource value: 0x7f090000
			public const int abc_config_activityDefaultDur = 2131296256;
			
			// aapt resource value: 0x7f090001
			public const int abc_config_activityShortDur = 2131296257;
			
			// aapt resource value: 0x7f090002
			public const int app_bar_elevation_anim_duration = 2131296258;
			
			// aapt resource value: 0x7f090003
			public const int backButtonRightSelectAngle = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int backButtonSelectAngle = 2131296260;
			
			// aapt resource value: 0x7f090005
			public const int basketPriceBGAngle = 2131296261;
			
			// aapt resource value: 0x7f090006
			public const int bottom_sheet_slide_duration = 2131296262;
			
			// aapt resource value: 0x7f090007
			public const int buttonBGAngle = 2131296263;
			
			// aapt resource value: 0x7f090008
			public const int buttonListCellBGAngle = 2131296264;
			
			// aapt resource value: 0x7f090009
			public const int buttonOnTitleBGAngle = 2131296265;
			
			// aapt resource value: 0x7f09000a
			public const int cancel_button_image_alpha = 2131296266;
			
			// aapt resource value: 0x7f09000b
			public const int captionBGAngle = 2131296267;
			
			// aapt resource value: 0x7f09000c
			public const int config_tooltipAnimTime = 2131296268;
			
			// aapt resource value: 0x7f09000d
			public const int design_snackbar_text_max_lines = 2131296269;
			
			// aapt resource value: 0x7f09000e
			public const int design_tab_indicator_anim_duration_ms = 2131296270;
			
			// aapt resource value: 0x7f09000f
			public const int formBGAngle = 2131296271;
			
			// aapt resource value: 0x7f090010
			public const int google_play_services_version = 2131296272;
			
			// aapt resource value: 0x7f090011
			public const int hide_password_duration = 2131296273;
			
			// aapt resource value: 0x7f090012
			public const int listItemBGAngle = 2131296274;
			
			// aapt resource value: 0x7f090013
			public const int listViewBGAngle = 2131296275;
			
			// aapt resource value: 0x7f090014
			public const int m3_badge_max_number = 2131296276;
			
			// aapt resource value: 0x7f090015
			public const int m3_btn_anim_delay_ms = 2131296277;
			
			// aapt resource value: 0x7f090016
			public const int m3_btn_anim_duration_ms = 2131296278;
			
			// aapt resource value: 0x7f090017
			public const int m3_card_anim_delay_ms = 2131296279;
			
			// aapt resource value: 0x7f090018
			public const int m3_card_anim_duration_ms = 2131296280;
			
			// aapt resource value: 0x7f090019
			public const int m3_chip_anim_duration = 2131296281;
			
			// aapt resource value: 0x7f09001a
			public const int m3_sys_motion_duration_extra_long1 = 2131296282;
			
			// aapt resource value: 0x7f09001b
			public const int m3_sys_motion_duration_extra_long2 = 2131296283;
			
			// aapt resource value: 0x7f09001c
			public const int m3_sys_motion_duration_extra_long3 = 2131296284;
			
			// aapt resource value: 0x7f09001d
			public const int m3_sys_motion_duration_extra_long4 = 2131296285;
			
			// aapt resource value: 0x7f09001e
			public const int m3_sys_motion_duration_long1 = 2131296286;
			
			// aapt resource value: 0x7f09001f
			public const int m3_sys_motion_duration_long2 = 2131296287;
			
			// aapt resource value: 0x7f090020
			public const int m3_sys_motion_duration_long3 = 2131296288;
			
			// aapt resource value: 0x7f090021
			public const int m3_sys_motion_duration_long4 = 2131296289;
			
			// aapt resource value: 0x7f090022
			public const int m3_sys_motion_duration_medium1 = 2131296290;
			
			// aapt resource value: 0x7f090023
			public const int m3_sys_motion_duration_medium2 = 2131296291;
			
			// aapt resource value: 0x7f090024
			public const int m3_sys_motion_duration_medium3 = 2131296292;
			
			// aapt resource value: 0x7f090025
			public const int m3_sys_motion_duration_medium4 = 2131296293;
			
			// aapt resource value: 0x7f090026
			public const int m3_sys_motion_duration_short1 = 2131296294;
			
			// aapt resource value: 0x7f090027
			public const int m3_sys_motion_duration_short2 = 2131296295;
			
			// aapt resource value: 0x7f090028
			public const int m3_sys_motion_duration_short3 = 2131296296;
			
			// aapt resource value: 0x7f090029
			public const int m3_sys_motion_duration_short4 = 2131296297;
			
			// aapt resource value: 0x7f09002a
			public const int m3_sys_motion_path = 2131296298;
			
			// aapt resource value: 0x7f09002b
			public const int m3_sys_shape_corner_extra_large_corner_family = 2131296299;
			
			// aapt resource value: 0x7f09002c
			public const int m3_sys_shape_corner_extra_small_corner_family = 2131296300;
			
			// aapt resource value: 0x7f09002d
			public const int m3_sys_shape_corner_full_corner_family = 2131296301;
			
			// aapt resource value: 0x7f09002e
			public const int m3_sys_shape_corner_large_corner_family = 2131296302;
			
			// aapt resource value: 0x7f09002f
			public const int m3_sys_shape_corner_medium_corner_family = 2131296303;
			
			// aapt resource value: 0x7f090030
			public const int m3_sys_shape_corner_small_corner_family = 2131296304;
			
			// aapt resource value: 0x7f090031
			public const int material_motion_duration_long_1 = 2131296305;
			
			// aapt resource value: 0x7f090032
			public const int material_motion_duration_long_2 = 2131296306;
			
			// aapt resource value: 0x7f090033
			public const int material_motion_duration_medium_1 = 2131296307;
			
			// aapt resource value: 0x7f090034
			public const int material_motion_duration_medium_2 = 2131296308;
			
			// aapt resource value: 0x7f090035
			public const int material_motion_duration_short_1 = 2131296309;
			
			// aapt resource value: 0x7f090036
			public const int material_motion_duration_short_2 = 2131296310;
			
			// aapt resource value: 0x7f090037
			public const int material_motion_path = 2131296311;
			
			// aapt resource value: 0x7f090038
			public const int mtrl_badge_max_character_count = 2131296312;
			
			// aapt resource value: 0x7f090039
			public const int mtrl_btn_anim_delay_ms = 2131296313;
			
			// aapt resource value: 0x7f09003a
			public const int mtrl_btn_anim_duration_ms = 2131296314;
			
			// aapt resource value: 0x7f09003b
			public const int mtrl_calendar_header_orientation = 2131296315;
			
			// aapt resource value: 0x7f09003c
			public const int mtrl_calendar_selection_text_lines = 2131296316;
			
			// aapt resource value: 0x7f09003d
			public const int mtrl_calendar_year_selector_span = 2131296317;
			
			// aapt resource value: 0x7f09003e
			public const int mtrl_card_anim_delay_ms = 2131296318;
			
			// aapt resource value: 0x7f09003f
			public const int mtrl_card_anim_duration_ms = 2131296319;
			
			// aapt resource value: 0x7f090040
			public const int mtrl_chip_anim_duration = 2131296320;
			
			// aapt resource value: 0x7f090041
			public const int mtrl_switch_thumb_motion_duration = 2131296321;
			
			// aapt resource value: 0x7f090042
			public const int mtrl_switch_thumb_post_morphing_duration = 2131296322;
			
			// aapt resource value: 0x7f090043
			public const int mtrl_switch_thumb_pre_morphing_duration = 2131296323;
			
			// aapt resource value: 0x7f090044
			public const int mtrl_switch_thumb_pressed_duration = 2131296324;
			
			// aapt resource value: 0x7f090045
			public const int mtrl_switch_thumb_viewport_center_coordinate = 2131296325;
			
			// aapt resource value: 0x7f090046
			public const int mtrl_switch_thumb_viewport_size = 2131296326;
			
			// aapt resource value: 0x7f090047
			public const int mtrl_switch_track_viewport_height = 2131296327;
			
			// aapt resource value: 0x7f090048
			public const int mtrl_switch_track_viewport_width = 2131296328;
			
			// aapt resource value: 0x7f090049
			public const int mtrl_tab_indicator_anim_duration_ms = 2131296329;
			
			// aapt resource value: 0x7f09004a
			public const int mtrl_view_gone = 2131296330;
			
			// aapt resource value: 0x7f09004b
			public const int mtrl_view_invisible = 2131296331;
			
			// aapt resource value: 0x7f09004c
			public const int mtrl_view_visible = 2131296332;
			
			// aapt resource value: 0x7f09004d
			public const int phoneLength = 2131296333;
			
			// aapt resource value: 0x7f09004e
			public const int preorderDeliveryMaxDay = 2131296334;
			
			// aapt resource value: 0x7f09004f
			public const int productTextMaxLines = 2131296335;
			
			// aapt resource value: 0x7f090050
			public const int searchBGAngle = 2131296336;
			
			// aapt resource value: 0x7f090051
			public const int show_password_duration = 2131296337;
			
			// aapt resource value: 0x7f090052
			public const int status_bar_notification_info_maxnum = 2131296338;
			
			// aapt resource value: 0x7f090053
			public const int versionCodeIncrease = 2131296339;
			
			// aapt resource value: 0x7f090054
			public const int versionNameMajor = 2131296340;
			
			// aapt resource value: 0x7f090055
			public const int versionNameMajorIncrease = 2131296341;
			
			// aapt resource value: 0x7f090056
			public const int versionNameMinor = 2131296342;
			
			// aapt resource value: 0x7f090057
			public const int versionNameMinorIncrease = 2131296343;
			
			static Integer()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer()
			{
			}
		}
		
		public partial class Interpolator
		{
			
			// aapt resource value: 0x7f0a0000
			public const int btn_checkbox_checked_mtrl_animation_interpolator_0 = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int btn_checkbox_checked_mtrl_animation_interpolator_1 = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int btn_checkbox_unchecked_mtrl_animation_interpolator_0 = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int btn_checkbox_unchecked_mtrl_animation_interpolator_1 = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int btn_radio_to_off_mtrl_animation_interpolator_0 = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int btn_radio_to_on_mtrl_animation_interpolator_0 = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int fast_out_slow_in = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public const int m3_sys_motion_easing_emphasized = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int m3_sys_motion_easing_emphasized_accelerate = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int m3_sys_motion_easing_emphasized_decelerate = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int m3_sys_motion_easing_linear = 2131361802;
			
			// aapt resource value: 0x7f0a000b
			public const int m3_sys_motion_easing_standard = 2131361803;
			
			// aapt resource value: 0x7f0a000c
			public const int m3_sys_motion_easing_standard_accelerate = 2131361804;
			
			// aapt resource value: 0x7f0a000d
			public const int m3_sys_motion_easing_standard_decelerate = 2131361805;
			
			// aapt resource value: 0x7f0a000e
			public const int mtrl_fast_out_linear_in = 2131361806;
			
			// aapt resource value: 0x7f0a000f
			public const int mtrl_fast_out_slow_in = 2131361807;
			
			// aapt resource value: 0x7f0a0010
			public const int mtrl_linear = 2131361808;
			
			// aapt resource value: 0x7f0a0011
			public const int mtrl_linear_out_slow_in = 2131361809;
			
			static Interpolator()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f0b0000
			public const int abc_action_bar_title_item = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int abc_action_bar_up_container = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int abc_action_menu_item_layout = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int abc_action_menu_layout = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int abc_action_mode_bar = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int abc_action_mode_close_item_material = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public const int abc_activity_chooser_view = 2131427334;
			
			// aapt resource value: 0x7f0b0007
			public const int abc_activity_chooser_view_list_item = 2131427335;
			
			// aapt resource value: 0x7f0b0008
			public const int abc_alert_dialog_button_bar_material = 2131427336;
			
			// aapt resource value: 0x7f0b0009
			public const int abc_alert_dialog_material = 2131427337;
			
			// aapt resource value: 0x7f0b000a
			public const int abc_alert_dialog_title_material = 2131427338;
			
			// aapt resource value: 0x7f0b000b
			public const int abc_cascading_menu_item_layout = 2131427339;
			
			// aapt resource value: 0x7f0b000c
			public const int abc_dialog_title_material = 2131427340;
			
			// aapt resource value: 0x7f0b000d
			public const int abc_expanded_menu_layout = 2131427341;
			
			// aapt resource value: 0x7f0b000e
			public const int abc_list_menu_item_checkbox = 2131427342;
			
			// aapt resource value: 0x7f0b000f
			public const int abc_list_menu_item_icon = 2131427343;
			
			// aapt resource value: 0x7f0b0010
			public const int abc_list_menu_item_layout = 2131427344;
			
			// aapt resource value: 0x7f0b0011
			public const int abc_list_menu_item_radio = 2131427345;
			
			// aapt resource value: 0x7f0b0012
			public const int abc_popup_menu_header_item_layout = 2131427346;
			
			// aapt resource value: 0x7f0b0013
			public const int abc_popup_menu_item_layout = 2131427347;
			
			// aapt resource value: 0x7f0b0014
			public const int abc_screen_content_include = 2131427348;
			
			// aapt resource value: 0x7f0b0015
			public const int abc_screen_simple = 2131427349;
			
			// aapt resource value: 0x7f0b0016
			public const int abc_screen_simple_overlay_action_mode = 2131427350;
			
			// aapt resource value: 0x7f0b0017
			public const int abc_screen_toolbar = 2131427351;
			
			// aapt resource value: 0x7f0b0018
			public const int abc_search_dropdown_item_icons_2line = 2131427352;
			
			// aapt resource value: 0x7f0b0019
			public const int abc_search_view = 2131427353;
			
			// aapt resource value: 0x7f0b001a
			public const int abc_select_dialog_material = 2131427354;
			
			// aapt resource value: 0x7f0b001b
			public const int abc_tooltip = 2131427355;
			
			// aapt resource value: 0x7f0b001c
			public const int about_layout = 2131427356;
			
			// aapt resource value: 0x7f0b001d
			public const int about_web_layout = 2131427357;
			
			// aapt resource value: 0x7f0b001e
			public const int action_content_layout = 2131427358;
			
			// aapt resource value: 0x7f0b001f
			public const int action_layout = 2131427359;
			
			// aapt resource value: 0x7f0b0020
			public const int action_list_cell = 2131427360;
			
			// aapt resource value: 0x7f0b0021
			public const int action_page_cell = 2131427361;
			
			// aapt resource value: 0x7f0b0022
			public const int address_list_cell = 2131427362;
			
			// aapt resource value: 0x7f0b0023
			public const int address_list_layout = 2131427363;
			
			// aapt resource value: 0x7f0b0024
			public const int bankcard_list_cell = 2131427364;
			
			// aapt resource value: 0x7f0b0025
			public const int bankcard_list_layout = 2131427365;
			
			// aapt resource value: 0x7f0b0026
			public const int barcode_layout = 2131427366;
			
			// aapt resource value: 0x7f0b0027
			public const int basket_layout = 2131427367;
			
			// aapt resource value: 0x7f0b0028
			public const int basket_list_cell = 2131427368;
			
			// aapt resource value: 0x7f0b0029
			public const int bonus_info_layout = 2131427369;
			
			// aapt resource value: 0x7f0b002a
			public const int bonus_transaction_cell = 2131427370;
			
			// aapt resource value: 0x7f0b002b
			public const int booktable_layout = 2131427371;
			
			// aapt resource value: 0x7f0b002c
			public const int browser_actions_context_menu_page = 2131427372;
			
			// aapt resource value: 0x7f0b002d
			public const int browser_actions_context_menu_row = 2131427373;
			
			// aapt resource value: 0x7f0b002e
			public const int city_list_cell = 2131427374;
			
			// aapt resource value: 0x7f0b002f
			public const int contact_list_cell = 2131427375;
			
			// aapt resource value: 0x7f0b0030
			public const int contact_list_layout = 2131427376;
			
			// aapt resource value: 0x7f0b0031
			public const int custom_dialog = 2131427377;
			
			// aapt resource value: 0x7f0b0032
			public const int department_list_cell = 2131427378;
			
			// aapt resource value: 0x7f0b0033
			public const int department_list_layout = 2131427379;
			
			// aapt resource value: 0x7f0b0034
			public const int design_bottom_navigation_item = 2131427380;
			
			// aapt resource value: 0x7f0b0035
			public const int design_bottom_sheet_dialog = 2131427381;
			
			// aapt resource value: 0x7f0b0036
			public const int design_layout_snackbar = 2131427382;
			
			// aapt resource value: 0x7f0b0037
			public const int design_layout_snackbar_include = 2131427383;
			
			// aapt resource value: 0x7f0b0038
			public const int design_layout_tab_icon = 2131427384;
			
			// aapt resource value: 0x7f0b0039
			public const int design_layout_tab_text = 2131427385;
			
			// aapt resource value: 0x7f0b003a
			public const int design_menu_item_action_area = 2131427386;
			
			// aapt resource value: 0x7f0b003b
			public const int design_navigation_item = 2131427387;
			
			// aapt resource value: 0x7f0b003c
			public const int design_navigation_item_header = 2131427388;
			
			// aapt resource value: 0x7f0b003d
			public const int design_navigation_item_separator = 2131427389;
			
			// aapt resource value: 0x7f0b003e
			public const int design_navigation_item_subheader = 2131427390;
			
			// aapt resource value: 0x7f0b003f
			public const int design_navigation_menu = 2131427391;
			
			// aapt resource value: 0x7f0b0040
			public const int design_navigation_menu_item = 2131427392;
			
			// aapt resource value: 0x7f0b0041
			public const int design_text_input_end_icon = 2131427393;
			
			// aapt resource value: 0x7f0b0042
			public const int design_text_input_start_icon = 2131427394;
			
			// aapt resource value: 0x7f0b0043
			public const int group_list_cell = 2131427395;
			
			// aapt resource value: 0x7f0b0044
			public const int group_list_layout = 2131427396;
			
			// aapt resource value: 0x7f0b0045
			public const int history_layout = 2131427397;
			
			// aapt resource value: 0x7f0b0046
			public const int history_list_cell = 2131427398;
			
			// aapt resource value: 0x7f0b0047
			public const int history_list_layout = 2131427399;
			
			// aapt resource value: 0x7f0b0048
			public const int history_product_list_cell = 2131427400;
			
			// aapt resource value: 0x7f0b0049
			public const int ime_base_split_test_activity = 2131427401;
			
			// aapt resource value: 0x7f0b004a
			public const int ime_secondary_split_test_activity = 2131427402;
			
			// aapt resource value: 0x7f0b004b
			public const int loyality_header_layout = 2131427403;
			
			// aapt resource value: 0x7f0b004c
			public const int loyality_layout = 2131427404;
			
			// aapt resource value: 0x7f0b004d
			public const int m3_alert_dialog = 2131427405;
			
			// aapt resource value: 0x7f0b004e
			public const int m3_alert_dialog_actions = 2131427406;
			
			// aapt resource value: 0x7f0b004f
			public const int m3_alert_dialog_title = 2131427407;
			
			// aapt resource value: 0x7f0b0050
			public const int m3_auto_complete_simple_item = 2131427408;
			
			// aapt resource value: 0x7f0b0051
			public const int m3_side_sheet_dialog = 2131427409;
			
			// aapt resource value: 0x7f0b0052
			public const int material_chip_input_combo = 2131427410;
			
			// aapt resource value: 0x7f0b0053
			public const int material_clock_display = 2131427411;
			
			// aapt resource value: 0x7f0b0054
			public const int material_clock_display_divider = 2131427412;
			
			// aapt resource value: 0x7f0b0055
			public const int material_clock_period_toggle = 2131427413;
			
			// aapt resource value: 0x7f0b0056
			public const int material_clock_period_toggle_land = 2131427414;
			
			// aapt resource value: 0x7f0b0057
			public const int material_clockface_textview = 2131427415;
			
			// aapt resource value: 0x7f0b0058
			public const int material_clockface_view = 2131427416;
			
			// aapt resource value: 0x7f0b0059
			public const int material_radial_view_group = 2131427417;
			
			// aapt resource value: 0x7f0b005a
			public const int material_textinput_timepicker = 2131427418;
			
			// aapt resource value: 0x7f0b005b
			public const int material_time_chip = 2131427419;
			
			// aapt resource value: 0x7f0b005c
			public const int material_time_input = 2131427420;
			
			// aapt resource value: 0x7f0b005d
			public const int material_timepicker = 2131427421;
			
			// aapt resource value: 0x7f0b005e
			public const int material_timepicker_dialog = 2131427422;
			
			// aapt resource value: 0x7f0b005f
			public const int material_timepicker_textinput_display = 2131427423;
			
			// aapt resource value: 0x7f0b0060
			public const int menu_layout = 2131427424;
			
			// aapt resource value: 0x7f0b0061
			public const int menu_list_cell = 2131427425;
			
			// aapt resource value: 0x7f0b0062
			public const int message_list_cell = 2131427426;
			
			// aapt resource value: 0x7f0b0063
			public const int message_list_layout = 2131427427;
			
			// aapt resource value: 0x7f0b0064
			public const int modifier_list_cell = 2131427428;
			
			// aapt resource value: 0x7f0b0065
			public const int mtrl_alert_dialog = 2131427429;
			
			// aapt resource value: 0x7f0b0066
			public const int mtrl_alert_dialog_actions = 2131427430;
			
			// aapt resource value: 0x7f0b0067
			public const int mtrl_alert_dialog_title = 2131427431;
			
			// aapt resource value: 0x7f0b0068
			public const int mtrl_alert_select_dialog_item = 2131427432;
			
			// aapt resource value: 0x7f0b0069
			public const int mtrl_alert_select_dialog_multichoice = 2131427433;
			
			// aapt resource value: 0x7f0b006a
			public const int mtrl_alert_select_dialog_singlechoice = 2131427434;
			
			// aapt resource value: 0x7f0b006b
			public const int mtrl_auto_complete_simple_item = 2131427435;
			
			// aapt resource value: 0x7f0b006c
			public const int mtrl_calendar_day = 2131427436;
			
			// aapt resource value: 0x7f0b006d
			public const int mtrl_calendar_day_of_week = 2131427437;
			
			// aapt resource value: 0x7f0b006e
			public const int mtrl_calendar_days_of_week = 2131427438;
			
			// aapt resource value: 0x7f0b006f
			public const int mtrl_calendar_horizontal = 2131427439;
			
			// aapt resource value: 0x7f0b0070
			public const int mtrl_calendar_month = 2131427440;
			
			// aapt resource value: 0x7f0b0071
			public const int mtrl_calendar_month_labeled = 2131427441;
			
			// aapt resource value: 0x7f0b0072
			public const int mtrl_calendar_month_navigation = 2131427442;
			
			// aapt resource value: 0x7f0b0073
			public const int mtrl_calendar_months = 2131427443;
			
			// aapt resource value: 0x7f0b0074
			public const int mtrl_calendar_vertical = 2131427444;
			
			// aapt resource value: 0x7f0b0075
			public const int mtrl_calendar_year = 2131427445;
			
			// aapt resource value: 0x7f0b0076
			public const int mtrl_layout_snackbar = 2131427446;
			
			// aapt resource value: 0x7f0b0077
			public const int mtrl_layout_snackbar_include = 2131427447;
			
			// aapt resource value: 0x7f0b0078
			public const int mtrl_navigation_rail_item = 2131427448;
			
			// aapt resource value: 0x7f0b0079
			public const int mtrl_picker_actions = 2131427449;
			
			// aapt resource value: 0x7f0b007a
			public const int mtrl_picker_dialog = 2131427450;
			
			// aapt resource value: 0x7f0b007b
			public const int mtrl_picker_fullscreen = 2131427451;
			
			// aapt resource value: 0x7f0b007c
			public const int mtrl_picker_header_dialog = 2131427452;
			
			// aapt resource value: 0x7f0b007d
			public const int mtrl_picker_header_fullscreen = 2131427453;
			
			// aapt resource value: 0x7f0b007e
			public const int mtrl_picker_header_selection_text = 2131427454;
			
			// aapt resource value: 0x7f0b007f
			public const int mtrl_picker_header_title_text = 2131427455;
			
			// aapt resource value: 0x7f0b0080
			public const int mtrl_picker_header_toggle = 2131427456;
			
			// aapt resource value: 0x7f0b0081
			public const int mtrl_picker_text_input_date = 2131427457;
			
			// aapt resource value: 0x7f0b0082
			public const int mtrl_picker_text_input_date_range = 2131427458;
			
			// aapt resource value: 0x7f0b0083
			public const int mtrl_search_bar = 2131427459;
			
			// aapt resource value: 0x7f0b0084
			public const int mtrl_search_view = 2131427460;
			
			// aapt resource value: 0x7f0b0085
			public const int news_list_cell = 2131427461;
			
			// aapt resource value: 0x7f0b0086
			public const int news_list_layout = 2131427462;
			
			// aapt resource value: 0x7f0b0087
			public const int notification_action = 2131427463;
			
			// aapt resource value: 0x7f0b0088
			public const int notification_action_tombstone = 2131427464;
			
			// aapt resource value: 0x7f0b0089
			public const int notification_template_custom_big = 2131427465;
			
			// aapt resource value: 0x7f0b008a
			public const int notification_template_icon_group = 2131427466;
			
			// aapt resource value: 0x7f0b008b
			public const int notification_template_part_chronometer = 2131427467;
			
			// aapt resource value: 0x7f0b008c
			public const int notification_template_part_time = 2131427468;
			
			// aapt resource value: 0x7f0b008d
			public const int online_pay_layout = 2131427469;
			
			// aapt resource value: 0x7f0b008e
			public const int order_checkout_layout = 2131427470;
			
			// aapt resource value: 0x7f0b008f
			public const int order_checkout_pay_layout = 2131427471;
			
			// aapt resource value: 0x7f0b0090
			public const int order_send_layout = 2131427472;
			
			// aapt resource value: 0x7f0b0091
			public const int order_send_new_layout = 2131427473;
			
			// aapt resource value: 0x7f0b0092
			public const int order_type_view = 2131427474;
			
			// aapt resource value: 0x7f0b0093
			public const int page_layout = 2131427475;
			
			// aapt resource value: 0x7f0b0094
			public const int paybutton_generic = 2131427476;
			
			// aapt resource value: 0x7f0b0095
			public const int photo_zoom_layout = 2131427477;
			
			// aapt resource value: 0x7f0b0096
			public const int picker_view_cell = 2131427478;
			
			// aapt resource value: 0x7f0b0097
			public const int popup_bonus_sum_change_layout = 2131427479;
			
			// aapt resource value: 0x7f0b0098
			public const int popup_change_name = 2131427480;
			
			// aapt resource value: 0x7f0b0099
			public const int popup_menu_layout = 2131427481;
			
			// aapt resource value: 0x7f0b009a
			public const int popup_menu_list_layout = 2131427482;
			
			// aapt resource value: 0x7f0b009b
			public const int popup_open_contact_layout = 2131427483;
			
			// aapt resource value: 0x7f0b009c
			public const int popup_order_date_layout = 2131427484;
			
			// aapt resource value: 0x7f0b009d
			public const int popup_order_time_layout = 2131427485;
			
			// aapt resource value: 0x7f0b009e
			public const int popup_picker_view_dialog = 2131427486;
			
			// aapt resource value: 0x7f0b009f
			public const int popup_product_filter = 2131427487;
			
			// aapt resource value: 0x7f0b00a0
			public const int popup_promocode_layout = 2131427488;
			
			// aapt resource value: 0x7f0b00a1
			public const int popup_simple_layout = 2131427489;
			
			// aapt resource value: 0x7f0b00a2
			public const int popup_user_agreement_layout = 2131427490;
			
			// aapt resource value: 0x7f0b00a3
			public const int popup_wait_layout = 2131427491;
			
			// aapt resource value: 0x7f0b00a4
			public const int product_filter_list_cell = 2131427492;
			
			// aapt resource value: 0x7f0b00a5
			public const int product_layout = 2131427493;
			
			// aapt resource value: 0x7f0b00a6
			public const int product_list_cell = 2131427494;
			
			// aapt resource value: 0x7f0b00a7
			public const int product_list_header_layout = 2131427495;
			
			// aapt resource value: 0x7f0b00a8
			public const int product_list_layout = 2131427496;
			
			// aapt resource value: 0x7f0b00a9
			public const int product_search_layout = 2131427497;
			
			// aapt resource value: 0x7f0b00aa
			public const int profile_layout = 2131427498;
			
			// aapt resource value: 0x7f0b00ab
			public const int profile_login_confirm_layout = 2131427499;
			
			// aapt resource value: 0x7f0b00ac
			public const int profile_login_layout = 2131427500;
			
			// aapt resource value: 0x7f0b00ad
			public const int review_layout = 2131427501;
			
			// aapt resource value: 0x7f0b00ae
			public const int review_list_cell = 2131427502;
			
			// aapt resource value: 0x7f0b00af
			public const int review_list_layout = 2131427503;
			
			// aapt resource value: 0x7f0b00b0
			public const int review_order_layout = 2131427504;
			
			// aapt resource value: 0x7f0b00b1
			public const int select_dialog_item_material = 2131427505;
			
			// aapt resource value: 0x7f0b00b2
			public const int select_dialog_multichoice_material = 2131427506;
			
			// aapt resource value: 0x7f0b00b3
			public const int select_dialog_singlechoice_material = 2131427507;
			
			// aapt resource value: 0x7f0b00b4
			public const int start_layout = 2131427508;
			
			// aapt resource value: 0x7f0b00b5
			public const int street_list_cell = 2131427509;
			
			// aapt resource value: 0x7f0b00b6
			public const int street_list_layout = 2131427510;
			
			// aapt resource value: 0x7f0b00b7
			public const int support_simple_spinner_dropdown_item = 2131427511;
			
			// aapt resource value: 0x7f0b00b8
			public const int tab_host_item_layout = 2131427512;
			
			// aapt resource value: 0x7f0b00b9
			public const int tab_host_layout = 2131427513;
			
			// aapt resource value: 0x7f0b00ba
			public const int terminal_list_cell = 2131427514;
			
			// aapt resource value: 0x7f0b00bb
			public const int terminal_list_layout = 2131427515;
			
			// aapt resource value: 0x7f0b00bc
			public const int wallet_test_layout = 2131427516;
			
			// aapt resource value: 0x7f0b00bd
			public const int zxingscanneractivitylayout = 2131427517;
			
			// aapt resource value: 0x7f0b00be
			public const int zxingscannerfragmentlayout = 2131427518;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Menu
		{
			
			// aapt resource value: 0x7f0d0000
			public const int DeleteAllPopupMenu = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int DeletePopupMenu = 2131558401;
			
			// aapt resource value: 0x7f0d0002
			public const int EditDeletePopupMenu = 2131558402;
			
			static Menu()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu()
			{
			}
		}
		
		public partial class Mipmap
		{
			
			// aapt resource value: 0x7f0e0000
			public const int add_image = 2131623936;
			
			// aapt resource value: 0x7f0e0001
			public const int auth_telegram = 2131623937;
			
			// aapt resource value: 0x7f0e0002
			public const int back_button = 2131623938;
			
			// aapt resource value: 0x7f0e0003
			public const int camera_button = 2131623939;
			
			// aapt resource value: 0x7f0e0004
			public const int caption_bg = 2131623940;
			
			// aapt resource value: 0x7f0e0005
			public const int check_button_bonus_off = 2131623941;
			
			// aapt resource value: 0x7f0e0006
			public const int check_button_bonus_on = 2131623942;
			
			// aapt resource value: 0x7f0e0007
			public const int check_button_off = 2131623943;
			
			// aapt resource value: 0x7f0e0008
			public const int check_button_on = 2131623944;
			
			// aapt resource value: 0x7f0e0009
			public const int clear_edit = 2131623945;
			
			// aapt resource value: 0x7f0e000a
			public const int clear_search_edit = 2131623946;
			
			// aapt resource value: 0x7f0e000b
			public const int date_label = 2131623947;
			
			// aapt resource value: 0x7f0e000c
			public const int default_chk = 2131623948;
			
			// aapt resource value: 0x7f0e000d
			public const int dismiss_button = 2131623949;
			
			// aapt resource value: 0x7f0e000e
			public const int dropdown_button = 2131623950;
			
			// aapt resource value: 0x7f0e000f
			public const int edit_profile = 2131623951;
			
			// aapt resource value: 0x7f0e0010
			public const int form_bg = 2131623952;
			
			// aapt resource value: 0x7f0e0011
			public const int googlepay_dark = 2131623953;
			
			// aapt resource value: 0x7f0e0012
			public const int googlepay_light = 2131623954;
			
			// aapt resource value: 0x7f0e0013
			public const int icon = 2131623955;
			
			// aapt resource value: 0x7f0e0014
			public const int icon_foreground = 2131623956;
			
			// aapt resource value: 0x7f0e0015
			public const int icon_push = 2131623957;
			
			// aapt resource value: 0x7f0e0016
			public const int icon_round = 2131623958;
			
			// aapt resource value: 0x7f0e0017
			public const int info = 2131623959;
			
			// aapt resource value: 0x7f0e0018
			public const int logo = 2131623960;
			
			// aapt resource value: 0x7f0e0019
			public const int logo_address = 2131623961;
			
			// aapt resource value: 0x7f0e001a
			public const int logo_email = 2131623962;
			
			// aapt resource value: 0x7f0e001b
			public const int logo_facebook = 2131623963;
			
			// aapt resource value: 0x7f0e001c
			public const int logo_instagram = 2131623964;
			
			// aapt resource value: 0x7f0e001d
			public const int logo_phone = 2131623965;
			
			// aapt resource value: 0x7f0e001e
			public const int logo_profile = 2131623966;
			
			// aapt resource value: 0x7f0e001f
			public const int logo_share = 2131623967;
			
			// aapt resource value: 0x7f0e0020
			public const int logo_telegram = 2131623968;
			
			// aapt resource value: 0x7f0e0021
			public const int logo_tiktok = 2131623969;
			
			// aapt resource value: 0x7f0e0022
			public const int logo_vk = 2131623970;
			
			// aapt resource value: 0x7f0e0023
			public const int logo_whatsapp = 2131623971;
			
			// aapt resource value: 0x7f0e0024
			public const int logo_www = 2131623972;
			
			// aapt resource value: 0x7f0e0025
			public const int logo_youtube = 2131623973;
			
			// aapt resource value: 0x7f0e0026
			public const int mastercard = 2131623974;
			
			// aapt resource value: 0x7f0e0027
			public const int menu_button = 2131623975;
			
			// aapt resource value: 0x7f0e0028
			public const int mir = 2131623976;
			
			// aapt resource value: 0x7f0e0029
			public const int negative_opinion = 2131623977;
			
			// aapt resource value: 0x7f0e002a
			public const int negative_opinion_unmark = 2131623978;
			
			// aapt resource value: 0x7f0e002b
			public const int no_photo_bg = 2131623979;
			
			// aapt resource value: 0x7f0e002c
			public const int ordertype_delivery = 2131623980;
			
			// aapt resource value: 0x7f0e002d
			public const int ordertype_selfinside = 2131623981;
			
			// aapt resource value: 0x7f0e002e
			public const int ordertype_selfservice = 2131623982;
			
			// aapt resource value: 0x7f0e002f
			public const int pay_card = 2131623983;
			
			// aapt resource value: 0x7f0e0030
			public const int pay_cash = 2131623984;
			
			// aapt resource value: 0x7f0e0031
			public const int pay_googlepay = 2131623985;
			
			// aapt resource value: 0x7f0e0032
			public const int pay_mcard = 2131623986;
			
			// aapt resource value: 0x7f0e0033
			public const int pay_mcard_payme = 2131623987;
			
			// aapt resource value: 0x7f0e0034
			public const int pay_sbp = 2131623988;
			
			// aapt resource value: 0x7f0e0035
			public const int position = 2131623989;
			
			// aapt resource value: 0x7f0e0036
			public const int positive_opinion = 2131623990;
			
			// aapt resource value: 0x7f0e0037
			public const int positive_opinion_unmark = 2131623991;
			
			// aapt resource value: 0x7f0e0038
			public const int preloader = 2131623992;
			
			// aapt resource value: 0x7f0e0039
			public const int preloader_bg = 2131623993;
			
			// aapt resource value: 0x7f0e003a
			public const int profile_edit_button = 2131623994;
			
			// aapt resource value: 0x7f0e003b
			public const int profile_edit_button2 = 2131623995;
			
			// aapt resource value: 0x7f0e003c
			public const int profile_logo = 2131623996;
			
			// aapt resource value: 0x7f0e003d
			public const int progress = 2131623997;
			
			// aapt resource value: 0x7f0e003e
			public const int qr_profile = 2131623998;
			
			// aapt resource value: 0x7f0e003f
			public const int radio_button_off = 2131623999;
			
			// aapt resource value: 0x7f0e0040
			public const int radio_button_on = 2131624000;
			
			// aapt resource value: 0x7f0e0041
			public const int rate_off = 2131624001;
			
			// aapt resource value: 0x7f0e0042
			public const int rate_on = 2131624002;
			
			// aapt resource value: 0x7f0e0043
			public const int refresh = 2131624003;
			
			// aapt resource value: 0x7f0e0044
			public const int refresh_button = 2131624004;
			
			// aapt resource value: 0x7f0e0045
			public const int @remove = 2131624005;
			
			// aapt resource value: 0x7f0e0046
			public const int select_button = 2131624006;
			
			// aapt resource value: 0x7f0e0047
			public const int splash_screen = 2131624007;
			
			// aapt resource value: 0x7f0e0048
			public const int survey_common = 2131624008;
			
			// aapt resource value: 0x7f0e0049
			public const int survey_courier = 2131624009;
			
			// aapt resource value: 0x7f0e004a
			public const int survey_deliveryfood = 2131624010;
			
			// aapt resource value: 0x7f0e004b
			public const int survey_deliveryoperator = 2131624011;
			
			// aapt resource value: 0x7f0e004c
			public const int tab_bar_about = 2131624012;
			
			// aapt resource value: 0x7f0e004d
			public const int tab_bar_basket = 2131624013;
			
			// aapt resource value: 0x7f0e004e
			public const int tab_bar_loyality = 2131624014;
			
			// aapt resource value: 0x7f0e004f
			public const int tab_bar_main = 2131624015;
			
			// aapt resource value: 0x7f0e0050
			public const int tab_bar_profile = 2131624016;
			
			// aapt resource value: 0x7f0e0051
			public const int tab_bar_search = 2131624017;
			
			// aapt resource value: 0x7f0e0052
			public const int terminal_close = 2131624018;
			
			// aapt resource value: 0x7f0e0053
			public const int terminal_open = 2131624019;
			
			// aapt resource value: 0x7f0e0054
			public const int time_label = 2131624020;
			
			// aapt resource value: 0x7f0e0055
			public const int visa = 2131624021;
			
			static Mipmap()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap()
			{
			}
		}
		
		public partial class Raw
		{
			
			// aapt resource value: 0x7f100000
			public const int firebase_common_keep = 2131755008;
			
			static Raw()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw()
			{
			}
		}
		
		public partial class Plurals
		{
			
			// aapt resource value: 0x7f0f0000
			public const int mtrl_badge_content_description = 2131689472;
			
			static Plurals()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Plurals()
			{
			}
		}
	}
}
#pragma warning restore 1591
