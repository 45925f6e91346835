/*
 * Backs an editor view for a repository connection. It fills a connection list from the configured
 * repository connections and loads deployment environments from the Apigee management API for the
 * chosen connection and organization. It also checks a proxy name template when the view closes.
 * Both list loaders build a string data set and pre-select the values stored on the view's base
 * reference, so saved choices show as selected. Loading environments needs the Connection and
 * Organization controls filled first. Each handler catches exceptions and writes them to the
 * view's error state instead of letting them propagate.
 */
using QuanoLix;

using AlfaCore;

using PrideRen;

using Briritor.Extensions.Helpers;

using ITPlanSolution;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.ApigeeInterface.Editors
{
    [AlfaClass("EditorHandler")]
    public class Apigee_DBConnEditor : ArtifactEditorHandler
    {
        #region Get XML Connections [IT-PLAN]

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetXmlConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {

                #region RepoConfig
                var objConfig = APIRepositoryConfig.GetSimpleConfig(Cntx);

                AlfaStrArray connectionsNames = new AlfaStrArray();
                // Collects every configured connection name in config order; with no connections
                // the list is empty and nothing can be selected.
                for (int cntReturns = 0; cntReturns < objConfig.RepositoryConnections.RepositoryConnection.Count; cntReturns++)
                {
                    connectionsNames.Add(objConfig.RepositoryConnections.RepositoryConnection[cntReturns].Name);
                }
                var connectionDs = Cntx.CreateStringDataSet(connectionsNames, true, false, false);
                var connection = Cntx.GetStrValue(aView.BaseReference, "Connection");
                // Pre-selects the saved "Connection" value so a reopened editor shows its current
                // choice.
                connectionDs.Select(connection, true);
                aCtrl.DataSet = connectionDs;
                #endregion

            }
            catch (Exception ee)
            {
                // Passes the exception object straight to the error state, while the other
                // handlers use ShowErrorMsg's combined message.
                aView.ErrorState.Set(ee, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnGetEnvironmentClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Reloads the clbDeployment list on demand, so it reflects a connection or
            // organization the user has just changed.
            OnGetEnvironments(aView, aView.FindControl("clbDeployment"));
        }
        #endregion

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetEnvironments(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var connection = aView.GetControlValue("Connection", true);
                if (string.IsNullOrWhiteSpace(connection))
                {
                    // Returns without setting a DataSet, so the control keeps whatever data it
                    // already had.
                    return;
                }

                var ic = APIRepositoryConfig.GetSimpleConfig(Cntx);

                var ien = new ApigeeContext()
                {
                    config = ic,
                    aCntx = Cntx
                };

                // string.Equals here is an ordinal, case-sensitive match, so a name differing only
                // in case finds nothing.
                var con = ic.RepositoryConnections.RepositoryConnection.FirstOrDefault((s) => s.Name.Equals(connection));

                var organization = aView.GetControlValue("Organization", true);
                if (string.IsNullOrWhiteSpace(organization))
                {
                    // Thrown after the config is loaded and caught below, so the message reaches
                    // the view through ShowErrorMsg.
                    throw new Exception(ExtensionsTr.Translate("Please provide a valid organization.", true));
                }

                ien.apigeeCon = con;
                ien.organization = organization;


                var envs = ManagementAPI.GetEnvironments(ien);

                var ds = new AlfaStrArray();

                ds.AddRange(envs);

                var dss = Cntx.CreateStringDataSet(ds, true, false, false);

                // Pre-selects each environment already saved in "DeployedEnvironments"; a saved
                // name missing from the fetched list just has no entry to select.
                var sl = Cntx.GetStrArrayValue(aView.BaseReference, "DeployedEnvironments");

                foreach (var es in sl)
                {
                    dss.Select(es, true);
                }

                aCtrl.DataSet = dss;
            }
            catch (Exception e)
            {
                ShowErrorMsg(aView, e);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                var aValue = aView.GetControlValue("eProxyName", true);
                // An empty template skips validation entirely, so leaving the field blank is
                // accepted.
                if (!string.IsNullOrWhiteSpace(aValue))
                {
                    var glProps = Cntx.ModelSource.FindClassByName("Service").GetGlobalPropertiesNames();
                    
                    var props = Utility.GetProperties(aValue);

                    if (props == null || props.Count == 0)
                    {
                        throw new Exception(ExtensionsTr.Translate("Please enter valid proxy name template.", true));
                    }

                    foreach (var prop in props)
                    {
                        // Every property the template references must be a global property of the
                        // Service class; the first unknown one fails with its name appended to the
                        // message.
                        if (!glProps.Contains(prop))
                        {
                            throw new Exception(ExtensionsTr.Translate("Invalid property in proxy name template : ",true) + prop);
                        }
                    }
                }

            }
            catch (Exception ect)
            {
                ShowErrorMsg(aView, ect);
            }

        }

        private void ShowErrorMsg(IAlfaView aView, Exception exp)
        {
            // Flattens the exception chain into one message, so inner exception text is shown as
            // well.
            aView.ErrorState.SetError(exp.GetCombinedMessageFromAllExceptions());
            aView.ErrorState.Error = AppError.Error;
        }
    }
}
