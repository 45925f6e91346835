/*
 * Backs an artifact editor whose impacted-architecture list shows parts of the referenced Object:
 * its structure elements, its provided business services, and its incoming and outgoing
 * information flows. By default the list holds only the references already stored in
 * ImpactedObjSubStructure. After the show-all button it holds every candidate, built once and
 * cached in dsAllElements. The demand list shows only the stored Demand for a new instance, and
 * otherwise the demands linked to the object through DemandArch.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Linq;

namespace ITPlanSolution
{
    /// <summary>
    /// Clase auxiliar para los controladores de los diferentes editores
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class FTR_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Set by OnShowAllElement and read by OnGetImpactedArchitecture. No shown code sets it
        /// back to false.
        /// </summary>
        private bool bShowAll = false;
        /// <summary>
        /// Cache of the full element list. The show-all button clears it, so the next
        /// GetAllElements call rebuilds it.
        /// </summary>
        private AlfaDataSet dsAllElements = null;
        //<summary>FTR_EditorHandler constructor</summary>
        public FTR_EditorHandler() : base()
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
        }

        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;
            base.OnExitView(aView, bRes);

            if (aView.ErrorState.IsError)
                return;
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetImpactedArchitecture(IAlfaView aView, IAlfaControl aCtrl)
        {

            try
            {
                AlfaRefArray impactedRefs = Cntx.GetRefArrayValue(aView.BaseReference, "ImpactedObjSubStructure");
                AlfaDataSet ds = null;
                AlfaReference objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
  
                // In both modes the stored references are selected afterwards, so the full list
                // shows the current choices marked among all candidates.
                if (bShowAll)
                {
                    ds = GetAllElements(objRef);
                }
                else
                {
                    ds = GetActualElements(objRef, impactedRefs);
                }

                // With no stored references, nothing is selected.
                if(impactedRefs.Count > 0)
                    ds.Select(impactedRefs, true);

                aCtrl.DataSet = ds;
              
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetDemands(IAlfaView aView, IAlfaControl aCtrl)
        {

            try
            {
                AlfaDataSet ds = null;
                AlfaReference demandRef = Cntx.GetRefValue(aView.BaseReference, "Demand");

                // For a new instance with Demand already set, the list holds just that demand. Its
                // row reference is set so that selection by reference below finds it.
                if(Cntx.IsInstanceNew(aView.BaseReference) && !demandRef.IsEmpty)
                {
                    string demandName = Cntx.GetStrValue(demandRef, "Name");
                    ds = Cntx.CreateDataSet("Name", "Name");
                    ds.AddRow(demandName).Reference = demandRef;
                }
                else
                {
                    AlfaReference objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                    string className = Cntx.GetClassName(objRef);
                    // The join runs from Demand through DemandArch to the object's own class
                    // table, and the class name fills both {0} slots. Example: for an Application
                    // object the second join reads InnerJoin Application ON DemandArch.Object =
                    // Application.REFSTR, and the where clause keeps only that object's REFSTR.
                    string whereFormat = @"InnerJoin DemandArch ON DemandArch.Demand = Demand.REFSTR
		InnerJoin {0} ON DemandArch.Object = {0}.REFSTR";

                    AlfaSql sql = new AlfaSql("Demand", "Demand.Name", "Demand.Name");
                    sql.Join = string.Format(whereFormat, className);
                    sql.Where = string.Format("{0}.REFSTR = '{1}'", className, objRef.ToRefString());

                    ds = Cntx.GetDataSet(sql);
                }
                
                // An empty Demand reference selects nothing.
                if(!demandRef.IsEmpty)
                    ds.Select(demandRef, true);

                aCtrl.DataSet = ds;

            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
        public void OnShowAllElement(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                // Dropping the cache makes the next impacted-architecture request rebuild the full
                // list from current data.
                dsAllElements = null;
                bShowAll = true;
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Queries the flow class mapped for the object. bOutput picks the from attribute, and
        /// otherwise the to attribute is used; rows whose chosen attribute contains the object are
        /// returned. Returns null when the mapped attribute is empty, as for ICTObject, and
        /// GetAllElements skips null results.
        /// </summary>
        private AlfaDataSet GetInformationFlows(AlfaReference anObjRef, bool bOutput)
        {
            string anObjClass = Cntx.GetClassName(anObjRef);
            Tuple<string, string, string> ifInfo = GetInformationFlowInfo(anObjRef);
            string ifdefName = ifInfo.Item1;
            string attrName = bOutput ? ifInfo.Item2 : ifInfo.Item3;
            if(attrName == "")
                return null;

            AlfaSql sql = new AlfaSql(ifdefName, "Name", "Name");
            sql.Where = string.Format("{0} Contains '{1}'", attrName, anObjRef.ToString());
            return Cntx.GetDataSet(sql);
        }

        /// <summary>
        /// Classes not listed keep the defaults InformationFlow, From and To. Example:
        /// StandardPlatform gives PlatformInformationFlow with From and To, Application gives
        /// InformationFlow with FromOwner and ToOwner, and ICTObject gives empty attribute names.
        /// </summary>
        private Tuple<string, string, string> GetInformationFlowInfo(AlfaReference anObjRef)
        {
            string anObjClass = Cntx.GetClassName(anObjRef);

            string ifdefName = "InformationFlow";
            string attrFrom = "From";
            string attrTo = "To";

            // Los flujos de informacion se guardan en distintos elementos dependiendo del tipo de componente
            switch(anObjClass)
            {
                case "Application":
                case "Component":
                    ifdefName = "InformationFlow";
                    attrFrom = "FromOwner";
                    attrTo = "ToOwner";
                    break;

                case "ICTObject":
                    attrFrom = "";
                    attrTo = "";
                    break;

                case "StandardPlatform":
                    ifdefName = "PlatformInformationFlow";
                    attrFrom = "From";
                    attrTo = "To";
                    break;

                case "LocalComponent":
                    ifdefName = "InformationFlow";
                    attrFrom = "From";
                    attrTo = "To";
                    break;

                case "PlatformElement":
                    ifdefName = "PlatformInformationFlow";
                    attrFrom = "From";
                    attrTo = "To";
                    break;
            }
            return new Tuple<string, string, string>(ifdefName, attrFrom, attrTo);
        }

        /// <summary>
        /// Builds the one-column list from the stored references only. Non-flow references are
        /// shown with their image and translated class caption. Flow references are looked up in
        /// the flow class and labelled outgoing or incoming, depending on whether the object
        /// appears in their from or to attribute.
        /// </summary>
        private AlfaDataSet GetActualElements(AlfaReference anObjRef, AlfaRefArray refs)
        {
            AlfaDataSet ds = Cntx.CreateDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);

            AlfaRefArray filteredRefs = new AlfaRefArray(refs);
            
            Tuple<string, string, string> ifInfo = GetInformationFlowInfo(anObjRef);
            string ifdefName = ifInfo.Item1;
            int ifdefId = Cntx.GetClassId(ifdefName);
            // Flow references are split off by class id before being removed from the array,
            // because they are read by a separate query instead of the generic image lookup.
            AlfaRefArray infoFlowsRef = filteredRefs.GetArrayIfClass(ifdefId, true);
            
            // Remove info flows
            filteredRefs.RemoveIfClass(ifdefId, true);
            
            if(filteredRefs.Count > 0)
            {
                AlfaDataSet refsDs = Cntx.ModelSource.GetRefImagesDataSet(filteredRefs, " ");
                for(int iRef = 0; iRef < refsDs.Count; iRef++)
                {
                    string objImage = refsDs.GetString(iRef, "Image");
                    string strStereo = CommonUtil.GetClassTrCaption(Cntx, refsDs[iRef].Reference, refsDs[iRef].Stereotype);
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Reference = refsDs[iRef].Reference;
                    row.Stereotype = refsDs[iRef].Stereotype;
                    // Example: an element with image Server1 and class caption Platform Element is
                    // shown as "Server1 (Platform Element)".
                    objImage += " (" + strStereo + ")";
                    row[0].Set(objImage);
                }  
            }
            
            if(infoFlowsRef.Count > 0)
            { 
                AlfaStrArray selCols = new AlfaStrArray("Name");
                selCols.Add(ifInfo.Item2);
                selCols.Add(ifInfo.Item3);
                AlfaSql sql = new AlfaSelectSql(ifdefName, infoFlowsRef, selCols.ToCommaString(), selCols.ToCommaString());
                
                AlfaDataSet objDS = Cntx.GetDataSet(sql);      

                if(!AlfaDataSet.IsNullOrEmpty(objDS))
                {
                    // A flow whose from and to attributes both hold the object matches both
                    // searches, so it is listed twice, once for each direction.
                    var infoFlowsFrom = objDS.FindRowsByValue(ifInfo.Item2, anObjRef);
                    foreach(AlfaDataSetRow row in infoFlowsFrom)
                    {
                        string objImage = row.GetString(0, true);
                        string strStereo = SolTr.Translate("Outgoing Information Flow");
                        AlfaDataSetRow fRow = ds.AddEmptyRow();
                        fRow.Reference  = row.Reference;
                        fRow.Stereotype = row.Stereotype;
                        objImage += " (" + strStereo + ")";
                        fRow[0].Set(objImage);
                    }

                    var infoFlowsTo = objDS.FindRowsByValue(ifInfo.Item3, anObjRef);
                    foreach(AlfaDataSetRow row in infoFlowsTo)
                    {
                        string objImage = row.GetString(0, true);
                        string strStereo = SolTr.Translate("Incoming Information Flow");
                        AlfaDataSetRow fRow = ds.AddEmptyRow();
                        fRow.Reference  = row.Reference;
                        fRow.Stereotype = row.Stereotype;
                        objImage += " (" + strStereo + ")";
                        fRow[0].Set(objImage);
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Returns the cached list when one exists. Otherwise it gathers structure elements,
        /// provided business services and both directions of information flows into one list, then
        /// caches it until OnShowAllElement clears it.
        /// </summary>
        private AlfaDataSet GetAllElements(AlfaReference anObjRef)
        {
            if(dsAllElements != null)
                return dsAllElements;

            AlfaDataSet ds = Cntx.CreateDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);

            AlfaDataSet refsDS = null;
            AlfaRefArray refs = GetStructureElements(anObjRef);
            if(refs.Count > 0)
            {
                refsDS = Cntx.ModelSource.GetRefImagesDataSet(refs, " ");
                for(int iRef = 0; iRef < refsDS.Count; iRef++)
                {
                    string objImage = refsDS.GetString(iRef, "Image");
                    string strStereo = CommonUtil.GetClassTrCaption(Cntx, refsDS[iRef].Reference, refsDS[iRef].Stereotype);
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Reference = refsDS[iRef].Reference;
                    row.Stereotype = refsDS[iRef].Stereotype;
                    objImage += " (" + strStereo + ")";
                    row[0].Set(objImage);
                }  
            }

            // Services are added even when the object has no structure elements, and their label
            // comes from the Name column instead of Image.
            refsDS = BusinessServiceManager.GetObjectProvidedServices(Cntx, anObjRef);
            for(int iRef = 0; iRef < refsDS.Count; iRef++)
            {
                string objImage = refsDS.GetString(iRef, "Name");
                string strStereo = CommonUtil.GetClassTrCaption(Cntx, refsDS[iRef].Reference, refsDS[iRef].Stereotype);
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Reference = refsDS[iRef].Reference;
                row.Stereotype = refsDS[iRef].Stereotype;
                objImage += " (" + strStereo + ")";
                row[0].Set(objImage);
            }

            // A null result means the class has no flow attribute for this direction, so that
            // section is skipped.
            refsDS = GetInformationFlows(anObjRef, true);
            if(refsDS  != null)
            {
                for(int iRef = 0; iRef < refsDS.Count; iRef++)
                {
                    string objImage = refsDS.GetString(iRef, "Name");
                    string strStereo = SolTr.Translate("Outgoing Information Flow");
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Reference = refsDS[iRef].Reference;
                    row.Stereotype = refsDS[iRef].Stereotype;
                    objImage += " (" + strStereo + ")";
                    row[0].Set(objImage);
                }
            }

            refsDS = GetInformationFlows(anObjRef, false);
            if(refsDS  != null)
            {
                for(int iRef = 0; iRef < refsDS.Count; iRef++)
                {
                    string objImage = refsDS.GetString(iRef, "Name");
                    string strStereo = SolTr.Translate("Incoming Information Flow");
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Reference = refsDS[iRef].Reference;
                    row.Stereotype = refsDS[iRef].Stereotype;
                    objImage += " (" + strStereo + ")";
                    row[0].Set(objImage);
                }
            }

            dsAllElements = ds;
            return dsAllElements;
        }
        /// <summary>
        /// Application and Component both use local components, and StandardPlatform uses platform
        /// elements. Any other class, including LocalComponent and PlatformElement, returns an
        /// empty array.
        /// </summary>
        private AlfaRefArray GetStructureElements(AlfaReference anObjRef)
        {
            string anObjClass = Cntx.GetClassName(anObjRef);
            AlfaRefArray refs = new AlfaRefArray();

            switch(anObjClass)
            {
                case "Application":
                    refs = ApplicationManager.GetLocalComponents(Cntx, anObjRef);
                    break;

                case "Component":
                    refs = ApplicationManager.GetLocalComponents(Cntx, anObjRef);
                    break;

                case "StandardPlatform":
                    refs = StandardPlatformManager.GetPlatformElements(Cntx, anObjRef);
                    break;

                case "LocalComponent":
                    // No tiene elementos hijos
                    break;

                case "PlatformElement":
                    // No tiene elementos hijod
                    break;
            }
            return refs;
        }
    }

}
