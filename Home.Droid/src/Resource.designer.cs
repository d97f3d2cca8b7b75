#pragma warning disable 1591

namespace Home.Droid
{
	/// <summary>
	///  Auto-generated class representing resource indexes.
	/// </summary>
	public partial class Resource
	{
		public class Id
		{
			public const int ALT = 2131296309;
			
			public const int AddDeviceButton = 2131296561;
			
			public const int CTRL = 2131296310;
			
			public const int DeviceRecyclerView = 2131296512;
			
			public const int ExplanationText = 2131296432;
			
			public const int FUNCTION = 2131296311;
			
			public const int FragmentContainer = 2131296411;
			
			public const int META = 2131296312;
			
			public const int MvvmCrossTagId = 2131296285;
			
			public const int MvxBindingTagUnique = 2131296286;
			
			public const int OrientationLightSensitiveView = 2131296538;
			
			public const int SHIFT = 2131296313;
			
			public const int SYM = 2131296314;
			
			public const int ScanQRCodeButton = 2131296437;
			
			public const int SegControl = 2131296514;
			
			public const int SensorSensitivityView = 2131296527;
			
			public const int TrailingDurationView = 2131296534;
			
			public const int UserDetectionActiveBackgroundView = 2131296532;
			
			public const int UserDetectionImageView = 2131296533;
			
			public const int action0 = 2131296614;
			
			public const int action_bar = 2131296387;
			
			public const int action_bar_activity_content = 2131296257;
			
			public const int action_bar_container = 2131296386;
			
			public const int action_bar_root = 2131296382;
			
			public const int action_bar_spinner = 2131296258;
			
			public const int action_bar_subtitle = 2131296354;
			
			public const int action_bar_title = 2131296353;
			
			public const int action_container = 2131296611;
			
			public const int action_context_bar = 2131296388;
			
			public const int action_divider = 2131296618;
			
			public const int action_image = 2131296612;
			
			public const int action_menu_divider = 2131296259;
			
			public const int action_menu_presenter = 2131296260;
			
			public const int action_mode_bar = 2131296384;
			
			public const int action_mode_bar_stub = 2131296383;
			
			public const int action_mode_close_button = 2131296355;
			
			public const int action_text = 2131296613;
			
			public const int actions = 2131296627;
			
			public const int activateDemoModeButton = 2131296608;
			
			public const int activationDistanceBlockerView = 2131296593;
			
			public const int activationDistanceSeekbarLayout = 2131296589;
			
			public const int activity_chooser_view_content = 2131296356;
			
			public const int @add = 2131296298;
			
			public const int addNewProductLabel = 2131296403;
			
			public const int afterglowBlockerView = 2131296597;
			
			public const int afterglowPeriodLabel = 2131296406;
			
			public const int alertTitle = 2131296375;
			
			public const int all = 2131296341;
			
			public const int always = 2131296315;
			
			public const int analyticsSwitch = 2131296568;
			
			public const int analyticsSwitchContainer = 2131296567;
			
			public const int arrowImage = 2131296504;
			
			public const int articleNumberTextview = 2131296575;
			
			public const int @async = 2131296345;
			
			public const int auto = 2131296327;
			
			public const int backButton = 2131296639;
			
			public const int backgroundView = 2131296499;
			
			public const int beginning = 2131296306;
			
			public const int bigBlurViewBackground = 2131296482;
			
			public const int blocking = 2131296346;
			
			public const int blurViewBackground = 2131296557;
			
			public const int bottom = 2131296320;
			
			public const int buttonPanel = 2131296362;
			
			public const int buttonsLayout = 2131296607;
			
			public const int cancel_action = 2131296615;
			
			public const int cehvronDownImageView = 2131296447;
			
			public const int cehvronUpImageView = 2131296448;
			
			public const int cellButton = 2131296404;
			
			public const int center = 2131296328;
			
			public const int center_horizontal = 2131296329;
			
			public const int center_vertical = 2131296330;
			
