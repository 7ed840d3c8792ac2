namespace LanviZa
{
    public struct AppConfig
    {
        public const string ApplicationName = "Пример кафе";
        public const string PackageName = "com.melvanor.dm.samplecafe";

        // Applicaction parameters External -->
        public static string HuaweiAppId { get { return ""; } }
        public static string UrlSchemeIos { get { return ""; } }
        // Version -->
        public static int VersionCodeIncrease { get { return 0; } }

        public static int VersionNameMajor { get { return 2; } }

        public static int VersionNameMinor { get { return 26; } }

        public static int VersionNameMajorIncrease { get { return 0; } }

        public static int VersionNameMinorIncrease { get { return 0; } }
        // Version <--

        public static bool IsUniversalDeviceIos { get { return false; } }

        // Facebook API
        public static string FacebookAppId { get { return ""; } }
        // Google API
        public static string GoogleMapsApiKey { get { return "YOUR_GOOGLE_MAPS_API_KEY"; } }

        // Общие параметры приложения -->
        public static int PreorderDeliveryMaxDay { get { return 7; } } // Maximum number of days in advance pre-ordering is possible
        public static bool ProductFormCloseAfterToBasket { get { return true; } } // Check to close the product card after  «In the cart»
        public static bool OrderSendFormShowCreateDate { get { return true; } } // Show the field with the selection of the preorder date in the checkout form
        public static bool OrderSendFormDeliveryTimeApproximately { get { return false; } } // Show the approximate delivery time in the checkout form, in days, above the ASAP/Preorder button
        public static bool BasketCountByProduct { get { return false; } } // Calculate quantity in the cart by product
        public static bool BasketModifierGroupNameVisible { get { return true; } } // Show the name of the modifier group in the cart
        public static bool ModifierSumVisible { get { return true; } } // Show the cost of each modifier and the total in the modifiers window
        public static bool OrderSendBonusZeroHidden { get { return false; } } // Hide bonus when it is zero
        public static bool DecimalPlacesZeroVisible { get { return false; } } // Show the price decimal places
        public static bool ProductPricePrefixHidden { get { return true; } } // Do not display "от" in the product list in front of the price
        public static bool AddressStreetHidden { get { return false; } } // Hide Street
        public static bool AddressHomeHidden { get { return false; } } // Hide Home
        public static bool AddressHousingHidden { get { return false; } } // Hide hundling
        public static bool AddressAppartmentHidden { get { return false; } } // Hide Appartment
        public static bool AddressEntranceHidden { get { return false; } } // Hide Entrance
        public static bool AddressFloorHidden { get { return false; } } // Hide floor
        public static bool AddressDoorphoneHidden { get { return false; } } // Hide Intercom
        public static bool AddressCommentHidden { get { return false; } } // Hide Comment
        public static bool ButtonFullWidth { get { return false; } } // Buttons on the full width
        public static bool ProductModifierGroupHidden { get { return false; } } // Hide modifier group name in product card
        public static bool AddressFormPageNewDefault { get { return true; } } // Address input new style by default

        public static bool License { get { return true; } } // Display license date and type

        public static bool IsBankReviewBuild { get { return false; } }
        // <-- Общие параметры приложения

        // Параметры рендеринга -->

        // Localization
        public static string LanguageCode { get { return ""; } } // "ru-RU", "en"
        public static string LocaleCode { get { return "RU"; } } // Language (RU)
        public static int PhoneLength { get { return 10; } } // Номер телефона в 10 или 11 знаков
        public static string NsLocationWhenInUseUsageDescription { get { return "Это необходимо, чтобы показывать ближайшие точки (кафе, рестораны), доступные для оформление заказа"; } } // info.plist or location usage
        public static string NsCameraUsageDescription { get { return "Для сканирования QR-кодов, необходимо предоставить доступ к камере"; } }
        public static string NsPhotoLibraryUsageDescription { get { return "Для добавления фото к отзывам, необходим доступ к вашей библиотеке фотографий"; } } // info.PLIST / permission for photo library used

        public static string NotificationSubscribeTopic { get { return ""; } }

        // Typically application type
        public static string AppType { get { return "default"; } } // default / citymobil / shef

        // Font size settings
        public static float FontSizeHistoryOrderNumber { get { return 24f; } } //  History order number size
        public static float FontSizeHistoryOrderDate { get { return 12f; } } //  History order date size

        // Optional title screen in the step to select the type of delivery (restaurants or departments)
        public static bool TerminalListByAboutHidden { get { return false; } }

        // Application logo on the title screen
        public static bool AboutLogoHidden { get { return false; } }

        // Application theme
        public static bool AppThemeLight { get { return true; } }

        // Font settings -->
        public static bool FontSystem { get { return false; } }
        public static string FontNameIos { get { return "IBMPlexSans"; } } // Font name on iOS
        public static string FontNameBoldIos { get { return "IBMPlexSans-Bold"; } } // Name of the bold font on iOS
        public static string FontName2Ios { get { return "AngleciaProTitle"; } } // 2nd variant of the font name on iOS
        public static string FontNameBold2Ios { get { return "AngleciaProTitle-SemiBold"; } } // 2nd variant of the bold font name on iOS

        public static float FontSizeLarge { get { return 17f; } }
        public static float FontSizeMedium { get { return 15f; } }
        public static float FontSizeSmall { get { return 13f; } }
        // Font settings <--

        public static string StartActivityImageAspect { get { return "centerCrop"; } } // centerCrop/fitCenter etc
        public static bool StartActivityCustomPreloader { get { return false; } } // Whether the start screen display is a spinner with a timer
        public static bool CaptionImageBG { get { return false; } } // Title display in the form of a background picture/color (precedence if enabled)

        public static int CaptionBGAngle { get { return 270; } } // Title background gradient
        public static bool LogoVisible { get { return true; } } // Logo display in the title
        public static bool SearchVisible { get { return true; } } // Search button display in the title
        public static int BackButtonSelectAngle { get { return 0; } } // Gradient left "Back" button when pressed
        public static int BackButtonRightSelectAngle { get { return 0; } } // Gradient right  "Back" button when pressed
        public static string CaptionTextFont { get { return "font2"; } } // Font used in menu screen titles
        public static bool CaptionTextBold { get { return true; } } // Whether to make the title text bold
        public static float FontSizeFormTitle { get { return 16f; } }

        public static bool CaptionTextUpper { get { return true; } } // Whether to display the menu screen title in uppercase
        public static string BasketCountAlign { get { return "left"; } } // Alignment horizontal
        public static string BasketCountAlignVertical { get { return "top"; } } // Alignment vertical
        public static float BasketCountMargin { get { return 6f; } }

        // Cart flap in the title
        public static int BasketPriceBGAngle { get { return 270; } } // Cart flap in the title — background gradient
        public static string BasketPriceTextFont { get { return "font1"; } } // Font used for the cart price
        public static bool BasketPriceTextBold { get { return true; } } // Whether to make the cart price bold
        public static float FontSizeBasketSum { get { return 16f; } } // Cart price font size
        public static float BasketPriceRound { get { return 10f; } } // Cart flap in the title — rounding angles
        public static float BasketPriceVerticalPadding { get { return 5f; } } // Cart flap in the title — indent above and below;
        public static float BasketPriceHorizontalPadding { get { return 6f; } } // Cart flap in the title — indent left and right
        public static float BasketPriceStrokeWidth { get { return 0f; } } // Cart flap in the title — button outline thickness

        // DEPARTMENT ICONS AND TAGS
        public static string DepartmentTagTextFont { get { return "font1"; } }
        public static float DepartmentTagRound { get { return 10f; } }
        public static float DepartmentPanelRound { get { return 5f; } }
        public static float DepartmentItemRound { get { return 0f; } }
        public static float DepartmentItemMargin { get { return 14f; } }
        // Log in from the left sliding menu (optional screen with a return icon when browsing product categories and items)
        public static bool ShowDepartmentIsFromSlidingMenu { get { return false; } }

        // LIST OF OBJECTS IN THE LIST
        public static int ListViewBGAngle { get { return 0; } }

        // Promotions as a circular display
        public static float ActionMarginRight { get { return 32f; } }
        public static float ActionCellMarginTop { get { return 0f; } }
        public static float ActionCellMarginBottom { get { return 0f; } }
        public static float ActionCellMarginLeft { get { return 12f; } }
        public static float ActionCellMarginRight { get { return 12f; } }
        // Promotional volumetric cell
        public static float ActionCellRound { get { return 5f; } }
        // Promotional photo
        public static float ActionPhotoRound { get { return 5f; } }
        public static string ActionPhotoRoundType { get { return "all"; } }
        public static float ActionPhotoHeightAspect { get { return 2.7f; } }
        public static bool ActionPhotoCenterCrop { get { return true; } }
        public static float ActionNameHeight { get { return 0f; } }
        public static float ActionNameTextFontSize { get { return 13f; } }
        public static bool ActionNameTextFontBold { get { return false; } }
        public static bool ActionNameTextUpper { get { return false; } }
        // Promotional volumetric indicator
        public static float ActionIndicatorViewHeight { get { return 25f; } }
        public static float ActionIndicatorSize { get { return 8f; } }

        // LISTS
        // List captions
        public static string ListItemCaptionTextFont { get { return "font1"; } }
        public static float FontSizeListItemCaptionText { get { return 13f; } }
        public static bool ListItemCaptionTextBold { get { return true; } }
        public static string ListItemCaptionTextAlign { get { return "left"; } }
        public static float ListItemCaptionHorizontalPadding { get { return 13f; } }
        public static float ListItemCaptionVerticalPadding { get { return 5f; } }
        public static string ListItemCaptionHorizontalAlign { get { return "left"; } }
        public static string ListItemCaptionVerticalAlign { get { return "bottom"; } }
        public static float ListItemCaptionMarginTop { get { return 8f; } }
        public static float ListItemCaptionMarginBottom { get { return 8f; } }
        public static float ListItemCaptionMarginLeft { get { return 8f; } }
        public static float ListItemCaptionMarginRight { get { return 8f; } }
        public static float ListItemCaptionWidth { get { return -2f; } }
        public static float ListItemCaptionRound { get { return 10f; } }
        public static string ListItemCaptionRoundType { get { return "all"; } }
        // Categories
        public static bool CategoryTextUpper { get { return true; } }
        // Lists of groups
        public static float ListItemGroupMarginLeft { get { return 12f; } }
        public static float ListItemGroupMarginRight { get { return 12f; } }
        public static float ListItemGroupMarginTop { get { return 12f; } }
        public static float ListItemGroupMarginBottom { get { return 12f; } }
        public static string ListItemGroupPhotoRoundType { get { return "all"; } }
        public static float ListItemGroupPhotoRound { get { return 5f; } }
        public static bool ListItemGroupPhotoCenterCrop { get { return true; } }
        // List item items
        public static float ListItemMarginLeft { get { return 12f; } }
        public static float ListItemMarginRight { get { return 12f; } }
        public static float ListItemMarginTop { get { return 12f; } }
        public static float ListItemMarginBottom { get { return 12f; } }
        public static float ListItemPaddingTop { get { return 12f; } }
        public static float ListItemPaddingLeft { get { return 12f; } }
        public static float ListItemPaddingRight { get { return 12f; } }
        public static float ListItemPaddingBottom { get { return 12f; } }
        public static int ListItemBGAngle { get { return 0; } }
        public static float ListItemStrokeWidth { get { return 0f; } }
        public static float ListItemHeight { get { return 88f; } }
        public static float ListItemRound { get { return 10f; } }
        public static bool ListItemSeparatorShow { get { return false; } }
        public static bool ListItemPhotoWidthFullScreen { get { return false; } }
        public static float ListItemPhotoWidth { get { return 112f; } }
        public static float ListItemPhotoHeight { get { return 112f; } }
        public static float ListItemPhotoAspect { get { return 1f; } }
        public static float ListItemPhotoMarginTop { get { return 0f; } }
        public static float ListItemPhotoMarginLeft { get { return 0f; } }
        public static float ListItemPhotoMarginRight { get { return 8f; } }
        public static float ListItemPhotoMarginBottom { get { return 0f; } }
        public static float ListItemPhotoRound { get { return 3f; } }
        public static string ListItemPhotoRoundType { get { return "left"; } }
        public static bool ListItemPhotoCenterCrop { get { return true; } }
        // Stickers
        public static float ListItemStickerSize { get { return 20f; } }
        public static string ListItemStickerHorizontalAlign { get { return "right"; } }
        public static string ListItemStickerVerticalAlign { get { return "top"; } }
        public static float ListItemStickerMarginTop { get { return 8f; } }
        public static float ListItemStickerMarginLeft { get { return 8f; } }
        public static float ListItemStickerMarginRight { get { return 8f; } }
        public static float ListItemStickerMarginBottom { get { return 8f; } }

        // LISTS ПРОДУКТОВ
        // Nested inside the "Category_Name" node
        public static float ProductCategoryTextSize { get { return 11f; } }
        public static string ProductCategoryTextFont { get { return "font1"; } }
        public static bool ProductCategoryTextBold { get { return true; } }
        public static bool ProductCategoryTextUpper { get { return true; } }
        public static float ProductCategoryRound { get { return 10f; } }
        public static string ProductCategoryAlignHorizontal { get { return "left"; } }
        // Nested inside the "Product_Text" node
        public static string ProductTextFont { get { return "font2"; } }
        public static bool ProductTextBold { get { return true; } }
        public static float FontSizeListItemName { get { return 14f; } }
        public static bool ProductTextUpper { get { return false; } }
        public static int ProductTextMaxLines { get { return 0; } }
        public static float FontSizeListItemDesc { get { return 12f; } }
        // Buttons on mobile
        public static int ButtonListCellBGAngle { get { return 180; } }
        public static bool ButtonListCellTextBold { get { return false; } }
        public static float ButtonListCellStrokeWidth { get { return 0f; } }
        public static bool WeightVisible { get { return true; } }
        public static bool WeightTextBold { get { return false; } }
        public static string PriceTextFont { get { return "font1"; } }
        public static bool PriceTextBold { get { return true; } }
        public static float FontSizeListItemPrice { get { return 14f; } }
        public static float FontSizeButtonListCell { get { return 11f; } }
        public static float FontSizeButtonPriceListCell { get { return 13f; } }
        public static float ButtonListCellSelectStrokeWidth { get { return 0f; } }
        public static float ButtonListCellVerticalPadding { get { return 6f; } }
        public static float ButtonListCellHorizontalPadding { get { return 12f; } }
        public static float FontSizeListItemMod { get { return 10f; } }
        public static bool ProductListFooterByCategoryFoodVisible { get { return false; } }
        public static bool MenuItemNameTextUpper { get { return false; } }

        // FORMS
        public static int FormBGAngle { get { return 0; } }
        public static int ButtonBGAngle { get { return 180; } }
        public static float ButtonRound { get { return 8f; } }
        public static float ButtonStrokeWidth { get { return 0f; } }
        public static float ButtonSelectStrokeWidth { get { return 0f; } }
        public static int ButtonOnTitleBGAngle { get { return 180; } }
        public static float ButtonOnTitleStrokeWidth { get { return 0f; } }
        public static float ButtonOnTitleSelectStrokeWidth { get { return 0f; } }
        public static float ButtonSwitcherRound { get { return 10f; } }
        public static float ButtonSwitcherBGRound { get { return 12.8f; } }
        public static float ButtonSwitcherHeight { get { return 26f; } }
        public static float ProductFullImageMaxHeightAspect { get { return 1f; } } // decimal point
        // Whether the image on the product screen is cropped from the center AND extends to the full width of the screen
        public static bool ProductPhotoCenterCrop { get { return false; } }
        public static float ProductOnCardTextSize { get { return 16f; } }
        public static bool ProductOnCardTextBold { get { return true; } }
        public static float PriceOnCardTextSize { get { return 20f; } }
        public static bool WeightOnCardTextBold { get { return false; } }
        public static bool ViewFoodIsHidden { get { return false; } } // Do not display the total sum in the basket in the screen header
        public static bool PhotoFullscreenDisable { get { return false; } } // Disable full screen mode for photos

        public static float EditRound { get { return 10f; } }
        public static float EditStrokeWidth { get { return 0f; } }
        public static int SearchBGAngle { get { return 270; } }
        public static float SearchRound { get { return 10f; } }
        public static float SearchStrokeWidth { get { return 0f; } }
        public static bool FieldCaptionTextBold { get { return false; } }
        public static bool FieldCaptionTextUpper { get { return true; } }
        public static float FieldCaptionTextFontSize { get { return 14f; } }
        public static float FieldCaptionRound { get { return 10f; } }
        public static float FieldCaptionPaddingHorizontal { get { return 5f; } }
        public static float FieldCaptionPaddingVertical { get { return 5f; } }
        public static bool BasketCountFooterVisible { get { return false; } }
        public static float BarcodeQRSizeScale { get { return 1f; } }
        // <-- Параметры рендеринга

        // Startup screen
        public static bool StartActivityStatusBarTextLight { get { return false; } }

        // Execution screen
        public static bool StatusBarTextLight { get { return false; } }


        public static ConfigExternal External
        {
            get
            {
                return AppSettings.GetConfigExternal();
            }
            set
            {
                AppSettings.UpdateConfigExternal(value);
            }
        }
    }
}
