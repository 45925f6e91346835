using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using Microsoft.Extensions.Logging;

using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
    /// <summary>
    /// Presentation-object handler that shows questionnaire indicators as a tree. OnGetData reads
    /// the filter controls and context values and runs one UNION query over non-collaborative and
    /// collaborative indicators. It then filters the rows in memory and groups them under one node
    /// per questionnaire. OnExecuteAction handles "Compute" and flags the view so the next
    /// OnGetData rebuilds instead of reusing the cached tree. State kept in fields across calls
    /// (first-load flag, resolved user, last built tree) decides whether a refresh queries again or
    /// returns a copy of the previous result.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class QUESI_DataSet: ObjectRelationDataSet
    {
        /// <summary>
        /// Set once the user reference has been resolved in OnGetData. Later calls keep that
        /// userRef even if the view's base reference changes.
        /// </summary>
        private bool bInit = false;
        /// <summary>
        /// Chosen by the constructor or AdminMode. When false, both query halves are limited to
        /// userRef and no Person columns are built. When true, they are limited only if a User
        /// value is present in the context, and Person columns are added.
        /// </summary>
        private bool bAdminMode;

        /// <summary>
        /// Looked up by name on the first OnGetData and then kept for the life of the instance.
        /// </summary>
        private AlfaClass tmpClass = null;
        /// <summary>
        /// Person whose indicators are listed outside admin mode. It is the view's base reference
        /// when that is a Person, otherwise the current user.
        /// </summary>
        private AlfaReference userRef = AlfaReference.Empty;
        /// <summary>
        /// Read again from the context "User" value on every OnGetData. In admin mode a non-empty
        /// value narrows both UNION halves to that person.
        /// </summary>
        private AlfaReference selUser = new AlfaReference();
        private AlfaRefArray aRefs = new AlfaRefArray();
        /// <summary>
        /// Copy of the last tree built by OnGetData. A refresh that is not the first load and not
        /// flagged with Tag "Y" gets a fresh copy of this instead of a new query.
        /// </summary>
        private AlfaDataSet lastDs = new AlfaDataSet();

        /// <summary>
        /// True until the first OnGetData finishes, because the finally block clears it, or until a
        /// StructureColumns local var is seen. While true, the questionnaire and completion filters
        /// come from context values rather than the controls, and the cached tree is bypassed.
        /// </summary>
        private bool bIsFirstLoad = true;

        private Dictionary<string, AlfaReference> aGroupRefs = new Dictionary<string, AlfaReference>();


        /// <summary>
        /// Konstruktor wywolywany przez odpowiedni FILTER
        /// </summary>
        public QUESI_DataSet()
        {
            bAdminMode = false;
        }

        /// <summary>
        /// Konstruktor wywolywany przez FILTER_ADMIN
        /// </summary>
        /// <param name="admin"></param>
        public QUESI_DataSet(Boolean admin)
        {
            bAdminMode = admin;
        }

        /// <summary>
        /// A change here only affects the query and columns at the next real rebuild. Until then,
        /// unflagged refreshes still return lastDs built in the previous mode.
        /// </summary>
        public bool AdminMode
        {
            get { return bAdminMode; }
            set { bAdminMode = value; }
        }

        /// <summary>
        /// Execute a View action.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // "Compute" is the only action handled here; every other action name goes to the base
            // handler.
            if (anInfo.Name == "Compute")
            {
                // Uses the first selected row of the view's first data-set presentation object. If
                // that object has no data set, the null-conditional yields null and nothing is
                // computed. Nothing is computed either when no row is selected, and no message is
                // set in that case.
                AlfaDataSetRow selRow = ((PageableDataSetBasedPO)(anObject.View).GetFirstDataSetPresentationObject()).DataSet?.GetFirstSelectedRow();
                if (selRow != null)
                {
                    // The selected row's reference is passed to ComputeQuestionIndicatorScores as
                    // the instance whose indicator scores are recomputed.
                    AlfaReference instRef = selRow.Reference;
                    QuestionnaireIndicatorManager.ComputeQuestionIndicatorScores(Cntx, instRef);
                    anInfo.Message = SolTr.Translate("The questionnaire indicator scores have been computed.");
                    // NextOperation None keeps the user on the current view after the confirmation
                    // message is shown.
                    anInfo.NextOperation = ButtonOperation.None;
                }
            }
            else
            {
                base.OnExecuteAction(anObject, anInfo);
            }
            // Runs for every action, not only Compute. OnGetData reads this Tag as onRefreshTag,
            // and only "Y" (or the first load) makes it rebuild the tree from the database instead
            // of returning lastDs. The data set is then set to null inside a try, because some
            // views have no data-set presentation object.
            anObject.Tag = "Y";
            // Niszczenie DS
            try
            {
                ((PageableDataSetBasedPO)(anObject.View).GetFirstDataSetPresentationObject()).DataSet = null;
            }
            catch (Exception ex)
            {
                // Nie wszystkie widoki maja DataSet na dachu!
            }
        }

        /// <summary>
        /// Requires that at least one of cmbQuestionary and cmbClass has a selected index above 0;
        /// index 0 is treated as "nothing chosen". A combo that has a data set but no selection is
        /// switched to its first entry, so later reads see a selection. The method returns true or
        /// throws AlfaException with a translated message, so the false branch in OnGetData is not
        /// reached through it.
        /// </summary>
        public bool CheckMandatoryFields(AlfaView aView)
        {
            int selectedIndex = -1;

            // The control must exist in the view. When its DataSet is null the combo simply counts
            // as not chosen.
            IAlfaControl conTr = aView.FindControl("cmbQuestionary");
            bool isSelectedTypeQuestionary = false;
            if (conTr.DataSet != null)
            {
                if (conTr.DataSet.SelectedIndexes.Count > 0)
                {
                    // Example: a selection of [0] is the first entry and does not count. A
                    // selection of [2] counts as a chosen questionnaire.
                    if (conTr.DataSet.SelectedIndexes[0] > 0)
                    {
                        isSelectedTypeQuestionary = true;
                    }
                }
                else
                {
                    // Puts the combo on its first entry, which is the "nothing chosen" position
                    // for the check above.
                    conTr.DataSet.Select(0, true);
                }
            }

            IAlfaControl conTrClass = aView.FindControl("cmbClass");
            bool isSelectedTypeClass = false;
            if (conTrClass.DataSet != null)
            {
                if (conTrClass.DataSet.SelectedIndexes.Count > 0)
                {
                    if (conTrClass.DataSet.SelectedIndexes[0] > 0)
                    {
                        isSelectedTypeClass = true;
                    }
                }
                else
                {
                    conTrClass.DataSet.Select(0, true);
                }
            }

            // Example: both combos left on entry 0 gives this exception. OnGetData catches it and
            // stores it in the presentation object's ErrorState.
            if (!isSelectedTypeQuestionary && !isSelectedTypeClass)
            {
                throw new AlfaException(SolTr.Translate("Select questionnaire or class"));
            }

            AlfaClass selClass = null;
            if (selectedIndex != -1)
            {
                selClass = Cntx.ModelSource.FindClassById((int)(conTrClass.DataSet[selectedIndex].Tag));
            }

            // OnGetData writes the "Class" context value again from cmbClass after calling this
            // method, so that later value is the one that stands.
            if (selClass != null)
            {
                Cntx.PutValue(aView.ContextReference, "Class", selClass.Id);
            }
            else
            {
                Cntx.ClearValue(aView.ContextReference, "Class");
            }
            return true;
        }

        /// <summary>
        /// OnGetData
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            ReadDefinition(anObject);
            // A StructureColumns local var ends first-load handling early. It is removed so that
            // it takes effect only once.
            if (anObject.LocalVars["StructureColumns"] != null)
            {
                bIsFirstLoad = false;
                anObject.LocalVars.Remove("StructureColumns");
            }
            // Holds "Y" when OnExecuteAction flagged a rebuild. The finally block resets Tag to
            // "", so each flag causes exactly one rebuild.
            string onRefreshTag = (string)anObject.Tag;
            try
            {
                if (tmpClass == null)
                {
                    tmpClass = Cntx.ModelSource.FindClassByName("CntxDummy");
                }
                if (bInit == false)
                {
                    // When the view is opened on a Person, that person's indicators are shown;
                    // otherwise the logged-in user's. Because of bInit this choice is made on the
                    // first call only.
                    if (Cntx.IsA(((AlfaPresentationObject)anObject).BaseReference, "Person"))
                    {
                        userRef = ((AlfaPresentationObject)anObject).BaseReference;
                    }
                    else
                    {
                        userRef = Cntx.GetCurrentUser().Reference;
                    }

                    bInit = true;
                }
                // CheckMandatoryFields throws when neither a questionnaire nor a class is chosen.
                // The catch below turns that into the error state, and the finally still ends
                // first-load mode.
                if (!CheckMandatoryFields(((AlfaPresentationObject)anObject).View))
                {
                    return;
                }
                // Both dates are applied in memory after the query. An EndDate equal to
                // DateTime.MinValue switches off the upper bound. StartDate has no such check and
                // is always compared.
                DateTime dateFrom = Cntx.GetDateTimeValue(((AlfaPresentationObject)anObject.View).ContextReference, "StartDate");
                DateTime dateTo = Cntx.GetDateTimeValue(((AlfaPresentationObject)anObject.View).ContextReference, "EndDate");
                // When non-empty, this reference is matched against QI.A_OBJECT in both halves of
                // the query.
                AlfaReference refObj = Cntx.GetRefValue(((AlfaPresentationObject)anObject.View).ContextReference, "ApplicableObject");
                selUser = Cntx.GetRefValue(((AlfaPresentationObject)anObject.View).ContextReference, "User");
                string instanceKeyword = Cntx.GetStrValue(((AlfaPresentationObject)anObject.View).ContextReference, "InstanceName");
                // After the first load the keyword comes from the live InstanceName control rather
                // than the stored context value, so typed text applies at the next rebuild.
                if (!bIsFirstLoad)
                {
                    instanceKeyword = ((AlfaPresentationObject)anObject).View.FindControlByProperty("InstanceName").Data;
                }
                // The search string gets its automatic wildcards, then '*' is turned into the SQL
                // wildcard '%' and single quotes are doubled so it can sit inside a quoted SQL
                // literal. Example: a*b's becomes a%b''s, plus whatever the auto-wildcard step
                // added.
                string search = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(instanceKeyword);
                search = search.Replace("*", "%");
                search = search.Replace("'", "''");
                //
                IAlfaControl con = ((AlfaPresentationObject)anObject).View.FindControlByName("cmbQuestionary");

                // Current questionnaire selection. On the first load, an empty selection falls
                // back to the Questionary value stored in the view context.
                AlfaRefArray aSelecteQuestionaryrRefs = con.DataSet.Selection;
                if (bIsFirstLoad)
                {
                    AlfaRefArray aRefQuestionary = Cntx.GetRefArrayValue(((AlfaPresentationObject)anObject.View).ContextReference, "Questionary");
                    if (aSelecteQuestionaryrRefs == null || aSelecteQuestionaryrRefs.Count == 0)
                    {
                        aSelecteQuestionaryrRefs = aRefQuestionary;
                    }
                }
                // A question selection only counts while at least one questionnaire is selected.
                // It is discarded just below when none is.
                con = ((AlfaPresentationObject)anObject).View.FindControlByName("cmbQuestions");
                AlfaRefArray aSelecteQuestions = null;
                if (con.DataSet != null)
                {
                    aSelecteQuestions = con.DataSet.Selection;
                }
                // Without any questionnaire the question filter is dropped, so choosing only a
                // class never filters by question.
                if (aSelecteQuestionaryrRefs == null || aSelecteQuestionaryrRefs.Count == 0)
                {
                    aSelecteQuestions = null;
                }
                //
                con = ((AlfaPresentationObject)anObject).View.FindControlByName("questionSet");
                AlfaRefArray aSelecteQuestionSet = null;
                if (con.DataSet != null)
                {
                    aSelecteQuestionSet = con.DataSet.Selection;
                }
                // The question-set filter follows the same rule: it is ignored unless a
                // questionnaire is selected.
                if (aSelecteQuestionaryrRefs == null || aSelecteQuestionaryrRefs.Count == 0)
                {
                    aSelecteQuestionSet = null;
                }
                //
                string selectedIsCompletedVal = "";
                // The completion filter is the Name text of the selected cmbCompleted entry. On
                // the first load it is replaced by the IsCompleted context value.
                con = ((AlfaPresentationObject)anObject).View.FindControlByName("cmbCompleted");
                AlfaIntArray aSelectedIndex = con.DataSet.SelectedIndexes;
                if (aSelectedIndex.Count > 0)
                {
                    selectedIsCompletedVal = con.DataSet.GetString(aSelectedIndex[0], "Name");
                }
                if (bIsFirstLoad)
                {
                    selectedIsCompletedVal = Cntx.GetStrValue(((AlfaPresentationObject)anObject.View).ContextReference, "IsCompleted");
                }
                // Both sides go through SolTr.Translate before comparing. A match with "Show All
                // Questions" clears the value, so no completion condition is added to the query.
                if (SolTr.Translate(selectedIsCompletedVal) == SolTr.Translate("Show All Questions"))
                {
                    selectedIsCompletedVal = "";
                }
                AlfaClass selClass = null;
                // The class is taken from the Tag of the selected cmbClass row, which must be a
                // boxed int class id. Any other Tag, or an exception while reading it, leaves
                // selClass null and adds no class filter. Unlike CheckMandatoryFields, index 0 is
                // not excluded here, so entry 0 also applies a class if its Tag is an int.
                con = ((AlfaPresentationObject)anObject).View.FindControlByName("cmbClass");
                aSelectedIndex = con.DataSet.SelectedIndexes;
                if (aSelectedIndex.Count > 0)
                {
                    try
                    {
                        object objClassId = con.DataSet[aSelectedIndex[0]].Tag;
                        if (objClassId != null && objClassId is int)
                        {
                            int selectedClassIndex = (int)(con.DataSet[aSelectedIndex[0]].Tag);
                            selClass = Cntx.ModelSource.FindClassById(selectedClassIndex);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // Inspekcja niedobrych REFSTR
                for (int i = (aSelecteQuestions?.Count ?? 0) - 1; i >= 0; i--)
                {
                    // These loops run from the last item down, so RemoveAt never shifts an item
                    // that has not been checked yet. A null array gives a count of 0 and the loop
                    // body never runs.
                    if (AlfaReference.IsNullOrEmpty(aSelecteQuestions[i]))
                    {
                        aSelecteQuestions.RemoveAt(i);
                    }
                }
                for (int i = (aSelecteQuestionSet?.Count ?? 0) - 1; i >= 0; i--)
                {
                    // Empty references are removed from the question-set selection the same way,
                    // before it is written back and used in the IN list.
                    if (AlfaReference.IsNullOrEmpty(aSelecteQuestionSet[i]))
                    {
                        aSelecteQuestionSet.RemoveAt(i);
                    }
                }
                for (int i = (aSelecteQuestionaryrRefs?.Count ?? 0) - 1; i >= 0; i--)
                {
                    // The same clean-up for questionnaires matters most: an emptied array then
                    // counts as "no questionnaire" for the context and for the query.
                    if (AlfaReference.IsNullOrEmpty(aSelecteQuestionaryrRefs[i]))
                    {
                        aSelecteQuestionaryrRefs.RemoveAt(i);
                    }
                }
                // Each cleaned filter is written back to the view context, and an empty filter is
                // cleared rather than stored empty. This is what the first-load path reads next
                // time, and what CheckMandatoryFields and other handlers see.
                if (aSelecteQuestions != null && aSelecteQuestions.Count > 0)
                {
                    Cntx.PutValue(((AlfaPresentationObject)anObject.View).ContextReference, "Questions", aSelecteQuestions);
                }
                else
                {
                    Cntx.ClearValue(((AlfaPresentationObject)anObject.View).ContextReference, "Questions");
                }
                if (aSelecteQuestionSet != null && aSelecteQuestionSet.Count > 0)
                {
                    Cntx.PutValue(((AlfaPresentationObject)anObject.View).ContextReference, "QuestionSet", aSelecteQuestionSet);
                }
                else
                {
                    Cntx.ClearValue(((AlfaPresentationObject)anObject.View).ContextReference, "QuestionSet");
                }
                // The keyword is kept as EditInstanceName in the context, separately from the
                // InstanceName value that is read on the first load.
                if (!string.IsNullOrEmpty(instanceKeyword))
                {
                    Cntx.PutValue(((AlfaPresentationObject)anObject.View).ContextReference, "EditInstanceName", instanceKeyword);
                }
                else
                {
                    Cntx.ClearValue(((AlfaPresentationObject)anObject.View).ContextReference, "EditInstanceName");
                }
                // The cleaned questionnaire list is stored back under the same Questionary key
                // that the first-load fallback reads.
                if (aSelecteQuestionaryrRefs != null && aSelecteQuestionaryrRefs.Count > 0)
                {
                    Cntx.PutValue(((AlfaPresentationObject)anObject.View).ContextReference, "Questionary", aSelecteQuestionaryrRefs);
                }
                else
                {
                    Cntx.ClearValue(((AlfaPresentationObject)anObject.View).ContextReference, "Questionary");
                }
                // Only a class with a positive id is stored; otherwise the key is cleared,
                // overriding anything CheckMandatoryFields wrote.
                if (selClass != null && selClass.Id > 0)
                {
                    Cntx.PutValue(((AlfaPresentationObject)anObject.View).ContextReference, "Class", selClass.Id);
                }
                else
                {
                    Cntx.ClearValue(((AlfaPresentationObject)anObject.View).ContextReference, "Class");
                }
                // The stored completion value is the raw entry text, or empty after the "Show All
                // Questions" rule above.
                if (!string.IsNullOrEmpty(selectedIsCompletedVal))
                {
                    Cntx.PutValue(((AlfaPresentationObject)anObject.View).ContextReference, "IsCompleted", selectedIsCompletedVal);
                }
                else
                {
                    Cntx.ClearValue(((AlfaPresentationObject)anObject.View).ContextReference, "IsCompleted");
                }
                // Cache path. Unless OnExecuteAction flagged a rebuild or this is the first load,
                // a fresh copy of lastDs is returned. Filter changes are therefore saved to the
                // context above but only take effect at the next flagged rebuild. The finally
                // block still runs on this return.
                if (onRefreshTag != "Y" && !bIsFirstLoad)
                {
                    anObject.DataSet = new AlfaDataSet();
                    anObject.DataSet.CopyFrom(lastDs);
                    return;
                }
                /***************************
                * 1. jest to First LOAD DS *
                * 2. View.Tag = "Y"        *
                ***************************/
                AlfaDataSet resDS = Cntx.CreateDataSet("", "");
                // TreeNode is added first, so it is column 0. The caption loop below skips it by
                // starting at index 1.
                resDS.IsTree = true;
                resDS.AddColumn("TreeNode", AlfaValueType.String, true);
                // READ LISTS
                String stringHead = "__NONE__";
                // The list holds only the "__NONE__" marker, so the loop runs once with
                // isOneString false and every column check passes. An entry of the form
                // "Class.Property" would limit each block to that single column.
                AlfaStrArray aReadViewProperies = new AlfaStrArray();
                aReadViewProperies.Add(stringHead);
                for (int i = 0; i < aReadViewProperies.Count; i++)
                {
                    string onlyOneString = aReadViewProperies[i];
                    bool isOneString = (onlyOneString != stringHead);
                    /*******************
                    * QUESTIONNAIRE PP *
                    *******************/
                    string curClassName = "Questionary";
                    // Each class block follows the same pattern. It first adds the columns in the
                    // class's comma-separated show list, in their order, then appends the fixed
                    // defaults that list lacks. Example: Questionary shown as "Name,Owner" yields
                    // Name and Owner, then TargetDate, Description and IsCollaborative. Appended
                    // defaults are hidden later.
                    string show = vx.GetClassShowProps(curClassName);
                    string[] aShows = show.Split(',');
                    string[] aShowsA = "TargetDate,Name,Description,IsCollaborative".Split(',');
                    // An empty show list splits into one empty string, and this check skips it so
                    // no "Questionary." column with an empty property name is added.
                    if (!string.IsNullOrEmpty(aShows[0]))
                    {
                        for (int j = 0; j < aShows.Length; j++)
                        {
                            if (isOneString == false || curClassName + "." + aShows[j] == onlyOneString)
                            {
                                // IsCollaborative is typed Boolean because the tree later stores a
                                // bool from the query's ISCOLLABORATIVE column into it.
                                if (aShows[j] == "IsCollaborative")
                                {
                                    resDS.AddColumn(curClassName + "." + aShows[j], AlfaValueType.Boolean, true);
                                }
                                else
                                {
                                    resDS.AddColumn(curClassName + "." + aShows[j], AlfaValueType.String, true);
                                }
                            }
                        }
                    }
                    for (int j = 0; j < aShowsA.Length; j++)
                    {
                        // Wrapping both sides in commas makes Contains match whole entries only.
                        // For example, "Name" is not found in ",FullName,Code,", so Name is still
                        // appended.
                        if (("," + show + ",").Contains("," + aShowsA[j] + ",") == false)
                        {
                            if (isOneString == false || curClassName + "." + aShowsA[j] == onlyOneString)
                            {
                                if (aShowsA[j] == "IsCollaborative")
                                {
                                    resDS.AddColumn(curClassName + "." + aShowsA[j], AlfaValueType.Boolean, true);
                                }
                                else
                                {
                                    resDS.AddColumn(curClassName + "." + aShowsA[j], AlfaValueType.String, true);
                                }
                            }
                        }
                    }
                    /*************
                    * QUESTION PP *
                    *************/
                    curClassName = "Question";
                    show = vx.GetClassShowProps(curClassName);
                    aShows = show.Split(',');
                    aShowsA = "Name,Description".Split(',');
                    // Question columns are all strings. Question.Name and Question.Description
                    // always exist afterwards, because the defaults are appended when they are
                    // missing.
                    if (!string.IsNullOrEmpty(show.Trim()))
                    {
                        for (int j = 0; j < aShows.Length; j++)
                        {
                            if (isOneString == false || curClassName + "." + aShows[j] == onlyOneString)
                            {
                                resDS.AddColumn(curClassName + "." + aShows[j], AlfaValueType.String, true);
                            }
                        }
                    }
                    for (int j = 0; j < aShowsA.Length; j++)
                    {
                        if (("," + show + ",").Contains("," + aShowsA[j] + ",") == false)
                        {
                            if (isOneString == false || curClassName + "." + aShowsA[j] == onlyOneString)
                            {
                                resDS.AddColumn(curClassName + "." + aShowsA[j], AlfaValueType.String, true);
                            }
                        }
                    }
                    /************
                    * ANSWER PP *
                    ************/
                    curClassName = "Answer";
                    show = vx.GetClassShowProps(curClassName);
                    aShows = show.Split(',');
                    aShowsA = "Name,Description".Split(',');
                    // Answer.Description is therefore always present, which the answer-text branch
                    // later relies on when it writes into it.
                    if (!string.IsNullOrEmpty(show.Trim()))
                    {
                        for (int j = 0; j < aShows.Length; j++)
                        {
                            if (isOneString == false || curClassName + "." + aShows[j] == onlyOneString)
                            {
                                resDS.AddColumn(curClassName + "." + aShows[j], AlfaValueType.String, true);
                            }
                        }
                    }
                    for (int j = 0; j < aShowsA.Length; j++)
                    {
                        if (("," + show + ",").Contains("," + aShowsA[j] + ",") == false)
                        {
                            if (isOneString == false || curClassName + "." + aShowsA[j] == onlyOneString)
                            {
                                resDS.AddColumn(curClassName + "." + aShowsA[j], AlfaValueType.String, true);
                            }
                        }
                    }
                    /*****************************
                    * QUESTIONNAIRE INDICATOR PP *
                    *****************************/
                    curClassName = "QuestionaryIndicator";
                    // Indicator columns take the model property's type. Date is widened to
                    // DateTime, Integer stays Integer, and a property the class does not have
                    // falls back to String. These columns are added with false as the third
                    // argument, unlike the other blocks.
                    show = vx.GetClassShowProps(curClassName);
                    aShows = show.Split(',');
                    aShowsA = "IsCompleted".Split(',');
                    AlfaClass propClass = Cntx.ModelSource.FindClassByName("QuestionaryIndicator");
                    if (!string.IsNullOrEmpty(show.Trim()))
                    {
                        for (int j = 0; j < aShows.Length; j++)
                        {
                            AlfaValueType anAlfaValueType = AlfaValueType.String;
                            AlfaProperty anProperty = propClass.GetProperty(aShows[j]);
                            if (anProperty != null)
                            {
                                anAlfaValueType = anProperty.Type;
                                if (anProperty.Type == AlfaValueType.Date)
                                {
                                    anAlfaValueType = AlfaValueType.DateTime;
                                }
                                else if (anProperty.Type == AlfaValueType.Integer)
                                {
                                    anAlfaValueType = AlfaValueType.Integer;
                                }
                            }

                            if (isOneString == false || curClassName + "." + aShows[j] == onlyOneString)
                            {
                                resDS.AddColumn(curClassName + "." + aShows[j], anAlfaValueType, false);
                            }
                        }
                    }
                    // IsCompleted is appended as a Boolean column when the show list lacks it.
                    for (int j = 0; j < aShowsA.Length; j++)
                    {
                        if (("," + show + ",").Contains("," + aShowsA[j] + ",") == false)
                        {
                            if (isOneString == false || curClassName + "." + aShowsA[j] == onlyOneString)
                            {
                                resDS.AddColumn(curClassName + "." + aShowsA[j], AlfaValueType.Boolean, false);
                            }
                        }
                    }
                    /*************
                    * ARTIFACT PP *
                    *************/
                    curClassName = "Artifact";
                    show = vx.GetClassShowProps(curClassName);
                    aShows = show.Split(',');
                    aShowsA = "Name".Split(',');
                    // Artifact.Name is always present after this block, because either the show
                    // list or the default adds it. The in-memory filter and the row fill both
                    // check for it.
                    if (!string.IsNullOrEmpty(show.Trim()))
                    {
                        for (int j = 0; j < aShows.Length; j++)
                        {
                            if (isOneString == false || curClassName + "." + aShows[j] == onlyOneString)
                            {
                                resDS.AddColumn(curClassName + "." + aShows[j], AlfaValueType.String, true);
                            }
                        }
                    }
                    for (int j = 0; j < aShowsA.Length; j++)
                    {
                        if (("," + show + ",").Contains("," + aShowsA[j] + ",") == false)
                        {
                            if (isOneString == false || curClassName + "." + aShowsA[j] == onlyOneString)
                            {
                                resDS.AddColumn(curClassName + "." + aShowsA[j], AlfaValueType.String, true);
                            }
                        }
                    }
                    /**********
                    * PERSON PP *
                    **********/
                    if (bAdminMode)
                    {
                        // The Person block only runs in admin mode, so Person.USER_NAME and the
                        // other Person columns exist only there.
                        curClassName = "Person";
                        show = vx.GetClassShowProps(curClassName);
                        aShows = show.Split(',');
                        aShowsA = "USER_NAME".Split(',');

                        if (!string.IsNullOrEmpty(show.Trim()))
                        {
                            for (int j = 0; j < aShows.Length; j++)
                            {
                                if (isOneString == false || curClassName + "." + aShows[j] == onlyOneString)
                                {
                                    resDS.AddColumn(curClassName + "." + aShows[j], AlfaValueType.String, true);
                                }
                            }
                        }
                        for (int j = 0; j < aShowsA.Length; j++)
                        {
                            if (("," + show + ",").Contains("," + aShowsA[j] + ",") == false)
                            {
                                if (isOneString == false || curClassName + "." + aShowsA[j] == onlyOneString)
                                {
                                    resDS.AddColumn(curClassName + "." + aShowsA[j], AlfaValueType.String, true);
                                }
                            }
                        }
                    }
                } // Koniec Loop wszystkich Propsow Do czytania
                resDS.Info = new AlfaDataSetInfo();
                resDS.TreeInfoType = DSTreeInfoType.RowId;
                resDS.Info.TreeLevel = 2;
                // The TreeNode column gets a blank translated caption. The info's column entries
                // are created in the same order as the columns below.
                resDS.Info.CreateColInfo(SolTr.Translate(" "), resDS.GetColIndex("TreeNode"));
                AlfaDataSetColInfo aAlfaDataSetColInfo = null;
                // For "Class.Property" columns, the default caption is the class caption (or its
                // name when the caption is empty) followed by the property caption. Six columns
                // get fixed captions instead. Every column built above has a dot, so csName is
                // always set.
                for (int i = 1; i < resDS.Columns.Count; i++)
                {
                    String csName = "";
                    String prName = resDS.Columns[i];
                    String colCaption = prName;
                    String csCaption = "";
                    if (resDS.Columns[i].Contains("."))
                    {
                        // Taking part [1] assumes a single dot, which holds for the names built
                        // from fixed class names and show-list entries.
                        csName = resDS.Columns[i].Split('.')[0];
                        prName = resDS.Columns[i].Split('.')[1];
                        AlfaClass csClass = Cntx.FindClassByName(csName);
                        csCaption = csClass.Caption;
                        if (string.IsNullOrEmpty(csCaption))
                        {
                            csCaption = csClass.Name;
                        }
                        csCaption = Tr.TranslateMM(csCaption);
                        colCaption = Cntx.GetPropertyCaption(csClass, prName);
                    }
                    if (resDS.Columns[i] == "Artifact.Name")
                    {
                        aAlfaDataSetColInfo = resDS.Info.CreateColInfo(Tr.TranslateMM("Target Object"), i);
                    }
                    else if (resDS.Columns[i] == "Answer.Name")
                    {
                        aAlfaDataSetColInfo = resDS.Info.CreateColInfo(Tr.TranslateMM("Short Answer"), i);
                    }
                    else if (resDS.Columns[i] == "Question.Name")
                    {
                        aAlfaDataSetColInfo = resDS.Info.CreateColInfo(Tr.TranslateMM("Short Question"), i);
                    }
                    else if (resDS.Columns[i] == "Question.Description")
                    {
                        aAlfaDataSetColInfo = resDS.Info.CreateColInfo(Tr.TranslateMM("Detailed Question"), i);
                    }
                    else if (resDS.Columns[i] == "Answer.Description")
                    {
                        aAlfaDataSetColInfo = resDS.Info.CreateColInfo(Tr.TranslateMM("Detailed Answer"), i);
                    }
                    else if (resDS.Columns[i] == "QuestionaryIndicator.IsCompleted")
                    {
                        aAlfaDataSetColInfo = resDS.Info.CreateColInfo(Tr.TranslateMM("Question Completed"), i);
                    }
                    else
                    {
                        aAlfaDataSetColInfo = resDS.Info.CreateColInfo(csCaption + " " + Tr.TranslateMM(colCaption), i);
                    }
                    // Questionary.TargetDate is formatted with the model culture's full date-time
                    // pattern.
                    if (resDS.Columns[i] == "Questionary.TargetDate")
                    {
                        aAlfaDataSetColInfo.ValueFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                    }
                    // A column whose property is not in its class's show list stays in the data
                    // set but is hidden. Example: with Question shown as "Name",
                    // Question.Description exists but is invisible.
                    if (!("," + vx.GetClassShowProps(csName) + ",").Contains("," + prName + ","))
                    {
                        aAlfaDataSetColInfo.IsVisible = false;
                    }
                    //
                    AlfaClass aClass = null;
                    if (!string.IsNullOrEmpty(csName))
                    {
                        aClass = Cntx.FindClassByName(csName);
                    }
                    // A column is also hidden when the property is not among the class's global
                    // properties. This check is independent of the show list.
                    if (aClass != null && !aClass.GlobalProperties.Contains(prName))
                    {
                        aAlfaDataSetColInfo.IsVisible = false;
                    }
                    // A safeguard for non-admin mode. In practice the Person block above only adds
                    // this column when bAdminMode is set.
                    if (resDS.Columns[i] == "Person.USER_NAME" && !bAdminMode)
                    {
                        aAlfaDataSetColInfo.IsVisible = false;
                    }
                }
                AlfaDataSetRowInfo objectGroupRowInfo = DSStyle.GetObjectGroupInfo(resDS);
                string sqlStr = "";
                // The query is a UNION of two selects over indicators joined to their
                // questionnaire and question. The first covers non-collaborative questionnaires
                // (ISCOLLABORATIVE 0 or NULL) and filters on QI.A_USER. The second covers
                // collaborative ones, optionally through RELATIONS. UNION removes identical rows,
                // and the outer TMP select orders the result by questionnaire name, then newest
                // target date.
                sqlStr = " SELECT * FROM (";
                sqlStr += "SELECT QI.ANSWERTEXT, Q.ISCOLLABORATIVE, Q.REFSTR, Q.NAME, Q.DESCRIPTION, Q.TARGETDATE, QI.QUESTION, QU.NAME AS QUESTION_NAME, QI.ISCOMPLETED, QI.A_OBJECT, QI.A_USER, QI.REFSTR QI_REFSTR ";
                sqlStr += " FROM QUESTIONARY Q, QUESTIONARYINDICATOR QI, QUESTION QU WHERE 1 = 1 AND QI.QUESTIONARY = Q.REFSTR AND QU.REFSTR = QI.QUESTION ";
                sqlStr += " AND (Q.ISCOLLABORATIVE = 0 OR Q.ISCOLLABORATIVE IS NULL ) ";
                //
                if (!bAdminMode)
                {
                    sqlStr = sqlStr + " AND QI.A_USER = " + userRef.ToSqlString() + " ";
                }
                else if (!AlfaReference.IsNullOrEmpty(selUser))
                {
                    sqlStr = sqlStr + " AND QI.A_USER = " + selUser.ToSqlString() + " ";
                }
                //
                if (!AlfaReference.IsNullOrEmpty(refObj))
                {
                    // Limits the rows to indicators whose A_OBJECT matches the ApplicableObject
                    // reference literal.
                    sqlStr = sqlStr + " AND QI.A_OBJECT LIKE " + refObj.ToSqlString();
                }
                // "Show All Answered Questions" requires ISCOMPLETED = 1, and "Show All Unanswered
                // Questions" accepts NULL or 0. Any other text adds no condition.
                if (!string.IsNullOrEmpty(selectedIsCompletedVal))
                {
                    string wfProcessCompletedVal1 = SolTr.Translate("Show All Answered Questions");
                    string wfProcessCompletedVal2 = SolTr.Translate("Show All Unanswered Questions");
                    if (SolTr.Translate(wfProcessCompletedVal1) == SolTr.Translate(selectedIsCompletedVal))
                    {
                        sqlStr += " AND QI.ISCOMPLETED = 1 ";
                    }
                    else if (SolTr.Translate(wfProcessCompletedVal2) == SolTr.Translate(selectedIsCompletedVal))
                    {
                        sqlStr += " AND ( QI.ISCOMPLETED IS NULL OR QI.ISCOMPLETED = 0 ) ";
                    }
                }
                // Matches objects by the prefix of their A_OBJECT text. Example: class id 42 gives
                // A_OBJECT LIKE '42-%', which keeps objects whose reference string begins with
                // "42-".
                if (selClass != null)
                {
                    sqlStr = sqlStr + " AND QI.A_OBJECT LIKE '" + selClass.Id.ToString() + "-%'";
                }
                if (aSelecteQuestionaryrRefs != null && aSelecteQuestionaryrRefs.Count > 0)
                {
                    // Questionnaire, question and question-set lists become IN lists through
                    // ToString_NativeSql. Each is added only when it is non-empty.
                    sqlStr = sqlStr + " AND Q.REFSTR IN " + aSelecteQuestionaryrRefs.ToString_NativeSql() + " ";
                }
                if (aSelecteQuestions != null && aSelecteQuestions.Count > 0)
                {
                    sqlStr = sqlStr + " AND QI.QUESTION IN " + aSelecteQuestions.ToString_NativeSql() + " ";
                }
                if (aSelecteQuestionSet != null && aSelecteQuestionSet.Count > 0)
                {
                    sqlStr = sqlStr + " AND QU.QUESTIONSET IN " + aSelecteQuestionSet.ToString_NativeSql() + " ";
                }
                sqlStr += " UNION \r\n ";
                // The second half must return the same column list in the same order as the first
                // for the UNION to line up.
                sqlStr += "SELECT QI.ANSWERTEXT, Q.ISCOLLABORATIVE, Q.REFSTR, Q.NAME, Q.DESCRIPTION, Q.TARGETDATE, QI.QUESTION, QU.NAME AS QUESTION_NAME, QI.ISCOMPLETED, QI.A_OBJECT,";
                // For collaborative rows, the user column is R.TOREF when a user restriction
                // applies, so admin mode can show that person. In admin mode without a user it is
                // NULL, and those rows get no Person values.
                if (!bAdminMode || !AlfaReference.IsNullOrEmpty(selUser))
                {
                    sqlStr += " R.TOREF A_USER, ";
                }
                else
                {
                    sqlStr += " NULL A_USER, ";
                }
                sqlStr += " QI.REFSTR QI_REFSTR ";
                sqlStr += " FROM QUESTIONARY Q, QUESTIONARYINDICATOR QI, QUESTION QU ";
                //
                if (!bAdminMode || !AlfaReference.IsNullOrEmpty(selUser))
                {
                    // RELATIONS is joined only when a user restriction applies. Without one, every
                    // collaborative indicator matching the other filters is included, whatever its
                    // allowed users.
                    sqlStr += " ,RELATIONS R ";
                }
                //
                sqlStr += " WHERE 1 = 1 AND QI.QUESTIONARY = Q.REFSTR AND QU.REFSTR = QI.QUESTION ";
                //
                if (!bAdminMode || !AlfaReference.IsNullOrEmpty(selUser))
                {
                    if (!bAdminMode)
                    {
                        sqlStr = sqlStr + " AND R.TOREF = " + userRef.ToSqlString() + " ";
                    }
                    else if (!AlfaReference.IsNullOrEmpty(selUser))
                    {
                        sqlStr = sqlStr + " AND R.TOREF = " + selUser.ToSqlString() + " ";
                    }
                    // A user may see a collaborative indicator when a RELATIONS row with PROPERTY
                    // 'AllowedUsers' leads from that indicator to the user.
                    sqlStr += " AND R.PROPERTY = 'AllowedUsers' AND R.FROMREF = QI.REFSTR  ";
                }
                //
                sqlStr += " AND Q.ISCOLLABORATIVE = 1 ";
                //
                if (!AlfaReference.IsNullOrEmpty(refObj))
                {
                    sqlStr = sqlStr + " AND QI.A_OBJECT LIKE " + refObj.ToSqlString();
                }
                if (!string.IsNullOrEmpty(selectedIsCompletedVal))
                {
                    string wfProcessCompletedVal1 = SolTr.Translate("Show All Answered Questions");
                    string wfProcessCompletedVal2 = SolTr.Translate("Show All Unanswered Questions");
                    if (SolTr.Translate(wfProcessCompletedVal1) == SolTr.Translate(selectedIsCompletedVal))
                    {
                        sqlStr += " AND QI.ISCOMPLETED = 1 ";
                    }
                    else if (SolTr.Translate(wfProcessCompletedVal2) == SolTr.Translate(selectedIsCompletedVal))
                    {
                        sqlStr += " AND ( QI.ISCOMPLETED IS NULL OR QI.ISCOMPLETED = 0 ) ";
                    }
                }
                // The filters repeat those of the first half, so both halves are narrowed by
                // object, completion, class and the selection lists in the same way.
                if (selClass != null)
                {
                    sqlStr = sqlStr + " AND QI.A_OBJECT LIKE '" + selClass.Id.ToString() + "-%'";
                }
                if (aSelecteQuestionaryrRefs != null && aSelecteQuestionaryrRefs.Count > 0)
                {
                    sqlStr = sqlStr + " AND Q.REFSTR IN " + aSelecteQuestionaryrRefs.ToString_NativeSql() + " ";
                }
                if (aSelecteQuestions != null && aSelecteQuestions.Count > 0)
                {
                    sqlStr = sqlStr + " AND QI.QUESTION IN " + aSelecteQuestions.ToString_NativeSql() + " ";
                }
                if (aSelecteQuestionSet != null && aSelecteQuestionSet.Count > 0)
                {
                    sqlStr = sqlStr + " AND QU.QUESTIONSET IN " + aSelecteQuestionSet.ToString_NativeSql() + " ";
                }
                sqlStr += " ) TMP \r\n";
                // The order set here is the order in which questionnaire groups and indicator rows
                // are created in the tree.
                sqlStr += " ORDER BY TMP.NAME ASC, TMP.TARGETDATE DESC ";
                AlfaNativeSql sql = new AlfaNativeSql(sqlStr);
                AlfaDataSet aDataSet = Cntx.ModelSource.GetDataSetSql(sql);
                // Row references come from QI_REFSTR, so RemoveRows can drop rows by indicator
                // reference. Duplicates are removed from the list before it is passed to the
                // relevance check.
                aDataSet.SetRowReferenceFromColumn("QI_REFSTR");
                AlfaRefArray aRefQuestionaryIndicator = aDataSet.GetRowsReferences();
                aRefQuestionaryIndicator.RemoveDuplications();
                // NotRelevantQuestionIndicators returns the indicators to hide. A null result
                // means no rows are removed.
                AlfaRefArray aNotRelevantQI = QuestionnaireIndicatorManager.NotRelevantQuestionIndicators(Cntx.ModelSource, aRefQuestionaryIndicator);

                if (aNotRelevantQI != null)
                {
                    aDataSet.RemoveRows(aNotRelevantQI);
                }
                // Filters
                aDataSet.AddColumn("Artifact.Name", AlfaValueType.String, false);
                // The index only advances when a row is kept; every removal uses continue so the
                // same index is read again. The scan stops once 302 rows are kept. Rows after that
                // are neither checked nor removed, and they still count toward the total in the
                // root caption.
                for (int i = 0; i < aDataSet.Count && i < 302;)
                {
                    DateTime aTargetDate = aDataSet.GetDate(i, "TARGETDATE");
                    // Rows with a target date before StartDate are removed.
                    if (aTargetDate < dateFrom)
                    {
                        aDataSet.Rows.RemoveAt(i);
                        continue;
                    }
                    // Rows after EndDate are removed, unless EndDate is DateTime.MinValue.
                    if (dateTo != DateTime.MinValue && aTargetDate > dateTo)
                    {
                        aDataSet.Rows.RemoveAt(i);
                        continue;
                    }
                    AlfaReference aObject = aDataSet.GetReference(i, "A_OBJECT");
                    if (!AlfaReference.IsNullOrEmpty(aObject))
                    {
                        if (resDS.GetColIndex("Artifact.Name") > -1)
                        {
                            // If the object instance cannot be loaded, the row is kept with an
                            // empty Artifact.Name and skips the keyword check.
                            AlfaInstance objectInstance = Cntx.GetInstance(aObject);
                            if (objectInstance != null)
                            {
                                string aInstanceImage = GetInstanceRefImage(objectInstance, Cntx);
                                aInstanceImage = Tr.TranslateMM(aInstanceImage);
                                aDataSet.PutValue(i, "Artifact.Name", aInstanceImage);
                                // The keyword match is done by the database. "SELECT 1 WHERE
                                // 'image' LIKE 'pattern'" returns a row only on a match, and FROM
                                // DUAL is added for drivers other than SQL Server. Example:
                                // pattern %net% against image Intranet returns one row, so the row
                                // stays. An empty pattern or a lone % skips the check.
                                if (!string.IsNullOrEmpty(search) && search != "%")
                                {
                                    string sql2 = "SELECT 1 ";
                                    if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                                    {
                                        sql2 += " FROM DUAL ";
                                    }
                                    sql2 = sql2 + " WHERE '" + aInstanceImage.Replace("'", "''") + "' LIKE '" + search + "'";
                                    AlfaDataSet aDS = Cntx.ModelSource.GetDataSetSql(sql2);
                                    bool contain = false;
                                    if (aDS != null && aDS.Count > 0)
                                    {
                                        contain = true;
                                    }
                                    if (!contain)
                                    {
                                        aDataSet.Rows.RemoveAt(i);
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Rows without an object have no text to match, so they are dropped
                        // whenever a real keyword is active.
                        if (!string.IsNullOrEmpty(search) && search != "%")
                        {
                            aDataSet.Rows.RemoveAt(i);
                            continue;
                        }
                    }
                    i++;
                }
                // Example: 450 rows left gives a caption bar saying the first 300 results are
                // shown, and a root caption of "Questionnaires 300(450)".
                int cDataSetCount = aDataSet.Count;
                if (cDataSetCount > 300)
                {
                    anObject.CaptionBarType = CaptionBarType.Info;
                    anObject.CaptionBarString = " " + String.Format(SolTr.Translate("The first {0} results are displayed."), 300);
                }
                int countFound = cDataSetCount;
                if (cDataSetCount > 300)
                {
                    countFound = 300;
                }
                // The root row has an empty reference and the group style from DSStyle. Every
                // questionnaire group hangs from it.
                AlfaDataSetRow rootRow = resDS.AddEmptyRow();
                rootRow.RowInfo = objectGroupRowInfo;
                string captionRootNode = SolTr.Translate("Questionnaires") + " " + countFound.ToString() + "(" + cDataSetCount.ToString() + ")";
                rootRow.Values[resDS.GetColIndex("TreeNode")].Set(captionRootNode);
                rootRow.IsExpanded = true;
                rootRow.Reference = AlfaReference.Empty;
                rootRow.IsExpanded = true;
                // For each shown row, the questionnaire group under the root is found or created,
                // keyed by the questionnaire's reference string in Tag. The indicator row is then
                // added under that group.
                for (int i = 0; i < countFound; i++)
                {
                    AlfaReference aRef2 = aDataSet[i].Reference;
                    // aRef2 is replaced by the questionnaire reference. This reference keys the
                    // group and is used to look up its name and version.
                    aRef2 = aDataSet.GetReference(i, "REFSTR");
                    String fName = "";
                    String fVersion = "";
                    if (!AlfaReference.IsNullOrEmpty(aRef2))
                    {
                        // The questionnaire's Name and Version are read again for every row, even
                        // when its group already exists.
                        AlfaSql sql2 = new AlfaSql("Questionary", "Name,Version", "Name");
                        sql2.Where = "RefStr = " + aRef2.ToSqlString();
                        AlfaDataSet aObjectDS = Cntx.GetDataSet(sql2);
                        if (aObjectDS.Count > 0)
                        {
                            fName = aObjectDS.GetString(0, "Name");
                            fVersion = aObjectDS.GetString(0, "Version");
                        }
                    }
                    AlfaDataSetRow orderHeadRow = rootRow;
                    AlfaDataSetRow orderDateRow = null;
                    // The joined text always contains " - ", so this branch runs for every row and
                    // each row is placed under a questionnaire group.
                    if (!string.IsNullOrEmpty(fName + " - " + fVersion))
                    {
                        // Linear search of all rows under the root, comparing Tag with the
                        // questionnaire reference string. Indicator rows also carry Tags, but with
                        // their own reference strings.
                        if (orderHeadRow.HasChildren)
                        {
                            AlfaDataSetRowArray alfaDataSetRowArray = new AlfaDataSetRowArray();
                            orderHeadRow.GetAllChildRows(alfaDataSetRowArray);
                            for (int j = 0; j < alfaDataSetRowArray.Count; j++)
                            {
                                if ((string)alfaDataSetRowArray[j].Tag == aRef2.ToString())
                                {
                                    orderDateRow = alfaDataSetRowArray[j];
                                    break;
                                }
                            }
                        }
                        if (orderDateRow == null)
                        {
                            if (orderHeadRow == null)
                            {
                                orderDateRow = rootRow.CreateSubRow();
                            }
                            else
                            {
                                orderDateRow = orderHeadRow.CreateSubRow();
                            }
                            //
                            int reverseClassId = aRef2.ClassId * -1;
                            int reverseInstanceId = aRef2.InstanceId;
                            orderDateRow.Reference = new AlfaReference(reverseClassId, reverseInstanceId);
                            orderDateRow.Tag = aRef2.ToString();
                            orderDateRow.IsExpanded = true;
                            orderDateRow.Values[resDS.GetColIndex("TreeNode")].Set(fName + " - " + fVersion);
                            // Each new group gets a grey header row first. Its reference negates
                            // both ids, for example (-15, -7, 0). Its caption "Questionnaires: "
                            // is replaced by a question count at the end.
                            AlfaDataSetRow questionnaireIndicator = orderDateRow.CreateSubRow();
                            questionnaireIndicator.Values[resDS.GetColIndex("TreeNode")].Set(SolTr.Translate("Questionnaires: "));
                            questionnaireIndicator.RowInfo = new AlfaDataSetRowInfo(Color.Black, ColorTranslator.FromHtml("#F5F5F5"));
                            questionnaireIndicator.Reference = new AlfaReference(new AlfaReference(aRef2).ClassId * -1, new AlfaReference(aRef2).InstanceId * -1, 0);
                            questionnaireIndicator.IsExpanded = true;
                        }
                    }
                    AlfaDataSetRow requirementRow;
                    if (orderDateRow != null)
                    {
                        orderDateRow.IsExpanded = true;
                        // The indicator row goes under its questionnaire group, after the header
                        // row.
                        requirementRow = orderDateRow.CreateSubRow();
                    }
                    else
                    {
                        requirementRow = orderHeadRow.CreateSubRow();
                    }
                    requirementRow.IsExpanded = true;
                    // The row's reference and Tag are both the indicator reference. The Tag keeps
                    // the group search from matching a questionnaire string.
                    requirementRow.Reference = aDataSet.GetReference(i, "QI_REFSTR");
                    requirementRow.Tag = requirementRow.Reference.ToString();
                    AlfaReference fQUESTIONARYRef = aDataSet.GetReference(i, "REFSTR");
                    if (!AlfaReference.IsNullOrEmpty(fQUESTIONARYRef))
                    {
                        // PutValuesInDS fills every "Questionary." column of this row from the
                        // referenced questionnaire.
                        PutValuesInDS(resDS, "Questionary", requirementRow, fQUESTIONARYRef);
                    }
                    AlfaReference fQUESTIONRef = aDataSet.GetReference(i, "QUESTION");
                    if (!AlfaReference.IsNullOrEmpty(fQUESTIONRef))
                    {
                        PutValuesInDS(resDS, "Question", requirementRow, fQUESTIONRef);
                    }
                    AlfaReference fQUESTIONARYINDICATORRef = aDataSet.GetReference(i, "QI_REFSTR");
                    if (!AlfaReference.IsNullOrEmpty(fQUESTIONARYINDICATORRef))
                    {
                        PutValuesInDS(resDS, "QuestionaryIndicator", requirementRow, fQUESTIONARYINDICATORRef);
                        // Free answer text wins: a non-empty AnswerText is written into
                        // Answer.Description. Otherwise the values of all referenced Answer
                        // instances are joined into the Answer columns.
                        AlfaInstance qi = Cntx.ModelSource.GetInstance(fQUESTIONARYINDICATORRef);
                        String textAnswer = Cntx.GetStrValue(qi, "AnswerText");
                        if (!string.IsNullOrEmpty(textAnswer))
                        {
                            if (resDS.Columns.Contains("Answer.Description"))
                            {
                                requirementRow.Values[resDS.GetColIndex("Answer.Description")].Set(textAnswer);
                            }
                        }
                        else
                        {
                            AlfaRefArray aAnswerRefArray = Cntx.GetRefArrayValue(qi, "Answer");
                            if (aAnswerRefArray != null && aAnswerRefArray.Count > 0)
                            {
                                PutValuesInDS(resDS, "Answer", requirementRow, (AlfaReference)null, aAnswerRefArray);
                            }
                        }
                    }
                    if (resDS.GetColIndex("Artifact.Name") > -1)
                    {
                        // The display text computed during filtering is copied over. It is empty
                        // when the object was missing or could not be loaded.
                        requirementRow.Values[resDS.GetColIndex("Artifact.Name")].Set(aDataSet.GetString(i, "Artifact.Name"));
                    }
                    bool isCollaborative = aDataSet.GetBool(i, "ISCOLLABORATIVE");
                    int isCollaborativeIndex = resDS.GetColIndex("Questionary.IsCollaborative");
                    if (isCollaborativeIndex > -1)
                    {
                        requirementRow.Values[isCollaborativeIndex].Set(isCollaborative);
                    }
                    // Person columns are filled only in admin mode and only when the row has a
                    // user. Collaborative rows without a user restriction have none.
                    if (bAdminMode)
                    {
                        AlfaReference aUserRef = aDataSet.GetReference(i, "A_USER");
                        if (!AlfaReference.IsNullOrEmpty(aUserRef))
                        {
                            PutValuesInDS(resDS, "Person", requirementRow, aUserRef);
                        }
                    }
                } // Koniec petli po DS FILTER DS /// Questionary
                resDS.SetTreeColumns("TreeNode");
                resDS.ExpandAllRows();
                // NewReferences is cleared in both modes. The emptied list is handed to the view
                // after the tree is stored.
                if (bAdminMode)
                {
                    anObject.NewReferences.Clear();
                }
                else
                {
                    anObject.NewReferences.Clear();
                }
                // Each header row is renamed to "Questions: N", where N is the number of rows
                // under its group minus the header itself. Example: a header plus 4 indicator rows
                // gives a ChildRowsCount of 5, so the header reads "Questions: 4". The match uses
                // the same translated text set when the header was created.
                for (int i = 0; i < resDS.Count; i++)
                {
                    if (resDS.GetString(i, "TreeNode") == SolTr.Translate("Questionnaires: "))
                    {
                        resDS[i].RemoveEmptyRows();
                        resDS[i].Values[resDS.GetColIndex("TreeNode")].Set(SolTr.Translate("Questions: ") + (resDS[i].Parent.ChildRowsCount - 1).ToString());
                    }
                }
                anObject.DataSet = resDS;
                lastDs = new AlfaDataSet();
                // The finished tree is copied into a new lastDs, which later unflagged refreshes
                // return.
                lastDs.CopyFrom(resDS);
                anObject.View.NewReferences = anObject.NewReferences;
                return;
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including the CheckMandatoryFields message,
                // is stored in ErrorState instead of being rethrown.
                anObject.ErrorState.Set(ex, AppError.Exception);
                return;
            }
            finally
            {
                // Runs after success, failure or the cache return. First-load mode ends after the
                // first call, and the Tag is cleared so the next refresh uses lastDs unless it is
                // flagged again.
                bIsFirstLoad = false;
                anObject.Tag = "";
            }
        }

        /// <summary>
        /// Fills the cells of one row that belong to curClassName. It gathers the property names
        /// from the resDS columns with that class prefix and queries them for one reference, or for
        /// all of aRefs when curClassRef is empty. With a list, the values of all found instances
        /// are joined with spaces. With one reference, only defined values from the first result
        /// row are written. Errors are logged at debug level and the row stays partly filled.
        /// </summary>
        private void PutValuesInDS(AlfaDataSet resDS, String curClassName, AlfaDataSetRow wfRow, AlfaReference curClassRef, AlfaRefArray aRefs = null)
        {
            try
            {
                // With neither a single reference nor a list there is nothing to query, so the row
                // is left unchanged.
                if (AlfaReference.IsNullOrEmpty(curClassRef) && aRefs == null)
                {
                    return;
                }
                String fCN = "";
                for (int i = 0; i < resDS.Columns.Count; i++)
                {
                    String prName = "";
                    // The prefix includes the dot, so "Questionary.Name" does not match class
                    // "Question". Example: for "Question", the columns Question.Name and
                    // Question.Description give fCN "Name,Description".
                    if (resDS.Columns[i].StartsWith(curClassName + "."))
                    {

                        prName = resDS.Columns[i].Replace(curClassName + ".", "");
                        if (!string.IsNullOrEmpty(fCN))
                        {
                            fCN += ",";
                        }
                        fCN += prName;
                    }
                }
                if (!string.IsNullOrEmpty(fCN))
                {
                    AlfaSql fSQL = new AlfaSql(curClassName, fCN);
                    // A single reference takes precedence. The list is only used when curClassRef
                    // is empty, as in the Answer call.
                    if (!AlfaReference.IsNullOrEmpty(curClassRef))
                    {
                        fSQL.Where = "RefStr = " + curClassRef.ToSqlString();
                    }
                    else
                    {
                        fSQL.Where = "RefStr IN " + aRefs.ToString_AQL() + " ";
                    }
                    AlfaDataSet fObjectDS = Cntx.GetDataSet(fSQL);
                    if (fObjectDS.Count > 0)
                    {
                        AlfaClass curClass = Cntx.FindClassByName(curClassName);
                        String[] fProps = fCN.Split(',');
                        for (int j = 0; j < fProps.Length; j++)
                        {
                            // Only properties the class really has are written. This also keeps
                            // GetColIndex from being asked for a column built from an unknown
                            // property.
                            if (curClass != null && curClass.GlobalProperties.Find(fProps[j]) != null)
                            {
                                if (aRefs != null && aRefs.Count > 0)
                                {
                                    String mString = "";
                                    for (int ii = 0; ii < fObjectDS.Count; ii++)
                                    {
                                        // Example: two answers named Yes and Partly give "Yes
                                        // Partly " with a trailing space. An empty result set
                                        // leaves the cell untouched.
                                        mString += fObjectDS.GetValue(ii, fProps[j]) + " ";
                                    }
                                    wfRow.Values[resDS.GetColIndex(curClass.Name + "." + fProps[j])].Set(mString);
                                }
                                else
                                {
                                    // An undefined value leaves the cell as it was rather than
                                    // overwriting it with an empty value.
                                    AlfaValue aValue = fObjectDS.GetValue(0, fProps[j]);
                                    if (aValue != null && aValue.Defined())
                                    {
                                        wfRow.Values[resDS.GetColIndex(curClass.Name + "." + fProps[j])].Set(aValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.All, ex.Message, null);
            }
        }

        /// <summary>
        /// Returns the class caption when one is set, otherwise the class name, and an empty string
        /// for a null instance.
        /// </summary>
        private string GetInstanceClassName(AlfaInstance anInstance)
        {
            string instClassName = "";
            if (anInstance != null)
            {
                instClassName = anInstance.Class.Name;
                if (!string.IsNullOrEmpty(anInstance.Class.Caption))
                {
                    instClassName = anInstance.Class.Caption;
                }
            }
            return instClassName;
        }

        /// <summary>
        /// Builds the display text for an instance. When the class settings list no image
        /// properties, it uses the Name property, falling back to NAME. Otherwise it joins the
        /// listed properties' values with " - ". Example: image properties "Code, Name" with values
        /// A1 and Server give "A1 - Server".
        /// </summary>
        private String GetInstanceRefImage(AlfaInstance anInstance, IAlfaContext cntx)
        {
            if (anInstance == null)
            {
                return "";
            }
            String fIName = "";
            AlfaClass fIClass = anInstance.Class;
            string[] instImageProps = Cntx.ModelSource.Solution.GetClassSettings(fIClass.Name).ImageProperties.Split(',');
            // A blank ImageProperties setting splits into one empty or whitespace entry. That case
            // is treated like having no image properties.
            if (instImageProps == null || instImageProps.Length == 0 || (instImageProps.Length == 1 && string.IsNullOrWhiteSpace(instImageProps[0])))
            {
                fIName = cntx.GetStrValue(anInstance, "Name");
                if (string.IsNullOrEmpty(fIName))
                {
                    fIName = cntx.GetStrValue(anInstance, "NAME");
                }
            }
            else
            {
                for (int i = 0; i < instImageProps.Length; i++)
                {
                    string prVal = cntx.GetStrValue(anInstance, instImageProps[i].Trim());
                    // The separator is only added once text exists. Example: an empty first value
                    // and Server give "Server", while A1 followed by an empty value gives "A1 - ".
                    if (!string.IsNullOrEmpty(fIName))
                    {
                        fIName += " - ";
                    }
                    fIName += prVal;
                }
            }
            return fIName;
        }
    }
}
