/*
 * Builds an in-place multi-row editor over selected QuestionaryIndicator instances and writes
 * edits back to those instances. The edited values are comments, free-text answers, chosen answers
 * and the question's editable custom properties. OnEnterView must run first: it caches the class,
 * the translation flags, the selection, the freeze-column count and the source column list.
 * OnGetEntries saves pending reference-type custom property edits of the previous ds, then
 * rebuilds ds from that state. Each submitted cell edit is written at once by SaveCell in its own
 * transaction; a confirmed OnExitView writes every editable cell of every row in one shared
 * transaction. Rows whose question depends on another answer are colored, and those whose source
 * answer makes them not relevant are cleared and dropped.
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
    /// The AlfaMethod attributes below tie OnEnterView, OnGetEntries (as OnGetPresentationData) and
    /// OnExitView to the EditorHandler name, and OnMasterPropertyValueChanged to ViewHandler.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class QUESI_MultiEditorHandler : AlfaExecutable
    {
        #region fields
        /// <summary>
        /// Data set currently shown. Each OnGetEntries replaces it, and OnExitView and
        /// ConsolidateCustomPropReferenceChanges read it. It stays null until the first build, and
        /// both readers return without writing while it is null.
        /// </summary>
        private AlfaDataSet ds;
        /// <summary>
        /// Resolved in OnEnterView and used by SaveCell, EnableRowEditableCells and
        /// ConsolidateCustomPropReferenceChanges, so OnEnterView has to run before them.
        /// CreateQuestionnaireIndicatorsDataSet and SetDSColor declare locals of the same name that
        /// hide this field inside those methods.
        /// </summary>
        private AlfaClass QI_Class;

        /// <summary>
        /// Computed in OnEnterView. When bIsTranslationCulture is also set, AnswerText writes go to
        /// the translation for the current data culture instead of the base value. Example:
        /// EnableInstanceTranslation true but AnswerText not translatable gives false, so
        /// AnswerText always goes to the base value.
        /// </summary>
        private bool bFreeAnswerTranslatable = false; //EnableInstanceTranslation = true;AnswerText.Translatable = true
        /// <summary>
        /// True only when Comment or AnswerText is translatable and the data culture is neither
        /// invariant nor the default base culture. The Comment and AnswerText read and write paths
        /// test it together with their own translatable flag.
        /// </summary>
        private bool bIsTranslationCulture = false; //Data Languague = Multi. and not the base language
        /// <summary>
        /// Same culture test as bIsTranslationCulture but without the translatable flags. It is
        /// used for editable custom properties, which check each property's own IsTranslatable and
        /// the instance class setting instead.
        /// </summary>
        private bool bTranslationCulture = false; //Data Languague = Multi. and not the invariant language

        /// <summary>
        /// Combined with bIsTranslationCulture, this routes Comment reads and writes to the data
        /// culture's translation instead of the base value.
        /// </summary>
        private bool bCommentTranslatable = false; //[Domain].[Objekttyp].EnableInstanceTranslation = true;[Domain].[Objekttyp].GlobalProperties[Comment].Translatable = true
        /// <summary>
        /// Set when OnExitView throws and reset by OnEnterView. The next
        /// OnMasterPropertyValueChanged clears it and only asks for a rescan, so that one edit
        /// event is not saved.
        /// </summary>
        private bool bOnExitFailed = false;

        //DataSet col names which can always be edited (for inplace edit in Multi-Editor)
        public List<string> GetEditableQuestionProps(AlfaReference aRef)
        {
            // Cache lookup keyed by the question reference. A Hashtable indexer returns null for a
            // missing key, which leads to the load below.
            List<string> propNames = (List<string>)editableQProps[aRef];
            if (propNames == null)
            {
                // Loads the editable property names for this question from the model.
                propNames = QuestionnaireIndicatorManager.QI_EditableCustomProperties.GetQuestionCustomProps(aRef, Cntx.ModelSource);
                if (propNames == null)
                {
                    // A null result becomes an empty list, so a question without editable
                    // properties is also cached and not loaded again.
                    propNames = new List<string>();
                }
                // Stores the list, empty or not, under the question reference for later calls.
                editableQProps[aRef] = propNames;
            }
            return propNames;
        }
        /// <summary>
        /// Per-question cache of editable property names. The names carry no QuestionaryIndicator
        /// prefix, which is why every caller's Find predicate prepends it. Nothing in this class
        /// clears the cache, so lists loaded once stay for the life of the handler.
        /// </summary>
        Hashtable editableQProps = new Hashtable();
        /// <summary>
        /// Stays -1 until OnEnterView reads the global. The data set only sets FixedColCount when
        /// this value is positive.
        /// </summary>
        private int numberOfFreezeHeaderColumns = -1;
        /// <summary>
        /// Column names of the source data set, read from the view globals.
        /// CreateQuestionnaireIndicatorsDataSet adds a column, in this order, only for names that
        /// match an editable custom property and are not yet columns.
        /// </summary>
        private AlfaStrArray dsOri = new AlfaStrArray();
        #endregion

        #region OnEnterView
        /// <summary>
        /// Caches class metadata and translation flags, and pulls state passed in through view
        /// globals. Every other handler here depends on these fields. Any failure, such as a failed
        /// cast of a global, is set on the view's error state instead of being thrown, and the
        /// fields assigned before it keep their new values.
        /// </summary>
        [AlfaMethod("EditorHandler", nameof(OnEnterView))]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                QI_Class = Cntx.ModelSource.FindClassByName("QuestionaryIndicator");
                // Both EnableInstanceTranslation on the class and Translatable on the AnswerText
                // property must be set. Find is called on the property name, so the class must
                // define AnswerText and Comment for these two lines to succeed.
                bFreeAnswerTranslatable = QI_Class.EnableInstanceTranslation && QI_Class.GlobalProperties.Find("AnswerText").Translatable;
                bCommentTranslatable = QI_Class.EnableInstanceTranslation && QI_Class.GlobalProperties.Find("Comment").Translatable;
                // Example: only Comment translatable and a data culture other than invariant and
                // base gives true. AnswerText then still writes base values, because its own flag
                // bFreeAnswerTranslatable is false.
                bIsTranslationCulture = (bCommentTranslatable || bFreeAnswerTranslatable) && (Cntx.ModelSource.DataCulture != AlfaMultiCultureManager.Invariant && Cntx.ModelSource.DataCulture != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture);
                bTranslationCulture = Cntx.ModelSource.DataCulture != AlfaMultiCultureManager.Invariant && Cntx.ModelSource.DataCulture != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
                // The selection, freeze count and original column names come from the view's
                // globals under fixed keys. A null selection is handled later by
                // CreateQuestionnaireIndicatorsDataSet.
                selRefs = (AlfaRefArray)aView.Globals["QUESI_MultiEditor_Refs"];
                // Unboxing to int throws when the global is missing. That exception goes to the
                // catch below, and dsOri and bOnExitFailed then keep their earlier values.
                numberOfFreezeHeaderColumns = (int)aView.Globals["QUESI_NumberOfFreezeHeaderColumns"];
                dsOri = (AlfaStrArray)aView.Globals["QUESI_MultiEditor_OriDatasetColumns"];
                // Each new view entry starts without a pending exit failure.
                bOnExitFailed = false;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
        /// <summary>
        /// Writes reference-type custom property edits still pending in the current ds to their
        /// instances, so they are not lost when OnGetEntries replaces ds. Only changed rows and
        /// changed cells are visited, and only in columns that the row's question lists as
        /// editable. Each matching cell is written in its own transaction, so one failure is logged
        /// and affects only that cell. Cells of other types or other columns are not written here.
        /// </summary>
        public void ConsolidateCustomPropReferenceChanges()
        {
            // Returns when nothing was built yet or no cell changed.
            if (ds == null || !ds.Changed)
            {
                return;
            }

            for (int iRow = 0; iRow < ds.Rows.Count; iRow++)
            {
                int index = iRow;
                if (ds[index].Changed)
                {
                    // Editability depends on the row's Question, so the same column can be
                    // editable in one row and not in another.
                    AlfaReference QuestionRef = Cntx.GetRefValue(ds[index].Reference, "Question");
                    for (int j = 0; j < ds.Columns.Count; j++)
                    {
                        if (ds[index][j].IsChanged())
                        {
                            // Columns are named Class.Property, and the part after the first dot
                            // is the property name. For example, QuestionaryIndicator.Comment
                            // gives Comment.
                            string nameCol = ds.Columns[j].Split('.')[1];
                            // The cached list holds bare names, so the prefix is added before
                            // comparing with the full column name.
                            if (GetEditableQuestionProps(QuestionRef).Find(p => { return "QuestionaryIndicator." + p == ds.Columns[j]; }) != null)//editables
                            {
                                AlfaProperty prop = QI_Class.GetProperty(nameCol);
                                // Only reference properties whose cell holds an AlfaRefImageValue
                                // match here. The pattern variable refImg is then already
                                // non-null.
                                if (prop != null && prop.Type == AlfaValueType.Reference && ds[index][j] is AlfaRefImageValue refImg)
                                {
                                    bool bOK = false;
                                    // EndTransaction gets bOK, which becomes true only after the
                                    // value was put or cleared without an exception.
                                    Cntx.StartTransaction();
                                    try
                                    {
                                        AlfaInstance instance = Cntx.GetInstanceForUpdate(ds[index].Reference);
                                        // A defined image stores its referenced instance on the
                                        // property, and an undefined one clears the property.
                                        if (refImg != null && refImg.Defined())
                                        {
                                            ((AlfaInstance)instance).PutValue(prop.Name, refImg.Datum.Reference);
                                        }
                                        else
                                        {
                                            ((AlfaInstance)instance).ClearValue(prop.Name);
                                        }

                                        bOK = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        // The failure is only logged, and the loops go on with the
                                        // next cell.
                                        LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                                    }
                                    finally
                                    {
                                        Cntx.EndTransaction(bOK);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region OnGetEntries
        /// <summary>
        /// Saves pending reference edits of the previous data set first, because the rebuild
        /// discards ds and with it the changed cells. It then builds a new data set and hands it to
        /// the presentation object. Errors are set on the presentation's error state.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetEntries(AlfaPresentationDataSet anObject)
        {
            try
            {
                ConsolidateCustomPropReferenceChanges();

                CreateQuestionnaireIndicatorsDataSet();
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region OnExitView
        /// <summary>
        /// Does nothing unless bRes is true. Otherwise it walks every row and every editable cell
        /// and writes Comment, AnswerText and the Answer selection to the instances, all inside one
        /// transaction. An exception anywhere ends that transaction with false, is set on the
        /// view's error state, and sets bOnExitFailed.
        /// </summary>
        [AlfaMethod("EditorHandler", nameof(OnExitView))]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }
            try
            {
                // No data set means the view was never filled, so there is nothing to write.
                if (ds == null)
                {
                    return;
                }
                // One transaction covers all rows. bOk is set only after the last row, so a
                // failure in any row ends the whole batch with false.
                Cntx.StartTransaction();
                bool bOk = false;
                try
                {
                    for (int iRow = 0; iRow < ds.Count; iRow++)
                    {
                        // A row whose instance cannot be had for update is skipped entirely.
                        AlfaInstance instance = Cntx.GetInstanceForUpdate(ds[iRow].Reference);
                        if (instance != null)
                        {
                            for (int iCol = 0; iCol < ds.Columns.Count; iCol++)
                            {
                                AlfaDataSetCellInfo info = ds.GetCellInfo(iRow, iCol);
                                // Cells without cell info or marked read-only are skipped. So only
                                // cells that EnableRowEditableCells opened, and that
                                // RefreshTargetQuestionIndicatorRowCells did not strip, are
                                // written.
                                if (info != null && !info.ReadOnly)
                                {
                                    string nameCol = ds.Columns[iCol];
                                    //Kommentar
                                    if (nameCol == "QuestionaryIndicator.Comment")
                                    {
                                        // The cell text is trimmed, so whitespace-only text counts
                                        // as empty and clears the value.
                                        string newStrValue = ds.GetString(iRow, nameCol);
                                        AlfaValue oldValue = instance.GetValue("Comment");
                                        if (!string.IsNullOrEmpty(newStrValue.Trim()))
                                        {
                                            // In a translation culture the text goes into the data
                                            // culture's translation. The base value gets the same
                                            // text only if it was undefined, so a first entry made
                                            // in a translated culture still leaves a base value.
                                            if (bIsTranslationCulture && bCommentTranslatable)
                                            {
                                                AlfaValue val = instance.GetValue("Comment");
                                                if (val == null || !val.Defined())
                                                {
                                                    instance.PutValue("Comment", newStrValue.Trim());
                                                }

                                                instance.PutValueTranslation("Comment", newStrValue.Trim(), Cntx.ModelSource.DataCulture);
                                            }
                                            else
                                            {

                                                instance.PutValue("Comment", newStrValue.Trim());

                                            }

                                        }
                                        else
                                        {
                                            // Emptying the cell in a translation culture removes
                                            // only that culture's translation, and the base value
                                            // stays.
                                            if (bIsTranslationCulture && bCommentTranslatable)
                                            {
                                                instance.ClearValueTranslation("Comment", Cntx.ModelSource.DataCulture);
                                            }
                                            else
                                            {
                                                instance.ClearValue("Comment");
                                            }
                                        }
                                    }
                                    //Freie Antwort
                                    if (nameCol == "QuestionaryIndicator.AnswerText")
                                    {
                                        // Same trimming and routing as for Comment, but controlled
                                        // by bFreeAnswerTranslatable.
                                        string newStrValue = ds.GetString(iRow, nameCol);
                                        if (!string.IsNullOrEmpty(newStrValue.Trim()))
                                        {
                                            if (bFreeAnswerTranslatable && bIsTranslationCulture)
                                            {
                                                AlfaValue val = instance.GetValue("AnswerText");
                                                if (val == null || !val.Defined())
                                                {
                                                    instance.PutValue("AnswerText", newStrValue.Trim());
                                                }
                                                instance.PutValueTranslation("AnswerText", newStrValue.Trim(), Cntx.ModelSource.DataCulture);
                                            }
                                            else
                                            {

                                                instance.PutValue("AnswerText", newStrValue.Trim());
                                            }
                                        }
                                        else
                                        {
                                            if (bFreeAnswerTranslatable && bIsTranslationCulture)
                                            {
                                                instance.ClearValueTranslation("AnswerText", Cntx.ModelSource.DataCulture);
                                            }
                                            else
                                            {
                                                instance.ClearValue("AnswerText");
                                            }
                                        }

                                        //isCompleted
                                        AlfaValue av = instance.GetValue("AnswerText");//Prüffeld wird befüllt wenn freie Antwort UND Antwort vorhanden
                                        // IsCompleted is set from the stored AnswerText after the
                                        // write: true when its base value or a translation is
                                        // defined, otherwise false. Example: clearing only the
                                        // current translation while a base text remains keeps it
                                        // true.
                                        if (av != null)


                                        {
                                            if (av.Defined() || av.TranslationDefined())
                                            {
                                                instance.PutValue("IsCompleted", true);
                                            }
                                            else
                                            {
                                                instance.PutValue("IsCompleted", false);
                                            }
                                        }
                                        else
                                        {
                                            instance.PutValue("IsCompleted", false);
                                        }
                                    }

                                    //Antwort
                                    if (nameCol == "Answer.Name")
                                    {
                                        // The answers written come from the current selection of
                                        // the cell's range data set, not from the cell text.
                                        string newStrValue = ds.GetString(iRow, "Answer.Name");
                                        AlfaRefArray ana = new AlfaRefArray();
                                        AlfaDataSet range = info.Range;
                                        if (range != null)
                                        {
                                            ana = range.GetSelection();
                                        }

                                        // The blank row added for single-choice questions carries
                                        // the empty reference. Removing it makes choosing that row
                                        // the same as choosing no answer.
                                        ana.Remove(AlfaReference.Empty);
                                        // Stored answers of the instance. A null result is treated
                                        // like an empty list.
                                        AlfaRefArray ara = Cntx.GetRefArrayValue(instance.Reference, "Answer");
                                        if (ara == null)
                                        {
                                            ara = new AlfaRefArray();
                                        }

                                        if (ana == null)
                                        {
                                            ana = new AlfaRefArray();
                                        }
                                        // Both lists are sorted before their ToString results are
                                        // compared, so a different order alone does not count as a
                                        // change and writes nothing.
                                        ara.Sort();
                                        ana.Sort();


                                        if (ana.ToString() != ara.ToString())
                                        {

                                            //Beziehungen löschen
                                            if (ana != null && ana.Count > 0)
                                            {
                                                // All existing Answer relations are removed before
                                                // the new ones are added, so the selection replaces
                                                // the old answers instead of merging with them.
                                                AlfaRefArray currentArr = Cntx.GetRefArrayValue(instance.Reference, "Answer");
                                                if (currentArr != null)
                                                {
                                                    for (int i = 0; i < currentArr.Count; i++)
                                                    {
                                                        Cntx.ModelSource.RemoveRelation(instance.Reference, "Answer", currentArr[i]);
                                                    }
                                                }
                                                for (int i = 0; i < ana.Count; i++)
                                                {
                                                    if (!AlfaReference.IsNullOrEmpty(ana[i]))
                                                    {
                                                        Cntx.ModelSource.AddRelation(instance.Reference, "Answer", ana[i]);
                                                    }
                                                }

                                                // The Answer property also receives the new list,
                                                // and IsCompleted is set true. The data set's
                                                // IsCompleted cell is updated only if such a column
                                                // exists.
                                                instance.PutValue("Answer", ana);
                                                instance.PutValue("IsCompleted", true);

                                                if (ds.Columns.Contains("QuestionaryIndicator.IsCompleted"))
                                                {
                                                    ds.PutValue(iRow, "QuestionaryIndicator.IsCompleted", true);
                                                }

                                            }
                                            else
                                            {
                                                // An empty selection removes every Answer relation,
                                                // clears Answer and marks the indicator incomplete,
                                                // in the instance and in an IsCompleted column if
                                                // present.
                                                AlfaRefArray currentArr = Cntx.GetRefArrayValue(instance.Reference, "Answer");
                                                if (currentArr != null)
                                                {
                                                    for (int i = 0; i < currentArr.Count; i++)
                                                    {
                                                        Cntx.ModelSource.RemoveRelation(instance.Reference, "Answer", currentArr[i]);
                                                    }
                                                }
                                                instance.ClearValue("Answer");
                                                instance.PutValue("IsCompleted", false);
                                                if (ds.Columns.Contains("QuestionaryIndicator.IsCompleted"))
                                                {
                                                    ds.PutValue(iRow, "QuestionaryIndicator.IsCompleted", false);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Reached only when no row threw, so only then does EndTransaction receive
                    // true.
                    bOk = true;
                }
                finally
                {
                    Cntx.EndTransaction(bOk);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
                // Makes the next value-change event request a rescan instead of saving an edit.
                bOnExitFailed = true;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a column header from the class caption and the property caption, separated by a
        /// space. The class part tries Caption through Tr.TranslateMM, then Name. The property part
        /// tries GetPropertyCaption, then the raw property name through Tr.TranslateMM. A property
        /// the class lacks goes straight to the raw-name fallback.
        /// </summary>
        private string CreateShowName(AlfaClass aClass, string propName)
        {
            string showName = Tr.TranslateMM(aClass.Caption);
            if (string.IsNullOrEmpty(showName))
            {
                showName = Tr.TranslateMM(aClass.Name);
            }

            AlfaProperty prop = aClass.GetProperty(propName);
            string ret = "";
            if (prop != null)
            {
                ret = Cntx.GetPropertyCaption(aClass, prop, true);
            }

            if (string.IsNullOrEmpty(ret))
            {
                ret = Tr.TranslateMM(propName);
            }

            return showName + " " + ret;
        }


        /// <summary>
        /// Rebuilds ds from selRefs. Fixed columns come first, then custom property columns taken
        /// from dsOri, then one row per selected QuestionaryIndicator reference. Each row receives
        /// its questionnaire, question set and question names, a label for its Object, and cell
        /// infos from EnableRowEditableCells. Afterwards, columns that no row can edit lose their
        /// column info, and rows whose question depends on another answer are marked and checked.
        /// </summary>
        private void CreateQuestionnaireIndicatorsDataSet()
        {
            // A missing selection builds a table with columns but no rows, instead of failing
            // below.
            if (selRefs == null)
            {
                selRefs = new AlfaRefArray();
            }

            // ds is replaced here, so cells changed in the previous instance are only kept if
            // ConsolidateCustomPropReferenceChanges wrote them before this call.
            ds = new AlfaDataSet();
            ds.Info = new AlfaDataSetInfo();
            ds.IsTree = false;
            // This local hides the QI_Class field. EnableRowEditableCells, called below, still
            // uses the field set in OnEnterView.
            AlfaClass QI_Class = Cntx.FindClassByName("QuestionaryIndicator");
            AlfaClass Answer_Class = Cntx.FindClassByName("Answer");

            AlfaClass QSet_Class = Cntx.FindClassByName("QuestionSet");
            AlfaClass Question_Class = Cntx.FindClassByName("Question");
            AlfaClass Quest_Class = Cntx.FindClassByName("Questionary");
            // These exact column names are matched in SaveCell, OnExitView, EnableRowEditableCells
            // and the dependency methods. Renaming one here needs the same change in all of them.
            ds.AddColumn("Questionary.Name", AlfaValueType.String, true);
            ds.AddColumn("QuestionSet.Name", AlfaValueType.String, true);
            ds.AddColumn("Question.Name", AlfaValueType.String, true);
            ds.AddColumn("Answer.Name", AlfaValueType.Text, true);
            ds.AddColumn("QuestionaryIndicator.AnswerText", AlfaValueType.Text, true);
            ds.AddColumn("QuestionaryIndicator.Comment", AlfaValueType.Text, true);

            ds.AddColumn("QuestionaryIndicator.Object", AlfaValueType.String, true);
            // These two columns hold the dependency state that SetDSColor fills in and
            // RefreshTargetQuestionIndicatorRowCells reads. SourceQuestion_Internal gets no column
            // info below, so it has no header and HideNotNeededCells passes over it.
            ds.AddColumn("IsTargetQuestion", AlfaValueType.Boolean, false);
            ds.AddColumn("SourceQuestion_Internal", AlfaValueType.Reference, false);

            // Zero or a negative count leaves FixedColCount at its default.
            if (numberOfFreezeHeaderColumns > 0)
            {
                ds.Info.FixedColCount = numberOfFreezeHeaderColumns;
            }

            // Headers are built per column from the class and property captions through
            // CreateShowName.
            ds.Info.CreateColInfo(CreateShowName(Quest_Class, "Name"), ds.GetColIndex("Questionary.Name"));
            ds.Info.CreateColInfo(CreateShowName(QI_Class, "Object"), ds.GetColIndex("QuestionaryIndicator.Object"));
            ds.Info.CreateColInfo(CreateShowName(QSet_Class, "Name"), ds.GetColIndex("QuestionSet.Name"));
            ds.Info.CreateColInfo(CreateShowName(Question_Class, "Name"), ds.GetColIndex("Question.Name"));
            ds.Info.CreateColInfo(CreateShowName(Answer_Class, "Name"), ds.GetColIndex("Answer.Name"));
            ds.Info.CreateColInfo(CreateShowName(QI_Class, "AnswerText"), ds.GetColIndex("QuestionaryIndicator.AnswerText"));
            ds.Info.CreateColInfo(CreateShowName(QI_Class, "Comment"), ds.GetColIndex("QuestionaryIndicator.Comment"));
            ds.Info.CreateColInfo(SolTr.Translate("Target in Question Dependency"), ds.GetColIndex("IsTargetQuestion"));

            //custom Properties add
            List<AlfaProperty> propsCustomEditable = QuestionnaireIndicatorManager.QI_EditableCustomProperties.GetQuestionaryIndicatorCustomProperties(Cntx.ModelSource);
            // Walks dsOri in order. Names already present as columns are skipped, so a duplicate
            // in dsOri adds only one column.
            for (int i = 0; i < dsOri.Count; i++)
            {
                try
                {
                    if (ds.Columns.Contains(dsOri[i]))
                    {
                        continue;
                    }
                    // Only names equal to QuestionaryIndicator plus an editable custom property
                    // name become columns. Other names in dsOri are ignored.
                    AlfaProperty prop = propsCustomEditable.Find(p => { return "QuestionaryIndicator." + p.Name == dsOri[i]; });
                    if (prop != null)
                    {
                        AlfaValueType type = prop.Type;
                        // Reference properties are shown as reference images and string arrays as
                        // text. EnableRowEditableCells fills editable cells of these columns in
                        // matching form.
                        if (prop.Type == AlfaValueType.Reference)
                        {
                            type = AlfaValueType.RefImage;
                        }
                        else if (prop.Type == AlfaValueType.StringArray)
                        {
                            type = AlfaValueType.Text;
                        }
                        ds.AddColumn("QuestionaryIndicator." + prop.Name, type, false);
                        AlfaDataSetColInfo dsInfoCol = ds.Info.CreateColInfo(CreateShowName(QI_Class, prop.Name), ds.GetColIndex("QuestionaryIndicator." + prop.Name));
                        // Date and date-time columns display with the full date-time pattern of
                        // the current culture.
                        if (prop.Type == AlfaValueType.Date || prop.Type == AlfaValueType.DateTime)
                        {
                            dsInfoCol.ValueFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one custom column is logged, and the remaining columns are
                    // still added.
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                }
            }

            AlfaRefArray questionarys = new AlfaRefArray();

            for (int i = 0; i < selRefs.Count; i++)
            {
                // Only references of the QuestionaryIndicator class become rows, and any other
                // selected reference is skipped.
                if (selRefs[i].ClassId == QI_Class.Id)
                {
                    AlfaDataSetRow newRow = ds.AddEmptyRow();
                    newRow.Reference = selRefs[i];
                    // Names are reached through the indicator's Questionary and Question
                    // references, and through the question's QuestionSet.
                    AlfaReference qRef = (AlfaReference)Cntx.GetRefValue(newRow.Reference, "Questionary");
                    AlfaReference QNRRef = (AlfaReference)Cntx.GetRefValue(newRow.Reference, "Question");
                    AlfaReference QSetRef = (AlfaReference)Cntx.GetRefValue(QNRRef, "QuestionSet");
                    string questionIndexNumber = Cntx.GetStrValue(QNRRef, "Name");
                    string setName = Cntx.GetStrValue(QSetRef, "Name");
                    string qName = Cntx.GetStrValue(qRef, "Name");
                    newRow.Values[ds.GetColIndex("Question.Name")].Set(questionIndexNumber);
                    newRow.Values[ds.GetColIndex("QuestionSet.Name")].Set(setName);
                    newRow.Values[ds.GetColIndex("Questionary.Name")].Set(qName);

                    AlfaReference rRef = (AlfaReference)Cntx.GetRefValue(newRow.Reference, "Object");
                    // Object is shown as a text label from GetInstanceRefImage, and an empty
                    // reference gives an empty label.
                    string Lable = GetInstanceRefImage(rRef);
                    newRow.Values[ds.GetColIndex("QuestionaryIndicator.Object")].Set(Lable);
                    // Runs after the row reference is set, because it loads the instance and its
                    // Question from that reference.
                    EnableRowEditableCells(newRow, ds.Columns);
                    // Distinct questionnaires of all rows are collected so that SetDSColor can ask
                    // for their question dependencies.
                    if (!questionarys.Contains(qRef))
                    {
                        questionarys.Add(qRef);
                    }

                    // Fills custom property cells that are not editable for this row's question
                    // with their stored values. Editable ones were already filled by
                    // EnableRowEditableCells, and properties without a column are skipped.
                    for (int iprop = 0; iprop < propsCustomEditable.Count; iprop++)
                    {
                        try
                        {
                            if (!ds.Columns.Contains("QuestionaryIndicator." + propsCustomEditable[iprop].Name) || GetEditableQuestionProps(QNRRef).Contains(propsCustomEditable[iprop].Name))
                            {
                                continue;
                            }
                            AlfaProperty prop = propsCustomEditable[iprop];
                            // The raw value is set as stored, without the conversion to a
                            // reference image or translation that editable cells get.
                            AlfaValue propValue = Cntx.GetValue(newRow.Reference, propsCustomEditable[iprop].Name);
                            newRow.Values[ds.GetColIndex("QuestionaryIndicator." + propsCustomEditable[iprop].Name)].Set(propValue);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one property is logged, and the row's remaining
                            // properties are still filled.
                            LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                        }
                    }
                }
            }

            // Runs after every row exists, because it scans each row's cell info to decide which
            // columns to hide.
            HideNotNeededCells();

            // Runs last: it may clear instances and remove rows, which relies on cell infos and
            // the dependency columns already being filled.
            SetDSColor(ds, questionarys);
        }

        /// <summary>
        /// Removes the column info, and with it the header, of AnswerText, Answer.Name and each
        /// custom property column when no row has an editable cell there. The column and its values
        /// stay in ds. Example: if every selected question allows free text, no row opens
        /// Answer.Name, so that column loses its info.
        /// </summary>
        private void HideNotNeededCells()
        {
            List<string> possibleCellsToHide = new List<string> { "QuestionaryIndicator.AnswerText", "Answer.Name" };
            List<AlfaProperty> propsCustomEditable = QuestionnaireIndicatorManager.QI_EditableCustomProperties.GetQuestionaryIndicatorCustomProperties(Cntx.ModelSource);
            if (propsCustomEditable != null)
            {
                for (int i = 0; i < propsCustomEditable.Count; i++)
                {
                    possibleCellsToHide.Add("QuestionaryIndicator." + propsCustomEditable[i].Name);
                }
            }

            for (int i = 0; i < possibleCellsToHide.Count; i++)
            {
                bool bCanHide = true;
                string colName = possibleCellsToHide[i];
                int col = ds.GetColIndex(colName);
                // Columns that do not exist or already have no column info are passed over.
                if (col != -1 && ds.GetColInfo(colName) != null)

                {
                    for (int iRow = 0; iRow < ds.Count; iRow++)
                    {

                        AlfaDataSetCellInfo cellInfo = ds.GetCellInfo(iRow, col);
                        // One editable cell in any row is enough to keep the column.
                        if (cellInfo != null && !cellInfo.ReadOnly)
                        {
                            bCanHide = false;
                            break;
                        }

                    }

                    if (bCanHide)
                    {
                        ds.RemoveColInfo(colName);
                    }
                }

            }
        }



        /// <summary>
        /// Selected references from the view globals. OnEnterView replaces the initial empty list
        /// with the global's value, which may be null.
        /// </summary>
        AlfaRefArray selRefs = new AlfaRefArray();
        /// <summary>
        /// Marks the rows whose question depends on another answer. ConditionalQuestions returns
        /// either indicator rows or question rows, and the class of the first row's reference
        /// decides which kind for all rows. Indicator results are matched to rows by reference and
        /// also supply their source in SOURCE_IND, while other results are matched through each
        /// row's Question. Matched rows get fixed foreground and background colors and
        /// IsTargetQuestion set true, and then RefreshTargetQuestionIndicatorCells checks them.
        /// </summary>
        private void SetDSColor(AlfaDataSet dsTmp, AlfaRefArray selected_questionnaires)
        {
            AlfaDataSet QuestionIndicators = QuestionnaireIndicatorManager.ConditionalQuestions(Cntx.ModelSource, selected_questionnaires, null);
            // Without any dependency, no row is colored and the refresh step is skipped as well.
            if (QuestionIndicators == null || QuestionIndicators.Count == 0)
            {
                return;
            }

            AlfaClass QI_Class = Cntx.ModelSource.FindClassByName("QuestionaryIndicator");
            AlfaClass QU_Class = Cntx.ModelSource.FindClassByName("Question");
            // Only the first result row's class is checked, and that result decides the branch for
            // the whole set.
            if (QuestionIndicators[0].Reference.ClassId == QI_Class.Id)
            {
                int iTargetQuestionColumn = dsTmp.GetColIndex("IsTargetQuestion");
                int iSourceQuestionColumn = dsTmp.GetColIndex("SourceQuestion_Internal");
                for (int i = 0; i < QuestionIndicators.Count; i++)
                {
                    AlfaReference QINDRef = QuestionIndicators[i].Reference;
                    // Dependent indicators that have no row in this editor are ignored.
                    AlfaDataSetRow drow = dsTmp.Rows.FindRowByReference(QINDRef);
                    if (drow != null)
                    {
                        drow.RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml("#000000"), ColorTranslator.FromHtml("#eee8aa"));
                        if (iTargetQuestionColumn > -1)
                        {
                            drow.Values[iTargetQuestionColumn].Set(true);
                        }
                        if (iSourceQuestionColumn > -1)
                        {
                            // Only this branch records a source. Rows marked through the question
                            // branch keep an empty SourceQuestion_Internal, and
                            // RefreshTargetQuestionIndicatorRowCells leaves such rows unchanged.
                            AlfaReference SourceRef = QuestionIndicators.GetReference(i, "SOURCE_IND");
                            if (!AlfaReference.IsNullOrEmpty(SourceRef))
                            {
                                drow.Values[iSourceQuestionColumn].Set(SourceRef);
                            }
                        }
                    }
                }
            }
            else
            {
                // Row references of the result are used as question references and compared with
                // each row's Question.
                AlfaRefArray QURefAR = QuestionIndicators.GetRowsReferences();
                for (int i = 0; i < dsTmp.Count; i++)
                {
                    // Rows without a reference cannot have a Question and are skipped.
                    if (!AlfaReference.IsNullOrEmpty(dsTmp[i].Reference))
                    {
                        AlfaReference QURef = (AlfaReference)Cntx.GetRefValue(dsTmp[i].Reference, "Question");

                        if (QURefAR.Contains(QURef))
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

            // Runs in both branches once every dependent row is marked.
            RefreshTargetQuestionIndicatorCells(dsTmp);
        }

        /// <summary>
        /// Checks every marked row against its source and collects rows found not relevant. It then
        /// removes them, first from a parent row's child list when the row has a parent, then from
        /// the data set through RemoveRows.
        /// </summary>
        private void RefreshTargetQuestionIndicatorCells(AlfaDataSet ds)
        {
            AlfaRefArray refsToRemove = new AlfaRefArray();
            for (int i = 0; i < ds.Count; i++)
            {
                // The row method only adds to refsToRemove. No row is removed during this scan, so
                // the indexes passed stay valid.
                RefreshTargetQuestionIndicatorRowCells(ds, i, refsToRemove);
            }
            for (int i = 0; i < refsToRemove.Count; i++)
            {
                AlfaDataSetRow child = ds.Rows.FindRowByReference(refsToRemove[i]);
                if (child != null && child.Parent != null)
                {
                    child.Parent.Rows.Remove(child);
                }
            }

            // Removal uses references, so rows already taken from a parent list are still named
            // here.
            ds.RemoveRows(refsToRemove);

        }

        /// <summary>
        /// Clears the stored values of every row whose SourceQuestion_Internal equals aRef, meaning
        /// the rows that SetDSColor recorded as depending on that source. Rows without a recorded
        /// source are never found here. The displayed cells of those rows are not changed.
        /// </summary>
        private void ClearNonRelevantRowCellsForSource(AlfaDataSet ds, AlfaReference aRef)
        {
            if (ds == null)
            {
                return;
            }
            // Without the internal source column no dependency can be found, so nothing is
            // cleared.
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

        /// <summary>
        /// Clears, on the instance behind aRef, each value shown in an editable cell of its row.
        /// For editable cells with a range, only Answer.Name is cleared: relations removed, Answer
        /// cleared, IsCompleted false. Editable cells without a range map to the
        /// QuestionaryIndicator property after the dot, and clearing AnswerText also sets
        /// IsCompleted false. Each cleared cell uses its own transaction. Returns false only when
        /// the data set or the row is missing.
        /// </summary>
        private bool ClearNonRelevantRowCells(AlfaDataSet ds, AlfaReference aRef)
        {
            if (ds == null)
            {
                return false;
            }
            AlfaDataSetRow row = ds.Rows.FindRowByReference(aRef);
            if (row == null)
            {
                return false;
            }
            for (int i = 0; i < ds.Columns.Count; i++)
            {
                string colName = ds.Columns[i];
                AlfaDataSetCellInfo cellInfo = row.GetCellInfo(i);
                // Read-only cells and cells without info are left as stored.
                if (cellInfo != null && !cellInfo.ReadOnly)
                {
                    if (cellInfo.Range != null)
                    {
                        // Range cells of other columns, such as enum-backed custom properties, are
                        // not cleared.
                        if (colName == "Answer.Name")
                        {
                            bool bOk = false;
                            Cntx.StartTransaction();
                            try
                            {

                                AlfaInstance instance = Cntx.GetInstanceForUpdate(aRef);
                                AlfaRefArray currentAnswer = Cntx.GetRefArrayValue(aRef, "Answer");
                                if (currentAnswer != null)
                                {
                                    for (int j = 0; j < currentAnswer.Count; j++)
                                    {
                                        Cntx.ModelSource.RemoveRelation(aRef, "Answer", currentAnswer[j]);
                                    }
                                }
                                instance.ClearValue("Answer");
                                instance.PutValue("IsCompleted", false);
                                bOk = true;
                                // continue inside try still runs the finally block, so
                                // EndTransaction receives true before the loop moves to the next
                                // column.
                                continue;
                            }
                            catch (Exception ex)
                            {
                                // On error bOk stays false for this cell, and the loop goes on
                                // with the next column.
                                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                            }
                            finally
                            {
                                Cntx.EndTransaction(bOk);
                            }
                        }
                    }
                    else
                    {
                        string prop = "";
                        // Only columns of the indicator class map to a property. Columns of other
                        // classes yield no property and are skipped.
                        if (colName.StartsWith("QuestionaryIndicator."))
                        {
                            prop = colName.Split('.')[1];
                        }
                        if (!string.IsNullOrEmpty(prop))
                        {
                            bool bOk = false;
                            Cntx.StartTransaction();
                            try
                            {

                                AlfaInstance instance = Cntx.GetInstanceForUpdate(aRef);
                                instance.ClearValue(prop);
                                if (colName == "QuestionaryIndicator.AnswerText")
                                {
                                    instance.PutValue("IsCompleted", false);
                                }
                                bOk = true;
                                continue;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                            }
                            finally
                            {
                                Cntx.EndTransaction(bOk);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Decides for one marked row whether it still applies, given its source's answer. A source
        /// row in this data set is read from its cells: the Answer.Name range selection, or the
        /// AnswerText cell for free-text sources. A source missing from the data set is read from
        /// its stored IsCompleted and the manager's check. A not-relevant row is cleared on its
        /// instance and added to refsToRemove. A relevant row whose source has no answer is also
        /// cleared and loses its Answer.Name, AnswerText and Comment cell infos and values, so it
        /// stays visible but uneditable.
        /// </summary>
        private void RefreshTargetQuestionIndicatorRowCells(AlfaDataSet ds, int index, AlfaRefArray refsToRemove)
        {
            int ansrInfo = ds.GetColIndex("Answer.Name");
            int ansFreeFormTextInfo = ds.GetColIndex("QuestionaryIndicator.AnswerText");
            int commentInfo = ds.GetColIndex("QuestionaryIndicator.Comment");
            AlfaDataSetRow ansRow = ds.Rows[index];
            if (ansRow == null)
            {
                return;
            }
            // Rows that SetDSColor did not mark are left alone.
            if (!ds.GetBool(index, "IsTargetQuestion"))
            {
                return;
            }
            AlfaReference QINDRef = ansRow.Reference;
            // Reads the source that SetDSColor stored for this row. It is looked up as a row of
            // this data set and read as an instance below.
            AlfaReference questionRef = ds.GetReference(index, "SourceQuestion_Internal");
            bool hasFO = false;
            if (!AlfaReference.IsNullOrEmpty(questionRef))
            {
                AlfaDataSetRow sourceRow = ds.Rows.FindRowByReference(questionRef);
                // cellExists gates the outcome. If the source row shows neither a matching answer
                // cell nor a free-text cell, this row stays unchanged.
                bool cellExists = false;
                bool bNotRelevant = false;

                bool enablesFreeFormTextAnswers = Cntx.GetBoolValue(questionRef, "EnablesFreeFormTextAnswers");
                if (sourceRow != null) //object on client
                {
                    // Example: a single-choice source whose range has only the blank row selected
                    // gives ana count 1 and removedcount 1, so hasFO is false. Selecting one real
                    // answer gives count 1 and removedcount 0, so hasFO is true.
                    if (!enablesFreeFormTextAnswers && ansrInfo >= 0)
                    {
                        AlfaDataSetCellInfo cellInfo = sourceRow.GetCellInfo(ansrInfo);
                        if (cellInfo != null)

                        {
                            AlfaDataSet range = cellInfo.Range;
                            // With no range, ana stays empty and hasFO false, yet the manager
                            // check still runs with that empty list.
                            AlfaRefArray ana = new AlfaRefArray();
                            if (range != null)
                            {
                                ana = range.GetSelection();
                                int removedcount = 0;
                                if (ana.Contains(AlfaReference.Empty))
                                {
                                    removedcount = 1;
                                }
                                hasFO = ana.Count > removedcount;
                            }
                            cellExists = true;
                            bNotRelevant = QuestionnaireIndicatorManager.NotRelevantTargetQuestionIndicator(Cntx.ModelSource, questionRef, QINDRef, ana);
                        }
                    }
                    if (enablesFreeFormTextAnswers && ansFreeFormTextInfo >= 0 && sourceRow.GetCellInfo(ansFreeFormTextInfo) != null)
                    {
                        // A free-text source counts as answered, and the target as relevant,
                        // exactly when its displayed text is not empty.
                        string free_form = sourceRow.GetString(ansFreeFormTextInfo, true);
                        cellExists = true;
                        bNotRelevant = string.IsNullOrEmpty(free_form);
                        hasFO = !string.IsNullOrEmpty(free_form);
                    }
                }
                else //object in db
                {
                    // Source not in the editor: its stored IsCompleted stands for having an
                    // answer. For choice questions a completed source is also checked by
                    // NotRelevantTargetQuestionIndicatorDB, while an incomplete source makes the
                    // target not relevant.
                    cellExists = true;
                    bool isCompleted = Cntx.GetBoolValue(questionRef, "IsCompleted");
                    hasFO = isCompleted;
                    if (!enablesFreeFormTextAnswers)
                    {
                        if (isCompleted)
                        {
                            bNotRelevant = QuestionnaireIndicatorManager.NotRelevantTargetQuestionIndicatorDB(Cntx.ModelSource, questionRef, QINDRef);
                        }
                        else
                        {
                            bNotRelevant = !isCompleted;
                        }
                    }
                    else
                    {
                        bNotRelevant = !isCompleted;
                    }
                }
                if (cellExists)
                {
                    // Clearing also runs for not-relevant rows, so their stored values are gone
                    // before RefreshTargetQuestionIndicatorCells drops the row.
                    if (bNotRelevant || !hasFO)
                    {
                        ClearNonRelevantRowCells(ds, ansRow.Reference);
                    }
                    if (bNotRelevant)
                    {
                        if (refsToRemove == null)
                        {
                            refsToRemove = new AlfaRefArray();
                        }
                        refsToRemove.Add(ansRow.Reference);
                    }
                    else if (!hasFO)//folgefrage
                    {

                        // Removing the cell infos makes these cells read-only for the other
                        // methods, since OnExitView, HideNotNeededCells and
                        // ClearNonRelevantRowCells all skip cells without info.
                        if (ansFreeFormTextInfo >= 0)
                        {

                            ansRow.RemoveCellInfo(ansFreeFormTextInfo);
                            ansRow.Values[ansFreeFormTextInfo].Clear();
                        }
                        if (ansrInfo >= 0)
                        {
                            ansRow.RemoveCellInfo(ansrInfo);
                            ansRow.Values[ansrInfo].Clear();
                        }
                        if (commentInfo >= 0)
                        {
                            ansRow.RemoveCellInfo(commentInfo);
                            ansRow.Values[commentInfo].Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After a failed OnExitView, the first event here only clears the flag and asks for a
        /// rescan, without saving its edit. Otherwise only the Submit action saves, through
        /// HandleFieldEdit; other action names change nothing.
        /// </summary>
        [AlfaMethod("ViewHandler", nameof(OnMasterPropertyValueChanged))]
        public void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            if (bOnExitFailed)
            {
                bOnExitFailed = false;
                anInfo.RescanAfterExecution = true;
                return;
            }
            if (anInfo.Name == "Submit")
            {
                HandleFieldEdit(anObject, anInfo);
            }
        }


        /// <summary>
        /// For each cell update, a cell with a range first has its range selection rebuilt from the
        /// new value, and SaveCell then reads that selection. Everything is deselected, then each
        /// line of the value is passed to Range.Select. An empty or undefined value selects the
        /// empty text, which for single-choice answers is the blank row.
        /// </summary>
        private void HandleFieldEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            ICollection<CellUpdateInfo> changes = anObject.LatestUpdateInfo;

            // No updates means nothing to save.
            if (changes == null || !changes.Any())
            {
                return;
            }

            for (int index = 0; index < changes.Count; index++)
            {
                // ElementAt is used because ICollection has no indexer.
                CellUpdateInfo cellUpdateInfo = changes.ElementAt(index);

                if (cellUpdateInfo.CellInfo.Range != null)
                {
                    cellUpdateInfo.CellInfo.Range.SelectAll(false);
                    List<string> instrSelected = new List<string>();


                    AlfaValue value = cellUpdateInfo.NewValue;
                    if (value != null && value.Defined())
                    {
                        // Values are split only on CRLF, and empty entries are kept. Example:
                        // "A\r\nB" selects A and B, while "A\r\n" also passes an empty entry.
                        var splitString = new string[] { "\r\n" };
                        string newStrValue = "";
                        if (value != null && value.Defined())
                        {
                            if (value.Type == AlfaValueType.StringArray)
                            {
                                // String arrays are joined with CRLF first, so they split back
                                // into the same entries.
                                newStrValue = ((AlfaStrArray)value.Datum).ToDelimeterString("\r\n");
                            }
                            else
                            {
                                newStrValue = (string)value.Datum;
                            }
                        }
                        string[] delimitedValues = newStrValue.Split(splitString, StringSplitOptions.None);
                        instrSelected.AddRange(delimitedValues);
                    }

                    for (int i = 0; i < instrSelected.Count; i++)
                    {
                        cellUpdateInfo.CellInfo.Range.Select(instrSelected[i], true);
                    }

                    // With nothing defined, selecting the empty text picks the blank row if the
                    // range has one.
                    if (instrSelected.Count == 0)
                    {
                        cellUpdateInfo.CellInfo.Range.Select("", true);
                    }
                }
                // Every update is saved, whether or not its cell had a range.
                SaveCell(anObject.DataSet, cellUpdateInfo);

            }
        }


        /// <summary>
        /// Writes one edited cell to its QuestionaryIndicator instance in its own transaction,
        /// choosing by column. The choices are Comment; AnswerText only when the question allows
        /// free text; Answer.Name only when it does not; or a property in the question's editable
        /// list. Returns false when there is no data set, the cell is unchanged, or the row is not
        /// an indicator. Otherwise it returns true, including when nothing was written or a failure
        /// was logged.
        /// </summary>
        private bool SaveCell(AlfaDataSet ds, CellUpdateInfo cellUpdateInfo)
        {
            if (ds == null)
            {
                return false;
            }
            int Indicator_ClassId = Cntx.GetClassId("QuestionaryIndicator");
            if (!cellUpdateInfo.IsChanged)
            {
                return false;
            }
            AlfaReference Ref = cellUpdateInfo.Row.Reference;
            if (AlfaReference.IsNullOrEmpty(Ref) || Indicator_ClassId != Ref.ClassId)
            {
                return false;
            }
            // The indicator's Question decides which answer column applies and which custom
            // properties are editable.
            AlfaReference QuestionRef = (AlfaReference)Cntx.GetRefValue(Ref, "Question");
            int col = cellUpdateInfo.CellInfo.Col;
            string colName = ds.Columns[col];
            AlfaDataSetCellInfo info = cellUpdateInfo.CellInfo;

            AlfaValue newStrValue = cellUpdateInfo.NewValue;
            if (colName == "QuestionaryIndicator.Comment")
            {
                string strValue = "";
                // An undefined new value is treated as empty text and clears the comment.
                if (newStrValue != null && newStrValue.Defined())
                {
                    strValue = (string)newStrValue.Datum;
                }
                bool bOk = false;
                Cntx.StartTransaction();
                try
                {
                    AlfaInstance instance = Cntx.GetInstanceForUpdate(Ref);
                    if (!string.IsNullOrEmpty(strValue.Trim()))
                    {
                        // Same routing as in OnExitView: the data culture's translation, with the
                        // base value filled only when it was undefined.
                        if (bCommentTranslatable && bIsTranslationCulture)
                        {
                            AlfaValue val = instance.GetValue("Comment");
                            if (val == null || !val.Defined())
                            {
                                instance.PutValue("Comment", strValue.Trim());
                            }
                            instance.PutValueTranslation("Comment", strValue.Trim(), Cntx.ModelSource.DataCulture);
                        }
                        else
                        {

                            instance.PutValue("Comment", strValue.Trim());
                        }
                    }
                    else
                    {
                        if (bCommentTranslatable && bIsTranslationCulture)
                        {
                            instance.ClearValueTranslation("Comment", Cntx.ModelSource.DataCulture);
                        }
                        else
                        {

                            instance.ClearValue("Comment");
                        }
                    }
                    bOk = true;

                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                }
                finally
                {
                    Cntx.EndTransaction(bOk);
                }

            }
            //Freie Antwort
            else if (colName == "QuestionaryIndicator.AnswerText")
            {
                // Free-text edits for questions that do not allow free text are not written.
                if (Cntx.GetBoolValue(QuestionRef, "EnablesFreeFormTextAnswers"))
                {
                    bool bOk = false;
                    Cntx.StartTransaction();
                    try
                    {
                        AlfaInstance instance = Cntx.GetInstanceForUpdate(Ref);
                        string strValue = "";
                        if (newStrValue != null && newStrValue.Defined())
                        {
                            strValue = (string)newStrValue.Datum;
                        }
                        if (!string.IsNullOrEmpty(strValue.Trim()))
                        {
                            if (bIsTranslationCulture && bFreeAnswerTranslatable)
                            {
                                AlfaValue val = instance.GetValue("AnswerText");
                                if (val == null || !val.Defined())
                                {
                                    instance.PutValue("AnswerText", strValue.Trim());
                                }
                                instance.PutValueTranslation("AnswerText", strValue.Trim(), Cntx.ModelSource.DataCulture);
                            }
                            else
                            {

                                instance.PutValue("AnswerText", strValue.Trim());
                            }
                        }
                        else
                        {
                            if (bIsTranslationCulture && bFreeAnswerTranslatable)
                            {
                                instance.ClearValueTranslation("AnswerText", Cntx.ModelSource.DataCulture);
                            }
                            else
                            {

                                instance.ClearValue("AnswerText");
                            }
                        }

                        // Unlike OnExitView, the completion check below uses the incoming value,
                        // not the stored base value.
                        AlfaValue av = instance.GetValue("AnswerText");//Prüffeld wird befüllt wenn freie Antwort UND Antwort vorhanden
                        if (av != null)
                        {
                            // A defined incoming value or any defined translation marks the
                            // indicator completed. Example: an undefined new value with no
                            // translation defined sets IsCompleted false.
                            if ((newStrValue != null && newStrValue.Defined()) || av.TranslationDefined())
                            {
                                instance.PutValue("IsCompleted", true);

                            }
                            else

                            {
                                instance.PutValue("IsCompleted", false);
                            }
                        }
                        else
                        {
                            instance.PutValue("IsCompleted", false);
                        }
                        bOk = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                    }
                    finally
                    {
                        Cntx.EndTransaction(bOk);
                    }
                }
            }
            else
            {
                if (colName == "Answer.Name")
                {
                    // Set only when the selection becomes empty, so follow-up rows are cleared
                    // after this transaction has ended.
                    bool bRefresh = false;


                    // Choice edits for free-text questions are not written.
                    if (!Cntx.GetBoolValue(QuestionRef, "EnablesFreeFormTextAnswers"))
                    {
                        AlfaRefArray ana = new AlfaRefArray();
                        // Read-only cells and cells without info are not saved.
                        if (info != null && !info.ReadOnly)
                        {
                            // The range selection was rebuilt by HandleFieldEdit from the new
                            // value before this call.
                            ana = info.Range.Selection;
                            ana.Remove(AlfaReference.Empty);
                            AlfaRefArray ara = Cntx.GetRefArrayValue(Ref, "Answer");
                            if (ara == null)
                            {
                                ara = new AlfaRefArray();
                            }

                            if (ana == null)
                            {
                                ana = new AlfaRefArray();
                            }
                            // Sorted before comparing their ToString results, as in OnExitView, so
                            // a different order alone writes nothing.
                            ara.Sort();
                            ana.Sort();

                            if (ana.ToString() != ara.ToString())
                            {
                                bool bOk = false;
                                Cntx.StartTransaction();
                                try
                                {

                                    AlfaInstance instance = Cntx.GetInstanceForUpdate(Ref);

                                    if (ana != null && ana.Count > 0)
                                    {
                                        // Existing relations are all removed before the new
                                        // selection is added, so the answers are replaced.
                                        AlfaRefArray currentAnswer = Cntx.GetRefArrayValue(Ref, "Answer");
                                        if (currentAnswer != null)
                                        {
                                            for (int i = 0; i < currentAnswer.Count; i++)
                                            {
                                                Cntx.ModelSource.RemoveRelation(Ref, "Answer", currentAnswer[i]);
                                            }
                                        }

                                        for (int i = 0; i < ana.Count; i++)
                                        {
                                            if (!AlfaReference.IsNullOrEmpty(ana[i]))
                                            {
                                                Cntx.ModelSource.AddRelation(Ref, "Answer", ana[i]);
                                            }
                                        }

                                        // The Answer property mirrors the relations, and a
                                        // non-empty selection marks the indicator complete.
                                        instance.PutValue("Answer", ana);
                                        instance.PutValue("IsCompleted", true);

                                        bRefresh = false;
                                        if (ds.Columns.Contains("QuestionaryIndicator.IsCompleted"))
                                        {
                                            ds.PutValue(cellUpdateInfo.Row.RowID, "QuestionaryIndicator.IsCompleted", true);
                                        }
                                    }
                                    else
                                    {
                                        // An empty selection removes every relation, clears Answer
                                        // and marks the indicator incomplete.
                                        AlfaRefArray currentAnswer = Cntx.GetRefArrayValue(Ref, "Answer");
                                        if (currentAnswer != null)
                                        {
                                            for (int i = 0; i < currentAnswer.Count; i++)
                                            {
                                                Cntx.ModelSource.RemoveRelation(Ref, "Answer", currentAnswer[i]);
                                            }
                                        }

                                        instance.ClearValue("Answer");
                                        instance.PutValue("IsCompleted", false);
                                        bRefresh = true;
                                        if (ds.Columns.Contains("QuestionaryIndicator.IsCompleted"))
                                        {
                                            ds.PutValue(cellUpdateInfo.Row.RowID, "QuestionaryIndicator.IsCompleted", false);
                                        }
                                    }
                                    bOk = true;

                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                                }
                                finally
                                {
                                    Cntx.EndTransaction(bOk);
                                }
                                // Runs after EndTransaction. ClearNonRelevantRowCells opens a
                                // transaction for each cell it clears.
                                if (bRefresh)
                                {
                                    // Only stored values of dependent rows are cleared here, and
                                    // their cells in ds stay as they are.
                                    ClearNonRelevantRowCellsForSource(ds, Ref);
                                }
                            }
                        }
                    }
                }
                else if (GetEditableQuestionProps(QuestionRef).Find(p => { return "QuestionaryIndicator." + p == colName; }) != null)//editables
                {
                    // The property name after the dot is resolved on QI_Class. A property missing
                    // from the class skips the write.
                    string nameCol = colName.Split('.')[1];
                    AlfaProperty prop = QI_Class.GetProperty(nameCol);
                    if (prop != null)
                    {
                        bool bEmptyVal = true;
                        if (newStrValue != null && newStrValue.Defined())
                        {
                            bEmptyVal = false;
                        }
                        bool bOk = false;
                        Cntx.StartTransaction();
                        try
                        {
                            AlfaInstance instance = Cntx.GetInstanceForUpdate(Ref);
                            if (!bEmptyVal)
                            {
                                // Text-like types are trimmed and routed to a translation when the
                                // property, the culture and the instance's class all allow it.
                                // Whitespace-only input clears like an empty value.
                                if (prop.Type == AlfaValueType.String || prop.Type == AlfaValueType.StringArray || prop.Type == AlfaValueType.Text)
                                {
                                    string strValue = (string)newStrValue.Datum;
                                    if (!string.IsNullOrEmpty(strValue.Trim()))
                                    {
                                        if (prop.IsTranslatable && bTranslationCulture && instance.Class.EnableInstanceTranslation)
                                        {
                                            AlfaValue val = instance.GetValue(nameCol);
                                            if (val == null || !val.Defined())
                                            {
                                                instance.PutValue(nameCol, strValue.Trim());
                                            }
                                            instance.PutValueTranslation(nameCol, strValue.Trim(), Cntx.ModelSource.DataCulture);
                                        }
                                        else
                                        {

                                            instance.PutValue(nameCol, strValue.Trim());
                                        }
                                    }
                                    else
                                    {
                                        if (prop.IsTranslatable && bTranslationCulture && instance.Class.EnableInstanceTranslation)
                                        {
                                            instance.ClearValueTranslation(nameCol, Cntx.ModelSource.DataCulture);
                                        }
                                        else
                                        {

                                            instance.ClearValue(nameCol);
                                        }
                                    }
                                }
                                else
                                {
                                    // Reference cells arrive as reference images and are turned
                                    // into plain reference values. An undefined image becomes an
                                    // empty reference value, which is then put rather than
                                    // cleared.
                                    if (prop.Type == AlfaValueType.Reference && newStrValue is AlfaRefImageValue refImg)
                                    {
                                        if (refImg != null && refImg.Defined())
                                        {
                                            newStrValue = new AlfaRefValue((AlfaReference)((AlfaRefImageValue)newStrValue).Datum);
                                        }
                                        else
                                        {
                                            newStrValue = new AlfaRefValue();
                                        }
                                    }
                                    instance.PutValue(nameCol, newStrValue);
                                    // Date and Integer properties are also written as the datum's
                                    // string form through Cntx.PutValue after the typed write.
                                    if (prop.Type == AlfaValueType.Date || prop.Type == AlfaValueType.Integer)
                                    {
                                        Cntx.PutValue(instance.Reference, nameCol, newStrValue.Datum.ToString());
                                    }
                                }
                            }
                            else
                            {
                                // An undefined value clears the property, whatever its type.
                                instance.ClearValue(nameCol);
                            }
                            bOk = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                        }
                        finally
                        {
                            Cntx.EndTransaction(bOk);
                        }
                    }
                }

            }
            return true;
        }



        /// <summary>
        /// Gives a display label for a reference. It tries the model's ref image text, then the
        /// class setting's ImageProperties joined with " - ", then Name, then NAME. Empty
        /// references and references with no instance give an empty string. Example:
        /// ImageProperties "Code,Name" with values A1 and Pump yields "A1 - Pump".
        /// </summary>
        private string GetInstanceRefImage(AlfaReference aRef)
        {
            if (AlfaReference.IsNullOrEmpty(aRef))
            {
                return "";
            }

            AlfaRefImage rim = Cntx.ModelSource.GetRefImage(aRef);
            if (rim != null && !string.IsNullOrEmpty(rim.Image))
            {
                return rim.Image;
            }

            AlfaInstance inst = Cntx.GetInstance(aRef);
            if (inst == null)
            {
                return "";
            }

            string ret = "";
            AlfaClass cl = inst.Class;

            // Empty entries are dropped, so an empty setting falls back to the Name below.
            string[] stPropNames = Cntx.ModelSource.Solution.GetClassSettings(cl.Name, false).ImageProperties.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (stPropNames == null || stPropNames.Length == 0)
            {
                ret = Cntx.GetStrValue(inst, "Name");
                if (string.IsNullOrEmpty(ret))
                {
                    ret = Cntx.GetStrValue(inst, "NAME");
                }
            }
            else
            {
                // The separator goes in only after text exists. An empty first value adds no
                // leading separator, but an empty later value leaves a trailing " - ".
                for (int i = 0; i < stPropNames.Length; i++)
                {
                    string val = Cntx.GetStrValue(inst, stPropNames[i].Trim());
                    if (!string.IsNullOrEmpty(ret))
                    {
                        ret += " - ";
                    }
                    ret += val;
                }
            }
            return ret;
        }
        /// <summary>
        /// Fills a row's editable cells from its instance and marks them editable. Comment is
        /// always editable. Answer.Name is editable when the question does not allow free text, and
        /// AnswerText when it does; the question's editable custom properties are editable too.
        /// Each such cell triggers value-changed events, which reach OnMasterPropertyValueChanged.
        /// dsColumns is walked by index, so its order must match the row's values.
        /// </summary>
        private void EnableRowEditableCells(AlfaDataSetRow aRow, AlfaStrArray dsColumns)
        {
            AlfaInstance instance = Cntx.GetInstance(aRow.Reference);
            AlfaReference QuesRef = (AlfaReference)Cntx.GetRefValue(instance, "Question");
            bool bIsMultiChoice = Cntx.GetBoolValue(QuesRef, "EnablesMultiSelectAnswers");
            bool enablesFreeFormTextAnswers = Cntx.GetBoolValue(QuesRef, "EnablesFreeFormTextAnswers");
            List<string> editablesProps = GetEditableQuestionProps(QuesRef);

            List<string> selectableColl = new List<string> { "QuestionaryIndicator.Comment" };



            if (!enablesFreeFormTextAnswers)
            {
                selectableColl.Add("Answer.Name");
            }
            else
            {
                selectableColl.Add("QuestionaryIndicator.AnswerText");
            }

            for (int i = 0; i < dsColumns.Count; i++)
            {
                string colName = dsColumns[i];
                // Any existing cell info loses its link filter, whether or not the column is
                // editable.
                AlfaDataSetCellInfo info = aRow.GetCellInfo(i);
                if (info != null)
                {
                    info.LinkFilter = null;
                }

                if (selectableColl.Contains(colName) || editablesProps.Find(p => { return "QuestionaryIndicator." + p == colName; }) != null)
                {
                    if (colName == "QuestionaryIndicator.Comment")
                    {
                        // The base comment is shown first. In a translation culture it is replaced
                        // by that culture's translation, which is empty when none exists, so the
                        // base text is not shown then.
                        string strValue = Cntx.GetStrValue(instance, "Comment");
                        aRow.Values[i].Set(strValue);

                        if (bIsTranslationCulture && bCommentTranslatable)
                        {
                            AlfaTrValue trVal = Cntx.GetValue(instance, "Comment").GetTranslation(Cntx.ModelSource.DataCulture);
                            string strTranslation = "";
                            if (trVal != null && trVal.Defined())
                            {
                                strTranslation = trVal.Datum;
                            }
                            aRow.Values[i].Set(strTranslation);
                        }

                        AlfaDataSetCellInfo cellInfo = aRow.GetCellInfo(i);
                        if (cellInfo == null)
                        {
                            cellInfo = aRow.CreateCellInfo(i);
                        }

                        ((AlfaDataSetCellInfo)cellInfo).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;
                        ((AlfaDataSetCellInfo)cellInfo).Tag = "Comment";
                        ((AlfaDataSetCellInfo)cellInfo).ReadOnly = false;
                    }
                    else if (colName == "Answer.Name")
                    {
                        AlfaRefArray ansRefArrRels = Cntx.GetRefArrayValue(instance.Reference, "Answer");
                        AlfaDataSet dsAnswer = null;
                        AlfaReference QuestRange = AlfaReference.Empty;
                        // The offered answers belong to the question's Range answer set, found in
                        // two queries: first the question's Range, then the Answers whose
                        // AnswerSet is that reference. Without a Range row, the second query uses
                        // the empty reference.
                        AlfaSql sql = new AlfaSql("Question", "Range")
                        {
                            Where = $" RefStr = '{QuesRef}'"
                        };
                        var dsRangeTmp = Cntx.ModelSource.GetDataSet(sql);
                        if (dsRangeTmp.Count > 0)
                        {
                            QuestRange = dsRangeTmp.GetReference(0, "Range");
                        }

                        sql = new AlfaSql("Answer", "Name", "SortNumberNum")
                        {
                            Where = $" AnswerSet = '{QuestRange}'"
                        };

                        dsAnswer = Cntx.ModelSource.GetDataSet(sql);

                        // Current Answer relations are preselected. Single-choice lists get an
                        // extra blank row, which lets the user choose no answer and which the save
                        // paths remove as AlfaReference.Empty.
                        dsAnswer.SelectAll(false);
                        dsAnswer.Select(ansRefArrRels, true);
                        if (!bIsMultiChoice)
                        {
                            dsAnswer.AddEmptyRow();
                        }

                        AlfaDataSetCellInfo dsInfo = null;
                        if (dsAnswer != null)
                        {
                            // The answer data set becomes the cell's range, which HandleFieldEdit,
                            // SaveCell and OnExitView read back.
                            dsInfo = aRow.CreateCellInfo(i, dsAnswer);
                        }
                        else
                        {
                            dsInfo = aRow.CreateCellInfo(i);
                        }

                        if (dsInfo != null)
                        {
                            // The displayed text is built from the selected range rows through the
                            // GenericInlineEditHelper service. The last argument is true for
                            // multi-choice fixed lists and false for single choice.
                            var cache = Cntx.ModelSource.ServiceProvider.GetService(typeof(GenericInlineEditHelper)) as GenericInlineEditHelper;
                            dsInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;

                            if (bIsMultiChoice)
                            {
                                dsInfo.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
                                // Only multi-choice questions allow several selected answers.
                                dsAnswer.SelectionMode = DataSetSelMode.Multiple;
                                AlfaValue av = AlfaValue.MakeValue(AlfaValueType.Text);
                                cache.SetValueFromRange(av, dsAnswer, dsAnswer.SelectedIndexes, dsInfo.ChoicePresentationStyle == InplaceEditChoicePresentationStyle.FixedList);
                                aRow.Values[i].Set(av);
                            }
                            else
                            {
                                dsInfo.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
                                AlfaValue av = AlfaValue.MakeValue(AlfaValueType.Text);
                                cache.SetValueFromRange(av, dsAnswer, dsAnswer.SelectedIndexes, false);
                                aRow.Values[i].Set(av);
                            }

                        }
                    }
                    else
                    {
                        if (colName == "QuestionaryIndicator.AnswerText")
                        {
                            // Base AnswerText first, then in a translation culture the data
                            // culture's translation, empty when none exists, as for Comment.
                            AlfaValue freeFormTextAnswer = Cntx.GetValue(instance, "AnswerText");

                            AlfaDataSetCellInfo cellInfo = aRow.GetCellInfo(i);
                            if (cellInfo == null)
                            {
                                cellInfo = aRow.CreateCellInfo(i);
                            }

                            ((AlfaDataSetCellInfo)cellInfo).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;
                            ((AlfaDataSetCellInfo)cellInfo).Tag = "AnswerText";
                            ((AlfaDataSetCellInfo)cellInfo).ReadOnly = false;

                            if (freeFormTextAnswer != null && freeFormTextAnswer.Defined())
                            {
                                aRow[i].Set(freeFormTextAnswer);
                            }

                            if (bIsTranslationCulture && bFreeAnswerTranslatable)
                            {
                                AlfaTrValue transVal = freeFormTextAnswer.GetTranslation(Cntx.ModelSource.DataCulture);
                                string trValue = "";
                                if (transVal != null && transVal.Defined())
                                {
                                    trValue = transVal.Datum;
                                }
                                aRow.Values[i].Set(trValue);
                            }

                        }
                        else if (editablesProps.Find(p => { return "QuestionaryIndicator." + p == colName; }) != null)//editables
                        {


                            string nameCol = colName.Split('.')[1];
                            AlfaProperty prop = QI_Class.GetProperty(nameCol);
                            if (prop != null)
                            {
                                // Text-like properties show their string, or the data culture's
                                // translation when the culture, the property and the class allow
                                // it.
                                if (prop.Type == AlfaValueType.String || prop.Type == AlfaValueType.StringArray || prop.Type == AlfaValueType.Text)
                                {
                                    string strValue = Cntx.GetStrValue(instance, nameCol);
                                    aRow.Values[i].Set(strValue);
                                    if (bTranslationCulture && prop.IsTranslatable && QI_Class.EnableInstanceTranslation)
                                    {
                                        AlfaTrValue trVal = Cntx.GetValue(instance, nameCol).GetTranslation(Cntx.ModelSource.DataCulture);
                                        string strTranslation = "";
                                        if (trVal != null && trVal.Defined())
                                        {
                                            strTranslation = trVal.Datum;
                                        }
                                        aRow.Values[i].Set(strTranslation);
                                    }
                                }
                                else
                                {
                                    AlfaValue val = Cntx.GetValue(instance, nameCol);
                                    if (val != null && val.Defined())
                                    {
                                        // URL values show their link and references show a
                                        // reference image matching the RefImage column type. Other
                                        // values show as stored, and undefined values leave the
                                        // cell blank.
                                        if (val is AlfaUrlValue)
                                        {
                                            aRow.Values[i].Set(((AlfaUrlValue)val).Datum.Link);
                                        }
                                        else if (val is AlfaRefValue)
                                        {
                                            AlfaRefImageValue refImg = new AlfaRefImageValue(Cntx.ModelSource.GetRefImage((AlfaReference)val.Datum));
                                            aRow.Values[i].Set(refImg);
                                        }
                                        else
                                        {

                                            aRow.Values[i].Set(val);
                                        }
                                    }
                                }

                                AlfaDataSetCellInfo cellInfo = aRow.GetCellInfo(i);
                                if (cellInfo == null)
                                {
                                    cellInfo = aRow.CreateCellInfo(i);
                                }

                                ((AlfaDataSetCellInfo)cellInfo).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;
                                ((AlfaDataSetCellInfo)cellInfo).Tag = nameCol;
                                ((AlfaDataSetCellInfo)cellInfo).ReadOnly = false;
                                // Reference cells become editable only when the target class has
                                // an object selector, and then use type-ahead with that selector.
                                // Without a selector they stay read-only.
                                if (prop.Type == AlfaValueType.Reference)
                                {
                                    cellInfo.ReadOnly = true;
                                    string strObjSelector = "";
                                    if (!string.IsNullOrEmpty(prop.TypeInfoAsString))
                                    {
                                        strObjSelector = Cntx.ModelSource.Solution.GetClassSelector(prop.TypeInfo[0]);
                                        if (!string.IsNullOrEmpty(strObjSelector))
                                        {
                                            cellInfo.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.TypeAheadWithSelector;
                                            cellInfo.ObjectSelector = strObjSelector;
                                            cellInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;
                                            cellInfo.ReadOnly = false;
                                        }
                                    }

                                }
                                else if (!string.IsNullOrEmpty(prop.EnumInfo)) //enum object edit 
                                {
                                    // Enum-backed string and string array properties pick from an
                                    // enum range, and string arrays allow several choices.
                                    // HandleFieldEdit rebuilds that range's selection on edit.
                                    if (prop.Type == AlfaValueType.StringArray || prop.Type == AlfaValueType.String)
                                    {
                                        AlfaDataSet dsEnum = Cntx.CreateEnumDataSet(prop.EnumInfo, true, false);
                                        cellInfo.Range = dsEnum;
                                        if (prop.Type == AlfaValueType.StringArray)//für Multiple uf List
                                        {
                                            cellInfo.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
                                            dsEnum.SelectionMode = DataSetSelMode.Multiple;
                                        }
                                        else
                                        {
                                            cellInfo.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a data set with one RefImage column named Image and a single empty row.
        /// </summary>
        protected AlfaDataSet CreateRangeDataSet()
        {
            AlfaDataSet newDataSet = Cntx.CreateDataSet();
            newDataSet.AddColumn("Image", AlfaValueType.RefImage, false);
            newDataSet.AddEmptyRow();
            return newDataSet;
        }
    }
    #endregion
}
