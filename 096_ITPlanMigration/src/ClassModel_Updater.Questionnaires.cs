/*
 * Migrates an ITPlan model through design-script handlers that the framework finds by their
 * AlfaMethod("ScriptHandler", "OnExecuteDesignScript") attribute, each taking the same design
 * helper argument. Some handlers are a single native SQL statement that fills nulls or deletes
 * rows. Others read model objects through Cntx, change them and write them back: questionnaire
 * evaluation report views, ADIF schemes, questionary indicators and evaluations, and automated
 * translations. The handlers share only the Cntx context and, for the report handler, the
 * DataSetPanelNamePrefix member. Inside each handler the order of steps matters, but no handler
 * calls or reads the result of another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using ITPlan;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Security.Cryptography;

namespace ITPlanMigration
{
    public partial class ClassModel_Updater : AlfaExecutable
    {
        #region Evaluation

        /// <summary>
        /// Upgrades every report whose Template is "QuestionnaireEvaluationReport". It first fills
        /// null dependency types, then adds or adjusts buttons on each presentation object, then
        /// wraps DataSet presentations in panels and drops duplicate panels, and finally gives each
        /// DataSet control an OnMasterPropertyValueChanged handler. Each step looks for its target
        /// by name first, so a second run adds no duplicates.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateQuestionnaireEvaluationReport(AlfaMMDesignHelper aHelper)
        {
            // This statement runs through DB.ExecuteSql before the report pass and whatever the
            // reports hold, unlike the other handlers, which use ExecuteNativeSqlDirect.
            string sql = " UPDATE QUESTIONDEPENDENCY SET DEPENDENCYTYPE = 'Excluding' WHERE DEPENDENCYTYPE IS NULL";
            this.Cntx.ModelSource.DB.ExecuteSql(sql);

            // Each edit sets both report.Changed and this local flag. The flag allows one
            // SaveIntoDatabase call at the end, and no save at all when nothing was touched.
            bool changed = false;
            AlfaReportManager reportManager = Cntx.ModelSource.ReportManager;
            foreach (AlfaReport report in reportManager.Reports)
            {

                if (report.Template == "QuestionnaireEvaluationReport")
                {
                    AlfaViewDef view = report.ViewDef;

                    if (view != null)
                    {
                        //Add button to edit selected indicators
                        for (int po = 0; po < view.PresentationObjects.Count; po++)
                        {
                            AlfaPresentationDef presObj = view.PresentationObjects[po];
                            // Looking the button up by name lets a rerun leave an existing
                            // "MultiEditSelection" alone, apart from the picture check below.
                            AlfaButton buttonEditSelected = presObj.Buttons.FindByName("MultiEditSelection");
                            if (buttonEditSelected == null)
                            {
                                AlfaButton buttonMultiEdit = new AlfaButton();
                                buttonMultiEdit.Name = "MultiEditSelection";
                                buttonMultiEdit.Caption = "Edit Selected Indicators";
                                buttonMultiEdit.Operation = ButtonOperation.View;
                                buttonMultiEdit.DisableInShowMode = true;
                                buttonMultiEdit.Picture = "MultiEdit";
                                buttonMultiEdit.Type = AlfaButtonType.Action;
                                buttonMultiEdit.RescanAfterExecution = true;
                                buttonMultiEdit.Transaction = true;
                                buttonMultiEdit.ApplyTo = "Selection";
                                buttonMultiEdit.ApplyToClass = "QuestionaryIndicator";
                                buttonMultiEdit.MultiSelect = true;
                                buttonMultiEdit.View = "QUESI_MultiEditor";
                                buttonMultiEdit.ViewMode = AppViewMode.None;
                                presObj.Buttons.Add(buttonMultiEdit);
                                report.Changed = true;
                                changed = true;
                            }
                            else
                            {
                                // An existing button with another picture only has its picture
                                // reset. Its other settings are kept as they are.
                                if (buttonEditSelected.Picture != "MultiEdit")
                                {
                                    buttonEditSelected.Picture = "MultiEdit";
                                    report.Changed = true;
                                    changed = true;

                                }
                            }

                            //Action menu do Objects menu
                            AlfaButton buttonAction = presObj.Buttons.FindByName("&Action");
                            // Presentation objects without an "&Action" button get neither the
                            // copy command nor the sort menu.
                            if (buttonAction != null)
                            {
                                //Copy answers to other objects
                                if (buttonAction.FindButtonByName("CopyAnswerToOtherObjects") == null)
                                {
                                    //Remover o menu Copy caso exista
                                    AlfaButton buttonCopy = buttonAction.FindButtonByName("Copy");
                                    if (buttonCopy != null)
                                    {
                                        presObj.Buttons.Remove(buttonCopy); //remover o botão
                                    }

                                    // The new child applies to a single selection of
                                    // QuestionaryIndicator objects in the "CanCopyFrom" category,
                                    // runs in a transaction and rescans after execution.
                                    AlfaButton buttonCopyAnswerToOtherObjects = buttonAction.CreateChildButton();
                                    buttonCopyAnswerToOtherObjects.Name = "CopyAnswerToOtherObjects";
                                    buttonCopyAnswerToOtherObjects.Caption = "Copy Answer to Other Objects";
                                    buttonCopyAnswerToOtherObjects.Operation = ButtonOperation.Action;
                                    buttonCopyAnswerToOtherObjects.Type = AlfaButtonType.Action;
                                    buttonCopyAnswerToOtherObjects.RescanAfterExecution = true;
                                    buttonCopyAnswerToOtherObjects.ViewMode = AppViewMode.None;
                                    buttonCopyAnswerToOtherObjects.ApplyTo = "SingleSelection";
                                    buttonCopyAnswerToOtherObjects.ApplyToClass = "QuestionaryIndicator";
                                    buttonCopyAnswerToOtherObjects.MultiSelect = true;
                                    buttonCopyAnswerToOtherObjects.DisableInShowMode = true;
                                    buttonCopyAnswerToOtherObjects.Transaction = true;
                                    buttonCopyAnswerToOtherObjects.ApplyToCategory = "CanCopyFrom";
                                    report.Changed = true;
                                    changed = true;
                                }

                                //Sort options only when ComputeAll exists
                                if ((buttonAction.FindButtonByName("ComputeAll") != null) && (view.PresentationObjects[po].Buttons.FindByName("SortOptions") == null))
                                {
                                    // The parent button has Operation None and only holds the two
                                    // sort actions. Those actions apply to "System", run without a
                                    // transaction and rescan afterwards.
                                    AlfaButton buttonSortMenu = new AlfaButton();
                                    buttonSortMenu.Name = "SortOptions";
                                    buttonSortMenu.Caption = "Sort Options";
                                    buttonSortMenu.Operation = ButtonOperation.None;
                                    buttonSortMenu.DisableInShowMode = false;
                                    buttonSortMenu.Picture = "SortOrderMoveUp";
                                    presObj.Buttons.Add(buttonSortMenu);

                                    AlfaButton buttonSort_QS_Obj_Q = buttonSortMenu.CreateChildButton();
                                    buttonSort_QS_Obj_Q.Name = "SortBy_QS_O_Q";
                                    buttonSort_QS_Obj_Q.Caption = "Sort By Question Set, Object and Question";
                                    buttonSort_QS_Obj_Q.Operation = ButtonOperation.Action;
                                    buttonSort_QS_Obj_Q.ApplyTo = "System";
                                    buttonSort_QS_Obj_Q.DisableInShowMode = false;
                                    buttonSort_QS_Obj_Q.Transaction = false;
                                    buttonSort_QS_Obj_Q.RescanAfterExecution = true;

                                    AlfaButton buttonSort_QS_Q_Obj = buttonSortMenu.CreateChildButton();
                                    buttonSort_QS_Q_Obj.Name = "SortBy_QS_Q_O";
                                    buttonSort_QS_Q_Obj.Caption = "Sort By Question Set, Question and Object";
                                    buttonSort_QS_Q_Obj.Operation = ButtonOperation.Action;
                                    buttonSort_QS_Q_Obj.ApplyTo = "System";
                                    buttonSort_QS_Q_Obj.DisableInShowMode = false;
                                    buttonSort_QS_Q_Obj.Transaction = false;
                                    buttonSort_QS_Q_Obj.RescanAfterExecution = true;

                                    report.Changed = true;
                                    changed = true;
                                }
                            }
                        }

                        //DataSetPanelFormInverse
                        AlfaControlDef dataSetPanel = view.Controls.FindByName("DataSetPanel");
                        // The loop walks backwards because it removes controls from view.Controls.
                        // A panel appended at the end sits above jj, so the loop never visits it.
                        for (int jj = view.Controls.Count - 1; jj >= 0; jj--)
                        {
                            AlfaControlDef controlDef = view.Controls[jj];
                            if (controlDef.Type == "Presentation")
                            {
                                if (controlDef.SubType == "DataSet")
                                {
                                    // A top-level DataSet with no matching panel is moved into a
                                    // new Fill-docked panel. For example, a DataSet named Grid1
                                    // becomes the only child of a panel named
                                    // DataSetPanelNamePrefix followed by Grid1.
                                    if (!view.Controls.Contains(DataSetPanelNamePrefix + controlDef.Name))
                                    {
                                        AlfaControlDef panelControl = new AlfaControlDef();
                                        panelControl.Name = DataSetPanelNamePrefix + controlDef.Name;
                                        panelControl.Collapsable = false;
                                        panelControl.Type = "Panel";
                                        panelControl.Dock = "Fill";
                                        panelControl.Height = 718;
                                        panelControl.TabIndex = 1;
                                        view.Controls.Remove(controlDef);
                                        panelControl.Controls.Add(controlDef);
                                        view.Controls.Add(panelControl);
                                        report.Changed = true;
                                        changed = true;
                                    }
                                    else
                                    {
                                        //se estiver ao faixa, remover dataset
                                        view.Controls.Remove(controlDef);
                                        report.Changed = true;
                                        changed = true;
                                    }
                                }

                            }
                        }

                        //Se tiver panel duplicado, remove
                        List<string> addedPanelNames = new List<string>();
                        for (int jj = view.Controls.Count - 1; jj >= 0; jj--)
                        {
                            AlfaControlDef controlDef = view.Controls[jj];
                            if (controlDef.Name.StartsWith(DataSetPanelNamePrefix) && controlDef.Type == "Panel")
                            {
                                if (addedPanelNames.Contains(controlDef.Name))
                                {
                                    view.Controls.Remove(controlDef);
                                    report.Changed = true;
                                    changed = true;
                                }
                                else
                                {
                                    if (dataSetPanel != null)
                                    {
                                        view.Controls.Remove(controlDef);
                                        report.Changed = true;
                                        changed = true;
                                    }
                                    addedPanelNames.Add(controlDef.Name);
                                }
                            }
                        }

                        AlfaControlDefArray controls = new AlfaControlDefArray();
                        controls = view.GetAllControls();

                        // The controls here come from GetAllControls, not from view.Controls as in
                        // the two loops above. Each DataSet presentation in that list lacking the
                        // handler gets one whose name and method are both
                        // OnMasterPropertyValueChanged.
                        for (int jj = 0; jj < controls.Count; jj++)
                        {
                            AlfaControlDef controlDef = controls[jj];

                            if (controlDef.Type == "Presentation")
                            {
                                if (controlDef.SubType == "DataSet")
                                {
                                    AlfaMethod newMethod = controlDef.Methods.Find("OnMasterPropertyValueChanged");
                                    if (newMethod == null)
                                    {
                                        newMethod = new AlfaMethod("OnMasterPropertyValueChanged", "OnMasterPropertyValueChanged");
                                        controlDef.Methods.Add(newMethod);
                                        report.Changed = true;
                                        changed = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A single save with argument false covers all the reports changed in the loop.
            if (changed)
            {
                reportManager.SaveIntoDatabase(false);
            }
        }

        #endregion

        #region ADIF

        /// <summary>
        /// Reads all ADIF schemes and saves each one back with the third argument true. No value is
        /// altered here; only the Changed flag is set before the save.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateALFA_ADIF_SCHEME_Description(AlfaMMDesignHelper aHelper)
        {
            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(Cntx);
            for (int i = 0; i < schemes.Count; i++)
            {
                schemes[i].Changed = true;
                ADIF_SchemeManager.SaveIntoDatabase(Cntx.ModelSource, schemes[i], true);
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateADIFImportExecuteDataQuality(AlfaMMDesignHelper aHelper)
        {
            ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(Cntx);
            for (int i = 0; i < schemes.Count; i++)
            {
                // The as-cast yields null for schemes that are not import schemes, and those are
                // skipped. Every import scheme gets ExecuteDataQuality false and is saved,
                // whatever its earlier value.
                ADIF_ImportScheme impScheme = schemes[i] as ADIF_ImportScheme;
                if (impScheme != null)
                {
                    impScheme.ExecuteDataQuality = false;
                    impScheme.Changed = true;
                    ADIF_SchemeManager.SaveIntoDatabase(Cntx.ModelSource, impScheme, true);
                }
            }

        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void DeleteInvalid_FeedbackBot_Event(AlfaMMDesignHelper aHelper)
        {
            // Only FeedbackBot_Event templates of another type are deleted. Because of SQL's !=
            // semantics, rows whose A_TYPE is NULL also stay.
            string sql = " DELETE FROM ALFA_EVENT_TEMPLATE WHERE NAME = 'FeedbackBot_Event' AND A_TYPE != 'AdifTaskEventTemplate' ";
            Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
        }
        #endregion

        #region Questionnaires
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateQuestionnaires(AlfaMMDesignHelper aHelper)
        {
            // A missing ID is built from the prefix and the instance id. For example, ALFA_INSTID
            // 42 gives 'QUESY-42'.
            string sql = " UPDATE QUESTIONARY SET ID = CONCAT('QUESY-',ALFA_INSTID) WHERE ID IS NULL ";
            Cntx.ModelSource.ExecuteNativeSqlDirect(sql);

            sql = " UPDATE QUESTIONARY SET VERSION = '1' WHERE VERSION IS NULL ";
            Cntx.ModelSource.ExecuteNativeSqlDirect(sql);


            // These two updates always run. The indicator and evaluation work below is skipped
            // when the model has no QuestionnaireEvaluation class.
            AlfaClass evalClass = this.Cntx.ModelSource.FindClassByName("QuestionnaireEvaluation");
            if (evalClass != null)
            {
                bool changed = false;
                // changed becomes true only after both passes finish. If an exception occurs,
                // EndTransaction receives false instead.
                this.Cntx.StartTransaction();
                try
                {
                    //Define the QuestionSet for QuestionaryIndicator that have null
                    string sql3 = "SELECT I.REFSTR,I.QUESTION, I.QUESTIONSET FROM QUESTIONARYINDICATOR I ";
                    sql3 += " WHERE QUESTIONSET IS NULL";
                    AlfaDataSet inds = Cntx.ModelSource.GetDataSetSql(sql3);
                    for (int i = 0; i < inds.Count; i++)
                    {
                        AlfaReference QuestionSet = inds.GetReference(i, "QUESTIONSET");
                        if (AlfaReference.IsNullOrEmpty(QuestionSet))
                        {
                            AlfaReference Question = inds.GetReference(i, "QUESTION");
                            if (!AlfaReference.IsNullOrEmpty(Question))
                            {
                                AlfaReference indicatorRef = inds.GetReference(i, "REFSTR");
                                // The set comes from the indicator's question. Indicators whose
                                // question has no set are left as they are, and the category
                                // copied from the set may itself be null.
                                QuestionSet = Cntx.GetRefValue(Question, "QuestionSet");
                                if (!AlfaReference.IsNullOrEmpty(QuestionSet))
                                {
                                    AlfaReference Category = Cntx.GetRefValue(QuestionSet, "QuestionSetCategory");
                                    AlfaInstance indInst = Cntx.ModelSource.GetInstanceForUpdate(indicatorRef);
                                    // GetInstanceForUpdate may return null, and such indicators
                                    // are skipped without error.
                                    if (indInst != null)
                                    {
                                        indInst.PutValue("QuestionSet", QuestionSet);
                                        indInst.PutValue("QuestionSetCategory", Category);
                                    }
                                }
                            }
                        }
                    }

                    //Questionnaire and Object pairs that don't have a QuestionnaireEvaluation
                    string sql2 = "SELECT I.QUESTIONARY, I.A_OBJECT FROM QUESTIONARYINDICATOR I ";
                    sql2 += " WHERE NOT EXISTS (SELECT 1 FROM QUESTIONNAIREEVALUATION WHERE QUESTIONNAIRE = I.QUESTIONARY AND A_OBJECT = I.A_OBJECT ) ";
                    sql2 += " GROUP BY I.QUESTIONARY, I.A_OBJECT ";
                    inds = Cntx.ModelSource.GetDataSetSql(sql2);
                    for (int i = 0; i < inds.Count; i++)
                    {
                        AlfaInstance evalCfg = Cntx.ModelSource.CreateInstance(evalClass);
                        AlfaReference questionaryRef = inds.GetReference(i, "QUESTIONARY");
                        AlfaReference objectRef = inds.GetReference(i, "A_OBJECT");
                        evalCfg.PutValue("Questionnaire", questionaryRef);
                        evalCfg.PutValue("Object", objectRef);
                        string questionaryIma = Cntx.ModelSource.GetRefImage(questionaryRef).Image;
                        string objIma = Cntx.ModelSource.GetRefImage(objectRef).Image;
                        // The name is built from the display images. For example, object "Server
                        // A" and questionnaire "Security Review" give "Evaluation for Server A in
                        // context of Security Review".
                        string name = string.Format("Evaluation for {0} in context of {1}", objIma, questionaryIma);
                        AlfaProperty propName = evalClass.GetProperty("Name");
                        // If the class has no Name property, the built name is stored without
                        // being cut.
                        if (propName != null)
                        {
                            // The name is cut to the size of the QuestionnaireEvaluation class's Name
                            // property. For example, a size of 100 with a 130-character name keeps
                            // the first 100 characters.
                            if (propName.Size < name.Length)
                            {
                                name = name.Substring(0, propName.Size);
                            }
                        }
                        evalCfg.PutValue("Name", name);
                    }

                    changed = true;
                }
                finally
                {
                    this.Cntx.EndTransaction(changed);
                }

            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void Update_ALFA_TEXTSEARCH_Culture(AlfaMMDesignHelper aHelper)
        {
            // The default culture's BaseCulture number is concatenated into the statement. Having
            // no WHERE clause, the statement overwrites CULTURE on every ALFA_TEXTSEARCH row.
            int defCulture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;

            string sql = " UPDATE ALFA_TEXTSEARCH SET CULTURE = " + defCulture.ToString();
            Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void Remove_QuestionaryIndicator_EmptyQuestionary(AlfaMMDesignHelper aHelper)
        {
            // Indicators with no questionnaire are deleted outright. Rows that only lack a
            // questionnaire set are not touched here.
            string sql = " DELETE FROM QUESTIONARYINDICATOR WHERE QUESTIONARY IS NULL";
            Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
        }

        #endregion

        #region Automated translations
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateUIDATACULTURE(AlfaMMDesignHelper aHelper)
        {
            int defCulture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;

            //Default culture are defaultCulture by default
            string sql = " UPDATE ALFA_INSTANCE_VOC_AUTO SET UIDATACULTURE = " + defCulture.ToString() +" WHERE UIDATACULTURE IS NULL AND CULTURE != " + defCulture.ToString();
            Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
            
            //Non default culture are valueculture by default
            sql = " UPDATE ALFA_INSTANCE_VOC_AUTO SET UIDATACULTURE = ( \r\n";
            // The correlated subquery joins the row to its vocabulary entry through A_TR_REF and
            // takes the side of the pair that is not the row's culture. With FROM_CULTURE 1 and
            // TO_CULTURE 2, a row in culture 1 gets 2 and a row in culture 2 gets 1.
            sql += " SELECT CASE WHEN B.FROM_CULTURE = A.CULTURE THEN B.TO_CULTURE ELSE B.FROM_CULTURE END AS CULTURE \r\n";
            sql += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOCABULARY B \r\n";
            sql += " WHERE A.A_TR_REF = B.REFSTR\t\r\n";
            sql += " AND A.UIDATACULTURE IS NULL\t\r\n";
            sql += " AND ALFA_INSTANCE_VOC_AUTO.REFSTR = A.REFSTR) \r\n";
            // The EXISTS repeats the subquery so that only rows still null and having a vocabulary
            // match are updated. Rows with no match stay null instead of being set to NULL again.
            sql += " WHERE EXISTS(\t\r\n";
            sql += " SELECT CASE WHEN B.FROM_CULTURE = A.CULTURE THEN B.TO_CULTURE ELSE B.FROM_CULTURE END AS CULTURE \r\n";
            sql += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOCABULARY B \r\n";
            sql += " WHERE A.A_TR_REF = B.REFSTR \r\n";
            sql += " AND A.UIDATACULTURE IS NULL \r\n";
            sql += " AND ALFA_INSTANCE_VOC_AUTO.REFSTR = A.REFSTR)";

            Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
        }
        #endregion

        #region Misc

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateCostCentreStereotype(AlfaMMDesignHelper aHelper)
        {
            bool changed = false;
            this.Cntx.StartTransaction();
            try
            {
                // Every cost centre with no stereotype gets 'CostCenter'. changed turns true only
                // after ExecuteCommandSql returns, so EndTransaction receives false if the call
                // throws.
                AlfaNativeSql sql = new AlfaNativeSql("UPDATE COSTCENTRE SET STEREOTYPE = 'CostCenter' WHERE STEREOTYPE IS NULL");

                this.Cntx.ModelSource.ExecuteCommandSql(sql);

                changed = true;
            }
            finally
            {
                this.Cntx.EndTransaction(changed);
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveNoInstanceAutomatedTranslations(AlfaMMDesignHelper aHelper)
        {
            try
            {
                //get all classes
                string sql = " SELECT A_CLASS_ID FROM ALFA_INSTANCE_VOC_AUTO A GROUP BY A_CLASS_ID";
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
                if (ds != null)
                {
                    //For each class, delete translations of instances that not exists
                    for (int i = 0; i < ds.Count; i++)
                    {
                        try
                        {
                            // Ids that match no class in the model are skipped, so their
                            // translation rows are kept.
                            AlfaClass cls = Cntx.ModelSource.FindClassById(ds.GetInt(i, "A_CLASS_ID"));
                            if (cls == null)
                            {
                                continue;
                            }
                            // The class's own table name is concatenated into the statement. For
                            // class id 7 stored in table T, rows with A_CLASS_ID 7 whose A_REF has
                            // no REFSTR in T are deleted.
                            string sqlDel = "DELETE FROM ALFA_INSTANCE_VOC_AUTO WHERE NOT EXISTS (SELECT REFSTR FROM "+cls.DBTableName+ " WHERE REFSTR = ALFA_INSTANCE_VOC_AUTO.A_REF) AND A_CLASS_ID = " + cls.Id.ToString();
                            Cntx.ModelSource.ExecuteNativeSqlDirect(sqlDel);
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
            }
        }
        #endregion

    }
}
