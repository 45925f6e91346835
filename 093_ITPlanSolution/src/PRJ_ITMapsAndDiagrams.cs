/*
 * Shows the maps and diagrams attached to the current project and keeps new ones tied to it.
 * OnGetData builds a two-level tree with one category row for solution maps and one for diagrams.
 * The children are found through the "Project" and "MASTEROBJECT" relations, and OnCreateInstance,
 * OnDuplicateInstance and OnExecuteAction set those same relations on new items. That is how
 * created or copied items appear under the right category on the next fetch. Two private helpers
 * do the extra work: CreateMapAxises fills a new map's axes from the project's architecture
 * elements, and AlignDiagramObjects trims a copied diagram to this project's as-is objects.
 */
using System;
using System.Linq;
using PrideRen;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_ITMapsAndDiagrams : AlfaExecutable
    {
        public PRJ_ITMapsAndDiagrams()
        { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The data set is cleared before building, and the new one is assigned only at the
                // end. Any exception along the way therefore leaves the presentation with no data
                // set rather than a partly filled one.
                anObject.DataSet = null;

                AlfaReference prjRef = anObject.BaseReference;
                AlfaDataSet ds = Cntx.CreateDataSet();
                ds.IsTree = true;
                ds.TreeInfoType = DSTreeInfoType.RowId;
                ds.AddColumn("Name", AlfaValueType.Text, false);
                ds.AddColumn("Description", AlfaValueType.Text, false);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 50);
                ds.Info.CreateColInfo(SolTr.Translate("Description"), ds.GetColIndex("Description"), 50);
                // There are two levels: the category rows and the maps or diagrams beneath them.
                ds.Info.TreeLevel = 2;

                AlfaDataSetRowInfo catInfo = DSStyle.GetCategoryInfo(ds);
                AlfaDataSetRow catMaps = ds.AddEmptyRow();
                // This fixed reference and (999, 2) below tell the two category rows apart. They
                // carry no instance of their own.
                catMaps.Reference = new AlfaReference(999, 1);
                // ds.Count - 1 is the index of the row just added by AddEmptyRow.
                ds.PutValue(ds.Count - 1, "Name", SolTr.Translate("Solution Maps"));
                catMaps.RowInfo = catInfo;
                AlfaSql inSql = new AlfaSql("ITSolutionMap", "Name,Description", "Name");
                // Maps are matched on the "Project" relation, which is the one OnCreateInstance
                // and the CopyMap case set.
                inSql.Where = "Project CONTAINS '" + prjRef + "'";
                AlfaDataSet childDs = Cntx.GetDataSet(inSql);
                // Children are attached only when the query returns rows, so a category with no
                // items still appears as an empty heading.
                if (childDs.Count > 0)
                {
                    catMaps.AddRows(childDs.Rows);
                }

                AlfaDataSetRow catDiags = ds.AddEmptyRow();
                catDiags.Reference = new AlfaReference(999, 2);
                ds.PutValue(ds.Count - 1, "Name", SolTr.Translate("Diagrams"));
                catDiags.RowInfo = catInfo;
                // This query uses upper-case property names, unlike the map query, and matches on
                // "MASTEROBJECT", the relation every diagram path in this class sets.
                inSql = new AlfaSql("SolutionApplicationDiagram", "NAME,DESCRIPTION", "NAME");
                inSql.Where = "MASTEROBJECT CONTAINS '" + prjRef + "'";
                childDs = Cntx.GetDataSet(inSql);
                if (childDs.Count > 0)
                {
                    catDiags.AddRows(childDs.Rows);
                }

                // All rows are expanded, so both categories open with their children visible.
                ds.ExpandAllRows();

                anObject.DataSet = ds;
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

        /// <summary>
        /// Links a freshly created instance to the project according to its class. Any class other
        /// than the two handled here is left untouched.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference prjRef = anObject.BaseReference;
                string className = Cntx.GetClassName(anInfo.Reference);
                switch (className)
                {
                    case "SolutionApplicationDiagram":
                        Cntx.AddRelation(anInfo.Reference, "MASTEROBJECT", anObject.BaseReference);
                        break;
                    case "ITSolutionMap":
                        AlfaInstance I = anInfo.Instance;
                        // Axes are filled before the "Project" relation is added. The project
                        // reference is passed as the solution whose architecture elements become
                        // the axes.
                        CreateMapAxises(anInfo.Reference, prjRef);
                        Cntx.AddRelation(anInfo.Reference, "Project", anObject.BaseReference);
                        break;
                }
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

        /// <summary>
        /// Performs a copy depending on the action name and then links the copy to the current
        /// project. If the source cannot be resolved, an AlfaSolutionException is raised, caught
        /// below, and recorded in ErrorState. Unknown action names do nothing.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                string actionName = anInfo.Name;
                AlfaInstance instSrc;
                switch (actionName)
                {
                    case "CopyMap":
                        instSrc = Cntx.ModelSource.GetActualInstance(aSrcRef);
                        if (instSrc == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));
                        }
                        AlfaInstance instTrg = anInfo.Instance;
                        AlfaReference refNew = anInfo.Reference;
                        // For maps, the artifact properties are copied first. Then only the four
                        // axis properties are copied onto the new instance.
                        ArtifactManager.CopyArtifactProperties(Cntx, instSrc, instTrg, true);
                        Cntx.ModelSource.CopyInstance(instSrc, instTrg, "XObjects1,XObjects2,YObjects1,YObjects2");
                        string copyName = Cntx.GetStrValue(instSrc, "Name");
                        copyName = SolTr.Translate("Copy of") + " " + copyName;
                        Cntx.PutValue(instTrg, "Name", copyName);
                        Cntx.AddRelation(refNew, "Project", anObject.BaseReference);
                        break;
                    // νεο - στάδιο 3α
                    case "CopyDiagram":
                        instSrc = Cntx.ModelSource.GetActualInstance(aSrcRef);
                        if (instSrc == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));
                        }
                        instTrg = anInfo.Instance;
                        refNew = anInfo.Reference;
                        // The source name is read before the diagram content is copied, and it is
                        // written back with a "Copy of" prefix afterwards. For example, "Overview"
                        // becomes "Copy of Overview" when the translation returns the English
                        // text.
                        string diagName = Cntx.GetStrValue(instSrc, "NAME");
                        diagName = SolTr.Translate("Copy of") + " " + diagName;
                        DiagramManager.CreateDiagramCopy(Cntx, aSrcRef, instTrg);
                        Cntx.PutValue(instTrg, "NAME", diagName);
                        Cntx.AddRelation(refNew, "MASTEROBJECT", anObject.BaseReference);
                        break;
                    // νεο - στάδιο 3α
                    case "CopyAnotherDiagram":
                        instSrc = Cntx.ModelSource.GetActualInstance(aSrcRef);
                        if (instSrc == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));
                        }
                        instTrg = anInfo.Instance;
                        refNew = anInfo.Reference;
                        string diagUniqueName = Cntx.GetStrValue(instSrc, "NAME");
                        string diagDescr = Cntx.GetStrValue(instSrc, "DESCRIPTION");
                        // Unlike CopyDiagram, this case works on an in-memory copy. The copy is
                        // pruned to this project's as-is objects, pointed at the target instance's
                        // reference, and then saved.
                        AlfaDiagram diagram = DiagramManager.GetDiagramCopy(Cntx, aSrcRef);
                        AlignDiagramObjects(diagram, anObject.BaseReference);

                        diagram.Reference = instTrg.Reference;
                        Cntx.ModelSource.DiagramManager.SaveRuntimeDiagram(diagram, Cntx.ModelSource);
                        diagUniqueName = SolTr.Translate("Copy of") + " " + diagUniqueName;
                        Cntx.PutValue(instTrg, "NAME", diagUniqueName);
                        // The description is written only when the source has a non-empty one, so
                        // the target keeps its own value otherwise.
                        if (diagDescr != "")
                        {
                            Cntx.PutValue(instTrg, "DESCRIPTION", diagDescr);
                        }
                        Cntx.AddRelation(refNew, "MASTEROBJECT", anObject.BaseReference);
                        // The diagram is disposed only after it has been saved and the relation
                        // added.
                        diagram.Dispose();
                        break;
                }
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        { }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference instRef = anInfo.Reference;
                string className = Cntx.GetClassName(instRef);
                bool loInst = className == "ITSolutionMap";
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string actionName = anInfo.Name;
                if (actionName == "CreateDiagramAE")
                {
                    AlfaReference prjRef = anObject.BaseReference;
                    AlfaModelSource modSrc = Cntx.ModelSource;
                    // The diagram definition comes from anInfo.ClassName. It is initialised before
                    // the user's default options are applied.
                    AlfaDiagram diagram = new AlfaDiagram(anInfo.ClassName, modSrc.DiagramManager, modSrc);
                    diagram.DiagramDefName = anInfo.ClassName;
                    diagram.InitDiagramDefinition(modSrc.AssemblyManager);

                    AlfaDiagramOptions options = AlfaDiagramManager.GetUserDiagramOptions(modSrc);
                    diagram.SetDefaultValues(options);

                    // The nodes come from the project's as-is applications, filtered by the
                    // "Application" class id through RemoveIfClass. They are placed starting at
                    // point (5, 5).
                    AlfaRefArray asIsApps = ArchitecturePlanManager.GetAsIsApplications(Cntx, prjRef);
                    int appCID = Cntx.GetClassId("Application");
                    asIsApps.RemoveIfClass(appCID, false);
                    diagram.AddNodes(asIsApps, new AlfaDPoint(5, 5), false);

                    diagram.Modified = true;
                    modSrc.DiagramManager.SaveRuntimeDiagram(diagram, modSrc);
                    // The reference is captured before Dispose because the relation and the
                    // navigation below still need it after the diagram object is released.
                    AlfaReference diagRef = diagram.Reference;
                    diagram.Dispose();

                    Cntx.AddRelation(diagRef, "MASTEROBJECT", prjRef);
                    // Setting NextOperation and Reference makes the client navigate to the newly
                    // saved diagram.
                    anInfo.NextOperation = ButtonOperation.Navigate;
                    anInfo.Reference = diagRef;
                }
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

        ///////////////////////////////////////////////////////////////////////
        //  Private methods
        ///////////////////////////////////////////////////////////////////////
        private void CreateMapAxises(AlfaReference aMapRef, AlfaReference aSolRef)
        {
            AlfaRefArray elems = ProjectManager.GetArchitectureElements(Cntx, aSolRef);
            int cidBP = Cntx.GetClassId("BusinessProcess");
            int cidDM = Cntx.GetClassId("Domain");
            int cidOU = Cntx.GetClassId("OrgaUnit");
            int cidMP = Cntx.GetClassId("MarketProduct");
            for (int i = 0; i < elems.Count; i++)
            {
                if (elems[i].ClassId == cidBP)
                {
                    Cntx.AddRelation(aMapRef, "XObjects1", elems[i]);
                    Cntx.AddRelation(aMapRef, "XObjects1Refs", elems[i]);
                }
                if (elems[i].ClassId == cidDM)
                {
                    Cntx.AddRelation(aMapRef, "XObjects2", elems[i]);
                    Cntx.AddRelation(aMapRef, "XObjects2Refs", elems[i]);
                }
                if (elems[i].ClassId == cidOU)
                {
                    Cntx.AddRelation(aMapRef, "YObjects1", elems[i]);
                    Cntx.AddRelation(aMapRef, "YObjects1Refs", elems[i]);
                }
                if (elems[i].ClassId == cidMP)
                {
                    Cntx.AddRelation(aMapRef, "YObjects2", elems[i]);
                    Cntx.AddRelation(aMapRef, "YObjects2Refs", elems[i]);
                }
            }
        }

        /// <summary>
        /// Removes from a copied diagram every node whose object is not among the project's as-is
        /// applications or peripherals. It also removes every link whose object is a
        /// SolutionInformationFlow. Objects with an empty reference are kept, and so are links of
        /// other classes.
        /// </summary>
        private void AlignDiagramObjects(AlfaDiagram aDiagram, AlfaReference aPrjRef)
        {
            AlfaRefArray asIsApps = ArchitecturePlanManager.GetAsIsApplications(Cntx, aPrjRef);
            RefHashArray allRefs = new RefHashArray(asIsApps);
            asIsApps = ArchitecturePlanManager.GetAsIsPeripherals(Cntx, aPrjRef);
            allRefs.Adjoin(asIsApps);
            int isiCID = Cntx.GetClassId("SolutionInformationFlow");
            // Deletions are collected first and applied after the loop, so the Objects collection
            // is not changed while foreach is enumerating it.
            AlfaDiagramObjectArray deleteList = new AlfaDiagramObjectArray();
            foreach (AlfaDiagramObject obj in aDiagram.Objects)
            {
                if (!obj.ObjRef.IsEmpty)
                {
                    if (obj.IsLink)
                    {
                        if (obj.ObjRef.ClassId == isiCID)
                        {
                            deleteList.Add(obj);
                        }
                    }
                    else if (!allRefs.Contains(obj.ObjRef))
                    {
                        deleteList.Add(obj);
                    }
                }
            }
            aDiagram.DeleteItems(deleteList);
        }
    }
}
