/*
 * Defines the app palette as static Color properties on a struct that holds no instance data, each
 * converted from a hex string by Util.ColorFromHex. The properties are expression-bodied, so every
 * read calls ColorFromHex again and returns a fresh Color value, and nothing is cached. Strings
 * appear in six-digit and eight-digit forms; ColorFromHex decides what the extra leading pair in
 * the eight-digit form means. Many names share one string yet stay separate entries, so a shade
 * change reaches only the entries actually edited.
 */
namespace LanviZa {
  public struct AppColor {
    /// <summary>
    /// The #ffffff here recurs in many other entries, from list item fills to button and toast
    /// text, and each one is written out separately.
    /// </summary>
    public static Android.Graphics.Color IconBackground => Util.ColorFromHex("#ffffff");

    /// <summary>
    /// TabBarBG and TabBarItemSelect use the eight-digit form, with a 00 pair before the digits of
    /// DepartmentPanelBG (#f5f5f6) and BasketPriceBG (#f0c100); FieldCaptionBG repeats TabBarBG's
    /// string exactly.
    /// </summary>
    public static Android.Graphics.Color TabBarBG => Util.ColorFromHex("#00f5f5f6");
    public static Android.Graphics.Color TabBarItem => Util.ColorFromHex("#000000");
    public static Android.Graphics.Color TabBarItemSelect => Util.ColorFromHex("#00f0c100");

    public static Android.Graphics.Color StartActivityStatusBarBG => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color StartActivityBG => Util.ColorFromHex("#F6FBF5");
    public static Android.Graphics.Color StartActivityTextVersion => Util.ColorFromHex("#000000");
    public static Android.Graphics.Color StartActivityText => Util.ColorFromHex("#F6FBF5");

    /// <summary>
    /// #64a70b is shared with ButtonBG, ButtonOnTitleBG, ButtonListCellBG, Bonus and Link, while
    /// ButtonDisableBG and ActionIndicatorBG embed the same digits after a 40 or 00 pair.
    /// </summary>
    public static Android.Graphics.Color StatusBarBG => Util.ColorFromHex("#64a70b");

    /// <summary>
    /// Both caption backgrounds are #ecf0eb, which ActionViewBG and both empty-photo backgrounds
    /// also read; other entries place c4 or f0 before these digits.
    /// </summary>
    public static Android.Graphics.Color CaptionBG => Util.ColorFromHex("#ecf0eb");
    public static Android.Graphics.Color CaptionBG2 => Util.ColorFromHex("#ecf0eb");
    /// <summary>
    /// All four back-button select entries hold the identical eight-digit #505b990b, so the plain
    /// and right variants cannot differ unless they are edited apart.
    /// </summary>
    public static Android.Graphics.Color BackButtonSelect => Util.ColorFromHex("#505b990b");
    public static Android.Graphics.Color BackButtonSelect2 => Util.ColorFromHex("#505b990b");
    public static Android.Graphics.Color BackButtonRightSelect => Util.ColorFromHex("#505b990b");
    public static Android.Graphics.Color BackButtonRightSelect2 => Util.ColorFromHex("#505b990b");
    /// <summary>
    /// The product back-button background and its select state are one string, #c4ecf0eb, so
    /// switching between them draws the same color.
    /// </summary>
    public static Android.Graphics.Color BackButtonProductBG => Util.ColorFromHex("#c4ecf0eb");
    public static Android.Graphics.Color BackButtonProductSelect => Util.ColorFromHex("#c4ecf0eb");
    /// <summary>
    /// #00000000 also backs ListViewBottomPanelText, ProductCategoryBG, both tab header select
    /// entries, both menu card entries and the order-type form text entries.
    /// </summary>
    public static Android.Graphics.Color BackButtonProductText => Util.ColorFromHex("#00000000");

    public static Android.Graphics.Color CaptionText => Util.ColorFromHex("#000000");
    /// <summary>
    /// The basket count pairs #eb4c42 with #ffffff text, the same pairing as DepartmentTagBG and
    /// DepartmentTagText; #eb4c42 is also the select fill of ButtonSelect, ButtonOnTitleSelect and
    /// ButtonSwitcherSelect, as well as WarningText and Discount.
    /// </summary>
    public static Android.Graphics.Color BasketCountBG => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color BasketCountBG2 => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color BasketCountText => Util.ColorFromHex("#ffffff");
    /// <summary>
    /// The fill, second fill and stroke of the basket price all read #f0c100, so the stroke blends
    /// into the fill until one of them changes.
    /// </summary>
    public static Android.Graphics.Color BasketPriceBG => Util.ColorFromHex("#f0c100");
    public static Android.Graphics.Color BasketPriceBG2 => Util.ColorFromHex("#f0c100");
    public static Android.Graphics.Color BasketPriceText => Util.ColorFromHex("#000000");
    public static Android.Graphics.Color BasketPriceStroke => Util.ColorFromHex("#f0c100");

