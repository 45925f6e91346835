/*
 * Handles a list of answer sets under an answer set category, which is the view's base reference.
 * Loading defers to the base handler and then disables Edit and Delete whenever a questionnaire
 * uses any answer set of this category through a question indicator. Selected rows can have user
 * profiles added or cleared through the UserProfiles relation. An answer set moved into the list
 * is re-pointed to this category before QuestionnaireIndicatorManager.AfterMoveAnswerSet is
 * called. The action handlers catch their exceptions into ErrorState; OnGetData has no such
 * wrapper.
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
    public class ANSS_DataSet : ObjectRelationDataSet
    {
        public ANSS_DataSet() : base()
        {
        }

        #region IPresentationObjectDataSetHandler Members

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]

        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Adds each reference in RefBlock to the UserProfiles of every selected row;
                // nothing changes when no row is selected.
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
                else if (anInfo.Name == "MoveAnswerSet")
                {
                    // The base add runs first, then AnswerSetCategory is re-pointed, then
                    // AfterMoveAnswerSet runs on the moved answer set. Unlike the answers handler,
                    // there is no in-use check before the move.
                    base.OnAddInstance(anObject, anInfo);

                    this.Cntx.PutValue(anInfo.Reference, "AnswerSetCategory", anObject.BaseReference);

                    QuestionnaireIndicatorManager.AfterMoveAnswerSet(this.Cntx, anInfo.Reference);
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


        [AlfaMethod("PresentationObjectHandler", "OnGetData")]

        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Exceptions from the base load or from the button query reach the caller directly,
            // since no try block catches them here.
            base.OnGetData(anObject);

            EnableButtons(anObject);
        }

        private void EnableButtons(AlfaPresentationObject anObject)
        {
            AlfaButton btDelete = anObject.FindButtonByName("Delete");
            AlfaButton btEdit = anObject.FindButtonByName("Edit");

            // One query decides both buttons: a nonzero count of questionnaires using any answer
            // set of this category disables Edit and Delete together. When neither button is
            // present, no query runs.
            if (btEdit != null || btDelete != null)
            {
                string sql = " SELECT COUNT(1) AS TOTAL ";
                sql += " FROM QUESTIONARY Q1 ";
                sql += " WHERE EXISTS (SELECT 1 ";
                sql += " FROM QUESTIONARYINDICATOR I, QUESTIONARY Q, QUESTION QU, ANSWERSET ASET ";
                sql += "   WHERE Q.REFSTR = I.QUESTIONARY ";
                sql += "   AND QU.REFSTR = I.QUESTION ";
                sql += "   AND QU.A_RANGE = ASET.REFSTR  ";
                sql += "   AND ASET.ANSWERSETCATEGORY = '" + AlfaSql.GetSqlString(anObject.BaseReference.ToString()) + "' ";
                sql += "   AND Q1.REFSTR = Q.REFSTR) ";

                bool enableButtons = Cntx.ModelSource.GetDataSetSql(sql).GetInt(0, "TOTAL") == 0;

                if (btEdit != null)
                {
                    btEdit.Enabled = enableButtons;
                }

                if (btDelete != null)
                {
                    btDelete.Enabled = enableButtons;
                }

            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]

        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Removes every UserProfiles link that each selected row currently holds; rows
                // that are not selected keep theirs.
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
                // Only the base delete runs here, with no in-use check; any failure lands in
                // ErrorState.
                base.OnDeleteInstance(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        #endregion
    }
}