			public const int changeColorButton = 2131296573;
			
			public const int changeFilerTextView = 2131296555;
			
			public const int changeFilterButton = 2131296556;
			
			public const int changeNamePassButton = 2131296571;
			
			public const int changeStartScreenButton = 2131296610;
			
			public const int changeTrailingButton = 2131296537;
			
			public const int checkbox = 2131296378;
			
			public const int checkmark = 2131296405;
			
			public const int checkmarkImageView = 2131296427;
			
			public const int chevronDownImage = 2131296542;
			
			public const int chevronImage1 = 2131296453;
			
			public const int chevronImage2 = 2131296457;
			
			public const int chevronImage3 = 2131296462;
			
			public const int chevronLayout = 2131296540;
			
			public const int chevronRightImage = 2131296541;
			
			public const int chronometer = 2131296623;
			
			public const int clip_horizontal = 2131296337;
			
			public const int clip_vertical = 2131296338;
			
			public const int closeButton = 2131296410;
			
			public const int codeEditText = 2131296438;
			
			public const int collapseActionView = 2131296316;
			
			public const int colorRecyclerView = 2131296416;
			
			public const int colorView = 2131296426;
			
			public const int connectButton = 2131296424;
			
			public const int connectManuallyButton = 2131296436;
			
			public const int container = 2131296487;
			
			public const int contentFrame = 2131296645;
			
			public const int contentPanel = 2131296365;
			
			public const int continueButton = 2131296632;
			
			public const int coordinator = 2131296488;
			
			public const int custom = 2131296372;
			
			public const int customPanel = 2131296371;
			
			public const int deactivateDemoModeButton = 2131296609;
			
			public const int decor_content_parent = 2131296385;
			
			public const int default_activity_button = 2131296359;
			
			public const int deleteButton = 2131296483;
			
			public const int deleteImage = 2131296506;
			
			public const int demoModeBadgeText = 2131296484;
			
			public const int demo_mode_header = 2131296407;
			
			public const int descriptionLabel = 2131296636;
			
			public const int descriptionText = 2131296425;
			
			public const int design_bottom_sheet = 2131296490;
			
			public const int design_menu_item_action_area = 2131296497;
			
			public const int design_menu_item_action_area_stub = 2131296496;
			
			public const int design_menu_item_text = 2131296495;
			
			public const int design_navigation_view = 2131296494;
			
			public const int detailTextView = 2131296560;
			
			public const int deviceBackgroundView = 2131296451;
			
			public const int deviceColorView = 2131296572;
			
			public const int deviceFamily = 2131296503;
			
			public const int deviceFamilyLabel = 2131296440;
			
			public const int deviceImage = 2131296508;
			
			public const int deviceImageView = 2131296414;
			
			public const int deviceInfoLayout = 2131296450;
			
			public const int deviceList = 2131296566;
			
			public const int deviceName = 2131296502;
			
			public const int deviceNameLabel = 2131296439;
			
			public const int devicesInRecoveryModeLabel = 2131296509;
			
			public const int devicesUnconfiguredLabel = 2131296510;
			
			public const int disableHome = 2131296291;
			
			public const int doneButton = 2131296429;
			
			public const int done_button = 2131296564;
			
			public const int edit_query = 2131296389;
			
			public const int end = 2131296307;
			
			public const int end_padder = 2131296629;
			
			public const int enterAlways = 2131296322;
			
			public const int enterAlwaysCollapsed = 2131296323;
			
			public const int errorImageView = 2131296501;
			
			public const int errorTextView = 2131296631;
			
			public const int exitUntilCollapsed = 2131296324;
			
			public const int expand_activities_button = 2131296357;
			
			public const int expanded_menu = 2131296377;
			
			public const int explenationText = 2131296435;
			
			public const int fanAutoLayout = 2131296522;
			
			public const int fanAutoLightSensitivityLayout = 2131296545;
			
