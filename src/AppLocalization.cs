/*
 * Holds the app's Russian user-facing text, a few locale and phone settings stored as text, and a
 * set of metrics event identifiers, all as public const string fields. The outer AppLocalization
 * struct nests one struct per screen, popup, helper or topic, so a caller reaches a value by a
 * path such as AppLocalization.BasketForm.lblEmptyList. No member holds state or runs code. Every
 * value is a compile-time constant that C# copies into each place that reads it. Strings
 * containing {0}, {1} or {2} are composite format templates whose slots a caller fills. The rest
 * are shown or sent exactly as written.
 */
namespace LanviZa
{
    /// <summary>
    /// Serves only as a container: it declares no fields of its own, only nested structs, so no
    /// instance is ever needed. Because every value below is const, an assembly that reads one
    /// keeps the text it was built with. After a string is edited, every project that references it
    /// must be rebuilt to pick up the new text. The #region blocks only fold the source in an
    /// editor and have no effect on the compiled types.
    /// </summary>
    public struct AppLocalization
    {
        #region AboutForm
        /// <summary>
        /// Text for the about/contacts screen: section headings for contacts, sharing, additional
        /// items and the pick-up location, plus the titles of the card-payment, delivery, bonus,
        /// user-agreement, privacy-policy and offer documents.
        /// </summary>
        public struct AboutForm
        {
            public const string btnMenu = "";
            /// <summary>
            /// Has one slot placed after the word and a space, so the argument should be only the
            /// version text. StartForm.lblVersion holds the same template as a separate constant,
            /// so editing one leaves the other unchanged.
            /// </summary>
            public const string lblVersion = "Версия {0}";
            public const string Detail = "Подробнее...";
            public const string lblContactCaption = "Контакты";
            public const string lblShareApp = "Поделиться приложением";
            public const string lblAdditionalCaption = "Дополнительно";
            public const string lblTerminalCaption = "Где забрать";
            public const string lblCardAgreement = "Информация по оплате банковской картой";
            public const string lblDeliveryInfo = "Условия доставки заказа";
            public const string lblBonusInfo = "Условия бонусной системы";
            public const string lblUserAgreement = "Пользовательское соглашение";
            public const string lblPrivacyPolicy = "Политика конфиденциальности";
            public const string lblContractOffer = "Оферта";
            /// <summary>
            /// Short map-button label for this screen. Common.btnMaps carries a longer wording for
            /// a similar action, and the two are independent constants.
            /// </summary>
            public const string btnMaps = "На карте";
        }
        #endregion
        #region ActionForm
        /// <summary>
        /// Text for the promotion screen: its back-button title, the outcomes of adding a product
        /// to the basket, a link-open error and the validity-period line.
        /// </summary>
        public struct ActionForm
        {
            public const string btnBack = "Акция";
            public const string AddBasketError = "Не удалось добавить товар в корзину";
            /// <summary>
            /// The slot opens the sentence, so the argument is the product's display name, placed
            /// before "добавлен в корзину". ProductForm.IsBasketAdd has the same template as a
            /// separate constant.
            /// </summary>
            public const string AddBasketOk = "{0} добавлен в корзину";
            public const string LinkOpenError = "Не удается открыть ссылку";
            /// <summary>
            /// Nothing follows the slot, so the argument must hold the whole period text, prefixes
            /// included.
            /// </summary>
            public const string lblDate = "Период действия {0}";
        } 
        #endregion
        #region AddressForm
        /// <summary>
        /// Text for creating or editing a delivery address: the titles, the field captions for each
        /// address part, the input hint, the save button and the validation and save-failure
        /// messages.
        /// </summary>
        public struct AddressForm
        {
            /// <summary>
            /// Two titles for the same screen, one for a new address and one for an edited address.
            /// The caller picks which one to show.
            /// </summary>
            public const string btnBackNew = "Новый адрес";
            public const string btnBackEdit = "Изменение адреса";
            public const string lblCityCaption = "Населенный пункт";
            public const string lblCityDetail = "Нажмите для смены населенного пункта";
            public const string lblStreetCaption = "Улица";
            /// <summary>
            /// Shown in place of the street until one is chosen, together with the tap hint on the
            /// next line. StreetIsRequired is the message for the case where none is chosen before
            /// saving.
            /// </summary>
            public const string lblStreet = "Улица не выбрана";
            public const string lblStreetDetail = "Нажмите для выбора улицы";
            public const string lblAddressCaption = "Адрес";
            /// <summary>
            /// Full captions for the address parts. Common holds the matching short forms
            /// (StreetShort, HomeShort, HousingShort and so on) for compact display.
            /// </summary>
            public const string lblHome = "Дом";
            public const string lblHousing = "Корпус";
            public const string lblAppartment = "Кв./Офис";
            public const string lblEntrance = "Подъезд";
            public const string lblFloor = "Этаж";
            public const string lblDoorphone = "Домофон";
            public const string lblCommentCaption = "Дополнительная информация";
            /// <summary>
            /// Ends with three full stops. BasketForm.EditHint and OrderCheckoutForm.eCommHint end
            /// with the single ellipsis character U+2026 instead, so a search for one spelling will
            /// not find the other.
            /// </summary>
            public const string EditHint = "Введите текст...";
            public const string btnSave = "Сохранить";
            /// <summary>
            /// StreetIsRequired and HomeIsRequired are the two field-level validation messages
            /// here. AddressSaveError covers a failed save, not a validation failure.
            /// </summary>
            public const string StreetIsRequired = "Необходимо выбрать улицу";
            public const string HomeIsRequired = "Необходимо ввести № дома";
            public const string AddressSaveError = "Не удалось сохранить адрес";
        } 
        #endregion
        #region AddressListForm
        /// <summary>
        /// Text for the address list: the back title, three rb labels for the list, new-address and
        /// map views, the select button, location and geocoding messages, and the empty-list text.
        /// </summary>
        public struct AddressListForm
        {
            public const string btnBack = "Адреса";
            public const string rbList = "Список";
            public const string rbNew = "Новый";
            public const string rbMaps = "Карта";
            public const string btnSelect = "Выбрать";
            /// <summary>
            /// Asks the user to turn on location detection so their own coordinates can be found.
            /// TerminalListForm.lblLocationSettings is a different sentence for the terminal list,
            /// paired there with a button label.
            /// </summary>
            public const string lblLocationSettings = "Для определения своих координат, необходимо включить определение местоположения";
            /// <summary>
            /// Two failure texts, one for an address that was not recognised and one for a
            /// settlement that was not determined. Both ask for manual entry.
            /// Geocoding.GeoCodingError repeats the first text as an independent constant.
            /// </summary>
            public const string GeoCodingError = "Мы не смогли распознать ваш адрес. Пожалуйста введите адрес вручную";
            public const string GeoCodingCityError = "Мы не смогли определить ваш населенный пункт. Пожалуйста введите адрес вручную";
            public const string lblAddressCaption = "Адрес доставки";
            public const string lblEmptyList = "Список адресов пуст";
        } 
        #endregion
        #region BankCardForm
        /// <summary>
        /// Text for the saved bank cards screen: titles, the add button, questions about removal
        /// and the default card, the word used before a card, and the success and empty-list texts.
        /// </summary>
        public struct BankCardForm
        {
            public const string btnBack = "Мои карты";
            public const string lblTitle = "Привязка карты";
            public const string btnAddCard = "Добавить карту";
            /// <summary>
            /// One slot for the amount that is debited and later returned. Nothing follows the slot
            /// inside the sentence, so any currency sign must be part of the argument; for example,
            /// "1 ₽" gives "...в размере 1 ₽. Мы автоматически...".
            /// </summary>
            public const string RefundMinSum = "Со счёта будет списана сумма в размере {0}. Мы автоматически вернём списанную сумму после привязки карты.";
            /// <summary>
            /// Both texts are yes/no questions. Common.btnYes and Common.btnNo hold the matching
            /// answer captions.
            /// </summary>
            public const string RemoveCardQuestion = "Вы уверены что хотите удалить карту?";
            public const string SetDefaultCardQuestion = "Выбрать карту по умолчанию?";
            /// <summary>
            /// A bare word with no trailing space or separator, so any spacing before a card number
            /// has to be added where the two are joined.
            /// </summary>
            public const string Prefix = "Карта";
            public const string AddCardSuccess = "Карта успешно добавлена";
            public const string lblEmptyList = "Список карт пуст";
        } 
        #endregion
        #region BankHelper
        /// <summary>
        /// Payment-flow text: progress lines for each stage (init, cancel, processing, complete),
        /// decline and error reasons, two payment-identifier templates, and refund messages
        /// including a push title and body pair.
        /// </summary>
        public struct BankHelper
        {
            public const string lblDescription = "Подождите, обрабатываем платежа...";
            public const string lblDescriptionInit = "Инициализируем платеж...";
            public const string lblDescriptionCancel = "Отменяем платеж...";
            public const string lblDescriptionProcessing = "Обрабатываем платеж...";
            public const string lblDescriptionComplete = "Завершаем платеж...";
            /// <summary>
            /// Multi-line texts built with \n, where \n\n leaves a blank line. The escaped quotes
            /// name the cancel button as "Отмена", which is the text of Common.btnCancel. If that
            /// caption changes, these two sentences must be edited to match it.
            /// </summary>
            public const string lblDescriptionCompleteSbp = "Обрабатываем платеж.\nЕсли перевод СБП завершен, заказ будет отправлен автоматически.\n\nЕсли вы хотите выбрать другой способ оплаты, нажмите кнопку \"Отмена\".";
			public const string lblDescriptionCompletePayme = "Обрабатываем платеж.\nЕсли перевод PayMe завершен, заказ будет отправлен автоматически.\n\nЕсли вы хотите выбрать другой способ оплаты, нажмите кнопку \"Отмена\".";
			/// <summary>
			/// Same text as OrderSendForm.RejectByMCard, but kept as an independent constant.
			/// </summary>
			public const string PaymentIsnt = "Платеж банковской картой невозможен";
            public const string OrderIikoNumber = "Номер заказа";
            public const string PaymentReject = "Платеж отклонен";
            public const string PaymentError = "Ошибка проведения платежа";
            /// <summary>
            /// Separate user-facing reasons for insufficient funds, an expired card, wrong card
            /// data, a failed 3-D Secure confirmation code, an expired payment window and a blocked
            /// payment. Each one is a fixed text with no slot.
            /// </summary>
            public const string CardNoMoney = "Недостаточно средств на карте";
            public const string CardExpiried = "Истек срок действия карты";
            public const string CardNumberBad = "Проверьте правильность ввода карточных данных";
            public const string ThreedSecureFailed = "Неверный код подтверждения платежа";
            public const string ExpiredOnConfirmation = "Истек срок оплаты";
            public const string FraudSuspected = "Платеж заблокирован";
            /// <summary>
            /// The slot follows the words "Онлайн-платеж" and a space, so the argument is the
            /// payment identifier alone. NotConfirmed wraps the same kind of slot in an upper-case
            /// warning that ends with three exclamation marks.
            /// </summary>
            public const string PayOrderId = "Онлайн-платеж {0}";
            public const string NotConfirmed = "Онлайн-платеж {0} НЕ ПОДТВЕРЖДЕН!!!";
            /// <summary>
            /// RefundSuccess and RefundError describe the two refund outcomes. The second tells the
            /// user to contact an operator rather than promising an automatic return.
            /// </summary>
            public const string RefundSuccess = "Денежные средства будут возвращены на карту";
            public const string RefundError = "Для отмены платежа и возврата денежных средств необходимо связаться с оператором";
            /// <summary>
            /// Title and body meant to be shown together. The body explains that the order could
            /// not be created and that the money will go back to the card.
            /// </summary>
            public const string RefundSuccessPushTitle = "Возврат денежных средств";
            public const string RefundSuccessPushDesc = "Нам не удалось создать заказ. Денежные средства будут возвращены на карту.";
        } 
        #endregion
        #region BarCode
        /// <summary>
        /// Text for the bonus-card code screen: the title, the instruction shown when the code is
        /// ready, the failure text, the refresh button and the expiry caption.
        /// </summary>
        public struct BarCode
        {
            public const string btnMenu = "Бонусная карта";
            public const string lblDescriptionOk = "Поднесите код к сканеру";
            /// <summary>
            /// Quotes the refresh button in upper case as "ОБНОВИТЬ", while btnRepeat holds
            /// "Обновить". If the button caption is reworded, the quoted word must be updated by
            /// hand.
            /// </summary>
            public const string lblDescriptionFail = "Не удалось сформировать код. Нажмите кнопку \"ОБНОВИТЬ\"";
            public const string btnRepeat = "Обновить";
            /// <summary>
            /// Has no slot, so the expiry value has to be appended after it, with its own leading
            /// space.
            /// </summary>
            public const string ExpiresTo = "Действует до";
        } 
        #endregion
        #region BasketForm
        /// <summary>
        /// Text for the basket: the title, promo-code input and results, the order button, footer
        /// totals, bonus actions, availability notes, list headings and the clear-basket and
        /// order-type messages.
        /// </summary>
        public struct BasketForm
        {
            public const string btnBack = "Корзина";
            public const string btnPromoCode = "Промокод";
            /// <summary>
            /// Uses the single ellipsis character U+2026, unlike AddressForm.EditHint, which ends
            /// in three full stops.
            /// </summary>
            public const string EditHint = "Введите текст…";
            public const string PromoCodeNotFound = "Промокод не найден";
            public const string PromoCodeApply = "Применен";
            public const string btnOrder = "Оформить заказ";
            /// <summary>
            /// Footer captions in the order a bill reads: item count, order sum, discount,
            /// promo-code discount, delivery cost and the total to pay. Each one is a caption only,
            /// so the amounts are shown separately.
            /// </summary>
            public const string lblCountFooterTitle = "Всего позиций";
            public const string lblSumFooterTitle = "Сумма заказа";
            public const string lblDiscountFooterTitle = "Скидка";
            public const string lblDiscountByPromoCodeFooterTitle = "Промокод";
            public const string lblSumDeliveryFooterTitle = "Стоимость доставки";
            public const string lblPayFooterTitle = "Итого к оплате";
            public const string lblBonusReg = "Проверить бонусы";
            public const string lblBonusRefresh = "Обновить";
            /// <summary>
            /// Three availability texts that differ only in scope: the current establishment, the
            /// current city or the current region.
            /// </summary>
            public const string lblIsSaleByTerminalPart = "Блюдо недоступно для заказа в текущем заведении";
            public const string lblIsSaleByTerminalCity = "Блюдо недоступно для заказа в текущем городе";
            public const string lblIsSaleByTerminalRegion = "Блюдо недоступно для заказа в текущем регионе";
            public const string lblNameBonusUpdate = "Скидки и бонусы";
            public const string lblNameBonusComplete = "Можно оплатить";
            public const string lblEmptyList = "Корзина пуста";
            /// <summary>
            /// Captions for two extra sections of the basket list: recommended products, and a gift
            /// the user can add.
            /// </summary>
            public const string lblUpSaleCategory = "Рекомендуем";
            public const string lblFreeProductCategory = "Добавь подарок в корзину";
            public const string PopupMenuRemoveAll = "Очистить корзину";
            /// <summary>
            /// OrderTypeUnionFail says that items for different order types cannot be ordered
            /// together. ProductByOrderTypeUnavailable is the short heading for such items.
            /// </summary>
            public const string OrderTypeUnionFail = "Совместный заказ позиций для разных типов заказа недоступен";
            public const string ProductByOrderTypeUnavailable = "Недоступны к заказу";
        } 
        #endregion
        #region BonusInfoForm
        /// <summary>
        /// Text for the bonus screen: two rb tab labels, the transaction list captions, labels for
        /// each kind of balance operation and the rank description.
        /// </summary>
        public struct BonusInfoForm
        {
            public const string lblTitle = "Бонусы";
            public const string rbTransaction = "Операции";
            /// <summary>
            /// Ends with "за" and has no slot, so the period text has to be appended after it, with
            /// a leading space.
            /// </summary>
            public const string lblTransactionPeriodTitle = "Операции за";
            public const string lblEmptyTransactionList = "Список операций пуст";
            /// <summary>
            /// Column captions for credited and debited amounts in the transaction list.
            /// </summary>
            public const string lblTransactionHeaderSumInc = "Начислено";
            public const string lblTransactionHeaderSumDec = "Списано";
            /// <summary>
            /// Labels for balance operations. Most come as a credit/debit pair or a cancel
            /// counterpart. The three "Сгорание" labels describe expiry of a top-up.
            /// </summary>
            public const string RefillWalletInc = "Пополнение счёта";
            public const string RefillWalletDec = "Списание со счёта";
            public const string ResetRefillWallet = "Сгорание пополнения счёта";
            public const string PayFromWallet = "Оплата заказа со счёта";
            public const string CancelPayFromWallet = "Отмена оплаты заказа со счёта";
            public const string RefillWalletFromOrder = "Пополнение счёта из заказа";
            public const string CancelRefillWalletFromOrder = "Отмена пополнения баланса из заказа";
            public const string AutomaticRefillWalletInc = "Автоматическое пополнение счёта";
            public const string AutomaticRefillWalletDec = "Автоматическое списание со счёта";
            public const string ResetAutomaticRefillWallet = "Сгорание периодического пополнения счёта";
            public const string AbortOrder = "Отмена заказа";
            public const string ChangeGuestCategory = "Изменение категории";
            public const string Order = "Заказ";
            public const string rbBonusInfo = "Информация";
            public const string lblRankDescription = "Процент бонусов, который Вы получаете с каждого заказа";
        } 
        #endregion
        #region BookTableForm
        /// <summary>
        /// Text for table booking: the title, place/name/phone/time/party-size/table/comment
        /// captions, the book button, validation messages, the result texts and an email subject.
        /// </summary>
        public struct BookTableForm
        {
            public const string lblTitle = "Забронировать стол";
            public const string lblTerminalCaption = "Где";
            /// <summary>
            /// Shown until a place is chosen, together with the tap hint on the next line.
            /// TerminalIsNull is the matching validation message.
            /// </summary>
            public const string lblTerminalName = "Место не выбрано";
            public const string lblTerminalDetail = "Нажмите для выбора места";
            public const string lblName = "Имя";
            public const string lblPhone = "Телефон";
            public const string lblDateTimeCaption = "Когда";
            /// <summary>
            /// Default wording for the date button. OrderCheckoutForm.btnDate holds the same word
            /// as a separate constant.
            /// </summary>
            public const string btnDate = "Сегодня";
            public const string lblPersonCaption = "Сколько вас";
            public const string lblTableCaption = "№ стола";
            public const string lblCommentCaption = "Комментарий";
            public const string btnBook = "Забронировать";
            /// <summary>
            /// Validation messages for the name, phone, restaurant, time and table number, in that
            /// order. Each one is a full sentence with no slot.
            /// </summary>
            public const string NameIsNull = "Необходимо ввести имя";
            public const string PhoneIsNull = "Необходимо ввести телефон";
            public const string TerminalIsNull = "Необходимо выбрать ресторан";
            public const string TimeErrorLess = "Указано некорректное время";
            public const string TableIsNull = "Необходимо указать № стола";
            /// <summary>
            /// Error and Complete are the two outcomes of a booking request. EmailSubject is a
            /// subject line, not screen text.
            /// </summary>
            public const string Error = "Не удалось забронировать стол. Попробуйте повторить позднее";
            public const string Complete  = "Спасибо! Ваша заявка на бронь стола принята";
			public const string EmailSubject = "Новая бронь стола";
        } 
        #endregion
        #region CheckCreateOrder
        /// <summary>
        /// Texts for the reasons an order check can reject an order. Several names end in a digit,
        /// and those suffixes are part of the names and have no meaning in this file.
        /// </summary>
        public struct CheckCreateOrder
        {
            /// <summary>
            /// One slot for the minimum amount. Nothing follows it, so a currency sign must be part
            /// of the argument; for example, "500 ₽" gives "Минимальная сумма заказа 500 ₽".
            /// </summary>
            public const string RejectMinSum1 = "Минимальная сумма заказа {0}";
            public const string RejectWorkTime2 = "Сейчас мы закрыты. Ждем ваших заказов в рабочее время!";
            public const string RejectByZone3 = "Заказ не может быть доставлен по указанному адресу. Обратите внимание на условия доставки.";
            public const string RejectStopList4 = "";
            /// <summary>
            /// Ends with a colon and a space, so the list of unavailable items is appended directly
            /// after it. TerminalListForm.NotAvailableProduct opens with the same text but uses a
            /// {0} slot instead.
            /// </summary>
            public const string RejectStopList = "Приносим свои извинения!\nНекоторые позиции (добавки) недоступны в данном кафе: ";
            public const string RejectPriceList5 = "";
            /// <summary>
            /// The delivery and self-service variants currently share identical text under two
            /// names. Each can be reworded on its own.
            /// </summary>
            public const string RejectWorkBreakDelivery = "Приносим свои извинения!\nКафе закрыто на технический перерыв.";
            public const string RejectWorkBreakSelfService = "Приносим свои извинения!\nКафе закрыто на технический перерыв.";
            public const string RejectAddress = "Доставка по данному адресу не осуществляется";
            /// <summary>
            /// Generic fallback text with no detail about the cause.
            /// </summary>
            public const string RejectBase = "Что-то пошло не так";
        } 
        #endregion
        #region LoyCheckin
        /// <summary>
        /// Messages for opening an order by a code: a default failure, a wrong code, several
        /// matching orders, a server error, a lock that needs staff help, a timeout and an order
        /// that is already closed. The region around it is named differently from the struct, which
        /// has no effect on the code.
        /// </summary>
        public struct Checkin
        {
            public const string ErrorDefault = "Не удается получить доступ к заказу";
            public const string CannotFindOrderByCode = "Неверный код. Попробуйте ещё раз";
            public const string AmbiguousOrderByCode = "Найдено несколько заказов";
            public const string ExceptionWhileCallingToPos = "Ошибка POS-сервера";
            public const string CannotGetLockForOrder = "Обратитесь за помощью к сотруднику заведения";
            public const string IikoFrontTimeout = "Таймаут кассы";
            public const string InvalidOrderStatusForCheckin = "Заказ закрыт";
        } 
        #endregion
        #region Common
        /// <summary>
        /// Shared values: locale and currency codes, numeric settings held as text, phone format
        /// settings, unit and address abbreviations, common button captions, open-action captions
        /// with their errors, weekday abbreviations, period prefixes, gender labels and store
        /// names.
        /// </summary>
        public struct Common
        {
            /// <summary>
            /// LocaleCode is a two-letter code. CurrencyCode "RUB" is the ISO 4217 code for the
            /// Russian rouble. CurrencyStr and CurrencyShortStr hold the ₽ symbol for display.
            /// </summary>
            public const string LocaleCode = "RU";
            public const string CurrencyCode = "RUB";
            /// <summary>
            /// A number kept as text, so it must be parsed before any arithmetic; for example,
            /// decimal.Parse gives 1.
            /// </summary>
            public const string MinSumTransaction = "1";
            public const string DateFormat = "m/d/Y";
            /// <summary>
            /// The example is "+7" followed by ten asterisks, which is 12 characters. That matches
            /// PhoneMinLength and PhoneDefaultLength ("12"), while PhoneMaxLength allows 16. All
            /// three lengths are strings and need int.Parse before they can be compared with a
            /// length.
            /// </summary>
            public const string PhonePrefix = "+7";
            public const string PhoneExample = "+7**********";
            public const string PhonePrefixDefault = "+7";
            public const string PhoneMinLength = "12";
            public const string PhoneDefaultLength = "12";
            public const string PhoneMaxLength = "16";
            /// <summary>
            /// Short unit words with no leading space or trailing dot. Spacing between a number and
            /// its unit has to be added where they are joined.
            /// </summary>
            public const string CountShortStr = "шт";
            public const string GrammShortStr = "г";
            public const string KilogrammShortStr = "кг";
            public const string MilliliterShortStr = "мл";
            public const string LiterShortStr = "л";
            public const string MinuteShortStr = "мин";
            public const string HourShortStr = "ч";
            /// <summary>
            /// Name kept as written. The value is the short word for month.
            /// </summary>
            public const string MonthSortStr = "мес";
            public const string CurrencyStr = "₽";
            public const string CurrencyShortStr = "₽";
            /// <summary>
            /// Another number held as text, and int.Parse gives 100. Nothing in this file shows how
            /// it is used.
            /// </summary>
            public const string BonusRoundSumUnit = "100";
            public const string Number = "№";
            /// <summary>
            /// Common captions for dialog answers and actions. Several screens also keep their own
            /// copies of some of them, such as PopupChangeName.btnCancel.
            /// </summary>
            public const string btnYes = "Да";
            public const string btnNo = "Нет";
            public const string btnOk = "OK";
            public const string btnCall = "Позвонить";
            public const string btnNotNow = "Не сейчас";
            public const string btnCancel = "Отмена";
            /// <summary>
            /// Four action/error pairs, for the map, a phone call, email and a web link. Each
            /// action caption has a matching text for when opening fails.
            /// </summary>
            public const string btnMaps = "Открыть место на карте";
            public const string MapsOpenError = "Не удается отобразить место на карте";
            public const string btnPhone = "Осуществить вызов";
            public const string PhoneOpenError = "Не удается вызвать номер";
            public const string btnEmail = "Написать письмо";
            public const string EmailOpenError = "Не удается отправить письмо";
            public const string btnWww = "Открыть ссылку";
            public const string WwwOpenError = "Не удается открыть ссылку";
            public const string IsOffline = "Отсутствует подключение";
            public const string ServerError = "Произошла ошибка на сервере";
            /// <summary>
            /// Seven weekday abbreviations from Monday to Sunday, as separate constants with no
            /// order. .NET's DayOfWeek numbers Sunday as 0, so code that picks one of these by day
            /// index must map the days explicitly.
            /// </summary>
            public const string MondayShort = "Пн";
            public const string TuesdayShort = "Вт";
            public const string WednesdayShort = "Ср";
            public const string ThursdayShort = "Чт";
            public const string FridayShort = "Пт";
            public const string SaturdayShort = "Сб";
            public const string SundayShort = "Вс";
            /// <summary>
            /// Short address-part words with no dots or spaces. They pair with the full captions in
            /// AddressForm, and any punctuation is added where an address line is built.
            /// </summary>
            public const string StreetShort = "ул";
            public const string HomeShort = "д";
            public const string HousingShort = "кор";
            public const string AppartmentShort = "кв";
            public const string EntranceShort = "под";
            public const string FloorShort = "эт";
            public const string DoorphoneShort = "домоф";
            public const string AdditionalShort = "доп";
            /// <summary>
            /// Short prefixes for a period start ("с"), a period end ("по") and a starting price
            /// ("от").
            /// </summary>
            public const string PeriodFromPrefix = "с";
            public const string PeriodToPrefix = "по";
            public const string PeriodFromCurrencyPrefix = "от";
            /// <summary>
            /// Three gender labels, including one for a value that is not set.
            /// </summary>
            public const string SexNotSpecified = "Не определен";
            public const string SexMale = "Мужской";
            public const string SexWomen = "Женский";
            public const string NotificationChannel = "Уведомления";
            /// <summary>
            /// Store names, kept as proper names and not translated.
            /// </summary>
            public const string AppStore = "App Store";
            public const string GooglePlay = "Google Play";
            public const string Waiting = "Ожидайте";
        }
        #endregion
        #region Config
        /// <summary>
        /// Default text for a temporarily closed app. Going by its name, it is the fallback when no
        /// other lock text is available.
        /// </summary>
        public struct Config 
        {
            public const string LockAppTextDefault = "Приложение временно закрыто на технические работы. Приносим свои извинения за причиненные неудобства.";
        }
        #endregion
        #region ConfigExternal
        public struct ConfigExternal
        {
            /// <summary>
            /// The two not-confirmed messages are identical under different names. The "10 минут"
            /// in them is literal text, not a slot, so changing the interval means editing each
            /// string.
            /// </summary>
            public const string CreateOrderResultNotConfirmedMessagePhone = "Ваш заказ принят!\nПроверьте статус заказа через 10 минут";
            public const string CreateOrderResultNotConfirmedMessage = "Ваш заказ принят!\nПроверьте статус заказа через 10 минут";
            /// <summary>
            /// The {Time} token is a name, not a numeric index. string.Format would throw a
            /// FormatException on it, so it has to be filled by a text replacement of "{Time}".
            /// </summary>
            public const string CreateOrderResultConfirmedMessage = "Ваш заказ принят!\nОжидайте курьера в течение {Time}";
            public const string CreateOrderResultSelfServiceConfirmedMessage = "Ваш заказ принят!";
            /// <summary>
            /// Same text as StartForm.UpdateNotification, but kept as a separate constant.
            /// </summary>
            public const string UpdateNotification = "Ваша версия устарела,\nтребуется обновление приложения";

        }
        #endregion
        #region ContactListForm
        /// <summary>
        /// Title and empty-list text for the contacts list.
        /// </summary>
        public struct ContactListForm
        {
            public const string btnMenu = "Контакты";
            public const string lblEmptyList = "Список контактов пуст";
        } 
        #endregion
        #region CreateOrder
        /// <summary>
        /// The two texts match EmailHelper.SubjectOrderNew and SubjectOrderError word for word, yet
        /// each struct owns its own constant.
        /// </summary>
        public struct CreateOrder
        {
            public const string NewOrderSuccess = "Новый заказ доставки";
            public const string NewOrderFail = "Не удалось создать заказ";
        } 
        #endregion
        #region EmailHelper
        public struct EmailHelper
        {
            public const string SubjectOrderNew = "Новый заказ доставки";
            public const string SubjectOrderError = "Не удалось создать заказ";
        } 
        #endregion
        #region Geocoding
        /// <summary>
        /// Repeats AddressListForm.GeoCodingError as an independent constant.
        /// </summary>
        public struct Geocoding
        {
            public const string GeoCodingError = "Мы не смогли распознать ваш адрес. Пожалуйста введите адрес вручную";
        } 
        #endregion
        #region GroupListForm
        /// <summary>
        /// Text for the menu screen: its back title, the promotions caption, order-status refresh
        /// results, the exit hint, basket-clearing confirmations and the restaurant-list captions.
        /// </summary>
        public struct GroupListForm
        {
            public const string btnBack = "Меню";
            public const string ActionListCaption = "Акции";
            public const string StatusAllUpdateComplete = "Обновление статусов завершено";
            public const string StatusUpdateError = "Не удалось обновить статус заказа";
            /// <summary>
            /// The slot is the order identifier; for example, "123" gives "Статус заказа 123
            /// обновлен". The "не изменился" variant uses the same slot.
            /// </summary>
            public const string StatusUpdateIsChange = "Статус заказа {0} обновлен";
            public const string StatusUpdateIsntChange = "Статус заказа {0} не изменился";
            public const string ExitMessage = "Нажмите ещё раз для выхода";
            /// <summary>
            /// Yes/no questions, both warning that the basket will be cleared. The first is for a
            /// change of establishment, the second for a change of order type or address.
            /// </summary>
            public const string ClearBasketAfterChangeDepartment = "При смене заведения корзина будет очищена. Вы хотите продолжить?";
            public const string ClearBasketAfterChangeOrderType = "При смене типа заказа или изменении адреса корзина будет очищена. Вы хотите продолжить?";
            public const string lblDepartmentTitle = "Рестораны";
            /// <summary>
            /// The arrow character is part of the caption itself.
            /// </summary>
            public const string btnDepartment = "все >";
            /// <summary>
            /// Two short notes for a restaurant that cannot be chosen, one because of the selected
            /// address and one because of the selected point.
            /// </summary>
            public const string departmentUnavailableByAddress = "Недоступно для выбранного адреса";
            public const string departmentUnavailableByDeliveryTerminal = "Недоступно для выбранной точки";
        } 
        #endregion
        #region HistoryForm
        /// <summary>
        /// Text for a single order's card: section captions, two custom check captions, action
        /// buttons, repeat-order outcomes, order-type words, load and courier-tracking errors,
        /// local status names and fallback words.
        /// </summary>
        public struct HistoryForm
        {
            public const string btnBack = "Заказ";
            public const string lblStatusCaption = "Статус";
            public const string lblDeliveryTypeCaption = "Вид доставки";
            public const string lblHowTimesCaption = "Регулярность";
            /// <summary>
            /// Go by the text: lblOrderCountCaption reads as a duration in weeks, and
            /// lblDurationCaption reads as a number of days.
            /// </summary>
            public const string lblOrderCountCaption = "Длител. (недель)";
            public const string lblDurationCaption = "Количество дней";
            /// <summary>
            /// Same two texts as OrderCheckoutForm.lblCustomCheckFirst and lblCustomCheckSecond,
            /// but kept as separate constants.
            /// </summary>
            public const string lblCustomCheckFirst = "BrareVia мне порекомендовал друг";
            public const string lblCustomCheckSecond = "Мне нужен комплект столовых приборов";
            public const string lblPayCaption = "Способ оплаты";
            public const string lblDeliverySumCaption = "Сумма доставки";
            public const string lblSumCaption = "Итого";
            public const string lblSumWithDiscountCaption = "Итого (со скидкой)";
            public const string lblRecipientCaption = "Получатель";
            public const string lblCommCaption = "Комментарий";
            public const string lblOrderCaption = "Блюда в заказе";
            /// <summary>
            /// Action captions for the order card: tracking the courier, calling, repeating the
            /// order and leaving a review.
            /// </summary>
            public const string btnLocationCourier = "Отследить курьера";
            public const string btnCall = "Позвонить";
            public const string btnRepeat = "Повторить";
            public const string btnOpinion = "Оставить отзыв";
            /// <summary>
            /// Three repeat-order outcomes: the order cannot be copied at all, it was copied
            /// without some items, or none of its items are available.
            /// </summary>
            public const string RepeatOrderException = "Заказ не может быть продублирован";
            public const string RepeatOrderItemError = "Заказ изменен, некоторые позиции на данный момент недоступны для заказа";
            public const string RepeatOrderError = "Данный заказ не может быть продублирован. Ни один из товаров недоступен для заказа";
            public const string NoNumber = "Без номера";
            public const string SelfService = "С собой";
            public const string Delivery = "Доставка";
            public const string OrderLoadError = "Информация о заказе недоступна";
            public const string CourierLocationError = "Не удается отследить курьера. Попробуйте повторить позднее";
            /// <summary>
            /// Twelve status labels, from not sent through to processing. The struct only holds the
            /// words, so which status value leads to which label is decided by the code that shows
            /// them.
            /// </summary>
            public const string LocalStatusNotSent = "Не отправлен";
            public const string LocalStatusNew = "Новый";
            public const string LocalStatusWait = "Ждет отправки";
            public const string LocalStatusOnWay = "В пути";
            public const string LocalStatusOnReady = "Готов к выдаче";
            public const string LocalStatusInProgress = "Готовится";
            public const string LocalStatusClose = "Закрыт";
            public const string LocalStatusCancel = "Отменен";
            public const string LocalStatusDelivery = "Доставлен";
            public const string LocalStatusReady = "Выполнен";
            public const string LocalStatusUnconfirm = "Не подтвержден";
            public const string LocalStatusProcessing = "В обработке";
            public const string NewOrder = "Новый заказ";
            /// <summary>
            /// Undefined is a feminine fallback word. Bonus is the caption for bonuses.
            /// </summary>
            public const string Undefined = "Не определена";
            public const string Bonus = "Бонусы";
        } 
        #endregion
        #region HistoryListForm
        /// <summary>
        /// Text for the order history list: the title, the empty text, a new-order caption, a
        /// removal error, program-expiry texts and a repeat button.
        /// </summary>
        public struct HistoryListForm
        {
            public const string btnBack = "Мои заказы";
            public const string lblEmptyList = "Список заказов пуст";
            public const string NewOrder = "Новый заказ";
            /// <summary>
            /// Explains that an order cannot be removed while synchronisation is running.
            /// </summary>
            public const string RemoveError = "Нельзя удалить заказ пока выполняется синхронизация";
            /// <summary>
            /// The slot comes before "дн.", so the argument is a plain number; for example, 3 gives
            /// "До завершения программы осталось 3 дн.".
            /// </summary>
            public const string OrderExpiredDayDesc = "До завершения программы осталось {0} дн.";
            public const string OrderExpiredDesc = "Программа завершена";
            public const string btnRepeat = "Повторить";
        } 
        #endregion
        #region LoylityForm
        /// <summary>
        /// Name kept as written. Holds text for a data-download prompt: a button, a description
        /// with two slots, and a confirmation title and message.
        /// </summary>
        public struct LoylityForm
        {
            public const string btnDownload = "Загрузить";
            /// <summary>
            /// Both slots sit inside escaped quotes. If the first is filled with btnDownload, the
            /// sentence names the "Загрузить" button. The second slot takes the name of the data
            /// set, and \n puts it on its own line.
            /// </summary>
            public const string lblDescription = "Для продолжения нажмите кнопку \"{0}\", мы загрузим все необходимые данные\n\"{1}\"";
            public const string downloadTitle = "Загрузка";
            /// <summary>
            /// The size "~10Mb" is literal text, not a slot. StartForm.DownloadNotification has the
            /// same literal figure in a separate constant.
            /// </summary>
            public const string downloadMessage = "Сейчас будут загружены данные \"{0}\" (~10Mb).\nВы согласны?";
        } 
        #endregion
        #region ManagerNotification
        /// <summary>
        /// Going by their text, these are messages for staff rather than guests, about support and
        /// about the delivery-address calculation being unavailable.
        /// </summary>
        public struct ManagerNotification
        {
            public const string SupportRequired = "Вам необходимо обратиться в вашу службу технической поддержки IIKO";
            public const string AllProductProhibitedToSale = "iiko. Нет продуктов доступных на всех точках, расчет адреса доставки недоступен";
        } 
        #endregion
        #region MenuForm
        /// <summary>
        /// Text for the profile menu. Most entries come as a title with a matching Description
        /// line, such as lblHistory with lblHistoryDescription.
        /// </summary>
        public struct MenuForm
        {
            public const string lblTitle = "Профиль";
            public const string lblRankCaption = "Статус";
            public const string lblBonusRefresh = "Обновить";
            public const string lblReferral = "Пригласить друга";
            public const string lblReferralDescription = "Делитесь реферальным кодом со своими друзьями";
            public const string lblHistory = "Мои заказы";
            public const string lblHistoryDescription = "Информация и статус заказов, оформленных ранее";
            public const string lblBankCard = "Мои карты";
            public const string lblBankCardDescription = "Сохраненные банковские карты";
            public const string lblMessage = "Уведомления";
            public const string lblMessageDescription = "Новости, акции, информация об изменении статуса заказов в виде push-уведомлений";
            public const string lblBarCode = "Бонусная карта";
            public const string lblBarCodeDescription = "Ваша бонусная карта. Для использования бонусной карты покажите код на кассе";
            public const string lblBookTable = "Забронировать стол";
            public const string lblBookTableDescription = "Бесплатный и быстрый способ зарезервировать стол в нашем заведении";
            public const string lblFreeProduct = "Мои подарки";
            public const string lblFreeProductDescription = "Информация о подарочных блюдах, которые доступны для заказа";
            public const string lblNews = "Новости";
            public const string lblNewsDescription = "Новости и акции";
            public const string lblReviewList = "Отзывы";
            public const string lblReviewListDescription = "Отзывы о нашей работе";
            public const string lblSupport = "Связаться с нами";
            public const string lblSupportDescription = "Нажмите, чтобы связаться с нашей поддержкой";
            public const string lblFeedback = "Оставить отзыв";
            public const string lblFeedbackDescription = "Оставьте свой отзыв о нашей работе";
            public const string lblExternalUrl = "Внешняя ссылка";
            public const string lblExternalUrlDescription = "Дополнительная информация по ссылке";
            /// <summary>
            /// Failure text for generating a referral code. It has no slot.
            /// </summary>
            public const string ReferralCodeGenError = "Не удалось сгенерировать реферальный код. Попробуйте повторить позже";
        } 
        #endregion
        #region MessageListForm
        /// <summary>
        /// Text for the notifications list: titles, the news and message tabs, the open button,
        /// copy action and result, and the order-status title.
        /// </summary>
        public struct MessageListForm
        {
            public const string btnBack = "Уведомления";
            public const string lblEmptyList = "Список пуст";
            public const string btnNews = "Новости";
            public const string btnNotification = "Сообщения";
            public const string btnOk = "Перейти";
            /// <summary>
            /// Copy is the action caption and Copied is the confirmation shown after the action.
            /// </summary>
            public const string Copy = "Скопировать текст";
            public const string Copied = "Скопировано";
            public const string lblOrderTitle = "Изменился статус заказа";
        } 
        #endregion
        #region Metrica
        /// <summary>
        /// Thirteen metrics event identifiers, not display text. All share the dmEvent prefix and
        /// are not meant for translation. Any code that matches events by these exact strings
        /// depends on them staying unchanged.
        /// </summary>
        public struct Metrica
        {
            public const string AppMetricaInitApp = "dmEventInitApp";
            public const string AppMetricaStartApp = "dmEventStartApp";
            public const string AppMetricaLoginUser = "dmEventLoginUser";
            public const string AppMetricaGroupSelect = "dmEventGroupSelect";
            public const string AppMetricaActionSelect = "dmEventActionSelect";
            public const string AppMetricaProductSelect = "dmEventProductSelect";
            public const string AppMetricaAddBasket = "dmEventAddBasket";
            public const string AppMetricaCheckoutOrder = "dmEventCheckoutOrder";
            public const string AppMetricaSendOrderPrepare = "dmEventSendOrderPrepare";
            public const string AppMetricaSendOrder = "dmEventSendOrder";
            public const string AppMetricaPushAlert = "dmEventPushAlert";
            public const string AppMetricaPushEnabled = "dmEventPushEnabled";
            public const string AppMetricaPushDisabled = "dmEventPushDisabled";
        } 
        #endregion
        #region NewsListForm
        /// <summary>
        /// Title and empty-list text for the news list.
        /// </summary>
        public struct NewsListForm
        {
            public const string btnMenu = "Новости";
            public const string lblEmptyList = "Список новостей пуст";
        } 
        #endregion
        #region Nomenclature
        /// <summary>
        /// Ends with a colon and has no slot, so the names of items that cannot be ordered yet are
        /// appended after it.
        /// </summary>
        public struct Nomenclature
        {
            public const string OrderTimeRejectMessage = "Пока нельзя заказать:";
        } 
        #endregion
        #region OpinionForm
        /// <summary>
        /// Text for the review form: the title, rating caption, comment hint, send and close
        /// buttons, four review-type labels, a validation message and photo captions.
        /// </summary>
        public struct OpinionForm
        {
            public const string btnBack = "Оставить отзыв";
            public const string lblRate = "Общая оценка";
            public const string eCommentHint = "Комментарий…";
            public const string btnSend = "Отправить";
            public const string btnClose = "Закрыть";
            /// <summary>
            /// Four review-type labels, covering general, courier, operator and kitchen.
            /// </summary>
            public const string TypeCommon = "Общие";
            public const string TypeCourier = "Курьер";
            public const string TypeDeliveryOperator = "Оператор";
            public const string TypeDeliveryFood = "Кухня";
            /// <summary>
            /// Requires at least one question to be answered before the review is sent.
            /// </summary>
            public const string SaveCheck = "Необходимо ответить на один из вопросов";
            public const string lblImageCaption = "Фото";
            public const string lblImageDesc = "Добавить фото";
        } 
        #endregion
        #region OrderCheckoutForm
        /// <summary>
        /// Text for order checkout, the largest group here: recipient, order type, address and
        /// point selection, course options, payment and change, time selection, validation and
        /// error messages, and preorder notes.
        /// </summary>
        public struct OrderCheckoutForm
        {
            public const string btnBack = "Оформление";
            public const string btnSendOrder = "Далее";
            public const string lblRecipientCaption = "Получатель";
            public const string eNameHint = "Имя";
            public const string ePhoneHint = "Телефон";
            public const string lblTypeCaption = "Тип заказа";
            public const string lblDelivery = "Доставка";
            public const string lblSelfService = "С собой";
            public const string lblAddressCaption = "Адрес доставки";
            public const string btnDeliveryInfo = "Информация о доставке";
            public const string lblAddressName = "Адрес не выбран";
            public const string lblAddressDetail = "Нажмите для выбора адреса";
            /// <summary>
            /// Captions for choosing a pick-up point. The numbered set below repeats the pattern
            /// for choosing where the order is prepared, and TerminalIsNull and TerminalIsNull2
            /// validate each set separately.
            /// </summary>
            public const string lblTerminalCaption = "Где забрать";
            public const string lblTerminalName = "Точка самовывоза не выбрана";
            public const string lblTerminalDetail = "Нажмите для выбора точки самовывоза";

