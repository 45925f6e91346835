/*
 * Sets up the information-flow editor by offering the edited flow's platforms and platform
 * elements as typed suggestions for the source and target, and by listing the target's
 * business-service operations for selection. OnEnterView fills three datasets and stores them in
 * the view globals. It merges their Name columns into one sorted SPL_IF_SourceTargetList, which
 * both the source and target controls use. OnGetOperations depends only on the current "To" value.
 * OnSubmitSourceTarget names a new flow from its From and To references. Exceptions in each
 * handler are recorded in the view's error state instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SPL_IF_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Set on each OnEnterView. dsSPL holds the platforms contained in the flow's platform.
        /// dsCOML holds the elements of a non-standard platform's Object. dsSPLEL holds platform
        /// elements, either of the standard platform itself or of the contained platforms.
        /// </summary>
        AlfaDataSet dsSPL;
        AlfaDataSet dsCOML;
        AlfaDataSet dsSPLEL;

        public SPL_IF_EditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Opening from a presentation diagram editor makes the view read-only: source and
                // target controls are then disabled instead of getting suggestions.
                bool readOnly = aView.Activator != null && (aView.Activator is AlfaPresentationDiagramEditor);

                AlfaControl srcCtrl = aView.FindControl("edtSource") as AlfaControl;
                AlfaControl trgCtrl = aView.FindControl("edtTarget") as AlfaControl;

                AlfaReference platformRef = Cntx.GetRefValue(aView.BaseReference, "Platform");

                // For a standard platform, both the contained platforms and the platform's own
                // elements are offered, and dsCOML is cleared. For any other platform, the
                // elements of its "Object" and of every contained standard platform are offered.
                if (Cntx.GetClassName(platformRef).Contains("StandardPlatform"))
                {
                    dsSPL = GetSPL(Cntx, platformRef);
                    dsSPLEL = GetCOML(Cntx, platformRef);
                    dsCOML = null;
                }
                else
                {
                    AlfaReference objectRef = Cntx.GetRefValue(platformRef, "Object");
                    dsSPL = GetSPL(Cntx, platformRef);
                    if (dsSPL != null)
                    {
                        // The references of the contained platforms become the owners whose
                        // elements GetOtherSPLEL queries.
                        AlfaRefArray otherPlatforms = dsSPL.GetRowsReferences();
                        dsSPLEL = GetOtherSPLEL(Cntx, otherPlatforms);
                    }
                
                    dsCOML = GetCOML(Cntx, objectRef);
                }
                // Stored in the order SPL, COML, SPLEL; any of the three may be null.
                Tuple<AlfaDataSet, AlfaDataSet, AlfaDataSet> spls = new Tuple<AlfaDataSet, AlfaDataSet, AlfaDataSet>(dsSPL, dsCOML, dsSPLEL);
                aView.Globals["PIFlowSourceTarget"] = spls;
            
                // One list merges all three sets. AddImages ignores null sets and references
                // already added. Sort must run before the list is used, because prefix search in
                // the list relies on alphabetical order.
                SPL_IF_SourceTargetList symbols = new SPL_IF_SourceTargetList(Cntx.ModelSource);
                symbols.AddImages(dsSPL);
                symbols.AddImages(dsCOML);
                symbols.AddImages(dsSPLEL);
                symbols.Sort();

                if (srcCtrl != null)
                {
                    if (readOnly)
                    {
                        srcCtrl.Enabled = false;
                    }
                    else
                    {
                        srcCtrl.Suggestor = symbols;
                    }
                }
                if (trgCtrl != null)
                {
                    if (readOnly)
                    {
                        trgCtrl.Enabled = false;
                    }
                    else
                    {
                        // The target list is assigned the same List instance as the source list,
                        // so both controls suggest identical entries without rebuilding them.
                        SPL_IF_SourceTargetList targetSymbols = new SPL_IF_SourceTargetList(Cntx.ModelSource);
                        targetSymbols.Images = symbols.Images;
                        trgCtrl.Suggestor = targetSymbols;
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOperations(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The control starts disabled and is enabled only when at least one operation is
                // found; targets of other classes leave it disabled with no data.
                aCtrl.Enabled = false;
                AlfaReference targetRef = Cntx.GetRefValue(aView.BaseReference, "To");
                if (targetRef.IsEmpty)
                {
                    return;
                }
                string trgClassName = Cntx.GetClassName(targetRef);
                if (trgClassName == "PlatformElement" || trgClassName == "BusinessService")
                {
                    AlfaRefArray businessServices = null;
                    if (trgClassName == "PlatformElement")
                    {
                        AlfaReference platComp = Cntx.GetRefValue(targetRef, "Component");
                        // For a platform element, operations come from every business service that
                        // its component provides; a business service target supplies only its own
                        // operations.
                        businessServices = BusinessServiceManager.GetObjectProvidedServices(Cntx, platComp).GetRowsReferences();
                    }
                    else
                    {
                        businessServices = new AlfaRefArray(targetRef);
                    }

                    AlfaDataSet srvDS = Cntx.GetDataSet(businessServices, "Name,Operations", "");
                    var operationRefs = srvDS.GetColumnRefArray("Operations");
                    // Duplicate operations are removed before the single name lookup, and each
                    // name is later found in opDS by reference.
                    operationRefs.RemoveDuplications();
                    AlfaDataSet opDS = Cntx.GetDataSet(operationRefs, "Name", "");

                    AlfaDataSet ds = Cntx.CreateDataSet("", "");
                    ds.AddColumn("Name", AlfaValueType.String);
                    for (int i = 0; i < srvDS.Count; i++)
                    {
                        string srvName = srvDS.GetString(i, "Name");
                        AlfaRefArray ops = srvDS.GetRefArray(i, "Operations");
                        for (int j = 0; j < ops.Count; j++)
                        {
                            AlfaReference opRef = ops[j];
                            // An operation shared by several services is listed once, under the
                            // first service that offers it, as "service:operation"; for example,
                            // service Billing with operation Pay gives "Billing:Pay".
                            if (ds.Rows.IndexOf(opRef) == -1)
                            {
                                int idx = opDS.Rows.IndexOf(opRef);
                                if (idx != -1)
                                {
                                    string opName = opDS.GetString(idx, "Name");
                                    string name = srvName + ":" + opName;
                                    AlfaDataSetRow row = ds.AddEmptyRow(opRef);
                                    ds.SetValue(row, "Name", name);
                                }
                            }
                        }
                    }
                    // The blank row allows choosing no operation, so ds.Count > 1 below means at
                    // least one real operation exists.
                    ds.AddEmptyRow();
                    ds.SortColumns.Add("Name");
                    ds.Sort();

                    AlfaReference opRef2 = Cntx.GetRefValue(aView.BaseReference, "Operation");
                    // Preselects the flow's current Operation, if it is in the list.
                    ds.Select(opRef2);

                    aCtrl.DataSet = ds;
                    if (ds.Count > 1)
                    {
                        aCtrl.Enabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSubmitSourceTarget(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Only a flow not yet stored gets its name derived from its source and target.
                if (Cntx.IsInstanceNew(aView.BaseReference))
                {
                    AlfaReference sourceRef = Cntx.GetRefValue(aView.BaseReference, "From");
                    AlfaReference targetRef = Cntx.GetRefValue(aView.BaseReference, "To");
                    PlatformManager.SetPlatformInformationFlowName(Cntx, aView.BaseReference, sourceRef, targetRef);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns null for an empty reference. Otherwise it collects ConsistsOf objects
        /// recursively, minus the platform itself and any duplicates, sorted by Name and Version,
        /// with Version joined into Name using a space.
        /// </summary>
        private AlfaDataSet GetSPL(IAlfaContext aCntx, AlfaReference aPlatformRef)
        {
            if (aPlatformRef.IsEmpty)
            {
                return null;
            }
            AlfaRefArray others = Cntx.GetAllObjectsRecursive(aPlatformRef, "ConsistsOf");
            others.Remove(aPlatformRef);
            others.RemoveDuplications();

            AlfaDataSet ds = aCntx.GetDataSet(others, "Name,Version", "Name,Version");
            ds.JoinColumns("Name,Version", "Name", " ");
            return ds;
        }

        /// <summary>
        /// Returns null for an empty reference. Otherwise it returns the platform elements of
        /// aBaseRef with their name, tier name and layer name, sorted by Name, under translated
        /// column captions.
        /// </summary>
        private AlfaDataSet GetCOML(IAlfaContext aCntx, AlfaReference aBaseRef)
        {
            if (aBaseRef.IsEmpty)
            {
                return null;
            }

            AlfaRefArray layers = PlatformManager.GetPlatformElements(Cntx, aBaseRef);
            AlfaDataSet ds = aCntx.GetDataSet(layers, "Name,Tier.Name,Layer.Name", "Name");

            AlfaDataSetInfo info = new AlfaDataSetInfo();
            ds.Info = info;

            info.CreateColInfo(SolTr.Translate("Name"), 0);
            info.CreateColInfo(SolTr.Translate("Tier"), 1);
            info.CreateColInfo(SolTr.Translate("Layer"), 2);

            return ds;
        }

        /// <summary>
        /// Returns null when no owners are given. Otherwise it queries the platform elements owned
        /// by any of the given standard platforms, ordered by platform name and version, then
        /// element name and version.
        /// </summary>
        private AlfaDataSet GetOtherSPLEL(IAlfaContext aCntx, AlfaRefArray otherPlatforms)
        {
            if (otherPlatforms.Count == 0)
            {
                return null;
            }
            AlfaSql sql = new AlfaSql("PlatformElement", "StandardPlatform.Name,StandardPlatform.Version,PlatformElement.Name,PlatformElement.Version,StandardPlatform.RefStr", "StandardPlatform.Name,StandardPlatform.Version,PlatformElement.Name,PlatformElement.Version");
            sql.Join = "INNERJOIN StandardPlatform ON PlatformElement.Owner = StandardPlatform.RefStr";
            sql.Where = "PlatformElement.Owner ContainsOR " + otherPlatforms.ToSqlString();
            
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            
            ds.JoinColumns("StandardPlatform.Name,StandardPlatform.Version", "StandardPlatform.Name", " ");
            ds.JoinColumns("PlatformElement.Name,PlatformElement.Version", "PlatformElement.Name", " ");

            // Rows of one platform come out adjacent, so the platform name is kept only on the
            // first of consecutive rows with the same owner RefStr. For example, owners A, A, B
            // show the name on the first and third rows only.
            string standardPlatformRefStr = "";
            for (int i = 0; i < ds.Count; i++)
            {
                string refStr = ds.GetString(i, "StandardPlatform.RefStr");
                if (refStr != standardPlatformRefStr)
                {
                    standardPlatformRefStr = refStr;
                }
                else
                {
                    ds.SetValue(i, "StandardPlatform.Name", "");
                }
            }

            AlfaDataSetInfo info = new AlfaDataSetInfo();
            ds.Info = info;

            info.CreateColInfo(SolTr.Translate("Standard Platform"), 0);
            info.CreateColInfo(SolTr.Translate("Component"), 1);
            return ds;
        }
    }
}
