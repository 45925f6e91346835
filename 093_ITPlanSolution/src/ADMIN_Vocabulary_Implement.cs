/*
 * Lists vocabulary entries whose requested change has been reviewed and is waiting to be
 * implemented, and lets users send entries back to review or open a multi-edit view to implement
 * them. OnGetData reads filter values from the presentation context and builds a native SQL query
 * against ALFA_SYS_VOCABULARY. It copies up to 300 result rows into a display dataset, and which
 * columns are shown depends on the ShowImplemented and ShowObsolete flags. The dataset built there
 * is kept in lastDS, which OnBeforeEdit passes to the ASVO_MultiEditor view together with the
 * current selection, so editing relies on an earlier successful data load on the same instance.
 * OnExecuteAction handles the ShowOccurrences and SendToReview buttons.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using System;

namespace ITPlanSolution
{
    /// <summary>
    /// Presentation handler for the implementation list of vocabulary changes. The framework finds
    /// its handler methods through the AlfaClass and AlfaMethod attributes rather than through
    /// direct calls.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ADMIN_Vocabulary_Implement : AlfaSolutionPresentationObject
    {
        /// <summary>
        /// Backing field for AdminMode. It is set by the constructors and the setter, and in the
        /// shown code it is only read back through the property.
        /// </summary>
        private bool bAdminMode;

        /// <summary>
        /// Dataset from the most recent successful OnGetData call on this instance. OnBeforeEdit
        /// hands it to the multi-editor. It stays null until a load succeeds, and a failed load
        /// leaves the previous value in place.
        /// </summary>
        private AlfaDataSet lastDS;

        public bool AdminMode
        {
            get
            {
                return bAdminMode;
            }
            set
            {
                bAdminMode = value;
            }
        }

        /// <summary>
        /// The parameterless constructor turns admin mode on. Both constructors also turn off the
        /// inherited clipboard flag before calling Init.
        /// </summary>
        public ADMIN_Vocabulary_Implement()
        {
            bAdminMode = true;
            bAllowClipboard = false;
            Init();
        }

        /// <summary>
        /// Same setup as the parameterless constructor, except that admin mode comes from the
        /// caller.
        /// </summary>
        public ADMIN_Vocabulary_Implement(bool admin)
        {
            bAdminMode = admin;
            bAllowClipboard = false;
            Init();
        }

        public void Init()
        {
        }

        /// <summary>
        /// Builds the grid for the current filter settings and stores it on the presentation object
        /// and in lastDS. Any exception is recorded in anObject.ErrorState instead of being thrown,
        /// and in that case no dataset is assigned.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);
                // Property names of ALFA_SYS_VOCABULARY, in the order in which column infos are
                // created below. Each name is mapped to a dataset column by the if-chain inside
                // the loop.
                AlfaStrArray columnNames = new AlfaStrArray("SOURCE,ACCESSIBILITY,ORIGINAL,PROPOSED_CHANGE,CHANGE_REQUESTED,REQUIRESDEVELOPERREVIEW,SOURCE_CONTEXT,CREATE_DATE,DEVOWNER,REVIEWER,REVIEW_DATE,REVIEW_COMMENT,IMPLEMENTER,IMPLEMENTED_CHANGE,IMPLEMENTATION_COMMENT,OBSOLETE,OBSOLETE_DATE,REPLACES,ORIG_CULTURE", ",");
                bool showObsolete = base.Cntx.GetBoolValue(anObject.ContextReference, "ShowObsolete");
                bool showImplemented = base.Cntx.GetBoolValue(anObject.ContextReference, "ShowImplemented");
                bool requiresDeveloperReview = base.Cntx.GetBoolValue(anObject.ContextReference, "RequiresDeveloperReview");
                // A DateTime.MinValue result means the date is unset. The query only adds the
                // matching REVIEW_DATE bound when the value differs from DateTime.MinValue.
                DateTime startDate = base.Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                DateTime endDate = base.Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");
                string original = base.Cntx.GetStrValue(anObject.ContextReference, "Original");
                // Wildcards are added before the value is escaped and placed in the LIKE clause
                // further down. An empty value adds no ORIGINAL condition.
                if (!string.IsNullOrEmpty(original))
                {
                    original = base.Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(original);
                }
                AlfaStrArray sources = new AlfaStrArray();
                // The filter may hold one source per line or a comma-separated list. A line break
                // takes priority, so with input such as "a,b\r\nc" the parts are "a,b" and "c".
                string filterValue = base.Cntx.GetStrValue(anObject.ContextReference, "Source");
                if (filterValue.Contains("\r\n"))
                {
                    sources = new AlfaStrArray(filterValue, "\r\n");
                }
                else
                {
                    sources = new AlfaStrArray(filterValue, ",");
                }
                // Builds a SQL IN list from the sources. Each value goes through
                // AlfaSql.GetSqlString before being quoted, so "Forms" and "Menus" become
                // ('Forms','Menus'). The string stays empty when there are no sources, and then no
                // SOURCE condition is added.
                string sourceList = "";
                if (sources.Count > 0)
                {
                    sourceList = "(";
                    for (int i = 0; i < sources.Count; i++)
                    {
                        string source = sources[i];
                        if (i > 0)
                        {
                            sourceList += ",";
                        }
                        sourceList = sourceList + "'" + AlfaSql.GetSqlString(source) + "'";
                    }
                    sourceList += ")";
                }
                AlfaStrArray accessibilities = new AlfaStrArray();
                // The accessibility filter is split in the same way as the source filter: by line
                // breaks if any are present, otherwise by commas.
                filterValue = base.Cntx.GetStrValue(anObject.ContextReference, "Accessibility");
                if (filterValue.Contains("\r\n"))
                {
                    accessibilities = new AlfaStrArray(filterValue, "\r\n");
                }
                else
                {
                    accessibilities = new AlfaStrArray(filterValue, ",");
                }
                string accessibilityList = "";
                if (accessibilities.Count > 0)
                {
                    accessibilityList = "(";
                    for (int j = 0; j < accessibilities.Count; j++)
                    {
                        string accessibility = accessibilities[j];
                        // Compares each entry with the translated text of AlfaAccessibility.Public
                        // and, when they match, swaps it back to the untranslated enum name, which
                        // is the form used in the SQL IN list.
                        if (accessibility == Tr.TranslateMM(AlfaAccessibility.Public.ToString()))
                        {
                            accessibility = AlfaAccessibility.Public.ToString();
                        }
                        else if (accessibility == Tr.TranslateMM(AlfaAccessibility.Public.ToString()))
                        {
                            accessibility = AlfaAccessibility.Public.ToString();
                        }
                        else if (accessibility == Tr.TranslateMM(AlfaAccessibility.Public.ToString()))
                        {
                            accessibility = AlfaAccessibility.Public.ToString();
                        }
                        if (j > 0)
                        {
                            accessibilityList += ",";
                        }
                        accessibilityList = accessibilityList + "'" + AlfaSql.GetSqlString(accessibility) + "'";
                    }
                    accessibilityList += ")";
                }
                // int.MinValue marks "no culture filter". int.TryParse writes 0 to its out value
                // when parsing fails, so the reset below is needed; without it, a blank value
                // would filter on ORIG_CULTURE = 0.
                string cultureValue = base.Cntx.GetStrValue(anObject.ContextReference, "ConfigurationCulture");
                int culture = int.MinValue;
                if (!int.TryParse(cultureValue, out culture))
                {
                    culture = int.MinValue;
                }
                // Every dataset column is added up front, whatever the filter flags are. Only the
                // column infos created later decide which of them are displayed.
                AlfaDataSet dataSet = base.Cntx.CreateDataSet("", "");
                dataSet.AddColumn("Original", AlfaValueType.Text);
                dataSet.AddColumn("Length", AlfaValueType.Integer);
                dataSet.AddColumn("EndsWithBlanks", AlfaValueType.Boolean);
                dataSet.AddColumn("Source", AlfaValueType.Text);
                dataSet.AddColumn("CreateDate", AlfaValueType.DateTime);
                dataSet.AddColumn("Obsolete", AlfaValueType.Boolean);
                dataSet.AddColumn("ObsoleteDate", AlfaValueType.DateTime);
                dataSet.AddColumn("DevOwner", AlfaValueType.Text);
                dataSet.AddColumn("Reviewer", AlfaValueType.Text);
                dataSet.AddColumn("ReviewComment", AlfaValueType.Text);
                dataSet.AddColumn("ReviewDate", AlfaValueType.DateTime);
                dataSet.AddColumn("Implementer", AlfaValueType.Text);
                dataSet.AddColumn("ImplementedChange", AlfaValueType.Text);
                dataSet.AddColumn("ImplementationComment", AlfaValueType.Text);
                dataSet.AddColumn("ImplementationDate", AlfaValueType.DateTime);
                dataSet.AddColumn("ChangeRequested", AlfaValueType.Boolean);
                dataSet.AddColumn("RequiresDeveloperReview", AlfaValueType.Boolean);
                dataSet.AddColumn("ProposedChange", AlfaValueType.Text);
                dataSet.AddColumn("Replaces", AlfaValueType.Reference);
                dataSet.AddColumn("NumberOfOccurrences", AlfaValueType.Text);
                dataSet.AddColumn("Accessibility", AlfaValueType.Text);
                dataSet.AddColumn("ORIG_CULTURE", AlfaValueType.Text);
                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.FixedColCount = 3;
                dataSet.Info.MaxColWidth = 80;
                // Captions for the column infos come from the property captions of the
                // ALFA_SYS_VOCABULARY class, translated through Tr.TranslateMM.
                AlfaClass vocabularyClass = base.Cntx.ModelSource.FindClassByTechName("ALFA_SYS_VOCABULARY");
                for (int k = 0; k < columnNames.Count; k++)
                {
                    string column = columnNames[k];
                    // ORIGINAL produces three column infos: the text itself plus the derived
                    // Length and Trailing Blank columns.
                    if (column == "ORIGINAL")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption("ORIGINAL")), dataSet.GetColIndex("Original"), 50);
                        dataSet.Info.CreateColInfo(SolTr.Translate("Length"), dataSet.GetColIndex("Length"));
                        dataSet.Info.CreateColInfo(SolTr.Translate("Trailing Blank"), dataSet.GetColIndex("EndsWithBlanks"));
                    }
                    if (column == "SOURCE")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("Source"), 50);
                    }
                    if (column == "Accessibility".ToUpper())
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("Accessibility"));
                    }
                    if (column == "ORIG_CULTURE")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("ORIG_CULTURE"));
                    }
                    if (column == "CREATE_DATE")
                    {
                        // Date columns get a value format set to the full date-time pattern of the
                        // model's current culture.
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("CreateDate")).ValueFormat = base.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                    }
                    if (column == "REQUIRESDEVELOPERREVIEW")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("RequiresDeveloperReview"));
                    }
                    if (column == "CHANGE_REQUESTED")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("ChangeRequested"));
                    }
                    if (column == "PROPOSED_CHANGE")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("ProposedChange"), 50);
                    }
                    if (column == "REVIEW_DATE")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("ReviewDate")).ValueFormat = base.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                    }
                    if (column == "DEVOWNER")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("DevOwner"));
                    }
                    if (column == "REVIEWER")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("Reviewer"));
                    }
                    if (column == "REVIEW_COMMENT")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("ReviewComment"), 50);
                    }
                    // Implementation-related columns are only displayed when implemented entries
                    // are included in the list.
                    if (showImplemented)
                    {
                        if (column == "IMPLEMENTATION_DATE")
                        {
                            dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("ImplementationDate")).ValueFormat = base.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                        }
                        if (column == "IMPLEMENTER")
                        {
                            dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("Implementer"));
                        }
                        if (column == "IMPLEMENTED_CHANGE")
                        {
                            dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("ImplementedChange"), 50);
                        }
                        if (column == "IMPLEMENTATION_COMMENT")
                        {
                            dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("ImplementationComment"), 50);
                        }
                        if (column == "REPLACES")
                        {
                            dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("Replaces"));
                        }
                    }
                    // SOURCE_CONTEXT is displayed through the NumberOfOccurrences column, which
                    // the row loop fills with a count followed by the distinct contexts.
                    if (column == "SOURCE_CONTEXT")
                    {
                        dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("NumberOfOccurrences"), 50);
                    }
                    // The obsolete flag and obsolete date are only displayed when obsolete entries
                    // are included; otherwise the query filters those entries out anyway.
                    if (showObsolete)
                    {
                        if (column == "OBSOLETE_DATE")
                        {
                            dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("ObsoleteDate")).ValueFormat = base.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                        }
                        if (column == "OBSOLETE")
                        {
                            dataSet.Info.CreateColInfo(Tr.TranslateMM(vocabularyClass.GetPropertyCaption(column)), dataSet.GetColIndex("Obsolete"));
                        }
                    }
                }
                DSStyle.GetObjectGroupInfo(dataSet);
                string query = "";
                query += "SELECT S.* ";
                // "WHERE 1 = 1" lets every later condition be appended with a leading AND,
                // whichever filters are present.
                query += " FROM ALFA_SYS_VOCABULARY S WHERE 1 = 1 \r\n";
                if (!string.IsNullOrEmpty(accessibilityList))
                {
                    query = query + " AND S.ACCESSIBILITY IN " + accessibilityList;
                }
                if (culture != int.MinValue)
                {
                    query = query + " AND S.ORIG_CULTURE = " + culture;
                }
                if (!string.IsNullOrEmpty(sourceList))
                {
                    query = query + " AND S.SOURCE IN " + sourceList;
                }
                // Rows from DesignTemplates are always excluded, whatever the source filter says.
                query += " AND S.SOURCE != 'DesignTemplates' ";
                if (!showObsolete)
                {
                    query += " AND (S.OBSOLETE IS NULL OR OBSOLETE = 0) \r\n";
                }
                if (!string.IsNullOrEmpty(original))
                {
                    original = AlfaSql.GetSqlString(original);
                    query = query + " AND S.ORIGINAL LIKE '" + original + "' \r\n";
                }
                // These two fixed conditions limit the list to entries that have a review date and
                // a requested change. Clearing REVIEW_DATE, as SendToReview does, removes an entry
                // from this list.
                query += " AND S.REVIEW_DATE IS NOT NULL \r\n";
                query += " AND S.CHANGE_REQUESTED = 1 \r\n";
                if (requiresDeveloperReview)
                {
                    query += " AND S.REQUIRESDEVELOPERREVIEW = 1 \r\n";
                }
                // By default only entries without an implementation date are returned;
                // ShowImplemented drops this condition.
                if (!showImplemented)
                {
                    query += " AND S.IMPLEMENTATION_DATE IS NULL \r\n";
                }
                // Both date bounds apply to REVIEW_DATE and are inclusive, so setting only
                // StartDate gives an open-ended range.
                if (endDate != DateTime.MinValue)
                {
                    query = query + " AND S.REVIEW_DATE <= " + AlfaSql.GetDateTimeSql(endDate, base.Cntx.ModelSource.DatabaseDriver);
                }
                if (startDate != DateTime.MinValue)
                {
                    query = query + " AND S.REVIEW_DATE >= " + AlfaSql.GetDateTimeSql(startDate, base.Cntx.ModelSource.DatabaseDriver);
                }
                query += " ORDER BY S.ORIGINAL, S.SOURCE ";
                AlfaNativeSql sql = new AlfaNativeSql(query);
                AlfaDataSet result = base.Cntx.ModelSource.GetDataSetSql(sql);
                // Every matching row is counted, but at most 300 are copied into the grid. For
                // example, 450 matches give shown = 300 and an error-style caption reporting 450
                // results with the first 300 displayed.
                int total = result.Count;
                int shown = total;
                if (total > 300)
                {
                    shown = 300;
                }
                if (total > 300)
                {
                    anObject.CaptionBarType = CaptionBarType.Error;
                    anObject.CaptionBarString = string.Format(SolTr.Translate("Total results {0}"), total) + " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
                }
                else
                {
                    anObject.CaptionBarType = CaptionBarType.Info;
                    anObject.CaptionBarString = string.Format(SolTr.Translate("Total results {0}"), total);
                }
                for (int l = 0; l < shown; l++)
                {
                    // The row reference and the row tag both come from REFSTR; the tag holds its
                    // string form.
                    AlfaDataSetRow row = dataSet.AddEmptyRow();
                    row.IsExpanded = true;
                    row.Reference = result.GetReference(l, "REFSTR");
                    row.Tag = result.GetReference(l, "REFSTR").ToString();
                    string rowSource = result.GetString(l, "SOURCE");
                    row.Values[dataSet.GetColIndex("Source")].Set(Tr.TranslateMM(rowSource));
                    // SOURCE_CONTEXT holds comma-separated entries whose parts are separated by
                    // "<;>". The second part is translated and the parts are joined with " - ".
                    // For example, "A<;>Form,A<;>Form" yields the single occurrence "A - "
                    // followed by the translated "Form".
                    AlfaStrArray contexts = new AlfaStrArray(result.GetString(l, "SOURCE_CONTEXT"), ",");
                    AlfaStrArray occurrences = new AlfaStrArray();
                    for (int m = 0; m < contexts.Count; m++)
                    {
                        string context = contexts[m];
                        AlfaStrArray contextParts = new AlfaStrArray(context, "<;>");
                        if (contextParts.Count > 1)
                        {
                            contextParts[1] = Tr.Translate(contextParts[1]);
                        }
                        context = contextParts.ToString(" - ");
                        if (!string.IsNullOrEmpty(context))
                        {
                            occurrences.Add(context);
                        }
                    }
                    // Duplicates and empty lines are removed before sorting, so the count only
                    // covers distinct occurrences.
                    occurrences.RemoveDuplications();
                    occurrences.RemoveAllEmptyLines();
                    occurrences.Sort();
                    int count = occurrences.Count;
                    // The cell text starts with the number of distinct occurrences, followed by
                    // one occurrence per line, for example "2\r\nA - x\r\nB - y".
                    string occurrenceText = count.ToString();
                    for (int n = 0; n < occurrences.Count; n++)
                    {
                        occurrenceText = occurrenceText + "\r\n" + occurrences[n];
                    }
                    row.Values[dataSet.GetColIndex("NumberOfOccurrences")].Set(occurrenceText);
                    string originalText = result.GetString(l, "ORIGINAL");
                    row.Values[dataSet.GetColIndex("Original")].Set(originalText);
                    // Length includes any trailing whitespace. For example, "Save " gives a length
                    // of 5 and sets EndsWithBlanks, because TrimEnd changes the string.
                    row.Values[dataSet.GetColIndex("Length")].Set(originalText.Length);
                    bool endsWithBlanks = false;
                    if (originalText.TrimEnd() != originalText)
                    {
                        endsWithBlanks = true;
                    }
                    row.Values[dataSet.GetColIndex("EndsWithBlanks")].Set(endsWithBlanks);
                    // DateTime.MinValue from the result means the column is empty, so the cell is
                    // left unset instead of showing that value. The same check is used for every
                    // date column below.
                    DateTime date = result.GetDate(l, "CREATE_DATE");
                    if (date != DateTime.MinValue)
                    {
                        row.Values[dataSet.GetColIndex("CreateDate")].Set(date);
                    }
                    row.Values[dataSet.GetColIndex("Obsolete")].Set(result.GetBool(l, "OBSOLETE"));
                    date = result.GetDate(l, "OBSOLETE_DATE");
                    if (date != DateTime.MinValue)
                    {
                        row.Values[dataSet.GetColIndex("ObsoleteDate")].Set(date);
                    }
                    row.Values[dataSet.GetColIndex("ReviewComment")].Set(result.GetString(l, "REVIEW_COMMENT"));
                    row.Values[dataSet.GetColIndex("ImplementedChange")].Set(result.GetString(l, "IMPLEMENTED_CHANGE"));
                    row.Values[dataSet.GetColIndex("ImplementationComment")].Set(result.GetString(l, "IMPLEMENTATION_COMMENT"));
                    row.Values[dataSet.GetColIndex("ChangeRequested")].Set(result.GetBool(l, "CHANGE_REQUESTED"));
                    row.Values[dataSet.GetColIndex("RequiresDeveloperReview")].Set(result.GetBool(l, "REQUIRESDEVELOPERREVIEW"));
                    row.Values[dataSet.GetColIndex("ProposedChange")].Set(result.GetString(l, "PROPOSED_CHANGE"));
                    row.Values[dataSet.GetColIndex("Accessibility")].Set(Tr.TranslateMM(result.GetString(l, "ACCESSIBILITY")));
                    // When the row has no ORIG_CULTURE value, int.MinValue is replaced by culture
                    // identifier 1033 before the display name is looked up.
                    int origCulture = result.GetInt(l, "ORIG_CULTURE");
                    if (origCulture == int.MinValue)
                    {
                        origCulture = 1033;
                    }
                    string displayName = global::System.Globalization.CultureInfo.GetCultureInfo(origCulture).DisplayName;
                    row.Values[dataSet.GetColIndex("ORIG_CULTURE")].Set(displayName);
                    AlfaReference reference = result.GetReference(l, "REPLACES");
                    if (!AlfaReference.IsNullOrEmpty(reference))
                    {
                        row.Values[dataSet.GetColIndex("Replaces")].Set(reference);
                    }
                    date = result.GetDate(l, "IMPLEMENTATION_DATE");
                    if (date != DateTime.MinValue)
                    {
                        row.Values[dataSet.GetColIndex("ImplementationDate")].Set(date);
                    }
                    date = result.GetDate(l, "REVIEW_DATE");
                    if (date != DateTime.MinValue)
                    {
                        row.Values[dataSet.GetColIndex("ReviewDate")].Set(date);
                    }
                    // The reviewer is stored as a reference and displayed by user name. An empty
                    // reference gives an empty cell, and a reference whose user cannot be read
                    // leaves the cell unset.
                    reference = result.GetReference(l, "REVIEWER");
                    if (!AlfaReference.IsNullOrEmpty(reference))
                    {
                        AlfaUser reviewer = base.Cntx.ModelSource.UserManager.ReadUser(reference);
                        if (reviewer != null)
                        {
                            row.Values[dataSet.GetColIndex("Reviewer")].Set(reviewer.Name);
                        }
                    }
                    else
                    {
                        row.Values[dataSet.GetColIndex("Reviewer")].Set("");
                    }
                    reference = result.GetReference(l, "IMPLEMENTER");
                    if (!AlfaReference.IsNullOrEmpty(reference))
                    {
                        AlfaUser implementer = base.Cntx.ModelSource.UserManager.ReadUser(reference);
                        if (implementer != null)
                        {
                            row.Values[dataSet.GetColIndex("Implementer")].Set(implementer.Name);
                        }
                    }
                    else
                    {
                        row.Values[dataSet.GetColIndex("Implementer")].Set("");
                    }
                    row.Values[dataSet.GetColIndex("DevOwner")].Set(result.GetString(l, "DEVOWNER"));
                }
                // The dataset is stored only after every row has been filled, so an exception part
                // way through leaves lastDS on the previous dataset.
                anObject.DataSet = dataSet;
                lastDS = dataSet;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Calls the base handler first, then reacts to two button names. ShowOccurrences only
        /// switches the next operation to a result-file download. Any action other than these two
        /// returns after the base call.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnExecuteAction(anObject, anInfo);
            string name = anInfo.Name;
            if (!(name == "ShowOccurrences"))
            {
                if (!(name == "SendToReview"))
                {
                    return;
                }
            }
            else
            {
                anInfo.NextOperation = ButtonOperation.DownloadResultFile;
                return;
            }
            // SendToReview clears REVIEW_DATE on each selected instance. Those entries then fail
            // the REVIEW_DATE IS NOT NULL condition and drop out of this list on the postback that
            // follows. The message is set even when nothing is selected.
            AlfaRefArray selection = anObject.GetSelection();
            if (selection != null && selection.Count > 0)
            {
                for (int i = 0; i < selection.Count; i++)
                {
                    base.Cntx.ModelSource.GetInstanceForUpdate(selection[i]).ClearValue("REVIEW_DATE");
                }
            }
            anInfo.NextOperation = ButtonOperation.Postback;
            anInfo.Message = SolTr.Translate("Selected entries have been sent to review.");
        }

        /// <summary>
        /// Prepares the multi-editor for the ASVO_MultiEdit action; other action names pass through
        /// without any change.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "ASVO_MultiEdit")
                {
                    AlfaRefArray selection = anObject.GetSelection();
                    if (selection.Count == 0)
                    {
                        // With an empty selection, the exception is caught below and reported
                        // through ErrorState, so no editor view is set.
                        throw new AlfaSolutionException(SolTr.Translate("No entries have been selected."));
                    }
                    // Passes the selected references and the last loaded dataset to the editor
                    // through Globals. If OnGetData has not succeeded on this instance, the
                    // dataset passed is null.
                    anObject.Globals["ASVO_References_Implement"] = selection;
                    anObject.Globals["ASVO_References_Implement_DS"] = lastDS;
                    // The tag "Implement", the view's context instance and the view name
                    // "ASVO_MultiEditor" tell the framework which editor to open and in which
                    // mode.
                    anInfo.Tag = "Implement";
                    anInfo.Instance = anObject.View.ContextInstance;
                    anInfo.View = "ASVO_MultiEditor";
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
