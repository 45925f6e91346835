/*
 * Handles a list of answer set categories under a base object. When the list loads, each row whose
 * category is not used by any question indicator is tagged, so the Delete button applies only to
 * those rows, and deleting any other row is refused. The same CanDelete query drives both the row
 * tagging and the delete guard, so the two always agree. Two actions maintain the UserProfiles
 * relation of every selected row: one adds the chosen profiles and one removes all current ones.
 * Each handler catches its exceptions and records them in the object's ErrorState instead of
 * rethrowing them.
 */
using System;
using System.Collections;
using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ANSSC_DataSet : ObjectRelationDataSet
    {
        public ANSSC_DataSet() : base()
        {
        }

        #region IPresentationObjectDataSetHandler Members

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]

        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The definition is read before the base load, and the rows must exist before the
                // loop below can tag them.
                ReadDefinition(anObject);

                base.OnGetData(anObject);
                
                AlfaButton btDelete = anObject.FindButtonByName("Delete");
                if (btDelete != null)
                {
                    // Binding Delete to the CanDelete category limits it to rows given that
                    // category below; if no row qualifies, Delete applies to none.
                    btDelete.ApplyToCategory = "CanDelete";

                    if (anObject.DataSet != null)
                    {
                        // CanDelete runs one count query per row, so a list of n categories issues
                        // n queries.
                        for (int i = 0; i < anObject.DataSet.Count; i++)
                        {
                            AlfaReference checkedRef = anObject.DataSet[i].Reference;

                            if (CanDelete(checkedRef))
                            {
                                anObject.DataSet[i].Category = "CanDelete";
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]

        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Each selected row gets every reference in RefBlock: with 2 rows selected and 3
                // profiles chosen, six AddRelation calls are made. Unselected rows are untouched,
                // and any other action name falls through to the base handler.
                if (anInfo.Name == "AddUserProfiles")
                {
                     AlfaDataSet aDS = ((AlfaPresentationDataSet)anObject).DataSet;

                    for (int i = 0; i < aDS.Count; i++)
                    {
                        if (aDS[i].IsSelected)
                        {
                            AlfaReference instRef = aDS[i].Reference;

                            for (int ii = 0; ii < ((ArrayList)anInfo.RefBlock).Count; ii++)
                            {
                                this.Cntx.AddRelation(instRef, "UserProfiles", anInfo.RefBlock[ii]);
                            }
                        }
                    }
                }
                else
                {
                    base.OnAddInstance(anObject, anInfo);
                }
            }
            catch(Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]

        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Removes every UserProfiles link that each selected row currently holds, leaving
                // other rows and other properties as they are.
                if (anInfo.Name == "ClearUserProfiles")
                {
                    AlfaDataSet aDS = ((AlfaPresentationDataSet)anObject).DataSet;

                    for (int i = 0; i < aDS.Count; i++)
                    {
                        if (aDS[i].IsSelected)
                        {
                            AlfaReference instRef = aDS[i].Reference;

                            AlfaRefArray upRefs = this.Cntx.GetRefArrayValue(instRef, "UserProfiles");

                            for (int ii = 0; ii < ((ArrayList)upRefs).Count; ii++)
                            {
                                this.Cntx.RemoveRelation(instRef, "UserProfiles", upRefs[ii]);
                            }
                        }
                    }
                }
                else
                {
                    base.OnExecuteAction(anObject,anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]

        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The exception is thrown inside the try, so its message ends up in ErrorState and
                // base.OnDeleteInstance is skipped, which leaves the category in place.
                if (!CanDelete(anInfo.Reference))
                {
                    throw new AlfaSolutionException(SolTr.Translate("The selected answer set category cannot be deleted because it is used in an active questionnaire."));
                }

                base.OnDeleteInstance(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        #endregion

        /// <summary>
        /// Returns true only when the count is zero. The query counts QUESTIONARYINDICATOR rows
        /// whose question has, as its A_RANGE, an answer set in this category; the questionnaire
        /// itself is not joined, so any such indicator blocks deletion. Example: one question using
        /// an answer set of category C that appears in two indicators gives TOTAL 2, so the result
        /// is false.
        /// </summary>
        private bool CanDelete(AlfaReference anAnswerSetCategory)
        {
            string sql = " SELECT COUNT(1) AS TOTAL ";
            sql += " FROM QUESTIONARYINDICATOR I, QUESTION QU, ANSWERSET ASET ";
            sql += " WHERE QU.REFSTR = I.QUESTION ";
            sql += "   AND QU.A_RANGE = ASET.REFSTR  ";
            sql += "   AND ASET.ANSWERSETCATEGORY = '" + AlfaSql.GetSqlString(anAnswerSetCategory.ToString()) + "' ";

            return Cntx.ModelSource.GetDataSetSql(sql).GetInt(0, "TOTAL")==0;
        }
    }
}
