/*
 * Edits BusinessSupport records for one application through a grid in which each row is a business
 * service and each column after the first stands for an operation and an aspect. OnEnterView takes
 * the source dataset and application reference from view globals and prepares an editable copy,
 * which OnGetEditDataSet hands to the view. On a confirmed exit, OnExitView groups the checked
 * aspects per business service and operation, and UpdateBusinessSupport deletes, creates or
 * rewires the matching record. The fields set in OnEnterView are used by every later method, so it
 * must succeed first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BS_Quick_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Grid supplied through the global BS_QuickEditor_DataSet; it is copied into ds and not
        /// changed here.
        /// </summary>
        private AlfaDataSet dsOriginal; 
        private AlfaDataSet ds;
        /// <summary>
        /// Class of the BusinessSupport records, giving the table name for the native SQL and the
        /// class for new instances.
        /// </summary>
        private AlfaClass bsClass;
        private AlfaReference appRef = AlfaReference.Empty;

        public BS_Quick_EditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                bsClass = Cntx.FindClassByName("BusinessSupport");

                dsOriginal = aView.Globals["BS_QuickEditor_DataSet"] as AlfaDataSet;
                if (dsOriginal == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The global variable 'BS_QuickEditor_DataSet' is undefined."));
                }

                appRef = (AlfaReference)aView.Globals["BS_QuickEditor_AppRef"];
                if (appRef == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The global variable 'BS_QuickEditor_AppRef' is undefined."));
                }

                // Edits go to this copy, so the dataset in the globals keeps the values it was
                // passed with.
                ds = Cntx.CreateDataSet();
                ds.CopyFrom(dsOriginal);
                AlfaDataSetColInfoArray endColInfos = ds.Info.GetEndColumns();
                // Starting at 1 leaves the subtype of the first end column as it is; with three
                // end columns, only indexes 1 and 2 are reset.
                for (int i = 1; i < endColInfos.Count; ++i)
                {
                    endColInfos[i].SubType = AlfaDataSetColSubType.None;
                }

                for (int row = 0; row < ds.Count; ++row)
                {
                    for (int col = 0; col < ds.Columns.Count; ++col)
                    {
                        AlfaDataSetCellInfo aCell = ds[row].GetCellInfo(col);
                        if (aCell != null)
                        {
                            // Cell-level subtypes are cleared the same way, and read-only cells
                            // are shaded WhiteSmoke to set them apart.
                            aCell.SubType = AlfaDataSetColSubType.None;
                            if (aCell.ReadOnly)
                            {
                                aCell.BgColor = Color.WhiteSmoke;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetEditDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            try
            {
                // Maps a key made of the business service and operation references joined by '_'
                // to the aspects checked for that pair.
                Hashtable newBS2AspectsTable = new Hashtable();
                //build the relations
                for (int row = 0; row < ds.Count; ++row)
                {
                    AlfaReference bsRef = ds[row].Reference;
                    // Column 0 is not part of the matrix; every other header holds an operation
                    // and an aspect reference separated by '_'.
                    for (int col = 1; col < ds.Columns.Count; ++col)
                    {
                        AlfaStrArray parts = new AlfaStrArray(ds.Columns[col], '_');
                        AlfaReference operationRef = new AlfaReference(parts[0]); ;
                        AlfaReference aspectRef = new AlfaReference(parts[1]);
                        String newBS2AspectsTableKey = bsRef + "_" + operationRef;
                        AlfaRefArray selAspectRefs = (AlfaRefArray)newBS2AspectsTable[newBS2AspectsTableKey];
                        // The list is created even when no cell of the pair is checked, so an
                        // unchecked pair reaches UpdateBusinessSupport with an empty list and its
                        // records are deleted.
                        if(selAspectRefs == null)
                        {
                            selAspectRefs = new AlfaRefArray();
                            newBS2AspectsTable[newBS2AspectsTableKey] = selAspectRefs;
                        }

                        if (ds[row].GetBool(col))
                        {
                            selAspectRefs.Add(aspectRef);
                        }
                    }
                }

                //handle the relations
                IDictionaryEnumerator enumerator = newBS2AspectsTable.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string bS2AspectRelationKey = (string)enumerator.Key;
                    AlfaRefArray selAspectRefs = (AlfaRefArray)enumerator.Value;

                    // The key is split on '_' and its first two parts taken, which gives back the
                    // pair only when neither reference string contains '_'.
                    AlfaStrArray bS2AspectRelationKeyArr = new AlfaStrArray(bS2AspectRelationKey, '_');
                    AlfaReference bsRef = new AlfaReference(bS2AspectRelationKeyArr[0]);
                    AlfaReference operationRef = new AlfaReference(bS2AspectRelationKeyArr[1]);
                    UpdateBusinessSupport(bsRef, operationRef, appRef, selAspectRefs);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// xRef is the business service, yRef the operation and anObjRef the application. The
        /// aspect list picks one of three outcomes: empty deletes the record, only the empty
        /// reference keeps a record without aspects, and anything else sets exactly those aspects.
        /// </summary>
        private void UpdateBusinessSupport(AlfaReference xRef, AlfaReference yRef, AlfaReference anObjRef, AlfaRefArray aspects)
        {
            bool bDone = false;
            String sql = "";

            //if empty -> remove the relations
            if (aspects.Count == 0)
            {                
                // Deletes every non-retired record of the cell straight in the class table,
                // outside any transaction.
                sql = "DELETE FROM {0} WHERE (XOBJECT = '{1}' AND YOBJECT = '{2}' AND OBJECT = '{3}' AND OBJECTSTATE <> N'{4}')";
                sql = string.Format(sql, bsClass.DBTableName, xRef, yRef, anObjRef, ObjectStateManager.GetRetiredStateName(Cntx));
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql, true);
                return;
            }

            AlfaReference bsRef = GetCellBusinessSupport(xRef, yRef, anObjRef);

            //if only empty item -> remove the aspect relations, or create the business support if not existing
            if (aspects.Count == 1 && aspects.Contains(AlfaReference.Empty))
            {
                if (!bsRef.IsEmpty)
                {
                    sql = string.Format("DELETE FROM RELATIONS WHERE FROMREF = '{0}' AND PROPERTY = N'Aspects'", bsRef);
                    Cntx.ModelSource.ExecuteNativeSqlDirect(sql, true);
                    return;
                }

                // bDone stays false if creation throws, so EndTransaction is called with false;
                // the same pattern guards the later transactions.
                Cntx.StartTransaction();
                bDone = false;
                try
                {
                    CreateNewBusinessSupport(xRef, yRef, this.appRef);
                    bDone = true;
                }
                finally
                {
                    Cntx.EndTransaction(bDone);
                }
                return;
            }

            // The empty marker is dropped before the remaining aspects become relations.
            aspects.Remove(AlfaReference.Empty);
            Cntx.StartTransaction();
            bDone = false;
            try
            {
                if (bsRef.IsEmpty)
                {
                    bsRef = CreateNewBusinessSupport(xRef, yRef, this.appRef).Reference;
                }
                bDone = true;
            }
            finally
            {
                Cntx.EndTransaction(bDone);
            }

            //delete all relations
            sql = string.Format("DELETE FROM RELATIONS WHERE FROMREF = '{0}' AND PROPERTY = N'Aspects'", bsRef);
            // Old Aspects relations are removed with direct SQL and the new set is added in its
            // own transaction, so the list replaces rather than extends the previous one.
            Cntx.ModelSource.ExecuteNativeSqlDirect(sql, true);


            Cntx.StartTransaction();
            bDone = false;
            try
            {
                Cntx.AddRelations(bsRef, "Aspects", aspects);
                bDone = true;
            }
            finally
            {
                Cntx.EndTransaction(bDone);
            }
        }

        private AlfaReference GetCellBusinessSupport(AlfaReference xRef, AlfaReference yRef, AlfaReference anObjRef)
        {
            String retiredStateName = ObjectStateManager.GetRetiredStateName(Cntx);
            // Retired records are ignored; when several remain, the descending order makes the one
            // with the greatest REFSTR win.
            String sql = string.Format("SELECT REFSTR FROM {0} WHERE XOBJECT = '{1}' AND YOBJECT = '{2}' AND OBJECT = '{3}' AND OBJECTSTATE <> N'{4}' ORDER BY REFSTR DESC", bsClass.DBTableName, xRef, yRef, anObjRef, retiredStateName);
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            if (ds.Count == 0)
            {
                return AlfaReference.Empty;
            }

            return new AlfaReference(ds.GetString(0, "REFSTR"));
        }

        private AlfaInstance CreateNewBusinessSupport(AlfaReference xRef, AlfaReference yRef, AlfaReference anObjRef)
        {
            DateTime StartDate = Cntx.GetDateTimeValue(anObjRef, "StartDate");
            DateTime EndDate = Cntx.GetDateTimeValue(anObjRef, "EndDate");
            // If either application date is unset, both fall back to today and five years later,
            // even when the other date is set.
            if (StartDate == DateTime.MinValue || EndDate == DateTime.MinValue)
            {
                StartDate = DateTime.Today;
                EndDate = DateTime.Today.AddYears(5);
            }
            Cntx.GetStrValue(anObjRef, "ObjectState", false);

            // The new record links application, business service and operation; the caller's
            // transaction brackets its creation.
            AlfaInstance newBS = Cntx.CreateInstance(bsClass.Name);
            newBS.PutValue("Object", anObjRef);
            newBS.PutValue("XObject", xRef);
            newBS.PutValue("YObject", yRef);
            newBS.PutValue("StartDate", StartDate);
            newBS.PutValue("EndDate", EndDate);            

            return newBS;            
        }     
    }
}
