/*
 * Handles the answers list of one answer set, which is the view's base reference. OnGetData loads
 * the answers joined to their answer set, takes columns and sort order from the view settings, and
 * disables the editing buttons when any questionnaire uses this answer set through a question
 * indicator. Moving an answer in and copying one both re-point the answer's AnswerSet value to
 * this set. Both then pass a running counter to QuestionnaireIndicatorManager.AfterMoveAnswer.
 * That counter, numMoved, lives on the handler instance and is reset by each OnGetData call.
 */
using System;
using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ANSS_AnswersDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Counts answers moved or copied since the last OnGetData. Each move or copy increments it
        /// before passing it to AfterMoveAnswer, so the first one passes 1, the second 2, and so
        /// on.
        /// </summary>
        int numMoved = 0;

        public ANSS_AnswersDataSet() : base()
        {
        }

        /// <summary>
        /// True only when no questionnaire holds an indicator whose question has, as its A_RANGE,
        /// the answer set the answer currently belongs to. The EXISTS subquery counts each
        /// questionnaire once, so TOTAL is a number of questionnaires, not of indicators.
        /// </summary>
        private bool CanMoveMoveAnswer(AlfaReference anAnswerRef)
        {
            string sql = " SELECT COUNT(1) AS TOTAL ";
            sql += " FROM QUESTIONARY Q1 ";
            sql += " WHERE EXISTS (SELECT 1 ";
            sql += " FROM QUESTIONARYINDICATOR I, QUESTIONARY Q, QUESTION QU, ANSWER A ";
            sql += "   WHERE Q.REFSTR = I.QUESTIONARY ";
            sql += "   AND A.ANSWERSET = QU.A_RANGE ";
            sql += "   AND QU.REFSTR = I.QUESTION ";
            sql += "   AND A.REFSTR = '" + AlfaSql.GetSqlString(anAnswerRef.ToString()) + "' ";
            sql += "   AND Q1.REFSTR = Q.REFSTR) ";


            return Cntx.ModelSource.GetDataSetSql(sql).GetInt(0, "TOTAL") == 0;
        }

        private void EnableButtons(AlfaPresentationObject anObject)
        {
            AlfaButton btDelete = anObject.FindButtonByName("Delete");
            AlfaButton btCreateAnswer = anObject.FindButtonByName("CreateAnswer");
            AlfaButton btMoveAnswer = anObject.FindButtonByName("MoveAnswer");
            AlfaButton btEdit = anObject.FindButtonByName("Edit");
            AlfaButton btCreateAsCopy = anObject.FindButtonByName("CreateAsCopy");


            // The query runs only when at least one of the five buttons exists, and one result
            // sets them all: if any questionnaire uses this answer set, every present button is
            // disabled together.
            if (btMoveAnswer != null || btCreateAnswer != null || btDelete != null || btEdit != null || btCreateAsCopy != null)
            {
                string sql = " SELECT COUNT(1) AS TOTAL ";
                sql += " FROM QUESTIONARY Q1 ";
                sql += " WHERE EXISTS (SELECT 1 ";
                sql += " FROM QUESTIONARYINDICATOR I, QUESTIONARY Q, QUESTION QU ";
                sql += "   WHERE Q.REFSTR = I.QUESTIONARY ";
                sql += "   AND QU.REFSTR = I.QUESTION ";
                sql += "   AND QU.A_RANGE = '" + AlfaSql.GetSqlString(anObject.BaseReference.ToString()) + "' ";
                sql += "   AND Q1.REFSTR = Q.REFSTR) ";

                bool enableButtons = Cntx.ModelSource.GetDataSetSql(sql).GetInt(0, "TOTAL") == 0;

                if (btCreateAnswer != null)
                {
                    btCreateAnswer.Enabled = enableButtons;
                }

                if (btDelete != null)
                {
                    btDelete.Enabled = enableButtons;
                }

                if (btEdit != null)
                {
                    btEdit.Enabled = enableButtons;
                }

                if (btMoveAnswer != null)
                {
                    btMoveAnswer.Enabled = enableButtons;
                }


                if (btCreateAsCopy != null)
                {
                    btCreateAsCopy.Enabled = enableButtons;
                }
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // For CreateAsCopy, the global properties are copied from the source before
                // base.OnDuplicateInstance runs. Afterwards the copy is tied to this view's answer
                // set through both its AnswerSet value and the Answers relation.
                if (anInfo.Name == "CreateAsCopy")
                {
                    AlfaInstance toIns = this.Cntx.GetInstance(anInfo.Reference);
                    AlfaInstance fromIns = this.Cntx.GetInstance(aSrcRef);

                    // The property list comes from the target's class and is passed as one
                    // comma-joined string.
                    AlfaStrArray propNames = toIns.Class.GetGlobalPropertiesNames();

                    this.Cntx.ModelSource.CopyInstance(fromIns, toIns, propNames.ToString(","));

                    base.OnDuplicateInstance(anObject, anInfo, aSrcRef);

                    this.Cntx.PutValue(anInfo.Reference, "AnswerSet", anObject.BaseReference);

                    this.Cntx.AddRelation(anObject.BaseReference, "Answers", anInfo.Reference);

                    // Both sort fields are cleared so the copy does not keep the values it took
                    // from the source.
                    this.Cntx.ClearValue(anInfo.Reference, "SortNumber");
                    this.Cntx.ClearValue(anInfo.Reference, "SortNumberNum");

                    //Controla o nome preenchido.A queria ja contemplar o antigo.
                    string nomeAntigo = this.Cntx.GetStrValue(anInfo.Reference, "Name", false);
                    // If any answer in this answer set already has the copied name, the instance
                    // id is appended to it: a copy of "Yes" with id 57 becomes "Yes - 57".
                    string sql = "SELECT COUNT(1) " +
                        "AS TOTAL FROM ANSWER WHERE NAME = " +
                        "'" + AlfaSql.GetSqlString(nomeAntigo) + "' AND " +
                        "ANSWERSET = '" + AlfaSql.GetSqlString(anObject.BaseReference.ToString()) + "'";
                    if( this.Cntx.ModelSource.GetDataSetSql(sql).GetInt(0, "TOTAL") > 0 )
                    {
                        this.Cntx.PutValue(anInfo.Reference, "Name", nomeAntigo + " - " + anInfo.Reference.InstanceId);
                    }


                    // The counter is incremented before the call, so within one load it grows
                    // across successive copies and moves.
                    numMoved++;

                    QuestionnaireIndicatorManager.AfterMoveAnswer(this.Cntx, anInfo.Reference, numMoved);
                }
                else
                {
                    base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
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
                if (anInfo.Name == "MoveAnswer")
                {
                    // The move is refused when the answer's current answer set is used by a
                    // questionnaire. The exception is caught below, so the base add and the
                    // AnswerSet update are both skipped.
                    if (!CanMoveMoveAnswer(anInfo.Reference))
                    {
                        string ansName = this.Cntx.GetStrValue(anInfo.Reference, "Name");

                        throw new AlfaSolutionException(string.Format(SolTr.Translate("The selected answer '{0}' cannot be moved because its answer set is used in an active questionnaire."), ansName));
                    }

                    // The base add runs first; then the answer's AnswerSet value is re-pointed to
                    // this view's answer set and the counter is passed on.
                    base.OnAddInstance(anObject, anInfo);

                    this.Cntx.PutValue(anInfo.Reference, "AnswerSet", anObject.BaseReference);

                    numMoved++;

                    QuestionnaireIndicatorManager.AfterMoveAnswer(this.Cntx, anInfo.Reference, numMoved);
                }
                else
                {
                    base.OnAddInstance(anObject, anInfo);
                }

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "DefineSortOrder")
                {
                    // DefineSortOrder replaces the action's instance with the view's base instance
                    // and sets NextOperation to None. The view switches to
                    // SortOrder_Configurator_Editor only when vx.Entries is not empty; otherwise
                    // anInfo.View keeps its current value.
                    anInfo.Instance = anObject.View.BaseInstance;

                    anInfo.NextOperation = ButtonOperation.None;

                    if (this.vx.Entries.Count > 0)
                    {
                        anInfo.View = "SortOrder_Configurator_Editor";
                    }
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }


        #region IPresentationObjectDataSetHandler Members

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            //numero das respostas movidas nessa execução

            try
            {
                // The counter is reset on every load, so the value passed to AfterMoveAnswer
                // starts again at 1 for actions after this load.
                numMoved = 0;

                ReadDefinition(anObject);

                EnableButtons(anObject);

                String sAnswerShowProps = vx.GetClassShowProps("Answer");
                String sAnswerSortProps = vx.GetClassSortProps("Answer");

                String sSetShowProps = vx.GetClassShowProps("AnswerSet");
                String sSetSortProps = vx.GetClassSortProps("AnswerSet");

                // The show and sort lists both put AnswerSet properties before Answer properties,
                // each trimmed and prefixed with its class. Set show props "Name, Code" and answer
                // show props "Name" give "AnswerSet.Name,AnswerSet.Code,Answer.Name". An empty
                // setting adds nothing, and a comma is written only once the list is non-empty.
                string sShow = "";
                String[] arrProps = null;

                if (!String.IsNullOrEmpty(sSetShowProps))
                {
                    arrProps = sSetShowProps.Split(',');

                    for (int i = 0; i < arrProps.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(sShow)) sShow += ",";

                        sShow = sShow + "AnswerSet." + arrProps[i].Trim();
                    }
                }

                if (!String.IsNullOrEmpty(sAnswerShowProps))
                {
                    arrProps = sAnswerShowProps.Split(',');

                    for (int i = 0; i < arrProps.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(sShow)) sShow += ",";

                        sShow = sShow + "Answer." + arrProps[i].Trim();
                    }
                }


                string sSort = "";

                if (!String.IsNullOrEmpty(sSetSortProps))
                {
                    arrProps = sSetSortProps.Split(',');

                    for (int i = 0; i < arrProps.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(sSort)) sSort += ",";

                        sSort = sSort + "AnswerSet." + arrProps[i].Trim();
                    }
                }

                if (!String.IsNullOrEmpty(sAnswerSortProps))
                {
                    arrProps = sAnswerSortProps.Split(',');

                    for (int i = 0; i < arrProps.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(sSort)) sSort += ",";

                        sSort = sSort + "Answer." + arrProps[i].Trim();
                    }
                }

                // The left join makes the AnswerSet columns available to the show and sort lists;
                // the filter keeps only answers whose AnswerSet contains this view's base
                // reference.
                AlfaSql sqlAnswer = new AlfaSql("Answer", sShow, sSort);
                sqlAnswer.Join = "LeftJoin AnswerSet ON AnswerSet.RefStr = Answer.AnswerSet";
                sqlAnswer.Where = "AnswerSet CONTAINS '" + anObject.BaseReference + "'";
                sqlAnswer.AutoDSInfo = true;

                // The data set is built entirely here, without calling base.OnGetData, and is
                // stored at the end through a cast to PageableDataSetBasedPO. An object of any
                // other type throws at that cast, and the error goes to ErrorState.
                AlfaDataSet answersDS = Cntx.GetDataSet(sqlAnswer);

                // Column info is adjusted only when the data set carries it. The two captions are
                // replaced only for columns that are present in the show list.
                if (answersDS.Info != null)
                {
                    answersDS.Info.FixedColCount = vx.NumberOfFixedColumns;

                    int index = answersDS.GetColIndex("Answer.Name");

                    if (index >= 0)
                    {
                        AlfaDataSetColInfo col = answersDS.Info.GetColInfo(index);
                        if (col != null)
                        {
                            col.ShowName = Tr.TranslateMM("Short Answer");
                        }
                    }

                    index = answersDS.GetColIndex("Answer.Description");

                    if (index >= 0)
                    {
                        AlfaDataSetColInfo col = answersDS.Info.GetColInfo(index);
                        if (col != null)
                        {
                            col.ShowName = Tr.TranslateMM("Detailed Answer");
                        }
                    }
                }

                ((PageableDataSetBasedPO)anObject).DataSet = answersDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        #endregion

    }
}