			public const int fanAutoLightSensitivityMaxButton = 2131296548;
			
			public const int fanAutoLightSensitivityMinButton = 2131296547;
			
			public const int fanAutoLightSensitivitySeekBar = 2131296549;
			
			public const int fanAutoLightSensitivityTextViewLeft = 2131296546;
			
			public const int fanAutoSensitivityMaxButton = 2131296530;
			
			public const int fanAutoSensitivityMinButton = 2131296529;
			
			public const int fanAutoSensitivitySeekBar = 2131296531;
			
			public const int fanAutoSensitivityTextViewLeft = 2131296528;
			
			public const int fanAutoStrengthMaxButton = 2131296525;
			
			public const int fanAutoStrengthMinButton = 2131296524;
			
			public const int fanAutoStrengthSeekBar = 2131296526;
			
			public const int fanAutoStrengthTextViewLeft = 2131296523;
			
			public const int fanAutoTrailingPeriodTextViewLeft = 2131296536;
			
			public const int fanAutoTrailingPeriodTextViewRight = 2131296535;
			
			public const int fanButton = 2131296471;
			
			public const int fanImageContainer = 2131296467;
			
			public const int fanImageView = 2131296468;
			
			public const int fanOffLayout = 2131296521;
			
			public const int fanOnImageView = 2131296469;
			
			public const int fanOnLayout = 2131296515;
			
			public const int fanOnStrengthMaxButton = 2131296518;
			
			public const int fanOnStrengthMinButton = 2131296517;
			
			public const int fanOnStrengthSeekBar = 2131296519;
			
			public const int fanOnStrengthTextViewLeft = 2131296516;
			
			public const int fanStateTextView = 2131296466;
			
			public const int fanTextView = 2131296470;
			
			public const int fanViewContainer = 2131296465;
			
			public const int fill = 2131296339;
			
			public const int fill_horizontal = 2131296340;
			
			public const int fill_vertical = 2131296331;
			
			public const int filterButton = 2131296455;
			
			public const int filterImageView = 2131296452;
			
			public const int filterTextLeft = 2131296552;
			
			public const int filterTextRight = 2131296553;
			
			public const int filterTextView = 2131296454;
			
			public const int firmwareButton = 2131296460;
			
			public const int firmwareVersionTextView = 2131296576;
			
			public const int fixFwButton = 2131296507;
			
			public const int @fixed = 2131296343;
			
			public const int focus_stealer = 2131296417;
			
			public const int forever = 2131296347;
			
			public const int weldaniaLogo = 2131296604;
			
			public const int ghost_view = 2131296266;
			
			public const int headerLayout = 2131296423;
			
			public const int home = 2131296261;
			
			public const int homeAsUp = 2131296292;
			
			public const int icon = 2131296361;
			
			public const int iconImageView = 2131296443;
			
			public const int icon_group = 2131296628;
			
			public const int ifRoom = 2131296317;
			
			public const int image = 2131296358;
			
			public const int imageBackground = 2131296413;
			
			public const int imageLayout = 2131296638;
			
			public const int imagesLayout = 2131296446;
			
			public const int info = 2131296624;
			
			public const int infoButton = 2131296464;
			
			public const int infoImageView = 2131296461;
			
			public const int infoTextView = 2131296463;
			
			public const int italic = 2131296348;
			
			public const int item_touch_helper_previous_elevation = 2131296256;
			
			public const int itemsList = 2131296409;
			
			public const int languageButton = 2131296605;
			
			public const int languageList = 2131296422;
			
			public const int languageName = 2131296637;
			
			public const int largeLabel = 2131296486;
			
			public const int layout1 = 2131296428;
			
			public const int layout2 = 2131296412;
			
			public const int layout3 = 2131296415;
			
			public const int layout_1 = 2131296551;
			
			public const int left = 2131296332;
			
			public const int leftTapArea = 2131296603;
			
			public const int left_part = 2131296559;
			
			public const int lightAutoActivationDistanceMaxButton = 2131296591;
			
