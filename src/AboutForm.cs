/*
 * Shows an "about" screen hosted inside an AboutActivityGroup. It lists the organization's
 * contacts, social links, legal documents and logo, and opens each item in the matching external
 * app. OnCreate binds the views and attaches click handlers, then OnCreateView fills and shows or
 * hides every section from DatabaseHelper.GetOrganization() and AppConfig.External. The handlers
 * read the organization and configExternal fields that OnCreateView last stored. Logo updates and
 * app-init notifications from AppDelegate.Sender arrive through event handlers. While the activity
 * is paused they are only recorded, and OnResumeForm replays them, so the UI is only touched while
 * the form is visible.
 */
using System;
using System.Linq;
using System.Globalization;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Uri = Android.Net.Uri;

namespace LanviZa
{
    [Activity(Label = "О нас", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AboutForm : Activity
    {
        ImageView imgLogo;
        ScrollView svMain;
        TextView lblContactCaption;
        TextView lblAdditionalCaption;
        TextView lblTitle;
        TextView lblPhone;
        TextView lblEmail;
        TextView lblWww;
        TextView lblAddress;
        TextView lblShare;
        TextView lblCardAgreement;
        TextView lblDeliveryInfo;
        TextView lblBonusInfo;
        TextView lblUserAgreement;
        TextView lblPrivacyPolicy;
        TextView lblContractOffer;
        TextView lblDescription;
        Button btnMaps;
        LinearLayout vContact;
        LinearLayout vAdditional;
        LinearLayout vPhone;
        LinearLayout vEmail;
        LinearLayout vWww;
        LinearLayout vAddress;
        LinearLayout vShare;
        LinearLayout vSocial;
        LinearLayout vCardAgreement;
        LinearLayout vDeliveryInfo;
        LinearLayout vBonusInfo;
        LinearLayout vUserAgreement;
        LinearLayout vPrivacyPolicy;
        LinearLayout vContractOffer;
        ImageView imgFacebook;
        ImageView imgInstagram;
        ImageView imgTelegram;
        ImageView imgTiktok;
        ImageView imgVk;
        ImageView imgWhatsapp;
        ImageView imgYoutube;
        RelativeLayout vTitle;

        Activity context;

        /// <summary>
        /// Points to the most recently created instance, assigned at the end of OnCreate; it is
        /// never cleared in this class.
        /// </summary>
        public static AboutForm self;

        /// <summary>
        /// True between SubscribeEvent/OnResumeForm and the next OnPause; decides whether incoming
        /// events are applied now or deferred.
        /// </summary>
        bool isFormVisible;
        /// <summary>
        /// Set when a logo update arrived while the form was hidden; together with updateImage it
        /// tells OnResumeForm to reload the logo.
        /// </summary>
        bool isUpdateImage;
        /// <summary>
        /// Set when app initialisation finished while the form was hidden, so OnResumeForm rebuilds
        /// the view on return.
        /// </summary>
        bool isAppInitFinish;
        /// <summary>
        /// Holds the last deferred logo update; OnStopForm clears it, so only an update received
        /// after the latest pause can be replayed.
        /// </summary>
        TabHostForm.UpdateImageProgress updateImage;

        /// <summary>
        /// Organization data read in OnCreateView; the phone, e-mail and web handlers use it with
        /// null checks because it may be null.
        /// </summary>
        OrganizationInfo organization;
        /// <summary>
        /// External link settings; read once in OnCreate and read again in AppInitFinish, so the
        /// social and document handlers always use the latest copy.
        /// </summary>
        ConfigExternal configExternal;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.frmAbout);
            // The host group becomes the context for starting activities and showing dialogs, and
            // it is also stored in the shared Util.UtilContext.
            context = Parent as AboutActivityGroup;

            Util.UtilContext = context;
            
            vTitle = FindViewById<RelativeLayout>(Resource.Id.vTitle);
            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            imgLogo = FindViewById<ImageView>(Resource.Id.imgLogo);

            svMain = FindViewById<ScrollView>(Resource.Id.svMain);
            RelativeLayout vScrollContent = FindViewById<RelativeLayout>(Resource.Id.vScrollContent);

            lblContactCaption = FindViewById<TextView>(Resource.Id.lblContactCaption);
            vContact = FindViewById<LinearLayout>(Resource.Id.vContact);
            vPhone = FindViewById<LinearLayout>(Resource.Id.vPhone);
            lblPhone = FindViewById<TextView>(Resource.Id.lblPhone);
            vEmail = FindViewById<LinearLayout>(Resource.Id.vEmail);
            lblEmail = FindViewById<TextView>(Resource.Id.lblEmail);
            vWww = FindViewById<LinearLayout>(Resource.Id.vWww);
            lblWww = FindViewById<TextView>(Resource.Id.lblWww);
            vAddress = FindViewById<LinearLayout>(Resource.Id.vAddress);
            lblAddress = FindViewById<TextView>(Resource.Id.lblAddress);
            vShare = FindViewById<LinearLayout>(Resource.Id.vShare);
            lblShare = FindViewById<TextView>(Resource.Id.lblShare);
            vSocial = FindViewById<LinearLayout>(Resource.Id.vSocial);
            imgFacebook = FindViewById<ImageView>(Resource.Id.imgFacebook);
            imgInstagram = FindViewById<ImageView>(Resource.Id.imgInstagram);
            imgTelegram = FindViewById<ImageView>(Resource.Id.imgTelegram);
            imgTiktok = FindViewById<ImageView>(Resource.Id.imgTiktok);
            imgVk = FindViewById<ImageView>(Resource.Id.imgVk);
            imgWhatsapp = FindViewById<ImageView>(Resource.Id.imgWhatsapp);
            imgYoutube = FindViewById<ImageView>(Resource.Id.imgYoutube);
            vCardAgreement = FindViewById<LinearLayout>(Resource.Id.vCardAgreement);
            vDeliveryInfo = FindViewById<LinearLayout>(Resource.Id.vDeliveryInfo);
            vBonusInfo = FindViewById<LinearLayout>(Resource.Id.vBonusInfo);
            vUserAgreement = FindViewById<LinearLayout>(Resource.Id.vUserAgreement);
            vPrivacyPolicy = FindViewById<LinearLayout>(Resource.Id.vPrivacyPolicy);
            vContractOffer = FindViewById<LinearLayout>(Resource.Id.vContractOffer);

            vAdditional = FindViewById<LinearLayout>(Resource.Id.vAdditional);
            lblAdditionalCaption = FindViewById<TextView>(Resource.Id.lblAdditionalCaption);
            lblCardAgreement = FindViewById<TextView>(Resource.Id.lblCardAgreement);
            lblDeliveryInfo = FindViewById<TextView>(Resource.Id.lblDeliveryInfo);
            lblBonusInfo = FindViewById<TextView>(Resource.Id.lblBonusInfo);
            lblUserAgreement = FindViewById<TextView>(Resource.Id.lblUserAgreement);
            lblPrivacyPolicy = FindViewById<TextView>(Resource.Id.lblPrivacyPolicy);
            lblContractOffer = FindViewById<TextView>(Resource.Id.lblContractOffer);
            lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);

            btnMaps = FindViewById<Button>(Resource.Id.btnMaps);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, lblTitle);
            Util.SetTextFont(AppConfig.FieldCaptionTextBold, lblContactCaption, lblAdditionalCaption);
            Util.SetTextFont(lblAddress, lblShare, lblPhone, lblEmail, lblWww, lblCardAgreement, lblDeliveryInfo, lblBonusInfo, lblUserAgreement, 
                lblPrivacyPolicy, lblContractOffer, lblDescription, btnMaps);