    public static Android.Graphics.Color DepartmentTagBG => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color DepartmentTagText => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color DepartmentPanelBG => Util.ColorFromHex("#f5f5f6");
    public static Android.Graphics.Color DepartmentItemBG => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color DepartmentItemText => Util.ColorFromHex("#000000");

    /// <summary>
    /// List view backgrounds reuse #F6FBF5; the bottom panel uses the eight-digit #f0ecf0eb, the
    /// same string as ListItemBottomPanelBG and BG2.
    /// </summary>
    public static Android.Graphics.Color ListViewBG => Util.ColorFromHex("#F6FBF5");
    public static Android.Graphics.Color ListViewBG2 => Util.ColorFromHex("#F6FBF5");
    public static Android.Graphics.Color ListViewBottomPanelBG => Util.ColorFromHex("#f0ecf0eb");
    public static Android.Graphics.Color ListViewBottomPanelBG2 => Util.ColorFromHex("#f0ecf0eb");
    public static Android.Graphics.Color ListViewBottomPanelText => Util.ColorFromHex("#00000000");

    public static Android.Graphics.Color ListItemBottomPanelBG => Util.ColorFromHex("#f0ecf0eb");
    public static Android.Graphics.Color ListItemBottomPanelBG2 => Util.ColorFromHex("#f0ecf0eb");

    public static Android.Graphics.Color ActionViewBG => Util.ColorFromHex("#ecf0eb");
    public static Android.Graphics.Color ActionCellBG => Util.ColorFromHex("#F6FBF5");
    public static Android.Graphics.Color ActionNameText => Util.ColorFromHex("#707070");
    /// <summary>
    /// ActionIndicatorBG places 00 before the #64a70b digits; the border and both select entries
    /// are all #eb4c42, so the select border equals the normal one.
    /// </summary>
    public static Android.Graphics.Color ActionIndicatorBG => Util.ColorFromHex("#0064a70b");
    public static Android.Graphics.Color ActionIndicatorBorder => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color ActionIndicatorSelectBG => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color ActionIndicatorSelectBorder => Util.ColorFromHex("#eb4c42");

    public static Android.Graphics.Color ListItemCaptionText => Util.ColorFromHex("#333333");
    public static Android.Graphics.Color ListItemCaptionBG => Util.ColorFromHex("#c4ffffff");
    /// <summary>
    /// The group, item, second item, stroke and separator entries are all #ffffff, so the stroke
    /// and separator match the item fill until edited.
    /// </summary>
    public static Android.Graphics.Color ListItemGroupBG => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ListItemBG => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ListItemBG2 => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ListItemStroke => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ListItemSeparatorBG => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ListItemPhotoEmptyBG => Util.ColorFromHex("#ecf0eb");

    public static Android.Graphics.Color ProductCategoryText => Util.ColorFromHex("#000000");
    public static Android.Graphics.Color ProductCategoryBG => Util.ColorFromHex("#00000000");

    public static Android.Graphics.Color ProductTabHeaderSelectBG => Util.ColorFromHex("#00000000");
    public static Android.Graphics.Color ProductTabHeaderSelectText => Util.ColorFromHex("#00000000");

    /// <summary>
    /// DescriptionText #7c7e7f is also used for DescriptionOnCardText and for both
    /// ButtonListCellSelect backgrounds.
    /// </summary>
    public static Android.Graphics.Color ProductText => Util.ColorFromHex("#000000");
    public static Android.Graphics.Color DescriptionText => Util.ColorFromHex("#7c7e7f");

