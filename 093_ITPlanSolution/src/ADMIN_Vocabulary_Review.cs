/*
 * Builds a filtered review grid over the ALFA_SYS_VOCABULARY table and applies review actions to
 * the rows a user selects in it. OnGetData reads filter values from the presentation context,
 * turns them into a SQL WHERE clause, and copies up to 300 matching rows into a new data set with
 * per-column display info. It stores that set on the presentation object and in lastDS.
 * OnExecuteAction writes review fields on the selected instances and requests a refresh, so the
 * grid is rebuilt through OnGetData. OnBeforeEdit hands the selection and lastDS to a multi-edit
 * view through the object's Globals, so it depends on an earlier OnGetData call on this same
 * instance.
 */
using System;

using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;
using ZendeLin;
using MibeNor;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class ADMIN_Vocabulary_Review : AlfaSolutionPresentationObject
  {
    /// <summary>
    /// Set by the constructors and the AdminMode property; no method shown here branches on it.
    /// </summary>
    private bool bAdminMode;
    /// <summary>
    /// Holds the data set built by the latest successful OnGetData. It is null until then, and it
    /// keeps the earlier set if a later call fails, because it is assigned as the last step of the
    /// try block.
    /// </summary>
    AlfaDataSet lastDS = null;

    /// <summary>
    /// The parameterless constructor turns admin mode on. Both constructors disable the clipboard
    /// and call Init last.
    /// </summary>
    public ADMIN_Vocabulary_Review()
      : base()
    {
      bAdminMode = true;
      bAllowClipboard = false;
      Init();
    }

    public ADMIN_Vocabulary_Review(bool admin)
      : base()
    {
      bAdminMode = admin;
      bAllowClipboard = false;
      Init();
    }

    #region properties

    public bool AdminMode
    {
      get { return bAdminMode; }
      set { bAdminMode = value; }
    }

    #endregion properties

    #region methods

    /// <summary>
    /// Has an empty body, so calling it from the constructors has no effect.
    /// </summary>
    public void Init()
    {
    }

    /// <summary>
    /// Rebuilds the grid from scratch on every call: it reads the filters, sets up the columns and
    /// their display info, runs one native SQL query, and copies the rows into the new set.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        this.ReadDefinition(anObject);

        // The order of this list sets the order in which column info is created in the loop below,
        // so it sets the grid's display order rather than the AddColumn order. For example, SOURCE
        // comes first, then ACCESSIBILITY, then ORIGINAL, which adds three columns: Original,
        // Length and Trailing Blank.
        String columnNames = "SOURCE,ACCESSIBILITY,ORIGINAL,PROPOSED_CHANGE,CHANGE_REQUESTED,REQUIRESREVIEWDISCUSSION,REQUIRESDEVELOPERREVIEW,SOURCE_CONTEXT,CREATE_DATE,DEVOWNER,REVIEWER,REVIEW_DATE,REVIEW_COMMENT,IMPLEMENTER,IMPLEMENTED_CHANGE,IMPLEMENTATION_COMMENT,OBSOLETE,OBSOLETE_DATE,REPLACES,ORIG_CULTURE";

        // These flags shape both the WHERE clause and which columns get display info. With
        // ShowReviewed on, the review and implementation columns appear and the "REVIEW_DATE IS
        // NULL" filter is dropped. ShowObsolete works the same way for the obsolete columns.
        bool showWithReviewComment = Cntx.GetBoolValue(anObject.ContextReference, "ShowWithReviewComment");
        bool showObsolete = Cntx.GetBoolValue(anObject.ContextReference, "ShowObsolete");
        bool showReviewed = Cntx.GetBoolValue(anObject.ContextReference, "ShowReviewed");
        bool requiresReviewDiscussion = Cntx.GetBoolValue(anObject.ContextReference, "RequiresReviewDiscussion");

        // A DateTime.MinValue date means no bound is applied, as the checks before the query show.
        DateTime startDate = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
        DateTime endDate = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");

        string original = Cntx.GetStrValue(anObject.ContextReference, "Original");
        if (!string.IsNullOrEmpty(original))
        {
          // Only non-empty search text is wildcard-expanded. The result is escaped later and used
          // in a LIKE clause.
          original = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(original); 
        }

        AlfaStrArray cultureValues = new AlfaStrArray();
        AlfaStrArray accessValues = new AlfaStrArray();

        // The Source filter may be separated by CRLF or by commas. If any CRLF is present, commas
        // are not split: "A,B" gives two values, while "A\r\nB,C" gives "A" and "B,C".
        string sourceValue = Cntx.GetStrValue(anObject.ContextReference, "Source", false);
        if (sourceValue.Contains("\r\n"))
          cultureValues = new AlfaStrArray(sourceValue, "\r\n");
        else
          cultureValues = new AlfaStrArray(sourceValue, ",");

        // Builds an IN list such as ('A','B'), with each value passed through
        // AlfaSql.GetSqlString. The list stays empty when there are no values, and then no SOURCE
        // IN clause is added.
        string sourceArray = "";
        if (cultureValues.Count > 0)
        {
          sourceArray = "(";
          for (int i = 0; i < cultureValues.Count; i++)
          {
            string tempString = cultureValues[i];
            if (i > 0)
            {
              sourceArray = sourceArray + ",";
            }
            sourceArray = sourceArray + "'" + AlfaSql.GetSqlString(tempString) + "'";
          }
          sourceArray = sourceArray + ")";
        }

        sourceValue = Cntx.GetStrValue(anObject.ContextReference, "Accessibility", false);
        if (sourceValue.Contains("\r\n"))
          accessValues = new AlfaStrArray(sourceValue, "\r\n");
        else
          accessValues = new AlfaStrArray(sourceValue, ",");

        string accessArray = "";
        if (accessValues.Count > 0)
        {
          accessArray = "(";
          for (int i = 0; i < accessValues.Count; i++)
          {
            string tempString = accessValues[i];

            // Turns a translated accessibility caption back into the untranslated enum name used
            // in the query. A value that matches none of the three captions is kept as it is.
            if (tempString == Tr.TranslateMM(AlfaAccessibility.Public.ToString()))
              tempString = AlfaAccessibility.Public.ToString();
            else if (tempString == Tr.TranslateMM(AlfaAccessibility.Private.ToString()))
              tempString = AlfaAccessibility.Private.ToString();
            else if (tempString == Tr.TranslateMM(AlfaAccessibility.ReadOnly.ToString()))
              tempString = AlfaAccessibility.ReadOnly.ToString();

            if (i > 0)
            {
              accessArray = accessArray + ",";
            }
            accessArray = accessArray + "'" + AlfaSql.GetSqlString(tempString) + "'";
          }
          accessArray = accessArray + ")";
        }

        // A missing or non-numeric culture leaves int.MinValue, which skips the ORIG_CULTURE
        // filter.
        string sCulture = Cntx.GetStrValue(anObject.ContextReference, "ConfigurationCulture", false);
        int cultureId = int.MinValue;
        if (!int.TryParse(sCulture, out cultureId))
          cultureId = int.MinValue;

        AlfaDataSet ds = this.Cntx.CreateDataSet("", "");
        ds.IsTree = false;

        // Cells are later addressed through GetColIndex with these names, so renaming a column
        // here means changing every GetColIndex call that uses it.
        ds.AddColumn("Original", AlfaValueType.String, true);
        ds.AddColumn("Length", AlfaValueType.Integer, true);
        ds.AddColumn("EndsWithBlanks", AlfaValueType.Boolean, true);
        ds.AddColumn("Source", AlfaValueType.Reference, true);
        ds.AddColumn("CreateDate", AlfaValueType.Date, true);
        ds.AddColumn("Obsolete", AlfaValueType.Boolean, true);
        ds.AddColumn("ObsoleteDate", AlfaValueType.Date, true);
        ds.AddColumn("DevOwner", AlfaValueType.Reference, true);
        ds.AddColumn("Reviewer", AlfaValueType.Reference, true);
        ds.AddColumn("ReviewComment", AlfaValueType.String, true);
        ds.AddColumn("ReviewDate", AlfaValueType.Date, true);
        ds.AddColumn("Implementer", AlfaValueType.Reference, true);
        ds.AddColumn("ImplementedChange", AlfaValueType.String, true);
        ds.AddColumn("ImplementationComment", AlfaValueType.String, true);
        ds.AddColumn("ImplementationDate", AlfaValueType.Date, true);
        ds.AddColumn("ChangeRequested", AlfaValueType.Boolean, true);
        ds.AddColumn("RequiresReviewDiscussion", AlfaValueType.Boolean, true);
        ds.AddColumn("RequiresDeveloperReview", AlfaValueType.Boolean, true);
        ds.AddColumn("ProposedChange", AlfaValueType.String, true);

        // Replaces is the only column added with false as the third argument.
        ds.AddColumn("Replaces", AlfaValueType.Reference, false);
        ds.AddColumn("NumberOfOccurrences", AlfaValueType.String, true);
        ds.AddColumn("Accessibility", AlfaValueType.Reference, true);
        ds.AddColumn("ORIG_CULTURE", AlfaValueType.Reference, true);


        ds.Info = new AlfaDataSetInfo();
        // Sets the first three display columns as fixed.
        ds.Info.FixedColCount = 3;
        // Supplies the captions that GetPropertyCaption looks up by database column name in the
        // loop below.
        AlfaClass theClass = this.Cntx.ModelSource.FindClassByTechName("ALFA_SYS_VOCABULARY");

        ds.Info.MaxColWidth = 80;

        AlfaStrArray details = new AlfaStrArray(columnNames, ",");

        for (int i = 0; i < details.Count; i++)
        {
          string colName = details[i];
          // Each name is tested against independent ifs, and each name matches at most one block.
          // Names in the review group and the obsolete group only create column info when their
          // flag is on.
          if (colName == "ORIGINAL")
          {
            ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("Original"), 50);
            ds.Info.CreateColInfo(SolTr.Translate("Length"), ds.GetColIndex("Length"));
            ds.Info.CreateColInfo(SolTr.Translate("Trailing Blank"), ds.GetColIndex("EndsWithBlanks"));
          }
          if (colName == "SOURCE")
          {
            ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("Source"), 50);
          }
          // Compares against the upper-cased text, ACCESSIBILITY.
          if (colName == "Accessibility".ToUpper())
          {
            ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("Accessibility"));
          }
          if (colName == "ORIG_CULTURE")
          {
            ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("ORIG_CULTURE"));
          }
          if (colName == "CREATE_DATE")
          {
            DsInfoBase aColInfo = ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("CreateDate"));
            aColInfo.ValueFormat = this.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
          }
          if (colName == "REQUIRESREVIEWDISCUSSION")
          {
            ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("RequiresReviewDiscussion"));
          }
          if (colName == "CHANGE_REQUESTED")
          {
            ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("ChangeRequested"));
          }
          if (colName == "PROPOSED_CHANGE")
          {
            ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("ProposedChange"), 50);
          }
          if (showReviewed)
          {
            if (colName == "REVIEW_DATE")
            {
              DsInfoBase aColInfo = ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("ReviewDate"));
              aColInfo.ValueFormat = this.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
            }
            if (colName == "REVIEWER")
            {
              ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("Reviewer"));
            }
            if (colName == "REVIEW_COMMENT")
            {
              ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("ReviewComment"), 50);
            }
            if (colName == "IMPLEMENTATION_DATE")
            {
              DsInfoBase aColInfo = ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("ImplementationDate"));
              aColInfo.ValueFormat = this.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
            }
            if (colName == "IMPLEMENTER")
            {
              ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("Implementer"));
            }
            if (colName == "DEVOWNER")
            {
              ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("DevOwner"));
            }
            if (colName == "IMPLEMENTED_CHANGE")
            {
              ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("ImplementedChange"), 50);
            }
            if (colName == "IMPLEMENTATION_COMMENT")
            {
              ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("ImplementationComment"), 50);
            }
            if (colName == "REPLACES")
            {
              ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("Replaces"));
            }
          }
          // The SOURCE_CONTEXT caption is shown over the NumberOfOccurrences column, which each
          // row fills with a count and a list of contexts.
          if (colName == "SOURCE_CONTEXT")
          {
            ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("NumberOfOccurrences"), 50);
          }
          if (showObsolete)
          {
            if (colName == "OBSOLETE_DATE")
            {
              DsInfoBase aColInfo = ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("ObsoleteDate"));
              aColInfo.ValueFormat = this.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
            }
            if (colName == "OBSOLETE")
            {
              ds.Info.CreateColInfo(Tr.TranslateMM(theClass.GetPropertyCaption(colName, true)), ds.GetColIndex("Obsolete"));
            }
          }
        }

        string querySql = "";

        querySql = querySql + "SELECT S.* ";
        // "WHERE 1 = 1" lets every later filter append its own " AND ..." without checking whether
        // it is the first condition.
        querySql = querySql + " FROM ALFA_SYS_VOCABULARY S WHERE 1 = 1 " + "\r\n";

        if (!string.IsNullOrEmpty(accessArray))
        {
          querySql = querySql + " AND S.ACCESSIBILITY IN " + accessArray;
        }

        if (cultureId != int.MinValue)
          querySql = querySql + " AND S.ORIG_CULTURE = " + cultureId.ToString();

        if (!string.IsNullOrEmpty(sourceArray))
          querySql = querySql + " AND S.SOURCE IN " + sourceArray;

        // The DesignTemplates source is always excluded, even when it is named in the Source
        // filter.
        querySql += " AND S.SOURCE != 'DesignTemplates' "; // Skip the DesignTemplates source

        if (!string.IsNullOrEmpty(original))
        {
          original = AlfaSql.GetSqlString(original);

          querySql = querySql + " AND S.ORIGINAL LIKE '" + original + "' " + "\r\n";
        }
        // Unless obsolete rows are requested, only rows whose OBSOLETE is null or 0 are returned.
        if (!showObsolete)
          querySql = querySql + " AND (S.OBSOLETE IS NULL OR OBSOLETE = 0) " + "\r\n";

        if (showWithReviewComment)
          querySql = querySql + " AND S.REVIEW_COMMENT IS NOT NULL " + "\r\n";

        // Unless reviewed rows are requested, only rows with no review date are returned.
        if (!showReviewed)
          querySql = querySql + " AND S.REVIEW_DATE IS NULL " + "\r\n";

        if (requiresReviewDiscussion)
          querySql = querySql + " AND S.REQUIRESREVIEWDISCUSSION = 1 " + "\r\n";

        // Both date bounds are inclusive, and each bound is applied only when it is set.
        if (endDate != DateTime.MinValue)
          querySql = querySql + " AND S.CREATE_DATE <= " + AlfaSql.GetDateTimeSql(endDate, Cntx.ModelSource.DatabaseDriver);

        if (startDate != DateTime.MinValue)
          querySql = querySql + " AND S.CREATE_DATE >= " + AlfaSql.GetDateTimeSql(startDate, Cntx.ModelSource.DatabaseDriver);

        querySql += " ORDER BY S.ORIGINAL, S.SOURCE ";

        AlfaNativeSql sql = new AlfaNativeSql(querySql);
        AlfaDataSet rawDs = Cntx.ModelSource.GetDataSetSql(sql);

        // The whole result set is fetched, but only the first 300 rows are copied. For example,
        // 450 matches produce an error-style caption reading "Total results 450" plus the note
        // that the first 300 are displayed, and rows 0 to 299 are added.
        int recordCount = rawDs.Count;
        int showCount = recordCount;

        if (recordCount > 300)
          showCount = 300;

        if (recordCount > 300)
        {
          anObject.CaptionBarType = CaptionBarType.Error;
          anObject.CaptionBarString = string.Format(SolTr.Translate("Total results {0}"), recordCount) + " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
        }
        else
        {
          anObject.CaptionBarType = CaptionBarType.Info;
          anObject.CaptionBarString = string.Format(SolTr.Translate("Total results {0}"), recordCount);
        }

        for (int i = 0; i < showCount; i++)
        {
          AlfaDataSetRow row = ds.AddEmptyRow();

          row.IsExpanded = true;
          // The row's Reference and its Tag both come from the REFSTR column.
          row.Reference = rawDs.GetReference(i, "REFSTR");
          row.Tag = rawDs.GetReference(i, "REFSTR").ToString();

          string sourceValues = rawDs.GetString(i, "SOURCE");
          row.Values[ds.GetColIndex("Source")].Set(Tr.TranslateMM(sourceValues));

          // SOURCE_CONTEXT is a comma-separated list of entries, and each entry is split on "<;>".
          // The second part is translated, and the parts are rejoined with " - ", so "X<;>Y"
          // becomes "X - " followed by the translation of Y.
          AlfaStrArray sourceContext = new AlfaStrArray(rawDs.GetString(i, "SOURCE_CONTEXT"), ",");
          AlfaStrArray cntArray = new AlfaStrArray();

          for (int j = 0; j < sourceContext.Count; j++)
          {
            string entry = sourceContext[j];
            AlfaStrArray stringArray = new AlfaStrArray(entry, "<;>");

            if (stringArray.Count > 1)
              stringArray[1] = Tr.Translate(stringArray[1]);

            entry = stringArray.ToString(" - ");

            if (!string.IsNullOrEmpty(entry))
              cntArray.Add(entry);
          }

          // Duplicates and empty lines are removed before counting, and the entries are sorted.
          // The cell holds the count followed by each entry on its own line, for example
          // "2\r\nA\r\nB".
          cntArray.RemoveDuplications();
          cntArray.RemoveAllEmptyLines();
          cntArray.Sort();

          int count = cntArray.Count;
          string contextArray = count.ToString();

          for (int j = 0; j < cntArray.Count; j++)
          {
            contextArray = contextArray + "\r\n" + cntArray[j];
          }

          row.Values[ds.GetColIndex("NumberOfOccurrences")].Set(contextArray);

          string original2 = rawDs.GetString(i, "ORIGINAL");
          row.Values[ds.GetColIndex("Original")].Set(original2);

          row.Values[ds.GetColIndex("Length")].Set(original2.Length);

          bool hasEndingBlank = false;
          // True whenever TrimEnd shortens the text, so any trailing whitespace counts, not only
          // spaces.
          if (original2.TrimEnd() != original2)
            hasEndingBlank = true;

          row.Values[ds.GetColIndex("EndsWithBlanks")].Set(hasEndingBlank);

          // A DateTime.MinValue read means no date, so the cell is left unset. The same rule
          // applies to the other date columns.
          DateTime dateTime = rawDs.GetDate(i, "CREATE_DATE");

          if (dateTime != DateTime.MinValue)
          {
            row.Values[ds.GetColIndex("CreateDate")].Set(dateTime);
          }

          row.Values[ds.GetColIndex("Obsolete")].Set(rawDs.GetBool(i, "OBSOLETE"));

          dateTime = rawDs.GetDate(i, "OBSOLETE_DATE");
          if (dateTime != DateTime.MinValue)
          {
            row.Values[ds.GetColIndex("ObsoleteDate")].Set(dateTime);
          }

          row.Values[ds.GetColIndex("ReviewComment")].Set(rawDs.GetString(i, "REVIEW_COMMENT"));
          row.Values[ds.GetColIndex("ImplementedChange")].Set(rawDs.GetString(i, "IMPLEMENTED_CHANGE"));
          row.Values[ds.GetColIndex("ImplementationComment")].Set(rawDs.GetString(i, "IMPLEMENTATION_COMMENT"));
          row.Values[ds.GetColIndex("ChangeRequested")].Set(rawDs.GetBool(i, "CHANGE_REQUESTED"));
          row.Values[ds.GetColIndex("RequiresReviewDiscussion")].Set(rawDs.GetBool(i, "REQUIRESREVIEWDISCUSSION"));
          row.Values[ds.GetColIndex("RequiresDeveloperReview")].Set(rawDs.GetBool(i, "REQUIRESDEVELOPERREVIEW"));
          row.Values[ds.GetColIndex("ProposedChange")].Set(rawDs.GetString(i, "PROPOSED_CHANGE"));

          row.Values[ds.GetColIndex("Accessibility")].Set(Tr.TranslateMM(rawDs.GetString(i, "ACCESSIBILITY")));

          // A missing culture falls back to id 1033 before CultureInfo.GetCultureInfo resolves its
          // display name. An id the runtime does not know throws, and the catch below reports that
          // as an error for the whole call.
          int origCulture = rawDs.GetInt(i, "ORIG_CULTURE");
          if (origCulture == int.MinValue)
            origCulture = 1033;

          string displayName = System.Globalization.CultureInfo.GetCultureInfo(origCulture).DisplayName;
          row.Values[ds.GetColIndex("ORIG_CULTURE")].Set(displayName);

          AlfaReference repRef = rawDs.GetReference(i, "REPLACES");
          if (!AlfaReference.IsNullOrEmpty(repRef))
          {
            row.Values[ds.GetColIndex("Replaces")].Set(repRef);
          }

          dateTime = rawDs.GetDate(i, "IMPLEMENTATION_DATE");
          if (dateTime != DateTime.MinValue)
          {
            row.Values[ds.GetColIndex("ImplementationDate")].Set(dateTime);
          }

          dateTime = rawDs.GetDate(i, "REVIEW_DATE");
          if (dateTime != DateTime.MinValue)
          {
            row.Values[ds.GetColIndex("ReviewDate")].Set(dateTime);
          }

          // A reviewer reference is resolved to the user's name. If the reference is present but
          // no user is found, the cell stays unset, while an empty reference writes an empty
          // string. The implementer is handled the same way.
          AlfaReference userRef = rawDs.GetReference(i, "REVIEWER");
          if (!AlfaReference.IsNullOrEmpty(userRef))
          {
            AlfaUser user = this.Cntx.ModelSource.UserManager.ReadUser(userRef);
            if (user != null)
              row.Values[ds.GetColIndex("Reviewer")].Set(user.Name);
          }
          else
            row.Values[ds.GetColIndex("Reviewer")].Set("");

          userRef = rawDs.GetReference(i, "IMPLEMENTER");
          if (!AlfaReference.IsNullOrEmpty(userRef))
          {
            AlfaUser user = this.Cntx.ModelSource.UserManager.ReadUser(userRef);
            if (user != null)
              row.Values[ds.GetColIndex("Implementer")].Set(user.Name);
          }
          else
            row.Values[ds.GetColIndex("Implementer")].Set("");

          // DevOwner is copied as a raw string and is not resolved through the user manager.
          row.Values[ds.GetColIndex("DevOwner")].Set(rawDs.GetString(i, "DEVOWNER"));
        }

        ((PageableDataSetBasedPO)anObject).DataSet = ds;
        // lastDS is updated only after the new set has been handed to the presentation object.
        lastDS = ds;
      }
      catch (Exception e)
      {
        // Exceptions are recorded on the object's ErrorState and not rethrown.
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Runs the base handler first, then dispatches on the action name. Names not listed here get
    /// only the base behaviour.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      base.OnExecuteAction(anObject, anInfo);
      string actionName = anInfo.Name;

      // ShowOccurrences only triggers a refresh, which calls OnGetData again with the current
      // context values.
      if (actionName == "ShowOccurrences")
      {
        anInfo.NextOperation = ButtonOperation.Refresh;
      }
      else if (actionName == "MarkAsReviewed")
      {
        AlfaRefArray selection = anObject.GetSelection();

        if (selection != null && selection.Count > 0)
        {
          for (int i = 0; i < selection.Count; i++)
          {
            // Each selected instance is opened for update and stamped with the local current time
            // and the current user. After the refresh, these rows drop out of the grid when
            // ShowReviewed is off, because of the "REVIEW_DATE IS NULL" filter.
            AlfaInstance inst = Cntx.ModelSource.GetInstanceForUpdate(selection[i]);
            inst.PutValue("REVIEW_DATE", DateTime.Now);
            inst.PutValue("REVIEWER", Cntx.ModelSource.User.Reference);
          }
        }

        anInfo.NextOperation = ButtonOperation.Refresh;
        // The refresh and the message are set even when nothing was selected.
        anInfo.Message = SolTr.Translate("The selected strings have been marked as reviewed.");
      }
      else if (actionName == "ResetRequiresReviewDiscussion")
      {
        AlfaRefArray selection = anObject.GetSelection();

        if (selection != null && selection.Count > 0)
        {
          for (int i = 0; i < selection.Count; i++)
          {
            AlfaInstance inst = Cntx.ModelSource.GetInstanceForUpdate(selection[i]);
            // Clears the discussion flag on each selected instance, so the row no longer matches
            // when the RequiresReviewDiscussion filter is on.
            inst.ClearValue("REQUIRESREVIEWDISCUSSION", false);
          }
        }

        anInfo.NextOperation = ButtonOperation.Refresh;
        anInfo.Message = SolTr.Translate("The review discussion property of the selected strings has been reset.");
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Only the ASVO_MultiEdit action is redirected; any other edit action passes through
        // untouched.
        if (anInfo.Name == "ASVO_MultiEdit")
        {
          AlfaRefArray selection = anObject.GetSelection();
          // An empty selection throws; the catch below turns that into an error state.
          if (selection.Count == 0)
            throw new AlfaSolutionException(SolTr.Translate("No entries have been selected."));

          // These Globals keys carry the selection and the last grid to the multi-edit view. The
          // grid is null if OnGetData has not yet succeeded on this instance.
          anObject.Globals["ASVO_References_Review"] = selection;
          anObject.Globals["ASVO_References_Review_DS"] = lastDS;

          // Redirects the edit to the ASVO_MultiEditor view, using the view's context instance as
          // the edited instance.
          anInfo.Instance = ((AlfaPresentationObject)anObject.View).ContextInstance;
          anInfo.View = "ASVO_MultiEditor";
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    #endregion methods
  }
}
