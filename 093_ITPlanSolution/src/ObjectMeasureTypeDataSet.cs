/*
 * Lists the measure types linked to the base object through VMMeasureTypeArch records, and manages
 * those links. OnGetData joins measure types with this object's link records and keeps each link's
 * reference as a hidden column. OnAddInstance creates missing links and OnDetachInstance deletes
 * them. The navigate and edit handlers read that hidden column from the dataset OnGetData stored,
 * and swap a row's reference for its link reference so the action opens the link record.
 */
using System;
using AlfaCore;
using PrideRen;
using MibeNor;
using QuanoLix;

namespace ITPlanSolution
{
    /// <summary>
    /// Handles the dataset of measure types assigned to an object
    /// </summary>        
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectMeasureTypeDataSet : ObjectRelationDataSet
    {
        public ObjectMeasureTypeDataSet() : base()
        {
        }        

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            // Only forwards to the base class initialization.
            base.OnInitObject(anObject);  
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            string objCName = Cntx.GetClassName(anObject.BaseReference);
            try
            {
                ReadDefinition(anObject);

                // Get shown properties of a class
                string vmMeasureTypeShowPropString = vx.GetClassShowProps("VMMeasureType");
                string vmMeasureTypeSortPropString = vx.GetClassSortProps("VMMeasureType");

                // Add the shown properties of VMMeasureType into the dataset
                AlfaStrArray vmMeasureTypeShowPropArraySql = new AlfaStrArray(vmMeasureTypeShowPropString, ',');
                // Both property lists are qualified with VMMeasureType because the join brings in
                // VMMeasureTypeArch columns as well.
                vmMeasureTypeShowPropArraySql.AddPrefix("VMMeasureType.");
                AlfaStrArray vmMeasureTypeSortPropArraySql = new AlfaStrArray(vmMeasureTypeSortPropString, ',');
                vmMeasureTypeSortPropArraySql.AddPrefix("VMMeasureType.");

                // Add the shown properties of VMMeasureTypeArch into the dataset
                AlfaStrArray vmMeasureTypeArchShowPropArray = new AlfaStrArray(vx.GetClassShowProps("VMMeasureTypeArch"), ',');
                // The link's REFSTR is added to the selected link columns so that each row carries
                // its own link reference.
                vmMeasureTypeArchShowPropArray.Add("REFSTR");
                vmMeasureTypeArchShowPropArray.AddPrefix("VMMeasureTypeArch.");
                vmMeasureTypeShowPropArraySql.AddRange(vmMeasureTypeArchShowPropArray);

                // Prepare query and the where clause
                // (B) Search for VMMeasureType that have the Archs of which the Object property = retrieved RefStr
                AlfaSql sqlB = new AlfaSql("VMMeasureType", vmMeasureTypeShowPropArraySql.ToCommaString(), vmMeasureTypeSortPropArraySql.ToCommaString());
                // The inner join gives one row per link record, so a measure type linked to the
                // object twice appears twice.
                sqlB.Join = "INNERJOIN VMMeasureTypeArch ON " +
                    "VMMeasureTypeArch.MeasureType = VMMeasureType.REFSTR";

                // ToSqlString formats the base reference for the CONTAINS condition.
                sqlB.Where = "VMMeasureTypeArch.Object CONTAINS " + anObject.BaseReference.ToSqlString();
                // AutoDSInfo makes the query build the column info that the removal below reads
                // from.
                sqlB.AutoDSInfo = true;

                // Execute query
                AlfaDataSet allDS = Cntx.GetDataSet(sqlB);
                // The shorter column name is the one the navigate and edit handlers look up.
                allDS.RenameColumn("VMMeasureTypeArch.REFSTR", "VMMeasureTypeArch");

                // Remove the arch references from ds
                AlfaDataSetColInfo dsInfo = allDS.Info.GetColInfo(allDS.GetColIndex("VMMeasureTypeArch"));
                // Removing only the column info hides the link column in the grid while its values
                // stay in the rows.
                if (dsInfo != null)
                    allDS.Info.RemoveColInfo(dsInfo);

                ((PageableDataSetBasedPO)anObject).DataSet = allDS;
            }
            catch (Exception ex)
            {
                // Errors in this class mostly record only the message text; OnBeforeNavigate
                // stores the exception itself.
                anObject.ErrorState.SetError(ex.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                //assign affected architecture
                AssignAffectedArchitecture(anObject.BaseReference, anInfo.RefBlock);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.SetError(ex.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Create DeleteSql query
                AlfaDeleteSql sql = new AlfaDeleteSql("VMMeasureTypeArch");
                // Only link records that match both the base object and the detached measure type
                // are deleted; the condition is written in prefix form, with AND before its two
                // operands.
                sql.Where = "( AND Object CONTAINS " +anObject.BaseReference.ToSqlString() + " MeasureType CONTAINS " + anInfo.Reference.ToSqlString() + ")";

                // Execute query
                Cntx.ModelSource.ExecuteCommandSql(sql);

            }
            catch (Exception ex)
            {
                anObject.ErrorState.SetError(ex.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "NavigateToArch")
                {
                    AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet;
                    // The row is found by the action's reference; if no row matches, the reference
                    // is left unchanged and the action goes to it as passed.
                    int idx = ds.Rows.IndexOf(anInfo.Reference);
                    if (idx != -1)
                    {
                        AlfaReference archRef = ds.GetReference(idx, "VMMeasureTypeArch");
                        // The measure type reference is replaced by the link record's reference.
                        anInfo.Reference = archRef;
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "EditArch")
                {
                    AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet;
                    // The EditArch action is redirected the same way as NavigateToArch.
                    int idx = ds.Rows.IndexOf(anInfo.Reference);
                    if (idx != -1)
                    {
                        AlfaReference archRef = ds.GetReference(idx, "VMMeasureTypeArch");
                        anInfo.Reference = archRef;
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.SetError(ex.Message);
            }
        }

        /// <summary>
        /// Assigns the affected architecture
        /// </summary>
        /// <param name="anObjRef">The architecture reference</param>
        /// <param name="refs">The measure type references</param>
        private void AssignAffectedArchitecture(AlfaReference anObjRef, AlfaRefArray refs)
        {
            // Query for searching the MeasureType that is associated with the selected Architecture
            AlfaSql sql = new AlfaSql("VMMeasureTypeArch",
               "MeasureType");

            // Reads the measure types already linked to the object before creating any new links.
            sql.Where = "Object CONTAINS " + anObjRef.ToSqlString();

            // Execute query
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            
            AlfaRefArray refsOfArch = ds.GetColumnRefArray("MeasureType");

            // Then create each of the MeasureTypeArch using the Architecture and LIst of MeasureType reference
            for (int i = 0; i < refs.Count; i++)
            {
                // Each newly linked reference is added to refsOfArch, so duplicates within refs
                // are skipped as well: with A already linked and refs [A, B, B], only one link is
                // created, for B.
                if (!refsOfArch.Contains(refs[i]))
                {
                    AlfaInstance inst = Cntx.CreateInstance("VMMeasureTypeArch");
                    inst.PutValue("Object", anObjRef);
                    inst.PutValue("MeasureType", refs[i]);

                    refsOfArch.Add(refs[i]);
                }
            }
        }

       
    } // end of ObjectMeasureTypeDataSet class
} // end of namespace
