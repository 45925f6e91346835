/*
 * Fills the alias-settings editor view on entry and writes the edited values back to the instance
 * on a confirmed exit. OnEnterView takes the object name and three mail-account values either from
 * the instance's OPTIONS JSON or, for a new instance whose options are missing or unparsable, from
 * the current model alias and its server options. OnExitView reverses this: it writes the name and
 * config type, validates each non-empty mail address, and serializes all three into OPTIONS. Both
 * handlers report any exception through the view's error state instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;
namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BriritorAliasSettings_Editor : ArtifactEditorHandler
    {
        public BriritorAliasSettings_Editor() { }
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                // A new instance gets defaults from the alias. An existing instance is expected to
                // already hold valid OPTIONS, so parse failure there is treated as an error.
                if (Cntx.IsInstanceNew(aView.BaseReference))
                {
                    // Name
                    string sName = Cntx.GetStrValue(aView.BaseReference, "OVERRIDEN_OBJECT_NAME");
                    // The defaulted name is stored on the instance at once, not only shown, so
                    // OnExitView finds it even if the name control is absent.
                    if (string.IsNullOrEmpty(sName))
                    {
                        sName = Cntx.ModelSource.Alias!.Name;
                        Cntx.PutValue(aView.BaseReference, "OVERRIDEN_OBJECT_NAME", sName);
                    }
                    IAlfaControl? ctrl = aView.FindControl("EditAliasName");
                    if (ctrl is not null)
                        ctrl.Data = sName;

                    // Override options
                    bool bDefaultVal = true;
                    string options = Cntx.GetStrValue(aView.BaseReference, "OPTIONS");
                    // Empty OPTIONS skips parsing and leaves bDefaultVal true, so the alias values
                    // are used.
                    if (!string.IsNullOrEmpty(options))
                    {
                        Dictionary<string, string>? dic;
                        // If deserialization fails, the branch is skipped and bDefaultVal stays
                        // true, falling back to the alias values below.
                        if (JsonUtils.DeserializeObject<Dictionary<string, string>>(
                            options, out dic, false))
                        {
                            ctrl = aView.FindControl("SystemMailAccount");
                            if (ctrl is not null)
                            {
                                string mail = "";
                                // Dictionary.TryGetValue sets mail to null when the key is absent,
                                // so a stored JSON that lacks this key gives the control null
                                // rather than "".
                                dic.TryGetValue(AlfaServerOptions_PropsToOverride.SystemMailAccount.ToString(), out mail);
                                ctrl.Data = mail;
                            }
                            ctrl = aView.FindControl("FailoverMailAccount");
                            if (ctrl is not null)
                            {
                                string mail = "";
                                dic.TryGetValue(AlfaServerOptions_PropsToOverride.FailoverMailAccount.ToString(), out mail);
                                ctrl.Data = mail;
                            }
                            ctrl = aView.FindControl("TestMailAccount");
                            if (ctrl is not null)
                            {
                                string mail = "";
                                dic.TryGetValue(AlfaServerOptions_PropsToOverride.TestMailAccount.ToString(), out mail);
                                ctrl.Data = mail;
                            }
                            // Cleared only after a successful parse, so stored values, including
                            // empty ones, are never overwritten by alias defaults.
                            bDefaultVal = false;
                        }
                    }
                    if (bDefaultVal) // set default values (read from alias)
                    {
                        ctrl = aView.FindControl("SystemMailAccount");
                        if (ctrl is not null)
                        {
                            ctrl.Data = Cntx.ModelSource.Alias!.ServerOptions.SystemMailAccount;
                        }
                        ctrl = aView.FindControl("FailoverMailAccount");
                        if (ctrl is not null)
                        {
                            ctrl.Data = Cntx.ModelSource.Alias!.ServerOptions.FailoverMailAccount;
                        }
                        ctrl = aView.FindControl("TestMailAccount");
                        if (ctrl is not null)
                        {
                            ctrl.Data = Cntx.ModelSource.Alias!.ServerOptions.TestMailAccount;
                        }
                    }
                }
                else // fill the view from the instance
                {
                    // Unlike the new-instance path, OPTIONS is passed to the deserializer here
                    // without an empty check, and a parse failure throws rather than falling back.
                    IAlfaControl? ctrl = aView.FindControl("EditAliasName");
                    if (ctrl is not null)
                        ctrl.Data = Cntx.GetStrValue(aView.BaseReference, "OVERRIDEN_OBJECT_NAME");

                    // Override options
                    string options = Cntx.GetStrValue(aView.BaseReference, "OPTIONS");
                    Dictionary<string, string>? dic;
                    if (JsonUtils.DeserializeObject<Dictionary<string, string>>(
                        options, out dic, false))
                    {
                        ctrl = aView.FindControl("SystemMailAccount");
                        if (ctrl is not null)
                        {
                            string mail = "";
                            dic.TryGetValue(AlfaServerOptions_PropsToOverride.SystemMailAccount.ToString(), out mail);
                            ctrl.Data = mail;
                        }
                        ctrl = aView.FindControl("FailoverMailAccount");
                        if (ctrl is not null)
                        {
                            string mail = "";
                            dic.TryGetValue(AlfaServerOptions_PropsToOverride.FailoverMailAccount.ToString(), out mail);
                            ctrl.Data = mail;
                        }
                        ctrl = aView.FindControl("TestMailAccount");
                        if (ctrl is not null)
                        {
                            string mail = "";
                            dic.TryGetValue(AlfaServerOptions_PropsToOverride.TestMailAccount.ToString(), out mail);
                            ctrl.Data = mail;
                        }
                    }
                    else
                        throw new AlfaException(SolTr.Translate("The current settings cannot be loaded."));
                }
            }
            catch (Exception e)
            {
                // Any failure, including the load error above, is recorded on the view rather than
                // propagated.
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // Nothing is written when the view is closed without confirming.
                if (bRes)
                {
                    IAlfaControl? ctrl = aView.FindControl("EditAliasName");
                    // Name and config type are written before the mail checks, so a failed check
                    // below leaves these stored while OPTIONS keeps its previous value.
                    if (ctrl is not null)
                        Cntx.PutValue(aView.BaseReference, "OVERRIDEN_OBJECT_NAME", ctrl.Data);

                    // The config type is always set to AliasMailAccounts on save, whatever it held
                    // before.
                    Cntx.PutValue(aView.BaseReference, "OVERRIDEN_CONFIG_TYPE", Briritor_OverrideAliasSettingsTypes.AliasMailAccounts.ToString());

                    // The dictionary always gets all three keys, with "" for a missing control or
                    // empty text. An OnEnterView reading it back then shows an empty field, not
                    // the alias default.
                    Dictionary<string, string> options = new Dictionary<string, string>();
                    EmailAddressValidationAttribute mailValidator = new EmailAddressValidationAttribute();

                    ctrl = aView.FindControl("SystemMailAccount");
                    if (ctrl is not null && !string.IsNullOrEmpty(ctrl.Data))
                    {
                        try
                        {
                            // ValidateEMail signals a bad address by throwing. The catch replaces
                            // that exception with a translated per-field message, so the first
                            // invalid field stops the save.
                            SecurityUtils.ValidateEMail(ctrl.Data);
                        }
                        catch
                        {
                            throw new AlfaException(SolTr.Translate("System email is not valid."));
                        }
                        options.Add(AlfaServerOptions_PropsToOverride.SystemMailAccount.ToString(), ctrl.Data);
                    }
                    else
                        options.Add(AlfaServerOptions_PropsToOverride.SystemMailAccount.ToString(), "");

                    ctrl = aView.FindControl("FailoverMailAccount");
                    if (ctrl is not null && !string.IsNullOrEmpty(ctrl.Data))
                    {
                        try
                        {
                            SecurityUtils.ValidateEMail(ctrl.Data);
                        }
                        catch
                        {
                            throw new AlfaException(SolTr.Translate("Failover email is not valid."));
                        }
                        options.Add(AlfaServerOptions_PropsToOverride.FailoverMailAccount.ToString(), ctrl.Data);
                    }
                    else
                        options.Add(AlfaServerOptions_PropsToOverride.FailoverMailAccount.ToString(), "");

                    ctrl = aView.FindControl("TestMailAccount");
                    if (ctrl is not null && !string.IsNullOrEmpty(ctrl.Data))
                    {
                        try
                        {
                            SecurityUtils.ValidateEMail(ctrl.Data);
                        }
                        catch
                        {
                            throw new AlfaException(SolTr.Translate("Test email is not valid."));
                        }
                        options.Add(AlfaServerOptions_PropsToOverride.TestMailAccount.ToString(), ctrl.Data);
                    }
                    else
                        options.Add(AlfaServerOptions_PropsToOverride.TestMailAccount.ToString(), "");

                    string json = JsonUtils.SerializeObject(options, true, false);
                    Cntx.PutValue(aView.BaseReference, "OPTIONS", json);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
            // Runs after the try/catch, so the base handler is called even when validation failed.
            base.OnExitView(aView, bRes);
        }
    }
}