			public const int lightAutoActivationDistanceMinButton = 2131296590;
			
			public const int lightAutoActivationDistanceSeekBar = 2131296592;
			
			public const int lightAutoActivationDistanceTextViewLeft = 2131296588;
			
			public const int lightAutoAfterglowButton = 2131296596;
			
			public const int lightAutoAfterglowTextViewLeft = 2131296595;
			
			public const int lightAutoAfterglowTextViewRight = 2131296594;
			
			public const int lightAutoBrightnessTextViewLeft = 2131296584;
			
			public const int lightAutoLayout = 2131296583;
			
			public const int lightAutoLightSensitivityLayout = 2131296598;
			
			public const int lightAutoLightSensitivityMaxButton = 2131296601;
			
			public const int lightAutoLightSensitivityMinButton = 2131296600;
			
			public const int lightAutoLightSensitivitySeekBar = 2131296602;
			
			public const int lightAutoLightSensitivityTextViewLeft = 2131296599;
			
			public const int lightAutoMaxButton = 2131296586;
			
			public const int lightAutoMinButton = 2131296585;
			
			public const int lightAutoStrengthSeekBar = 2131296587;
			
			public const int lightButton = 2131296478;
			
			public const int lightImageContainer = 2131296474;
			
			public const int lightImageView = 2131296475;
			
			public const int lightOffLayout = 2131296582;
			
			public const int lightOnBrightnessMaxButton = 2131296580;
			
			public const int lightOnBrightnessMinButton = 2131296579;
			
			public const int lightOnBrightnessSeekBar = 2131296581;
			
			public const int lightOnBrightnessTextViewLeft = 2131296578;
			
			public const int lightOnImageView = 2131296476;
			
			public const int lightOnLayout = 2131296577;
			
			public const int lightSensorValueSeekBar = 2131296550;
			
			public const int lightStateTextView = 2131296473;
			
			public const int lightTextView = 2131296477;
			
			public const int line1 = 2131296279;
			
			public const int line3 = 2131296280;
			
			public const int listMode = 2131296288;
			
			public const int list_item = 2131296360;
			
			public const int loadNextScreenButton = 2131296421;
			
			public const int lottie_layer_name = 2131296287;
			
			public const int masked = 2131296647;
			
			public const int media_actions = 2131296617;
			
			public const int menu_button = 2131296563;
			
			public const int message = 2131296641;
			
			public const int middle = 2131296308;
			
			public const int mini = 2131296342;
			
			public const int multiply = 2131296299;
			
			public const int nameEditText = 2131296419;
			
			public const int namePassLabel = 2131296570;
			
			public const int nameTextView = 2131296418;
			
			public const int navigation_header_container = 2131296493;
			
			public const int never = 2131296318;
			
			public const int none = 2131296293;
			
			public const int normal = 2131296289;
			
			public const int notificationBadge = 2131296445;
			
			public const int notificationContainer = 2131296444;
			
			public const int notificationHeaderButton = 2131296449;
			
			public const int notificationList = 2131296481;
			
			public const int notification_background = 2131296626;
			
			public const int notification_main_column = 2131296620;
			
			public const int notification_main_column_container = 2131296619;
			
			public const int notificationsView = 2131296480;
			
			public const int okButton = 2131296442;
			
			public const int onDescriptionText = 2131296520;
			
			public const int orientationLightExplanation = 2131296539;
			
			public const int orientationLightViewContainer = 2131296472;
			
			public const int overlayView = 2131296505;
			
			public const int parallax = 2131296335;
			
			public const int parentPanel = 2131296364;
			
			public const int parent_matrix = 2131296267;
			
			public const int passEditText = 2131296630;
			
			public const int pin = 2131296336;
			
			public const int plusimageView = 2131296402;
			
			public const int progressBar = 2131296431;
			
			public const int progressBarContainer = 2131296430;
			
			public const int progress_circular = 2131296262;
			
