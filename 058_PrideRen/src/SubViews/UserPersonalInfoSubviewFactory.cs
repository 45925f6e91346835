/*
 * Builds the personal-info subview for the logged-in user. Create assembles a graphic view
 * definition bound to UserPersonalInfoSubViewHandler, with enter and exit methods. CreateTabs adds
 * group boxes for the profile picture, e-mail and, for some users, password change. The view is
 * then built, anchored to the user's reference when there is one, and handed to
 * SubviewFactoryHelper for initialisation, wrapping and registration. Each submit button gets an
 * OnClickSubmit method mapped to OnButtonClick, and it and the picture get a copy of their own
 * definition in TagObject.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Infrastructure;
using System;
using System.Collections.Generic;
using System.Drawing;
using static QuanoLix.AlfaUIControlTexts;
#pragma warning disable
namespace PrideRen.SubViews
{
    internal class UserPersonalInfoSubviewFactory : IApplicationLevelSubviewFactory
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly IUserPresentationApplicationAccessor _appAccessor;
        private readonly SubviewFactoryHelper _svHelper;

        public UserPersonalInfoSubviewFactory(
            IUserSessionModelSourceAccessor msAccessor,
            IUserPresentationApplicationAccessor appAccessor,
            SubviewFactoryHelper svHelper)
        {
            _msAccessor = msAccessor;
            _appAccessor = appAccessor;
            _svHelper = svHelper;
        }

        public SubView Create()
        {
            // The definition names the handler's assembly and class, and the methods added below
            // map OnEnterView and OnExitView by name.
            var definition = new AlfaViewDef
            {
                Name = UserPersonalInfoSubview.SubviewName,
                Type = AlfaViewDef.Types.GraphicView,
                AssemblyName = typeof(UserPersonalInfoSubViewHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(UserPersonalInfoSubViewHandler).FullName
            };
            definition.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));
            definition.Methods.Add(new AlfaMethod("OnExitView", "OnExitView"));
            // Controls are added to the definition before PropagateDesignLightInfo runs and before
            // the view is built from it.
            CreateTabs(definition);
            definition.PropagateDesignLightInfo();
            var view = new AlfaView(_msAccessor.UserModelSource, definition, "UserPersonalInfoFactory_SubView");
            AlfaReference alfaRef = _msAccessor.UserModelSource.User.Reference;
            // A null or empty user reference leaves the view without a base reference.
            if (!AlfaReference.IsNullOrEmpty(alfaRef))
            {
                view.SetBaseReference(alfaRef);
            }
            // The lambda wraps the initialised view in a UserPersonalInfoSubview, captioned with
            // the translated UserPersonalInfo text.
            return _svHelper.InitializeViewAndCreateSubview(view, vw => new UserPersonalInfoSubview(vw), Tr.Translate(UserPersonalInfo));
        }
        /// <summary>
        /// Copies the definition into a fresh AlfaControlDef via XmlSerializableUtils and stores
        /// the copy as the original's TagObject. The copy holds only what was set before the call.
        /// For the picture, Hint, Caption and TabIndex are assigned afterwards and are not in it,
        /// and for the buttons only TabIndex is missing.
        /// </summary>
        private void SetControlDefTagObject(AlfaControlDef aControlDef)
        {
            var ctrlDef = new AlfaControlDef();
            XmlSerializableUtils.CopyTo(aControlDef, ctrlDef);
            aControlDef.TagObject = ctrlDef;
        }
        private void CreateTabs(AlfaViewDef aViewDef)
        {

            // iTabIndex numbers controls across all group boxes: picture 0, picture button 1,
            // e-mail 2 and e-mail button 3. The password group continues with old password 4, new
            // 5, repeat 6, button 7 and message 8. The group boxes use their own fixed values 1, 2
            // and 3.
            int iTabIndex = 0;
            // offsetY only grows, giving Top values of picture 10, picture button 250, e-mail edit
            // 250 and e-mail button 310. The password group continues with old 310, new 370,
            // repeat 430, button 480 and message 530, so each later group starts at the previous
            // group's last offset.
            int offsetY = 10;
            // offsetX is used as the width of every edit and button, not as a position, and all of
            // them sit at Left 10.
            int offsetX = 450;
            AlfaControlDef resultGroupBox = new()
            {
                Type = "GroupBox",
                Caption = Tr.Translate(GettingRegistered.GetDescription()),
            };
            aViewDef.Controls.Add(resultGroupBox);
            resultGroupBox.TabIndex = 1;
            resultGroupBox.Top = offsetY;

            // A binary-valued picture bound to the Picture property, fixed at 150 by 150 and not
            // submitted.
            var ctrlPicture = new AlfaControlDef
            {
                Type = "Picture",
                ValueType = AlfaValueType.Bindata,
                Name = UserInfoSubviewsDefinitions.UserPicture,
                PropertyName = "Picture",
                Submit = false,
                Top = offsetY,
                Left = 10,
                Height = 150,
                Width = 150,
                AutoSize = false
            };
            SetControlDefTagObject(ctrlPicture);
            ctrlPicture.Hint = Tr.Translate(TestDownloadProfilePicture.GetDescription());
            ctrlPicture.Caption = Tr.Translate(ProfilePicture.GetDescription());
            ctrlPicture.TabIndex = iTabIndex++;
            resultGroupBox.Controls.Add(ctrlPicture);

            offsetY += 240;
            var ctrl = new AlfaControlDef
            {
                Type = "Button",
                Name = UserInfoSubviewsDefinitions.SubmitPicturePersonalSettingsButtonControlName,
                Submit = true,
                Top = offsetY,
                Left = 10,
                Width = offsetX,
                Height = 20,
                AutoSize = true,
                Caption = Tr.Translate(SaveProfilePicture.GetDescription()),
                SubmitSection = true
            };
            SetControlDefTagObject(ctrl);
            ctrl.TabIndex = iTabIndex++;
            resultGroupBox.Controls.Add(ctrl);
            // OnClickSubmit on this button maps to the handler's OnButtonClick, and the e-mail and
            // password buttons repeat the same mapping.
            var method = new AlfaMethod("OnClickSubmit", "OnButtonClick");
            ctrl.Methods.Add(method);


            //email
            resultGroupBox = new AlfaControlDef
            {
                Caption = Tr.Translate(ChangeEmail.GetDescription()),
                Type = "GroupBox",
                TabIndex = 2
            };
            aViewDef.Controls.Add(resultGroupBox);
            // The e-mail edit gets no TagObject copy; only the picture and the buttons do.
            ctrl = new AlfaControlDef
            {
                Name = UserInfoSubviewsDefinitions.Email,
                SubType = "",
                Type = "Edit",
                ValueType = AlfaValueType.String,
                Caption = Tr.Translate(DefineEmail.GetDescription()),
                Top = offsetY,
                Left = 10,
                Height = 30,
                Width = offsetX,
                AutoSize = true,
                Hint = Tr.Translate(TestDefineEmail.GetDescription()),
                TabIndex = iTabIndex++
            };
            resultGroupBox.Controls.Add(ctrl);
            offsetY += 60;
            ctrl = new AlfaControlDef
            {
                Type = "Button",
                Name = UserInfoSubviewsDefinitions.SubmitEmailPersonalSettingsButtonControlName,
                Submit = true,
                Top = offsetY,
                Left = 10,
                Width = offsetX,
                Height = 20,
                AutoSize = true,
                Caption = Tr.Translate(SaveEmail.GetDescription()),
                SubmitSection = true
            };
            SetControlDefTagObject(ctrl);
            ctrl.TabIndex = iTabIndex++;
            resultGroupBox.Controls.Add(ctrl);
            method = new AlfaMethod("OnClickSubmit", "OnButtonClick");
            ctrl.Methods.Add(method);

            //Password
            if (_msAccessor.UserModelSource.Alias.AuthConfiguration.AuthenticationMode == MibeNor.Model.Configuration.AuthenticationModes.Standard
                        && _msAccessor.UserModelSource.User.Name != "" && _msAccessor.UserModelSource.User.Type != UserType.NamedUser)
            {
                resultGroupBox = new AlfaControlDef
                {
                    Caption = Tr.Translate(ChangePassword.GetDescription()),
                    Type = "GroupBox",
                    TabIndex = 3
                };
                aViewDef.Controls.Add(resultGroupBox);
                ctrl = new AlfaControlDef
                {
                    Name = UserInfoSubviewsDefinitions.OldPassword,
                    SubType = "Password",
                    Type = "Edit",
                    ValueType = AlfaValueType.String,
                    Caption = Tr.Translate(DefineOldPassword.GetDescription()),
                    Top = offsetY,
                    Left = 10,
                    Height = 30,
                    Width = offsetX,
                    AutoSize = true,
                    Hint = Tr.Translate(FieldRequired.GetDescription()),
                    TabIndex = iTabIndex++
                };
                resultGroupBox.Controls.Add(ctrl);
                offsetY += 60;
                ctrl = new AlfaControlDef
                {
                    Name = UserInfoSubviewsDefinitions.NewPassword1,
                    SubType = "Password",
                    Type = "Edit",
                    ValueType = AlfaValueType.String,
                    Caption = Tr.Translate(DefineNewPassword.GetDescription()),
                    Top = offsetY,
                    Left = 10,
                    Height = 30,
                    Width = offsetX,
                    AutoSize = true,
                    Hint = Tr.Translate(DefineNewPasswordText.GetDescription()),
                    TabIndex = iTabIndex++
                };
                resultGroupBox.Controls.Add(ctrl);
                offsetY += 60;
                ctrl = new AlfaControlDef
                {
                    Name = UserInfoSubviewsDefinitions.NewPassword2,
                    SubType = "Password",
                    Type = "Edit",
                    ValueType = AlfaValueType.String,
                    Caption = Tr.Translate(RepeatNewPassword.GetDescription()),
                    Top = offsetY,
                    Left = 10,
                    Height = 30,
                    Width = offsetX,
                    AutoSize = true,
                    Hint = Tr.Translate(RepeatNewPasswordFieldRequired.GetDescription()),
                    TabIndex = iTabIndex++
                };
                resultGroupBox.Controls.Add(ctrl);
                offsetY += 50;
                ctrl = new AlfaControlDef
                {
                    Type = "Button",
                    Name = UserInfoSubviewsDefinitions.SubmitPassPersonalSettingsButtonControlName,
                    Submit = true,
                    Top = offsetY,
                    Left = 10,
                    Width = offsetX,
                    Height = 20,
                    AutoSize = true,
                    Caption = Tr.Translate(ChangePassword.GetDescription()),
                    SubmitSection = true,
                    DefaultSubmitButtonPosition = false
                };
                SetControlDefTagObject(ctrl);
                ctrl.TabIndex = iTabIndex++;
                resultGroupBox.Controls.Add(ctrl);
                method = new AlfaMethod("OnClickSubmit", "OnButtonClick");
                ctrl.Methods.Add(method);
                offsetY += 50;
                // Static text for the password message, shown in green and refreshed on each
                // submit.
                AlfaControlDef messageStaticText = new()
                {
                    Name = UserInfoSubviewsDefinitions.StaticPwdMessage,
                    Type = "StaticText",
                    ValueType = AlfaValueType.String,
                    Top = offsetY,
                    Left = 10,
                    Width = offsetX,
                    Height = 50,
                    AutoSize = true,
                    RefreshOnSubmit = true,
                    TabIndex = iTabIndex++
                };
                messageStaticText.Style.Font.Color = Color.Green;
                resultGroupBox.Controls.Add(messageStaticText);
            }
         }
    }
}