            public const string lblTerminalCaption2 = "Откуда привезти";
            public const string lblTerminalName2 = "Место приготовления не выбрано";
            public const string lblTerminalDetail2 = "Нажмите для выбора места приготовления";

            /// <summary>
            /// Course-order captions: days in the course, delivery regularity with two frequency
            /// options, delivery time and duration in weeks.
            /// </summary>
            public const string lblChangeBasketProductCaption = "Количество дней в курсе";
            public const string lblHowTimesCaption = "Регулярность доставки";
            public const string btnHowTimesPeriodFirst = "Ежедневно";
            public const string btnHowTimesPeriodSecond = "Раз в два дня";
            public const string lblHowTimesPeriodCaption = "Время доставки";
            public const string lblOrderCount = "Продолжительность (недель)";
            /// <summary>
            /// Both custom check captions repeat HistoryForm's texts. CustomCheckFirstNull is the
            /// validation message tied to the first one.
            /// </summary>
            public const string lblCustomCheckFirst = "BrareVia мне порекомендовал друг";
            public const string lblCustomCheckSecond = "Мне нужен комплект столовых приборов";
            /// <summary>
            /// Caption and optional hint for contactless delivery, asking where to leave the order.
            /// </summary>
            public const string lblContactless = "Бесконтактная доставка";
            public const string lblContactlessHint = "Укажите где оставить (не обязательно)";
            public const string lblPaymentCaption = "Оплата";
            public const string lblCardAgreement = "Соглашение об оплате";
            public const string lblCash = "Наличные";
            /// <summary>
            /// Caption for choosing the note the courier should bring change for, followed by
            /// preset and custom options.
            /// </summary>
            public const string lblDeposit = "Сдача с...";
            /// <summary>
            /// The slot sits directly after the number with no space; for example,
            /// string.Format(lbl500, "₽") gives "500₽". The Deposit500 to Deposit5000 sentences put
            /// a space before their slot instead.
            /// </summary>
            public const string lbl500 = "500{0}";
            public const string lbl1000 = "1000{0}";
            public const string lbl2000 = "2000{0}";
            public const string lbl5000 = "5000{0}";
            public const string lblDepositCustom = "Другое";
            public const string lblDepositCustomHint = "Введите сумму";
            /// <summary>
            /// Held as text, and int.Parse gives 4. If used as a digit limit, the largest
            /// four-digit amount is 9999.
            /// </summary>
            public const string DepositCustomMaxDigits = "4";
            public const string lblCard = "Карта онлайн";
            public const string lblCardApplePay = "Apple Pay";
            /// <summary>
            /// Starts with the private-use code point U+F8FF followed by "Pay". How that code point
            /// is drawn depends on the device font.
            /// </summary>
            public const string lblCardApplePayLogo = "\uF8FFPay";
            public const string lblCardGooglePay = "Google Pay";
            public const string lblCardSbp = "Система быстрых платежей";
            /// <summary>
            /// Note for online card payment saying delivery is paid in cash separately.
            /// </summary>
            public const string lblCardDesc = "Доставка оплачивается наличными отдельно";
            public const string lblCardCourier = "Карта курьеру";
            public const string lblRoom = "Списать на номер";
            /// <summary>
            /// The slot follows "бонусами" and a space; for example, "150" gives "Оплатить бонусами
            /// 150".
            /// </summary>
            public const string lblChkBonus = "Оплатить бонусами {0}";
            public const string lblPersonCaption = "Сколько вас";
            public const string lblCommentCaption = "Комментарий";
            public const string eCommHint = "Введите текст…";
            /// <summary>
            /// Fixed comment text that marks an order as a test.
            /// </summary>
            public const string eCommTextTest = "Тестовый заказ. Не готовить";
            /// <summary>
            /// Validation messages for the recipient name, a missing phone and a badly entered
            /// phone, each one a full sentence.
            /// </summary>
            public const string NameIsNull = "Необходимо ввести имя получателя";
            public const string PhoneIsNull = "Необходимо ввести телефон получателя";
            public const string PhoneBad = "Неверно введен номер телефона получателя";
            public const string AddressIsNull = "Необходимо ввести адрес доставки";
            public const string PaymentNotAvailable = "Отсутствуют доступные типы оплаты. Выберите другой тип заказа";
            public const string TerminalIsNull = "Необходимо выбрать точку для самовывоза";
            public const string TerminalIsNull2 = "Необходимо выбрать место приготовления";
            public const string CustomCheckFirstNull = "Необходимо заполнить номер телефона друга, порекомендовавшего Вам BrareVia";
            public const string DepositBad = "Сумма сдачи указана некорректно";
            /// <summary>
            /// Change sentences with the amount fixed in the text and one slot after a space for
            /// the currency; for example, "₽" gives "Подготовить сдачу с 500 ₽".
            /// </summary>
            public const string Deposit500 = "Подготовить сдачу с 500 {0}";
            public const string Deposit1000 = "Подготовить сдачу с 1000 {0}";
            public const string Deposit2000 = "Подготовить сдачу с 2000 {0}";
            public const string Deposit5000 = "Подготовить сдачу с 5000 {0}";
            /// <summary>
            /// Two slots: the amount first, then the currency. For example, 750 and "₽" give
            /// "Подготовить сдачу с 750 ₽".
            /// </summary>
            public const string DepositCustom = "Подготовить сдачу с {0} {1}";
            public const string AddressSelectError = "Не удалось выбрать адрес";
            public const string TerminalSelectError = "Не удалось выбрать точку самовывоза";
            public const string OrderSendError = "Отправка заказа";
            public const string PhoneOpen = "Позвонить";
            /// <summary>
            /// rbTimeNow and rbTimeManual are the two time choices. btnTime and btnDate hold the
            /// same words as rbTimeNow and BookTableForm.btnDate as separate constants.
            /// </summary>
            public const string rbTimeNow = "Сейчас";
            public const string rbTimeManual = "Ко времени";
            public const string btnTime = "Сейчас";
            public const string btnDate = "Сегодня";
            /// <summary>
            /// Each question takes the minimum time as its slot and offers to set that time. They
            /// are phrased for a yes/no answer.
            /// </summary>
            public const string MinDeliveryTimeError = "Минимальное время приготовления и доставки {0}. Установить минимальное время?";
            public const string MinSelfServiceTimeError = "Минимальное время приготовления {0}. Установить минимальное время?";
            /// <summary>
            /// The slot comes before "дн", so it takes a plain day count; for example, 7 gives
            /// "...максимум за 7 дн от текущей даты".
            /// </summary>
            public const string TimeError = "Заказ можно оформить максимум за {0} дн от текущей даты";
            public const string WorkTimeError = "К сожалению в указанное время заведение не работает";
            public const string lblTimeCaption = "Когда";
            public const string lblOrderTypeAnyUnavailable = "Отсутствуют доступные типы заказа";
            public const string lblDeliverySumTitle = "Сумма доставки";
            public const string lblDeliveryDurationTitle = "Время доставки";
            public const string lblNoCall = "Не перезванивать";
            /// <summary>
            /// Preorder texts: a caption for the nearest available time, a message for an
            /// unavailable time, and a warning that the order date has changed.
            /// </summary>
            public const string preorderAvailableDateTime = "Ближайшее время на которое доступен предзаказ";
            public const string preorderNotAvailableDateTime = "Предзаказ на выбранное время недоступен";
            public const string dateChangeWarning = "Внимание! Изменилась дата вашего заказа";
        } 
        #endregion
        #region OrderCheckoutPayForm
        /// <summary>
        /// Text for the payment step: titles, buttons, saved-card actions, agreement captions and
        /// links, balance and bonus-sum captions, rounding options and an error.
        /// </summary>
        public struct OrderCheckoutPayForm
        {
            public const string btnBack = "Оплата";
            public const string lblSumPayTitle = "К оплате";
            public const string lblPaymentTypeTitle = "Выберите способ оплаты";
            public const string btnSendOrder = "Отправить";
            public const string btnSendOrderNext = "Далее";
            public const string CardOnlineNew = "Новая карта";
            /// <summary>
            /// Title and question for removing a saved card. They are meant for a yes/no dialog.
            /// </summary>
            public const string CardOnlineRemoveTitle = "Удаление карты";
			public const string lblSaveCardOnline1 = "Сохранить карту";
			public const string CardOnlineRemoveMessage = "Вы уверены что хотите удалить данные банковской карты?";
            public const string lblAgreementTitle = "Продолжая, Вы принимаете";
            /// <summary>
            /// Quotes the button in upper case as "ДАЛЕЕ", while btnSendOrderNext holds "Далее". If
            /// the caption is reworded, the quote must be updated by hand.
            /// </summary>
            public const string lblAgreementTitleNext = "Нажимая \"ДАЛЕЕ\" вы принимаете";
            public const string btnPrivacyPolicy = "Политика конфиденциальности";
            public const string btnContractOffer = "Договор оферты";
            public const string StartAppWithoutInternet = "";
            /// <summary>
            /// The slot follows "Баланс" and a space and takes the balance amount.
            /// </summary>
            public const string lblBalance = "Баланс {0}";
            public const string eSumHint = "Введите сумму списания";
            public const string lblFullSumTitle = "Доступно к списанию";
            public const string lblFullSumDetail = "Максимально доступная сумма к списанию";
            public const string lblRoundSumTitle = "Округлить сумму оплаты";
            /// <summary>
            /// The slot takes the amount that the payment sum is rounded to.
            /// </summary>
            public const string lblRoundSumDetail = "Округлить сумму оплаты до {0}";
            public const string paymentApplicationError = "Выбранный тип оплаты недоступен";
        } 
        #endregion
        #region OrderSendForm
        /// <summary>
        /// Text for sending and paying an order: progress captions, success lines, failure and
        /// refund messages, summary captions, card-entry captions, rating prompts and
        /// order-information labels.
        /// </summary>
        public struct OrderSendForm
        {
            public const string btnBack = "Отправка заказа";
            public const string lblCaption = "Оплата заказа";
			public const string lblCaptionCancel = "Отмена оплаты";
			public const string btnBackComplete = "Заказ отправлен";
			public const string lblCaptionProcessing = "Заказ обрабатывается";
			/// <summary>
			/// Ends with a question asking whether to open the order card, with a \n before it, so
			/// it suits a yes/no dialog.
			/// </summary>
			public const string lblFinishProcessing = "Мы пытаемся отправить Ваш заказ. Вы можете перейти в карточку заказа для отслеживания актуального статуса.\nПерейти в карточку заказа?";
			public const string lblDescription = "Подождите, идет отправка заказа…";
            public const string lblDescription1 = "Ваш заказ успешно принят";
            public const string lblDescription2 = "Номер заказа";
            public const string lblSumTitle = "Сумма заказа";
            public const string lblCommTitle = "Комментарий";
            public const string btnMain = "На главную";
            public const string btnGoOrder = "К заказу";
            public const string OrderSendError = "Не удалось отправить заказ";
            /// <summary>
            /// Two send-failure variants. One tells the user to contact an operator for a refund,
            /// and the other says the money will return to the card, which matches
            /// BankHelper.RefundError and RefundSuccess in meaning.
            /// </summary>
            public const string OrderSendErrorRefundCall = "Не удалось отправить заказ. Для отмены платежа и возврата денежных средств необходимо связаться с оператором";
            public const string OrderSendErrorRefund = "Не удалось отправить заказ. Денежные средства будут возвращены на карту";
            public const string PayBonusError = "Не удается оплатить заказ бонусами";
            public const string RestIsClosed = "К сожалению заведение уже закрыто. Доставка невозможна";
            public const string RejectByMCard = "Платеж банковской картой невозможен";
            public const string DeliveryAddressIsntComplete = "Заказ не может быть доставлен по указанному адресу";
            public const string lblTypeDelivery = "Доставка";
            public const string lblTypeSelfService = "С собой";
            public const string lblAddressTitle = "Адрес";
            public const string lblTerminalTitle = "Точка";
            public const string lblSumBonusTitle = "Оплачено бонусами";
            public const string lblSumCardTitle = "Оплачено картой";
            public const string lblSumCashTitle = "К оплате";
            public const string lblPayed = "Заказ оплачен";
            public const string lblOrderIsChanged = "В заказе произошли изменения. Для просмотра изменений пройдите в карточку заказа";
            /// <summary>
            /// The slot follows "К оплате" and a space and takes the amount to pay.
            /// </summary>
            public const string lblCardTitle = "К оплате {0}";
            /// <summary>
            /// Captions for manual card entry: number, month, year, holder name, a save-card
            /// checkbox and the pay button.
            /// </summary>
            public const string lblCardNumber = "Номер карты";
            public const string lblCardMonth = "Месяц";
            public const string lblCardYear = "Год";
            public const string lblCardHolder = "Владелец карты";
            public const string chkCardSave = "Сохранить данные карты";
            public const string btnCardSend = "Оплатить";
            public const string CustomerCardNotFound = "Карта гостя не зарегистрирована";
			public const string lblBasketTitle = "Состав";
			/// <summary>
			/// An in-app rating prompt with three answers (rate, remind later, decline), then a
			/// store-review prompt. Its {0} takes the store's name.
			/// </summary>
			public const string lblFeedbackTitle = "Оценить приложение";
			public const string lblFeedbackDescription = "Оцените наше приложение. Нам важно ваше мнение";
			public const string btnFeedbackOk = "Оценить";
			public const string btnFeedbackNotNow = "Напомнить позже";
			public const string btnFeedbackCancel = "Нет, спасибо";
			public const string lblFeedbackMarketTitle = "Оставить отзыв";
			public const string lblFeedbackMarketDescription = "Благодарим за вашу оценку! Оставьте отзыв в {0}";
			public const string btnFeedbackMarketOk = "Оставить отзыв";