			public const int progress_horizontal = 2131296263;
			
			public const int radio = 2131296380;
			
			public const int refreshImageView = 2131296456;
			
			public const int refreshLayout = 2131296565;
			
			public const int refresh_image = 2131296554;
			
			public const int rescanButton = 2131296441;
			
			public const int restart = 2131296349;
			
			public const int reverse = 2131296350;
			
			public const int right = 2131296333;
			
			public const int right_icon = 2131296625;
			
			public const int right_side = 2131296621;
			
			public const int saveButton = 2131296420;
			
			public const int save_image_matrix = 2131296268;
			
			public const int save_non_transition_alpha = 2131296269;
			
			public const int save_scale_type = 2131296270;
			
			public const int scanFallback = 2131296433;
			
			public const int scanSuccessImageView = 2131296434;
			
			public const int screen = 2131296300;
			
			public const int scroll = 2131296325;
			
			public const int scrollIndicatorDown = 2131296370;
			
			public const int scrollIndicatorUp = 2131296366;
			
			public const int scrollView = 2131296367;
			
			public const int scrollable = 2131296344;
			
			public const int search_badge = 2131296391;
			
			public const int search_bar = 2131296390;
			
			public const int search_button = 2131296392;
			
			public const int search_close_btn = 2131296397;
			
			public const int search_edit_frame = 2131296393;
			
			public const int search_go_btn = 2131296399;
			
			public const int search_mag_icon = 2131296394;
			
			public const int search_plate = 2131296395;
			
			public const int search_src_text = 2131296396;
			
			public const int search_voice_btn = 2131296400;
			
			public const int select_dialog_listview = 2131296401;
			
			public const int separator = 2131296606;
			
			public const int serialNumberTextview = 2131296574;
			
			public const int shape_id = 2131296648;
			
			public const int shortcut = 2131296379;
			
			public const int showCustom = 2131296294;
			
			public const int showHome = 2131296295;
			
			public const int showTitle = 2131296296;
			
			public const int smallBlurViewBackground = 2131296479;
			
			public const int smallLabel = 2131296485;
			
			public const int snackbar_action = 2131296492;
			
			public const int snackbar_text = 2131296491;
			
			public const int snap = 2131296326;
			
			public const int spacer = 2131296363;
			
			public const int split_action_bar = 2131296264;
			
			public const int src_atop = 2131296301;
			
			public const int src_in = 2131296302;
			
			public const int src_over = 2131296303;
			
			public const int start = 2131296334;
			
			public const int startUpdateButton = 2131296635;
			
			public const int startView = 2131296558;
			
			public const int status_bar_latest_event_content = 2131296616;
			
			public const int strong = 2131296351;
			
			public const int submenuarrow = 2131296381;
			
			public const int submit_area = 2131296398;
			
			public const int tabMode = 2131296290;
			
			public const int tag_transition_group = 2131296281;
			
			public const int text = 2131296282;
			
			public const int text2 = 2131296283;
			
			public const int textSpacerNoButtons = 2131296369;
			
			public const int textSpacerNoTitle = 2131296368;
			
			public const int text_input_password_toggle = 2131296498;
			
			public const int textinput_counter = 2131296276;
			
			public const int textinput_error = 2131296277;
			
			public const int time = 2131296622;
			
			public const int title = 2131296284;
			
			public const int titleDividerNoCustom = 2131296376;
			
			public const int titleLabel = 2131296634;
			
			public const int titleLayout = 2131296633;
			
			public const int titleTextView = 2131296511;
			
			public const int title_template = 2131296374;
			
			public const int toolbar = 2131296562;
			
			public const int toolbarInclude = 2131296408;
			
			public const int toolbarSeparator = 2131296640;
			
			public const int toolbarTitle = 2131296513;
			
			public const int top = 2131296321;
			
			public const int topPanel = 2131296373;
			
			public const int touch_outside = 2131296489;
			
			public const int trailingDurationLabel = 2131296642;
			
