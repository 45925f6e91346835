/*
 * Lists the questions of one question set, joined with their set, answer set and default answer,
 * and keeps weights and questionnaire links in step as questions are added, copied, created or
 * deleted. When the set has EqualDistribution on, RunEqualDistribution rewrites every question's
 * Weight after each add, create or delete. Adding a question first checks through CanMoveQuestion
 * that no approved questionnaire uses it. Adds and copies then count the move in numMoved and
 * report it to QuestionnaireIndicatorManager. OnGetData resets that counter and sets which buttons
 * are visible or enabled.
 */
using System;
using System.Security.Cryptography;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ObdaLix;
using System.Linq;
using ZendeLin;


namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class QUESS_QuestionsDataSet : ObjectRelationDataSet
	{
        /// <summary>
        /// Moves since the last OnGetData; reset there and increased before each AfterMoveQuestion
        /// call, which receives the running total.
        /// </summary>
        int numMoved;

        public QUESS_QuestionsDataSet() : base()
        {
        }

        /// <summary>
        /// aRef is the question set, aSelectedRef the question just inserted or deleted, and
        /// bAfterInsert tells which; nothing is written unless the set's class defines
        /// EqualDistribution and its value is true.
        /// </summary>
        private void RunEqualDistribution(AlfaReference aRef, AlfaReference aSelectedRef, bool bAfterInsert)
        {
            AlfaInstance lInst = Cntx.GetInstance(aRef);

            if (lInst != null && lInst.Class.GlobalProperties.Contains("EqualDistribution") && Cntx.GetBoolValue(lInst, "EqualDistribution"))
            {
                AlfaSql sql = new AlfaSql("Question", "Weight", "");
                sql.Where = " QuestionSet = " + aRef.ToSqlString();
                AlfaDataSet lDS = Cntx.GetDataSet(sql);

                if (bAfterInsert)
                {
                    // The new question may not be linked to the set in storage yet, so it is added
                    // by hand. Any row the query already returned for it is removed first.
                    lDS.RemoveRow(aSelectedRef);
                    lDS.AddEmptyRow().Reference = aSelectedRef;
                }
                else
                {
                    // After a delete, the removed question is dropped from the result in case the
                    // query still returns it, so it gets no weight and does not count in num.
                    lDS.RemoveRow(aSelectedRef);
                }

                int num = lDS.Count;
                // With no questions left, no weight is written.
                if (num > 0)
                {
                    for (int i = 0; i < num; i++)
                    {
                        // Every row but the last rounds down to two decimals, and the last takes
                        // the remainder. With 3 questions, 100/3 = 33.333…, giving 33.33, 33.33 and 33.34,
                        // which sum to 100.
                        double lWeight = 100d / num;
                        int lDecimals = 2;
                        double lFactor = Math.Pow(10d, lDecimals);
                        // Math.Round on the last weight removes floating-point noise; with 6
                        // questions, each of the first five gets 16.66 and the last gets 100 - 5 ×
                        // 16.66 = 16.70.
                        if (i < num - 1)
                            lWeight = Math.Floor(lWeight * lFactor) / lFactor;
                        else
                            lWeight = Math.Round(100d - (num - 1) * (Math.Floor(lWeight * lFactor) / lFactor), lDecimals);
                        Cntx.GetInstanceForUpdate(lDS[i].Reference).PutValue("Weight", lWeight);
                    }
                }
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A question used in an approved questionnaire is refused with its Name in the
                // message; the exception ends in ErrorState, so nothing below runs.
                if (!CanMoveQuestion(anInfo.Reference))
                {
                    string lStrName = Cntx.GetStrValue(anInfo.Reference, "Name");
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("The selected question '{0}' cannot be moved because it is used in an active questionnaire."), lStrName));
                }
                // The base add runs before QuestionSet is pointed at this set, and the weight
                // redistribution comes last so the new question is counted through bAfterInsert.
                base.OnAddInstance(anObject, anInfo);
                Cntx.PutValue(anInfo.Reference, "QuestionSet", anObject.BaseReference);
                numMoved++;
                QuestionnaireIndicatorManager.AfterMoveQuestion(Cntx, anInfo.Reference, false, numMoved);
                RunEqualDistribution(anObject.BaseReference, anInfo.Reference, true);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns true when no questionnaire in the approved status of the Questionary release
        /// status definition has an indicator pointing at this question.
        /// </summary>
        private bool CanMoveQuestion(AlfaReference aQuestionRef)
        {
            AlfaReleaseStatusDef lApprovedDef = Cntx.ModelSource.ReleaseStatusManager.GetReleaseStatusDef("Questionary");
            string lApprovedState = "";
            if (lApprovedDef != null && !String.IsNullOrEmpty(lApprovedDef.ApprovedStatus))
            {
                lApprovedState = lApprovedDef.ApprovedStatus;
            }

            string lSQl = " SELECT COUNT(1) AS TOTAL ";
            lSQl += " FROM QUESTIONARY Q1 ";
            lSQl += " WHERE EXISTS (SELECT 1 ";
            lSQl += " FROM QUESTIONARYINDICATOR I, QUESTIONARY Q ";
            lSQl += "   WHERE Q.REFSTR = I.QUESTIONARY ";
            lSQl += "   AND Q.STATUS = '" + AlfaSql.GetSqlString(lApprovedState) + "' ";
            lSQl += "   AND I.QUESTION = '" + AlfaSql.GetSqlString(aQuestionRef.ToString()) + "' ";
            lSQl += "   AND Q1.REFSTR = Q.REFSTR) ";

            // The EXISTS form counts each outer QUESTIONARY row once, so a questionnaire with
            // several indicators for the question still counts as one; any count above zero blocks
            // the move.
            return Cntx.ModelSource.GetDataSetSql(lSQl).GetInt(0, "TOTAL") == 0;
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only CreateAsCopy gets the extra handling; every other duplication goes straight
                // to the base handler.
                if (anInfo.Name == "CreateAsCopy")
                {
                    AlfaInstance lInstance = Cntx.GetInstance(anInfo.Reference);
                    AlfaInstance lSrcInstance = Cntx.GetInstance(aSrcRef);
                    // All global properties of the source are copied into the new instance before
                    // the base handler runs.
                    Cntx.ModelSource.CopyInstance(lSrcInstance, lInstance, lInstance.Class.GetGlobalPropertiesNames().ToString(","));

                    base.OnDuplicateInstance(anObject, anInfo, aSrcRef);

                    // The copy is then placed in this set and its sort numbers are cleared, so it
                    // does not keep the source's position values.
                    Cntx.PutValue(anInfo.Reference, "QuestionSet", anObject.BaseReference);
                    Cntx.ClearValue(anInfo.Reference, "SortNumber");
                    Cntx.ClearValue(anInfo.Reference, "SortNumberNum");

                    // If the count of questions in this set with the copy's name is above zero,
                    // the instance id is appended; a copy named Backup with id 42 becomes "Backup
                    // - 42".
                    String lStrName = Cntx.GetStrValue(anInfo.Reference, "Name", false);
                    string lSQL = "SELECT COUNT(1) AS TOTAL FROM QUESTION WHERE NAME = '" + AlfaSql.GetSqlString(lStrName) + "' AND QUESTIONSET = '" + AlfaSql.GetSqlString(anObject.BaseReference.ToString()) + "'";
                    if (Cntx.ModelSource.GetDataSetSql(lSQL).GetInt(0, "TOTAL") > 0)
                        Cntx.PutValue(anInfo.Reference, "Name", lStrName + " - " + anInfo.Reference.InstanceId.ToString());

                    // Copies count as moves like adds, but no weight redistribution follows here.
                    numMoved++;
                    QuestionnaireIndicatorManager.AfterMoveQuestion(Cntx, anInfo.Reference, false, numMoved);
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

        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // DefineSortOrder targets the view's base instance and asks for an object update;
                // the sort order editor view is chosen only when Entries is not empty, and the
                // base action handler is skipped.
                if (anInfo.Name == "DefineSortOrder")
                {
                    anInfo.Instance = anObject.View.BaseInstance;
                    anInfo.NextOperation = QuanoLix.ButtonOperation.ObjectUpdate;
                    if (vx.Entries.Count > 0)
                    {
                        anInfo.View = "SortOrder_Configurator_Editor";
                    }
                    return;
                }

                base.OnExecuteAction(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Base creation runs first, so the new reference exists before the weights are
                // spread to include it.
                base.OnCreateInstance(anObject, anInfo);
                RunEqualDistribution(anObject.BaseReference, anInfo.Reference, true);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /*
         * Enable and Disable data view buttons Edit Weighting and Delete, depending on questions weightings and if the question has
         * been used on a questionnaire.
         */
        private void EnableButtons(AlfaPresentationObject anObject)
        {
            AlfaInstance lInstance = Cntx.GetInstance(anObject.BaseReference); 
            // With equal distribution the weights are computed, so the manual EditWeighting button
            // is hidden; otherwise its visibility is left as it is.
            if (lInstance != null && Cntx.GetBoolValue(lInstance, "EqualDistribution"))
            {
                AlfaButton lEditWeightingBtn = anObject.FindButtonByName("EditWeighting");
                if (lEditWeightingBtn != null)
                    lEditWeightingBtn.Visible = false;
            }

            AlfaButton lDeleteBtn = anObject.FindButtonByName("Delete");
            if (lDeleteBtn != null)
            {
                // Verify that the question has been used in the questionnaires.
                string lSQl = " SELECT COUNT(1) AS TOTAL ";
                lSQl += " FROM QUESTIONARY Q1 ";
                lSQl += " WHERE EXISTS (SELECT 1 ";
                lSQl += " FROM QUESTIONARYINDICATOR I, QUESTIONARY Q, QUESTION QU ";
                lSQl += "   WHERE Q.REFSTR = I.QUESTIONARY ";
                lSQl += "   AND QU.REFSTR = I.QUESTION ";
                // Unlike CanMoveQuestion, this count has no status filter: any questionnaire with
                // an indicator on any question of this set disables Delete.
                lSQl += "   AND QU.QUESTIONSET = '" + AlfaSql.GetSqlString(anObject.BaseReference.ToString()) + "' ";
                lSQl += "   AND Q1.REFSTR = Q.REFSTR) ";

                bool lEnable = Cntx.ModelSource.GetDataSetSql(lSQl).GetInt(0, "TOTAL") == 0;
                if (lDeleteBtn != null)
                    lDeleteBtn.Enabled = lEnable;
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
                // Reset on each data load, so AfterMoveQuestion receives moves counted from this
                // load onward.
                numMoved = 0;
                
				ReadDefinition(anObject);

                EnableButtons(anObject);

				String lStrClsQesPropsForShow		= vx.GetClassShowProps("Question");
				String lStrClsQesPropsForSort		= vx.GetClassSortProps("Question");
				
				String lStrClsQesSetPropsForShow	= vx.GetClassShowProps("QuestionSet");
				String lStrClsQesSetPropsForSort	= vx.GetClassSortProps("QuestionSet");
				
				String lStrClsAnsSetPropsForShow	= vx.GetClassShowProps("AnswerSet");
				String lStrClsAnsSetPropsForSort	= vx.GetClassSortProps("AnswerSet");
				
				String lStrClsAnsPropsForShow		= vx.GetClassShowProps("Answer");
				String lStrClsAnsPropsForSort		= vx.GetClassSortProps("Answer");

				String			lStrShowSql			= "";
				String[]	lStrArray			= null;
                
                // Show columns are built as one comma list, each property trimmed and prefixed by
                // its class, in the order QuestionSet, Question, AnswerSet, Answer; Question
                // properties "Name, Weight" give "Question.Name,Question.Weight".
                if (!String.IsNullOrEmpty(lStrClsQesSetPropsForShow))
                {
                    lStrArray = lStrClsQesSetPropsForShow.Split(',');
                    for(int i=0; i<lStrArray.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(lStrShowSql))
                            lStrShowSql += ",";
                        lStrShowSql += "QuestionSet." + lStrArray[i].Trim();
                    }
                }
                if(!String.IsNullOrEmpty(lStrClsQesPropsForShow))
				{
                    lStrArray = lStrClsQesPropsForShow.Split(',');
                    for(int i=0; i<lStrArray.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(lStrShowSql))
                            lStrShowSql += ",";
                        lStrShowSql += "Question." + lStrArray[i].Trim();
                    }
				}
				if(!String.IsNullOrEmpty(lStrClsAnsSetPropsForShow))
				{
                    lStrArray = lStrClsAnsSetPropsForShow.Split(',');
                    for(int i=0; i<lStrArray.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(lStrShowSql))
                            lStrShowSql += ",";
                        lStrShowSql += "AnswerSet." + lStrArray[i].Trim();
                    }
				}
				if(!String.IsNullOrEmpty(lStrClsAnsPropsForShow))
				{
                    lStrArray = lStrClsAnsPropsForShow.Split(',');
                    for(int i=0; i<lStrArray.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(lStrShowSql))
                            lStrShowSql += ",";
                        lStrShowSql += "Answer." + lStrArray[i].Trim();
                    }
				}

				// The sort list follows the same rules and class order, so set properties sort
				// before question properties.
				String lStrSortSql = "";
				lStrArray = null;
                
				if(!String.IsNullOrEmpty(lStrClsQesSetPropsForSort))
				{
                    lStrArray = lStrClsQesSetPropsForSort.Split(',');
                    for(int i=0; i<lStrArray.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(lStrSortSql))
                            lStrSortSql += ",";
                        lStrSortSql += "QuestionSet." + lStrArray[i].Trim();
                    }
				}
				if(!String.IsNullOrEmpty(lStrClsQesPropsForSort))
				{
                    lStrArray = lStrClsQesPropsForSort.Split(',');
                    for(int i=0; i<lStrArray.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(lStrSortSql))
                            lStrSortSql += ",";
                        lStrSortSql += "Question." + lStrArray[i].Trim();
                    }
				}
				if(!String.IsNullOrEmpty(lStrClsAnsSetPropsForSort))
				{
                    lStrArray = lStrClsAnsSetPropsForSort.Split(',');
                    for(int i=0; i<lStrArray.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(lStrSortSql))
                            lStrSortSql += ",";
                        lStrSortSql += "AnswerSet." + lStrArray[i].Trim();
                    }
				}
				if(!String.IsNullOrEmpty(lStrClsAnsPropsForSort))
				{
                    lStrArray = lStrClsAnsPropsForSort.Split(',');
                    for(int i=0; i<lStrArray.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(lStrSortSql))
                            lStrSortSql += ",";
                        lStrSortSql += "Answer." + lStrArray[i].Trim();
                    }
				}

				AlfaSql lSql = new AlfaSql("Question", lStrShowSql, lStrSortSql);
				// Left joins keep questions that have no set, range or default value, with their
				// joined columns left empty.
				lSql.Join = "LeftJoin QuestionSet ON QuestionSet.RefStr = Question.QuestionSet \r\n";
				lSql.Join += "LeftJoin AnswerSet ON Question.Range = AnswerSet.RefStr \r\n";
				lSql.Join += "LeftJoin Answer ON Question.Value = Answer.RefStr \r\n";
				// With a null BaseReference, the ?. operator yields null, which concatenates as an
				// empty string into the CONTAINS test.
				lSql.Where = "Question.QuestionSet CONTAINS '" + anObject.BaseReference?.ToString() + "'";
				lSql.AutoDSInfo = true;
				AlfaDataSet lDataSetView = Cntx.GetDataSet(lSql);
				// Captions are renamed only for columns the show list actually produced.
				if (lDataSetView.Columns.Contains("Answer.Name"))
					lDataSetView.GetColInfo("Answer.Name").ShowName = AlfaCore.Tr.TranslateMM("Default Answer");
				if (lDataSetView.Columns.Contains("Question.Description"))
						lDataSetView.GetColInfo("Question.Description").ShowName = AlfaCore.Tr.TranslateMM("Detailed Question");
                if (lDataSetView.Columns.Contains("Question.Name"))
					lDataSetView.GetColInfo("Question.Name").ShowName = AlfaCore.Tr.TranslateMM("Short Question");

				if(lDataSetView.Info != null)
				{
					lDataSetView.Info.FixedColCount = vx.NumberOfFixedColumns;
				}

				anObject.DataSet = lDataSetView;
            }
            catch(Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

        [AlfaMethodAttribute("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnDeleteInstance(anObject, anInfo);
                // Runs after the base delete with bAfterInsert false, so the deleted question is
                // left out of the redistribution.
                RunEqualDistribution(anObject.BaseReference, anInfo.Reference, false);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

    }
}