            // Post defers this until after layout, when the tab widget has a measured height. The
            // bottom padding then grows by that height so the last rows can scroll past the tab
            // bar. If no TabHost is found, 0 is added.
            vScrollContent.Post(() => 
            {
                int paddingBottomExtra = Parent?.Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;
                vScrollContent.SetPadding(vScrollContent.PaddingLeft, vScrollContent.PaddingTop, vScrollContent.PaddingRight,
                    vScrollContent.PaddingBottom + paddingBottomExtra);
            });

            configExternal = AppConfig.External;

            vAddress.Click += delegate
            {
                CallMaps(lblAddress.Text);
            };
            
            // Builds a plain-text ACTION_SEND intent carrying the app's update link and lets the
            // user choose the target app; nothing happens if no link exists for the current store.
            vShare.Click += delegate 
            {
                string message = UtilShared.GetUpdateLink(Util.GetAppStore(context));
                if (UtilShared.IsNull(message)) return;
                var msg = new Intent();
                msg.SetAction(Intent.ActionSend);
                msg.PutExtra(Intent.ExtraText, message);
                msg.SetType("text/plain");
                var intent = Intent.CreateChooser(msg, string.Empty);
                StartActivity(intent);
            };

            vPhone.Click += delegate 
            {
                Util.OpenPhoneList(organization?.PhoneList, organization?.PhoneOriginalList, context);
            };

