/*
 * Handles presentation events for lists of ITMasterPlanMap instances shown under either an
 * ITMasterPlan or an ITMasterPlanFolder. Most handlers branch on the class name of the base
 * reference. OnGetData loads the maps for the current owner. OnCreateInstance, OnDuplicateInstance
 * and OnAddInstance link new or added maps to their plan and, inside a folder, to that folder as
 * well. OnDuplicateInstance can also build a map from a selected source or copy an existing map,
 * and OnGetSelector supplies the matching pick lists. Each handler catches exceptions and records
 * them in the presentation object's ErrorState rather than rethrowing.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMP_Maps : AlfaExecutable
    {
        public ITMP_Maps()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The DataSet is cleared first, so an owner of any other class, or a query that
            // throws, leaves the list empty instead of showing earlier rows.
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                string className = Cntx.GetClassName(anObject.BaseReference);

                switch (className)
                {
                    // Directly under a plan, only maps without a folder are listed. The AND clause
                    // combines the plan match with Folder IS NULL, so a map filed in a folder
                    // shows up only under that folder.
                    case "ITMasterPlan":
                        AlfaSql sql = new AlfaSql("ITMasterPlanMap", "ID,Name", "Name");
                        // For a null base reference, ?.ToString() yields null, which concatenates
                        // as an empty string, so the filter becomes Contains ''.
                        sql.Where = "(AND ITMasterPlan Contains '" + anObject.BaseReference?.ToString() + "' Folder IS NULL)";
                        sql.AutoDSInfo = true;
                        ((PageableDataSetBasedPO)anObject).DataSet = Cntx.GetDataSet(sql);
                        break;
                    // Inside a folder, every map linked to that folder is listed, with no plan
                    // condition.
                    case "ITMasterPlanFolder":
                        AlfaSql sql2 = new AlfaSql("ITMasterPlanMap", "ID,Name", "Name");
                        sql2.Where = "Folder Contains '" + anObject.BaseReference?.ToString() + "'";
                        sql2.AutoDSInfo = true;
                        ((PageableDataSetBasedPO)anObject).DataSet = Cntx.GetDataSet(sql2);
                        break;

                }
            }
            catch (Exception E)
            {
                // Errors end up on the presentation object, so the caller sees an error state and
                // no DataSet.
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }

        /// <summary>
        /// Links a freshly created map (anInfo.Reference) to its owner. Under a plan only the
        /// ITMasterPlan relation is set. Under a folder both Folder and ITMasterPlan are set, so
        /// the map keeps a plan even though it is listed only in the folder.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {

                string className = Cntx.GetClassName(anObject.BaseReference);

                switch (className)
                {
                    case "ITMasterPlan":
                        Cntx.AddRelation(anInfo.Reference, "ITMasterPlan", anObject.BaseReference);
                        break;
                    case "ITMasterPlanFolder":
                        Cntx.AddRelation(anInfo.Reference, "Folder", anObject.BaseReference);

                        // Loads the folder instance (the base reference) and copies its
                        // ITMasterPlan reference onto the new map.
                        AlfaInstance iTMPMapInstance = Cntx.GetInstance(anObject.BaseReference);
                        Cntx.AddRelation(anInfo.Reference, "ITMasterPlan", Cntx.GetRefValue(iTMPMapInstance, "ITMasterPlan"));
                        break;
                }

            }
            catch (Exception E)
            {
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }


        /// <summary>
        /// The action is chosen by anInfo.Name. Any name other than CreateFromVM or CopyMap falls
        /// to the empty default and changes nothing.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aFromRef)
        {
            try
            {
                string action = anInfo.Name;


                switch (action)
                {

                    // CreateFromVM first links the source (aFromRef) back to the new map through
                    // the source's ITMasterPlanMaps relation. It then attaches the map to its plan
                    // or folder exactly as OnCreateInstance does.
                    case "CreateFromVM":
                        Cntx.AddRelation(aFromRef, "ITMasterPlanMaps", anInfo.Reference);
                        string className = Cntx.GetClassName(anObject.BaseReference);
                        switch (className)
                        {
                            case "ITMasterPlan":
                                Cntx.AddRelation(anInfo.Reference, "ITMasterPlan", anObject.BaseReference);
                                break;
                            case "ITMasterPlanFolder":
                                Cntx.AddRelation(anInfo.Reference, "Folder", anObject.BaseReference);

                                AlfaInstance iTMPMapInstance = Cntx.GetInstance(anObject.BaseReference);
                                Cntx.AddRelation(anInfo.Reference, "ITMasterPlan", Cntx.GetRefValue(iTMPMapInstance, "ITMasterPlan"));
                                break;
                        }



                        // The new map takes the source's Name, written directly into the instance
                        // held in anInfo.Instance.
                        string name = Cntx.GetStrValue(aFromRef, "Name");
                        anInfo.Instance.PutValue("Name", name);
                        // refArray stays empty when the source is not a ValueNode, so the relation
                        // loop below then adds nothing.
                        AlfaRefArray refArray = new AlfaRefArray();

                        //Add context Elements
                        if (Cntx.GetClassName(aFromRef) == "ValueNode")
                        {
                            AlfaSql StartSql;
                            // For the source ValueNode, this selects the reference string of each
                            // object reached through its ValueNodeArch rows. The left joins let
                            // each row's Object fill whichever of the four class columns it
                            // matches.
                            StartSql = new AlfaSql("ValueNode", "OrgaUnit.RefStr,BusinessProcess.RefStr,MarketProduct.RefStr,Domain.RefStr", "");
                            StartSql.Join = "INNERJOIN ValueNodeArch ON ValueNodeArch.ValueNode = ValueNode.REFSTR" + "\r\n" +
                                            "LEFTJOIN OrgaUnit ON ValueNodeArch.Object = OrgaUnit.REFSTR" + "\r\n" +
                                            "LEFTJOIN BusinessProcess ON ValueNodeArch.Object = BusinessProcess.REFSTR" + "\r\n" +
                                            "LEFTJOIN MarketProduct ON ValueNodeArch.Object = MarketProduct.REFSTR" + "\r\n" +
                                            "LEFTJOIN Domain ON ValueNodeArch.Object = Domain.REFSTR";
                            StartSql.Where = "ValueNode.REFSTR = " + aFromRef.ToSqlString();
                            AlfaDataSet ds = Cntx.GetDataSet(StartSql);

                            // The four column arrays are appended into one list of reference
                            // strings: OrgaUnit first, then BusinessProcess, MarketProduct and
                            // Domain.
                            AlfaStrArray strArray = ds.GetColumnStrArray("OrgaUnit.RefStr", false);
                            strArray.Add(ds.GetColumnStrArray("BusinessProcess.RefStr", false));
                            strArray.Add(ds.GetColumnStrArray("MarketProduct.RefStr", false));
                            strArray.Add(ds.GetColumnStrArray("Domain.RefStr", false));

                            for (int i = 0; i < strArray.Count; i++)
                            {
                                // Each reference string is turned into an AlfaRefArray, and its
                                // entries are appended to refArray.
                                AlfaRefArray rarr = new AlfaRefArray(strArray[i]);
                                refArray.Add(rarr);
                            }
                            // Removing duplicates means an object reached through several arch
                            // rows gets its relations added only once.
                            refArray.RemoveDuplications();
                        }




                        // Class ids are resolved once before the loop. Each collected reference is
                        // routed by ClassId: BusinessProcess to XObjects1, Domain to XObjects2,
                        // OrgaUnit to YObjects1 and MarketProduct to YObjects2, each paired with
                        // its Refs relation. References of any other class are skipped.
                        var OrgaUnitClassID = Cntx.GetClassId("OrgaUnit");
                        var MarketProductClassID = Cntx.GetClassId("MarketProduct");
                        var BusinessProcessClassID = Cntx.GetClassId("BusinessProcess");
                        var DomainClassID = Cntx.GetClassId("Domain");
                        for (int i = 0; i < refArray.Count; i++)
                        {
                            //Add Business Process context elements
                            if (refArray[i].ClassId == BusinessProcessClassID)
                            {
                                Cntx.AddRelation(anInfo.Reference, "XObjects1", refArray[i]);
                                Cntx.AddRelation(anInfo.Reference, "XObjects1Refs", refArray[i]);
                            }
                            //Add Domain context elements
                            if (refArray[i].ClassId == DomainClassID)
                            {
                                Cntx.AddRelation(anInfo.Reference, "XObjects2", refArray[i]);
                                Cntx.AddRelation(anInfo.Reference, "XObjects2Refs", refArray[i]);
                            }
                            //Add Organization context elements
                            if (refArray[i].ClassId == OrgaUnitClassID)
                            {
                                Cntx.AddRelation(anInfo.Reference, "YObjects1", refArray[i]);
                                Cntx.AddRelation(anInfo.Reference, "YObjects1Refs", refArray[i]);
                            }
                            //Add Market context elements
                            if (refArray[i].ClassId == MarketProductClassID)
                            {
                                Cntx.AddRelation(anInfo.Reference, "YObjects2", refArray[i]);
                                Cntx.AddRelation(anInfo.Reference, "YObjects2Refs", refArray[i]);
                            }
                        }




                        break;

                    // CopyMap duplicates an existing map within one master plan. The owning plan
                    // is the base reference itself, or the folder's ITMasterPlan reference when
                    // working inside a folder.
                    case "CopyMap":
                        string srcClassName = Cntx.GetClassName(anObject.BaseReference);

                        AlfaReference masterPlanRef = anObject.BaseReference;
                        if (srcClassName == "ITMasterPlanFolder")
                        {
                            masterPlanRef = Cntx.GetRefValue(anObject.BaseReference, "ITMasterPlan");
                        }
                        AlfaReference fromRefMasterPlan = Cntx.GetRefValue(aFromRef, "ITMasterPlan");
                        // Copying across plans is refused. For example, picking a map of plan A
                        // while viewing plan B throws here, and no relation is added by this
                        // handler.
                        if (!masterPlanRef.Equals(fromRefMasterPlan))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("You cannot copy a master plan map assigned to another master plan."));
                        }
                        // If the source cannot be loaded through ModelSource.GetActualInstance,
                        // the copy aborts before any content is written.
                        AlfaInstance srcInstance = Cntx.ModelSource.GetActualInstance(aFromRef);
                        if (srcInstance == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));
                        }
                        AlfaInstance dstInstance = anInfo.Instance;
                        AlfaReference newRef = anInfo.Reference;

                        // ITMasterPlanManager.CreateMapAsCopy copies the content from source to
                        // destination instance. Only the plan and folder relations are set here
                        // afterwards.
                        ITMasterPlanManager.CreateMapAsCopy(Cntx, srcInstance, dstInstance);

                        switch (srcClassName)
                        {
                            case "ITMasterPlan":

                                Cntx.AddRelation(newRef, "ITMasterPlan", masterPlanRef);
                                break;
                            // Inside a folder the copy gets both the plan and the folder relation.
                            // newRef and anInfo.Reference hold the same reference.
                            case "ITMasterPlanFolder":

                                Cntx.AddRelation(newRef, "ITMasterPlan", masterPlanRef);
                                Cntx.AddRelation(anInfo.Reference, "Folder", anObject.BaseReference);
                                break;
                        }

                        break;
                    default:
                        break;
                }

            }
            catch (Exception E)
            {
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }

        /// <summary>
        /// Adds an existing map (anInfo.Reference) to the current plan or folder, after checking
        /// that the map belongs to the same master plan. Under a folder the map joins the folder's
        /// Maps relation. Under the plan, any Folder relation is removed instead, which makes
        /// OnGetData list the map at the plan's top level again.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {

            try
            {

                string srcClassName = Cntx.GetClassName(anObject.BaseReference);

                AlfaReference masterPlanSrcRef = anObject.BaseReference;
                if (srcClassName == "ITMasterPlanFolder")
                {
                    masterPlanSrcRef = Cntx.GetRefValue(anObject.BaseReference, "ITMasterPlan");
                }
                // The map's own ITMasterPlan reference is compared with the plan derived from the
                // base reference. A mismatch throws before any relation changes.
                AlfaReference fromRefMasterPlan = Cntx.GetRefValue(anInfo.Reference, "ITMasterPlan");
                if (!masterPlanSrcRef.Equals(fromRefMasterPlan))
                {
                    throw new AlfaSolutionException(SolTr.Translate("You cannot add a master plan map that is assigned to another master plan."));
                }

                if (srcClassName == "ITMasterPlanFolder")
                {
                    Cntx.AddRelation(anObject.BaseReference, "Maps", anInfo.Reference);
                }
                else
                {
                    AlfaReference folderRef = Cntx.GetRefValue(anInfo.Reference, "Folder");
                    // The IsEmpty check leaves a map without a folder untouched.
                    if (!folderRef.IsEmpty)
                    {
                        Cntx.RemoveRelation(anInfo.Reference, "Folder", folderRef);
                    }
                }

            }
            catch (Exception E)
            {
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }

        /// <summary>
        /// Inside a folder, detaching removes the map's Folder relation, so the map reappears at
        /// the plan's top level. Under a plan the action is rejected with a translated message, and
        /// owners of other classes are ignored.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string className = Cntx.GetClassName(anObject.BaseReference);
                switch (className)
                {
                    case "ITMasterPlan":
                        throw new AlfaSolutionException(SolTr.Translate("The master plan map can only be deleted from the master plan. It cannot be detached from the master plan. "));
                    case "ITMasterPlanFolder":
                        Cntx.RemoveRelation(anInfo.Reference, "Folder", anObject.BaseReference);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception E)
            {
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {

                // CreateFromVM picks ValueNodes, restricted to the stereotypes that the value
                // manager reports for the ITMasterPlanMap mapping class.
                if (anInfo.Name == "CreateFromVM")
                {
                    AlfaStrArray valueManagerEnum = SolutionFactory.CreateValueManager(Cntx).GetStereotypes4MappingClass("ITMasterPlanMap");
                    string whereCl = "";
                    // With no stereotypes, only ValueNodes without a stereotype qualify. Otherwise
                    // the LIKE terms are gathered into one OR group: for example, S1 and S2 give
                    // (OR  Stereotype LIKE 'S1' Stereotype LIKE 'S2').
                    if (valueManagerEnum.Count == 0)
                    {
                        whereCl = "Stereotype IS NULL";
                    }
                    else
                    {
                        for (int i = 0; i < valueManagerEnum.Count; i++)
                        {
                            whereCl = whereCl + " Stereotype LIKE '" + valueManagerEnum[i] + "'";
                        }
                        whereCl = "(OR " + whereCl + ")";
                    }


                    anInfo.SelectorInfo.AddClassSql("ValueNode", whereCl);
                }
                else
                {
                    // Any other action offers a multi-select list of maps in the same master plan.
                    // A folder is first resolved to its plan.
                    string className = Cntx.GetClassName(anObject.BaseReference);

                    AlfaReference masterPlanSrcRef = anObject.BaseReference;
                    if (className == "ITMasterPlanFolder")
                    {
                        masterPlanSrcRef = Cntx.GetRefValue(anObject.BaseReference, "ITMasterPlan");
                    }

                    anInfo.SelectorInfo.MultiSelect = true;
                    anInfo.SelectorInfo.Caption = "Select IT Master Map";
                    anInfo.SelectorInfo.AddClassSql("ITMasterPlanMap", "ITMasterPlan Contains '" + masterPlanSrcRef + "'");
                }

            }
            catch (Exception E)
            {
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }

    }
}
