/*
 * Drives a drag-and-drop matrix that assigns objects of a solution domain's base domain to its
 * target domains for one use case. Row 0 holds the headers: the solution domain in the base
 * column, then one column per target. Each further row is one object, and outside FunctionalModule
 * column 0 shows its category. An object without an operation sits in the base column, and an
 * object with a SolutionDomainOperation sits under that operation's target. OnGetData must run
 * first, because the action and drag handlers use the operDS, objDS, useCaseStr and domain fields
 * it fills.
 */
using ITPlanSolution;
using System;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution {
    [AlfaClass("PresentationObjectHandler")]
    public class SLNDOMP_AssignObjects : AlfaExecutable {
    #region Public Methods
        public SLNDOMP_AssignObjects() {}

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(PrideRen.AlfaMatrix anObject) { try {
            // The managers, domain, project, targets, stereotype and header dataset are read only
            // while solManager is null; later loads reuse these values.
            if (solManager == null) {
                solManager = new DomainPlanManager(Cntx);
                invManager = new DomainManager(Cntx);
                solDomain = anObject.BaseReference;
                solPrj = Cntx.GetRefValue(solDomain, "Project");
                invDomain = Cntx.GetRefValue(solDomain, "BaseDomain");
                targets = Cntx.GetRefArrayValue(solDomain, "Targets");
                
                string strStereotype = Cntx.GetStrValue(solDomain, "Stereotype");
                stereotype = invManager.Stereotypes.Find(strStereotype, true);
                // Returning here clears solManager, so the next load repeats the lookup.
                if (stereotype == null) {
                    solManager = null;
                    anObject.CaptionBarString = SolTr.Translate("The domain stereotype does not exist.");
                    anObject.CaptionBarType = PrideRen.CaptionBarType.Error;
                    return;
                }
                
                // Gets all solution domains of the project with the same stereotype; their rows
                // supply the header images for the base domain and the targets.
                AlfaSql sql = new AlfaSql("SolutionDomain", "LevelID,Name", "LevelIDNum");
                sql.Where = "(AND Project CONTAINS " + solPrj.ToSqlString() + " Stereotype = '" + stereotype.Name + "')";
                solDomDS = Cntx.GetDataSet(sql);
            }
            // Cleared on every load so that an early return below leaves no object list from a
            // previous use case.
            objDS = null;
            string useCaseName = Cntx.GetStrValue(anObject.ContextReference, "UseCase");
            // Without a UseCase on the context object the matrix stays empty.
            if (useCaseName == "") { return; }

            useCase = solManager.GetUseCase(useCaseName);
            if (useCase == DomainPlanManager.UseCaseTypes.Unknown) { return; }
            useCaseStr = solManager.GetUseCaseStr(useCaseName);
            
            bool bCustom = useCase == DomainPlanManager.UseCaseTypes.CustomReferences;
            
            // Gets the operations of this project that start from this solution domain for the
            // current use case; each one links an Object to a Target with a Category.
            AlfaSql operSql = new AlfaSql("SolutionDomainOperation", "Object,Target,Category", "");
            operSql.Where =  "(AND Project CONTAINS " + solPrj.ToSqlString() + 
                            " Source CONTAINS " + solDomain.ToSqlString() + 
                            " UseCase = '" + useCaseStr + "')";
            operDS = Cntx.GetDataSet(operSql);
            
            AlfaClass classObj = null;
            AlfaProperty property = null;
            if (!bCustom) {
                // Both policy use cases list ITPolicy objects, and every other non-custom use case
                // uses the class whose name equals the use case string.
                if (useCase == DomainPlanManager.UseCaseTypes.AffectingPolicies
                    || useCase == DomainPlanManager.UseCaseTypes.ImplementedPolicies) {
                    classObj = Cntx.FindClassByName("ITPolicy");
                }
                else {
                    classObj = Cntx.FindClassByName(useCaseStr);
                }
                if (classObj == null) {
                    return;
                }
            }
            else {
                // A custom use case string has the form CustomReferences_Class or
                // CustomReferences_Class,Property. For example, CustomReferences_Server,Owner
                // gives class Server and property Owner, while a missing property part leaves
                // property null.
                AlfaStrArray classParts = new AlfaStrArray(useCaseStr.Replace("CustomReferences_", ""), ",");
                classObj = Cntx.ModelSource.FindClassByName(classParts[0]);
                if (classObj == null) {
                    return;
                }
                if (classParts.Count > 1) {
                    property = classObj.GlobalProperties.Find(classParts[1]);
                }
            }
            objDS = invManager.GetDomainObjectsDataSet(invDomain, useCaseStr, 
                stereotype.GetBoolProperty("AllowAssociatedObjects"), solDomain, property);
            if ( objDS == null) {
                return;
            }
            if ( objDS.GetColIndex("Domain.Name") != -1) {
                objDS.RemoveColumn("Domain.Name");
            }
            // iStartCol is the base column: 0 for FunctionalModule, which has no category column,
            // and 1 otherwise.
            iStartCol = 0;
            if (useCase != DomainPlanManager.UseCaseTypes.FunctionalModule) {    
                iStartCol = 1;
            }
            
            // For example, 3 targets and 5 objects outside FunctionalModule give 5 columns
            // (category, base, three targets) and 6 rows, with the first 2 columns fixed.
            int cols = targets.Count + 1 + iStartCol;
            int rows = objDS.Count + 1;
            anObject.MatrixSize = new System.Drawing.Size(cols, rows);
            anObject.FixedColCount = 1 + iStartCol;
            System.Drawing.Color baseColor = System.Drawing.Color.FromArgb(183, 0, 4);
            System.Drawing.Color assColor = System.Drawing.Color.LightYellow;
            
            // Base
            AlfaDataSetRow row = solDomDS.Rows.FindRowByReference(solDomain);
            if ( row == null) {
                return;
            }
            PrideRen.AlfaMatrixItem item = anObject.CreateItem(0, iStartCol, row.GetImage(" "));
            AlfaPresentationItemDef def = anObject.GetItemDef(solDomain);
            
            item.Reference = solDomain;
            item.Picture = def.Picture;
            item.BColor = def.BColor;
            item.FColor = baseColor;    
            anObject.SetColColor(iStartCol, assColor);        
            
            // Targets
            for (int i = 0; i < targets.Count; i++) {
                // A target missing from solDomDS leaves its header cell empty, but the next target
                // still gets column i + 1 + iStartCol.
                row = solDomDS.Rows.FindRowByReference(targets[i]);
                if (row == null) {
                    continue;
                }
                PrideRen.AlfaMatrixItem citem = anObject.CreateItem(0, i + 1 + iStartCol, row.GetImage(" "));
                citem.Reference = targets[i];
                citem.Picture = def.Picture;
                citem.BColor = def.BColor;
                citem.Category = "Assign";
            }
            string sCat = "";
            // Objects
            for (int i = 0; i < objDS.Count; i++) { 
                AlfaReference objRef = objDS[i].Reference;
                sCat = "";
                // Only the first operation found for the object is used to place it.
                AlfaDataSetRow operRow = operDS.FindRowByValue("Object", objRef);
                if ( operRow == null) {
                    AlfaRefImage image = objDS.GetRefImage(i, " ");
                    if (image != null && String.IsNullOrEmpty(image.Image)) {
                        image.Image = ((object)image.Reference).ToString();
                    }
                    PrideRen.AlfaMatrixItem oitem = anObject.CreateItem(i + 1, iStartCol, image);
                    oitem.CanDrag = true;
                    oitem.FColor = baseColor;
                    // sCat holds the object's own category here and the operation's category in
                    // the assigned case; it feeds the column 0 cell below.
                    sCat = objDS[i].Category;    
                }
                else {
                    AlfaReference target = operRow.GetReference(operDS.GetColIndex("Target"));
                    int j = targets.IndexOf(target);  
                    // An operation whose target is not among the cached targets leaves the object
                    // out of the matrix, and sCat stays empty.
                    if (j > -1) {
                        AlfaRefImage image = objDS.GetRefImage(i, " ");
                        if (image != null && String.IsNullOrEmpty(image.Image)) {
                            image.Image = ((object)image.Reference).ToString();
                        }
                        PrideRen.AlfaMatrixItem citem = anObject.CreateItem(i + 1, j + 1 + iStartCol, image);        
                        citem.Reference = objRef;
                        citem.CanDrag = true;
                        citem.Category = "Delete,Category";
                        sCat = operRow.GetString(operDS.GetColIndex("Category"), true);
                    }
                }
                
                // The category cell is created only when the object row itself has a category,
                // even if the operation has one.
                if (objDS[i].Category != "") {
                    PrideRen.AlfaMatrixItem citem = anObject.CreateItem(i + 1, 0, sCat);
                    citem.Category = sCat;
                    citem.CanDrag = false;
                }
            }
        } catch (Exception ex) { ((PrideRen.AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error); } }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo) { try {
            string sName = anInfo.Name;
            // anInfo.Reference is the target domain for AssignAll and the object for Delete and
            // ChangeCategory; the matching operation is looked up in operDS from the last load.
            switch (sName) {
                case "AssignAll":
                    solManager.CreateOperations(solPrj, solDomain, anInfo.Reference, objDS.Rows, true, useCaseStr);
                    break;
                case "Delete":
                    AlfaReference objRef = anInfo.Reference;
                    AlfaDataSetRow row = operDS.FindRowByValue("Object", objRef);
                    if (row == null) {
                        break;
                    }
                    Cntx.DeleteInstance(row.Reference);
                    break;
                case "ChangeCategory":
                    AlfaReference opRef = anInfo.Reference;
                    AlfaDataSetRow operRow = operDS.FindRowByValue("Object", opRef);
                    if (operRow == null) {
                        break;
                    }
                    Cntx.GetInstanceForUpdate(operRow.Reference);
                    // Primary becomes Associated, and any other value, including an empty one,
                    // becomes Primary.
                    if (Cntx.GetStrValue(operRow.Reference, "Category") == "Primary") {
                        Cntx.PutValue(operRow.Reference, "Category", "Associated");
                    }
                    else {
                        Cntx.PutValue(operRow.Reference, "Category", "Primary");
                    }
                    break;
            }
        } catch (Exception ex) { anObject.ErrorState.Set(ex, AppError.Error); } }
        
        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
        public virtual void OnMoveItem(
            PrideRen.AlfaMatrix anObject, 
            PrideRen.AlfaActionInfo anInfo) { 
            
            try {
                PrideRen.AlfaActionDropInfo aDropInfo = (PrideRen.AlfaActionDropInfo)anInfo.Argument;
                // Drops on the header row, or on the category column left of the base column, are
                // rejected with an error.
                if (aDropInfo.Row == 0 || aDropInfo.Column < iStartCol) {
                    throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));
                }
                // The dragged item is read at the source cell, and only items backed by an object
                // row are handled.
                PrideRen.AlfaMatrixItem item = anObject.GetItem(anInfo.Row, anInfo.Column, 0);
                if (item == null) {
                    return;
                }
                AlfaDataSetRow objRow = objDS.Rows.FindRowByReference(item.Reference);
                if (objRow == null) {
                    return;
                }
                AlfaDataSetRow operRow = operDS.FindRowByValue("Object", objRow.Reference);
                // Dropping on the base column unassigns the object by deleting its operation, if
                // it has one.
                if (aDropInfo.Column == iStartCol) {
                    if (operRow != null) {
                        Cntx.DeleteInstance(operRow.Reference);
                    }
                    return;
                }
                // The header item of the drop column supplies the target domain reference.
                item = anObject.GetItem(0, aDropInfo.Column, 0);
                AlfaReference target = item.Reference;
                // An object that is already assigned has its operation moved to the new target, so
                // no second operation is created.
                if (aDropInfo.Column > iStartCol && operRow != null) {
                    solManager.MoveOperation(operRow.Reference, target);
                    return;
                }
                string category = "";
                // For a new assignment the category comes from the column 0 cell of the drop row.
                // In FunctionalModule, or when that cell is empty, the category stays empty.
                if (useCase != DomainPlanManager.UseCaseTypes.FunctionalModule) {
                    item = anObject.GetItem(aDropInfo.Row, 0, 0);
                    if (item != null) {
                        category = item.Category;
                    }
                }
                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                rows.Add(objRow);
                objRow.Category = category;
                solManager.CreateOperations(solPrj, solDomain, target, rows, false, useCaseStr);
            } catch (Exception ex) { ((PrideRen.AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error); } }
    #endregion

    #region Protected Members
        /// <summary>
        /// Also serves as the first-load flag checked in OnGetData.
        /// </summary>
        protected DomainPlanManager solManager;
        protected DomainManager invManager;
        protected ArtifactStereotype stereotype;
        protected DomainPlanManager.UseCaseTypes useCase;
        protected AlfaReference solPrj = AlfaReference.Empty;
        protected AlfaReference solDomain = AlfaReference.Empty;
        protected AlfaReference invDomain = AlfaReference.Empty;
        protected string useCaseStr = DomainPlanManager.UseCaseTypes.Unknown.ToString();
        protected AlfaDataSet solDomDS;
        protected AlfaDataSet operDS;
        /// <summary>
        /// Target domains cached at the first load; their order fixes the target column positions.
        /// </summary>
        protected AlfaRefArray targets;
        protected AlfaDataSet objDS;
        protected int iStartCol;
    #endregion
    }
}
