/*
 * Builds the user settings subview in two group boxes. The first holds system preferences: a
 * profile combo, a theme combo, a preferences list and a submit button. The second holds a
 * language radio group, sized by the number of cultures, and its own submit button. Create adds
 * the handler's OnEnterView and OnExitView methods. It lays out the controls with a running
 * vertical offset and propagates design info. Then it wraps the definition in an AlfaView, binds
 * it to the current user's reference when there is one, and lets SubviewFactoryHelper build a
 * UserSettingsSubview under the translated user-info title.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Infrastructure;

namespace PrideRen.SubViews
{
    internal class UserSettingsSubviewFactory : IApplicationLevelSubviewFactory
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly IUserPresentationApplicationAccessor _appAccessor;
        private readonly SubviewFactoryHelper _svHelper;

        public UserSettingsSubviewFactory(IUserSessionModelSourceAccessor msAccessor, IUserPresentationApplicationAccessor appAccessor, SubviewFactoryHelper svHelper)
        {
            _msAccessor = msAccessor;
            _appAccessor = appAccessor;
            _svHelper = svHelper;
        }

        public SubView Create()
        {
            AlfaViewDef view = new AlfaViewDef();
            view.Name = UserSettingsSubview.SubviewName;
            view.Type = AlfaViewDef.Types.GraphicView;
            view.AssemblyName = typeof(UserSettingsSubViewHandler).Assembly.GetName().Name;
            view.AssemblyClass = typeof(UserSettingsSubViewHandler).FullName;
            view.Methods.Add(new AlfaMethod("OnEnterView", AlfaPresentationDef.OnEnterViewMethodName));
            view.Methods.Add(new AlfaMethod("OnExitView", AlfaPresentationDef.OnExitViewMethodName));

            CreateControls(view);
            // Design info is propagated only after CreateControls has added every control, so all
            // of them receive it.
            view.PropagateDesignLightInfo();

            AlfaView avw = new AlfaView(_msAccessor.UserModelSource, view, "UserSettingsFactory_SubView");

            // The base reference is set only for a user reference that is not null or empty.
            // Otherwise the view keeps whatever base reference it had.
            AlfaReference userReference = _msAccessor.UserModelSource.User.Reference;
            if (!AlfaReference.IsNullOrEmpty(userReference))
            {
                avw.SetBaseReference(userReference);
            }

            return _svHelper.InitializeViewAndCreateSubview(avw, vw => new UserSettingsSubview(vw, _appAccessor), Tr.Translate(AlfaUIControlTexts.UserInfo));
        }

        /// <summary>
        /// Each control that gets a TagObject has this run after its layout, hint and caption are
        /// set but before its TabIndex and Methods. The copy is taken from the definition in that
        /// state.
        /// </summary>
        private void SetControlDefTagObject(AlfaControlDef aControlDef)
        {
            // Se copia porque no se puede serializar a si mismo
            AlfaControlDef copy = new AlfaControlDef();
            XmlSerializableUtils.CopyTo(aControlDef, copy);
            aControlDef.TagObject = copy;
        }

        private void CreateControls(AlfaViewDef aViewDef)
        {
            int tabIndex = 0;
            // All controls in both groups share this width of 500.
            int cboWidth = 500;
            // The running offset places the profile combo at 10, the theme combo at 70, the list
            // at 130 and the system button at 200. It ends at 250, which becomes the Top of the
            // languages group.
            int nextTop = 10;

            AlfaControlDef grbSystemPreferences = new AlfaControlDef();
            grbSystemPreferences.Type = "GroupBox";
            grbSystemPreferences.Caption = Tr.Translate(AlfaUIControlTexts.GrbSystemPreferences.GetDescription());
            aViewDef.Controls.Add(grbSystemPreferences);
            // The group boxes take fixed tab indexes 1 and 2. Their children use the separate
            // counter from 0 to 5: profile 0, theme 1, list 2, system button 3, languages 4,
            // language button 5.
            grbSystemPreferences.TabIndex = 1;
            grbSystemPreferences.Top = 10;

            //
            // Cbo perfiles
            //
            AlfaControlDef cboProfile = new AlfaControlDef();
            grbSystemPreferences.Controls.Add(cboProfile);
            cboProfile.Type = "ComboBox";
            cboProfile.Name = UserInfoSubviewsDefinitions.CmbProfile;
            // With Submit false, choosing a profile does not post the view. Its items come from
            // the OnGetProfiles method, bound to the control-data hook below.
            cboProfile.Submit = false;
            cboProfile.Top = nextTop;
            cboProfile.Left = 10;
            cboProfile.Height = 22;
            cboProfile.Width = cboWidth;
            cboProfile.AutoSize = true;
            cboProfile.Hint = Tr.Translate(AlfaUIControlTexts.HintProfile.GetDescription());
            cboProfile.Caption = Tr.Translate(AlfaUIControlTexts.CaptionProfile.GetDescription());

            SetControlDefTagObject(cboProfile);
            cboProfile.TabIndex = tabIndex++;

            AlfaMethod methodLoadContent = new AlfaMethod("OnGetProfiles", AlfaControlHandler.OnGetControlDataMethodName);
            cboProfile.Methods.Add(methodLoadContent);

            nextTop += 60;

            //
            // Cbo theme
            //
            AlfaControlDef cboTheme = new AlfaControlDef();
            grbSystemPreferences.Controls.Add(cboTheme);
            cboTheme.Type = "ComboBox";
            cboTheme.Name = UserInfoSubviewsDefinitions.CmbTheme;
            cboTheme.Submit = false;
            cboTheme.Top = nextTop;
            cboTheme.Left = 10;
            cboTheme.Height = 22;
            cboTheme.Width = cboWidth;
            cboTheme.AutoSize = true;
            cboTheme.Hint = Tr.Translate(AlfaUIControlTexts.UISkin_Hint.GetDescription());
            cboTheme.Caption = Tr.Translate(AlfaUIControlTexts.CaptionTheme.GetDescription());

            SetControlDefTagObject(cboTheme);
            cboTheme.TabIndex = tabIndex++;

            AlfaMethod methodLoadContent2 = new AlfaMethod("OnGetThemes", AlfaControlHandler.OnGetControlDataMethodName);
            cboTheme.Methods.Add(methodLoadContent2);

            nextTop += 60;

            //
            // List de preferencias del sistema
            //
            GenericListDef lvwSystemPreferences = new GenericListDef();
            grbSystemPreferences.Controls.Add(lvwSystemPreferences);
            lvwSystemPreferences.Name = UserInfoSubviewsDefinitions.ListSystemPreferencesControlName;
            // RefreshOnSubmit is false for the preferences list.
            lvwSystemPreferences.RefreshOnSubmit = false;
            lvwSystemPreferences.TabIndex = tabIndex++;
            lvwSystemPreferences.Top = nextTop;
            lvwSystemPreferences.Left = 10;
            lvwSystemPreferences.Height = 50;
            lvwSystemPreferences.Width = cboWidth;
            lvwSystemPreferences.AutoSize = true;

            nextTop += 70;

            //
            // Boton para grabar las preferencias del sistema
            //
            AlfaControlDef buttonChangeSystemPreferences = new AlfaControlDef();
            grbSystemPreferences.Controls.Add(buttonChangeSystemPreferences);
            buttonChangeSystemPreferences.Type = "Button";
            buttonChangeSystemPreferences.Name = UserInfoSubviewsDefinitions.SubmitSystemPreferencesButtonControlName;
            buttonChangeSystemPreferences.Submit = true;
            buttonChangeSystemPreferences.Top = nextTop;
            buttonChangeSystemPreferences.Left = 10;
            buttonChangeSystemPreferences.Height = 20;
            buttonChangeSystemPreferences.Width = cboWidth;
            buttonChangeSystemPreferences.AutoSize = true;
            // This button does not use the default submit position. SubmitSection is set, as it is
            // on the language button.
            buttonChangeSystemPreferences.DefaultSubmitButtonPosition = false;
            buttonChangeSystemPreferences.Caption = Tr.Translate(AlfaUIControlTexts.SUBMIT.GetDescription());
            buttonChangeSystemPreferences.SubmitSection = true;

            SetControlDefTagObject(buttonChangeSystemPreferences);
            buttonChangeSystemPreferences.TabIndex = tabIndex++;

            AlfaMethod method1 = new AlfaMethod("OnClickSubmit", AlfaControlHandler.OnButtonClickMethodName);
            buttonChangeSystemPreferences.Methods.Add(method1);

            nextTop += 50;

            //
            // Group Box de los lenguajes
            //
            grbSystemPreferences = new AlfaControlDef();
            grbSystemPreferences.Type = "GroupBox";
            grbSystemPreferences.Caption = Tr.Translate(AlfaUIControlTexts.GroupBox_Languages.GetDescription());
            aViewDef.Controls.Add(grbSystemPreferences);
            grbSystemPreferences.TabIndex = 2;
            // This Top takes the offset of 250 from the first group before the offset restarts at
            // 10 for the children inside the new group.
            grbSystemPreferences.Top = nextTop;
            nextTop = 10;

            // La altura del grupo depende del número de lenguajes
            int numberOfLanguages = _msAccessor.UserModelSource.MultiCultureManager.MMCultures.Count;
            int lngPreferencesHeight = 35;
            if (numberOfLanguages > 0)
                lngPreferencesHeight = lngPreferencesHeight * numberOfLanguages;

            nextTop = 10; // Para que empiece después del header...

            //
            // List de lenguajes
            //
            AlfaControlDef rbtLanguages = new AlfaControlDef();
            grbSystemPreferences.Controls.Add(rbtLanguages);
            rbtLanguages.Type = "RadioButtonGroup";
            rbtLanguages.Name = UserInfoSubviewsDefinitions.RadioButtonLanguages;
            rbtLanguages.Submit = false;
            rbtLanguages.Top = nextTop;
            rbtLanguages.Left = 10;
            rbtLanguages.Height = lngPreferencesHeight;
            rbtLanguages.Width = cboWidth;
            rbtLanguages.AutoSize = true;
            rbtLanguages.Caption = Tr.Translate(AlfaUIControlTexts.UserPreferences.GetDescription());

            SetControlDefTagObject(rbtLanguages);
            rbtLanguages.TabIndex = tabIndex++;

            // The radio options come from OnGetLanguages, bound to the control-data hook, as the
            // combos' items do.
            AlfaMethod methodLoadLanguages = new AlfaMethod("OnGetLanguages", AlfaControlHandler.OnGetControlDataMethodName);
            rbtLanguages.Methods.Add(methodLoadLanguages);


            // The language button sits 20 below the radio group. With 3 cultures that is 10 + 105
            // + 20 = 135.
            nextTop = nextTop + lngPreferencesHeight + 20; // Para después de los controles

            //
            // Boton para grabar las preferencias de los lenguajes
            //
            AlfaControlDef buttonChangeLanguage = new AlfaControlDef();
            grbSystemPreferences.Controls.Add(buttonChangeLanguage);
            buttonChangeLanguage.Type = "Button";
            buttonChangeLanguage.Name = UserInfoSubviewsDefinitions.SubmitLanguageButtonControlName;
            buttonChangeLanguage.Submit = true;
            buttonChangeLanguage.Top = nextTop;
            buttonChangeLanguage.Left = 10;
            buttonChangeLanguage.Width = cboWidth;
            buttonChangeLanguage.Height = 20;
            buttonChangeLanguage.DefaultSubmitButtonPosition = false;
            buttonChangeLanguage.AutoSize = true;
            buttonChangeLanguage.Caption = Tr.Translate(AlfaUIControlTexts.SUBMIT.GetDescription());
            buttonChangeLanguage.SubmitSection = true;

            SetControlDefTagObject(buttonChangeLanguage);
            buttonChangeLanguage.TabIndex = tabIndex++;

            // Both submit buttons bind the same OnClickSubmit method, and each is told apart only
            // by its own control name.
            AlfaMethod methodUserIdentitySubmit = new AlfaMethod("OnClickSubmit", AlfaControlHandler.OnButtonClickMethodName);
            buttonChangeLanguage.Methods.Add(methodUserIdentitySubmit);
        }
    }
}
