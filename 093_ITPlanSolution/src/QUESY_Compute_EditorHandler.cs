/*
 * Drives a questionnaire compute editor. Control data handlers fill an object picker with the
 * distinct objects recorded against the questionnaire, and a user picker with the people who
 * answered for the chosen object. The report data set lists each matching indicator row with its
 * question set, question, answers and scores, and ends in a totals row. The entry and button
 * handlers read the same view state: the IsCollaborative flag of the base reference, the first
 * selected row of cmbObject and, when not collaborative, the first selected row of cmbUser.
 * Computation runs only when that selection is complete.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class QUESY_Compute_EditorHandler : AlfaExecutable 
    {
        public QUESY_Compute_EditorHandler()
    	{
        }

        /// <summary>
        /// Builds the display text for an instance from the comma-separated ImageProperties of its
        /// class settings, joining their values with " - ". For "Code, Name" with values A1 and
        /// Server it yields "A1 - Server". A null instance gives an empty string.
        /// </summary>
        private string GetInstanceRefImage(AlfaInstance anInstance, IAlfaContext cntx)
        {
            if (anInstance == null)
            {
                return "";
            }
            String strImage = "";
            AlfaClass aClass = anInstance.Class;
            // Empty entries are dropped, so an empty setting falls back to the Name below.
            string[] words = Cntx.ModelSource.Solution.GetClassSettings(aClass.Name).ImageProperties.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Without image properties the Name property is tried, then NAME if Name is empty.
            if (words == null || words.Length == 0)
            {
                strImage = cntx.GetStrValue(anInstance, "Name");
                if (string.IsNullOrEmpty(strImage))
                {
                    strImage = cntx.GetStrValue(anInstance, "NAME");
                }
            }
            else
            {
                for (int i = 0; i < words.Length; i++)
                {
                    string strVal = cntx.GetStrValue(anInstance, words[i].Trim());
                    // The separator goes in only once text exists, so an empty first value adds no
                    // leading " - ". An empty later value still leaves a trailing one, as in "A1 -
                    // ".
                    if (!string.IsNullOrEmpty(strImage))
                    {
                        strImage += " - ";
                    }
                    strImage += strVal;
                }
            }
            return strImage;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObject(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference aRef = aView.BaseReference;
                AlfaSql sqlQuestionaryIndicator = new AlfaSql("QuestionaryIndicator", "Object", "");
                // Selects every indicator row of this questionnaire; only its Object column is
                // used.
                sqlQuestionaryIndicator.Where = " Questionary = '" + aRef + "'  ";
                AlfaDataSet dsIndicator = Cntx.GetDataSet(sqlQuestionaryIndicator);
                AlfaRefArray aRefArray = dsIndicator.GetColumnRefArray("Object");
                aRefArray.RemoveDuplications(); //RemoveDuplication arrays

                AlfaDataSet aDataSet = new AlfaDataSet("Name");

                // Each distinct object becomes one row whose Name cell holds the image text and
                // whose row Reference is the object's, so a selected row carries that reference.
                for (int i = 0; i < aRefArray.Count; i++)
                {
                    aDataSet.AddEmptyRow();
                    AlfaInstance anInstance = Cntx.ModelSource.GetInstance(aRefArray[i]) ;
                    string strImage = GetInstanceRefImage(anInstance, Cntx);
                    aDataSet.PutValue(aDataSet.Count - 1, "Name", strImage);
                    aDataSet[aDataSet.Count - 1].Reference = aRefArray[i];
                }

                aCtrl.DataSet = aDataSet;

            }
            catch (Exception ex)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetUsers(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference aRef = aView.BaseReference;                
                AlfaDataSet aDataSet = new AlfaDataSet("User");
                // In collaborative mode the user list stays empty, with only the User column.
                if (!Cntx.GetBoolValue(aRef, "IsCollaborative"))
                {
                    AlfaReference aObjRef = AlfaReference.Empty;
                    IAlfaControl ctrl = aView.FindControl("cmbObject");                    
                    if (ctrl != null && ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes.Count > 0)
                    {
                        // Only the first selected object counts, even if several rows are
                        // selected.
                        aObjRef = ctrl.DataSet.GetFirstSelectedRow().Reference;
                    }
                    AlfaSql sqlPerson = new AlfaSql("Person", "Person.USER_NAME", "");
                    sqlPerson.Join = "LeftJoin QuestionaryIndicator ON Person.RefStr = QuestionaryIndicator.User";
                    // Combines two conditions with AND: the indicator belongs to this
                    // questionnaire, and to the selected object or to the empty reference when
                    // none is selected.
                    sqlPerson.Where = " ( AND QuestionaryIndicator.Questionary = '" + aRef +"' QuestionaryIndicator.Object ='" + aObjRef + "') ";
                    aDataSet = Cntx.GetDataSet(sqlPerson);
                    AlfaRefArray refArray = new AlfaRefArray();
                    // Drops repeated people by walking backward, so RemoveAt never shifts a row
                    // not yet visited, and the later occurrence survives. For references P1, P2,
                    // P1 the row at index 0 is removed, leaving P2, P1.
                    for (int i = aDataSet.Count - 1; i >= 0; i--)
                    {
                        if (refArray.Contains(aDataSet[i].Reference))
                        {
                            aDataSet.Rows.RemoveAt(i);
                        }
                        else
                        {
                            refArray.Add(aDataSet[i].Reference);
                        }
                    }
                }
                aCtrl.DataSet = aDataSet;

            }
            catch (Exception ex)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Builds the presentation data set for the report. The questionnaire, the selected object
        /// and, outside collaborative mode, the selected user filter the indicator rows.
        /// Collaborative mode ignores cmbUser entirely.
        /// </summary>
        public AlfaDataSet LoadDataSet(IAlfaView aView)
        {
            AlfaReference aRef = aView.BaseReference;
            bool isCollaborative = Cntx.GetBoolValue(aRef, "IsCollaborative");
            AlfaReference aObjRef = AlfaReference.Empty;
            IAlfaControl ctrl = aView.FindControl("cmbObject");            
            if (ctrl != null && ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes.Count > 0)
            {
                aObjRef = ctrl.DataSet.GetFirstSelectedRow().Reference;
            }
            AlfaReference aPersonRef = AlfaReference.Empty;
            ctrl = aView.FindControl("cmbUser");
            if (ctrl != null)
            {
                if (!isCollaborative)
                {
                    if (ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes.Count > 0)
                    {
                        aPersonRef = ctrl.DataSet.GetFirstSelectedRow().Reference;
                    }
                }
            }
            // Any failure while filling is passed on to the caller, which reports it as an error.
            AlfaDataSet aDataSet = new AlfaDataSet("", "");
            try
            {
                AlfaSql sqlQuestionaryIndicator = new AlfaSql("QuestionaryIndicator", "Question,IsCompleted,QuestionSetScore,QuestionSetCategoryScore");
                if (!isCollaborative)
                {
                    // In non-collaborative mode rows must also match the selected user; with
                    // nothing selected the empty reference is compared.
                    sqlQuestionaryIndicator.Where = " (AND Questionary = '" + aRef + "' User='" + aPersonRef + "'  Object='" + aObjRef + "')";
                }
                else
                {
                    sqlQuestionaryIndicator.Where = " (AND Questionary = '" + aRef + "'  Object='" + aObjRef + "')";
                }

                AlfaDataSet dsIndicator = Cntx.ModelSource.GetDataSet(sqlQuestionaryIndicator);
                aDataSet.AddColumn("QuestionSetName", AlfaValueType.String, false);
                aDataSet.AddColumn("QuestionName", AlfaValueType.String, false);
                aDataSet.AddColumn("AnswerName", AlfaValueType.String, false);
                aDataSet.AddColumn("IsCompleted", AlfaValueType.Boolean, false);
                aDataSet.AddColumn("QuestionSetScore", AlfaValueType.Real, false);
                aDataSet.AddColumn("QuestionSetCategoryScore", AlfaValueType.Real, false);
                // Only five columns get captions; IsCompleted is added to the data but gets no
                // column info.
                aDataSet.Info = new AlfaDataSetInfo();
                aDataSet.IsTree = false;
                aDataSet.Info.CreateColInfo(SolTr.Translate("Question Set"), aDataSet.GetColIndex("QuestionSetName"));
                aDataSet.Info.CreateColInfo(SolTr.Translate("Question"), aDataSet.GetColIndex("QuestionName"));
                aDataSet.Info.CreateColInfo(SolTr.Translate("Answer"), aDataSet.GetColIndex("AnswerName"));
                aDataSet.Info.CreateColInfo(SolTr.Translate("Set Score"), aDataSet.GetColIndex("QuestionSetScore"));
                aDataSet.Info.CreateColInfo(SolTr.Translate("Category Set Score"), aDataSet.GetColIndex("QuestionSetCategoryScore"));
                double totalSetScore = 0.0; 
                double totalSetCatgScore = 0.0;
                // For each indicator row the question and its set are looked up by reference. The
                // answer names come from the Answer references held on the indicator instance,
                // each followed by a space.
                for (int j = 0; j < dsIndicator.Count; j++)
                {
                    AlfaReference questionRef = dsIndicator.GetReference(j, "Question");
                    AlfaInstance questionInsta = Cntx.ModelSource.GetInstance(dsIndicator[j].Reference);
                    AlfaRefArray ansArray = Cntx.GetRefArrayValue(questionInsta, "Answer");
                    string strQuestionName = "";
                    string strQuestionSetName = "";                    
                    string strAnsName = "";
                    AlfaSql questionSql = new AlfaSql("Question", "Name,QuestionSet");                    
                    questionSql.Where = " RefStr = '" + questionRef + "' ";
                    AlfaDataSet questionDataSet = Cntx.ModelSource.GetDataSet(questionSql);
                    // If the question is not found, both the question name and the set name stay
                    // empty.
                    if (questionDataSet.Count > 0)
                    {
                        strQuestionName = questionDataSet.GetString(0, "Name");
                        AlfaReference questionSetRef = questionDataSet.GetReference(0, "QuestionSet");
                        AlfaSql questionSetSql = new AlfaSql("QuestionSet", "Name");
                        questionSetSql.Where = " RefStr = '" + questionSetRef + "' ";
                        AlfaDataSet questionSetDataSet = Cntx.ModelSource.GetDataSet(questionSetSql);
                        if (questionSetDataSet.Count > 0)
                        {
                            strQuestionSetName = questionSetDataSet.GetString(0, "Name");
                        }
                    }
                    AlfaSql answerSql = new AlfaSql("Answer", "Name");
                    answerSql.Where = " RefStr IN " + ansArray.ToString_AQL() + " ";
                    AlfaDataSet answerDataSet = Cntx.ModelSource.GetDataSet(answerSql);
                    for (int k = 0; k < answerDataSet.Count; k++)
                    {
                        strAnsName = strAnsName + answerDataSet.GetString(k, "Name") + " ";
                    }
                    AlfaDataSetRow aRow = aDataSet.AddEmptyRow();                    
                    aRow.Values[aDataSet.GetColIndex("QuestionName")].Set(strQuestionName);
                    aRow.Values[aDataSet.GetColIndex("QuestionSetName")].Set(strQuestionSetName);
                    aRow.Values[aDataSet.GetColIndex("AnswerName")].Set(strAnsName);

                    // Negative scores are left unset in the row and excluded from the totals. With
                    // set scores 2.5, -1 and 3 the cells show 2.5, blank and 3, and the total is
                    // 5.5.
                    double sVal = dsIndicator.GetReal(j, "QuestionSetScore");
                    if (sVal >= 0)
                    {
                        aRow.Values[aDataSet.GetColIndex("QuestionSetScore")].Set(sVal);
                        totalSetScore += sVal;
                    }
                    sVal = dsIndicator.GetReal(j, "QuestionSetCategoryScore");
                    if (sVal >= 0)
                    {
                        aRow.Values[aDataSet.GetColIndex("QuestionSetCategoryScore")].Set(sVal);
                        totalSetCatgScore += sVal;
                    }                    
                    // The row reference is the indicator row's reference, not the question's.
                    aRow.Reference = dsIndicator[j].Reference;
                }
                // A totals row, holding both score sums and no names, is appended only when at
                // least one indicator row was listed, so an empty result stays empty.
                if (aDataSet.Count > 0)
                {
                    AlfaDataSetRow aRow = aDataSet.AddEmptyRow();                    
                    aRow.Values[aDataSet.GetColIndex("QuestionSetCategoryScore")].Set(totalSetCatgScore);
                    aRow.Values[aDataSet.GetColIndex("QuestionSetScore")].Set(totalSetScore);
                }                
            }
            catch (Exception)
            {
                throw;
            }
            return aDataSet;
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
            try
            {                
                // Errors from LoadDataSet reach here and are recorded on the presentation's view.
                anObject.DataSet = LoadDataSet(anObject.View);
            }
            catch (Exception ex)
            {
                anObject.View.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Prepares the view: it disables cmbUser in collaborative mode, shows the questionnaire
        /// name and the collaborative flag, and may hide the Compute button.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference aRef = aView.BaseReference;
                bool isCollaborative = Cntx.GetBoolValue(aRef, "IsCollaborative");
                AlfaReference aPersonRef = AlfaReference.Empty;
                IAlfaControl ctrl = aView.FindControl("cmbUser");
                if (ctrl != null)
                {

                    if (isCollaborative)
                    {
                        ctrl.Enabled = false;
                    }
                    else
                    {
                        if (ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes.Count > 0)
                        {
                            aPersonRef = ctrl.DataSet.GetFirstSelectedRow().Reference;
                        }
                    }
                }
                AlfaReference aObjRef = AlfaReference.Empty;
                ctrl = aView.FindControl("cmbObject");
                if (ctrl != null && ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes.Count > 0)
                {
                    aObjRef = ctrl.DataSet.GetFirstSelectedRow().Reference;
                }

                ctrl = aView.FindControl("QuestionaryName");
                if (!AlfaReference.IsNullOrEmpty(aRef))
                {
                    AlfaSql sqlQuestionary = new AlfaSql("Questionary", "Name", "");
                    sqlQuestionary.Where = " RefStr = '" + aRef + "' ";
                    AlfaDataSet dsQuestionary = Cntx.GetDataSet(sqlQuestionary);
                    
                    if (ctrl != null)
                    {
                        // The Name is taken from the row whose reference equals the base
                        // reference, and the query selects only rows with that reference.
                        AlfaValue value = dsQuestionary.GetValueByRowRef(aRef, "Name");
                        ctrl.Data = (string)value.Datum;
                    }
                }

                ctrl = aView.FindControl("IsCollaborative");
                if (ctrl != null)
                {
                    // Only the true case is written, so a non-collaborative questionnaire leaves
                    // the control's existing data.
                    if (isCollaborative)
                    {
                        ctrl.Data = "True";
                    }                    
                }
                ctrl = aView.FindControl("Compute");
                if (ctrl != null)
                {
                    string strVal = Cntx.GetStrValue(aRef, "Status");
                    AlfaReleaseStatusDef aStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("Questionary");
                    if (aStatusDef != null)
                    {
                        // Both status strings are translated before comparing, so they match by
                        // translated text. Compute is hidden only while the questionnaire still
                        // has its default status and the object, or in non-collaborative mode the
                        // user, is missing. Any other status keeps it visible.
                        if (Tr.TranslateMM(strVal) == Tr.TranslateMM(aStatusDef.DefaultStatus))
                        {
                            if (AlfaReference.IsNullOrEmpty(aObjRef) || (!isCollaborative && AlfaReference.IsNullOrEmpty(aPersonRef)))
                            {
                                ctrl.Visible = false;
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

        /// <summary>
        /// Repeats the selection reading of OnEnterView, including disabling cmbUser. It has no try
        /// block, so a failure in the lookups or the computation leaves this method as an
        /// exception.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaReference aRef = aView.BaseReference;
            bool isCollaborative = Cntx.GetBoolValue(aRef, "IsCollaborative");
            AlfaReference aPersonRef = AlfaReference.Empty;
            IAlfaControl ctrl = aView.FindControl("cmbUser");
            if (ctrl != null)
            {

                if (isCollaborative)
                {
                    ctrl.Enabled = false;
                }
                else
                {
                    if (ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes.Count > 0)
                    {
                        aPersonRef = ctrl.DataSet.GetFirstSelectedRow().Reference;
                    }
                }
            }

            AlfaReference aObjRef = AlfaReference.Empty;
            ctrl = aView.FindControl("cmbObject");
            if (ctrl != null && ctrl.DataSet != null && ctrl.DataSet.SelectedIndexes.Count > 0)
            {
                aObjRef = ctrl.DataSet.GetFirstSelectedRow().Reference;
            }
            IAlfaControl ctrlResult = aView.FindControl("Result");
            // Without the required selection, computation is refused, with a message when a Result
            // control exists.
            if (AlfaReference.IsNullOrEmpty(aObjRef) || (!isCollaborative && AlfaReference.IsNullOrEmpty(aPersonRef)))
            {
                if (ctrlResult != null)
                {
                    if (!isCollaborative)
                    {
                        ctrlResult.Data = SolTr.Translate("Select Relevant Object and User");
                    }
                    else
                    {
                        ctrlResult.Data = SolTr.Translate("Select Relevant Object");
                    }
                }
                return;
            }
            // The computation is given only the questionnaire reference; the selected object and
            // user serve just as the gate above.
            QuestionnaireIndicatorManager.ComputeQuestionIndicatorScores(Cntx, aView.BaseReference);
            if (ctrlResult != null)
            {
                ctrlResult.Data = SolTr.Translate("The questionnaire indicator scores have been computed.");
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }
        }
    }
}
