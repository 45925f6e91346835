/*
 * Builds a report of the differences between a solution's business processes and the processes of
 * the model named by its Base reference. Both sets are loaded with raw SQL, and each solution row
 * is then compared with the master row it points to through BASE. Deleted and new processes get
 * colored rows. A changed name, level ID or parent each adds a line to the row's Changes text, and
 * unchanged processes produce no row.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SLNPRMD_ChangesReport : AlfaExecutable
    {
        public SLNPRMD_ChangesReport()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                CreateReport_801(anObject);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// The result replaces the data set of anObj, which must be a PageableDataSetBasedPO.
        /// </summary>
        private void CreateReport_801(AlfaPresentationDataSet anObj)
        {
            AlfaReference refSolution = anObj.BaseReference;
            // The solution's Base names the master model whose processes are compared against.
            AlfaReference refBase = Cntx.GetRefValue(anObj.BaseReference, "Base");
            // Single quotes in the reference string are doubled so it stays inside the quoted SQL
            // literal. Rows come ordered by LEVELIDNUM, which sets the order of the report.
            string sql = string.Format("SELECT REFSTR,LEVELID,NAME,BELONGSTO,BASE,DELETED FROM SOLUTIONBUSINESSPROCESS WHERE SOLUTION = '{0}' ORDER BY LEVELIDNUM", Convert.ToString(refSolution).Replace("'", "''"));
            AlfaDataSet solutionDs = Cntx.ModelSource.GetDataSetSql(sql);
            // Each row's reference is taken from REFSTR, and then that column is dropped.
            solutionDs.SetRowReferenceFromColumn("REFSTR");
            solutionDs.RemoveColumn("REFSTR");

            sql = string.Format("SELECT REFSTR,LEVELID,NAME,BELONGSTO,BASEID FROM BUSINESSPROCESS WHERE MODEL = '{0}' ORDER BY LEVELIDNUM", Convert.ToString(refBase).Replace("'", "''"));
            AlfaDataSet masterDs = Cntx.ModelSource.GetDataSetSql(sql);
            masterDs.SetRowReferenceFromColumn("REFSTR");
            masterDs.RemoveColumn("REFSTR");

            // One table maps the references of both sets to row indexes. Solution references give
            // solution rows and master references give master rows, so each lookup below must be
            // read against the data set its key belongs to.
            Hashtable masterKeys = new Hashtable();
            for (int i = 0; i < solutionDs.Count; i++)
            {
                masterKeys[solutionDs[i].Reference] = i;
            }
            for (int i = 0; i < masterDs.Count; i++)
            {
                masterKeys[masterDs[i].Reference] = i;
            }

            //Vytvor pomocny dataset pre report
            AlfaDataSet changeDs = Cntx.CreateDataSet();
            changeDs.AddColumn("Process", AlfaValueType.String, false);
            changeDs.AddColumn("Changes", AlfaValueType.Url, false);
            changeDs.Info = new AlfaDataSetInfo();
            changeDs.Info.CreateColInfo(SolTr.Translate("Solution Business Process"), changeDs.GetColIndex("Process"));
            changeDs.Info.CreateColInfo(SolTr.Translate("Changes"), changeDs.GetColIndex("Changes"));

            Hashtable processedKeys = new Hashtable();
            for (int solutionRow = 0; solutionRow < solutionDs.Count; solutionRow++)
            {
                // Combines LEVELID and NAME with a space into the label used in the messages and
                // in the Process column.
                string basePath = solutionDs.GetCombinedString(solutionRow, "LEVELID,NAME", " ", true);
                // A deleted process is reported as such, and no further comparison is made for it.
                if (solutionDs.GetBool(solutionRow, "DELETED"))
                {
                    //zmazany process/activity
                    string delMessage = SolTr.Translate("Deleted Business Process");
                    changeDs.AddEmptyRow();
                    changeDs.PutValue(changeDs.Count - 1, "Process", basePath);
                    changeDs.PutValue(changeDs.Count - 1, "Changes", delMessage);
                    // Deleted rows get White and Red as their row colors; new rows below get Black
                    // and LightGreen.
                    changeDs[changeDs.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.White, Color.Red);
                    continue;
                }
                AlfaReference baseRef = solutionDs.GetReference(solutionRow, "BASE");
                processedKeys[baseRef] = baseRef;
                // BASE points at a master process; if there is no master row for it, the process
                // is new in the solution.
                object masterRow = masterKeys[baseRef];
                if (masterRow == null)
                {
                    //novy proces/aktivita
                    string newMessage = SolTr.Translate("New Business Process");
                    changeDs.AddEmptyRow();
                    changeDs.PutValue(changeDs.Count - 1, "Process", basePath);
                    changeDs.PutValue(changeDs.Count - 1, "Changes", newMessage);
                    changeDs[changeDs.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGreen);
                    continue;
                }
                int masterProcessRow = (int)masterRow;
                AlfaStrArray aChanges = new AlfaStrArray();
                string masterPath = masterDs.GetCombinedString(masterProcessRow, "LEVELID,NAME", " ", true);
                // A change to either LEVELID or NAME shows up as a mismatch between the two
                // labels.
                if (!masterPath.Equals(basePath))
                {
                    //zmena mena/levelid
                    string changeName = string.Format(SolTr.Translate("The Name/Level ID of the business process has been changed from {0} to {1}."), masterPath, basePath);
                    aChanges.Add(changeName);
                }
                AlfaReference masterBelongsTo = masterDs.GetReference(masterProcessRow, "BELONGSTO");
                string masterBelongStr = "";
                AlfaReference belongsTo = AlfaReference.Empty;
                string belongStr = "";
                // The master parent is resolved within the master set. An unknown parent leaves
                // masterBelongStr empty.
                if (!AlfaReference.IsNullOrEmpty(masterBelongsTo))
                {
                    object aObjBelongTo = masterKeys[masterBelongsTo];
                    if (aObjBelongTo != null)
                    {
                        int belongRow = (int)aObjBelongTo;
                        masterBelongStr = masterDs.GetCombinedString(belongRow, "LEVELID,NAME", " ", true);
                    }
                }
                AlfaReference parentReference = solutionDs.GetReference(solutionRow, "BELONGSTO");
                if (!AlfaReference.IsNullOrEmpty(parentReference))
                {
                    // The solution parent is a solution reference, so its index is read in
                    // solutionDs. It is compared through that parent's BASE, which keeps both
                    // sides in master terms.
                    object obj = masterKeys[parentReference];
                    if (obj != null)
                    {
                        int parentProcessRow = (int)obj;
                        belongsTo = solutionDs.GetReference(parentProcessRow, "BASE");
                        belongStr = solutionDs.GetCombinedString(parentProcessRow, "LEVELID,NAME", " ", true);
                    }
                }
                // Example: an empty master parent with a solution parent mapped to P gives the
                // new-parent message. If both are set but differ, the changed-parent message is
                // used, with the old and new labels.
                if (!masterBelongsTo.Equals(belongsTo))
                {
                    //zmena rodica
                    if (AlfaReference.IsNullOrEmpty(masterBelongsTo) && !AlfaReference.IsNullOrEmpty(belongsTo))
                    {
                        //pridane rodica
                        string changeParentAdded = string.Format(SolTr.Translate("The business process {0} has a new parent business process {1}."), basePath, belongStr);
                        aChanges.Add(changeParentAdded);
                    }
                    else if (!AlfaReference.IsNullOrEmpty(masterBelongsTo) && AlfaReference.IsNullOrEmpty(belongsTo))
                    {
                        //odobratie rodica
                        string changeParentRemoved = string.Format(SolTr.Translate("The business process {0} has been removed from the parent business process {1}."), basePath, masterBelongStr);
                        aChanges.Add(changeParentRemoved);
                    }
                    else
                    {
                        //zmena rodica
                        string changeParent = string.Format(SolTr.Translate("The parent business process {1} has been changed to {2} for the business process {0}."), basePath, masterBelongStr, belongStr);
                        aChanges.Add(changeParent);
                    }
                }
                // A row is written only when at least one change was found, with the messages
                // joined by CRLF line breaks.
                if (aChanges.Count > 0)
                {
                    //Zapis zmien
                    changeDs.AddEmptyRow();
                    changeDs.PutValue(changeDs.Count - 1, "Process", basePath);
                    changeDs.PutValue(changeDs.Count - 1, "Changes", aChanges.ToString("\r\n"));
                }
            }
            ((PageableDataSetBasedPO)anObj).DataSet = changeDs;
        }
    }
}
