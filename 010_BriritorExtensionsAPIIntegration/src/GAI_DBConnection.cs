/*
 * Editor handler for a connection object's view: it lists the configured connections and OpenAPI
 * resource bundles in pickers, and shows or hides the OAuth2 controls to match the chosen
 * connection's flow. It also requests or refreshes access tokens. OnEnterView loads the shared
 * config and then calls Initialize, which builds the connection context in _gaiCntx. FillOAuth
 * reads that context, so Initialize must run before it. After each successful token call, the new
 * token is saved on the object and the masked displays are redrawn.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ResourceBundles;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;

namespace Briritor.Extensions.APIIntegration;

public class GAI_DBConnection : ArtifactEditorHandler
{
    private bool isEdit;
    /// <summary>
    /// Loaded in OnEnterView and read by OnGetXmlConnections, so the view must have been entered
    /// before the connection list is filled.
    /// </summary>
    private GAIConfig config;
    /// <summary>
    /// Stays null until Initialize finds a non-blank "Connection" value; the button handlers return
    /// early while it is null.
    /// </summary>
    private GAICntx? _gaiCntx;

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnEnterView)]
    public override void OnEnterView(IAlfaView aView)
    {
        base.OnEnterView(aView);
        config = OpenAPIUtility.GetConfig(Cntx);
        // True for an existing object, false for one being created in this view.
        isEdit = !Cntx.IsInstanceNew(aView.BaseReference);
        // Initialize runs first because FillOAuth dereferences _gaiCntx whenever a connection is
        // chosen.
        Initialize(aView);
        FillOAuth(aView);
    }

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
    public virtual void OnGetXmlConnections(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            // With no connection section in the config, an info message is shown and the control
            // keeps no data set.
            if (config.GAIConnections == null)
            {
                ResetProcessingMessageControl("htmProcessingMessage", aView);
                ShowProcessingMessage("htmProcessingMessage", APIIntegrationErrorMsg.NoCon.Tr(), aView, MessageType.Info);
                return;
            }
            // The picker shows connection names, and the stored "Connection" string is preselected
            // by matching against them.
            var names = config.GAIConnections.GAIConnection.Select(s => s.Name);
            var ds = Cntx.CreateStringDataSet(names);

            //selected value
            var val = Cntx.GetStrValue(aView.BaseReference, "Connection");
            ds.Select(val);

            aCtrl.DataSet = ds;
        }
        catch (Exception ex)
        {
            // Any failure is put on the view's error state rather than thrown out of the handler.
            aView.ErrorState.Set(ex, AppError.Ok);
        }
    }

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
    public virtual void GetOASResourceBundle(IAlfaView aView, IAlfaControl aCtrl)
    {
        var resBundle = Cntx.GetRefValue(aView.BaseReference, nameof(OASResourceBundleSet));
        var allSets = Cntx.ModelSource.ResourceBundleManager.GetAllResourceBundleSet(ResourceBundleTypes.OpenAPISpecification);
        if (allSets == null || !allSets.Any())
        {
            return;
        }

        // Keys are bundle references and display values are names, so ToDictionary throws if two
        // sets share a reference.
        var ds = allSets.Select(rb => new { rb.Reference, rb.Name }).ToDictionary(rb => rb.Reference, rb => rb.Name).GetStringDataSet();
        ds.Select(resBundle);
        aCtrl.DataSet = ds;
    }

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
    public virtual void GetResourceBundleItems(IAlfaView aView, IAlfaControl aCtrl)
    {
        // Items depend on the bundle set picked in the control that GetOASResourceBundle fills;
        // with none picked the item list stays empty.
        var resBundle = Cntx.GetRefValue(aView.BaseReference, nameof(OASResourceBundleSet));
        if (AlfaReference.IsNullOrEmpty(resBundle))
        {
            return;
        }

        // An error is reported if the reference no longer resolves to an OpenAPI set or the set
        // has no items.
        if (Cntx.ModelSource.ResourceBundleManager.GetResourceBundleInfo(resBundle) is not OASResourceBundleSet resBundleSet || resBundleSet.ResBundleItems == null || !resBundleSet.ResBundleItems.Any())
        {
            aView.ErrorState.SetError(AlfaCore.Tr.Translate("Required resource bundle could not be loaded."));
            return;
        }

        var names = resBundleSet.ResBundleItems.Select(i => i.Name).ToList();
        var ds = Cntx.CreateStringDataSet(names);
        //selected value
        var val = Cntx.GetStrValue(aView.BaseReference, "OASResourceBundleItem");
        ds.Select(val);

        aCtrl.DataSet = ds;
    }

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnButtonClick)]
    public virtual void OnGetToken(IAlfaView aView, IAlfaControl aCtrl)
    {
        if (_gaiCntx == null)
        {
            return;
        }

        // For AuthorizationCode, the entered code is required; for ClientCredentials it is passed
        // through even if blank. Any other flow skips both cases and goes straight to the token
        // request.
        switch (_gaiCntx is { ActiveDBConn.XMLConnection.Auth.Flow: OAuth2Flow.AuthorizationCode })
        {
            case true:
                {
                    var code = aView.GetControlValue("eAuthCode");
                    // The code is stored on the connection before the blank check, so a blank
                    // entry still overwrites any earlier code.
                    _gaiCntx.ActiveDBConn.XMLConnection.Auth.AuthCode = code;
                    if (string.IsNullOrWhiteSpace(code))
                    {
                        aView.SetControlValue("mResult", APIIntegrationErrorMsg.NoAuthCode.Tr());
                        return;
                    }

                    break;
                }
            case false when _gaiCntx is { ActiveDBConn.XMLConnection.Auth.Flow: OAuth2Flow.ClientCredentials }:
                {
                    var code = aView.GetControlValue("eAuthCode");
                    _gaiCntx.ActiveDBConn.XMLConnection.Auth.AuthCode = code;
                    break;
                }
        }

        var tokenInfo = RestApiUtilityManager.GetOAuth2AccessToken(Cntx, _gaiCntx.ActiveDBConn);
        if (tokenInfo.HasError)
        {
            var error = tokenInfo.GetFirstErrorMessage();
            aView.SetControlValue("mResult", error);
            return;
        }

        // The token is persisted on the edited object first, because FillOAuth reads "OAuth2Token"
        // back from it.
        RestApiUtilityManager.UpdateOAuthToken(Cntx, aView.BaseReference, tokenInfo.OAuth2Token);
        FillOAuth(aView);
        aView.SetControlValue("mResult", APIIntegrationErrorMsg.TokenRequest.Tr());
    }

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnButtonClick)]
    public virtual void OnRefreshToken(IAlfaView aView, IAlfaControl aCtrl)
    {
        if (_gaiCntx == null)
        {
            return;
        }

        // Only the AuthorizationCode flow needs a stored refresh token before the request; other
        // flows go straight to the refresh call.
        if (_gaiCntx is { ActiveDBConn.XMLConnection.Auth.Flow: OAuth2Flow.AuthorizationCode } && string.IsNullOrWhiteSpace(_gaiCntx.ActiveDBConn.XMLConnection.Auth.RefreshToken))
        {
            aView.SetControlValue("mResult", APIIntegrationErrorMsg.NoRefreshToken.Tr());
            return;
        }

        var tokenInfo = RestApiUtilityManager.RefreshOAuth2AccessToken(Cntx, _gaiCntx.ActiveDBConn);
        if (tokenInfo.HasError)
        {
            var error = tokenInfo.GetFirstErrorMessage();
            aView.SetControlValue("mResult", error);
            return;
        }

        // As in OnGetToken, the masked token display is redrawn here after saving.
        RestApiUtilityManager.UpdateOAuthToken(Cntx, aView.BaseReference, tokenInfo.OAuth2Token);
        FillOAuth(aView);
        aView.SetControlValue("mResult", APIIntegrationErrorMsg.TokenRefresh.Tr());
    }

    [AlfaMethod(AlfaClasses.EditorHandler, AlfaMethodNames.OnButtonClick)]
    public virtual void OnConnectionChange(IAlfaView aView, IAlfaControl aCtrl)
    {
        // Rebuilds the context for the newly chosen connection, then redraws the OAuth controls
        // from it.
        Initialize(aView);
        FillOAuth(aView);
    }

    private void FillOAuth(IAlfaView aView)
    {
        // With no connection chosen, the default branch of EnableOAuth hides every OAuth control.
        if (string.IsNullOrWhiteSpace(Cntx.GetStrValue(aView.BaseReference, "Connection")))
        {
            EnableOAuth(aView, OAuth2Flow.None, false);
            return;
        }

        var auth = _gaiCntx!.ActiveDBConn.XMLConnection.Auth;
        var stClientId = (AlfaControl)aView.FindControl("stClientId");
        var stAccessToken = (AlfaControl)aView.FindControl("stAccessToken");
        // For a connection that does not use OAuth2, the controls for its flow are hidden because
        // enable defaults to false.
        if (_gaiCntx.ActiveDBConn.XMLConnection.Auth.Type != AlfaSecuritySchemeType.OAuth2)
        {
            EnableOAuth(aView, auth.Flow);
            return;
        }

        EnableOAuth(aView, auth.Flow, true);
        // Both values are shown only in masked form, using the same Mask arguments.
        stClientId.Data = auth.ClientId.Mask(2, 2, 4);
        var token = Cntx.GetStrValue(aView.BaseReference, "OAuth2Token");
        stAccessToken.Data = token.Mask(2, 2, 4);
    }

    private void EnableOAuth(IAlfaView aView, OAuth2Flow flow, bool enable = false)
    {
        var stMessage = (AlfaControl)aView.FindControl("stName");
        var pOuter = (AlfaControl)aView.FindControl("pOuter");
        var eCode = (AlfaControl)aView.FindControl("eAuthCode");
        var btnToken = (AlfaControl)aView.FindControl("btnGetToken");
        var btnRefresh = (AlfaControl)aView.FindControl("btnRefreshToken");
        var result = (AlfaControl)aView.FindControl("mResult");
        // A stored refresh token decides whether the refresh button stays visible for the
        // AuthorizationCode and ClientCredentials flows.
        var refresh = Cntx.GetStrValue(aView.BaseReference, "OAuth2RefreshToken");
        switch (flow)
        {
            case OAuth2Flow.AuthorizationCode:
                pOuter.Visible = enable;
                eCode.Visible = enable;
                btnToken.Visible = enable;
                btnRefresh.Visible = enable;
                result.Visible = enable;
                stMessage.Visible = enable;
                // For example, an enabled AuthorizationCode flow with a blank "OAuth2RefreshToken"
                // shows the code field and get button but hides refresh.
                if (enable)
                {
                    if (string.IsNullOrWhiteSpace(refresh))
                    {
                        btnRefresh.Visible = false;
                    }
                    else
                    {
                        btnRefresh.Visible = true;
                    }
                }

                break;
            // Password grant never shows the code field, the message, or the refresh button.
            case OAuth2Flow.PasswordGrant:
                pOuter.Visible = enable;
                eCode.Visible = false;
                stMessage.Visible = false;
                btnToken.Visible = enable;
                btnRefresh.Visible = false;
                result.Visible = enable;
                break;
            case OAuth2Flow.ClientCredentials:
                pOuter.Visible = enable;
                eCode.Visible = false;
                stMessage.Visible = false;
                btnToken.Visible = enable;
                btnRefresh.Visible = false;
                result.Visible = enable;
                if (enable)
                {
                    if (string.IsNullOrWhiteSpace(refresh))
                    {
                        btnRefresh.Visible = false;
                    }
                    else
                    {
                        btnRefresh.Visible = true;
                    }
                }

                break;
            // Unlisted flows, including None, set every control, stMessage included.
            default:
                pOuter.Visible = enable;
                stMessage.Visible = enable;
                eCode.Visible = enable;
                btnToken.Visible = enable;
                btnRefresh.Visible = enable;
                result.Visible = enable;
                break;
        }
    }
    private void Initialize(IAlfaView aView)
    {
        // With no connection, _gaiCntx keeps its previous value, which is null on first entry.
        if (string.IsNullOrWhiteSpace(Cntx.GetStrValue(aView.BaseReference, "Connection")))
        {
            return;
        }
        // The previous context is passed in along with the object reference when a new one is
        // obtained.
        _gaiCntx = OpenAPIUtility.GetGAICntx(Cntx, _gaiCntx, null, aView.BaseReference);
    }
}
