/*
 * Drives the editor view for an Azure DevOps database connection object. Entering the view loads
 * the configuration into a field and notes whether the object already exists. It also shows or
 * hides the OAuth2 controls, depending on whether the selected XML connection uses an OAuth2
 * authentication. The connection list offers every configured name, with the stored one selected.
 * Button handlers exchange an entered authorization code for tokens or refresh them, store the
 * result on the object, and report the outcome in mResult. The list and the OAuth2 display read
 * the config field, so OnEnterView must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;
using PrideRen;
using ITPlanSolution;


namespace Briritor.Extensions.AzureDevOpsInterface
{
    public class AzureDevOps_DBConnectionEditor : ArtifactEditorHandler
    {

        /// <summary>
        /// True when the view's base object already exists.
        /// </summary>
        bool isEdit;
        AzureDevOpsConfig config;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            
            base.OnEnterView(aView);

            config = Utility.GetConfig(Cntx);

            isEdit = !Cntx.IsInstanceNew(aView.BaseReference);

            FillOAuth(aView);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetXmlConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Lists every configured connection name, in config order.
                IEnumerable<string> list = config.AzureDevOpsConnections.AzureDevOpsConnection.Select(s => s.Name);

                var ds = Cntx.CreateStringDataSet(list);

                var selectedConnection = Cntx.GetStrValue(aView.BaseReference, ADODBConnection.pConnection);

                // Marks the stored Connection value as the selected entry.
                ds.Select(selectedConnection, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {

                // Any failure here, such as config not yet being loaded, is shown on the view as a
                // warning instead of being thrown.
                aView.ErrorState.Set(ex, AppError.Warning);
            }
        

        }


        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnGetToken(IAlfaView aView, IAlfaControl aCtrl)
        {

            // The context is built from the edited object's reference, so the code lands on that
            // object's active connection Auth before the token request.
            ADOCntx adoCntx = Utility.GetADOCntx(Cntx, aView.BaseReference);

            var xmlConnection = Cntx.GetStrValue(aView.BaseReference, ADODBConnection.pConnection);

            var authCode = aView.GetControlValue("eAuthCode", true);

            adoCntx.ActiveDBConn.XMLConnection.Auth.AuthCode = authCode;

            if (string.IsNullOrWhiteSpace(authCode))
            {
                aView.SetControlValue("mResult", ADOErrorMsg.NoAuthCode.Tr());
                return;
            }

            // Exchanges the code for tokens. On an error reply, the first message goes to mResult
            // and nothing is stored.
            var responseInfo = Utility.GetOAuth2AccessToken(Cntx, adoCntx.ActiveDBConn);

            if (responseInfo.HasError)
            {
                string msgText = responseInfo.GetFirstErrorMessage();
                aView.SetControlValue("mResult", msgText);
                return;
            }



            // Stores the token on the object, then FillOAuth reads it back to show the masked
            // access token and to decide whether the refresh button is visible.
            Utility.UpdateOAuthToken(Cntx, aView.BaseReference, responseInfo.OAuth2Token);

            FillOAuth(aView);

            aView.SetControlValue("mResult", ADOErrorMsg.TokenRequest.Tr());
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnRefreshToken(IAlfaView aView, IAlfaControl aCtrl)
        {

            ADOCntx adoCntx = Utility.GetADOCntx(Cntx, aView.BaseReference);

            // A refresh needs a refresh token on the active connection's Auth. Without one, only a
            // message is shown.
            if (string.IsNullOrWhiteSpace(adoCntx.ActiveDBConn.XMLConnection.Auth.RefreshToken))
            {
                aView.SetControlValue("mResult", ADOErrorMsg.NoRefreshToken.Tr());
                return;
            }

            var responseInfo = Utility.RefreshOAuth2AccessToken(Cntx,adoCntx.ActiveDBConn);

            if (responseInfo.HasError)
            {
                string msgText = responseInfo.GetFirstErrorMessage();
                aView.SetControlValue("mResult", msgText);
                return;
            }

            // Stores the refreshed token. The masked token on display is left as it was.
            Utility.UpdateOAuthToken(Cntx, aView.BaseReference, responseInfo.OAuth2Token);

            aView.SetControlValue("mResult", ADOErrorMsg.TokenRefresh.Tr());
        }

        /// <summary>
        /// Re-evaluates which OAuth2 controls to show after the connection choice changes.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnConnectionChange(IAlfaView aView, IAlfaControl aCtrl)
        {

            FillOAuth(aView);
        }

        /// <summary>
        /// OAuth2 controls are shown only when a connection is selected and its configured
        /// authentication type is OAuth2. Otherwise they are hidden.
        /// </summary>
        void FillOAuth(IAlfaView aView)
        {
            var selectedConnection = Cntx.GetStrValue(aView.BaseReference, ADODBConnection.pConnection);

            if (string.IsNullOrWhiteSpace(selectedConnection))
            {
                EnableOAuth(aView,aView.BaseReference, false);
                return;
            }

            var clientIdControl = (AlfaControl)aView.FindControl("stClientId");
            var accessTokenControl = (AlfaControl)aView.FindControl("stAccessToken");
            var authentication = config.GetAuthentication(selectedConnection);

            if(authentication.Type != AlfaSecuritySchemeType.OAuth2)
            {
                EnableOAuth(aView,aView.BaseReference, false);
                return;
            }

            EnableOAuth(aView, aView.BaseReference, true);
            // The client id and the stored access token both go through Mask(2, 2, 4) before
            // display instead of being assigned directly.
            clientIdControl.Data = authentication.ClientId.Mask(2, 2, 4);

            var accessToken = Cntx.GetStrValue(aView.BaseReference, ADODBConnection.pOAuth2Token);
            accessTokenControl.Data = accessToken.Mask(2, 2, 4);

        }

        /// <summary>
        /// Applies one visibility setting to the panel, the code field, both token buttons and the
        /// result control. When enabling, the refresh button stays visible only if a refresh token
        /// is stored.
        /// </summary>
        void EnableOAuth(IAlfaView aView, AlfaReference dbRef, bool enable)
        {
            ((AlfaControl)aView.FindControl("pOuter")).Visible = enable;
            ((AlfaControl)aView.FindControl("eAuthCode")).Visible = enable;
            ((AlfaControl)aView.FindControl("btnGetToken")).Visible = enable;

            var refreshTokenControl = (AlfaControl)aView.FindControl("btnRefreshToken");

            refreshTokenControl.Visible = enable;

            ((AlfaControl)aView.FindControl("mResult")).Visible = enable;

            if (enable)
            {
                var refreshToken = Cntx.GetStrValue(aView.BaseReference, ADODBConnection.pOAuth2RefreshToken);

                if(string.IsNullOrWhiteSpace(refreshToken))
                {
                    refreshTokenControl.Visible = false;
                    return;
                }

                refreshTokenControl.Visible = true;
            }
            
        }
    }
}