            // One address opens a mailto: view directly; several addresses go through a popup
            // list. A failure to start any mail app is caught and reported with a toast.
            vEmail.Click += delegate
            {
                if ((organization?.EmailList == null) || (organization.EmailList.Count == 0)) return;
                if (organization.EmailList.Count == 1) 
                {
                    try { context.StartActivity(new Intent(Intent.ActionView, Uri.Parse("mailto:" + organization.EmailList[0]))); }
                    catch { Util.ToastShow("Не удается отправить письмо", ToastLength.Long, this); }
                    return;
                }
                var dialog = new PopupMenuListDialog("Написать письмо?", organization.EmailList);
                dialog.OnButtonClick += delegate(int index)
                {
                    // Ignores indices past the end of the list, for example a dialog button that
                    // does not correspond to an address.
                    if (index < organization.EmailList.Count) 
                    {
                        try { context.StartActivity(new Intent(Intent.ActionView, Uri.Parse("mailto:" + organization.EmailList[index]))); }
                        catch { Util.ToastShow("Не удается отправить письмо", ToastLength.Long, this); }
                    }
                };
                dialog.Show(context);
            };

            vWww.Click += delegate
            {
                if ((organization?.HomePageList == null) || (organization.HomePageList.Count == 0)) return;
                if (organization.HomePageList.Count == 1) 
                {
                    CallUrl(organization.HomePageList[0]);
                    return;
                }
                var dialog = new PopupMenuListDialog("Открыть ссылку?", organization.HomePageList.Select(x => x?.Replace("https://", "")?.Replace("http://", "") ?? string.Empty).ToList());
                dialog.OnButtonClick += delegate(int index)
                {
                    if (index < organization.HomePageList.Count)
                    {
                        CallUrl(organization.HomePageList[index]);
                    }
                };
                dialog.Show(context);
            };

            // Each social icon opens its configured URL; CallUrl silently ignores an empty value,
            // and OnCreateView hides icons without a URL anyway.
            imgFacebook.Click += delegate
            {
                CallUrl(configExternal.FacebookPageUrl);
            };

            imgInstagram.Click += delegate
            {
                CallUrl(configExternal.InstagramPageUr);
            };

            imgTelegram.Click += delegate
            {
                CallUrl(configExternal.TelegramPageUrl);
            };

            imgTiktok.Click += delegate
            {
                CallUrl(configExternal.TiktokPageUrl);
            };

            imgVk.Click += delegate
            {
                CallUrl(configExternal.VkPageUrl);
            };