			public const int trailingPeriodSwitch = 2131296543;
			
			public const int trailingPeriodTextView = 2131296544;
			
			public const int transition_current_scene = 2131296271;
			
			public const int transition_layout_save = 2131296272;
			
			public const int transition_position = 2131296273;
			
			public const int transition_scene_layoutid_cache = 2131296274;
			
			public const int transition_transform = 2131296275;
			
			public const int uniform = 2131296304;
			
			public const int up = 2131296265;
			
			public const int updateDescriptionTextView = 2131296643;
			
			public const int updateNotificationBadge = 2131296458;
			
			public const int updateProgressBar = 2131296644;
			
			public const int useLogo = 2131296297;
			
			public const int versionTextView = 2131296459;
			
			public const int view_offset_helper = 2131296278;
			
			public const int visible = 2131296646;
			
			public const int warningImageView = 2131296500;
			
			public const int weak = 2131296352;
			
			public const int webView = 2131296569;
			
			public const int withText = 2131296319;
			
			public const int wrap_content = 2131296305;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {}
		}
		
		public class Integer
		{
			
			public const int abc_config_activityDefaultDur = 2131623936;
			
			public const int abc_config_activityShortDur = 2131623937;
			
			public const int app_bar_elevation_anim_duration = 2131623941;
			
			public const int bottom_sheet_slide_duration = 2131623942;
			
			public const int cancel_button_image_alpha = 2131623938;
			
			public const int config_tooltipAnimTime = 2131623939;
			
			public const int design_snackbar_text_max_lines = 2131623940;
			
			public const int hide_password_duration = 2131623943;
			
			public const int item_columns = 2131623946;
			
			public const int show_password_duration = 2131623944;
			
			public const int status_bar_notification_info_maxnum = 2131623945;
			
			static Integer()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {}
		}
		
		public class Layout
		{
			
			public const int abc_action_bar_title_item = 2130968576;
			
			public const int abc_action_bar_up_container = 2130968577;
			
			public const int abc_action_menu_item_layout = 2130968578;
			
			public const int abc_action_menu_layout = 2130968579;
			
			public const int abc_action_mode_bar = 2130968580;
			
			public const int abc_action_mode_close_item_material = 2130968581;
			
			public const int abc_activity_chooser_view = 2130968582;
			
			public const int abc_activity_chooser_view_list_item = 2130968583;
			
			public const int abc_alert_dialog_button_bar_material = 2130968584;
			
			public const int abc_alert_dialog_material = 2130968585;
			
			public const int abc_alert_dialog_title_material = 2130968586;
			
			public const int abc_dialog_title_material = 2130968587;
			
			public const int abc_expanded_menu_layout = 2130968588;
			
			public const int abc_list_menu_item_checkbox = 2130968589;
			
			public const int abc_list_menu_item_icon = 2130968590;
			
			public const int abc_list_menu_item_layout = 2130968591;
			
			public const int abc_list_menu_item_radio = 2130968592;
			
			public const int abc_popup_menu_header_item_layout = 2130968593;
			
			public const int abc_popup_menu_item_layout = 2130968594;
			
			public const int abc_screen_content_include = 2130968595;
			
			public const int abc_screen_simple = 2130968596;
			
			public const int abc_screen_simple_overlay_action_mode = 2130968597;
			
			public const int abc_screen_toolbar = 2130968598;
			
			public const int abc_search_dropdown_item_icons_2line = 2130968599;
			
			public const int abc_search_view = 2130968600;
			
			public const int abc_select_dialog_material = 2130968601;
			
			public const int add_device_footer = 2130968602;
			
			public const int afterglow_period_cell_layout = 2130968603;
			
			public const int afterglow_period_view_layout = 2130968604;
			
			public const int blur_overlay_view_layout = 2130968605;
			
			public const int change_device_color_view_layout = 2130968606;
			
			public const int change_device_name_view_layout = 2130968607;
			