    /// <summary>
    /// List cell buttons mirror ButtonBG, ButtonStroke and ButtonText: a #64a70b fill, a #fdcc05
    /// stroke and #ffffff text.
    /// </summary>
    public static Android.Graphics.Color ButtonListCellBG => Util.ColorFromHex("#64a70b");
    public static Android.Graphics.Color ButtonListCellBG2 => Util.ColorFromHex("#64a70b");
    public static Android.Graphics.Color ButtonListCellText => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ButtonListCellStroke => Util.ColorFromHex("#fdcc05");
    /// <summary>
    /// Weight shares #909090 with FormGrayListView, TerminalStatusUndefined and Gray; the #98d7ee
    /// below appears only in the two ListItemSelect entries.
    /// </summary>
    public static Android.Graphics.Color Weight => Util.ColorFromHex("#909090");
    public static Android.Graphics.Color Price => Util.ColorFromHex("#ce4a4a");
    public static Android.Graphics.Color ListItemSelectBG => Util.ColorFromHex("#98d7ee");
    public static Android.Graphics.Color ListItemSelectBG2 => Util.ColorFromHex("#98d7ee");
    /// <summary>
    /// Selected list cells switch to a #7c7e7f fill and a #bc0000 stroke; that stroke is also used
    /// by ButtonSelectStroke, ButtonOnTitleSelectStroke and IsSelfServiceTag.
    /// </summary>
    public static Android.Graphics.Color ButtonListCellSelectBG => Util.ColorFromHex("#7c7e7f");
    public static Android.Graphics.Color ButtonListCellSelectBG2 => Util.ColorFromHex("#7c7e7f");
    public static Android.Graphics.Color ButtonListCellSelectText => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ButtonListCellSelectStroke => Util.ColorFromHex("#bc0000");

    /// <summary>
    /// #dddddd appears only in these two disabled list cell backgrounds.
    /// </summary>
    public static Android.Graphics.Color ButtonListCellDisableBG => Util.ColorFromHex("#dddddd");
    public static Android.Graphics.Color ButtonListCellDisableBG2 => Util.ColorFromHex("#dddddd");

    /// <summary>
    /// ModifierText and OrderExDescription share #457e2c; Count's #757575 is used nowhere else.
    /// </summary>
    public static Android.Graphics.Color Count => Util.ColorFromHex("#757575");
    public static Android.Graphics.Color ModifierText => Util.ColorFromHex("#457e2c");
    public static Android.Graphics.Color OrderExDescription => Util.ColorFromHex("#457e2c");

    public static Android.Graphics.Color ProductListFooterByCategoryFoodText => Util.ColorFromHex("#434343");

    /// <summary>
    /// The menu card entries are #00000000; MenuWalletText, #00000001, differs from them only in
    /// its last digit, and MenuWalletBG places 00 before the digits of ButtonOnTitleStroke's
    /// #f9b314.
    /// </summary>
    public static Android.Graphics.Color MenuCardBG => Util.ColorFromHex("#00000000");
    public static Android.Graphics.Color MenuCardText => Util.ColorFromHex("#00000000");
    public static Android.Graphics.Color MenuWalletBG => Util.ColorFromHex("#00f9b314");
    public static Android.Graphics.Color MenuWalletText => Util.ColorFromHex("#00000001");

    public static Android.Graphics.Color FormText => Util.ColorFromHex("#000000");
    public static Android.Graphics.Color FormBG => Util.ColorFromHex("#F6FBF5");
    public static Android.Graphics.Color FormBG2 => Util.ColorFromHex("#F6FBF5");
    public static Android.Graphics.Color FormTextListView => Util.ColorFromHex("#000000");
    public static Android.Graphics.Color FormGrayListView => Util.ColorFromHex("#909090");

