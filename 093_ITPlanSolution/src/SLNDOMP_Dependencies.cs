/*
 * Shows the deleted solution domains of a project as a tree. Each deleted domain that has a base
 * domain is struck through in red, lists its successor domains (its Targets) as child rows, and
 * shows a colored reassignment percentage. Child rows keep their parent deleted domain in Tag, and
 * OnAddInstance and OnDetachInstance rely on it to add or remove the Targets relation on the right
 * parent. OnGetSelector limits the choice of new successors to domains of the project that are not
 * deleted.
 */
using ITPlanSolution;
using System;
using AlfaCore;
using QuanoLix;
using System.Drawing;

namespace ITPlanSolution {
    [AlfaClass("PresentationObjectHandler")]
    public class SLNDOMP_Dependencies : ObjectRelationDataSet {
    #region Public Methods
        public SLNDOMP_Dependencies() {}

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(PrideRen.AlfaPresentationDataSet anObject) { try {
            // The managers and the definition are set up once, on the first load.
            if (manager == null) {
                manager = new DomainPlanManager(Cntx);
                invManager = new DomainManager(Cntx);
                ReadDefinition(anObject);
            }            
            
            // The same column list serves the deleted domains and their successors, so both kinds
            // of row share one layout.
            AlfaStrArray arraySols = new AlfaStrArray("LevelIDNum,LevelID,Name,BaseDomain,Deleted,Targets,Stereotype", ',');
            AlfaSql sql = new AlfaSql("SolutionDomain", arraySols.ToCommaString(), "LevelIDNum");
            sql.Where = "(AND Project CONTAINS " + anObject.BaseReference.ToSqlString() + " Deleted = 1)";
            AlfaDataSet solDS = Cntx.GetDataSet(sql);
            // LevelID and Name are merged into the Name column, and LevelIDNum is dropped once the
            // query has returned.
            solDS.JoinColumns("LevelID,Name","Name");
            solDS.RemoveColumns("LevelIDNum");
            solDS.IsTree = true;
            // Successor and Reassigned are filled below, not by the query.
            solDS.AddColumn("Successor", AlfaValueType.Reference, false);
            solDS.AddColumn("Reassigned", AlfaValueType.Reference, false);

            solDS.Info = new AlfaDataSetInfo();
            solDS.Info.CreateColInfo(SolTr.Translate("Deleted Domain"), solDS.GetColIndex("Name")).IsTreeColumn = true;
            solDS.Info.CreateColInfo(SolTr.Translate("Stereotype"), solDS.GetColIndex("Stereotype")).IsTreeColumn = false;
            solDS.Info.CreateColInfo(SolTr.Translate("Successors"), solDS.GetColIndex("Successor")).IsTreeColumn = false;
            solDS.Info.CreateColInfo(SolTr.Translate("Reassigned"), solDS.GetColIndex("Reassigned")).IsTreeColumn = false;

            System.Drawing.Color colorRed = DSStyle.RedColor;
            TextAttributes attrib = Cntx.ModelSource.GuiScheme.AppFont;
            Font font = solDS.GetFont(attrib.Name, attrib.Size, FontStyle.Strikeout);
        
            for (int i = 0; i < solDS.Count; i++) {
                AlfaReference soldomRef = solDS[i].Reference;
                AlfaReference backRef = solDS.GetReference(i, "BaseDomain");
                // Deleted domains without a BaseDomain get no styling, no successor rows and no
                // percentage.
                if (!backRef.IsEmpty) {
                    solDS[i].RowInfo = new AlfaDataSetRowInfo(font);
                    solDS[i].RowInfo.FgColor = System.Drawing.Color.Red;
                    solDS[i].Category = "Successors";
                    AlfaRefArray targets = solDS.GetRefArray(i, "Targets");

                    if (targets.Count > 0) {
                        // Loads the target domains by reference with the same columns, to become
                        // child rows of the deleted domain.
                        AlfaSelectSql sel = new AlfaSelectSql("SolutionDomain", targets, arraySols.ToCommaString(), "LevelIDNum");
                        AlfaDataSet tarDS = Cntx.GetDataSet(sel);
                        tarDS.JoinColumns("LevelID,Name", "Name");
                        tarDS.RemoveColumn("LevelIDNum");
                        tarDS.AddColumn("Successor", AlfaValueType.Reference, false);
                        tarDS.AddColumn("Reassigned", AlfaValueType.Reference, false);
    
                        solDS[i].AddRows(tarDS.Rows);
                        // Each child row moves its label into Successor and blanks Name, so the
                        // tree column shows only deleted domains. Its Tag points to the parent
                        // deleted domain.
                        for ( int j=0; j<tarDS.Count; j++) {
                            tarDS[j].Tag = solDS[i].Reference;
                            tarDS.SetValue(j, "Successor", tarDS.GetValue(j, "Name"));
                            tarDS.SetValue(j, "Name", "");
                        }
                    }
                    string strStereotype = solDS.GetString(i, "Stereotype");

                    // The manager computes the percentage from the project, the deleted domain,
                    // its base domain and its stereotype.
                    int nReassign = manager.GetReassignStatistic(invManager, anObject.BaseReference, soldomRef, backRef, strStereotype);
                    solDS[i].Values[solDS.GetColIndex("Reassigned")].Set(nReassign.ToString()+"%");
                    AlfaDataSetCellInfo cellInfo = solDS[i].CreateCellInfo(solDS.GetColIndex("Reassigned"),true);
                    cellInfo.Font = solDS.GetFont("Tahoma",8,FontStyle.Regular);
                    cellInfo.FgColor = System.Drawing.Color.Black;
                    Color resultColor = colorRed;
                    // Values of 66 and above are green, 33 to 65 yellow and below 33 red; for
                    // example, 50% is yellow.
                    if (nReassign >= 66) {
                        resultColor = DSStyle.GreenColor;    
                    }
                    else if (nReassign >= 33) {
                        resultColor = DSStyle.YellowColor;
                    }
                    cellInfo.BgColor = resultColor;
                }
            }
            ((PrideRen.PageableDataSetBasedPO)anObject).DataSet = solDS;
        } catch (Exception ex) { ((PrideRen.AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error); } }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo) { try {
            AlfaDataSet ds = ((PrideRen.PageableDataSetBasedPO)(PrideRen.AlfaPresentationDataSet)anObject).DataSet;
            // Only the first selected row is checked, and with no selection nothing is added.
            AlfaIntArray selIDx = ds.SelectedIndexes;
            if (selIDx.Count == 0) {
                return;
            }
            AlfaDataSetRow selRow = ds[selIDx[0]];
            if (selRow == null) {
                return;
            }
            string strSelectedStereotype = selRow.GetString(ds.GetColIndex("Stereotype"), true);
            string strStereotype = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
            // A successor must have the same stereotype as the selected row, so a deleted domain
            // of one stereotype cannot gain a successor of another.
            if (!strSelectedStereotype.Equals(strStereotype)) {
                throw new AlfaSolutionException(String.Format(SolTr.Translate("Only {0} can be added as a successor."), strSelectedStereotype));
            }
            AlfaRefArray selRef = ds.Selection;
            // When a successor child row is selected, the new successor goes to its parent deleted
            // domain; otherwise it goes to the first selected domain itself.
            if (selRow.Tag is AlfaReference) {
                Cntx.AddRelation((AlfaReference)selRow.Tag, "Targets", anInfo.Reference);
            }
            else if (selRef.Count > 0) {
                Cntx.AddRelation(selRef[0], "Targets", anInfo.Reference);
            }
        } catch (Exception ex) { anObject.ErrorState.Set(ex, AppError.Error); } }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo) { try {
            AlfaDataSet ds = ((PrideRen.PageableDataSetBasedPO)(PrideRen.AlfaPresentationDataSet)anObject).DataSet;
            AlfaDataSetRow row = ds.Rows.FindRowByReference(anInfo.Reference);
            if (row == null) {
                return;
            }
            // Only child rows carry a parent reference in Tag, so detaching a deleted domain row
            // itself is refused.
            if (!(row.Tag is AlfaReference)) {
                throw new AlfaSolutionException(SolTr.Translate("Only the successors of deleted domains need to be detached."));
            }
            AlfaReference solDom = (AlfaReference)row.Tag;
            // Removes the Targets link first, then the operations the manager holds for this
            // project, deleted domain and successor.
            Cntx.RemoveRelation(solDom, "Targets", anInfo.Reference);
            manager.DeleteOperations(anObject.BaseReference, solDom, anInfo.Reference);
        } catch (Exception ex) { anObject.ErrorState.Set(ex, AppError.Error); } }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo) { try {
            AlfaDataSet ds = ((PrideRen.PageableDataSetBasedPO)(PrideRen.AlfaPresentationDataSet)anObject).DataSet;
            if (ds == null) {
                return;
            }
            // The selector restriction applies only to references that are rows of the current
            // tree.
            if (ds.Rows.FindRowByReference(anInfo.Reference) == null) {
                return;
            }
            // Choices are limited to domains of the project whose Deleted flag is 0 or empty.
            string strWhere = "(AND Project CONTAINS " + anObject.BaseReference.ToSqlString() + 
                " (OR Deleted = 0 Deleted IS NULL))";
            anInfo.SelectorInfo.AddClassSql("SolutionDomain", strWhere);    
        } catch (Exception ex) { anObject.ErrorState.Set(ex, AppError.Error); } }
    #endregion

    #region Protected Members
        protected DomainPlanManager manager;
        protected DomainManager invManager;
        protected bool bFreezed;
    #endregion
    }
}
