/*
 * Builds the pop-up sub-view in which the current user sees an avatar picture and an email field,
 * and, under some conditions, fields for changing the password. Create builds an AlfaViewDef and
 * fills it through CreateControls and CreateTabs. It then wraps the definition in an AlfaView
 * bound to the presentation manager's model source, registers the result and sets its caption and
 * placement. CreateControls records the handler type and the view-level enter and exit methods.
 * CreateTabs lays out the group boxes using a running vertical offset and a tab-index counter
 * passed by ref. Buttons and the picture keep a copy of their own definition through
 * SetControlDefTagObject.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Configuration;
using System.Globalization;

namespace PrideRen
{
    #region UserPersonalInfo

    /// <summary>
    /// Each call to Create builds a fresh definition, view and sub-view; nothing is cached between
    /// calls on this factory.
    /// </summary>
    class UserPersonalInfoFactory : AlfaPresentationAppSubViewFactory
    {
        public UserPersonalInfoFactory(IAlfaPresentationManagerAccessor aPmAccessor, IUserPresentationApplicationAccessor appAccessor)
            : base(aPmAccessor, appAccessor)
        { }

        /// <summary>
        /// The order matters: the definition must be filled before AlfaView is constructed, because
        /// the constructor takes it. The view is initialised and completed before being wrapped and
        /// registered, and caption, width, position and boundary are set on the registered object
        /// last.
        /// </summary>
        public override SubView Create(AlfaPresentationApp app)
        {
            AlfaViewDef alfaViewDef = new AlfaViewDef();
            alfaViewDef.Name = AlfaPresentationAppSubView.UserPersonalInfoSubView;
            alfaViewDef.Type = AlfaViewDef.Types.PopUp;

            CreateControls(alfaViewDef);
            AlfaView view = new AlfaView(pm.ModelSource, alfaViewDef, $"{nameof(UserPersonalInfoFactory)}_{nameof(SubView)}");
            // A base reference is set only when the user's reference is neither null nor empty;
            // otherwise the view is initialised without one.
            if (!AlfaReference.IsNullOrEmpty(pm.ModelSource.User.Reference))
                view.SetBaseReference(pm.ModelSource.User.Reference);
            view.InitWithoutGetData();
            view.CompleteInit();
            var res = new AlfaPresentationAppSubView(view, _appAccessor.PresentationApp);
            res.SetStackedViewLayout(true);
            SubView alfaSubView = res;
            RegisterSubView(alfaSubView);
            alfaSubView.Caption = Tr.Translate(AlfaUIControlTexts.MyPersonalDetails.GetDescription());
            alfaSubView.Width = "40%";
            // Right-to-left cultures put the panel on the left and all others on the right. For
            // example, a current culture of ar-SA gives PositionType.Left and en-US gives
            // PositionType.Right.
            alfaSubView.Position = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.Left : PositionType.Right;
            alfaSubView.Boundary = Boundaries.MainContent;
            return alfaSubView;
        }

        /// <summary>
        /// The view records the assembly name and full type name of UserPersonalInfoSubViewHandler.
        /// Method names here and on the buttons are plain strings the compiler does not check, so
        /// renaming them needs matching edits in those strings.
        /// </summary>
        void CreateControls(AlfaViewDef aView)
        {
            aView.AssemblyName = typeof(UserPersonalInfoSubViewHandler).Assembly.GetName().Name;
            aView.AssemblyClass = typeof(UserPersonalInfoSubViewHandler).FullName;
            QuanoLix.AlfaMethod method = new AlfaMethod("OnEnterView", "OnEnterView");
            aView.Methods.Add(method);

            method = new AlfaMethod("OnExitView", "OnExitView");
            aView.Methods.Add(method);

            // The counter starts at 0 and CreateTabs increments it once per control. The picture
            // gets 0, its button 1, the email field 2 and its button 3, and the password controls
            // 4 to 7 when they are built.
            int tabIndex = 0;
            CreateTabs(aView, ref tabIndex);
            // Called after every control has been added, so all nested definitions exist when it
            // runs.
            aView.PropagateDesignLightInfo();
        }

        /// <summary>
        /// Makes a new AlfaControlDef, copies the given definition into it with
        /// XmlSerializableUtils.CopyTo, and stores that copy as TagObject. The copy reflects the
        /// definition at the moment of the call. For the picture, Hint, Caption and TabIndex are
        /// assigned afterwards, and for each button TabIndex is assigned afterwards, so those later
        /// values are absent from the stored copy.
        /// </summary>
        private void SetControlDefTagObject(AlfaControlDef aControlDef)
        {
            var loc = new AlfaControlDef();
            XmlSerializableUtils.CopyTo(aControlDef, loc);
            aControlDef.TagObject = loc;
        }

        /// <summary>
        /// topPossition is shared across all groups rather than reset per group box, so each
        /// control's Top keeps growing from the first group's values. Group boxes get fixed tab
        /// indexes 1, 2 and 3, independent of the ref counter used for the controls inside them.
        /// </summary>
        private void CreateTabs(AlfaViewDef aViewDef, ref int tabIndex)
        {
            int topPossition = 10;
            int controlWidth = 450;
            AlfaControlDef controlDef = new AlfaControlDef();
            controlDef.Type = AlfaControlDef.Types.GroupBox;
            controlDef.Caption = Tr.Translate(AlfaUIControlTexts.UserAvatar.GetDescription());
            aViewDef.Controls.Add(controlDef);

            controlDef.TabIndex = 1;
            controlDef.Top = 10;

            AlfaControlDef imageControl = new AlfaControlDef();
            controlDef.Controls.Add(imageControl);

            imageControl.Type = AlfaControlDef.Types.Picture;
            // Both the control type and the value type are Picture. Submit is false, so the image
            // itself is not a submit trigger; saving goes through the button below.
            imageControl.ValueType = AlfaValueType.Picture;

            imageControl.Name = AlfaPresentationAppSubView.UserPicture;
            imageControl.PropertyName = "Picture";
            imageControl.Submit = false;
            imageControl.Top = topPossition;
            imageControl.Left = 10;
            imageControl.Width = controlWidth;
            imageControl.Height = 150;
            imageControl.Width = 150;
            imageControl.AutoSize = false;
            SetControlDefTagObject(imageControl);
            imageControl.Hint = Tr.Translate(AlfaUIControlTexts.ImageOfYourChoice.GetDescription());
            imageControl.Caption = Tr.Translate(AlfaUIControlTexts.Avatar.GetDescription());
            imageControl.TabIndex = tabIndex++;

            // The offset moves from 10 to 250, leaving room below the 150-high picture for the
            // Save button.
            topPossition += 240;

            AlfaControlDef submitControl1 = new AlfaControlDef();
            controlDef.Controls.Add(submitControl1);

            submitControl1.Type = AlfaControlDef.Types.Button;
            submitControl1.Name = AlfaPresentationAppSubView.SubmitPicturePersonalSettingsButtonControlName;
            submitControl1.Submit = true;
            submitControl1.Top = topPossition;
            submitControl1.Left = 10;
            submitControl1.Width = controlWidth;
            submitControl1.Height = 20;
            submitControl1.AutoSize = true;
            submitControl1.Caption = Tr.Translate(QuanoLix.AlfaUIControlTexts.Save.GetDescription());
            // Submit and SubmitSection are both true on each Save button in this view.
            submitControl1.SubmitSection = true;
            SetControlDefTagObject(submitControl1);
            submitControl1.TabIndex = tabIndex++;

            // The button's click is bound by name: OnClickSubmit is mapped to OnButtonClick, and
            // all three buttons here use the same pair.
            QuanoLix.AlfaMethod method = new AlfaMethod("OnClickSubmit", "OnButtonClick");
            submitControl1.Methods.Add(method);

            // - Mail 
            controlDef = new AlfaControlDef();
            controlDef.Caption = Tr.Translate(AlfaUIControlTexts.UserEMail.GetDescription());
            controlDef.Type = AlfaControlDef.Types.GroupBox;
            controlDef.TabIndex = 2;
            aViewDef.Controls.Add(controlDef);

            // User email.
            AlfaControlDef emailControl = new AlfaControlDef();
            controlDef.Controls.Add(emailControl);

            emailControl.Name = AlfaPresentationAppSubView.Email;
            emailControl.SubType = string.Empty;
            emailControl.Type = AlfaControlDef.Types.Edit;
            emailControl.ValueType = AlfaValueType.String;

            emailControl.Caption = Tr.Translate(AlfaUIControlTexts.Email.GetDescription());
            // Continuing the shared offset, the email edit sits at Top 250 inside its own group
            // box.
            emailControl.Top = topPossition;
            emailControl.Left = 10;
            emailControl.Height = 30;
            emailControl.Width = controlWidth;
            emailControl.AutoSize = true;
            emailControl.Hint = Tr.Translate(AlfaUIControlTexts.EnterANewValidEmpleadoAndPressTheSaveButton.GetDescription());
            emailControl.TabIndex = tabIndex++;

            // Moves the offset from 250 to 310 for the email Save button.
            topPossition += 60;

            AlfaControlDef submitControl2 = new AlfaControlDef();
            controlDef.Controls.Add(submitControl2);

            submitControl2.Type = AlfaControlDef.Types.Button;
            submitControl2.Name = AlfaPresentationAppSubView.SubmitEmailPersonalSettingsButtonControlName;
            submitControl2.Submit = true;
            submitControl2.Top = topPossition;
            submitControl2.Left = 10;
            submitControl2.Width = controlWidth;
            submitControl2.Height = 20;
            submitControl2.AutoSize = true;
            submitControl2.Caption = Tr.Translate(AlfaUIControlTexts.Save.GetDescription());
            submitControl2.SubmitSection = true;
            SetControlDefTagObject(submitControl2);
            submitControl2.TabIndex = tabIndex++;
            
            method = new AlfaMethod("OnClickSubmit", "OnButtonClick");
            submitControl2.Methods.Add(method);

            // Change password
            if (pm.ModelSource.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.Standard
                && pm.ModelSource.User.Name != ""
                && pm.ModelSource.User.Type != UserType.NoAccess)
            {
                // - Change password pass
                controlDef = new AlfaControlDef();
                // This whole group is built only in Standard authentication mode, when the user's
                // name is not empty and the user type is not NoAccess; otherwise the view has just
                // the avatar and email groups. The tab counter then ends at 4 instead of 8.
                controlDef.Caption = Tr.Translate(AlfaUIControlTexts.ChangePassword.GetDescription());
                controlDef.Type = AlfaControlDef.Types.GroupBox;
                controlDef.TabIndex = 3;
                aViewDef.Controls.Add(controlDef);

                // Control pass.
                AlfaControlDef oldPasswordControl = new AlfaControlDef();
                controlDef.Controls.Add(oldPasswordControl);

                oldPasswordControl.Name = AlfaPresentationAppSubView.OldPassword;
                // SubType "Password" is set on all three password edits; the email edit sets
                // SubType to string.Empty instead.
                oldPasswordControl.SubType = "Password";
                oldPasswordControl.Type = AlfaControlDef.Types.Edit;
                oldPasswordControl.ValueType = AlfaValueType.String;

                oldPasswordControl.Caption = Tr.Translate(AlfaUIControlTexts.OldPassword.GetDescription());
                // The offset carries over from the email button, so the old-password edit is at
                // Top 310.
                oldPasswordControl.Top = topPossition;
                oldPasswordControl.Left = 10;
                oldPasswordControl.Height = 30;
                oldPasswordControl.Width = controlWidth;
                oldPasswordControl.AutoSize = true;
                oldPasswordControl.Hint = Tr.Translate(AlfaUIControlTexts.EnterYourOldPasswordAndPressTheSaveButton.GetDescription());
                oldPasswordControl.TabIndex = tabIndex++;

                topPossition += 60;

                // New passwords.
                AlfaControlDef newPass1Control = new AlfaControlDef();
                controlDef.Controls.Add(newPass1Control);

                newPass1Control.Name = AlfaPresentationAppSubView.NewPassword1;
                newPass1Control.SubType = "Password";
                newPass1Control.Type = AlfaControlDef.Types.Edit;
                newPass1Control.ValueType = AlfaValueType.String;

                newPass1Control.Caption = Tr.Translate(AlfaUIControlTexts.Password.GetDescription());
                newPass1Control.Top = topPossition;
                newPass1Control.Left = 10;
                newPass1Control.Height = 30;
                newPass1Control.Width = controlWidth;
                newPass1Control.AutoSize = true;
                newPass1Control.Hint = Tr.Translate(AlfaUIControlTexts.EnterYourNewPasswordAndPressTheSaveButton.GetDescription());
                newPass1Control.TabIndex = tabIndex++;
                // Positions so far: old password at 310 and first new password at 370; this step
                // puts the retyped password at 430.
                topPossition += 60;

                AlfaControlDef newPass2Control = new AlfaControlDef();
                controlDef.Controls.Add(newPass2Control);

                newPass2Control.Name = AlfaPresentationAppSubView.NewPassword2;
                newPass2Control.SubType = "Password";
                newPass2Control.Type = AlfaControlDef.Types.Edit;
                newPass2Control.ValueType = AlfaValueType.String;

                newPass2Control.Caption = Tr.Translate(AlfaUIControlTexts.RetypePassword.GetDescription());
                newPass2Control.Top = topPossition;
                newPass2Control.Left = 10;
                newPass2Control.Height = 30;
                newPass2Control.Width = controlWidth;
                newPass2Control.AutoSize = true;
                newPass2Control.Hint = Tr.Translate(AlfaUIControlTexts.RetypeYourNewPasswordAndPressTheSaveButton.GetDescription());
                newPass2Control.TabIndex = tabIndex++;

                // The step here is 50 rather than 60, so the change-password button sits at 480.
                topPossition += 50;

                AlfaControlDef submitControl = new AlfaControlDef();
                controlDef.Controls.Add(submitControl);

                submitControl.Type = AlfaControlDef.Types.Button;
                submitControl.Name = AlfaPresentationAppSubView.SubmitPassPersonalSettingsButtonControlName;
                submitControl.Submit = true;
                submitControl.Top = topPossition;
                submitControl.Left = 10;
                submitControl.Width = controlWidth;
                submitControl.Height = 20;
                submitControl.AutoSize = true;
                submitControl.Caption = Tr.Translate(AlfaUIControlTexts.ChangePassword.GetDescription());
                submitControl.SubmitSection = true;
                // Only this button sets DefaultSubmitButtonPosition to false; the avatar and email
                // buttons leave it unchanged.
                submitControl.DefaultSubmitButtonPosition = false;
                SetControlDefTagObject(submitControl);
                submitControl.TabIndex = tabIndex++;

                method = new AlfaMethod("OnClickSubmit", "OnButtonClick");
                submitControl.Methods.Add(method);

                // The status message goes 50 below the button, at Top 530.
                topPossition += 50;

                AlfaControlDef stPwdMessage = new AlfaControlDef();
                controlDef.Controls.Add(stPwdMessage);

                // A green static text with RefreshOnSubmit set. It has no attached method and no
                // TagObject copy, unlike the buttons.
                stPwdMessage.Name = AlfaPresentationAppSubView.StaticPwdMessage;
                stPwdMessage.Type = AlfaControlDef.Types.StaticText;
                stPwdMessage.ValueType = AlfaValueType.String;

                stPwdMessage.Top = topPossition;
                stPwdMessage.Left = 10;
                stPwdMessage.Width = controlWidth;
                stPwdMessage.Height = 50;
                stPwdMessage.AutoSize = true;
                stPwdMessage.RefreshOnSubmit = true;
                stPwdMessage.Style.Font.Color = System.Drawing.Color.Green;
                stPwdMessage.TabIndex = tabIndex++;
            }
        }
    }

    #endregion
}