    /// <summary>
    /// Default buttons pair a #64a70b fill in both BG entries with a #fdcc05 stroke and #ffffff
    /// text.
    /// </summary>
    public static Android.Graphics.Color ButtonBG => Util.ColorFromHex("#64a70b");
    public static Android.Graphics.Color ButtonBG2 => Util.ColorFromHex("#64a70b");
    public static Android.Graphics.Color ButtonStroke => Util.ColorFromHex("#fdcc05");
    public static Android.Graphics.Color ButtonText => Util.ColorFromHex("#ffffff");
    /// <summary>
    /// The select state changes the fill to #eb4c42 and the stroke to #bc0000, while the text stays
    /// #ffffff.
    /// </summary>
    public static Android.Graphics.Color ButtonSelectBG => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color ButtonSelectBG2 => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color ButtonSelectText => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ButtonSelectStroke => Util.ColorFromHex("#bc0000");
    /// <summary>
    /// The disabled fill is #4064a70b, which is the ButtonBG digits after a 40 pair, with #ffffff
    /// text.
    /// </summary>
    public static Android.Graphics.Color ButtonDisableBG => Util.ColorFromHex("#4064a70b");
    public static Android.Graphics.Color ButtonDisableBG2 => Util.ColorFromHex("#4064a70b");
    public static Android.Graphics.Color ButtonDisableText => Util.ColorFromHex("#ffffff");
    /// <summary>
    /// Title buttons repeat the ButtonBG and ButtonSelect values except for the normal stroke,
    /// which is #f9b314 rather than ButtonStroke's #fdcc05.
    /// </summary>
    public static Android.Graphics.Color ButtonOnTitleBG => Util.ColorFromHex("#64a70b");
    public static Android.Graphics.Color ButtonOnTitleBG2 => Util.ColorFromHex("#64a70b");
    public static Android.Graphics.Color ButtonOnTitleText => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ButtonOnTitleStroke => Util.ColorFromHex("#f9b314");
    public static Android.Graphics.Color ButtonOnTitleSelectBG => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color ButtonOnTitleSelectBG2 => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color ButtonOnTitleSelectText => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ButtonOnTitleSelectStroke => Util.ColorFromHex("#bc0000");
    /// <summary>
    /// The switcher swaps its two colors between states: normal draws #eb4c42 text on #ffffff, and
    /// selected draws #ffffff text on #eb4c42.
    /// </summary>
    public static Android.Graphics.Color ButtonSwitcherSelectBG => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color ButtonSwitcherSelectText => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ButtonSwitcherBG => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color ButtonSwitcherStroke => Util.ColorFromHex("#00fdcc05");
    public static Android.Graphics.Color ButtonSwitcherText => Util.ColorFromHex("#eb4c42");
    /// <summary>
    /// FloatingButtonBG shares #00bc0000 with DiscountListView and both promocode entries;
    /// FloatingButtonText shares #00ffffff with BonusListView and the selected order-type item
    /// text.
    /// </summary>
    public static Android.Graphics.Color FloatingButtonBG => Util.ColorFromHex("#00bc0000");
    public static Android.Graphics.Color FloatingButtonText => Util.ColorFromHex("#00ffffff");

    public static Android.Graphics.Color WarningText => Util.ColorFromHex("#eb4c42");

    public static Android.Graphics.Color Bonus => Util.ColorFromHex("#64a70b");
    public static Android.Graphics.Color BonusListView => Util.ColorFromHex("#00ffffff");

    /// <summary>
    /// Discount reads #eb4c42 like WarningText, while its list view and promocode variants use the
    /// eight-digit #00bc0000.
    /// </summary>
    public static Android.Graphics.Color Discount => Util.ColorFromHex("#eb4c42");
    public static Android.Graphics.Color DiscountListView => Util.ColorFromHex("#00bc0000");
    public static Android.Graphics.Color DiscountByPromocode => Util.ColorFromHex("#00bc0000");
    public static Android.Graphics.Color DiscountByPromocodeListView => Util.ColorFromHex("#00bc0000");
    public static Android.Graphics.Color Card => Util.ColorFromHex("#2196F3");

    /// <summary>
    /// Link reuses #64a70b; both select entries carry the digits 0277bd, after an 80 pair and a 00
    /// pair respectively.
    /// </summary>
    public static Android.Graphics.Color Link => Util.ColorFromHex("#64a70b");
    public static Android.Graphics.Color LinkSelect => Util.ColorFromHex("#800277bd");
    public static Android.Graphics.Color LinkSelectBG => Util.ColorFromHex("#000277bd");

    public static Android.Graphics.Color LinkDisableText => Util.ColorFromHex("#808080");

    public static Android.Graphics.Color PopupBG => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color PopupBG2 => Util.ColorFromHex("#ffffff");

    public static Android.Graphics.Color ProductPhotoEmptyBG => Util.ColorFromHex("#ecf0eb");

    public static Android.Graphics.Color DescriptionOnCardText => Util.ColorFromHex("#7c7e7f");

    public static Android.Graphics.Color PhotoFullscreenBG => Util.ColorFromHex("#000000");