			/// <summary>
			/// Labels for an order-information summary: order data, delivery date and time, party
			/// size, product name, sum, paid, unconfirmed payment and error description.
			/// </summary>
			public const string OrderInfo = "Информация о заказе";
			public const string OrderDateTimeDelivery = "Дата и время доставки";
			public const string PersonCount = "Количество персон";
			public const string NameProduct = "Название";
			public const string Sum = "Сумма";
			public const string Payed = "Оплачено";
            public const string PayNotConfirmed = "Платеж не подтвержден";
			public const string ErrorDescription = "Описание ошибки";
        }
        #endregion
        #region PopupChangeName
        /// <summary>
        /// Title, cancel caption and failure text for the change-name popup.
        /// </summary>
        public struct PopupChangeName
        {
            public const string lblTitle = "Введите имя";
            public const string btnCancel = "Отмена";
            public const string ChangeNameError = "Не удалось изменить имя. Повторите позже";
        } 
        #endregion
        #region PopupCityChange
        /// <summary>
        /// City-change popup. Its description warns that the basket will be cleared.
        /// PopupRegionChange follows the same three-field pattern for regions.
        /// </summary>
        public struct PopupCityChange
        {
            public const string lblTitle = "Выберите город";
            public const string lblTitleDesc = "При смене города корзина будет очищена. Вы хотите продолжить?";
            public const string btnCancel = "Отмена";
        } 
        #endregion
        #region PopupMenu
        /// <summary>
        /// The btnOk text reads "Удалить все", so it is the clear-all action and not a plain
        /// confirmation.
        /// </summary>
        public struct PopupMenu
        {
            public const string btnEdit = "Изменить";
            public const string btnRemove = "Удалить";
            public const string btnOk = "Удалить все";
        }
        #endregion
        #region PopupProfileLogout
        /// <summary>
        /// Logout popup text. lblMessage asks about logging out and lblMessageDelete asks about
        /// deleting the account. The only confirm caption is btnLogout.
        /// </summary>
        public struct PopupProfileLogout
        {
            public const string lblTitle = "Личный кабинет";
            public const string lblMessage = "Вы действительно хотите выйти из личного кабинета?";
            public const string btnLogout = "Выйти";
            public const string btnCancel = "Отмена";
            public const string lblMessageDelete = "Вы действительно хотите удалить аккаунт?";
        } 
        #endregion
        #region PopupRegionChange
        public struct PopupRegionChange
        {
            public const string lblTitle = "Выберите регион";
            public const string lblTitleDesc = "При смене региона корзина будет очищена. Вы хотите продолжить?";
            public const string btnCancel = "Отмена";
        } 
        #endregion
        #region PopupStartFail
        /// <summary>
        /// Title and retry caption for the popup shown when the app fails to start.
        /// </summary>
        public struct PopupStartFail
        {
            public const string lblTitle = "Запуск приложения";
            public const string btnRepeat = "Повторить";
        } 
        #endregion
        #region PopupUserAgreement
        /// <summary>
        /// Title and accept caption for the user agreement popup.
        /// </summary>
        public struct PopupUserAgreement
        {
            public const string lblTitle = "Соглашение";
            public const string btnAccept = "Согласен";
        } 
        #endregion
        #region ProductForm
        /// <summary>
        /// Text for a product card: basket buttons, the description caption, weight and volume
        /// captions, nutrition captions, basket result messages, limits on quantities and
        /// modifiers, and an order-type note.
        /// </summary>
        public struct ProductForm
        {
            public const string btnToBasket = "В корзину";
            public const string btnRemove = "Удалить";
            public const string btnSave = "Сохранить";
            public const string lblDescriptionCaption = "Описание блюда";
            /// <summary>
            /// lblWeight and lblWeightLiquid are alternatives, weight or volume, chosen by the
            /// caller.
            /// </summary>
            public const string lblWeight = "Вес";
            public const string lblWeightLiquid = "Объем";
            public const string lblFoodCaption = "Пищевая ценность";
            public const string lblFoodBelkiCaption = "Белки";
            public const string lblFoodJiryCaption = "Жиры";
            public const string lblFoodUglevodyCaption = "Углеводы";
            public const string lblFoodKKalCaption = "кКал";
            /// <summary>
            /// Nutrition column captions for a portion, per 100 g and per 100 ml. The unit is
            /// written into each caption.
            /// </summary>
            public const string lblFood = "Порция";
            public const string lblFood100 = "100г";
            public const string lblFood100ml = "100мл";
            /// <summary>
            /// The slot opens the sentence and takes the product name. IsBasket and IsBasketAdd
            /// follow the same pattern.
            /// </summary>
            public const string Remove = "{0} удален из корзины";
            public const string ToBasketError = "Не удалось добавить товар в корзину";
            public const string IsSave = "Изменения сохранены";
            public const string IsBasket = "{0} в корзине";
            public const string IsBasketAdd = "{0} добавлен в корзину";
            public const string OtherGroupName = "Прочее";
            /// <summary>
            /// The slot sits before a literal "шт"; for example, 5 gives "Максимальное количество 5
            /// шт".
            /// </summary>
            public const string MaxOrderCountLimit = "Максимальное количество {0} шт";
            public const string AddBasketError = "Ошибка добавления";
            /// <summary>
            /// {0} is the section name in quotes and {1} the count; for example, "Соусы" and 2 give
            /// "Минимальное количество дополнений в разделе "Соусы" 2 шт.".
            /// </summary>
            public const string GroupModifierMinLimit = "Минимальное количество дополнений в разделе \"{0}\" {1} шт.";
            /// <summary>
            /// Three slots in order: the modifier name, the section name and the count; for
            /// example, "Сыр", "Добавки" and 1 give "...дополнения "Сыр" в разделе "Добавки" 1
            /// шт.".
            /// </summary>
            public const string ModifierMinLimit = "Минимальное количество дополнения \"{0}\" в разделе \"{1}\" {2} шт.";
            /// <summary>
            /// The slot sits inside quotes and takes the order-type caption, such as
            /// OrderCheckoutForm.lblDelivery.
            /// </summary>
            public const string IsOrderTypeAvailable = "Только для типа заказа \"{0}\"";
        }
        #endregion
        #region ProductListForm
        /// <summary>
        /// Text for the product list: the price and select button captions, an unavailable note, a
        /// self-service note, a per-day footer title and empty-list texts.
        /// </summary>
        public struct ProductListForm
        {
            public const string btnPrice = "В корзину";
            public const string lblUnavailable = "Нет в наличии";
            public const string btnPriceWithModifierSwitcher = "Выбрать";
            public const string lblIsSelfServiceOnly = "С собой";
            public const string lblFooterByCategoryFoodTitle = "За день";
            public const string lblEmptyList = "Список блюд пуст";
            public const string lblEmptyFreeProductList = "Список подарков пуст";
        } 
        #endregion
        #region ProductSearch
        /// <summary>
        /// Hint, empty-list text and prompt for product search.
        /// </summary>
        public struct ProductSearch
        {
            public const string eSearchHint = "Поиск...";
            public const string lblEmptyList = "Список блюд пуст";
            public const string lblSearchDescription = "Определите условия поиска";
        } 
        #endregion
        #region ProfileForm
        /// <summary>
        /// Text for the profile form: field captions, birthday and push captions, referral
        /// captions, buttons, validation and save messages, and order check-in texts.
        /// </summary>
        public struct ProfileForm
        {
            public const string lblBack = "Профиль";
            public const string lblPhone = "Телефон";
            public const string btnLogout = "Выйти";
            public const string btnDeleteAccount = "Удалить аккаунт";
            public const string lblName = "Имя";
            public const string lblCardNumber = "№ карты";
            /// <summary>
            /// The slot follows "нажмите" with no quotes and takes the button caption the user
            /// should press.
            /// </summary>
            public const string lblCardNumberDescription = "Если у вас есть карта лояльности, введите ее номер и нажмите {0}";
            public const string lblEmail = "Эл. адрес";
            public const string lblSex = "Пол";
            public const string lblBirthday = "День рожд.";
            public const string btnBirthdayChange = "Изменить";
            public const string BirthdayNotDetermined = "Не задан";
			public const string lblPush = "Получать PUSH-уведомления";
			public const string lblReferrerCodeShort = "Реф. код";
			public const string lblReferrerCode = "Реферальный код";
			public const string btnSave = "Сохранить";
            public const string btnRefresh = "Обновить";
            public const string btnFind = "Далее";
            public const string eNameIsEmpty = "Введите имя";
            /// <summary>
            /// Both are questions offering to create a new user. One is for a card number that is
            /// already taken and one for a number that is not found.
            /// </summary>
            public const string eCardNumberIsEmpty = "Пользователь с таким № карты уже есть. Создать нового пользователя?";
            public const string CustomerNotFoundByCardNumber = "Пользователь с таким № карты не найден. Создать нового пользователя?";
            public const string eSexIsEmpty = "Укажите пол";
            public const string eEmailIsEmpty = "Введите email";
            public const string eEmailIsBad = "Неверный email";
            public const string eBirthdayIsEmpty = "Укажите дату рождения";
            public const string LoadFail = "Не удалось загрузить личные данные";
            public const string SaveFail = "Не удалось сохранить личные данные";
            public const string SaveSuccess = "Личные данные сохранены";
            /// <summary>
            /// Check-in texts: the code prompt, the open button, a wrong-code message and the
            /// result title with default success and failure lines.
            /// </summary>
            public const string lblCheckinOrder = "Введите код с вашего чека";
            public const string btnCheckinOrder = "Открыть заказ";
            public const string ShortCodeFail = "Ваш код неверный";
            public const string CheckinResultTitle = "Заказ";
            public const string CheckinResultDefaultSuccess = "Вы успешно авторизовались в заказе";
            public const string CheckinResultDefaultFail = "Не удалось открыть заказ";
			public const string ReferrerCodeNotFound = "Реферальный код неверный";
        }
        #endregion
        #region ProfileLoginConfirmForm
        /// <summary>
        /// Text for the login confirmation step: buttons for each code channel, per-channel
        /// instructions (push, incoming call, SMS, Telegram, outgoing call), waiting and countdown
        /// texts, and error messages.
        /// </summary>
        public struct ProfileLoginConfirmForm
        {
            public const string btnBack = "Подтверждение";
            public const string btnNext = "Далее";
            public const string btnIncomingCallForce = "Получить код по звонку";
            public const string btnSmsForce = "Получить код по СМС";
            public const string btnOutgoingCallForce = "Не получили код?";
            public const string btnOutgoingCall = "Позвонить";
            public const string btnOutgoingCallCancel = "Отменить";
            /// <summary>
            /// The slot takes the phone number the SMS was sent to.
            /// </summary>
            public const string lblPhone = "Мы отправили смс на номер {0}";            
            public const string lblCodeCaptionPush = "Для подтверждения авторизации, введите код из Push-уведомления и нажмите \"ДАЛЕЕ\"";
            public const string lblCodeCaptionIncomingCall = "Для завершения авторизации, введите код полученный во входящем звонке и нажмите \"ДАЛЕЕ\"";
            public const string lblCodeCaptionSms = "Для завершения авторизации, введите код из SMS и нажмите \"ДАЛЕЕ\"";
            public const string lblCodeCaptionTelegram = "Ожидайте подтверждения авторизации через Telegram";
            /// <summary>
            /// Both slots take the number to call. The first text quotes the call button in upper
            /// case as "ПОЗВОНИТЬ", while btnOutgoingCall holds "Позвонить".
            /// </summary>
            public const string lblOutgoingCaption = "Для завершения авторизации, необходимо осуществить бесплатный подтверждающий звонок на номер {0}.\nНажмите \"ПОЗВОНИТЬ\"";
            public const string lblOutgoingCallbackCaption = "Ожидание подтверждения исходящего звонка на номер {0}";
            /// <summary>
            /// The waiting interval "10 мин" is literal in both footers, so changing it means
            /// editing each string.
            /// </summary>
            public const string lblCodeFooter = "Если смс не пришло, запросите код повторно.\nЭто можно будет сделать через 10 мин";
            public const string lblCallFooter = "Если входящего звонка не было, запросите его повторно.\nЭто можно будет сделать через 10 мин";
            public const string LoadCustomerError = "Не удалось загрузить информацию о пользователе";
            public const string CustomerDefaultName = "Гость";
            public const string btnAuthorizationSms = "По SMS";
            public const string IncorrectCode = "Неверный код авторизации";
            public const string AuthorizationUnavalable = "Авторизация на данный момент недоступна";
            /// <summary>
            /// The slot takes a number of seconds; for example, 30 gives "Осталось подождать 30
            /// сек".
            /// </summary>
            public const string CountDownCaption = "Осталось подождать {0} сек";
            public const string CodeIsEmpty = "Необходимо ввести код";
            public const string AuthSessionTimeout = "Время авторизации истекло, повторите вход";
            /// <summary>
            /// Instruction for the Telegram login. It names the chat and the start button in
            /// quotes, and the following texts are for the steps inside that chat.
            /// </summary>
            public const string TelegramRedirectInstruction = "Вы будете перенапревлены в безопасный Telegram-чат \"LanviZa Bot\".\nПосле открытия чата, нажмите кнопку \"Старт\" и следуйте инструкциям.";
            public const string TelegramSharePhone = "Подтвердить номер";
            public const string TelegramSharePhoneDescription = "Для продолжения, нажмите кнопку \"Подтвердить номер\"";
            public const string TelegramSessionTimeout = "Время авторизации истекло, необходимо вернуться в приложение и повторить вход";
            public const string TelegramAuthConfim = "Вы успешно авторизованы, для продолжения вернитесь в приложение";
            public const string AuthFailPhone = "Не удалось подтвердить номер телефона";
            public const string AuthFail = "Не удалось подтвердить авторизацию";
        }
        #endregion
        #region ProfileLoginForm
        /// <summary>
        /// Text for the login screen: buttons for each login method, instructions, agreement
        /// captions, phone validation, service errors, a rate-limit message and code messages.
        /// </summary>
        public struct ProfileLoginForm
        {
            public const string btnBack = "Авторизация";
            public const string btnNext = "Далее";
            public const string btnNextSwitch = "Войти по СМС";
            public const string btnTelegram = "Войти через Telegram";
            public const string btnHaveCode = "У меня уже есть код";
            public const string lblPhoneCaptionSwitch = "Укажите телефон и выберите один\nиз способов входа";
            public const string lblPhoneCaptionTelegram = "Укажите телефон и нажмите кнопку \"Войти через Telegram\"";
            /// <summary>
            /// The instructions quote "ДАЛЕЕ" in upper case, while btnNext holds "Далее". The quote
            /// must follow any change to the caption.
            /// </summary>
            public const string lblPhoneCaption = "Укажите телефон и нажмите \"ДАЛЕЕ\", затем введите полученный код";
            public const string lblPhoneCaptionCall = "Укажите телефон и нажмите \"ДАЛЕЕ\",\nзатем введите код полученный во входящем звонке или код из СМС";
            public const string lblAgreementCaption = "Нажимая на кнопку \"ДАЛЕЕ\" вы принимаете";
            public const string lblAgreement = "Ограничение ответственности и условия представления услуги";
            public const string lblAgreementSingle = "Нажимая на кнопку, Вы принимаете\nусловия предоставления услуги";
            public const string PhoneIsBad = "Неверный формат телефонного номера";
            public const string btnAuthorizationCall = "По звонку";
            public const string btnAuthorizationSms = "По SMS";
            public const string ServiceUnavailable = "Сервис временно недоступен";
            public const string ServiceInternalError = "Произошла ошибка на сервере";
            public const string ServiceOtherError = "Не удалось авторизоваться. Попробуйте повторить позднее";
            /// <summary>
            /// The slot takes a number of minutes before another try; for example, 5 gives
            /// "...повторить через 5 минут".
            /// </summary>
            public const string LimitBlock = "Превышено количество запросов. Попробуйте повторить через {0} минут";
            /// <summary>
            /// SmsCode and AuthConfirmCode each take the code as their only slot, placed at the
            /// end.
            /// </summary>
            public const string SmsCode = "Код авторизации {0}";
            public const string AuthConfirm = "Подтверждение авторизации";
            public const string AuthConfirmCode = "Код подтверждения авторизации {0}";
			public const string AuthPhoneSmsPrefixUnavailable = "Авторизация по звонку или смс недоступна для номера с указанным кодом";
		}
        #endregion
        #region ReviewForm
        /// <summary>
        /// Text for reviews: the title, empty text, new-review button, product-rating caption,
        /// results, validation, rating and text captions, and the send button.
        /// </summary>
        public struct ReviewForm
        {
            public const string btnMenu = "Отзывы";
            public const string lblEmptyList = "Список отзывов пуст";
            public const string btnNew = "Оставить отзыв";
            public const string lblReviewProduct = "Оценить блюдо";
            public const string Complete = "Ваш отзыв принят. Спасибо";
            public const string Error = "Не удалось отправить отзыв. Попробуйте повторить позднее";
            public const string TextIsNull = "Необходимо ввести текст отзыва";
            public const string lblRate = "Оценка";
            public const string lblTextCaption = "Текст отзыва";
            public const string eTextHint = "Текст...";
            public const string btnOk = "Отправить";
        } 
        #endregion
        #region SlidingMenu
        /// <summary>
        /// Text for the side menu: a note for users who are not logged in, the bonus caption, item
        /// captions, the city hint and the login button.
        /// </summary>
        public struct SlidingMenu
        {
            /// <summary>
            /// Quotes the login button in upper case as "ВОЙТИ", while btnLogin holds "Войти".
            /// </summary>
            public const string lblNoProfile = "Для доступа к профилю и бонусам необходима авторизация. Нажмите кнопку \"ВОЙТИ\".";
            public const string lblBonusCaption = "Бонусы";
            public const string btnGroupList = "Меню";
            public const string btnAction = "Акции";
            public const string btnBasket = "Корзина";
            public const string btnHistory = "Мои заказы";
            public const string btnReview = "Отзывы";
            public const string btnNews = "Новости";
            public const string btnAbout = "О компании";
            public const string lblCityTitle = "Нажмите для смены города";
            public const string btnMessage = "Уведомления";
            public const string btnBarCode = "Бонусная карта";
            public const string btnFreeProduct = "Мои подарки";
            public const string btnFeedbackUrl = "Оставить отзыв";
            public const string btnLogin = "Войти";
        } 
        #endregion
        #region StartForm
        /// <summary>
        /// Text for the start screen: version and license lines, the loading caption, update dialog
        /// texts, selection errors, connection and server errors, and per-data-set load errors.
        /// </summary>
        public struct StartForm
        {
            public const string lblVersion = "Версия {0}";
            public const string lblLicense = "Не для коммерческого использования. Демонстрационная версия";
            public const string lblDescription = "Загрузка меню";
            public const string UpdateDialogTitle = "Обновить";
            public const string UpdateNotNow = "Не сейчас";
            public const string UpdateTitle = "Обновление";
            public const string UpdateDialogError = "Не удается обновить приложение. Попробуйте удалить приложение и установить его заново";
            /// <summary>
            /// Same text as ConfigExternal.UpdateNotification, kept as a separate constant. It uses
            /// \n to split the message over two lines.
            /// </summary>
            public const string UpdateNotification = "Ваша версия устарела,\nтребуется обновление приложения";
            public const string CityDialogError = "Город не выбран";
            public const string RegionDialogError = "Регион не выбран";
            public const string NoConnection = "Отсутствует доступ к интернету";
            public const string ServerNotAvailable = "Сервер недоступен. Попробуйте повторить позднее";
            public const string SettingsError = "Ошибка настройки приложения. Проверьте подключение к интернету";
            public const string DownloadNotification = "Приложению необходимо загрузить актуальную информацию о нас (~10Mb). Нажмите \"OK\" для продолжения";
            /// <summary>
            /// One load-error text for each data set (menu, organisation, cities, regions, points).
            /// Each ends with the same advice to check the connection.
            /// </summary>
            public const string LoadMenuError = "Ошибка обновления меню. Проверьте подключение к интернету";
            public const string LoadOrgError = "Ошибка обновления данных организации. Проверьте подключение к интернету";
            public const string LoadCityError = "Ошибка обновления городов. Проверьте подключение к интернету";
            public const string LoadRegionError = "Ошибка обновления регионов. Проверьте подключение к интернету";
            public const string LoadTerminalError = "Ошибка обновления точек продаж. Проверьте подключение к интернету";
            public const string CustomerIsNotFound = "Пользователь не найден";
        } 
        #endregion
        #region StreetListForm
        public struct StreetListForm
        {
            public const string btnRefresh = "Обновить";
            public const string lblEmptyList = "Список улиц пуст";
            public const string eSearchHint = "Поиск...";
        } 
        #endregion
        #region TabHostForm
        /// <summary>
        /// Six tab captions. The Loyality field's text reads "Домой".
        /// </summary>
        public struct TabHostForm
        {
            public const string Loyality = "Домой";
            public const string Menu = "Меню";
            public const string Profile = "Профиль";
            public const string Search = "Поиск";
            public const string Basket = "Корзина";
            public const string About = "Контакты";
        }
        #endregion
        #region TerminalListForm
        /// <summary>
        /// Text for the pick-up point list: buttons, open and closed states, delivery time,
        /// location prompts, unavailability reasons, confirmation questions and the select button.
        /// </summary>
        public struct TerminalListForm
        {
            public const string btnBack = "Где забрать";
            public const string btnDepartmentInfo = "Подробнее…";
            public const string Closed = "Закрыто";
            public const string AllDay = "Круглосуточно";
            public const string DeliveryTime = "Время доставки/самовывоза";
            public const string lblemptyList = "Список точек пуст";
            public const string lblLocationSettings = "Для отображения доступности точек, необходимо включить определение местоположения";
            public const string btnLocationSettings = "Включить";
            public const string NotAvailableTitle = "Недоступно!";
            public const string NotAvailableOrderType = "Приносим свои извинения!\nКафе недоступно для выбранного типа заказа.";
            /// <summary>
            /// The slot comes after a colon and takes the list of unavailable items, so the
            /// argument must already be joined into one string.
            /// </summary>
            public const string NotAvailableProduct = "Приносим свои извинения!\nНекоторые позиции (добавки) недоступны в данном кафе: {0}";
            /// <summary>
            /// Nothing follows the slot except the location phrase, so the argument must include
            /// the distance unit; for example, "5 км" gives "...не более 5 км от Вашего
            /// местоположения.".
            /// </summary>
            public const string NotAvailableDistance = "Приносим свои извинения!\nЗаказ можно сделать в ближайшем кафе, не более {0} от Вашего местоположения.";
            public const string NotAvailableWorkBreak = "Приносим свои извинения!\nКафе закрыто на технический перерыв.";
            public const string NotAvailableUndefined = "Закрыто сейчаc";
            public const string GeoCodingError = "Доставка по данному адресу не осуществляется";
            public const string WorkBreak = "Технический перерыв";
            /// <summary>
            /// Yes/no questions whose slot takes the point's name. One is for picking up an order
            /// and one for booking a table.
            /// </summary>
            public const string ConfirmTerminal = "Вы хотите забрать заказ на точке {0}?";
            public const string ConfirmTerminalBook = "Вы хотите забронировать стол на точке {0}?";
            public const string btnSelect = "Выбрать";
        } 
        #endregion
    }
}