			public const int change_language_view_layout = 2130968608;
			
			public const int close_plate_view_layout = 2130968609;
			
			public const int color_cell_layout = 2130968610;
			
			public const int configure_device_view_layout = 2130968611;
			
			public const int connect_1_view_layout = 2130968612;
			
			public const int connect_2_view_layout = 2130968613;
			
			public const int connect_fallback_view_layout = 2130968614;
			
			public const int connect_to_device_view_layout = 2130968615;
			
			public const int connection_failed_refresh_layout = 2130968616;
			
			public const int connection_failed_view_layout = 2130968617;
			
			public const int connection_lost_view_layout = 2130968618;
			
			public const int dashboard_notification_cell = 2130968619;
			
			public const int dashboard_view_layout = 2130968620;
			
			public const int delete_device_view_layout = 2130968621;
			
			public const int demomodeheader = 2130968622;
			
			public const int design_bottom_navigation_item = 2130968623;
			
			public const int design_bottom_sheet_dialog = 2130968624;
			
			public const int design_layout_snackbar = 2130968625;
			
			public const int design_layout_snackbar_include = 2130968626;
			
			public const int design_layout_tab_icon = 2130968627;
			
			public const int design_layout_tab_text = 2130968628;
			
			public const int design_menu_item_action_area = 2130968629;
			
			public const int design_navigation_item = 2130968630;
			
			public const int design_navigation_item_header = 2130968631;
			
			public const int design_navigation_item_separator = 2130968632;
			
			public const int design_navigation_item_subheader = 2130968633;
			
			public const int design_navigation_menu = 2130968634;
			
			public const int design_navigation_menu_item = 2130968635;
			
			public const int design_text_input_password_icon = 2130968636;
			
			public const int device_info_cell_view_layout = 2130968637;
			
			public const int device_list_item_layout = 2130968638;
			
			public const int device_not_found_view_layout = 2130968639;
			
			public const int device_scan_list_view_layout = 2130968640;
			
			public const int device_scan_view_layout = 2130968641;
			
			public const int enable_bt_view_layout = 2130968642;
			
			public const int fan_view_layout = 2130968643;
			
			public const int filter_status_layout = 2130968644;
			
			public const int first_start_view_layout = 2130968645;
			
			public const int gam_filter_exchange_1_view_layout = 2130968646;
			
			public const int gam_filter_exchange_2_view_layout = 2130968647;
			
			public const int gam_filter_exchange_3_view_layout = 2130968648;
			
			public const int gam_filter_exchange_4_view_layout = 2130968649;
			
			public const int gam_filter_exchange_5_view_layout = 2130968650;
			
			public const int general_informations_view_layout = 2130968651;
			
			public const int information_view_layout = 2130968652;
			
			public const int launch_screen = 2130968653;
			
			public const int light_view_layout = 2130968654;
			
			public const int menu_view_layout = 2130968655;
			
			public const int name_product_view_layout = 2130968656;
			
			public const int notification_action = 2130968657;
			
			public const int notification_action_tombstone = 2130968658;
			
			public const int notification_media_action = 2130968659;
			
			public const int notification_media_cancel_action = 2130968660;
			
			public const int notification_template_big_media = 2130968661;
			
			public const int notification_template_big_media_custom = 2130968662;
			
			public const int notification_template_big_media_narrow = 2130968663;
			
			public const int notification_template_big_media_narrow_custom = 2130968664;
			
			public const int notification_template_custom_big = 2130968665;
			
			public const int notification_template_icon_group = 2130968666;
			
			public const int notification_template_lines_media = 2130968667;
			
			public const int notification_template_media = 2130968668;
			
			public const int notification_template_media_custom = 2130968669;
			
			public const int notification_template_part_chronometer = 2130968670;
			
			public const int notification_template_part_time = 2130968671;
			
			public const int password_needed_view_layout = 2130968672;
			
			public const int product_password_view_layout = 2130968673;
			