            imgWhatsapp.Click += delegate
            {
                CallUrl(configExternal.WhatsappPageUrl);
            };

            imgYoutube.Click += delegate
            {
                CallUrl(configExternal.YoutubePageUrl);
            };

            vCardAgreement.Click += delegate
            {
                CallUrl(configExternal.OnlinePayAgreementUrl);
            };

            vDeliveryInfo.Click += delegate
            {
                CallUrl(configExternal.DeliveryInfoUrl);
            };

            vBonusInfo.Click += delegate
            {
                CallUrl(configExternal.BonusInfoUrl);
            };

            vUserAgreement.Click += delegate
            {
                CallUrl(configExternal.UserAgreementUrl);
            };

            vPrivacyPolicy.Click += delegate
            {
                CallUrl(configExternal.PrivacyPolicyUrl);
            };

            vContractOffer.Click += delegate
            {
                CallUrl(configExternal.ContractOfferUrl);
            };

            // Opens the terminal list as a child of the activity group so it stays inside the same
            // tab. The current time is formatted with the fixed en-US culture rather than the
            // device culture.
            btnMaps.Click += delegate 
            {
                var intent = new Intent(context, typeof(TerminalListForm));
                intent.PutExtra("paramCaption", "На карте");
                intent.PutExtra("paramDeliveryDate", DateTime.Now.ToString(CultureInfo.GetCultureInfo("en-US")));
                intent.PutExtra("paramIsSelfService", true);
                (Parent as AboutActivityGroup).StartChildActivity(typeof(TerminalListForm).Name, intent);
            };

            // Handlers are attached first, so the view can be filled while they are live;
            // SubscribeEvent then sets isFormVisible to true, so the first OnResume leaves the
            // state unchanged.
            OnCreateView();
            SubscribeEvent();