    /// <summary>
    /// Edit and search fields share #ffffff backgrounds but keep separate hint colors: #cccccc and
    /// the eight-digit #8082736d.
    /// </summary>
    public static Android.Graphics.Color EditBG => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color EditHint => Util.ColorFromHex("#cccccc");
    public static Android.Graphics.Color EditStroke => Util.ColorFromHex("#f7f7f7");
    public static Android.Graphics.Color SearchBG => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color SearchBG2 => Util.ColorFromHex("#ffffff");
    public static Android.Graphics.Color SearchText => Util.ColorFromHex("#363636");

    public static Android.Graphics.Color SearchHint => Util.ColorFromHex("#8082736d");
    public static Android.Graphics.Color SearchStroke => Util.ColorFromHex("#c4ffffff");
    public static Android.Graphics.Color FieldCaptionBG => Util.ColorFromHex("#00f5f5f6");
    public static Android.Graphics.Color FieldCaptionText => Util.ColorFromHex("#a1a1a1");

    /// <summary>
    /// Each order state has its own six-digit value; NotSent's #f44336 equals
    /// TerminalStatusNotAvailable's #F44336 apart from letter case, and Cooked's #2196f3 likewise
    /// matches Card.
    /// </summary>
    public static Android.Graphics.Color OrderStatusNotSent => Util.ColorFromHex("#f44336");
    public static Android.Graphics.Color OrderStatusNew => Util.ColorFromHex("#4caf50");
    public static Android.Graphics.Color OrderStatusCook => Util.ColorFromHex("#fb8c00");
    public static Android.Graphics.Color OrderStatusCooked => Util.ColorFromHex("#2196f3");
    public static Android.Graphics.Color OrderStatusTransfered => Util.ColorFromHex("#673ab7");
    public static Android.Graphics.Color OrderStatusClosed => Util.ColorFromHex("#9e9e9e");

    public static Android.Graphics.Color TerminalStatusAvailable => Util.ColorFromHex("#8BC34A");
    public static Android.Graphics.Color TerminalStatusNotAvailable => Util.ColorFromHex("#F44336");
    public static Android.Graphics.Color TerminalStatusUndefined => Util.ColorFromHex("#909090");

    public static Android.Graphics.Color IsSelfServiceTag => Util.ColorFromHex("#bc0000");
    public static Android.Graphics.Color IsSelfServiceTagText => Util.ColorFromHex("#ffffff");

    /// <summary>
    /// Every order-type form entry uses a 00 pair: #fdcc05 digits for backgrounds, zeros for text,
    /// and #bc0000 and #ffffff digits for the selected item.
    /// </summary>
    public static Android.Graphics.Color OrderTypeFormBG => Util.ColorFromHex("#00fdcc05");
    public static Android.Graphics.Color OrderTypeFormText => Util.ColorFromHex("#00000000");
    public static Android.Graphics.Color OrderTypeFormItemBG => Util.ColorFromHex("#00fdcc05");
    public static Android.Graphics.Color OrderTypeFormItemText => Util.ColorFromHex("#00000000");
    public static Android.Graphics.Color OrderTypeFormItemSelectBG => Util.ColorFromHex("#00bc0000");
    public static Android.Graphics.Color OrderTypeFormItemSelectText => Util.ColorFromHex("#00ffffff");
    public static Android.Graphics.Color OrderTypeFormItemSelectDescription => Util.ColorFromHex("#00ffffff");

    public static Android.Graphics.Color ToastBG => Util.ColorFromHex("#282c32");
    public static Android.Graphics.Color ToastText => Util.ColorFromHex("#ffffff");

    /// <summary>
    /// Gray and Black duplicate Weight's #909090 and CaptionText's #000000 under general names.
    /// </summary>
    public static Android.Graphics.Color Gray => Util.ColorFromHex("#909090");
    public static Android.Graphics.Color Black => Util.ColorFromHex("#000000");

    /// <summary>
    /// #828282 appears only in these two modifier button backgrounds.
    /// </summary>
    public static Android.Graphics.Color ButtonModifierBG => Util.ColorFromHex("#828282");
    public static Android.Graphics.Color ButtonModifierBG2 => Util.ColorFromHex("#828282");

    /// <summary>
    /// ToastButtonPressedText is #803adaff, which is the ToastButtonText digits after an 80 pair.
    /// </summary>
    public static Android.Graphics.Color ToastButtonText => Util.ColorFromHex("#3adaff");
    public static Android.Graphics.Color ToastButtonPressedText => Util.ColorFromHex("#803adaff");
  }
}
