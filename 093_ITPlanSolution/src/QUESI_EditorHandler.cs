/*
 * Drives the server side of an editor for one questionnaire indicator record. On entering the
 * view, it reads the linked question's flags (free text, multi-select, radio button, object
 * issues) and shows only the matching answer controls. It also fills the question name and
 * description with translations where available, and appends generated controls for custom
 * properties. The OnGetControlData handlers then fill the answer list, combo or radio group, the
 * object issue list and the answer description text, each gated by flags that OnEnterView stores
 * in fields, so OnEnterView must run first. On exit, the chosen answers and issues are written
 * back as relations, IsCompleted is updated, and dependent conditional questions found on enter
 * are cleared when they no longer apply.
 */
using System;
using System.Text;
using System.Data;

using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen;
using MibeNor;

using FlexCel.Core;
using FlexCel.XlsAdapter;

namespace ITPlanSolution
{
    ///<summary>
    ///This class is the server side entry of editor 'QUESI'.
    ///</summary>
    [AlfaClass("EditorHandler")]
    public class QUESI_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Reference of the view's base record (its RefStr value), captured in OnEnterView.
        /// </summary>
        AlfaReference questionIndicator;
        /// <summary>
        /// Starts as true, so until OnEnterView reads the question, OnGetMultiAnswer proceeds while
        /// OnGetAnswer and OnGetAnswerRadioButton return early.
        /// </summary>
        bool bMultiAnswer = true;
        /// <summary>
        /// Only assigned when the question has a Range; otherwise it keeps its previous value,
        /// false by default.
        /// </summary>
        bool bRadioButton = false;
        bool bIsFreeText = false;
        /// <summary>
        /// Set by whichever answer data handler runs. It tells OnGetAnswerDescription to read the
        /// live selection from the answer control rather than the stored Answer value.
        /// </summary>
        bool answerLoaded = false;

        /// <summary>
        /// Read from the question's EnableObjectIssues flag in OnEnterView; gates both loading and
        /// saving of object issues.
        /// </summary>
        bool objectIssuesEnabled;

        /// <summary>
        /// Conditional questions that depend on this indicator, computed in OnEnterView and walked
        /// in OnExitView to clear targets that became irrelevant.
        /// </summary>
        AlfaDataSet dsTargets;
        /// <summary>
        /// Column names of the simplified dataset taken from the view globals; null means custom
        /// properties are not filtered by column.
        /// </summary>
        AlfaStrArray dsOriCols;

        #region Constructors
        public QUESI_EditorHandler()
        {
        }
        #endregion

        #region Functions and procedures
        /// <summary>
        /// Selects REFSTR from the ANSWER table, restricted to the given answer set when aGroup is
        /// non-empty. A null or empty group returns every answer. Duplicate references are removed
        /// before the array is returned.
        /// </summary>
        public AlfaRefArray GetAnswerRefs(AlfaReference aGroup)
        {
            AlfaRefArray result = new AlfaRefArray();

            string str = "";

            str += " SELECT REFSTR FROM ANSWER WHERE 1 = 1 ";

            if (!AlfaReference.IsNullOrEmpty(aGroup))
            {
                str += " AND ANSWERSET = " + aGroup.ToSqlString();
            }

            AlfaDataSet ds = (AlfaDataSet)Cntx.ModelSource.GetDataSetSql(str);

            for (int i = 0; i < ds.Count; i++)
            {
                result.Add(ds.GetReference(i, "REFSTR"));
            }

            result.RemoveDuplications();

            return result;
        }
        #endregion
        #region Event handlers

        /// <summary>
        /// Fills the multi-select answer list. The question's Range (its answer set) is read from
        /// the first matching Question row. All answers of that set are loaded in SortNumberNum
        /// order, everything is deselected, and then the indicator's stored answers are reselected.
        /// With no Range, the control's dataset is left untouched; errors are only logged.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetMultiAnswer(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!bMultiAnswer)
                {
                    return;
                }

                answerLoaded = true;

                AlfaRefArray answerRefs = (AlfaRefArray)Cntx.GetRefArrayValue(aView.BaseReference, "Answer");
                AlfaReference questionRef = Cntx.GetRefValue(aView.BaseReference, "Question");

                AlfaSql sql = new AlfaSql("Question", "Range", "Range");
                sql.Where = " RefStr like " + questionRef.ToSqlString();

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                AlfaReference range = null;

                if (ds.Count > 0)
                {
                    range = ds.GetReference(0, "Range");
                }

                GetAnswerRefs(range);