			public const int recover_firmware_view = 2130968674;
			
			public const int select_dialog_item_material = 2130968675;
			
			public const int select_dialog_multichoice_material = 2130968676;
			
			public const int select_dialog_singlechoice_material = 2130968677;
			
			public const int select_language_cell_layout = 2130968678;
			
			public const int set_product_color_layout = 2130968679;
			
			public const int splash_layout = 2130968680;
			
			public const int start_filter_exchange_view_layout = 2130968681;
			
			public const int support_simple_spinner_dropdown_item = 2130968682;
			
			public const int toolbar = 2130968683;
			
			public const int tooltip = 2130968684;
			
			public const int trailing_duration_cell_layout = 2130968685;
			
			public const int trailing_duration_view_layout = 2130968686;
			
			public const int update_firmware_view_layout = 2130968687;
			
			public const int zxingscanneractivitylayout = 2130968688;
			
			public const int zxingscannerfragmentlayout = 2130968689;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {}
		}
		
		public class Mipmap
		{
			
			public const int icon = 2130903040;
			
			public const int icon_foreground = 2130903041;
			
			public const int icon_round = 2130903042;
			
			static Mipmap()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {}
		}
		
		public class String
		{
			
			public const int ApplicationName = 2131492904;
			
			public const int Hello = 2131492903;
			
			public const int VersionName = 2131492906;
			
			public const int abc_action_bar_home_description = 2131492864;
			
			public const int abc_action_bar_up_description = 2131492865;
			
			public const int abc_action_menu_overflow_description = 2131492866;
			
			public const int abc_action_mode_done = 2131492867;
			
			public const int abc_activity_chooser_view_see_all = 2131492868;
			
			public const int abc_activitychooserview_choose_application = 2131492869;
			
			public const int abc_capital_off = 2131492870;
			
			public const int abc_capital_on = 2131492871;
			
			public const int abc_font_family_body_1_material = 2131492882;
			
			public const int abc_font_family_body_2_material = 2131492883;
			
			public const int abc_font_family_button_material = 2131492884;
			
			public const int abc_font_family_caption_material = 2131492885;
			
			public const int abc_font_family_display_1_material = 2131492886;
			
			public const int abc_font_family_display_2_material = 2131492887;
			
			public const int abc_font_family_display_3_material = 2131492888;
			
			public const int abc_font_family_display_4_material = 2131492889;
			
			public const int abc_font_family_headline_material = 2131492890;
			
			public const int abc_font_family_menu_material = 2131492891;
			
			public const int abc_font_family_subhead_material = 2131492892;
			
			public const int abc_font_family_title_material = 2131492893;
			
			public const int abc_search_hint = 2131492872;
			
			public const int abc_searchview_description_clear = 2131492873;
			
			public const int abc_searchview_description_query = 2131492874;
			
			public const int abc_searchview_description_search = 2131492875;
			
			public const int abc_searchview_description_submit = 2131492876;
			
			public const int abc_searchview_description_voice = 2131492877;
			
			public const int abc_shareactionprovider_share_with = 2131492878;
			
			public const int abc_shareactionprovider_share_with_application = 2131492879;
			
			public const int abc_toolbar_collapse_description = 2131492880;
			
			public const int appbar_scrolling_view_behavior = 2131492894;
			
			public const int bottom_sheet_behavior = 2131492895;
			
			public const int character_counter_pattern = 2131492896;
			
			public const int library_name = 2131492905;
			
			public const int password_toggle_content_description = 2131492897;
			
			public const int path_password_eye = 2131492898;
			
			public const int path_password_eye_mask_strike_through = 2131492899;
			
			public const int path_password_eye_mask_visible = 2131492900;
			
			public const int path_password_strike_through = 2131492901;
			
			public const int search_menu_title = 2131492881;
			
			public const int status_bar_notification_info_overflow = 2131492902;
			
			public const int title_activity_main = 2131492907;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {}
		}
	}
}
#pragma warning restore 1591
