/*
 * Builds the pop-up user settings sub-view with two group boxes. The first holds profile and theme
 * combo boxes, a system-preferences list and a Save button; the second holds a language radio
 * group and its own Save button. Create follows the usual build order: fill an AlfaViewDef, wrap
 * it in an initialised AlfaView, register it and set caption and placement. The combo boxes and
 * the radio group get their entries through methods mapped to OnGetControlData, and buttons map
 * OnClickSubmit to OnButtonClick. CreateControls has two overloads: the one-argument overload
 * records UserSettingsSubViewHandler and the view methods, then calls the ref overload that lays
 * out the controls.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using System;
using System.Globalization;

namespace PrideRen
{
    #region UserSettingsFactor

    class UserSettingsFactory : AlfaPresentationAppSubViewFactory
    {
        public UserSettingsFactory(IAlfaPresentationManagerAccessor aPmAccessor, IUserPresentationApplicationAccessor appAccessor)
            : base(aPmAccessor, appAccessor)
        { }

        /// <summary>
        /// The definition is filled before AlfaView is constructed, and the view is initialised
        /// before being wrapped. The base reference is applied only when the user reference is
        /// neither null nor empty.
        /// </summary>
        public override SubView Create(AlfaPresentationApp app)
        {
            AlfaViewDef alfaViewDef = new AlfaViewDef();
            alfaViewDef.Name = AlfaPresentationAppSubView.UserSettingsSubView;
            alfaViewDef.Type = AlfaViewDef.Types.PopUp;

            CreateControls(alfaViewDef);
            AlfaView view = new AlfaView(pm.ModelSource, alfaViewDef, $"{nameof(UserSettingsFactory)}_{nameof(SubView)}");
            if (!AlfaReference.IsNullOrEmpty(pm.ModelSource.User.Reference))
                view.SetBaseReference(pm.ModelSource.User.Reference);
            view.InitWithoutGetData();
            view.CompleteInit();
            var res = new AlfaPresentationAppSubView(view, _appAccessor.PresentationApp);
            res.SetStackedViewLayout(true);
            SubView alfaSubView = res;
            RegisterSubView(alfaSubView);
            alfaSubView.Caption = Tr.Translate(AlfaUIControlTexts.UserSettings.GetDescription());
            alfaSubView.Width = "40%";
            // Right-to-left cultures such as ar-SA place the panel on the left; others, such as
            // en-US, place it on the right.
            alfaSubView.Position = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.Left : PositionType.Right;
            alfaSubView.Boundary = Boundaries.MainContent;
            return alfaSubView;
        }

        void CreateControls(AlfaViewDef aView)
        {
            aView.AssemblyName = typeof(UserSettingsSubViewHandler).Assembly.GetName().Name;
            aView.AssemblyClass = typeof(UserSettingsSubViewHandler).FullName;
            QuanoLix.AlfaMethod method = new AlfaMethod("OnEnterView", "OnEnterView");
            aView.Methods.Add(method);

            method = new AlfaMethod("OnExitView", "OnExitView");
            aView.Methods.Add(method);

            int tabIndex = 0;
            // This resolves to the two-parameter overload because of the ref argument; it does not
            // recurse.
            CreateControls(aView, ref tabIndex);
            aView.PropagateDesignLightInfo();
        }

        /// <summary>
        /// Stores a copy of the definition, made with XmlSerializableUtils.CopyTo, as TagObject.
        /// TabIndex is assigned after each call, so it is missing from the copy.
        /// </summary>
        private void SetControlDefTagObject(AlfaControlDef aControlDef)
        {
            var loc = new AlfaControlDef();
            XmlSerializableUtils.CopyTo(aControlDef, loc);
            aControlDef.TagObject = loc;
        }

        /// <summary>
        /// Offsets in the first group: profile at 10, theme at 70, preferences list at 130 and Save
        /// at 200. The offset ends at 250, which becomes the language group's Top.
        /// </summary>
        private void CreateControls(AlfaViewDef aViewDef, ref int tabIndex)
        {
            int controlWidth = 500, topPossition = 10, controlLeft = 10;
            AlfaControlDef controlDef = new AlfaControlDef();
            controlDef.Type = AlfaControlDef.Types.GroupBox;
            controlDef.Caption = Tr.Translate(AlfaUIControlTexts.Profile.GetDescription());
            aViewDef.Controls.Add(controlDef);

            controlDef.TabIndex = 1;
            controlDef.Top = topPossition;

            //Perfiles de usuario
            AlfaControlDef profileControl = new AlfaControlDef();
            controlDef.Controls.Add(profileControl);

            profileControl.Type = AlfaControlDef.Types.ComboBox;

            profileControl.Name = AlfaPresentationAppSubView.CmbProfile;
            profileControl.Submit = false;
            profileControl.Top = topPossition;
            profileControl.Left = controlLeft;
            profileControl.Height = 22;
            profileControl.Width = controlWidth;
            profileControl.AutoSize = true;
            profileControl.Hint = Tr.Translate(AlfaUIControlTexts.ProfileMessage.GetDescription());
            profileControl.Caption = Tr.Translate(AlfaUIControlTexts.CurrentProfile.GetDescription());
            SetControlDefTagObject(profileControl);
            profileControl.TabIndex = tabIndex++;

            // The combo box entries come from OnGetProfiles, which is mapped to OnGetControlData;
            // the theme and language controls follow the same pattern.
            QuanoLix.AlfaMethod method = new AlfaMethod("OnGetProfiles", "OnGetControlData");
            profileControl.Methods.Add(method);

            topPossition += 60;
            // Temas
            AlfaControlDef themeControl = new AlfaControlDef();
            controlDef.Controls.Add(themeControl);

            themeControl.Type = AlfaControlDef.Types.ComboBox;

            themeControl.Name = AlfaPresentationAppSubView.CmbTheme;
            themeControl.Submit = false;
            themeControl.Top = topPossition;
            themeControl.Left = controlLeft;
            themeControl.Height = 22;
            themeControl.Width = controlWidth;
            themeControl.AutoSize = true;
            themeControl.Hint = Tr.Translate(AlfaUIControlTexts.SelectTheVisualTheme.GetDescription());
            themeControl.Caption = Tr.Translate(AlfaUIControlTexts.Theme.GetDescription());
            SetControlDefTagObject(themeControl);
            themeControl.TabIndex = tabIndex++;

            method = new AlfaMethod("OnGetThemes", "OnGetControlData");
            themeControl.Methods.Add(method);

            topPossition += 60;

            // A GenericListDef is used through an AlfaControlDef variable. No Type, caption,
            // method or TagObject copy is set on it here, and RefreshOnSubmit is false.
            AlfaControlDef systemPreferencesControl = new GenericListDef();
            controlDef.Controls.Add(systemPreferencesControl);

            systemPreferencesControl.Name = AlfaPresentationAppSubView.ListSystemPreferencesControlName;
            systemPreferencesControl.RefreshOnSubmit = false;
            systemPreferencesControl.TabIndex = tabIndex++;
            systemPreferencesControl.Top = topPossition;
            systemPreferencesControl.Left = controlLeft;
            systemPreferencesControl.Height = 50;
            systemPreferencesControl.Width = controlWidth;
            systemPreferencesControl.AutoSize = true;

            topPossition += 70;
            AlfaControlDef submitControl = new AlfaControlDef();
            controlDef.Controls.Add(submitControl);

            submitControl.Type = AlfaControlDef.Types.Button;
            submitControl.Name = AlfaPresentationAppSubView.SubmitSystemPreferencesButtonControlName;
            submitControl.Submit = true;
            submitControl.Top = topPossition;
            submitControl.Left = controlLeft;
            submitControl.Height = 20;
            submitControl.Width = controlWidth;
            submitControl.AutoSize = true;
            // DefaultSubmitButtonPosition is false on both Save buttons in this view.
            submitControl.DefaultSubmitButtonPosition = false;
            submitControl.Caption = Tr.Translate(AlfaUIControlTexts.Save.GetDescription());
            submitControl.SubmitSection = true;
            SetControlDefTagObject(submitControl);
            submitControl.TabIndex = tabIndex++;

            method = new AlfaMethod("OnClickSubmit", "OnButtonClick");
            submitControl.Methods.Add(method);

            topPossition += 50;

            //Idiomas
            controlDef = new AlfaControlDef();
            controlDef.Type = AlfaControlDef.Types.GroupBox;
            controlDef.Caption = Tr.Translate(AlfaUIControlTexts.Language.GetDescription());
            aViewDef.Controls.Add(controlDef);

            // Group tab indexes are fixed at 1 and 2, separate from the ref counter. The counter
            // numbers the controls 0 to 5 in creation order: profile, theme, list, Save,
            // languages, Save.
            controlDef.TabIndex = 2; 
            controlDef.Top = topPossition;


            // Controls inside the language group are positioned from 10 again, independent of the
            // group's own Top of 250.
            topPossition = 10;
            // Each culture reserves 35 units of height, so three cultures give 105. With zero
            // cultures the height stays at 35 rather than dropping to 0.
            int langCount = pm.ModelSource.MultiCultureManager.MMCultures.Count;
            int radioControlHeitght = 35;

            if (langCount > 0)
                radioControlHeitght *= langCount;

            // This resets the offset to 10 a second time; nothing between the two resets changes
            // it.
            topPossition = 10;
            //Lista de idomas recibida de la capa servidor
            AlfaControlDef languageControl = new AlfaControlDef();
            controlDef.Controls.Add(languageControl);

            languageControl.Type = AlfaControlDef.Types.RadioButtonGroup;

            languageControl.Name = AlfaPresentationAppSubView.RadioButtonLanguages;
            languageControl.Submit = false;
            languageControl.Top = topPossition;
            languageControl.Left = controlLeft;
            languageControl.Height = radioControlHeitght;
            languageControl.Width = controlWidth;
            languageControl.AutoSize = true;
            languageControl.Caption = Tr.Translate(AlfaUIControlTexts.SelectTheInterfaceLanguage.GetDescription());
            SetControlDefTagObject(languageControl);
            languageControl.TabIndex = tabIndex++;

            method = new AlfaMethod("OnGetLanguages", "OnGetControlData");
            languageControl.Methods.Add(method);

            // The button goes 20 below the radio group. With three cultures, that is 10 + 105 + 20
            // = 135.
            topPossition += radioControlHeitght + 20;

            submitControl = new AlfaControlDef();
            controlDef.Controls.Add(submitControl);

            submitControl.Type = AlfaControlDef.Types.Button;

            submitControl.Name = AlfaPresentationAppSubView.SubmitLanguageButtonControlName;
            submitControl.Submit = true;
            submitControl.Top = topPossition;
            submitControl.Left = controlLeft;
            submitControl.Width = controlWidth;
            submitControl.Height = 20;
            submitControl.DefaultSubmitButtonPosition = false;
            submitControl.AutoSize = true;
            submitControl.Caption = Tr.Translate(AlfaUIControlTexts.Save.GetDescription());
            submitControl.SubmitSection = true;
            SetControlDefTagObject(submitControl);
            submitControl.TabIndex = tabIndex++;

            // The language button uses the same OnClickSubmit to OnButtonClick mapping as every
            // other button in both views.
            method = new AlfaMethod("OnClickSubmit", "OnButtonClick");
            submitControl.Methods.Add(method);
        }
    }
    #endregion
}