                if (!AlfaReference.IsNullOrEmpty(range))
                {
                    sql = new AlfaSql("Answer", "Name", "SortNumberNum");
                    sql.Where = " AnswerSet = " + range.ToSqlString() + " ";

                    AlfaDataSet resultSet = Cntx.GetDataSet(sql);
                    // Clearing the selection first makes the stored Answer value the only source
                    // of checked rows.
                    resultSet.SelectAll(false);
                    if (answerRefs != null)
                    {
                        resultSet.Select(answerRefs, true);
                    }

                    aCtrl.DataSet = resultSet;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, "OnGetMultiAnswer QUESI_EditorHandler " + e.Message);
            }
        }

        /// <summary>
        /// Single-answer variant of OnGetMultiAnswer for the combo box. It runs only when
        /// multi-select is off, and it adds a blank row so the user can pick no answer.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAnswer(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (bMultiAnswer)
                {
                    return;
                }

                answerLoaded = true;

                AlfaRefArray answerRefs = (AlfaRefArray)Cntx.GetRefArrayValue(aView.BaseReference, "Answer");
                AlfaReference questionRef = Cntx.GetRefValue(aView.BaseReference, "Question");

                AlfaSql sql = new AlfaSql("Question", "Range", "Range");
                sql.Where = " RefStr like " + questionRef.ToSqlString();

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                AlfaReference range = null;

                if (ds.Count > 0)
                {
                    range = ds.GetReference(0, "Range");
                }

                if (!AlfaReference.IsNullOrEmpty(range))
                {
                    sql = new AlfaSql("Answer", "Name", "SortNumberNum");
                    sql.Where = " AnswerSet = " + range.ToSqlString() + " ";

                    AlfaDataSet resultSet = Cntx.GetDataSet(sql);
                    resultSet.SelectAll(false);
                    if (answerRefs != null)
                    {
                        resultSet.Select(answerRefs, true);
                    }

                    // The blank row carries AlfaReference.Empty; OnExitView removes that reference
                    // from the selection before saving, and OnGetAnswerDescription skips it.
                    resultSet.AddEmptyRow().Reference = AlfaReference.Empty;
                    aCtrl.DataSet = resultSet;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, "OnGetAnswer QUESI_EditorHandler " + e.Message);
            }
        }

        /// <summary>
        /// Same loading as OnGetAnswer but without the blank row, since a radio group shows every
        /// option as a button. It runs whenever multi-select is off, like OnGetAnswer.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAnswerRadioButton(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {

                if (bMultiAnswer)
                {
                    return;
                }

                answerLoaded = true;

                AlfaRefArray answerRefs = (AlfaRefArray)Cntx.GetRefArrayValue(aView.BaseReference, "Answer");
                AlfaReference questionRef = Cntx.GetRefValue(aView.BaseReference, "Question");

                AlfaSql sql = new AlfaSql("Question", "Range", "Range");
                sql.Where = " RefStr like " + questionRef.ToSqlString();

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                AlfaReference range = AlfaReference.Empty;

                if (ds.Count > 0)
                {
                    range = ds.GetReference(0, "Range");
                }

                if (!AlfaReference.IsNullOrEmpty(range))
                {
                    sql = new AlfaSql("Answer", "Name", "SortNumberNum");
                    sql.Where = " AnswerSet = " + range.ToSqlString() + " ";

                    AlfaDataSet resultSet = Cntx.GetDataSet(sql);
                    resultSet.SelectAll(false);
                    if (answerRefs != null)
                    {
                        resultSet.Select(answerRefs, true);
                    }

                    aCtrl.DataSet = resultSet;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, "OnGetAnswerRadioButton QUESI_EditorHandler " + e.Message);
            }
        }

        /// <summary>
        /// Lists Issue records owned by the indicator's Object, ordered by ID, and preselects those
        /// stored in ObjectIssues. It returns without touching the control when issues are disabled
        /// or no object is set.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjectIssues(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!objectIssuesEnabled)
                {
                    return;
                }

                AlfaRefArray issuesSelected = (AlfaRefArray)Cntx.GetRefArrayValue(aView.BaseReference, "ObjectIssues");
                AlfaReference objectRef = Cntx.GetRefValue(aView.BaseReference, "Object");

                if (AlfaReference.IsNullOrEmpty(objectRef))
                {
                    return;
                }

                AlfaSql sql = new AlfaSql("Issue", "ID,Name,Status,Stereotype", "ID");
                sql.Where = " Owner = " + objectRef.ToSqlString();

                AlfaDataSet resultSet = Cntx.GetDataSet(sql);

                // The dataset is attached before the stored issues are selected; the selection is
                // applied to the same dataset object.
                aCtrl.DataSet = resultSet;

                if (issuesSelected != null) resultSet.Select(issuesSelected, true);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, "GetObjetIssues " + e.Message);
            }

        }

        /// <summary>
        /// Builds read-only text from the name and description of each selected answer, in
        /// selection order, each pair followed by a blank line. For example, answers A (description
        /// x) and B (description y) give "A\r\nx\r\n\r\nB\r\ny\r\n\r\n". Free-text questions leave
        /// the control's Data unchanged.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAnswerDescription(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference answerRef = null;
                string data = "";

                AlfaReference questionRef = Cntx.GetRefValue(aView.BaseReference, "Question");

                if (bIsFreeText)
                {
                    return;
                }

                AlfaControl selector = null;
                AlfaRefArray selection = new AlfaRefArray();

                // After an answer handler has run, the control's current selection is used, so
                // unsaved picks show up. Otherwise the stored Answer relation is used.
                if (answerLoaded)
                {
                    // Control choice follows the same mode rules OnEnterView uses for visibility.
                    // If the found control is null, the exception is caught below and Data is not
                    // set.
                    if (bMultiAnswer)
                        selector = (AlfaControl)aView.FindControl("AnswerName");
                    else if (bRadioButton)
                        selector = (AlfaControl)aView.FindControl("Answer_RadioButtonGroup");
                    else
                        selector = (AlfaControl)aView.FindControl("ComboAnswer");

                    selection = selector.DataSet.GetSelection();
                }
                else
                {
                    selection = (AlfaRefArray)Cntx.GetRefArrayValue(aView.BaseReference, "Answer");
                }

                if (selection != null)
                {
                    for (int i = 0; i < selection.Count; i++)
                    {
                        answerRef = selection[i];

                        // Empty references, such as the blank combo row, add no text.
                        if (!AlfaReference.IsNullOrEmpty(answerRef))
                        {
                            AlfaSql aSql = new AlfaSql("Answer", "Name,Description");
                            aSql.Where = " RefStr = " + answerRef.ToSqlString();
                            AlfaDataSet ds = (AlfaDataSet)Cntx.GetDataSet(aSql);

                            if (ds != null && ds.Count > 0)
                            {
                                AlfaValue val1 = ds.GetValue(0, "Name");
                                AlfaValue val2 = ds.GetValue(0, "Description");

								string answerName = "";
								string answerDescription = "";

								// Translations are looked up only when the current culture differs
								// from the default base culture and is not invariant; otherwise
								// the raw column strings are used.
								if ((Cntx.ModelSource.CurrentCulture.LCID != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture)
									&& (Cntx.ModelSource.CurrentCulture != CultureInfo.InvariantCulture))
								{
									AlfaTrValue trans = null;

									if (val1 != null)
									{
										trans = val1.GetTranslation(Cntx.ModelSource.CurrentCulture.LCID);
									}

									if ((trans != null) && trans.Defined())
									{
										answerName = trans.Datum;
									}
									else
									{
										answerName = ds.GetString(0, "Name");
									}

									trans = null;

									if (val2 != null)
									{
										trans = val2.GetTranslation(Cntx.ModelSource.CurrentCulture.LCID);
									}

									// The name falls back to the raw string unconditionally, but
									// the description falls back only when its value is defined,
									// otherwise staying empty.
									if ((trans != null) && trans.Defined())
									{
										answerDescription = trans.Datum;
									}
									else if ((val2 != null) && val2.Defined())
									{
										answerDescription = ds.GetString(0, "Description");
									}
								}
								else
								{
									answerName = ds.GetString(0, "Name");
									answerDescription = ds.GetString(0, "Description");
								}					

								data = data + answerName + "\r\n" + answerDescription + "\r\n\r\n";
                            }
                        }
                    }
                }

                aCtrl.Data = data;
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, "OnGetAnswerDescripion QUESI_EditorHandler " + e.Message);
            }
        }

        /// <summary>
        /// Prepares the editor when it opens. It first stores the mode flags and the dependent
        /// questions, then sets control visibility and layout, fills the object and question
        /// labels, and finally appends custom property controls. Any failure is put into the view's
        /// error state rather than only logged.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                questionIndicator = (AlfaReference)Cntx.GetRefValue(aView.BaseReference, "RefStr");
                // Computed once here and reused in OnExitView, so the targets reflect this
                // indicator as it was when the view opened.
                dsTargets = QuestionnaireIndicatorManager.ConditionalQuestions(Cntx.ModelSource, null, aView.BaseReference);
                // Get Question varying parameters
                AlfaReference questionRef = Cntx.GetRefValue(aView.BaseReference, "Question");
                bIsFreeText = Cntx.GetBoolValue(questionRef, "EnablesFreeFormTextAnswers");
                bMultiAnswer = Cntx.GetBoolValue(questionRef, "EnablesMultiSelectAnswers");

                // Get Answers parameters
                AlfaReference answerRef = Cntx.GetRefValue(questionRef, "Range");
                if (!AlfaReference.IsNullOrEmpty(answerRef))
                {
                    bRadioButton = Cntx.GetBoolValue(answerRef, "ShowRadioButtonGroup");
                }

                objectIssuesEnabled = Cntx.GetBoolValue(questionRef, "EnableObjectIssues");
                // When object issues are disabled, the page and each of its direct child controls
                // are hidden.
                if (aView.FindControl("ObjectIssuesPage") is IAlfaControl objIssuesCtrl)
                {
                    if (!objectIssuesEnabled)
                    {
                        objIssuesCtrl.Visible = false;
                        foreach (AlfaControl ctrl in (ArrayList)((AlfaControl)objIssuesCtrl).Controls)
                        {
                            ctrl.Visible = false;
                        }
                    }
                }

                //Check if questionnaire or question is propagated
                AlfaReference refQuestionnaire = Cntx.GetRefValue(aView.BaseReference, "Questionary");
                bool bQuestionPropagate = Cntx.GetBoolValue(questionRef, "Propagate");
                bool bQuestionaryPropagate = Cntx.GetBoolValue(refQuestionnaire, "Propagate");
                // Propagation is possible only when both the question and its questionnaire have
                // Propagate set.
                bool bPropagated = bQuestionPropagate && bQuestionaryPropagate;

                AlfaControl propagateControl = (AlfaControl)aView.FindControlByProperty("DoNotPropagate");
                // When propagation is not possible, the DoNotPropagate control is disabled and its
                // stored value is forced to false.
                if (!bPropagated && propagateControl != null)
                {
                    propagateControl.Enabled = false;

                    Cntx.PutValue(aView.BaseReference, "DoNotPropagate", false);
                }

                AlfaControl answerDescrControl = (AlfaControl)aView.FindControl("AnswerDescription");
                AlfaControl freeTextControl = (AlfaControl)aView.FindControl("FreeTextAnswer");
                AlfaControl commentControl = (AlfaControl)aView.FindControl("Comment");
                AlfaControl comboAnswerControl = (AlfaControl)aView.FindControl("ComboAnswer");
                AlfaControl radioBtnAnswerControl = (AlfaControl)aView.FindControl("Answer_RadioButtonGroup");
                AlfaControl multiAnswerControl = (AlfaControl)aView.FindControl("AnswerName");

                // Exactly one answer input is shown: free text shows FreeTextAnswer, multi-select
                // shows AnswerName, single with radio shows the radio group, and single without
                // radio shows the combo. Enabled state follows visibility.
                if (multiAnswerControl != null)
                {
                    multiAnswerControl.Visible = !bIsFreeText && bMultiAnswer;
                    multiAnswerControl.Enabled = multiAnswerControl.Visible;
                }

                if (radioBtnAnswerControl != null)
                {
                    radioBtnAnswerControl.Visible = !bIsFreeText && !bMultiAnswer && bRadioButton;
                    radioBtnAnswerControl.Enabled = radioBtnAnswerControl.Visible;

                    // The radio group takes the comment's left edge, the description takes the
                    // comment's old top, and the comment moves down by the description's height.
                    // For example, comment Top 200 and description Height 60 give description Top
                    // 200 and comment Top 260.
                    if (commentControl != null && radioBtnAnswerControl.Visible)
                    {
                        radioBtnAnswerControl.Left = commentControl.Left;

                        if (answerDescrControl != null)
                        {
                            answerDescrControl.Top = commentControl.Top;

                            commentControl.Top = commentControl.Top + answerDescrControl.Height;
                        }
                    }
                }

                if (comboAnswerControl != null)
                {
                    comboAnswerControl.Visible = !bIsFreeText && !bMultiAnswer && !bRadioButton;
                    comboAnswerControl.Enabled = comboAnswerControl.Visible;
                }

                if (answerDescrControl != null)
                {
                    answerDescrControl.Visible = !bIsFreeText;
                    // The description box is display-only; its text comes from
                    // OnGetAnswerDescription.
                    answerDescrControl.Enabled = false;
                }

                if (freeTextControl != null)
                {
                    freeTextControl.Visible = bIsFreeText;
                    freeTextControl.Enabled = freeTextControl.Visible;
                }

                // Get Object name
                AlfaReference objectRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                IAlfaControl objectNameCtrl = aView.FindControl("ObjectName");

                if (objectNameCtrl != null && !AlfaReference.IsNullOrEmpty(objectRef))
                {
                    
                    // The class name is looked up by the object's ClassId; then all Name values of
                    // that class are loaded and the row matching the object reference is picked.
                    string clName = " SELECT CLASSNAME FROM ALFACLASS WHERE CLASSID = " + objectRef.ClassId.ToString();
                    AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(clName);

                    string className = "";
                    if (ds.Count > 0)
                    {
                        className = ds.GetString(0, "CLASSNAME");
                    }

                    AlfaSql aSql = new AlfaSql(className, "Name", "Name");
                    AlfaValue objName = Cntx.GetDataSet(aSql).GetValueByRowRef(objectRef, "Name");
                    objectNameCtrl.Data = (string)objName.Datum;
                }

                // Get Question Name
                questionRef = Cntx.GetRefValue(aView.BaseReference, "Question");
                IAlfaControl questionNameCtrl = aView.FindControl("QuestionName");
                // Loads Name and Description for all questions once; both labels below pick the
                // current question's row from this dataset.
                AlfaSql aSqlQuestion = new AlfaSql("Question", "Name,Description", "Name");
                AlfaDataSet dataSetQuestion = Cntx.GetDataSet(aSqlQuestion);

                if (questionNameCtrl != null)
                {
                    AlfaValue value = dataSetQuestion.GetValueByRowRef(questionRef, "Name");

					// Same translation rule as the answer description: use the translation for the
					// current LCID when it is defined, otherwise the raw Name.
					if (Cntx.ModelSource.CurrentCulture.LCID != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture &&
						Cntx.ModelSource.CurrentCulture != CultureInfo.InvariantCulture)
					{
						AlfaTrValue translation = null;
						if (value != null)
						{
							translation = value.GetTranslation(Cntx.ModelSource.CurrentCulture.LCID);
						}

						if (translation != null && translation.Defined())
						{
							questionNameCtrl.Data = translation.Datum;
						}
						else
							questionNameCtrl.Data = (string)value.Datum;
					}
					else
						questionNameCtrl.Data = (string)value.Datum;
				}                                        

                questionNameCtrl = aView.FindControl("QuestionDescription");
                if (questionNameCtrl != null)
                {
                    AlfaValue value = dataSetQuestion.GetValueByRowRef(questionRef, "Description");

					if (Cntx.ModelSource.CurrentCulture.LCID != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture &&
						Cntx.ModelSource.CurrentCulture != CultureInfo.InvariantCulture)
					{
						AlfaTrValue translation = null;
						if (value != null)
						{
							translation = value.GetTranslation(Cntx.ModelSource.CurrentCulture.LCID);
						}

						if (translation != null && translation.Defined())
						{
							questionNameCtrl.Data = translation.Datum;
						}
						else
							questionNameCtrl.Data = (string)value.Datum;
					}
					else
						questionNameCtrl.Data = (string)value.Datum;
				}
                // Runs last, so the existing controls, found by property, are already in place
                // when duplicates are checked.
                AddCustomPropertiesControls(aView);
			}
            catch (Exception ex)
            {
                // Errors here mark the view as failed; OnExitView then returns early because
                // ErrorState.IsError is set.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        #region Custom properties controls

        /// <summary>
        /// Tries to get a list of the columns included in the 
        /// simplified model (dataset) for the current QL/EQ.
        /// </summary>
        private void GetEditableCustomProps(IAlfaView aView)
        {
            // A null result leaves dsOriCols null, and AddCustomPropertiesControls then accepts
            // every configured property.
            dsOriCols = (AlfaStrArray)aView.Globals["QUESI_MultiEditor_OriDatasetColumns"];
        }
        /// <summary>
        /// Creates an input control for each custom property configured for the question, placing
        /// them in a new "Custom Properties" page under Tab1, or directly in the view when Tab1 is
        /// absent. The control type is chosen from the property's value type and the configured
        /// control type. Properties that are missing, filtered out, already bound, or not visible
        /// get no control.
        /// </summary>
        private void AddCustomPropertiesControls(IAlfaView aView)
        {
            GetEditableCustomProps(aView);

            // If there are custom properties and they belong to the current simplified data model
            AlfaClass cl = Cntx.FindClassByName("QuestionaryIndicator");

            // A class without public properties gets no page at all.
            if (cl.PublicProperties.Count == 0)
                return;

            AlfaControl parent = null;

            IAlfaControl page = aView.FindControl("Tab1");

            if (page != null)
                parent = (AlfaControl)page;

            AlfaControl page1 = null;

            int iTab = 1;

            if (parent != null)
            {
                AlfaControlDef def = new AlfaControlDef();
                def.Type = "Page";
                // The count and the literal 1 are concatenated as text, so three existing children
                // give "CustomPageQI31".
                def.Name = "CustomPageQI" + parent.Controls.Count.ToString() + 1.ToString();
                def.Caption = "Custom Properties";
                page1 = new AlfaControl((AlfaView)aView, def, def.Name + "_" + AlfaGuid.New()); 

                parent.Controls.Add(page1);
                page1.Parent = parent;
            }

            int nextTabIndex = 0;
            // Controls stack vertically from top 30; after each one, nextTop grows by 80 for Memo,
            // 130 for RadioButtonGroup or CheckedListBox, and 50 otherwise. For example, Edit,
            // Memo, Edit land at tops 30, 80 and 160.
            int nextTop = 30;
            
            List<QuestionnaireIndicatorManager.QI_EditableCustomProperties> questCustProps
                = QuestionnaireIndicatorManager.QI_EditableCustomProperties.GetQuestionCustomPropsConfig(Cntx.GetRefValue(aView.BaseReference, "Question"), Cntx.ModelSource);
           
            for (int i = 0; i < questCustProps.Count; i++)
            {
                AlfaProperty prop = cl.PublicProperties.Find(questCustProps[i].PropertyName);

                // The property must exist on QuestionaryIndicator and, when a column list is
                // present, appear in it as "QuestionaryIndicator.<name>".
                if (prop != null && (
                                dsOriCols == null ||
                                dsOriCols.Contains("QuestionaryIndicator." + prop.Name)))
                {    // Exists a dataset column in the server dataset for the current property

                    // Properties already bound to a control in the view are skipped, so nothing is
                    // shown twice.
                    if (!(aView.FindControlByProperty(prop.Name) != null))
                    {
                        string strGuid = AlfaGuid.New();

                        if (prop.Accessibility == AlfaAccessibility.Visible
                            && prop.Visibility == Visibility.Visible
                            && prop.IsVisible)
                        {
                            AlfaDataSet listSet = null;

                            // Default Control Parameters

                            string controlType = questCustProps[i].ControlType.ToString();

                            AlfaControlDef def = null;

                            switch (prop.Type)
                            {
                                case AlfaValueType.Integer:
                                case AlfaValueType.Real:
                                case AlfaValueType.DateTime:
                                case AlfaValueType.String:
                                case AlfaValueType.Email:
                                case AlfaValueType.Url:
                                case AlfaValueType.Enum:
                                case AlfaValueType.EnumString:
                                    def = new AlfaControlDef();

                                    // Scalar types become an Edit when there is no enum info. An
                                    // Enum whose configured type is RadioButtonGroup becomes a
                                    // radio group. Any other enum becomes an enum ComboBox.
                                    if (prop.EnumInfo == "")
                                    {
                                        def.Name = "Edit" + strGuid;
                                        def.Type = "Edit";
                                    }
                                    else if (prop.Type == AlfaValueType.Enum && controlType == "RadioButtonGroup")
                                    {
                                        def.Name = controlType + strGuid;
                                        def.Type = controlType;
                                        def.SubType = "Enum";
                                    }
                                    else
                                    {
                                        def.Name = "ComboBox" + strGuid;
                                        def.Type = "ComboBox";
                                        def.SubType = "Enum";
                                    }                                    
                                    break;

                                case AlfaValueType.Memo:
                                    def = new AlfaControlDef();
                                    def.Name = "Memo" + i.ToString();
                                    def.Type = "Memo";
                                    break;

                                case AlfaValueType.Boolean:
                                    def = new AlfaControlDef();
                                    def.Name = "Checkbox" + strGuid;
                                    def.Type = "CheckBox";

                                    break;

                                case AlfaValueType.Relation:
                                    def = new AlfaControlDef();
                                    def.Name = "EditSearch" + strGuid;
                                    def.Type = "EditSearch";
                                    // A relation needs exactly one target class to get
                                    // SelectedClass. If the class is not found, no control is
                                    // made. With zero or several target classes, the EditSearch is
                                    // created without a selected class.
                                    if (prop.TypeInfo != null && prop.TypeInfo.Count == 1)
                                    {
                                        AlfaClass classType = Cntx.ModelSource.FindClassByName(prop.TypeInfo[0]);
                                        if (classType != null)
                                        {
                                            def.SelectedClass = classType.Name;

                                            if (!string.IsNullOrEmpty(Cntx.ModelSource.Solution.GetClassSettings(classType.Name).Selector)) { }
                                            else
                                            {
                                                // When the target class has no selector setting,
                                                // continue moves to the next property, so no control
                                                // is added and the tab index is not advanced.
                                                continue;
                                            }
                                                
                                        }
                                        else
                                        {
                                            def = null;
                                        }
                                    }
                                    break;

                                case AlfaValueType.EnumSet:
                                case AlfaValueType.ReferenceArray:
                                    def = new AlfaControlDef();
                                    def.Name = "CheckedListBox" + strGuid;
                                    def.Type = "CheckedListBox";
                                    // An EnumSet needs enum info and becomes a CheckedComboBox
                                    // when configured that way, otherwise a CheckedListBox. A
                                    // ReferenceArray becomes a CheckedListBox fed with the Name
                                    // column of its single target class.
                                    if (prop.Type == AlfaValueType.EnumSet)
                                    {
                                        if (string.IsNullOrEmpty(prop.EnumInfo))
                                        {
                                            def = null;
                                        }
                                        else
                                        {
                                            if (prop.Type == AlfaValueType.EnumSet && controlType == "CheckedComboBox")
                                            {
                                                def.Name = controlType + strGuid;
                                                def.Type = controlType;
                                            }                                            
                                            def.SubType = "Enum";
                                        }
                                    }
                                    else if (prop.TypeInfo != null && prop.TypeInfo.Count == 1)
                                    {
                                        AlfaClass classType = Cntx.ModelSource.FindClassByName(prop.TypeInfo[0]);
                                        if (classType == null)
                                        {
                                            def = null;
                                        }
                                        else
                                        {
                                            // Without a Name property there is nothing to list, so
                                            // no control is created.
                                            if (classType.Properties.Contains("Name"))
                                            {
                                                AlfaSql temSql = new AlfaSql(classType.Name, "Name");
                                                listSet = Cntx.ModelSource.GetDataSet(temSql);
                                            }
                                            else
                                            {
                                                def = null;
                                            }
                                        }
                                    }
                                    break;

                                case AlfaValueType.Picture:
                                    def = new AlfaControlDef();
                                    def.Name = "Picture" + strGuid;
                                    def.Type = "Picture";
                                    break;
                                default: break;
                            }

                            // The caption falls back to the property name. Width is the view width
                            // minus 50. Height is 20, or 50 for Memo, or 100 for RadioButtonGroup
                            // and CheckedListBox.
                            if (def != null)
                            {
                                string caption = cl.GetPropertyCaption(prop, true);
                                if (!string.IsNullOrEmpty(caption))
                                {
                                    def.Caption = caption;
                                }
                                else
                                {
                                    def.Caption = prop.Name;
                                }                                
                                def.PropertyName = prop.Name;
                                def.ValueType = prop.Type;
                                def.RefreshOnSubmit = true;
                                def.Width = aView.ViewDef.Width - 50;
                                def.Height = 20;
                                def.TabIndex = nextTabIndex++;
                                if (def.Type == "Memo")
                                {
                                    def.Height = 50;
                                }
                                else if (def.Type == "RadioButtonGroup" || def.Type == "CheckedListBox")
                                {
                                    def.Height = 100;
                                }
                                def.Left = 10;
                                def.Top = nextTop;
                                def.Accessibility = ((AlfaView)aView).ViewDef.Accessibility;
                                def.Visibility = ((AlfaView)aView).ViewDef.Visibility;

                                // The control identifier is the definition name plus another "_"
                                // and the same GUID, e.g. "Edit<g>_<g>".
                                AlfaControl ctrl = new AlfaControl((AlfaView)aView, def, def.Name + "_" + strGuid);

                                if (page1 != null)
                                {
                                    page1.Controls.Add(ctrl);
                                    ctrl.Parent = page1;
                                }
                                else
                                {
                                    ((AlfaView)aView).Controls.Add(ctrl);
                                    ctrl.Parent = (AlfaView)aView;
                                }

                                if (def != null && def.Type == "Memo")
                                {
                                    nextTop += 80;
                                }
                                else if (def != null && (def.Type == "RadioButtonGroup" || def.Type == "CheckedListBox" ))
                                {
                                    nextTop += 130;
                                }
                                else
                                {
                                    nextTop += 50;
                                }
                                iTab++;

                                // listSet is only non-null for ReferenceArray properties, whose
                                // checked list needs the target class's names.
                                if (ctrl != null && listSet != null)
                                {
                                    ctrl.DataSet = listSet;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Saves the editor's choices when the view is closed with a positive result and no error.
        /// It rewrites the Answer relations and IsCompleted, or derives completion from AnswerText
        /// for free text. It then rewrites ObjectIssues, marks the activator, and clears dependent
        /// questions that are no longer relevant. Failures are logged and set on the view's error
        /// state.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, Boolean bRes)
        {
            if (!bRes)
            {
                return;
            }

            if (aView.ErrorState.IsError)
            {
                return;
            }

            try
            {
                AlfaInstance instance = Cntx.ModelSource.GetInstanceForUpdate(aView.BaseReference);

                AlfaReference questionRef = Cntx.GetRefValue(instance, "Question");
                AlfaInstance questionInstance = (AlfaInstance)Cntx.ModelSource.GetInstance(questionRef);

                if (!bIsFreeText)
                {
                    IAlfaControl selectionCtrl = null;

                    if (bMultiAnswer)
                        selectionCtrl = aView.FindControl("AnswerName");
                    else if(bRadioButton)
                        selectionCtrl = aView.FindControl("Answer_RadioButtonGroup");
                    else
						selectionCtrl = aView.FindControl("ComboAnswer");

					// The selection is read from the control that matches the current mode; the
					// empty reference from the combo's blank row is dropped so it is never saved.
					AlfaRefArray selection = new AlfaRefArray();

					if (selectionCtrl != null && selectionCtrl.DataSet != null)
					{
						selection = selectionCtrl.DataSet.Selection;
						if (selection != null && selection.Count > 0)
						{
							selection.Remove(AlfaReference.Empty);
						}
					}

					// In single-answer mode, more than one remaining reference aborts the save
					// with a translated message; the outer catch turns it into a view error.
					if (!bMultiAnswer && selection != null && selection.Count > 1)
					{
						throw new Exception (SolTr.Translate("The current question is not enabled to allow the selection of multiple answers.") ); 
					}

					// Existing Answer relation rows are deleted directly before new ones are
					// added, so the stored relations end up matching the selection exactly.
					Cntx.ClearValue(instance, "Answer"); 

                    string strSQL = string.Format("DELETE FROM RELATIONS WHERE FROMREF = {0} AND PROPERTY = N'Answer'", instance.Reference.ToSqlString());

                    Cntx.ModelSource.ExecuteNativeSqlDirect(strSQL, true);

                    if (selection != null && selection.Count > 0)
                    {
                        // bRes becomes true only after AddRelations succeeds, so a failure ends
                        // the transaction with false before the exception reaches the outer catch.
                        Cntx.StartTransaction();
                        bRes = false;
                        try
                        {
                            Cntx.AddRelations(instance.Reference, "Answer", selection);

                            bRes = true;
                        }
                        finally
                        {
                            Cntx.EndTransaction(bRes);
                        }

                        // The indicator counts as completed exactly when at least one answer
                        // remains selected.
                        Cntx.PutValue(instance, "Answer", selection);
                        instance.PutValue("IsCompleted", true);
                    }
                    else
                    {
                        instance.ClearValue("Answer", false);
                        instance.PutValue("IsCompleted", false);
                    }
                }
                else
                {
                    AlfaValue value = instance.GetValue("AnswerText");

                    // A free-text answer counts as given when either the base text or any
                    // translation is defined; otherwise IsCompleted is cleared rather than set to
                    // false.
                    if (value != null && (value.Defined() || value.TranslationDefined()))
                    {
                        instance.PutValue("IsCompleted", true);
                    }
                    else
                    {
                        instance.ClearValue("IsCompleted", false);
                    }
                }

                if (objectIssuesEnabled)
                {
                    // Issues are saved only when the list control exists and is enabled. Old
                    // relations are removed and the current selection is added in one transaction,
                    // then the stored value is set to mirror it.
                    if (aView.FindControl("ObjectIssuesListBox") is IAlfaControl objIssuesList)
                    {
                        if (objIssuesList.Enabled)
                        {
                            Cntx.StartTransaction();
                            bRes = false;
                            try
                            {
                                AlfaRefArray oldRelations = Cntx.GetRefArrayValue(aView.BaseReference, "ObjectIssues");
                                if (oldRelations != null && oldRelations.Count > 0)
                                {
                                    Cntx.RemoveRelations(instance.Reference, "ObjectIssues", oldRelations);
                                }
                                if (objIssuesList.DataSet != null && objIssuesList.DataSet.Selection != null && objIssuesList.DataSet.Selection.Count > 0)
                                {
                                    Cntx.AddRelations(instance.Reference, "ObjectIssues", objIssuesList.DataSet.Selection);
                                }

                                bRes = true;
                            }
                            finally
                            {
                                Cntx.EndTransaction(bRes);
                            }

                            if (objIssuesList.DataSet != null && objIssuesList.DataSet.Selection != null && objIssuesList.DataSet.Selection.Count > 0)
                            {
                                Cntx.PutValue(aView.BaseReference, "ObjectIssues", objIssuesList.DataSet.Selection);
                            }
                            else
                            {
                                Cntx.ClearValue(aView.BaseReference, "ObjectIssues");
                            }
                        }
                    }
                }

                // Marks the activating presentation object with "Y"; any failure, such as an
                // activator of another type, is ignored so the save still completes.
                try
                {
                    ((AlfaPresentationObject)aView.Activator).Tag = "Y";
                }
                catch (Exception) { }

                // Each dependent question found on enter is re-evaluated against the answers just
                // saved.
                AlfaRefArray targets = dsTargets.GetRowsReferences();
                ClearNonRelevantQuestionsForSource(Cntx, aView.BaseReference, targets);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, "OnExitView QUESI_EditorHandler " + ex.Message);
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Re-evaluates every target question indicator against the source's saved state; a null
        /// target array does nothing.
        /// </summary>
        public static void ClearNonRelevantQuestionsForSource(IAlfaContext Cntx, AlfaReference aSourceRef, AlfaRefArray targets)
        {
            if (targets != null)
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    AlfaReference targetID = targets[i];

                    RefreshTargetQuestionIndicator(Cntx, targetID, aSourceRef);
                }
            }
        }

        /// <summary>
        /// Decides whether a dependent target must be reset. For a source with selectable answers,
        /// the target is cleared when the manager reports it not relevant for the selected answers,
        /// or when the source is not completed. For a free-text source, it is cleared only when the
        /// source is not completed.
        /// </summary>
        private static void RefreshTargetQuestionIndicator(IAlfaContext Cntx, AlfaReference aTarget, AlfaReference aSource)
        {
            if (AlfaReference.IsNullOrEmpty(aTarget))
            {
                return;
            }

            bool bDelete = false;

            bool bCompleted = Cntx.GetBoolValue(aSource, "IsCompleted");

            // The flag is read from the source indicator's Question. With free text, no answer
            // selection can decide relevance, so only completion counts.
            if (!Cntx.GetBoolValue(Cntx.GetRefValue(aSource, "Question"), "EnablesFreeFormTextAnswers"))
            {
                AlfaRefArray selectedAnswers = new AlfaRefArray();

                selectedAnswers = (AlfaRefArray)Cntx.GetRefArrayValue(aSource, "Answer");

                bDelete = QuestionnaireIndicatorManager.NotRelevantTargetQuestionIndicator(Cntx.ModelSource, aSource, aTarget, selectedAnswers);
            }
            else
            {
                bDelete = !bCompleted;
            }

            // For example, a completed source whose chosen answer does not meet the target's
            // condition makes bDelete true and clears the target; an incomplete source clears it
            // in every case.
            if (bDelete || !bCompleted)
            {
                ClearQuestionIndicator(Cntx, aTarget);
            }
        }

        /// <summary>
        /// Resets a target indicator. Comment is always cleared. A completed target also loses its
        /// answers: AnswerText for free text, or its Answer relations and value, with IsCompleted
        /// set to false. Each step runs in its own transaction; failures are logged and the
        /// remaining steps still run.
        /// </summary>
        private static void ClearQuestionIndicator(IAlfaContext Cntx, AlfaReference aTargetRef)
        {
            if (AlfaReference.IsNullOrEmpty(aTargetRef))
            {
                return;
            }

            bool bCompleted = Cntx.GetBoolValue(aTargetRef, "IsCompleted");
            bool bFreeTextAnswer = Cntx.GetBoolValue(Cntx.GetRefValue(aTargetRef, "Question"), "EnablesFreeFormTextAnswers");

            List<String> levelsCleared = new List<string>();

            // Comment is cleared even for targets that were never completed; the list order makes
            // it go first, before AnswerText.
            levelsCleared.Add("Comment");

            if (bCompleted)
            {
                if (bFreeTextAnswer)
                {
                    levelsCleared.Add("AnswerText");
                }
                else
                {
                    bool bRes = false;
                    Cntx.StartTransaction();
                    try
                    {
                        AlfaInstance questionInstance = Cntx.GetInstanceForUpdate(aTargetRef);

                        AlfaRefArray selectedAnswers = Cntx.GetRefArrayValue(aTargetRef, "Answer");

                        // Each Answer relation is removed one by one before the value itself is
                        // cleared, so no relation rows remain.
                        if (selectedAnswers != null)
                        {
                            for (int i = 0; i < selectedAnswers.Count; i++)
                            {
                                Cntx.ModelSource.RemoveRelation(aTargetRef, "Answer", selectedAnswers[i]);
                            }
                        }

                        questionInstance.ClearValue("Answer", false);
                        questionInstance.PutValue("IsCompleted", false);

                        bRes = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
                    }
                    finally
                    {
                        Cntx.EndTransaction(bRes);
                    }
                }
            }

            for (int i = 0; i < levelsCleared.Count; i++)
            {
                string strLevelCleared = levelsCleared[i];

                bool bRes = false;

                Cntx.StartTransaction();
                try
                {
                    AlfaInstance questionInstance = Cntx.GetInstanceForUpdate(aTargetRef);

                    questionInstance.ClearValue(strLevelCleared);

                    // Clearing a free-text answer also resets completion, matching how OnExitView
                    // derives IsCompleted from AnswerText.
                    if (strLevelCleared == "AnswerText")
                    {
                        questionInstance.PutValue("IsCompleted", false);
                    }

                    bRes = true;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
                }
                finally
                {
                    Cntx.EndTransaction(bRes);
                }
            }
        }

        #endregion
    }

}