            self = this;
        }

        /// <summary>
        /// Opens any URL with ACTION_VIEW; empty input is ignored and a missing handler app only
        /// produces a short toast.
        /// </summary>
        private void CallUrl(string url)
        {
            if (UtilShared.IsNull(url)) return;
            try { context.StartActivity(new Intent(Intent.ActionView, Uri.Parse(url))); }
            catch { Util.ToastShow("Не удается открыть ссылку", ToastLength.Short, context); }
        }

        /// <summary>
        /// Static and uses no instance state. It sizes the view height before the asynchronous load
        /// so the layout does not jump. Example: with ImageSizeFull 1000 and aspect 2, heightMax is
        /// 500; an 800x600 bitmap scales by 1.25 to 750 and is clamped to 500.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName)
        {
            Bitmap image = DatabaseHelper.GetPhoto(fileName, AppSettings.ImageSizeFull);
            // Without a decodable bitmap the view keeps its current size and content.
            if (image == null) return;
            float heightMax = AppSettings.ImageSizeFull / AppConfig.ProductFullImageMaxHeightAspect;
            float newCoef = (float)AppSettings.ImageSizeFull / (float)image.Width;
            float newHeight = (float)image.Height * newCoef;
            if (newHeight > heightMax) newHeight = heightMax;
            ViewGroup.LayoutParams imageParams = imageView.LayoutParameters;
            imageParams.Height = (int)Math.Round(newHeight);
            imageView.LayoutParameters = imageParams;
            imageView.RequestLayout();
            // Placeholder used for every failure path: a coloured background with full width and
            // the maximum height.
            Action notFoundImage = delegate () 
            {
                imageView.SetBackgroundColor(AppColor.ProductPhotoEmptyBG);
                imageView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)heightMax);
                imageView.RequestLayout();
            };
            // A missing photo file skips the load and shows the placeholder at once.
            if (!DatabaseHelper.CheckPhoto(fileName))
            {
                notFoundImage();
                return;
            }
            try
            {
                using (var file = new Java.IO.File(fileName))
                {
                    var pic = Square.Picasso.Picasso.Get().Load(file);
                    // Picasso loads asynchronously. On success the placeholder background is made
                    // transparent; on error the placeholder is shown again.
                    pic.Into(imageView, delegate() 
                    {
                        imageView.SetBackgroundColor(imageView.Context.Resources.GetColor(Android.Resource.Color.Transparent));
                    }, delegate(Java.Lang.Exception exception)
                    {
                        notFoundImage();
                    });
                }
            }
            catch { notFoundImage(); }
        }

        /// <summary>
        /// Reloads the logo from a file named by a logo update event.
        /// </summary>
        private void UpdateImage(string fileName)
        {
            LoadImage(imgLogo, fileName);
        }

        /// <summary>
        /// Opens the address in a maps app; empty text is ignored and any exception becomes a
        /// toast.
        /// </summary>
        private void CallMaps(string addressName)
        {
            if (UtilShared.IsNull(addressName)) return;
            try 
            { 
                Util.OpenMapsApp(addressName, context);
            }
            catch { Util.ToastShow("Не удается отобразить место на карте", ToastLength.Short, context); }
        }

        protected override void OnResume()
        {
            base.OnResume();
            OnResumeForm();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Marks the form hidden so later events are deferred instead of touching the UI.
            OnStopForm();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Detaches from AppDelegate.Sender so a destroyed activity no longer receives events.
            UnSubscribeEvent();
        }

        /// <summary>
        /// Back navigation is delegated to the host group, which manages the stack of child
        /// activities; with no host group nothing happens.
        /// </summary>
        public override void OnBackPressed()
        {
            (Parent as AboutActivityGroup)?.OnBackPressed();
        }

        private void SubscribeEvent()
        {
            // Removes the handlers first so calling this twice never attaches them twice.
            UnSubscribeEvent();

            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
            AppDelegate.Sender.OnAppInitFinish += AppInitFinishIfNeeded;

            isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
            AppDelegate.Sender.OnAppInitFinish -= AppInitFinishIfNeeded;
        }

        /// <summary>
        /// Only organization logo updates matter, and only when the logo is not configured as
        /// hidden. While visible the image is reloaded on the UI thread; otherwise the update is
        /// stored and flagged for OnResumeForm.
        /// </summary>
        private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            if ((kind == TabHostForm.UpdateImageProgress.KindImage.OrganizationLogo) && !AppConfig.AboutLogoHidden)
            {
                if (isFormVisible) RunOnUiThread(() => UpdateImage(fileName));
                else updateImage = new TabHostForm.UpdateImageProgress(kind, id, fileName);
                isUpdateImage = !isFormVisible;
            }
        }

        /// <summary>
        /// Rebuilds the view on the UI thread if visible; otherwise sets the flag. When
        /// OnResumeForm calls this again, the form is visible, so the rebuild runs and the flag is
        /// reset to false.
        /// </summary>
        private void AppInitFinishIfNeeded()
        {
            if (isFormVisible) RunOnUiThread(AppInitFinish);
            isAppInitFinish = !isFormVisible;
        }

        private void AppInitFinish()
        {
            // Settings may change once initialisation completes, so they are read again before the
            // view is rebuilt.
            configExternal = AppConfig.External;
            OnCreateView();
        }

        /// <summary>
        /// The early return prevents double replay when OnResume follows OnCreate, where
        /// SubscribeEvent already marked the form visible.
        /// </summary>
        private void OnResumeForm()
        {
            if (isFormVisible) return;
            isFormVisible = true;
            if (isUpdateImage && (updateImage != null)) UpdateImage(updateImage.FileName);
            if (isAppInitFinish) AppInitFinishIfNeeded();
        }

        private void OnStopForm()
        {
            isFormVisible = false;
            updateImage = null;
        }

        /// <summary>
        /// Always returns true, so the title bar is always shown.
        /// </summary>
        private bool IsTitleVisible()
        {
            return true;
        }

        /// <summary>
        /// Fills the whole screen from the current organization record and configuration; OnCreate
        /// and AppInitFinish both call it. Child visibility is set first and the section containers
        /// last, because each container's visibility is derived from its children.
        /// </summary>
        private void OnCreateView()
        {
            // The map button needs an initialised database as well as not being disabled in the
            // configuration.
            btnMaps.SetVisible(!AppConfig.TerminalListByAboutHidden && AppSettings.DbIsInit);
            vTitle.SetVisible(IsTitleVisible());
            
            lblTitle.SetText(AppConfigMain.ApplicationName);
            lblContactCaption.SetText(UtilShared.ToUpper("Контакты", AppConfig.FieldCaptionTextUpper));
            lblAdditionalCaption.SetText(UtilShared.ToUpper("Дополнительно", AppConfig.FieldCaptionTextUpper));

            btnMaps.SetText("На карте".ToUpper());

            lblShare.SetText("Поделиться приложением");

            organization = DatabaseHelper.GetOrganization();

            if (organization != null)
            {
                if (!string.IsNullOrEmpty(organization.LogoUrl) && !AppConfig.AboutLogoHidden)
                {
                    // The logo is loaded only when the organization has a logo URL, using the file
                    // name that DatabaseHelper derives from the organization id.
                    LoadImage(imgLogo, DatabaseHelper.GetPhotoFileName(organization.Id, organization.Id, 0));
                    imgLogo.SetVisible(true);
                }
                else imgLogo.SetHidden(true);
                
                // Several phone numbers are joined with ", ", e.g. ["111", "222"] becomes "111,
                // 222"; otherwise the single Phone field is used. The e-mail and web blocks below
                // follow the same pattern.
                if ((organization.PhoneOriginalList?.Count ?? 0) > 0)
                {
                    string phone = string.Empty;
                    organization.PhoneOriginalList.ForEach(x => 
                        phone = phone + (phone.IsNotNull() ? ", " : "") + x);
                    lblPhone.SetText(phone);
                }
                else lblPhone.SetText(organization.Phone);

                if (organization.EmailList != null && organization.EmailList.Count > 0) 
                {
                    string email = string.Empty;
                    organization.EmailList.ForEach(x => 
                        email = email + (email.IsNotNull() ? ", " : "") + x);
                    lblEmail.SetText(email);
                }
                else lblEmail.SetText(organization.Email);

                if (organization.HomePageList != null && organization.HomePageList.Count > 0) 
                {
                    string homePage = string.Empty;
                    organization.HomePageList.ForEach(x => 
                        homePage = homePage + (homePage.IsNotNull() ? ", " : "") + x?.Replace("https://", "")?.Replace("http://", ""));
                    lblWww.SetText(homePage);
                }
                else lblWww.SetText(organization.HomePage);

                lblAddress.SetText(organization.Address);

                // Each contact row is visible only if its label ended up with text, so an
                // organization with no e-mail hides the e-mail row.
                vPhone.SetVisible(lblPhone.GetText().IsNotNull());
                vEmail.SetVisible(lblEmail.GetText().IsNotNull());
                vWww.SetVisible(lblWww.GetText().IsNotNull());
                vAddress.SetVisible(lblAddress.GetText().IsNotNull());
                vShare.SetVisible(UtilShared.GetUpdateLink(Util.GetAppStore(this)).IsNotNull());

                // The card payment row needs its URL. It is then shown either in a bank review
                // build, or when online payment is enabled and some payment type's upper-cased
                // code equals OnlinePayTypeCode exactly. Only Code is upper-cased, so
                // OnlinePayTypeCode must already be upper-case to match.
                bool cardAgreementVisible = false;
                if (configExternal.OnlinePayAgreementUrl.IsNotNull())
                {
                    if (AppConfig.IsBankReviewBuild) cardAgreementVisible = true;
                    else if (configExternal.OnlinePayType != OnlinePayType.None)
                    {
                        var paymentTypeList = DatabaseHelper.GetPaymentTypeList();
                        cardAgreementVisible = (paymentTypeList != null) && (paymentTypeList.FindIndex(x => 
                            (x.Code.ToUpper() == configExternal.OnlinePayTypeCode)) >= 0);
                    }
                }
                vCardAgreement.SetVisible(cardAgreementVisible);

                vDeliveryInfo.SetVisible(configExternal.DeliveryInfoUrl.IsNotNull());
                vBonusInfo.SetVisible(configExternal.BonusInfoUrl.IsNotNull());

                vUserAgreement.SetVisible(configExternal.UserAgreementUrl.IsNotNull());
                vPrivacyPolicy.SetVisible(configExternal.PrivacyPolicyUrl.IsNotNull());
                vContractOffer.SetVisible(configExternal.ContractOfferUrl.IsNotNull());

                lblDescription.SetVisible(organization.Description.IsNotNull());
                // Visibility is decided on the untrimmed description, and the displayed text is
                // trimmed.
                lblDescription.Text = organization.Description?.Trim();

                // The "additional" section appears if any document row or the description is
                // visible; its caption follows the section.
                vAdditional.SetVisible(vCardAgreement.IsVisible() || vDeliveryInfo.IsVisible() || vBonusInfo.IsVisible() || organization.Description.IsNotNull() ||
                    vUserAgreement.IsVisible() || vPrivacyPolicy.IsVisible() || vContractOffer.IsVisible());
                lblAdditionalCaption.SetVisible(vAdditional.IsVisible());
            }
            else
            {
                // Without organization data only the contact rows are hidden; the document rows,
                // description and logo keep whatever visibility they already had.
                vPhone.SetHidden(true);
                vEmail.SetHidden(true);
                vWww.SetHidden(true);
                vAddress.SetHidden(true);
            }
            // Labels are set only for rows that are visible.
            if (vCardAgreement.IsVisible()) lblCardAgreement.SetText("Информация по оплате банковской картой");
            if (vDeliveryInfo.IsVisible()) lblDeliveryInfo.SetText("Условия доставки заказа");
            if (vBonusInfo.IsVisible()) lblBonusInfo.SetText("Условия бонусной системы");
            if (vUserAgreement.IsVisible()) lblUserAgreement.SetText("Пользовательское соглашение");
            if (vPrivacyPolicy.IsVisible()) lblPrivacyPolicy.SetText("Политика конфиденциальности");
            if (vContractOffer.IsVisible()) lblContractOffer.SetText("Оферта");

            // Each social icon is shown only when its URL is configured, whether or not
            // organization data exists.
            imgFacebook.SetVisible(configExternal.FacebookPageUrl.IsNotNull());
            imgInstagram.SetVisible(configExternal.InstagramPageUr.IsNotNull());
            imgTelegram.SetVisible(configExternal.TelegramPageUrl.IsNotNull());
            imgTiktok.SetVisible(configExternal.TiktokPageUrl.IsNotNull());
            imgVk.SetVisible(configExternal.VkPageUrl.IsNotNull());
            imgWhatsapp.SetVisible(configExternal.WhatsappPageUrl.IsNotNull());
            imgYoutube.SetVisible(configExternal.YoutubePageUrl.IsNotNull());

            vSocial.SetVisible(imgFacebook.IsVisible() || imgInstagram.IsVisible() || imgTelegram.IsVisible() || imgTiktok.IsVisible() || imgVk.IsVisible() || imgWhatsapp.IsVisible() || imgYoutube.IsVisible());
            // The contact section is shown if any contact row or the social bar is visible, so it
            // must be computed after vSocial.
            vContact.SetVisible(vPhone.IsVisible() || vEmail.IsVisible() || vWww.IsVisible() || vAddress.IsVisible() || vSocial.IsVisible());
        }
    }
}
