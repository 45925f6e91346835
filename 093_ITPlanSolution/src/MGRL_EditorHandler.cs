/*
 * Fills two pairs of list boxes with the business services and the local components offered by the
 * instance at one end of the edited object's From/To link. On a confirmed close it also runs
 * MigrationManager.CheckMigrationRule on the edited instance. Both fill handlers follow the same
 * steps. Each picks an end of the link, builds a data set according to the class of the instance
 * at that end, and then reconciles the object's stored relation. Entries still offered are
 * preselected, and entries no longer offered are removed from the relation. Errors are recorded on
 * the view's error state and are not rethrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// The class has no fields, so each handler reads everything it needs from the view and the
    /// context on every call.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class MGRL_EditorHandler : AlfaExecutable
    {
        public MGRL_EditorHandler() : base()
        {
        }

        /// <summary>
        /// Serves the source and target business-service list boxes. Only a control named
        /// lbxTargetBS reads the To end and the TargetBusinessServices relation. Every other
        /// control reads the From end and SourceBusinessServices.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        protected virtual void OnGetBusinessServices(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference srcOrTargetInstRef = Cntx.GetRefValue(aView.BaseReference, "From");
                string relationName = "SourceBusinessServices";
                if (aCtrl.Name.Equals("lbxTargetBS"))
                {
                    srcOrTargetInstRef = Cntx.GetRefValue(aView.BaseReference, "To");
                    relationName = "TargetBusinessServices";
                }

                // An unset end gives no data. The method returns without assigning the control's
                // data set or touching the relation.
                if (srcOrTargetInstRef.IsEmpty)
                {
                    return;
                }

                AlfaDataSet businessFunctionDs = null;
                string targetClassName = Cntx.GetClassName(srcOrTargetInstRef);
                // Only the listed classes produce a data set. Any other class falls through to
                // default, leaves the data set null and returns below with the stored relation
                // left unchanged.
                switch (targetClassName)
                {
                    case "Application":
                        // For an Application, the query selects every BusinessService whose
                        // Provider contains the application reference, ordered by Name.
                        AlfaSql appSql = new AlfaSql("BusinessService", "Name,Caption", "Name");
                        appSql.Where = $"Provider Contains '{srcOrTargetInstRef}'";
                        businessFunctionDs = Cntx.GetDataSet(appSql);
                        BusinessServiceManager.ReplaceNameWithCaption(Cntx, businessFunctionDs, "Name", "Caption");

                        // Services routed through the application are appended after its own
                        // services. JoinColumns combines provider name, provider version and
                        // service name into the Name column. The two provider columns are then
                        // dropped, so the routed set keeps Name and Caption, matching the columns
                        // of the first query before AddDataSet.
                        AlfaRefArray routedSrcRefArr = Cntx.GetRefArrayValue(srcOrTargetInstRef, "RoutedServices");
                        if (routedSrcRefArr.Count > 0)
                        {
                            AlfaDataSet routedDs = Cntx.GetDataSet(routedSrcRefArr, "Name,Caption,Provider.Name,Provider.Version", "");
                            BusinessServiceManager.ReplaceNameWithCaption(Cntx, routedDs, "Name", "Caption");
                            routedDs.JoinColumns("Provider.Name,Provider.Version,Name", "Name");
                            routedDs.RemoveColumns("Provider.Name,Provider.Version");

                            businessFunctionDs.AddDataSet(routedDs, true);
                        }

                        break;

                    case "Component":
                    case "OrgaUnit":
                    case "ICTObject":
                    case "SystemBuildingBlock":
                        // For Component, OrgaUnit, ICTObject and SystemBuildingBlock, services are
                        // matched with Provider equal to the instance, not with Contains as above.
                        // Each service is joined to its BusinessFunction, so the list shows the
                        // function name together with the service caption.
                        AlfaSql compSql = new AlfaSql("BusinessService",
                            "BusinessFunction.Name,BusinessService.Caption",
                            "BusinessFunction.Name,BusinessService.Caption");
                        compSql.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR";
                        compSql.Where = $"BusinessService.Provider = '{srcOrTargetInstRef}'";
                        businessFunctionDs = Cntx.GetDataSet(compSql);
                        BusinessServiceManager.ReplaceNameWithCaption(Cntx, businessFunctionDs,
                            "BusinessFunction.Name", "BusinessService.Caption");
                        break;

                    default:
                        break;
                }

                if (businessFunctionDs == null)
                {
                    return;
                }

                // Reconciles the stored relation with the list. For example, with stored
                // references A and B and a data set holding only A, A is selected and B is removed
                // from the relation.
                AlfaRefArray existingRefArr = Cntx.GetRefArrayValue(aView.BaseReference, relationName);
                for (int i = 0; i < existingRefArr.Count; i++)
                {
                    if (businessFunctionDs.Rows.IndexOf(existingRefArr[i]) != -1)
                    {
                        businessFunctionDs.Select(existingRefArr[i], true);
                    }
                    else
                    {
                        Cntx.RemoveRelation(aView.BaseReference, relationName, existingRefArr[i]);
                    }
                }

                // The data set is assigned after reconciliation so the control receives the
                // selection made above.
                aCtrl.DataSet = businessFunctionDs;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Uses the same flow as OnGetBusinessServices for the local-component list boxes. A
        /// control named lbxTargetLC reads the To end and TargetComponents; any other control reads
        /// the From end and SourceComponents.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        protected virtual void OnGetComponents(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference srcOrTargetInstRef = Cntx.GetRefValue(aView.BaseReference, "From");
                string relationName = "SourceComponents";
                if (aCtrl.Name.Equals("lbxTargetLC"))
                {
                    srcOrTargetInstRef = Cntx.GetRefValue(aView.BaseReference, "To");
                    relationName = "TargetComponents";
                }

                if (srcOrTargetInstRef.IsEmpty)
                {
                    return;
                }

                AlfaDataSet componentDs = null;
                string targetClassName = Cntx.GetClassName(srcOrTargetInstRef);
                switch (targetClassName)
                {
                    case "Component":
                    case "Application":
                        // For a Component or Application owner, its LocalComponent rows are
                        // left-joined to Component, so local components without a linked component
                        // are still listed.
                        AlfaSql appSql = new AlfaSql("LocalComponent",
                            "LocalComponent.Name,LocalComponent.Version,Component.Name,Component.Version");
                        appSql.Join = "LEFTJOIN Component ON LocalComponent.Component = Component.REFSTR";
                        appSql.Where = $"LocalComponent.Owner = '{srcOrTargetInstRef}'";
                        componentDs = Cntx.GetDataSet(appSql);

                        // When a local component is linked to a component, the component's name
                        // and version overwrite the local ones; unlinked rows keep their own
                        // values. Name and version are then joined with the " v." separator, so
                        // name Db with version 12 becomes Db v.12. The Component columns are
                        // dropped afterwards.
                        for (int i = 0; i < componentDs.Count; i++)
                        {
                            string cValue = componentDs.GetString(i, "Component.Name");
                            if (!string.IsNullOrEmpty(cValue))
                            {
                                componentDs.PutValue(i, "LocalComponent.Name", cValue);
                                cValue = componentDs.GetString(i, "Component.Version");
                                componentDs.PutValue(i, "LocalComponent.Version", cValue);
                            }
                        }

                        componentDs.JoinColumns("LocalComponent.Name,LocalComponent.Version", "LocalComponent.Name", " v.");
                        componentDs.RemoveColumns("Component.Name,Component.Version");
                        break;

                    case "StandardPlatform":
                        // For a StandardPlatform, the inner join lists only platform elements that
                        // have a linked component. Each shows the component name and version
                        // joined with " v.".
                        AlfaSql pltfmSql = new AlfaSql("PlatformElement",
                            "Component.Name,Component.Version",
                            "Component.Name,Component.Version");
                        pltfmSql.Join = "INNERJOIN Component ON PlatformElement.Component = Component.REFSTR";
                        pltfmSql.Where = $"PlatformElement.Owner = '{srcOrTargetInstRef}'";
                        componentDs = Cntx.GetDataSet(pltfmSql);
                        componentDs.JoinColumns("Component.Name,Component.Version",
                                "Component.Name", " v.");
                        break;

                    default:
                        break;
                }

                if (componentDs == null)
                {
                    return;
                }

                AlfaRefArray existingRefArr = Cntx.GetRefArrayValue(aView.BaseReference, relationName);
                for (int i = 0; i < existingRefArr.Count; i++)
                {
                    if (componentDs.Rows.IndexOf(existingRefArr[i]) != -1)
                    {
                        componentDs.Select(existingRefArr[i], true);
                    }
                    else
                    {
                        Cntx.RemoveRelation(aView.BaseReference, relationName, existingRefArr[i]);
                    }
                }

                aCtrl.DataSet = componentDs;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Runs only when the view closes with bRes true, so a cancelled edit skips the migration
        /// rule check. A failing check is recorded on the view's error state.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            try
            {
                AlfaInstance instance = Cntx.GetInstance(aView.BaseReference);
                MigrationManager.CheckMigrationRule(Cntx, instance);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
