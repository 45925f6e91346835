/*
 * Serves an editor view opened on one object and lets the current user answer that object's open
 * questionnaire indicators. OnEnterView must run first. It queries the indicators, drops the ones
 * reported not relevant, and fills the shared datasets. OnGetQuestionary and OnGetQuestionSet turn
 * those datasets into filter combos, and OnGetQuestions turns them into a sorted tree of
 * questionnaire, question set, question and indicator rows. Inline edits arrive through
 * OnMasterPropertyValueChanged and SaveCell saves each one in its own transaction. OnExitView
 * writes the rows of the "dsSteps" control once more. Conditional target questions are
 * highlighted, and are cleared or removed when their source answer rules them out.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ITPlanSolution
{
    /// <summary>
    /// The attribute registers the class as an editor handler. The framework calls the attributed
    /// methods, and the fields below keep state between those calls for as long as this handler
    /// instance lives.
    /// </summary>
    [AlfaCore.AlfaClassAttribute("EditorHandler")]
    public class QUESY_Answer_Editor_Editorhandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Label of the placeholder entry put at the end of single-choice answer lists and used as
        /// the multi-select display row. ActualizeUpdateInfo removes its translated form from the
        /// parsed selection text so the placeholder never counts as an answer.
        /// </summary>
        private const string NONE = "";
        /// <summary>
        /// Set in OnEnterView and used only there, to read whether the class and its AnswerText and
        /// Comment properties allow translation.
        /// </summary>
        AlfaClass QI_Class = null;
        /// <summary>
        /// One row per open indicator returned by the query in OnEnterView. Row references come
        /// from REFSTR, which lets RemoveRows drop rows by reference. The added INTERNAL_SortColumn
        /// holds the key that SortQuestionIndicators writes and sorts by.
        /// </summary>
        AlfaDataSet allQuestionIndicators = new AlfaDataSet();
        /// <summary>
        /// Distinct questionnaire and question set pairs found among the loaded indicators. Both
        /// combo handlers read this dataset, so it must be filled by OnEnterView before they are
        /// asked for data.
        /// </summary>
        AlfaDataSet allQuestionSetRefs = new AlfaDataSet();
        /// <summary>
        /// Distinct questionnaire references of the loaded indicators. They are passed to the
        /// manager calls that decide which indicators are not relevant and which are conditional
        /// targets.
        /// </summary>
        AlfaRefArray selected_questionnaires = new AlfaRefArray();
        /// <summary>
        /// Text handed to the control served by OnGetLastMessage.
        /// </summary>
        string lastMsg = NONE;
        /// <summary>
        /// Active tree order. SortQuestionIndicators overwrites it from the view context value
        /// "SortBy" each time it runs, so the context value takes priority over this field.
        /// </summary>
        QuestionnaireIndicatorManager.CustomEvReportSortType sortedBy = QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Object_Question;
        /// <summary>
        /// Starts true so the first OnGetQuestions sorts. Each sort action sets it again, and it is
        /// cleared only after a sort completes without an exception.
        /// </summary>
        bool sortChanged = true;
        /// <summary>
        /// True when the indicator class enables instance translation and its AnswerText property
        /// is translatable.
        /// </summary>
        bool bFreeAnswerTranslatable = false;
        /// <summary>
        /// True only when Comment or AnswerText is translatable and the data culture is neither the
        /// invariant culture nor the base of the default culture. Example: when the data culture
        /// equals the default culture's base, this stays false and edits write the plain value
        /// instead of a per-culture translation.
        /// </summary>
        bool bIsTranslationCulture = false;
        /// <summary>
        /// Same test as the AnswerText flag, applied to the Comment property.
        /// </summary>
        bool bCommentTranslatable = false;

        /// <summary>
        /// Caches used by SortQuestionIndicators, keyed by reference, so each name or sort number
        /// is read once. This one holds questionnaire names padded on the right to 300 characters.
        /// </summary>
        Hashtable hashQuestionaryName = new Hashtable();
        /// <summary>
        /// Question SortNumber values padded on the left with zeros to 4 characters.
        /// </summary>
        Hashtable hashQuestionSortNumber = new Hashtable();
        /// <summary>
        /// SortNumberNum of the row that a question set's A_REF points to, padded on the left with
        /// zeros to 8 characters.
        /// </summary>
        Hashtable hashQuestionSetSortNumberNum = new Hashtable();
        /// <summary>
        /// Object images from GetInstanceRefImage, padded on the right to 1000 characters.
        /// </summary>
        Hashtable hashObjectName = new Hashtable();
        /// <summary>
        /// Set when ActualizeUpdateInfo throws during OnExitView. The next
        /// OnMasterPropertyValueChanged consumes it: that call only requests a rescan and skips the
        /// edit.
        /// </summary>
        bool bOnExitFailed = false;

        /// <summary>
        /// Loads everything the other handlers read. It resets the exit flag, computes the
        /// translation flags, runs the indicator query, removes non-relevant rows and builds the
        /// distinct questionnaire and question set pairs. Any exception is stored in the view's
        /// error state, and the fields keep whatever was assigned before the failure.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnEnterView)]
        public override void OnEnterView(IAlfaView aView)
        {
            // The base handler is entered before this handler reads the view or the context.
            base.OnEnterView(aView);
            // A new view entry starts without a pending failed exit.
            bOnExitFailed = false;
            QI_Class = Cntx.ModelSource.FindClassByName("QuestionaryIndicator");
            bFreeAnswerTranslatable = QI_Class.EnableInstanceTranslation && QI_Class.GlobalProperties.Find("AnswerText").Translatable;
            bCommentTranslatable = QI_Class.EnableInstanceTranslation && QI_Class.GlobalProperties.Find("Comment").Translatable;
            // Either property has to be translatable for edits to go to the current culture's
            // translation. Even then, the invariant culture and the default base culture keep
            // writing plain values.
            bIsTranslationCulture = (bCommentTranslatable || bFreeAnswerTranslatable) && (Cntx.ModelSource.DataCulture != AlfaMultiCultureManager.Invariant) && (Cntx.ModelSource.DataCulture != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture);
            // The view's base reference is the object whose indicators are listed. It is matched
            // against A_OBJECT in both parts of the query.
            AlfaReference aReference = aView.BaseReference; // Questionary
            AlfaReference userRef = Cntx.ModelSource.User.Reference;
            AlfaInstance obj = Cntx.ModelSource.GetInstance(aView.BaseReference);
            // When the "Questionary" release definition has an approved status, both query parts
            // and the combo name lookup accept only questionnaires in that status. Without one, no
            // status filter is applied.
            AlfaReleaseStatusDef releaseDef = Cntx.ModelSource.ReleaseStatusManager.GetReleaseStatusDef("Questionary");
            string lastReleaseStatus = "";
            if (releaseDef != null && !string.IsNullOrEmpty(releaseDef.ApprovedStatus))
            {
                lastReleaseStatus = releaseDef.ApprovedStatus;
            }
            try
            {
                allQuestionSetRefs = new AlfaDataSet("QUESTIONARY,QUESTIONSET", "QUESTIONARY,QUESTIONSET");
                // Builds a UNION of two selects over the same columns. The first takes indicators
                // assigned directly to the user through A_USER in non-collaborative
                // questionnaires, where ISCOLLABORATIVE is 0 or null. The second takes indicators
                // of collaborative questionnaires where an AllowedUsers relation links the
                // indicator to the user. Both keep only indicators that are not completed and
                // whose questionnaire target date is later than now. The date literal is produced
                // for the current database driver type.
                string sql = "SELECT * FROM ( ";
                sql += " SELECT QI.*, QY.ISCOLLABORATIVE FROM QUESTIONARY QY, QUESTIONARYINDICATOR QI, QUESTION Q WHERE A_OBJECT = '" + aReference + "' ";
                sql += " AND A_USER = '" + userRef + "' AND ( QY.ISCOLLABORATIVE = 0 OR QY.ISCOLLABORATIVE IS NULL ) ";
                sql += " AND (QI.ISCOMPLETED IS NULL OR QI.ISCOMPLETED = 0) AND Q.REFSTR = QI.QUESTION ";
                sql += " AND QY.REFSTR = QI.QUESTIONARY AND QY.TARGETDATE > " + AlfaSql.GetDateTimeSql(System.DateTime.Now, Cntx.ModelSource.DB.DriverType);
                if (!string.IsNullOrEmpty(lastReleaseStatus))
                {
                    sql += " AND QY.STATUS = '" + lastReleaseStatus + "' ";
                }
                // UNION rather than UNION ALL, so an indicator that matches both parts appears
                // once.
                sql += " UNION \r\n";
                sql += " SELECT QI.*, QY.ISCOLLABORATIVE FROM RELATIONS R, QUESTIONARY QY, QUESTIONARYINDICATOR QI, QUESTION Q WHERE A_OBJECT = '" + aReference + "' ";
                sql += " AND QY.ISCOLLABORATIVE = 1 AND R.PROPERTY = 'AllowedUsers' AND R.FROMREF = QI.REFSTR AND R.TOREF = '" + userRef + "' ";
                sql += " AND (QI.ISCOMPLETED IS NULL OR QI.ISCOMPLETED = 0) AND Q.REFSTR = QI.QUESTION ";
                sql += " AND QY.REFSTR = QI.QUESTIONARY AND QY.TARGETDATE > " + AlfaSql.GetDateTimeSql(System.DateTime.Now, Cntx.ModelSource.DB.DriverType);
                if (!string.IsNullOrEmpty(lastReleaseStatus))
                {
                    sql += " AND QY.STATUS = '" + lastReleaseStatus + "' ";
                }
                // The outer ORDER BY gives questionnaire, question set, question order.
                // SortQuestionIndicators later replaces this order before the tree is built.
                sql += " ) TMP ORDER BY TMP.QUESTIONARY, TMP.QUESTIONSET, TMP.QUESTION ";
                allQuestionIndicators = Cntx.ModelSource.GetDataSetSql(sql);
                // Row references are taken from REFSTR so that RemoveRows and the tree rows can
                // address indicators by reference.
                allQuestionIndicators.SetRowReferenceFromColumn("REFSTR");
                selected_questionnaires = allQuestionIndicators.GetColumnRefArray("QUESTIONARY");
                // The reference array may repeat a questionnaire once per indicator, so duplicates
                // are removed before it is used as a questionnaire list.
                selected_questionnaires.RemoveDuplications();

                // Empty sort key column, filled by SortQuestionIndicators.
                allQuestionIndicators.AddColumn("INTERNAL_SortColumn", AlfaValueType.String, true);

                AlfaRefArray notReleventQuestionIndicators = new AlfaRefArray();
                // The manager decides per questionnaire which indicators do not apply. A null
                // result leaves every loaded row in place.
                notReleventQuestionIndicators = QuestionnaireIndicatorManager.NotRelevantQuestionIndicators(Cntx.ModelSource, selected_questionnaires);
                if (notReleventQuestionIndicators != null)
                {
                    allQuestionIndicators.RemoveRows(notReleventQuestionIndicators);
                }
                AlfaStrArray addedQuests = new AlfaStrArray();

                // Walks the rows from last to first, so the pairs appear in reverse query order.
                // Example: rows (Q1,S1),(Q1,S2) give the pair rows (Q1,S2) then (Q1,S1), and the
                // combos list them that way.
                for (int i = allQuestionIndicators.Count - 1; i >= 0; i--)
                {
                    AlfaReference qIndRef = allQuestionIndicators.GetReference(i, "REFSTR");
                    allQuestionIndicators[i].Reference = qIndRef;

                    AlfaReference questionnaireRef = allQuestionIndicators.GetReference(i, "QUESTIONARY");
                    AlfaReference questionSetRef = allQuestionIndicators.GetReference(i, "QUESTIONSET");
                    // The key joins the two reference strings with an underscore, for example
                    // "Q1_S2". A pair already recorded is skipped, so each pair is added once
                    // however many indicators share it.
                    string key = questionnaireRef.ToString() + "_" + questionSetRef.ToString();
                    if (addedQuests.Contains(key))
                    {
                        continue;
                    }

                    allQuestionSetRefs.AddEmptyRow();
                    allQuestionSetRefs.PutValue(allQuestionSetRefs.Count - 1, "QUESTIONARY", questionnaireRef);
                    allQuestionSetRefs.PutValue(allQuestionSetRefs.Count - 1, "QUESTIONSET", questionSetRef);
                    addedQuests.Add(key);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported through the view. The datasets may stay partly filled, and
                // later handlers read them as they are.
                aView.ErrorState.Set(ex, AppError.None);
            }

        }

        /// <summary>
        /// Disables the sort button that matches the active order and enables the other one, so
        /// only a change of order can be requested. Buttons that are not found, and a null object,
        /// are skipped.
        /// </summary>
        private void EnableButtons(AlfaPresentationDataSet anObject)
        {
            if (anObject != null)
            {
                AlfaButton bt = anObject.FindButtonByName("SortBy_QS_O_Q");
                if (bt != null)
                {
                    bt.Enabled = sortedBy != QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Object_Question;
                }
                bt = anObject.FindButtonByName("SortBy_QS_Q_O");
                if (bt != null)
                {
                    bt.Enabled = sortedBy != QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Question_Object;
                }
            }
        }

        /// <summary>
        /// Fills the questionnaire filter combo. It holds an empty first row, then one row per
        /// distinct questionnaire in allQuestionSetRefs, with the row reference set to the
        /// questionnaire. The name is looked up per questionnaire; when the lookup returns nothing,
        /// the row keeps its reference but has no name.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
        public void OnGetQuestionary(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = new AlfaDataSet("Name");
                ds.AddEmptyRow();
                // The pair dataset repeats a questionnaire once per question set, so this list
                // keeps each questionnaire to one combo row.
                AlfaRefArray executedQuestionarties = new AlfaRefArray();
                for (int i = 0; i < allQuestionSetRefs.Count; i++)
                {
                    AlfaReference questionnaireRef = allQuestionSetRefs.GetReference(i, "QUESTIONARY");
                    if (!executedQuestionarties.Contains(questionnaireRef))
                    {
                        ds.AddEmptyRow();
                        ds[ds.Count - 1].Reference = questionnaireRef;
                        AlfaSql sqry = new AlfaSql("Questionary", "Name");
                        // The Where clause is built in pieces. The opening parenthesis here is
                        // closed after the optional status condition, giving for example " (
                        // RefStr = '<ref>' AND Status = '<status>' ) ".
                        sqry.Where = " ( RefStr = '" + questionnaireRef.ToString() + "'";
                        // The release definition is read again for every questionnaire, and a name
                        // is found only when the questionnaire has the approved status.
                        AlfaReleaseStatusDef releaseDef = Cntx.ModelSource.ReleaseStatusManager.GetReleaseStatusDef("Questionary");
                        if (releaseDef != null && !string.IsNullOrEmpty(releaseDef.ApprovedStatus))
                        {
                            sqry.Where += " AND Status = '" + releaseDef.ApprovedStatus + "'";
                        }
                        sqry.Where += " ) ";
                        AlfaDataSet dsQry = Cntx.ModelSource.GetDataSet(sqry);
                        if (dsQry.Count > 0)
                        {
                            ds.SetValue(ds.Count - 1, "Name", dsQry.GetValue(0, "Name"));
                        }
                        executedQuestionarties.Add(questionnaireRef);
                    }
                }
                // Pre-selects the questionnaire stored under "Questionnaire" in the view's context
                // reference, so the filter is kept when the combo is rebuilt.
                ds.Select(Cntx.GetRefValue(aView.ContextReference, "Questionnaire"), true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.None);
            }
        }
        /// <summary>
        /// Fills the question set filter combo. It shows only the sets of the questionnaire
        /// selected in the "questionary" control, so that control's data must exist first. With no
        /// questionnaire selected, the combo holds only its empty row.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
        public void OnGetQuestionSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaRefArray selectedQuestionnaire = aView.FindControl("questionary").DataSet.Selection;
                AlfaReference selectedQuestionnaireRef = AlfaReference.Empty;
                if (selectedQuestionnaire.Count > 0)
                {
                    // Only the first selected questionnaire is used.
                    selectedQuestionnaireRef = selectedQuestionnaire[0];
                }

                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);
                ds.AddEmptyRow();
                if (!AlfaReference.IsNullOrEmpty(selectedQuestionnaireRef))
                {
                    for (int j = 0; j < allQuestionSetRefs.Count; j++)
                    {
                        AlfaReference questionSetRef = allQuestionSetRefs.GetReference(j, "QUESTIONSET");
                        AlfaReference questionnaireRef = allQuestionSetRefs.GetReference(j, "QUESTIONARY");

                        // References are compared by their string form, the same way
                        // OnGetQuestions filters.
                        if (selectedQuestionnaireRef.ToString() == questionnaireRef.ToString())
                        {
                            // The set's display name comes from the QuestionSet row that A_REF
                            // points to. The combo row itself carries the indicator's QUESTIONSET
                            // value, which is what OnGetQuestions compares against. Pairs without
                            // an A_REF get no row.
                            AlfaReference questinSetForQuestionaryRef = Cntx.GetRefValue(questionSetRef, "A_REF");
                            if (!AlfaReference.IsNullOrEmpty(questinSetForQuestionaryRef))
                            {
                                ds.AddEmptyRow();
                                ds[ds.Count - 1].Reference = questionSetRef;
                                AlfaSql sqry = new AlfaSql("QuestionSet", "Name");
                                sqry.Where = " RefStr = '" + questinSetForQuestionaryRef.ToString() + "'";
                                AlfaDataSet dsQry = Cntx.ModelSource.GetDataSet(sqry);
                                if (dsQry.Count > 0)
                                {
                                    ds.SetValue(ds.Count - 1, "Name", dsQry.GetValue(0, "Name"));
                                }
                            }
                        }
                    }
                }
                // Pre-selects the set stored under "QuestionSet" in the view's context reference.
                ds.Select(Cntx.GetRefValue(aView.ContextReference, "QuestionSet"), true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.None);
            }
        }

        /// <summary>
        /// Returns references of Answer rows whose AnswerSet equals aGroup. With an empty group no
        /// Where is set, so every Answer row is read. With a name list, only rows whose Name is in
        /// it are kept. Duplicates are removed before returning. OnGetQuestions calls it with the
        /// question's Range.
        /// </summary>
        public AlfaRefArray GetAnswerRefs(AlfaReference aGroup, AlfaStrArray answerNames = null)
        {
            AlfaRefArray ret = new AlfaRefArray();

            AlfaSql sql = new AlfaSql("Answer", "Name", "SortNumberNum");
            if (!AlfaReference.IsNullOrEmpty(aGroup))
            {
                sql.Where = " AnswerSet = '" + aGroup.ToString() + "'";
            }
            AlfaDataSet dsTmp = Cntx.ModelSource.GetDataSet(sql);

            if (answerNames != null)
            {
                for (int i = 0; i < dsTmp.Count; i++)
                {
                    if (answerNames.Contains((string)dsTmp.GetString(i, "Name")))
                    {
                        ret.Add(dsTmp[i].Reference);
                    }
                }
            }
            else
            {
                ret = dsTmp.GetRowsReferences();
            }
            ret.RemoveDuplications();
            return ret;
        }

        /// <summary>
        /// Entry point for inline edits. After a failed exit it only clears the flag and asks for a
        /// rescan, so the view is refreshed instead of processing that change. Otherwise only the
        /// "Submit" action is handled.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.ViewHandler, AlfaMethodNames.OnMasterPropertyValueChanged)]
        public void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            if (bOnExitFailed)
            {
                bOnExitFailed = false;// if the OnExitView method has failed, then set the bOnExit to false and set the View to be dirty
                anInfo.RescanAfterExecution = true;
                return;
            }
            if (anInfo.Name == "Submit")
            {
                HandleFieldEdit(anObject, anInfo);
                return;
            }
        }

        /// <summary>
        /// Handles the two sort menu actions and ignores any other action name. It sets the order,
        /// disables the chosen entry and enables the other under the "SortOptions" button, and
        /// marks the tree for resorting.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.ViewHandler, AlfaMethodNames.ON_EXECUTE_ACTION)]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "SortBy_QS_O_Q":
                        sortedBy = QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Object_Question;
                        AlfaButton btn = anObject.Buttons.FindByName("SortOptions");
                        if (btn != null)
                        {
                            AlfaButton innerBtn = btn.MenuItems.FindByName(anInfo.Name);
                            if (innerBtn != null)
                            {
                                innerBtn.Enabled = false;
                            }
                            innerBtn = btn.MenuItems.FindByName("SortBy_QS_Q_O");
                            if (innerBtn != null)
                            {
                                innerBtn.Enabled = true;
                            }
                        }

                        sortChanged = true;
                        // Storing the order's name in the view context is required.
                        // SortQuestionIndicators parses the order from the context, and without
                        // this value it would fall back to the default order.
                        Cntx.PutValue(((AlfaPresentationObject)anObject.View).ContextReference, "SortBy", sortedBy.ToString());
                        break;
                    case "SortBy_QS_Q_O":
                        sortedBy = QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Question_Object;
                        AlfaButton btn2 = anObject.Buttons.FindByName("SortOptions");
                        if (btn2 != null)
                        {
                            AlfaButton innerBtn = btn2.MenuItems.FindByName(anInfo.Name);
                            if (innerBtn != null)
                            {
                                innerBtn.Enabled = false;
                            }

                            innerBtn = btn2.MenuItems.FindByName("SortBy_QS_O_Q");
                            if (innerBtn != null)
                            {
                                innerBtn.Enabled = true;
                            }
                        }
                        sortChanged = true;
                        Cntx.PutValue(((AlfaPresentationObject)anObject.View).ContextReference, "SortBy", sortedBy.ToString());
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.None);
            }
        }

        /// <summary>
        /// Processes each changed cell of the latest update. For a cell with a choice range, it
        /// first clears the range's selection and then selects every line of the new text by its
        /// display value, so the range mirrors what the user picked. SaveCell then persists the
        /// cell. Cells without a range go to SaveCell unchanged.
        /// </summary>
        private void HandleFieldEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            var lastestUpdateInfos = anObject.LatestUpdateInfo;
            if (lastestUpdateInfos == null || !lastestUpdateInfos.Any())
            {
                return;
            }

            for (int i = 0; i < lastestUpdateInfos.Count; i++)
            {
                CellUpdateInfo cellUpdateInfo = lastestUpdateInfos.ElementAt(i);
                if (cellUpdateInfo.CellInfo.Range != null)
                {
                    cellUpdateInfo.CellInfo.Range.SelectAll(false);
                    List<string> selections = new List<string>();
                    AlfaValue newValue = cellUpdateInfo.NewValue;
                    if (newValue != null && newValue.Defined())
                    {
                        // Example: the text "Yes\r\nNo" yields the parts "Yes" and "No", and each
                        // one is selected in the range. StringSplitOptions.None keeps empty parts,
                        // so a trailing line break adds an empty entry.
                        string[] delimiter = new string[] { "\r\n" };
                        string s = "";
                        if (newValue != null && newValue.Defined())
                        {
                            s = newValue.Datum.ToString();
                        }
                        string[] parts = s.Split(delimiter, StringSplitOptions.None);

                        selections.AddRange(parts);
                    }
                    for (int j = 0; j < selections.Count; j++)
                    {
                        cellUpdateInfo.CellInfo.Range.Select(selections[j], true);
                    }

                    // remove the empty selection in order to avoid errors even if all the values were removed 
                    if (selections.Count == 0)
                    {
                        // With no defined new value nothing was selected, so an empty-string
                        // selection is made instead. The range then ends with a selection even
                        // when all answers were removed.
                        cellUpdateInfo.CellInfo.Range.Select(string.Empty, true);
                    }
                }

                SaveCell(anObject.DataSet, cellUpdateInfo);
            }
        }

        /// <summary>
        /// Clears the stored data of every row whose SourceQuestion_Internal equals aRef. aRef is
        /// the source indicator whose answer was just cleared, and these rows are its dependent
        /// targets. Datasets without that column are left alone. The comparison uses the reference
        /// equality operator.
        /// </summary>
        private void ClearNonRelevantRowCellsForSource(AlfaDataSet ds, AlfaReference aRef)
        {
            if (ds != null)
            {
                if (!ds.Columns.Contains("SourceQuestion_Internal"))
                {
                    return;
                }
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetReference(i, "SourceQuestion_Internal") == aRef)
                    {
                        ClearNonRelevantRowCells(ds, ds[i].Reference);
                    }
                }
            }
        }
        /// <summary>
        /// Clears the persisted data of the indicator behind one tree row. It returns false only
        /// when the dataset is null or no row has that reference, and true otherwise, even if a
        /// transaction failed. Only editable cells are considered: those with cell info that is not
        /// read-only. Each cleared field gets its own transaction, and a failure is logged and
        /// ended without commit. The dataset values themselves are not changed here.
        /// </summary>
        private bool ClearNonRelevantRowCells(AlfaDataSet ds, AlfaReference aRef)
        {
            if (ds == null)
            {
                return false;
            }
            AlfaDataSetRow toUpdateRow = ds.Rows.FindRowByReference(aRef);
            if (toUpdateRow == null)
            {
                return false;
            }
            for (int col = 0; col < ds.Columns.Count; col++)
            {
                string colName = ds.Columns[col];
                AlfaDataSetCellInfo cellInfo = toUpdateRow.GetCellInfo(col);
                if (cellInfo == null || cellInfo.ReadOnly)
                {
                    continue;
                }

                if (cellInfo.Range != null)
                {
                    // A choice Answer cell. Every Answer relation is removed, the Answer value is
                    // cleared and the indicator is marked not completed.
                    if (colName == "Answer")
                    {
                        bool bCompleted = false;
                        Cntx.StartTransaction();
                        try
                        {

                            AlfaInstance toUpdateObj = Cntx.GetInstanceForUpdate(aRef);
                            AlfaRefArray currentAnswerRefs = Cntx.GetRefArrayValue(aRef, "Answer");
                            if (currentAnswerRefs != null)
                            {
                                for (int j = 0; j < currentAnswerRefs.Count; j++)
                                {
                                    Cntx.ModelSource.RemoveRelation(aRef, "Answer", currentAnswerRefs[j]);
                                }
                            }
                            toUpdateObj.ClearValue("Answer");
                            toUpdateObj.PutValue("IsCompleted", false);
                            bCompleted = true;
                        }
                        catch (Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message);
                        }
                        finally
                        {
                            Cntx.EndTransaction(bCompleted);
                        }
                    }
                }
                else
                {
                    // A plain cell. Comment clears Comment, and an Answer cell without a range is
                    // a free-text answer, so it clears AnswerText. Only the Answer case also
                    // resets IsCompleted. Both use ClearValue, not the per-culture translation
                    // clear.
                    string aName = "";
                    if (colName == "Comment")
                    {
                        aName = "Comment";
                    }
                    if (colName == "Answer")
                    {
                        aName = "AnswerText";
                    }
                    if (!string.IsNullOrEmpty(aName))
                    {
                        bool bCompleted = false;
                        Cntx.StartTransaction();
                        try
                        {
                            AlfaInstance toUpdateObj = Cntx.GetInstanceForUpdate(aRef);
                            toUpdateObj.ClearValue(aName);
                            if (colName == "Answer")
                            {
                                toUpdateObj.PutValue("IsCompleted", false);
                            }
                            bCompleted = true;
                        }
                        catch (Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message);
                        }
                        finally
                        {
                            Cntx.EndTransaction(bCompleted);
                        }
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Persists one edited cell of an indicator row. It returns false when the dataset is null,
        /// the cell is unchanged, or the row reference is empty or not of the QuestionaryIndicator
        /// class. That last check excludes the grouping rows, whose references use a negated class
        /// id. Any other column returns true without writing.
        /// </summary>
        private bool SaveCell(AlfaDataSet ds, CellUpdateInfo cellUpdateInfo)
        {
            if (ds == null)
            {
                return false;
            }
            int classId = Cntx.GetClassId("QuestionaryIndicator");
            if (!cellUpdateInfo.IsChanged)
            {
                return false;
            }
            AlfaReference aRef = cellUpdateInfo.Row.Reference;
            if (AlfaReference.IsNullOrEmpty(aRef) || classId != aRef.ClassId)
            {
                return false;
            }
            int colIndex = cellUpdateInfo.CellInfo.Col;
            string colName = ds.Columns[colIndex];
            AlfaDataSetCellInfo cellInfo = cellUpdateInfo.CellInfo;
            AlfaValue newValue = cellUpdateInfo.NewValue;
            // Comment: trimmed text is written. Non-empty text in a translation culture sets the
            // plain value only when none is defined yet, then stores the culture's translation.
            // Empty text clears either that translation or the plain value.
            if (colName == "Comment")
            {
                string s = "";
                if (newValue != null && newValue.Defined())
                {
                    s = newValue.Datum.ToString();
                }
                bool bSaved = false;
                Cntx.StartTransaction();
                try
                {
                    AlfaInstance toUpdObj = Cntx.GetInstanceForUpdate(aRef);
                    // Whitespace-only input counts as empty, so a comment of "   " clears the
                    // stored value.
                    if (!string.IsNullOrEmpty(s.Trim()))
                    {
                        if (bCommentTranslatable && bIsTranslationCulture)
                        {
                            AlfaValue cVal = toUpdObj.GetValue("Comment");
                            if (cVal == null || !cVal.Defined())
                            {
                                toUpdObj.PutValue("Comment", s.Trim());
                            }
                            toUpdObj.PutValueTranslation("Comment", s.Trim(), Cntx.ModelSource.DataCulture);
                        }
                        else
                        {
                            toUpdObj.PutValue("Comment", s.Trim());
                        }
                    }
                    else
                    {
                        if (bCommentTranslatable && bIsTranslationCulture)
                        {
                            toUpdObj.ClearValueTranslation("Comment", Cntx.ModelSource.DataCulture);
                        }
                        else
                        {
                            toUpdObj.ClearValue("Comment");
                        }
                    }
                    bSaved = true;
                }
                catch (Exception e)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e.Message);
                }
                finally
                {
                    Cntx.EndTransaction(bSaved);
                }
            }

            if (colName == "Answer")
            {
                AlfaReference questionRef = Cntx.GetRefValue(aRef, "Question");
                // A free-text question stores AnswerText and returns here. The choice logic below
                // is not reached for it.
                if (Cntx.GetBoolValue(questionRef, "EnablesFreeFormTextAnswers"))
                {
                    bool bSaved = false;
                    Cntx.StartTransaction();
                    try
                    {
                        AlfaInstance toUpdObj = Cntx.GetInstanceForUpdate(aRef);
                        string s = "";
                        if (newValue != null && newValue.Defined())
                        {
                            s = newValue.Datum.ToString();
                        }
                        if (!string.IsNullOrEmpty(s.Trim()))
                        {
                            // Same translation rule as Comment. In a translation culture, the
                            // first non-empty text also becomes the plain value when that value is
                            // undefined.
                            if (bIsTranslationCulture && bFreeAnswerTranslatable)
                            {
                                AlfaValue ansVal = toUpdObj.GetValue("AnswerText");
                                if (ansVal == null || !ansVal.Defined())
                                {
                                    toUpdObj.PutValue("AnswerText", s.Trim());
                                }
                                toUpdObj.PutValueTranslation("AnswerText", s.Trim(), Cntx.ModelSource.DataCulture);
                            }
                            else
                            {
                                toUpdObj.PutValue("AnswerText", s.Trim());
                            }
                        }
                        else
                        {
                            if (bIsTranslationCulture && bFreeAnswerTranslatable)
                            {
                                toUpdObj.ClearValueTranslation("AnswerText", Cntx.ModelSource.DataCulture);
                            }
                            else
                            {
                                toUpdObj.ClearValue("AnswerText");
                            }
                        }
                        // Completion counts as set when the trimmed new text is not empty or any
                        // translation exists.
                        AlfaValue ansTextValue = toUpdObj.GetValue("AnswerText");
                        if (ansTextValue != null && (!string.IsNullOrEmpty(s.Trim()) || ansTextValue.TranslationDefined()))
                        {
                            toUpdObj.PutValue("IsCompleted", true);
                        }
                        else
                        {
                            toUpdObj.PutValue("IsCompleted", false);
                        }
                        bSaved = true;
                    }
                    catch (Exception e)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e.Message);
                    }
                    finally
                    {
                        Cntx.EndTransaction(bSaved);
                    }
                    return true;
                }

                // Choice answer. The new selection, with the empty reference removed, is compared
                // with the stored Answer references after both are sorted. Only a difference
                // causes a write. Example: stored [A,B] and selected [B,A] both sort to the same
                // string, so nothing is written.
                AlfaRefArray currSelection = new AlfaRefArray();
                bool bClearAllAnswers = false;
                if (cellInfo != null && !cellInfo.ReadOnly)
                {
                    // Read-only cells are never saved. The selection comes from the range that
                    // HandleFieldEdit has just updated.
                    currSelection = cellInfo.Range.Selection;
                    currSelection.Remove(AlfaReference.Empty);
                    // Get current selected Answer
                    AlfaRefArray currSelectedAnswerRefs = Cntx.GetRefArrayValue(aRef, "Answer");
                    if (currSelectedAnswerRefs == null)
                    {
                        currSelectedAnswerRefs = new AlfaRefArray();
                    }
                    if (currSelection == null)
                    {
                        currSelection = new AlfaRefArray();
                    }
                    currSelectedAnswerRefs.Sort();
                    currSelection.Sort();
                    if (currSelection.ToString() != currSelectedAnswerRefs.ToString())
                    {
                        // Different selection --> must update
                        bool bSaved = false;
                        Cntx.StartTransaction();
                        try
                        {
                            AlfaInstance toUpdObj = Cntx.GetInstanceForUpdate(aRef);
                            // A non-empty selection replaces all Answer relations, stores the
                            // array and marks the indicator completed. The row's IsCompleted
                            // column is updated too when the dataset has one.
                            if (currSelection != null && currSelection.Count > 0)
                            {
                                // Remove existing relations
                                AlfaRefArray currentAnswerRefs = Cntx.GetRefArrayValue(aRef, "Answer");
                                if (currentAnswerRefs != null)
                                {
                                    for (int j = 0; j < currentAnswerRefs.Count; j++)
                                    {
                                        Cntx.ModelSource.RemoveRelation(aRef, "Answer", currentAnswerRefs[j]);
                                    }
                                }
                                for (int j = 0; j < currSelection.Count; j++)
                                {
                                    if (!AlfaReference.IsNullOrEmpty(currSelection[j]))
                                    {
                                        Cntx.ModelSource.AddRelation(aRef, "Answer", currSelection[j]);
                                    }
                                }
                                toUpdObj.PutValue("Answer", currSelection);
                                toUpdObj.PutValue("IsCompleted", true);
                                bClearAllAnswers = false;
                                if (ds.Columns.Contains("IsCompleted"))
                                {
                                    ds.PutValue(cellUpdateInfo.Row.RowID, "IsCompleted", true);
                                }
                            }
                            else
                            {
                                // Remove existing relations
                                AlfaRefArray currentAnswerRefs = Cntx.GetRefArrayValue(aRef, "Answer");
                                if (currentAnswerRefs != null)
                                {
                                    for (int j = 0; j < currentAnswerRefs.Count; j++)
                                    {
                                        Cntx.ModelSource.RemoveRelation(aRef, "Answer", currentAnswerRefs[j]);
                                    }
                                }
                                // An empty selection removes every relation and marks the
                                // indicator not completed. bClearAllAnswers then triggers clearing
                                // of dependent target rows.
                                toUpdObj.ClearValue("Answer");
                                toUpdObj.PutValue("IsCompleted", false);
                                bClearAllAnswers = true;
                                if (ds.Columns.Contains("IsCompleted"))
                                {
                                    ds.PutValue(cellUpdateInfo.Row.RowID, "IsCompleted", false);
                                }
                            }
                            bSaved = true;
                        }
                        catch (Exception e)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e.Message);
                        }
                        finally
                        {
                            Cntx.EndTransaction(bSaved);
                        }

                        // if the current answer of the target question was cleared, clear the dependent rows as well
                        if (bClearAllAnswers)
                        {
                            // This runs after the transaction has ended, so each dependent row is
                            // cleared in its own transaction.
                            ClearNonRelevantRowCellsForSource(ds, aRef);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Orders allQuestionIndicators by a composite string key. The key is the questionnaire
        /// name padded to 300, then the question set number padded to 8, then either object image
        /// plus question number or question number plus object image, depending on sortedBy. An
        /// unknown or missing "SortBy" context value selects the default order. On success it
        /// updates the sort buttons and clears sortChanged. An exception is only logged, so the
        /// next OnGetQuestions tries again.
        /// </summary>
        private void SortQuestionIndicators(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (!Enum.TryParse(anObject.View.GetCntxStrValue("SortBy"), out sortedBy))
                {
                    sortedBy = QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Object_Question;
                }
                for (int i = 0; i < allQuestionIndicators.Count; i++)
                {
                    // Questionary name part
                    AlfaReference qr = allQuestionIndicators.GetReference(i, "QUESTIONARY");
                    // Each part is cached by reference. A cached value is never empty because it
                    // has already been padded, so the lookup runs only once per reference.
                    string qrStr = (string)hashQuestionaryName[qr];
                    if (string.IsNullOrEmpty(qrStr))
                    {
                        qrStr = Cntx.GetStrValue(qr, "Name");
                        if (qrStr == null)
                        {
                            qrStr = "";
                        }
                        // The fixed width makes a plain string comparison group rows by name
                        // before the next part is compared. A name longer than 300 characters is
                        // not cut, and it shifts every later part of its key.
                        if (qrStr.Length < 300)
                        {
                            qrStr = qrStr.PadRight(300, ' ');
                        }
                        hashQuestionaryName[qr] = qrStr;
                    }

                    // Question group part
                    AlfaReference qs = allQuestionIndicators.GetReference(i, "QUESTIONSET");
                    string onumStr = "00000000";
                    if (!AlfaReference.IsNullOrEmpty(qs))
                    {
                        onumStr = (string)hashQuestionSetSortNumberNum[qs];
                        if (string.IsNullOrEmpty(onumStr))
                        {
                            onumStr = "00000000";
                            AlfaReference onRef = Cntx.GetRefValue(qs, "A_REF");
                            if (!AlfaReference.IsNullOrEmpty(onRef))
                            {
                                // Left zero padding makes numbers compare correctly as strings.
                                // Example: "7" and "12" become "00000007" and "00000012", so 7
                                // sorts first, while unpadded "12" would come before "7". A
                                // missing value or a missing A_REF gives "00000000".
                                onumStr = Cntx.GetStrValue(onRef, "SortNumberNum");
                                if (string.IsNullOrEmpty(onumStr))
                                {
                                    onumStr = "00000000";
                                }
                            }
                            onumStr = onumStr.PadLeft(8, '0');
                            hashQuestionSetSortNumberNum[qs] = onumStr;
                        }
                    }

                    // Object part
                    AlfaReference qo = allQuestionIndicators.GetReference(i, "A_OBJECT");
                    string objStr = (string)hashObjectName[qo];
                    if (string.IsNullOrEmpty(objStr))
                    {
                        objStr = QuestionnaireIndicatorManager.GetInstanceRefImage(Cntx, qo, true);
                        if (objStr == null)
                        {
                            objStr = "";
                        }
                        if (objStr.Length < 1000)
                        {
                            // Object images are padded to 1000 characters so that the question
                            // number after them, in the default order, starts at the same position
                            // in every key.
                            objStr = objStr.PadRight(1000, ' ');
                        }
                        hashObjectName[qo] = objStr;
                    }

                    // Question part
                    AlfaReference qu = allQuestionIndicators.GetReference(i, "QUESTION");
                    string qusnStr = (string)hashQuestionSortNumber[qu];
                    if (string.IsNullOrEmpty(qusnStr))
                    {
                        qusnStr = Cntx.GetStrValue(qu, "SortNumber");
                        if (string.IsNullOrEmpty(qusnStr))
                        {
                            qusnStr = "";
                        }
                        // An empty SortNumber becomes "0000", so questions without a number sort
                        // before numbered ones within the same group.
                        qusnStr = qusnStr.PadLeft(4, '0');
                        hashQuestionSortNumber[qu] = qusnStr;
                    }

                    // Build sorting string
                    string sortCol = "";
                    // Example in the default order: "Survey" + 294 spaces, then "00000002", then
                    // the object image padded to 1000, then "0005". The other order swaps the last
                    // two parts.
                    if (sortedBy == QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Object_Question)
                    {
                        sortCol = qrStr + onumStr + objStr + qusnStr;
                    }
                    else
                    {
                        sortCol = qrStr + onumStr + qusnStr + objStr;
                    }
                    allQuestionIndicators.PutValue(i, "INTERNAL_SortColumn", sortCol);
                }

                allQuestionIndicators.SortByColumn("INTERNAL_SortColumn", false);
                EnableButtons(anObject);
                sortChanged = false;
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message);
            }
        }

        /// <summary>
        /// Builds the tree shown to the user from the sorted indicators, applying the questionnaire
        /// and question set combo filters. Levels: a root row, questionnaire rows, question set
        /// rows, one question row per indicator, and under it the editable indicator row. Only that
        /// last row carries the indicator's real reference and is saved by SaveCell. The
        /// highlighting and pruning of conditional targets runs last.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetPresentationData)]
        public void OnGetQuestions(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Resorts only when the order changed or no sort has succeeded yet. Otherwise the
                // earlier order is reused.
                if (sortChanged)
                {
                    SortQuestionIndicators(anObject);
                }
                AlfaClass qiClass = Cntx.ModelSource.FindClassByName("QuestionaryIndicator");
                AlfaDataSet ds = new AlfaDataSet("", "");
                ds.AddColumn("Description", AlfaValueType.Text, false);
                ds.AddColumn("Answer", AlfaValueType.Text, false);
                ds.AddColumn("Comment", AlfaValueType.Text, false);
                ds.AddColumn("TreeNode", AlfaValueType.Text, true);
                ds.AddColumn("IsTargetQuestion", AlfaValueType.Boolean, false);
                // A hidden helper column. SetDSColor fills it with the source indicator of a
                // conditional target row, and the clearing and refresh code reads it back.
                ds.AddColumn("SourceQuestion_Internal", AlfaValueType.Reference, false);

                ds.Info = new AlfaDataSetInfo();
                ds.IsTree = true;
                ds.TreeInfoType = DSTreeInfoType.RowId;
                ds.Info.TreeLevel = 4;
                ds.Info.CreateColInfo(SolTr.Translate(" "), ds.GetColIndex("TreeNode"), 70);
                AlfaDataSetRowInfo RowInfo = DSStyle.GetObjectGroupInfo(ds); // Define RowInfo; Used for grouping

                ds.Info.CreateColInfo(Tr.Translate("Description"), ds.GetColIndex("Description"), 70);
                ds.Info.CreateColInfo(Tr.Translate("Answer"), ds.GetColIndex("Answer"), 70);
                ds.Info.CreateColInfo(Tr.Translate("Comment"), ds.GetColIndex("Comment"), 70);
                ds.Info.CreateColInfo(Tr.Translate("Target in Question Dependency"), ds.GetColIndex("IsTargetQuestion"), 10);

                // Add root node
                AlfaDataSetRow rootRow = ds.AddEmptyRow();
                rootRow.RowInfo = RowInfo;
                rootRow.Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Questionnaires with pending questions"));
                rootRow.IsExpanded = true;
                // The root carries an empty reference, so FindRowByReference lookups for
                // indicators never hit it.
                rootRow.Reference = AlfaReference.Empty;

                AlfaReference currentQuestionary = AlfaReference.Empty;
                AlfaReference currentQuestionSet = AlfaReference.Empty;
                AlfaDataSetRow currQuestionary = null;
                AlfaDataSetRow currQuestionSet = null;
                AlfaDataSetRow currQuestion = null;

                // Only the first selection of each combo is used. An empty reference means no
                // filter at that level.
                AlfaRefArray selectedQuestionnaire = (anObject.View).FindControl("questionary").DataSet.Selection;
                AlfaRefArray selectedQuestionSet = (anObject.View).FindControl("questionSet").DataSet.Selection;
                AlfaReference selectedQuestionnaireRef = null;
                AlfaReference selectedQuestionSetRef = null;

                if (selectedQuestionnaire.Count > 0)
                {
                    selectedQuestionnaireRef = selectedQuestionnaire[0];
                }

                if (selectedQuestionSet.Count > 0)
                {
                    selectedQuestionSetRef = selectedQuestionSet[0];
                }

                for (int i = 0; i < allQuestionIndicators.Count; i++)
                {
                    AlfaReference aRef = allQuestionIndicators.GetReference(i, "QUESTIONSET");
                    AlfaReference aRefQ = allQuestionIndicators.GetReference(i, "QUESTIONARY");
                    // filter data by object selected from combos
                    if (!AlfaReference.IsNullOrEmpty(selectedQuestionSetRef) && aRef.ToString() != selectedQuestionSetRef.ToString())
                    {
                        continue;
                    }
                    if (!AlfaReference.IsNullOrEmpty(selectedQuestionnaireRef) && aRefQ.ToString() != selectedQuestionnaireRef.ToString())
                    {
                        continue;
                    }
                    AlfaReference qiRef = allQuestionIndicators.GetReference(i, "REFSTR");
                    AlfaReference qRef = allQuestionIndicators.GetReference(i, "QUESTION");

                    // Group rows are opened when the questionnaire changes from the previous row.
                    // Because the same questionnaire can come back later in the sorted order,
                    // existing children are first searched by their Tag so the same node is reused
                    // instead of a duplicate being made.
                    if (aRefQ.ToString() != currentQuestionary.ToString())
                    {
                        currQuestionary = null;
                        currentQuestionary = aRefQ;
                        currentQuestionSet = AlfaReference.Empty;
                        string qrnStr = "";
                        AlfaSql qryQ = new AlfaSql("Questionary", "Name");
                        qryQ.Where = " RefStr = '" + aRefQ.ToString() + "'";

                        AlfaDataSet dsQueryAnswers = Cntx.ModelSource.GetDataSet(qryQ);
                        if (dsQueryAnswers.Count > 0)
                        {
                            qrnStr = dsQueryAnswers.GetString(0, "Name");
                        }
                        if (!string.IsNullOrEmpty(qrnStr))
                        {
                            if (rootRow != null && rootRow.HasChildren)
                            {
                                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                                rootRow.GetAllChildRows(rows);
                                for (int ii = 0; ii < rows.Count; ii++)
                                {
                                    if ((string)(rows[ii].Tag) == aRefQ.ToString())
                                    {
                                        currQuestionary = rows[ii];
                                        break;
                                    }
                                }
                            }
                            if (currQuestionary == null)
                            {
                                currQuestionary = rootRow.CreateSubRow();
                                // Group rows get the negated class id with the same instance id.
                                // Their references cannot equal an indicator reference, and
                                // SaveCell's class check rejects them.
                                currQuestionary.Reference = new AlfaReference(aRefQ.ClassId * -1, aRefQ.InstanceId);
                                currQuestionary.Tag = aRefQ.ToString();
                                currQuestionary.Values[ds.GetColIndex("TreeNode")].Set(qrnStr);
                                currQuestionary.IsExpanded = true;
                            }
                        }
                    }
                    // When the questionnaire has no name, no node is created. currentQuestionary
                    // is already set, so every following row of that questionnaire is skipped as
                    // well.
                    if (currQuestionary == null)
                    {
                        continue;
                    }
                    if (aRef.ToString() != currentQuestionSet.ToString())
                    {
                        currQuestionSet = null;
                        currentQuestionSet = aRef;
                        // A question set without A_REF is skipped. currentQuestionSet already
                        // holds it, so its later rows stay skipped because currQuestionSet remains
                        // null.
                        AlfaReference refMat = Cntx.GetRefValue(aRef, "A_REF");
                        if (AlfaReference.IsNullOrEmpty(refMat))
                        {
                            continue;
                        }
                        string matnStr = "";
                        AlfaSql qryQ = new AlfaSql("QuestionSet", "Name");
                        qryQ.Where = " RefStr = '" + refMat.ToString() + "'";

                        AlfaDataSet dsQueryAnswers = Cntx.ModelSource.GetDataSet(qryQ);
                        if (dsQueryAnswers.Count > 0)
                        {
                            matnStr = dsQueryAnswers.GetString(0, "Name");
                        }
                        if (!string.IsNullOrEmpty(matnStr))
                        {
                            if (currQuestionary != null && currQuestionary.HasChildren)
                            {
                                AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                                currQuestionary.GetAllChildRows(rows);
                                for (int ii = 0; ii < rows.Count; ii++)
                                {
                                    if ((string)(rows[ii].Tag) == aRefQ.ToString() + "|" + aRef.ToString())
                                    {
                                        currQuestionSet = rows[ii];
                                        break;
                                    }
                                }
                            }
                            if (currQuestionSet == null)
                            {
                                currQuestionSet = currQuestionary.CreateSubRow();
                                currQuestionSet.Reference = new AlfaReference(aRef.ClassId * -1, aRef.InstanceId);
                                // The Tag joins questionnaire and set references with "|", which
                                // makes a set node unique inside its questionnaire even when the
                                // same set occurs under several questionnaires.
                                currQuestionSet.Tag = aRefQ.ToString() + "|" + aRef.ToString();
                                currQuestionSet.Values[ds.GetColIndex("TreeNode")].Set(matnStr);
                                currQuestionSet.IsExpanded = true;
                            }
                        }
                    }
                    if (currQuestionSet == null)
                    {
                        continue;
                    }

                    string qNameStr = "";
                    string qDescrStr = "";
                    AlfaReference qRange = null;
                    AlfaReference qChoice = null;
                    bool bFreeAnswer = false;
                    AlfaSql qryQuestion = new AlfaSql("Question", "Name,Description,Range,Value,EnablesFreeFormTextAnswers");
                    qryQuestion.Where = " RefStr = '" + qRef.ToString() + "'";
                    AlfaDataSet dsQuery = Cntx.ModelSource.GetDataSet(qryQuestion);
                    if (dsQuery.Count > 0)
                    {
                        qNameStr = dsQuery.GetString(0, "Name");
                        qDescrStr = dsQuery.GetString(0, "Description");
                        qRange = dsQuery.GetReference(0, "Range");
                        qChoice = dsQuery.GetReference(0, "Value");
                        bFreeAnswer = dsQuery.GetBool(0, "EnablesFreeFormTextAnswers");
                    }

                    // Questions with an empty name get no node, and their indicator is not shown.
                    if (string.IsNullOrEmpty(qNameStr))
                    {
                        continue;
                    }
                    // A new question node is created for every indicator, so each question node
                    // has exactly one indicator row below it. RefreshTargetQuestionIndicatorCells
                    // depends on this when it removes emptied question nodes.
                    currQuestion = currQuestionSet.CreateSubRow();
                    currQuestion.Reference = new AlfaReference(qRef.ClassId * -1, qRef.InstanceId);
                    currQuestion.Tag = aRefQ.ToString() + "|" + aRef.ToString() + "|" + qRef.ToString();
                    currQuestion.Values[ds.GetColIndex("TreeNode")].Set(qNameStr);
                    currQuestion.IsExpanded = true;

                    // Add Answer row

                    AlfaDataSetRow addRow = currQuestion;
                    AlfaDataSetRow row = null;
                    if (addRow != null)
                    {
                        row = addRow.CreateSubRow();
                        row.Reference = qiRef;
                        row.IsExpanded = false;

                        // The completion flag chooses where the current answer is read from: the
                        // stored Answer array when completed, the single Answer reference
                        // otherwise.
                        bool bIsCompleted = Cntx.GetBoolValue(row.Reference, "IsCompleted");
                        // Possible answers are the Answer rows of the question's Range answer set.
                        // They are read again by reference so that posAnsDs can serve as the
                        // cell's choice range.
                        AlfaRefArray possibleAnswers = GetAnswerRefs(dsQuery.GetReference(0, "Range"));
                        AlfaSql qryQ1 = new AlfaSql("Answer", "Name", "SortNumberNum");
                        qryQ1.Where = " RefStr IN (" + possibleAnswers.ToSqlString().Replace(",", "','") + ")";
                        AlfaDataSet posAnsDs = Cntx.ModelSource.GetDataSet(qryQ1);

                        row.Values[0].Set(qDescrStr); // Description
                        // Free-text question. The editable Answer cell shows AnswerText, or only
                        // the current culture's translation in a translation culture, so it is
                        // empty when no translation exists yet. The "AnswerText" tag is what
                        // ActualizeUpdateInfo checks, and TriggerValueChanged sends each edit to
                        // OnMasterPropertyValueChanged.
                        if (bFreeAnswer)
                        {
                            string PossibleAnsStr = Cntx.GetStrValue(qiRef, "AnswerText");
                            if (bIsTranslationCulture && bFreeAnswerTranslatable)
                            {
                                AlfaValue tmpAlfaValue = Cntx.GetValue(qiRef, "AnswerText");
                                PossibleAnsStr = "";
                                AlfaTrValue ansTrValue = tmpAlfaValue.GetTranslation(Cntx.ModelSource.DataCulture);
                                if (ansTrValue != null && ansTrValue.Defined())
                                {
                                    PossibleAnsStr = ansTrValue.Datum;
                                }
                            }
                            row.Values[1].Set(PossibleAnsStr); // Answer
                            AlfaDataSetCellInfo cInfo1 = row.GetCellInfo(1);
                            if (cInfo1 == null)
                            {
                                cInfo1 = row.CreateCellInfo(1, false);
                            }
                            cInfo1.ReadOnly = false;
                            cInfo1.Tag = "AnswerText";
                            cInfo1.ValueChangeBehaviour = AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged;
                        }
                        else
                        {
                            string PossibleAnsStr = "";
                            // Get multi-select indicator
                            AlfaInstance questionInstance = Cntx.ModelSource.GetInstance(qRef);
                            bool multiSelect = Cntx.GetBoolValue(questionInstance, "EnablesMultiSelectAnswers");
                            AlfaDataSetRow dsRow = null;
                            // For multi-select questions the placeholder row is kept in a separate
                            // dataset and used only as the display value. For single choice, the
                            // placeholder is appended to posAnsDs so it can be picked as an entry.
                            if (multiSelect)
                            {
                                AlfaDataSet nons = new AlfaDataSet("Name");
                                dsRow = nons.AddEmptyRow();
                                dsRow.Values[0].Set(SolTr.Translate(NONE));
                            }
                            else
                            {
                                dsRow = posAnsDs.AddEmptyRow();
                                dsRow.Values[0].Set(SolTr.Translate(NONE));
                            }

                            AlfaRefArray selectedAnsRefsArr = null;
                            if (bIsCompleted)
                            {
                                selectedAnsRefsArr = Cntx.GetRefArrayValue(row.Reference, "Answer");
                                if (selectedAnsRefsArr.Count > 0)
                                {
                                    qryQ1 = new AlfaSql("Answer", "Name", "SortNumberNum");
                                    qryQ1.Where = " RefStr IN " + selectedAnsRefsArr.ToString_AQL() + " ";
                                    AlfaDataSet posAnsDsTmp = Cntx.ModelSource.GetDataSet(qryQ1);
                                    for (int j = 0; j < posAnsDsTmp.Count; j++)
                                    {
                                        if (j > 0)
                                        {
                                            PossibleAnsStr += "\r\n";
                                        }
                                        PossibleAnsStr = posAnsDsTmp.GetString(j, "Name");
                                    }
                                }
                            }
                            else
                            {
                                AlfaReference selectedAnsRefs = Cntx.GetRefValue(qiRef, "Answer");
                                if (!AlfaReference.IsNullOrEmpty(selectedAnsRefs))
                                {
                                    qryQ1 = new AlfaSql("Answer", "Name", "SortNumberNum");
                                    qryQ1.Where = " RefStr = '" + qChoice.ToString() + "'";
                                    AlfaDataSet posAnsDsTmp = Cntx.ModelSource.GetDataSet(qryQ1);
                                    for (int j = 0; j < posAnsDsTmp.Count; j++)
                                    {
                                        if (j > 0)
                                        {
                                            PossibleAnsStr += "\r\n";
                                        }
                                        PossibleAnsStr = posAnsDsTmp.GetString(j, "Name");
                                    }
                                }
                                selectedAnsRefsArr = new AlfaRefArray();
                                selectedAnsRefsArr.Add(selectedAnsRefs);
                            }

                            if (selectedAnsRefsArr != null && selectedAnsRefsArr.Count > 0)
                            {
                                // Marks the stored answers as selected in the range, which is what
                                // SetValueFromRange below renders and what HandleFieldEdit later
                                // replaces.
                                posAnsDs.Select(selectedAnsRefsArr, true);
                            }
                            if (string.IsNullOrEmpty(PossibleAnsStr))
                            {
                                row.Values[1].Set(dsRow);
                            }
                            else
                            {
                                row.Values[1].Set(PossibleAnsStr);
                            }

                            AlfaDataSetCellInfo cInfo1 = row.GetCellInfo(1);
                            if (cInfo1 == null)
                            {
                                cInfo1 = row.CreateCellInfo(1, false);
                            }

                            // The range makes this a choice cell. HandleFieldEdit, SaveCell and
                            // ClearNonRelevantRowCells all branch on whether Range is set.
                            cInfo1.Range = posAnsDs;
                            GenericInlineEditHelper inlineEditHelper = Cntx.ModelSource.ServiceProvider.GetService(typeof(GenericInlineEditHelper)) as GenericInlineEditHelper;

                            // Set ValueChangeBehaviour to immediate in order to reset the automatic comboboxes after removing a parent value
                            cInfo1.ValueChangeBehaviour = AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged;
                            // In both branches the cell value is set again from the range's
                            // selected indexes, replacing the text set just above, so the
                            // displayed answer follows the range selection.
                            if (multiSelect)
                            {
                                cInfo1.ChoicePresentationStyle = QuanoLix.InplaceEditChoicePresentationStyle.MultiselectFixedList;
                                // Multiple selection mode lets the multi-select fixed list keep
                                // several entries. The last argument of SetValueFromRange is true
                                // only in that style.
                                posAnsDs.SelectionMode = DataSetSelMode.Multiple;
                                AlfaValue cbAlfaValue = AlfaValue.MakeValue(AlfaValueType.Text);
                                inlineEditHelper.SetValueFromRange(cbAlfaValue, posAnsDs, posAnsDs.SelectedIndexes, cInfo1.ChoicePresentationStyle == QuanoLix.InplaceEditChoicePresentationStyle.MultiselectFixedList);
                                row.Values[1].Set(cbAlfaValue);
                            }
                            else
                            {
                                cInfo1.ChoicePresentationStyle = QuanoLix.InplaceEditChoicePresentationStyle.FixedList;
                                AlfaValue cbAlfaValue = AlfaValue.MakeValue(AlfaValueType.Text);
                                inlineEditHelper.SetValueFromRange(cbAlfaValue, posAnsDs, posAnsDs.SelectedIndexes, false);
                                row.Values[1].Set(cbAlfaValue);
                            }
                        }

                        // Comment
                        string CommentStr = Cntx.GetStrValue(qiRef, "Comment");
                        // The same rule as for AnswerText. In a translation culture, only the
                        // current culture's comment translation is shown, or an empty text.
                        if (bIsTranslationCulture && bCommentTranslatable)
                        {
                            AlfaValue tmpAlfaValue = Cntx.GetValue(qiRef, "Comment");
                            CommentStr = "";
                            AlfaTrValue commTrValue = tmpAlfaValue.GetTranslation(Cntx.ModelSource.DataCulture);
                            if (commTrValue != null && commTrValue.Defined())
                            {
                                CommentStr = commTrValue.Datum;
                            }
                        }
                        row.Values[2].Set(CommentStr);

                        AlfaDataSetCellInfo cInfo2 = row.GetCellInfo(2);
                        if (cInfo2 == null)
                        {
                            cInfo2 = row.CreateCellInfo(2, false);
                        }
                        cInfo2.ValueChangeBehaviour = AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged;
                        // The comment cell is always editable and tagged "Comment", which
                        // SaveCell's column check and ActualizeUpdateInfo's tag check rely on.
                        cInfo2.ReadOnly = false;
                        cInfo2.Tag = "Comment";
                    }
                }


                // the internal column for the tree representation is set as tree column
                ds.SetTreeColumns("TreeNode");
                ds.ExpandAllRows();
                // Highlighting needs the finished tree, because it finds indicator rows by
                // reference and may remove rows from it.
                SetDSColor(ds, selected_questionnaires);
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.View.ErrorState.Set(ex, AppError.None);
            }
        }
        /// <summary>
        /// Marks the conditional target indicators returned for the loaded questionnaires. Nothing
        /// happens when there are none. Marked rows get fixed foreground and background colours and
        /// IsTargetQuestion set to true, and then RefreshTargetQuestionIndicatorCells decides
        /// whether to clear, lock or remove each target.
        /// </summary>
        private void SetDSColor(AlfaDataSet dsTmp, AlfaRefArray selected_questionnaires)
        {
            AlfaDataSet relevantTargetQuestionIndicators = QuestionnaireIndicatorManager.ConditionalQuestions(Cntx.ModelSource, selected_questionnaires, null);
            if (relevantTargetQuestionIndicators == null || relevantTargetQuestionIndicators.Count == 0)
                return;

            AlfaClass qiClass = Cntx.ModelSource.FindClassByName("QuestionaryIndicator");
            // The first row's class decides the format: QuestionaryIndicator rows carry SOURCE_IND
            // links, other rows are matched through "Question".
            if (relevantTargetQuestionIndicators[0].Reference.ClassId == qiClass.Id)
            {
                // Indicator format: each returned indicator found in the tree is marked directly,
                // and its SOURCE_IND is copied into the hidden column that the refresh step reads.
                // Indicators not shown in the tree are skipped.
                int isTargetColIndex = dsTmp.GetColIndex("IsTargetQuestion");
                int sourceTargetColIndex = dsTmp.GetColIndex("SourceQuestion_Internal");

                for (int i = 0; i < relevantTargetQuestionIndicators.Count; i++)
                {
                    AlfaReference q2check = relevantTargetQuestionIndicators[i].Reference;
                    AlfaDataSetRow row = dsTmp.Rows.FindRowByReference(q2check);
                    if (row == null)
                    {
                        continue;
                    }
                    row.RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml("#000000"), ColorTranslator.FromHtml("#eee8aa"));
                    if (isTargetColIndex > -1)
                    {
                        row.Values[isTargetColIndex].Set(true);
                    }
                    if (sourceTargetColIndex > -1)
                    {
                        AlfaReference sourceQIRef = relevantTargetQuestionIndicators.GetReference(i, "SOURCE_IND");
                        if (!AlfaReference.IsNullOrEmpty(sourceQIRef))
                        {
                            row.Values[sourceTargetColIndex].Set(sourceQIRef);
                        }
                    }
                }
            }
            else
            {
                // Question format: every tree row with a non-empty reference whose Question is in
                // the returned set gets the highlight and the flag. No source indicator is
                // recorded here, so the refresh step does nothing for such rows.
                AlfaRefArray quIndKeys = relevantTargetQuestionIndicators.GetRowsReferences();
                for (int i = 0; i < dsTmp.Count; i++)
                {
                    if (!AlfaReference.IsNullOrEmpty(dsTmp[i].Reference))
                    {
                        AlfaReference curr = Cntx.GetRefValue(dsTmp[i].Reference, "Question");
                        if (quIndKeys.Contains(curr))
                        {
                            dsTmp[i].RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml("#000000"), ColorTranslator.FromHtml("#eee8aa"));
                            if (dsTmp.Columns.Contains("IsTargetQuestion"))
                            {
                                dsTmp.SetValue(i, "IsTargetQuestion", true);
                            }
                        }
                    }
                }
            }
            RefreshTargetQuestionIndicatorCells(dsTmp);
        }
        /// <summary>
        /// Evaluates every row and collects the targets to drop. It then detaches each one from its
        /// parent and detaches that parent, which is the question node, since a question node holds
        /// only one indicator row. Finally it removes both sets of references from the dataset's
        /// own row list.
        /// </summary>
        private void RefreshTargetQuestionIndicatorCells(AlfaDataSet ds)
        {
            AlfaRefArray toRemoveRowRefs = new AlfaRefArray();
            AlfaRefArray parentsCheck = new AlfaRefArray();
            for (int i = 0; i < ds.Count; i++)
            {
                RefreshTargetQuestionIndicatorRowCells(ds, i, toRemoveRowRefs);
            }

            for (int i = 0; i < toRemoveRowRefs.Count; i++)
            {
                AlfaDataSetRow anchildRow = ds.Rows.FindRowByReference(toRemoveRowRefs[i]);
                if (anchildRow != null && anchildRow.Parent != null)
                {
                    // The parent is recorded so that its empty question node can be removed in the
                    // next loop.
                    anchildRow.Parent.Rows.Remove(anchildRow);
                    parentsCheck.Add(anchildRow.Parent.Reference);
                }
            }

            // Remove the empty parent question rows
            for (int i = 0; i < parentsCheck.Count; i++)
            {
                AlfaDataSetRow parent = ds.Rows.FindRowByReference(parentsCheck[i]);
                if (parent != null && parent.Parent != null)
                {
                    parent.Parent.Rows.Remove(parent);
                }
            }

            // With this instruction the DataSetRow is removed from the AlfaDataset list and from the Rows collection
            ds.RemoveRows(toRemoveRowRefs);
            ds.RemoveRows(parentsCheck);
        }
        /// <summary>
        /// Decides the state of one conditional target row from its source indicator's answer. Rows
        /// without the flag or without a source are left alone. When the source row is in the tree,
        /// its current on-screen answer is used. Otherwise the stored IsCompleted flag and a
        /// database check decide.
        /// </summary>
        private void RefreshTargetQuestionIndicatorRowCells(AlfaDataSet ds, int index, AlfaRefArray refsToRemove)
        {
            int colIdxAnswer = ds.GetColIndex("Answer");
            // Free-text answers live in the Answer column too, so the editable column is the
            // Answer column.
            int colIdxEditable = colIdxAnswer;
            int colIdxComment = ds.GetColIndex("Comment");
            AlfaDataSetRow dsRow = ds.Rows[index];
            if (dsRow == null)
            {
                return;
            }
            if (!ds.GetBool(index, "IsTargetQuestion"))
            {
                return;
            }

            AlfaReference qIndRef = dsRow.Reference;
            AlfaReference sourceQI = ds.GetReference(index, "SourceQuestion_Internal");
            bool noAnswer = true;
            if (!AlfaReference.IsNullOrEmpty(sourceQI))
            {
                AlfaDataSetRow sourceQIDsRow = ds.Rows.FindRowByReference(sourceQI);
                bool hasAnswer = false;
                bool hasQuestionToAnswer = false;

                // The free-text flag is read from the source indicator's question.
                bool bFreeFormTextAnswers = Cntx.GetBoolValue(Cntx.GetRefValue(sourceQI, "Question"), "EnablesFreeFormTextAnswers");
                if (sourceQIDsRow != null)
                {
                    if (!bFreeFormTextAnswers && colIdxAnswer >= 0)
                    {
                        AlfaDataSetCellInfo info = sourceQIDsRow.GetCellInfo(colIdxAnswer);
                        if (info != null)
                        {
                            AlfaDataSet answerSet = info.Range;
                            AlfaRefArray currAnsRefsTmp = new AlfaRefArray();
                            if (answerSet != null)
                            {
                                currAnsRefsTmp = answerSet.GetSelection();
                                int shift = 0;
                                // A selected empty reference does not count as an answer. Example:
                                // a selection of [Empty] gives count 1 and shift 1, so noAnswer is
                                // true. [Empty, A] gives 2 > 1, so there is an answer.
                                if (currAnsRefsTmp.Contains(AlfaReference.Empty))
                                {
                                    shift = 1;
                                }
                                noAnswer = currAnsRefsTmp.Count <= shift;
                            }
                            hasAnswer = true;
                            // The manager judges from the on-screen selection whether the target
                            // no longer applies. A true result leads to clearing and removing the
                            // target row.
                            hasQuestionToAnswer = QuestionnaireIndicatorManager.NotRelevantTargetQuestionIndicator(Cntx.ModelSource, sourceQI, qIndRef, currAnsRefsTmp);
                        }
                    }
                    if (bFreeFormTextAnswers && colIdxEditable >= 0 && sourceQIDsRow.GetCellInfo(colIdxEditable) != null)
                    {
                        // if there is at least one char remove the entry from the list
                        string val = sourceQIDsRow.GetString(colIdxEditable, true);
                        hasAnswer = true;
                        // Any non-empty text counts as an answer. Empty text both clears and
                        // removes the target.
                        hasQuestionToAnswer = string.IsNullOrEmpty(val);
                        noAnswer = string.IsNullOrEmpty(val);
                    }
                }
                else
                {
                    // The source row is not in the tree, for example because it was filtered out
                    // or is completed, so the stored state is used. An incomplete source always
                    // rules the target out, and a completed choice source is checked against the
                    // database.
                    hasAnswer = true;
                    bool isCompleted = Cntx.GetBoolValue(sourceQI, "IsCompleted");
                    noAnswer = !isCompleted;
                    if (!bFreeFormTextAnswers)
                    {
                        if (isCompleted)
                        {
                            hasQuestionToAnswer = QuestionnaireIndicatorManager.NotRelevantTargetQuestionIndicatorDB(Cntx.ModelSource, sourceQI, qIndRef);
                        }
                        else
                        {
                            hasQuestionToAnswer = !isCompleted;
                        }
                    }
                    else
                    {
                        hasQuestionToAnswer = !isCompleted;
                    }
                }

                if (hasAnswer)
                {
                    // Clearing writes to the database: a target that no longer applies or has no
                    // source answer loses its stored answer and comment while the tree is built.
                    if (hasQuestionToAnswer || noAnswer)
                    {
                        ClearNonRelevantRowCells(ds, dsRow.Reference);
                    }
                    if (hasQuestionToAnswer)
                    {
                        if (refsToRemove == null)
                        {
                            refsToRemove = new AlfaRefArray();
                        }

                        // Mark the Row to remove
                        refsToRemove.Add(dsRow.Reference);
                    }
                    else if (noAnswer)
                    {
                        // Unanswered source but target still relevant: the row stays visible, but
                        // its cell infos are removed and its values emptied, so it cannot be
                        // edited until the source is answered.
                        if (colIdxAnswer >= 0)
                        {
                            dsRow.RemoveCellInfo(colIdxAnswer);
                            dsRow.Values[colIdxAnswer].Clear();
                        }
                        if (colIdxComment >= 0)
                        {
                            dsRow.RemoveCellInfo(colIdxComment);
                            dsRow.Values[colIdxComment].Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the rows of the "dsSteps" control back to the indicators when the view is left,
        /// and does nothing if that control has no dataset. Rows without an indicator reference or
        /// without a question are skipped. The free-text answer, the choice answer and the comment
        /// are each written according to their cell's tag and read-only state.
        /// </summary>
        private void ActualizeUpdateInfo(IAlfaView aView)
        {
            AlfaDataSet ds = aView.GetControlDataSet("dsSteps");
            if (ds == null)
            {
                return;
            }

            bool sameAns = false;
            IAlfaControl chk = aView.FindControl("chkMarkDefault");
            if (chk != null)
            {
                // When "chkMarkDefault" is checked, rows whose selection equals the stored answers
                // are not written again, while their comments are still saved.
                if (chk.Data == "True" || chk.Data == "1")
                {
                    sameAns = true;
                }
            }

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference qiRef = ds[i].Reference;
                if (AlfaReference.IsNullOrEmpty(qiRef))
                {
                    continue;
                }
                AlfaReference qRef = Cntx.GetRefValue(qiRef, "Question");
                if (AlfaReference.IsNullOrEmpty(qRef))
                {
                    continue;
                }

                // Answer
                bool bFreeType = Cntx.GetBoolValue(qRef, "EnablesFreeFormTextAnswers");
                // The Answer text is used to test for emptiness and, for choices, as the
                // newline-separated list of picked names. The cell value itself is stored in the
                // plain free-text case.
                string s = ds.GetString(i, "Answer");
                AlfaValue newValue = ds[i].Values[ds.GetColIndex("Answer")];
                AlfaDataSetCellInfo cellInfo = (ds[i]).GetCellInfo(1);
                // Free text is written only for an editable Answer cell tagged "AnswerText", the
                // tag OnGetQuestions gives free-text cells. Non-empty text outside a translation
                // culture stores the cell value as is. Completion then follows whether AnswerText
                // or a translation is defined.
                if (bFreeType && cellInfo != null && cellInfo.ReadOnly == false && (string)cellInfo.Tag == "AnswerText")
                {
                    // Free format; if completed, just add content
                    AlfaInstance toUpdObj = Cntx.ModelSource.GetInstanceForUpdate(qiRef);
                    // Store free answer
                    if (!String.IsNullOrEmpty(s.Trim()))
                    {
                        if (bIsTranslationCulture && bFreeAnswerTranslatable)
                        {
                            AlfaValue curVal = toUpdObj.GetValue("AnswerText");
                            if (curVal == null || !curVal.Defined())
                            {
                                toUpdObj.PutValue("AnswerText", s.Trim());
                            }
                            toUpdObj.PutValueTranslation("AnswerText", s.Trim(), Cntx.ModelSource.DataCulture);
                        }
                        else
                        {
                            toUpdObj.PutValue("AnswerText", newValue);
                        }
                    }
                    else
                    {
                        if (bIsTranslationCulture && bFreeAnswerTranslatable)
                        {
                            toUpdObj.ClearValueTranslation("AnswerText", Cntx.ModelSource.DataCulture);
                        }
                        else
                        {
                            toUpdObj.ClearValue("AnswerText");
                        }
                    }
                    AlfaValue ansTextValue = toUpdObj.GetValue("AnswerText");
                    if ((ansTextValue != null && ansTextValue.Defined()) || ansTextValue.TranslationDefined())
                    {
                        toUpdObj.PutValue("IsCompleted", true);
                    }
                    else
                    {
                        toUpdObj.PutValue("IsCompleted", false);
                    }
                }
                else if (!bFreeType)
                {
                    // Selection
                    AlfaStrArray selections = new AlfaStrArray(s, "\r\n");
                    selections.Remove(SolTr.Translate(NONE));
                    {
                        AlfaInstance toUpdObj = Cntx.ModelSource.GetInstanceForUpdate(qiRef);

                        // Get current selected Answer
                        if (toUpdObj != null)
                        {
                            if (selections.Count > 0)
                            {
                                // Check if the value column of the Question class is filled up
                                AlfaRefValue qChoice = toUpdObj.GetRefValue("Question");
                                AlfaInstance choiceObj = null;
                                if (qChoice != null && qChoice.Defined())
                                {
                                    choiceObj = Cntx.ModelSource.GetInstance(qChoice.Datum);
                                }

                                // Answers are taken from the range selection, not from the text.
                                // If the text names entries but the range has no non-empty
                                // selection, nothing is written for this row.
                                if (toUpdObj != null && choiceObj != null && cellInfo.Range != null)
                                {
                                    AlfaRefArray currentAnswerTmp = cellInfo.Range.GetSelection();
                                    currentAnswerTmp.Remove(AlfaReference.Empty);
                                    if (currentAnswerTmp.Count > 0)
                                    {
                                        // Get current selected Answer
                                        AlfaRefArray currSelectedAnswerRefs = Cntx.GetRefArrayValue(toUpdObj, "Answer");
                                        bool bSameSelection = false;
                                        // With "chkMarkDefault" checked, a sorted selection equal
                                        // to the stored answers is not rewritten. Example: stored
                                        // [A,B] and selected [B,A] are skipped. With it unchecked,
                                        // every non-empty selection is rewritten.
                                        if (sameAns && currSelectedAnswerRefs != null)
                                        {
                                            currSelectedAnswerRefs.Sort();
                                            currentAnswerTmp.Sort();
                                            bSameSelection = currSelectedAnswerRefs.ToString() == currentAnswerTmp.ToString();
                                        }

                                        if (!bSameSelection)
                                        {
                                            if (currSelectedAnswerRefs != null)
                                            {
                                                // Remove existing relations
                                                for (int j = 0; j < currSelectedAnswerRefs.Count; j++)
                                                {
                                                    Cntx.ModelSource.RemoveRelation(qiRef, "Answer", currSelectedAnswerRefs[j]);
                                                }
                                            }

                                            for (int j = 0; j < currentAnswerTmp.Count; j++)
                                            {
                                                if (!AlfaReference.IsNullOrEmpty(currentAnswerTmp[j]))
                                                {
                                                    Cntx.ModelSource.AddRelation(qiRef, "Answer", currentAnswerTmp[j]);
                                                }
                                            }
                                            toUpdObj.PutValue("Answer", currentAnswerTmp);
                                            toUpdObj.PutValue("IsCompleted", true);
                                            // The new answers and the completion flag are written
                                            // both on the instance fetched for update and through
                                            // the context.
                                            Cntx.PutValue(qiRef, "Answer", currentAnswerTmp);
                                            Cntx.PutValue(qiRef, "IsCompleted", true);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Remove existing relations
                                AlfaRefArray currentAnswerRefs = Cntx.GetRefArrayValue(toUpdObj, "Answer");
                                if (currentAnswerRefs != null)
                                {
                                    for (int j = 0; j < currentAnswerRefs.Count; j++)
                                    {
                                        Cntx.ModelSource.RemoveRelation(qiRef, "Answer", currentAnswerRefs[j]);
                                    }
                                }
                                toUpdObj.ClearValue("Answer");
                                toUpdObj.PutValue("IsCompleted", false);
                                Cntx.ClearValue(qiRef, "Answer");
                                Cntx.PutValue(qiRef, "IsCompleted", false);
                            }
                        }
                    }
                }

                // Comment
                cellInfo = (ds[i]).GetCellInfo(2);
                string c = ds.GetString(i, "Comment");
                // The comment is written for every editable cell tagged "Comment", whatever the
                // answer branch did. The stored text is not trimmed, but the plain value set on
                // first translation is the trimmed text.
                if (cellInfo != null && cellInfo.ReadOnly == false && (string)cellInfo.Tag == "Comment")
                {
                    // Free format; if completed, just add content
                    AlfaInstance toUpdObj = Cntx.ModelSource.GetInstanceForUpdate(qiRef);
                    if (!string.IsNullOrEmpty(c.Trim()))
                    {
                        // Store comment
                        if (bIsTranslationCulture && bCommentTranslatable)
                        {
                            AlfaValue curVal = toUpdObj.GetValue("Comment");
                            if (curVal == null || !curVal.Defined())
                            {
                                toUpdObj.PutValue("Comment", c.Trim());
                            }
                            toUpdObj.PutValueTranslation("Comment", c, Cntx.ModelSource.DataCulture);
                        }
                        else
                        {
                            toUpdObj.PutValue("Comment", c);
                        }
                    }
                    else
                    {
                        // Delete comment
                        if (bIsTranslationCulture && bCommentTranslatable)
                        {
                            toUpdObj.ClearValueTranslation("Comment", Cntx.ModelSource.DataCulture);
                        }
                        else
                        {
                            toUpdObj.ClearValue("Comment");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serves the message control with the text held in lastMsg.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
        public void OnGetLastMessage(IAlfaView aView, IAlfaControl aCntrl)
        {
            try
            {
                aCntrl.Data = lastMsg;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.None);
            }
        }

        /// <summary>
        /// Saves the view's rows only when the exit is confirmed, meaning bRes is true. If saving
        /// throws, the error goes to the view and bOnExitFailed makes the next value change trigger
        /// a rescan instead of an edit.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnExitView)]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }
            try
            {
                ActualizeUpdateInfo(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.None);
                // if the OnExitView method has failed, then set the bOnExit to false and set the View to be dirty
                bOnExitFailed = true;
            }
        }
    }
}
