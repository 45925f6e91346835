/*
 * Lets the user copy the answer of one questionnaire indicator onto a selection of other
 * indicators. OnEnterView reads the source reference, the candidate references and the
 * non-editable targets from the view's globals and caches class translation flags. OnGetEntries
 * then builds the selectable list with CreateQuestionnaireIndicatorsDataSet, which keeps only
 * compatible targets, and SetDSColor highlights rows tied to conditional questions. When the view
 * closes with success, Copy writes the source's properties into every selected row's instance and
 * then clears questions that are no longer relevant. The fields ds, oriRef, dsRefs,
 * nonEditableTargetRefs and QI_Class carry state between these events, so OnEnterView has to run
 * before the other handlers.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Schema;


namespace ITPlanSolution
{
    #region Editor handler
    [AlfaClass("EditorHandler")]
    public class QUESI_CopyToSelection_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Holds the list built for the presentation. Its row selection is what Copy reads to
        /// decide which targets to update.
        /// </summary>
        AlfaDataSet ds;
        AlfaClass QI_Class;
        bool bFreeAnswerTranslatable, bIsTranslationCulture, bCommentTranslatable;
        AlfaRefArray dsRefs;
        AlfaReference oriRef;
        /// <summary>
        /// Caches the editable custom property names for each question reference, so each question
        /// is looked up in the model only once per handler instance.
        /// </summary>
        Hashtable editableQProps = new Hashtable();
        /// <summary>
        /// Indicators whose keys appear here are never offered as targets. The table is filled from
        /// the view globals in OnEnterView and is used without a null check afterwards.
        /// </summary>
        Hashtable nonEditableTargetRefs;


        #region Constructors

        public QUESI_CopyToSelection_EditorHandler()
        {
        }

        /// <summary>
        /// Returns the cached property names for a question, loading them on first use. A null
        /// result from the manager is stored as an empty list, so a question without editable
        /// properties is not queried again.
        /// </summary>
        List<string> GetEditableQuestionProps(AlfaReference aRef)
        {
            List<string> props = (List<string>)editableQProps[aRef];
            if (props == null)
            {
                props = QuestionnaireIndicatorManager.QI_EditableCustomProperties.GetQuestionCustomProps(aRef, Cntx.ModelSource);
                if (props == null)
                {
                    props = new List<string>();
                }
                editableQProps[aRef] = props;
            }

            return props;
        }
        #endregion Constructors

        #region Event handling
        /// <summary>
        /// Captures everything the later events need. It looks up the QuestionaryIndicator class,
        /// decides whether AnswerText and Comment are translatable, and reads the three globals,
        /// replacing any that are missing with empty values. Errors go to the view's error state.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                QI_Class = Cntx.ModelSource.FindClassByName("QuestionaryIndicator");

                bFreeAnswerTranslatable = QI_Class.EnableInstanceTranslation && QI_Class.GlobalProperties.Find("AnswerText").Translatable;
                bCommentTranslatable = QI_Class.EnableInstanceTranslation && QI_Class.GlobalProperties.Find("Comment").Translatable;
                // Set only when one of those properties is translatable and the data culture is
                // neither the invariant culture nor the base culture of the default culture.
                bIsTranslationCulture = (bCommentTranslatable || bFreeAnswerTranslatable) && (Cntx.ModelSource.DataCulture != AlfaMultiCultureManager.Invariant && !(Cntx.ModelSource.DataCulture == Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture));

                oriRef = (AlfaReference)aView.Globals["QUESI_CopyAnswerTo_FromRef"];
                if (oriRef == null)
                    oriRef = AlfaReference.Empty;
                dsRefs = (AlfaRefArray)aView.Globals["QUESI_CopyAnswerTo_DSRefs"];
                if (dsRefs == null)
                {
                    dsRefs = new AlfaRefArray();
                }
                nonEditableTargetRefs = (Hashtable)aView.Globals["QUESI_CopyAnswerTo_NonEditableTargetRefs"];
                if (nonEditableTargetRefs == null)
                {
                    nonEditableTargetRefs = new Hashtable();
                }
            }
            catch (Exception anException)
            {
                aView.ErrorState.Set(anException);
            }
        }

        /// <summary>
        /// Rebuilds ds each time the presentation asks for data and hands it to the pageable
        /// presentation object. Errors are recorded on that object.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetEntries(AlfaPresentationDataSet anObject)
        {
            try
            {
                CreateQuestionnaireIndicatorsDataSet();
                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception e)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Copies the source indicator into each selected row with a non-empty reference, and
        /// returns true when at least one instance was updated. Any exception is written to the
        /// debug log and makes the result false instead of being thrown.
        /// </summary>
        bool Copy()
        {
            bool bRes = false;

            if (ds == null)
                return bRes;

            AlfaReference oriRef = this.oriRef;

            AlfaInstance oriInst = Cntx.ModelSource.GetInstance(oriRef);

            Hashtable DSToConditionalPROC = new Hashtable();

            try
            {
                AlfaInstArray updInst = new AlfaInstArray();
                for (int index = 0; index < ds.Count; index++)
                {
                    AlfaDataSetRow ds_row = ds[index];
                    if (ds_row.IsSelected && !AlfaReference.IsNullOrEmpty(ds_row.Reference))
                    {
                        AlfaInstance updateInst = Cntx.GetInstanceForUpdate(ds_row.Reference);
                        // The copy list starts with these fixed answer fields. The question's
                        // editable simple custom properties are appended next, and then every
                        // public, visible, simple property of the source class not already listed.
                        string props = "IsCompleted,Answer,AnswerText,Comment,DoNotPropagate";

                        List<string> propsTmp = GetEditableQuestionProps(Cntx.GetRefValue(ds_row.Reference, "Question"));
                        if (propsTmp != null)
                        {
                            for (int pIndex = 0; pIndex < propsTmp.Count; pIndex++)
                            {
                                AlfaProperty prop = QI_Class.GetProperty(propsTmp[pIndex]);
                                if (prop != null && prop.IsSimple())
                                {
                                    props = props + "," + propsTmp[pIndex];
                                }
                            }
                        }
                        for (int pIndex = 0; pIndex < oriInst.Class.GlobalProperties.Count; pIndex++)
                        {
                            AlfaProperty prop = oriInst.Class.GlobalProperties[pIndex];
                            // Wrapping both sides in commas matches whole names only. For example,
                            // ",IsCompleted,Answer,AnswerText,Comment,DoNotPropagate," contains
                            // ",Answer,", so Answer is not added twice, while a property named
                            // Text does not match inside AnswerText.
                            if (prop.Accessibility == AlfaAccessibility.Public && prop.Visibility == Visibility.Visible && prop.IsSimple() && !("," + props + ",").Contains("," + prop.Name + ","))
                            {
                                props = props + "," + prop.Name;
                            }
                        }
                        Cntx.ModelSource.CopyInstance(oriInst, updateInst, props);
                        updInst.Add(updateInst);

                        // Conditional questions are looked up per target after its copy, and their
                        // indicator references are stored by target for the second pass.
                        AlfaDataSet ds1 = QuestionnaireIndicatorManager.ConditionalQuestions(Cntx.ModelSource, null, updateInst.Reference);
                        if (ds1 != null && ds1.Count > 0)
                        {
                            AlfaRefArray qiRefs1 = ds1.GetRowsReferences();
                            DSToConditionalPROC[updateInst.Reference] = qiRefs1;
                        }
                    }
                }
                if (updInst.Count > 0)
                {
                    bRes = true;
                }
                // The clean-up of dependent questions runs only after every selected target has
                // been copied.
                for (int index = 0; index < updInst.Count; index++)
                {
                    AlfaReference qiRef = updInst[index].Reference;
                    AlfaRefArray depQIRefs = (AlfaRefArray)DSToConditionalPROC[qiRef];
                    if (depQIRefs != null && depQIRefs.Count > 0)
                    {
                        QUESI_EditorHandler.ClearNonRelevantQuestionsForSource(Cntx, updInst[index].Reference, depQIRefs);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message);
                bRes = false;
            }
            return bRes;
        }


        /// <summary>
        /// Runs Copy only when the view closes with success and a list was built. Copy's boolean
        /// result is not used here.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            try
            {
                if (ds == null)
                    return;
                Copy();
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }

        }
        #endregion Event handling
        #region Private methods

        /// <summary>
        /// Builds a column caption from the class caption (falling back to the translated class
        /// name) and the property caption (falling back to the translated property name). For
        /// example, a class caption "Question" and a property caption "Name" give "Question Name".
        /// </summary>
        string CreateShowName(AlfaClass aClass, string propName)
        {
            string s = Tr.TranslateMM(aClass.Caption);
            if (string.IsNullOrEmpty(s))
            {
                s = Tr.TranslateMM(aClass.Name);
            }

            AlfaProperty prop = aClass.GetProperty(propName);
            string c = "";
            if (prop != null)
            {
                c = Cntx.GetPropertyCaption(aClass, prop, true);
            }

            if (String.IsNullOrEmpty(c))
            {
                c = Tr.TranslateMM(propName);
            }
            return s + " " + c;
        }

        /// <summary>
        /// Creates a flat dataset with four visible name columns and two hidden ones,
        /// IsTargetQuestion and SourceQuestion_Internal, which SetDSColor fills. It adds one row
        /// for each candidate indicator that passes the filters below.
        /// </summary>
        void CreateQuestionnaireIndicatorsDataSet()
        {
            if (dsRefs == null)
            {
                dsRefs = new AlfaRefArray();
            }

            ds = new AlfaDataSet();
            ds.Info = new AlfaDataSetInfo();
            ds.IsTree = false;

            AlfaClass qIClass = Cntx.FindClassByName("QuestionaryIndicator");
            AlfaClass qSetClass = Cntx.FindClassByName("QuestionSet");
            AlfaClass questionClass = Cntx.FindClassByName("Question");
            AlfaClass questionaryClass = Cntx.FindClassByName("Questionary");

            ds.AddColumn("Questionary.Name", AlfaValueType.String, true);

            ds.AddColumn("QuestionSet.Name", AlfaValueType.String, true);
            ds.AddColumn("Question.Name", AlfaValueType.String, true);
            ds.AddColumn("QuestionaryIndicator.Object", AlfaValueType.String, true);
            ds.AddColumn("IsTargetQuestion", AlfaValueType.Boolean, false);
            ds.AddColumn("SourceQuestion_Internal", AlfaValueType.Reference, false);

            ds.Info.CreateColInfo(CreateShowName(questionaryClass, "Name"), ds.GetColIndex("Questionary.Name"));
            ds.Info.CreateColInfo(CreateShowName(qSetClass, "Name"), ds.GetColIndex("QuestionSet.Name"));
            ds.Info.CreateColInfo(CreateShowName(questionClass, "Name"), ds.GetColIndex("Question.Name"));
            ds.Info.CreateColInfo(CreateShowName(qIClass, "Object"), ds.GetColIndex("QuestionaryIndicator.Object"));

            AlfaReference Question = Cntx.GetRefValue(oriRef, "Question");
            AlfaReference QSet = Cntx.GetRefValue(oriRef, "Questionary");
            bool freeAnswer = Cntx.GetBoolValue(Question, "EnablesFreeFormTextAnswers");
            AlfaRefArray oriRefArr = (AlfaRefArray)Cntx.GetRefArrayValue(oriRef, "Answer");

            AlfaRefArray selQRefs = new AlfaRefArray();
            Hashtable answerSetsRanges = new Hashtable();
            for (int index = 0; index < dsRefs.Count; index++)
            {
                // Only QuestionaryIndicator references are considered. The source itself and any
                // target marked as non-editable are skipped.
                if (dsRefs[index].ClassId == qIClass.Id)
                {
                    if (dsRefs[index] == oriRef)
                        continue;

                    if (nonEditableTargetRefs.ContainsKey(dsRefs[index]))
                        continue;

                    AlfaReference targetQSetRef = Cntx.GetRefValue(dsRefs[index], "Questionary");
                    AlfaReference targetQRef = Cntx.GetRefValue(dsRefs[index], "Question");

                    // For a free-form source question, the target question must also allow
                    // free-form text. Otherwise, when the source has chosen answers, the target's
                    // range must contain them.
                    if (freeAnswer)
                    {
                        if (Cntx.GetBoolValue(targetQRef, "EnablesFreeFormTextAnswers") != freeAnswer)
                        {
                            continue;
                        }
                    }
                    else if (oriRefArr != null && oriRefArr.Count > 0)
                    {
                        AlfaReference targetRange = Cntx.GetRefValue(targetQRef, "Range");
                        AlfaRefArray targetAnswers = null;
                        if (!AlfaReference.IsNullOrEmpty(targetRange))
                        {
                            if (answerSetsRanges.ContainsKey(targetRange))
                            {
                                targetAnswers = (AlfaRefArray)answerSetsRanges[targetRange];
                            }
                            else
                            {
                                AlfaSql sql = new AlfaSql("Answer", "Name", "SortNumberNum");
                                sql.Where = " AnswerSet = '" + targetRange.ToString() + "'";
                                targetAnswers = Cntx.ModelSource.GetDataSet(sql).GetRowsReferences();
                            }
                        }
                        if (targetAnswers == null)
                        {
                            targetAnswers = new AlfaRefArray();
                        }

                        // skip stays true only when every source answer is found among the target
                        // range's answers; one missing answer sets it false, and the row is
                        // dropped. For example, source answers {A, B} against a range {A, B, C}
                        // keep the row, while a range {A, C} drops it. A target with no range has
                        // no answers, so it is dropped whenever the source has answers.
                        bool skip = true;
                        for (int rIndex = 0; rIndex < oriRefArr.Count; rIndex++)
                        {
                            if (!targetAnswers.Contains(oriRefArr[rIndex]))
                            {
                                skip = false;
                                break;
                            }
                        }
                        if (!skip)
                        { 
                            continue; 
                        }
                    }
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Reference = dsRefs[index];

                    AlfaReference QSetRef = Cntx.GetRefValue(row.Reference, "QuestionSet");
                    string qName = Tr.TranslateMM(Cntx.GetStrValue(targetQRef, "Name"));
                    string qSetName = Tr.TranslateMM(Cntx.GetStrValue(QSetRef, "Name"));
                    string qSetsName = Tr.TranslateMM(Cntx.GetStrValue(targetQSetRef, "Name"));
                    row.Values[ds.GetColIndex("Question.Name")].Set(qName);
                    row.Values[ds.GetColIndex("QuestionSet.Name")].Set(qSetName);
                    row.Values[ds.GetColIndex("Questionary.Name")].Set(qSetsName);
                    AlfaReference targetObjectRef = Cntx.GetRefValue(row.Reference, "Object");
                    string qiName = GetInstanceRefImage(targetObjectRef);
                    row.Values[ds.GetColIndex("QuestionaryIndicator.Object")].Set(qiName);
                    // Each target questionnaire is collected once and passed to SetDSColor to find
                    // its conditional questions.
                    if (!selQRefs.Contains(targetQSetRef))
                    {
                        selQRefs.Add(targetQSetRef);
                    }
                }
            }

            SetDSColor(ds, selQRefs);
        }

        /// <summary>
        /// Highlights the rows tied to conditional questions of the selected questionnaires. The
        /// class of the first returned row decides how all the rows are read. If they are
        /// indicators, the matching rows are colored and get IsTargetQuestion and their source
        /// indicator from SOURCE_IND. Otherwise the returned rows are taken as questions, and every
        /// list row whose question is among them is colored and flagged.
        /// </summary>
        private void SetDSColor(AlfaDataSet dsTmp, AlfaRefArray selected_questionnaires)
        {
            // we need to highlight for questions from Related (dependent) if
            // one question from selection set is selected in current QuestionSet
            AlfaDataSet conds = QuestionnaireIndicatorManager.ConditionalQuestions(Cntx.ModelSource, selected_questionnaires, null);
            if (conds == null || conds.Count == 0)
            {
                return;
            }


            AlfaClass QInd_Class = Cntx.ModelSource.FindClassByName("QuestionaryIndicator");
            AlfaClass Q_Class = Cntx.ModelSource.FindClassByName("Question");

            if (conds[0].Reference.ClassId == QInd_Class.Id)
            {
                int targetQ_Column_Index = dsTmp.GetColIndex("IsTargetQuestion");
                int sourceQ_Column_Index = dsTmp.GetColIndex("SourceQuestion_Internal");
                for (int index = 0; index < conds.Count; index++)
                {
                    AlfaReference qiRef = conds[index].Reference;
                    AlfaDataSetRow ds_row = dsTmp.Rows.FindRowByReference(qiRef);
                    if (ds_row != null)
                    {
                        ds_row.RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml("#000000"), ColorTranslator.FromHtml("#eee8aa"));
                        // GetColIndex may return -1 when a column is absent, and these guards skip
                        // the write in that case.
                        if (targetQ_Column_Index > -1)
                        {
                            ds_row.Values[targetQ_Column_Index].Set(true);
                        }
                        if (sourceQ_Column_Index > -1)
                        {
                            AlfaReference srcQRef = conds.GetReference(index, "SOURCE_IND");
                            if (!AlfaReference.IsNullOrEmpty(srcQRef))
                            {
                                ds_row.Values[sourceQ_Column_Index].Set(srcQRef);
                            }
                        }
                    }
                }
            }
            else
            {
                AlfaRefArray condQRefs = conds.GetRowsReferences();

                for (int index = 0; index < dsTmp.Count; index++)
                {
                    if (!AlfaReference.IsNullOrEmpty(dsTmp[index].Reference))
                    {
                        AlfaReference qRef = Cntx.GetRefValue(dsTmp[index].Reference, "Question");
                        if (condQRefs.Contains(qRef))
                        {
                            dsTmp[index].RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml("#000000"), ColorTranslator.FromHtml("#eee8aa"));
                            if (dsTmp.Columns.Contains("IsTargetQuestion"))
                            {
                                dsTmp.SetValue(index, "IsTargetQuestion", true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces a display string for a reference. It uses the model's stored image when that is
        /// non-empty, and otherwise builds one from the instance itself, returning an empty string
        /// for an empty reference or a missing instance.
        /// </summary>
        string GetInstanceRefImage(AlfaReference aRef)
        {
            // fill this with instance image
            if (AlfaReference.IsNullOrEmpty(aRef))
                return "";

            AlfaRefImage refImage = Cntx.ModelSource.GetRefImage(aRef);
            if (refImage != null && !string.IsNullOrEmpty(refImage.Image))
                return refImage.Image;

            AlfaInstance theInstance = Cntx.GetInstance(aRef);
            if (theInstance == null)
                return "";

            string refImg = "";
            AlfaClass aClass = theInstance.Class;
            string[] iProps = Cntx.ModelSource.Solution.GetClassSettings(aClass.Name, false).ImageProperties.Split(',');
            // Split always returns at least one element, so an empty setting gives one empty
            // property name and is treated as no image properties.
            if (iProps == null || iProps.Length == 0 || (iProps.Length == 1 && String.IsNullOrWhiteSpace(iProps[0])))
            {
                // With no image properties configured, the value of Name is used, and if that is
                // empty, the value of NAME.
                refImg = Cntx.GetStrValue(theInstance, "Name");
                if (String.IsNullOrEmpty(refImg))
                {
                    refImg = Cntx.GetStrValue(theInstance, "NAME");
                }
            }
            else
            {
                // The configured properties are read in order and joined with " - ". The separator
                // is added only once some text has accumulated, so values ("", "Server") give
                // "Server", while ("C1", "Server") give "C1 - Server".
                for (int pIndex = 0; pIndex < iProps.Length; pIndex++)
                {
                    string obj_name = Cntx.GetStrValue(theInstance, iProps[pIndex].Trim());
                    if (!String.IsNullOrEmpty(refImg))
                    {
                        refImg = refImg + " - ";
                    }
                    refImg = refImg + (obj_name);
                }
            }
            return refImg;
        }
        #endregion Private methods
    }
    #endregion
}
